#region

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace zendeNex.Forms
{
    public partial class SendInfoDlg :
        Form
    {
        private Label label_Me;
        private Label label_OtherEmail;
        private Label label_MeAddy;
        private Label label_Message;
        private Panel panel_Host;
        private Panel panel_LocMessage;
        private Panel panel_LocOtherEmail;
        private Panel panel_LocSend;
        private Label label_SendScanTo;
        private PictureBox _theLogo;
        private zendeNex.Controls.AppTextBox textBox_EmailAddress;
        private zendeNex.Controls.AppTextBox textBox_EmailMessage;
        private zendeNex.Controls.AppButton button_Send;
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(zendeNex.Forms.SendInfoDlg));
            this.panel_Host = new System.Windows.Forms.Panel();
            this.label_MeAddy = new System.Windows.Forms.Label();
            this.label_SendScanTo = new System.Windows.Forms.Label();
            this.panel_LocSend = new System.Windows.Forms.Panel();
            this.panel_LocMessage = new System.Windows.Forms.Panel();
            this.panel_LocOtherEmail = new System.Windows.Forms.Panel();
            this.label_Message = new System.Windows.Forms.Label();
            this.label_OtherEmail = new System.Windows.Forms.Label();
            this.label_Me = new System.Windows.Forms.Label();

            this.panel_Host.Controls.Add(this.label_MeAddy);
            this.panel_Host.Controls.Add(this.label_SendScanTo);
            this.panel_Host.Controls.Add(this.panel_LocSend);
            this.panel_Host.Controls.Add(this.panel_LocMessage);
            this.panel_Host.Controls.Add(this.panel_LocOtherEmail);
            this.panel_Host.Controls.Add(this.label_Message);
            this.panel_Host.Controls.Add(this.label_OtherEmail);
            this.panel_Host.Controls.Add(this.label_Me);
            this.panel_Host.Location = new System.Drawing.Point(0, 40);
            this.panel_Host.Size = new System.Drawing.Size(240, 146);

            this.label_MeAddy.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label_MeAddy.ForeColor = System.Drawing.Color.Gray;
            this.label_MeAddy.Location = new System.Drawing.Point(44, 23);
            this.label_MeAddy.Size = new System.Drawing.Size(188, 17);

            this.label_SendScanTo.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.label_SendScanTo.ForeColor = System.Drawing.Color.FromArgb(123, 190, 71);
            this.label_SendScanTo.Location = new System.Drawing.Point(3, 0);
            this.label_SendScanTo.Size = new System.Drawing.Size(234, 22);
            this.label_SendScanTo.Text = "UIStrings.SendInfoDlg_Header";

            this.panel_LocSend.Enabled = false;
            this.panel_LocSend.Location = new System.Drawing.Point(160, 122);
            this.panel_LocSend.Size = new System.Drawing.Size(72, 24);
            this.panel_LocSend.Visible = false;

            this.panel_LocMessage.Enabled = false;
            this.panel_LocMessage.Location = new System.Drawing.Point(25, 98);
            this.panel_LocMessage.Size = new System.Drawing.Size(207, 22);
            this.panel_LocMessage.Visible = false;

            this.panel_LocOtherEmail.Enabled = false;
            this.panel_LocOtherEmail.Location = new System.Drawing.Point(25, 57);
            this.panel_LocOtherEmail.Size = new System.Drawing.Size(207, 22);
            this.panel_LocOtherEmail.Visible = false;

            this.label_Message.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label_Message.ForeColor = System.Drawing.Color.FromArgb(15, 81, 125);
            this.label_Message.Location = new System.Drawing.Point(13, 81);
            this.label_Message.Size = new System.Drawing.Size(100, 17);
            this.label_Message.Text = "UIStrings.SendInfoDlg_Message";

            this.label_OtherEmail.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label_OtherEmail.ForeColor = System.Drawing.Color.FromArgb(15, 81, 125);
            this.label_OtherEmail.Location = new System.Drawing.Point(14, 40);
            this.label_OtherEmail.Size = new System.Drawing.Size(143, 17);
            this.label_OtherEmail.Text = "UIStrings.SendInfoDlg_Other";

            this.label_Me.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label_Me.ForeColor = System.Drawing.Color.FromArgb(15, 81, 125);
            this.label_Me.Location = new System.Drawing.Point(14, 23);
            this.label_Me.Size = new System.Drawing.Size(32, 17);
            this.label_Me.Text = "UIStrings.SendInfoDlg_Me";

            this.ClientSize = new System.Drawing.Size(240, 214);
            this.Controls.Add(this.panel_Host);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        }
    }
}
