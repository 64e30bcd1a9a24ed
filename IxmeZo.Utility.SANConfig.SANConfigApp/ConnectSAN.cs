/*
 * A small modal dialog that asks for the K2 server name or IP address to retrieve a configuration
 * from, returned trimmed through ServerName.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Asks for the K2 server whose system configuration is retrieved.
    /// </summary>
    public class ConnectSAN : Form
    {
        private TextBox serverBox;

        public ConnectSAN()
        {
            Label label = new Label();
            Button okBtn = new Button();
            Button cancelBtn = new Button();
            this.serverBox = new TextBox();
            label.Text = "K2 server name or IP address:";
            label.Location = new Point(12, 16);
            label.Size = new Size(280, 20);
            this.serverBox.Location = new Point(12, 40);
            this.serverBox.Size = new Size(280, 20);
            okBtn.Text = "OK";
            okBtn.DialogResult = DialogResult.OK;
            okBtn.Location = new Point(136, 76);
            cancelBtn.Text = "Cancel";
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Location = new Point(218, 76);
            this.Controls.AddRange(new Control[] { label, this.serverBox, okBtn, cancelBtn });
            this.AcceptButton = okBtn;
            this.CancelButton = cancelBtn;
            this.ClientSize = new Size(305, 112);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Retrieve Configuration";
        }

        public string ServerName
        {
            // Surrounding spaces are removed, so input of only spaces yields "".
            get { return serverBox.Text.Trim(); }
        }
    }
}
