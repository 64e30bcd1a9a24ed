/*
 * Shows and applies an isolated metadata file system server's priority and the MAC address of its
 * LAN gateway adapter, for the device the wizard is on. OnSetActive reads both from the device's
 * IsolatedMetadataFileSystemServerConfiguration element in the system XML. Apply sends them to the
 * server through its file system server configuration. Only when both calls succeed does it write
 * them back to the element and save. Apply uses the descriptor, server and element that the last
 * OnSetActive set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// An isolated metadata file system server's priority (0 for the primary in the system XML,
    /// from 1 on the server) and its LAN gateway adapter (FileSystemServerConfiguration).
    /// </summary>
    public class IsolatedMetadataCfgPg : WizardPage
    {
        private ComboBox priorityBox;
        private TextBox macBox;
        private SANDescriptor sanDesc;
        private SANServer server;
        private XmlElement element;

        public IsolatedMetadataCfgPg()
        {
            Label priorityLabel = new Label();
            Label macLabel = new Label();
            Button applyBtn = new Button();
            this.priorityBox = new ComboBox();
            this.macBox = new TextBox();
            priorityLabel.Text = "Metadata server:";
            priorityLabel.Location = new Point(24, 27);
            priorityLabel.Size = new Size(150, 20);
            this.priorityBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.priorityBox.Items.AddRange(new object[] { "Primary", "Secondary" });
            this.priorityBox.SelectedIndex = 0;
            this.priorityBox.Location = new Point(180, 24);
            this.priorityBox.Size = new Size(160, 21);
            this.priorityBox.Name = "priorityBox";
            macLabel.Text = "LAN gateway MAC:";
            macLabel.Location = new Point(24, 63);
            macLabel.Size = new Size(150, 20);
            this.macBox.Location = new Point(180, 60);
            this.macBox.Size = new Size(160, 20);
            this.macBox.Name = "macBox";
            applyBtn.Text = "Apply";
            applyBtn.Location = new Point(180, 100);
            applyBtn.Click += new EventHandler(this.applyBtn_Click);
            this.Controls.AddRange(new Control[] { priorityLabel, this.priorityBox, macLabel, this.macBox, applyBtn });
            this.Name = "IsolatedMetadataCfgPg";
            this.Size = new Size(556, 376);
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            server = (SANServer)Wizard.GetDeviceConfig();
            element = server.ConfigurationElement(sanDesc.SANConfigXmlDoc, "IsolatedMetadataFileSystemServerConfiguration");
            // Only "1" selects Secondary. An absent attribute reads as an empty string and selects
            // Primary.
            priorityBox.SelectedIndex = element.GetAttribute("FSServerPriority") == "1" ? 1 : 0;
            // A missing MAC address shows as an empty box.
            macBox.Text = element.GetAttribute("LANGatewayMACAddress");
            return true;
        }

        private void applyBtn_Click(object sender, EventArgs e)
        {
            bool applied = false;
            try
            {
                // Primary (index 0) is sent as 1 and Secondary as 2. The MAC text goes as typed,
                // even when empty, and is sent only if the priority call returned true.
                applied = server.FSServerConfiguration.SetFileSystemServerPriority(priorityBox.SelectedIndex + 1)
                    && server.FSServerConfiguration.SetLANGateway(macBox.Text);
            }
            catch (Exception ex)
            {
                // After an exception applied is still false, so the warning below is shown and
                // nothing is saved.
                log.Write("IsolatedMetadataCfgPg " + ex.Message);
            }
            if (!applied)
            {
                MessageBox.Show("The metadata server settings could not be applied on " + server.Hostname + ".", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The XML keeps the zero-based index, for example "0" for Primary.
            element.SetAttribute("FSServerPriority", priorityBox.SelectedIndex.ToString());
            element.SetAttribute("LANGatewayMACAddress", macBox.Text);
            sanDesc.SaveSanConfig(false);
        }
    }
}
