/*
 * Modal dialog that edits one network adapter's address settings. The caller sets MACAddress,
 * DHCP, IPAddress and SubnetMask, shows the dialog, and on OK reads them back. Checking DHCP
 * disables the address and mask boxes through dhcpBox_CheckedChanged. The MAC address is only
 * shown and handed back, never edited.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Edits one network adapter's address: DHCP, or a static IP address and subnet mask.
    /// </summary>
    public class ModifyIP : Form
    {
        private Label macLabel;
        private CheckBox dhcpBox;
        private TextBox ipBox;
        private TextBox subnetBox;
        /// <summary>
        /// Kept apart from the label, which shows it with an "Adapter " prefix.
        /// </summary>
        private string macAddress = string.Empty;

        public ModifyIP()
        {
            Label ipLabel = new Label();
            Label subnetLabel = new Label();
            Button okBtn = new Button();
            Button cancelBtn = new Button();
            this.macLabel = new Label();
            this.dhcpBox = new CheckBox();
            this.ipBox = new TextBox();
            this.subnetBox = new TextBox();
            this.macLabel.Location = new Point(12, 12);
            this.macLabel.Size = new Size(280, 20);
            this.dhcpBox.Text = "DHCP enabled";
            this.dhcpBox.Location = new Point(12, 36);
            this.dhcpBox.Size = new Size(200, 24);
            this.dhcpBox.CheckedChanged += new System.EventHandler(this.dhcpBox_CheckedChanged);
            ipLabel.Text = "IP address:";
            ipLabel.Location = new Point(12, 71);
            ipLabel.Size = new Size(90, 20);
            this.ipBox.Location = new Point(104, 68);
            this.ipBox.Size = new Size(188, 20);
            subnetLabel.Text = "Subnet mask:";
            subnetLabel.Location = new Point(12, 101);
            subnetLabel.Size = new Size(90, 20);
            this.subnetBox.Location = new Point(104, 98);
            this.subnetBox.Size = new Size(188, 20);
            okBtn.Text = "OK";
            okBtn.DialogResult = DialogResult.OK;
            okBtn.Location = new Point(136, 134);
            cancelBtn.Text = "Cancel";
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Location = new Point(218, 134);
            this.Controls.AddRange(new Control[] { this.macLabel, this.dhcpBox, ipLabel, this.ipBox, subnetLabel, this.subnetBox, okBtn, cancelBtn });
            this.AcceptButton = okBtn;
            this.CancelButton = cancelBtn;
            this.ClientSize = new Size(305, 170);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Modify IP Configuration";
        }

        private void dhcpBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Runs only when the checked state changes. The boxes start enabled, matching the
            // unchecked default, so setting DHCP to false keeps them enabled.
            ipBox.Enabled = subnetBox.Enabled = !dhcpBox.Checked;
        }

        public string MACAddress
        {
            get { return macAddress; }
            set
            {
                macAddress = value;
                macLabel.Text = "Adapter " + value;
            }
        }

        public bool DHCP
        {
            // The address and mask stay readable while DHCP is checked; the caller decides whether
            // to use them.
            get { return dhcpBox.Checked; }
            set { dhcpBox.Checked = value; }
        }

        public string IPAddress
        {
            // Trimmed on read but stored as given, so " x " set here is read back as "x".
            get { return ipBox.Text.Trim(); }
            set { ipBox.Text = value; }
        }

        public string SubnetMask
        {
            // Trimmed the same way as IPAddress.
            get { return subnetBox.Text.Trim(); }
            set { subnetBox.Text = value; }
        }
    }
}
