using System.Windows.Forms;
using zendeNex.Controls;
using Xunit;

namespace zendeNex.Tests
{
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
            GroupingManager.ClearGroup("control-test");
        }

        [Fact]
        public void ThumbPadMovesBetweenTabStopsInTabIndexOrderUnlessThePreHandlerTookTheKey()
        {
            Panel host = new Panel();
            AppButton a = new AppButton(), b = new AppButton(), skipped = new AppButton(), c = new AppButton();
            a.TabIndex = 0; b.TabIndex = 1; skipped.TabIndex = 2; c.TabIndex = 3;
            skipped.TabStop = false;
            foreach (AppButton btn in new[] { c, skipped, a, b })
            {
                btn.Group = "nav-test";
                host.Controls.Add(btn);
            }
            ThumbPadNavManager nav = new ThumbPadNavManager(host);
            bool takeKey = false;
            int after = 0;
            nav.KeyUpPre += delegate(object s, KeyEventArgs e) { e.Handled = takeKey; };
            nav.KeyUp += delegate { after++; };
            a.Selected = true;

            ProgramFixture.Call(b, "OnKeyUp", new KeyEventArgs(Keys.Down));
            Assert.True(b.Selected);
            ProgramFixture.Call(b, "OnKeyUp", new KeyEventArgs(Keys.Down));
            Assert.True(c.Selected);
            ProgramFixture.Call(c, "OnKeyUp", new KeyEventArgs(Keys.Down));
            Assert.True(a.Selected);
            ProgramFixture.Call(a, "OnKeyUp", new KeyEventArgs(Keys.Up));
            Assert.True(c.Selected);
            Assert.Equal(4, after);

            takeKey = true;
            ProgramFixture.Call(c, "OnKeyUp", new KeyEventArgs(Keys.Up));
            Assert.True(c.Selected);
            Assert.Equal(4, after);

            nav.Dispose();
            takeKey = false;
            ProgramFixture.Call(c, "OnKeyUp", new KeyEventArgs(Keys.Up));
            Assert.True(c.Selected);
            GroupingManager.ClearGroup("nav-test");
        }
    }
}
