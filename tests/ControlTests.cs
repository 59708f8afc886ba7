using System.Windows.Forms;
using zendeNex.Controls;
using zendeNex.Forms;
using Xunit;

namespace zendeNex.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so they do not share the fixture's program
    /// state in parallel.
    /// </summary>
    [Collection("program")]
    public class ControlTests
    {
        [Fact]
        public void SelectingOneGroupedControlClearsTheOthers()
        {
            AppButton first = new AppButton();
            AppCheckBox second = new AppCheckBox();
            AppTextBox third = new AppTextBox();
            first.Group = second.Group = third.Group = "control-test";
            first.Selected = true;
            second.Selected = true;
            Assert.False(first.Selected);
            third.Selected = true;
            Assert.False(second.Selected);
            Assert.True(third.Selected);
            // Clears the group name so later tests do not find these controls still in it.
            GroupingManager.ClearGroup("control-test");
        }

        [Fact]
        public void ThumbPadDownMovesDownTheSignupScreenUnlessThePreHandlerTookTheKey()
        {
            ProgramFixture.WhileShown<SignupDlg>(() => new SignupDlg().ShowDialog(), dlg =>
            {
                AppTextBox email = (AppTextBox)ProgramFixture.Get(dlg, "textBox_EmailAddress");
                AppTextBox password = (AppTextBox)ProgramFixture.Get(dlg, "textBox_Password");
                AppButton signup = (AppButton)ProgramFixture.Get(dlg, "button_Signup");
                ThumbPadNavManager nav = (ThumbPadNavManager)ProgramFixture.Get(dlg, "_thumbPadNav");
                bool takeKey = false;
                int after = 0;
                // A key marked Handled here should stop navigation and the KeyUp event.
                nav.KeyUpPre += delegate(object s, KeyEventArgs e) { e.Handled = takeKey; };
                nav.KeyUp += delegate { after++; };
                email.Select();

                ProgramFixture.Call(email, "OnKeyUp", new KeyEventArgs(Keys.Down));
                Assert.True(password.Selected);
                ProgramFixture.Call(password, "OnKeyUp", new KeyEventArgs(Keys.Down));
                Assert.True(signup.Selected);
                ProgramFixture.Call(signup, "OnKeyUp", new KeyEventArgs(Keys.Up));
                Assert.True(password.Selected);
                Assert.Equal(3, after);

                // From now on the pre-handler takes the key, so the selection stays put and after
                // remains 3.
                takeKey = true;
                ProgramFixture.Call(password, "OnKeyUp", new KeyEventArgs(Keys.Up));
                Assert.True(password.Selected);
                Assert.Equal(3, after);
                dlg.Close();
            });
        }
    }
}
