/*
 * Shows and applies a file system server's priority and the switch address its failover monitor
 * pings, for the device the wizard is on. Each time the page becomes active, OnSetActive takes the
 * system descriptor and device from the Wizard, finds the device's configuration element in the
 * system XML and fills the controls from it. Apply sends the values to the server first, and only
 * if every server call succeeded does it write them to that element and save, so the XML never
 * records a setting the server refused. The server and element fields are set only by OnSetActive,
 * which must run before Apply.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// A file system server's priority (FileSystemServerConfiguration; the system XML counts from
    /// 0 for the primary, the server from 1) and the Ethernet switch its failover monitor pings
    /// (FailoverMonitorConfiguration).
    /// </summary>
    public class FSServerPg : WizardPage
    {
        /// <summary>
        /// Index 0 is Primary and 1 is Secondary, and this zero-based index is what the XML stores.
        /// </summary>
        private ComboBox priorityBox;
        private TextBox switchBox;
        private SANDescriptor sanDesc;
        private SANServer server;
        private XmlElement element;

        public FSServerPg()
        {
            Label priorityLabel = new Label();
            Label switchLabel = new Label();
            Button applyBtn = new Button();
            this.priorityBox = new ComboBox();
            this.switchBox = new TextBox();
            priorityLabel.Text = "File system server:";
            priorityLabel.Location = new Point(24, 27);
            priorityLabel.Size = new Size(150, 20);
            this.priorityBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.priorityBox.Items.AddRange(new object[] { "Primary", "Secondary" });
            this.priorityBox.SelectedIndex = 0;
            this.priorityBox.Location = new Point(180, 24);
            this.priorityBox.Size = new Size(160, 21);
            this.priorityBox.Name = "priorityBox";
            switchLabel.Text = "Switch to ping (IP):";
            switchLabel.Location = new Point(24, 63);
            switchLabel.Size = new Size(150, 20);
            this.switchBox.Location = new Point(180, 60);
            this.switchBox.Size = new Size(160, 20);
            this.switchBox.Name = "switchBox";
            applyBtn.Text = "Apply";
            applyBtn.Location = new Point(180, 100);
            applyBtn.Click += new EventHandler(this.applyBtn_Click);
            this.Controls.AddRange(new Control[] { priorityLabel, this.priorityBox, switchLabel, this.switchBox, applyBtn });
            this.Name = "FSServerPg";
            this.Size = new Size(556, 376);
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            server = (SANServer)Wizard.GetDeviceConfig();
            element = server.ConfigurationElement(sanDesc.SANConfigXmlDoc, "FileSystemServerConfiguration");
            // Only the text "1" selects Secondary. A missing attribute reads as an empty string
            // and, like any other value, selects Primary.
            priorityBox.SelectedIndex = element.GetAttribute("FSServerPriority") == "1" ? 1 : 0;
            switchBox.Text = element.GetAttribute("SwitchAddress");
            return true;
        }

        private void applyBtn_Click(object sender, EventArgs e)
        {
            bool applied = false;
            try
            {
                // The server counts from 1, so Secondary (index 1) is sent as 2. An empty switch
                // box skips the switch call. The && stops at the first call that returns false, so
                // later settings are left unsent.
                applied = server.FSServerConfiguration.SetFileSystemServerPriority(priorityBox.SelectedIndex + 1)
                    && (switchBox.Text == string.Empty || server.FailoverConfiguration.SetEthernetSwitchToPing(switchBox.Text));
            }
            catch (Exception ex)
            {
                // An exception leaves applied false, so it ends in the same warning as a refused
                // call.
                log.Write("FSServerPg " + ex.Message);
            }
            if (!applied)
            {
                MessageBox.Show("The file system server settings could not be applied on " + server.Hostname + ".", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The index is stored, not the value sent to the server: Secondary is written as "1".
            element.SetAttribute("FSServerPriority", priorityBox.SelectedIndex.ToString());
            element.SetAttribute("SwitchAddress", switchBox.Text);
            sanDesc.SaveSanConfig(false);
        }
    }
}
