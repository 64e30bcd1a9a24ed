/*
 * Shows a LAN gateway's port configuration as read-only text and, on Apply, copies a file system
 * server configuration file onto the gateway. OnSetActive fetches the port text from the device
 * each time the page opens. Apply fetches the configuration file of the server that
 * GetFSServerName(true) names and hands it to the gateway. Nothing on this page is written to the
 * system XML.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// A LAN gateway's ports (LANGatewayConfiguration). Apply gives it the primary file system
    /// server's configuration file.
    /// </summary>
    public class LANGatewayPg : WizardPage
    {
        private TextBox portsBox;
        private SANDescriptor sanDesc;
        private SANServer server;

        public LANGatewayPg()
        {
            Button applyBtn = new Button();
            this.Size = new Size(556, 376);
            this.portsBox = new TextBox();
            this.portsBox.Multiline = true;
            // Read-only, since the text only reports what the server returned.
            this.portsBox.ReadOnly = true;
            this.portsBox.ScrollBars = ScrollBars.Both;
            this.portsBox.Location = new Point(8, 8);
            this.portsBox.Size = new Size(540, 300);
            this.portsBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            applyBtn.Text = "Apply";
            applyBtn.Location = new Point(8, 320);
            applyBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            applyBtn.Click += new EventHandler(this.applyBtn_Click);
            this.Controls.AddRange(new Control[] { this.portsBox, applyBtn });
            this.Name = "LANGatewayPg";
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            server = (SANServer)Wizard.GetDeviceConfig();
            // Left empty if the call throws or returns nothing.
            string ports = string.Empty;
            try
            {
                server.LANGatewayConfiguration.GetLANGatewayPortConfiguration(ref ports);
            }
            catch (Exception ex)
            {
                log.Write("LANGatewayPg " + ex.Message);
            }
            // An empty result, whether from a failure or from the server, is shown as a message
            // instead of a blank box.
            portsBox.Text = ports == string.Empty ? "Unable to retrieve the LAN gateway ports from the server." : ports;
            return true;
        }

        private void applyBtn_Click(object sender, EventArgs e)
        {
            bool applied = false;
            try
            {
                string fsConfig = server.FSServerConfiguration.GetFSConfigurationFileFromServer(sanDesc.GetFSServerName(true));
                // A null file counts as failure, and the gateway call is then skipped.
                applied = fsConfig != null && server.LANGatewayConfiguration.SetFSConfigurationFile(fsConfig);
            }
            catch (Exception ex)
            {
                log.Write("LANGatewayPg " + ex.Message);
            }
            // Success shows nothing; only a failure or an exception gives feedback.
            if (!applied)
                MessageBox.Show("The LAN gateway could not be configured on " + server.Hostname + ".", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
