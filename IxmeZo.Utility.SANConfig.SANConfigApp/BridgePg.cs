/*
 * A wizard page that shows a server's iSCSI bridge port configuration and applies the bridge
 * setup. OnSetActive takes the system and the device from the wizard and reads the port text.
 * Apply must follow it, because it uses those fields. Apply copies a file system configuration
 * fetched from the server onto the bridge, then configures the media drives. Any failure, whether
 * a false return or an exception, is logged and reported in a message box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// An iSCSI bridge's ports (BridgeConfiguration). Apply gives the bridge the primary file
    /// system server's configuration file and sets up its media drives.
    /// </summary>
    public class BridgePg : WizardPage
    {
        private TextBox portsBox;
        private SANDescriptor sanDesc;
        private SANServer server;

        public BridgePg()
        {
            Button applyBtn = new Button();
            this.Size = new Size(556, 376);
            this.portsBox = new TextBox();
            this.portsBox.Multiline = true;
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
            this.Name = "BridgePg";
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            server = (SANServer)Wizard.GetDeviceConfig();
            string ports = string.Empty;
            try
            {
                // The port text comes back through the ref argument; if the call throws or returns
                // nothing, ports stays empty.
                server.ISCSIBridgeConfiguration.GetISCSIPortConfiguration(ref ports);
            }
            catch (Exception ex)
            {
                log.Write("BridgePg " + ex.Message);
            }
            // An empty result, from a failure or from the server, shows the notice instead of a
            // blank box.
            portsBox.Text = ports == string.Empty ? "Unable to retrieve the iSCSI ports from the server." : ports;
            return true;
        }

        private void applyBtn_Click(object sender, EventArgs e)
        {
            int added = 0;
            int removed = 0;
            bool applied = false;
            try
            {
                // Fetched from the server named by sanDesc.GetFSServerName(true).
                string fsConfig = server.FSServerConfiguration.GetFSConfigurationFileFromServer(sanDesc.GetFSServerName(true));
                // Short-circuits: a null configuration skips both bridge calls, and a failed file
                // copy skips the drive setup. The counts stay 0 when the drive setup isn't
                // reached.
                applied = fsConfig != null && server.ISCSIBridgeConfiguration.SetFSConfigurationFile(fsConfig)
                    && server.ISCSIBridgeConfiguration.ConfigureiSCSIMediaDrives(out added, out removed);
            }
            catch (Exception ex)
            {
                log.Write("BridgePg " + ex.Message);
            }
            if (applied)
                MessageBox.Show(string.Format("iSCSI media drives configured: {0} added, {1} removed.", added, removed), "K2 System Configuration");
            else
                MessageBox.Show("The iSCSI bridge could not be configured on " + server.Hostname + ".", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
