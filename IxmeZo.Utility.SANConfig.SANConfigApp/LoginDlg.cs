/*
 * Modal dialog that asks for a user name, password and domain, prefilled with the current Windows
 * user and domain, and returns the fields as typed through its properties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Asks for the account that configures the K2 systems.
    /// </summary>
    public class LoginDlg : Form
    {
        private TextBox userBox;
        private TextBox passwordBox;
        private TextBox domainBox;

        public LoginDlg()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.userBox = new TextBox();
            this.passwordBox = new TextBox();
            this.domainBox = new TextBox();
            Button okBtn = new Button();
            Button cancelBtn = new Button();
            this.SuspendLayout();
            AddRow("User name:", this.userBox, 16);
            AddRow("Password:", this.passwordBox, 48);
            AddRow("Domain:", this.domainBox, 80);
            this.userBox.Text = Environment.UserName;
            this.passwordBox.PasswordChar = '*';
            this.domainBox.Text = Environment.UserDomainName;
            okBtn.Text = "OK";
            okBtn.DialogResult = DialogResult.OK;
            okBtn.Location = new Point(136, 116);
            cancelBtn.Text = "Cancel";
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Location = new Point(220, 116);
            this.Controls.Add(okBtn);
            this.Controls.Add(cancelBtn);
            this.AcceptButton = okBtn;
            this.CancelButton = cancelBtn;
            this.ClientSize = new Size(310, 152);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Log in to K2 System Configuration";
            this.ResumeLayout(false);
        }

        private void AddRow(string label, TextBox box, int top)
        {
            Label text = new Label();
            text.Text = label;
            // The label sits 3 pixels lower than its box so the texts line up. Rows are 32 pixels
            // apart.
            text.Location = new Point(12, top + 3);
            text.Size = new Size(84, 20);
            box.Location = new Point(100, top);
            box.Size = new Size(195, 20);
            this.Controls.Add(text);
            this.Controls.Add(box);
        }

        public string UserName
        {
            get { return userBox.Text; }
        }

        public string Password
        {
            get { return passwordBox.Text; }
        }

        public string Domain
        {
            get { return domainBox.Text; }
        }
    }
}
