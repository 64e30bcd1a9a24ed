/*
 * Shows each Ethernet adapter of the current device as a row in a wizard page and lets the user
 * change the IP address, subnet mask or DHCP setting of any row except the first. On activation,
 * the page takes the SAN descriptor and device from the Wizard and reads the device's network
 * configuration XML into xdoc. If that read fails, or after a local change, it reads the adapters
 * from the saved SAN configuration instead. Modify shows a ModifyIP dialog, asks for confirmation,
 * applies the change to the device, and then patches xdoc and the row. On leaving the page, the
 * NetworkConfiguration contents of xdoc are copied into the device's node in the SAN
 * configuration, which CreateNetworkConfigurationNode adds when it is missing.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
	/// <summary>
	/// Wizard page whose state is shared between activations of the same instance, so the fields
	/// below keep their values when the user moves away and comes back.
	/// </summary>
	public class ServerNetworkConfigPg : WizardPage
	{
		private System.Windows.Forms.ListView portList;
        private System.Windows.Forms.Label instructionText;
        /// <summary>
        /// Raw XML returned by the device; it stays empty unless the device call fills it, and
        /// OnKillActive and modifyBtn_Click check it before touching xdoc.
        /// </summary>
        private string nwConfig = "";
        private SANDescriptor sanDesc;
        private Device device;
        /// <summary>
        /// Set after the first successful modification, so later fills take their rows from the SAN
        /// configuration document rather than the device.
        /// </summary>
        private bool nwConfigChanged;
        /// <summary>
        /// Parsed device configuration, edited in place by modifyBtn_Click and copied into the SAN
        /// configuration by OnKillActive.
        /// </summary>
        private XmlDocument xdoc;
        /// <summary>
        /// Limits CreateNetworkConfigurationNode to a single run for this page instance.
        /// </summary>
        private bool xmlNodeCreated;
        private System.Windows.Forms.ColumnHeader columnHeaderPort;
        private System.Windows.Forms.ColumnHeader columnHeaderMAC;
        private System.Windows.Forms.ColumnHeader columnHeaderIP;
        private System.Windows.Forms.ColumnHeader columnHeaderSubnet;
        private System.Windows.Forms.ColumnHeader columnHeaderDHCP;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button modifyBtn;
        private System.ComponentModel.IContainer components = null;
		
		public ServerNetworkConfigPg()
		{
			// This call is required by the Forms Designer.
            InitializeComponent();
            // Created once and reused; each LoadXml in PopulateEthernetPorts replaces its whole
            // contents.
            xdoc = new XmlDocument();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ServerNetworkConfigPg));
            this.portList = new System.Windows.Forms.ListView();
            this.columnHeaderPort = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDHCP = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderMAC = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderIP = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSubnet = new System.Windows.Forms.ColumnHeader();
            this.instructionText = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.modifyBtn = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // portList
            // 
            this.portList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.portList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderPort,
            this.columnHeaderDHCP,
            this.columnHeaderMAC,
            this.columnHeaderIP,
            this.columnHeaderSubnet});
            this.portList.FullRowSelect = true;
            this.portList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.portList.LabelEdit = true;
            this.portList.Location = new System.Drawing.Point(8, 88);
            this.portList.MultiSelect = false;
            this.portList.Name = "portList";
            this.portList.Size = new System.Drawing.Size(524, 184);
            this.portList.TabIndex = 0;
            this.portList.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderPort
            // 
            this.columnHeaderPort.Text = "Port";
            this.columnHeaderPort.Width = 96;
            // 
            // columnHeaderDHCP
            // 
            this.columnHeaderDHCP.Text = "DHCP";
            // 
            // columnHeaderMAC
            // 
            this.columnHeaderMAC.Text = "MAC Address";
            this.columnHeaderMAC.Width = 109;
            // 
            // columnHeaderIP
            // 
            this.columnHeaderIP.Text = "IP Address";
            this.columnHeaderIP.Width = 109;
            // 
            // columnHeaderSubnet
            // 
            this.columnHeaderSubnet.Text = "Subnet";
            this.columnHeaderSubnet.Width = 124;
            // 
            // instructionText
            // 
            this.instructionText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.instructionText.BackColor = System.Drawing.SystemColors.Control;
            this.instructionText.Location = new System.Drawing.Point(72, 16);
            this.instructionText.Name = "instructionText";
            this.instructionText.Size = new System.Drawing.Size(452, 56);
            this.instructionText.TabIndex = 2;
            this.instructionText.Text = "The following list identifies all the Ethernet ports found on this device. You c" +
                "an modify the IP address and subnet of all ports that are not DHCP enabled by sel" +
                "ecting the appropriate row and clicking the \"Modify\" button.";
            this.instructionText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(24, 24);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.modifyBtn);
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Controls.Add(this.instructionText);
            this.groupBox1.Controls.Add(this.portList);
            this.groupBox1.Location = new System.Drawing.Point(8, 24);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(540, 312);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Network Configuration";
            // 
            // modifyBtn
            // 
            this.modifyBtn.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.modifyBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.modifyBtn.Location = new System.Drawing.Point(8, 280);
            this.modifyBtn.Name = "modifyBtn";
            this.modifyBtn.TabIndex = 4;
            this.modifyBtn.Text = "&Modify...";
            this.modifyBtn.Click += new System.EventHandler(this.modifyBtn_Click);
            // 
            // ServerNetworkConfigPg
            // 
            this.Controls.Add(this.groupBox1);
            this.Name = "ServerNetworkConfigPg";
            this.Size = new System.Drawing.Size(556, 376);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

		/// <summary>
		/// Returns false only when the base page refuses or the Wizard has no device. A failed fill
		/// still returns true, but Modify is disabled and only Back is offered.
		/// </summary>
		protected internal override bool OnSetActive()
		{
			if (!base.OnSetActive())
				return false;

			sanDesc = Wizard.GetSANConfig();
			device = Wizard.GetDeviceConfig();
            if (device == null)
                return false;

            if (Wizard.IsNavigableWizard)
            {
                Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next);
                Wizard.Text = "Network Configuration - " + device.Hostname;
            }

            // The page can be activated repeatedly, so old rows are removed and Modify enabled
            // again before the list is refilled.
            portList.Items.Clear();
            modifyBtn.Enabled = true;
            if (!PopulateEthernetPorts())
            {
                DisablePage();
                if (Wizard.IsNavigableWizard)
                {
                    Wizard.SetWizardButtons(WizardButton.Back);
                }
            }
			return true;
		}

        /// <summary>
        /// Leaves the rows visible while blocking edits and forward navigation.
        /// </summary>
        private void DisablePage()
        {
            modifyBtn.Enabled = false;
            if (Wizard.IsNavigableWizard)
            {
                Wizard.SetWizardButtons(WizardButton.Back);
            }
        }

        /// <summary>
        /// Returns true only when the device read succeeds. In the read-only fallback the rows are
        /// filled from the saved file, but status stays false, so OnSetActive still disables the
        /// page.
        /// </summary>
        private bool PopulateEthernetPorts()
        {
            XmlNodeList nicList = null;
            bool status = false;
            //Get the netwark configuration of all ether ports on the device.
            try
            {
                // Any failure here or in parsing skips the remaining lines of the try, leaving
                // status false and nicList null.
                device.NetworkConfiguration.GetNetworkConfiguration(ref nwConfig);
                xdoc.LoadXml(nwConfig);
                // The '//' form finds adapters under a NetworkConfiguration element at any depth.
                nicList = xdoc.SelectNodes("//NetworkConfiguration/NetworkAdapter");
                status = true;
            }
            catch (Exception ex)
            {
                log.Write("PopulateEthernetPorts: " + ex.Message);
            }

            if ((status == false) && (!Wizard.IsNavigableWizard))
            {
                try
                {
                    //We're in read only mode, it's okay to at least see what we have, saved locally
                    string xpath = string.Format("/SAN/Device[@Hostname='{0}']/DeviceConfiguration/NetworkConfiguration/NetworkAdapter", device.Hostname);
                    // The saved SAN document holds one Device element per hostname, with its
                    // adapters under DeviceConfiguration/NetworkConfiguration.
                    nicList = sanDesc.SANConfigXmlDoc.SelectNodes(xpath);
                    MessageBox.Show("Unable to retrieve the network configuration from the device. This page will display read only information from the saved configuration", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (Exception ex)
                {
                    log.Write(ex.Message);
                    return status;
                }
            }
            else if ((status == false) && (Wizard.IsNavigableWizard))
            {
                // In a navigable wizard no fallback is tried and no rows are added; the message is
                // stored in receiveFocusMessage instead.
                receiveFocusMessage = "Unable to retrieve the network configuration from the device";
                return false;
            }
            else if (nwConfigChanged)
            {
                //We are modifying the configuration locally but don't want to update the device until 
                //Wizard is finished.  Therefore we display the config from the sanConfig file which
                //gets updated immediately, and not the one on the device.
                try
                {
                    string xpath = string.Format("/SAN/Device[@Hostname='{0}']/DeviceConfiguration/NetworkConfiguration/NetworkAdapter", device.Hostname);
                    // If this select fails, nicList keeps the adapters just read from the device.
                    nicList = sanDesc.SANConfigXmlDoc.SelectNodes(xpath);
                }
                catch (Exception ex)
                {
                    log.Write(ex.Message);
                }
            }

            //We can parse the information and view it
            foreach (XmlElement nic in nicList)
            {
                // Subitems are added in column order (DHCP, MAC, IP, Subnet), which
                // modifyBtn_Click relies on when it reads indices 1 to 4.
                ListViewItem lvi = new ListViewItem();
                lvi.Text = NicNames(nic.GetAttribute("Label"));
                // Boolean.Parse accepts only "true" or "false", ignoring case; any other value
                // throws, and this loop has no handler of its own.
                bool dhcp = Boolean.Parse(nic.GetAttribute("DHCPEnabled"));
                if (dhcp)
                {
                    lvi.SubItems.Add("Yes");
                }
                else
                {
                    lvi.SubItems.Add("No");
                }
                lvi.SubItems.Add(nic.GetAttribute("MACAddress"));
                lvi.SubItems.Add(nic.GetAttribute("IPAddress"));
                lvi.SubItems.Add(nic.GetAttribute("SubnetMask"));
                portList.Items.Add(lvi);
            }
            return status;
        }

        protected internal override string OnWizardNext()
        {
            CreateNetworkConfigurationNode();
            return "";
        }

        /// <summary>
        /// Always returns true. Leaving the page is never blocked, and the Wizard is handed the
        /// descriptor and device even when nothing changed.
        /// </summary>
        protected internal override bool OnKillActive()
        {
            if ((sanDesc != null) && (device != null))
            {
                //There could be some changes in the network configuration here that we must make.
                //Otherwise we don't have to call ModifyNetworkConfiguration to the KS.
                if (nwConfig != string.Empty)
                {
                    XmlElement nwConfigElement = (XmlElement)xdoc.SelectSingleNode("//NetworkConfiguration");
                    string xpath = string.Format("/SAN/Device[@Hostname='{0}']/DeviceConfiguration/NetworkConfiguration", device.Hostname);
                    XmlElement sanConfigElement = (XmlElement)sanDesc.SANConfigXmlDoc.SelectSingleNode(xpath);
                    // Replacing InnerXml drops every adapter previously saved for this device and
                    // writes in the set from xdoc, including local edits.
                    sanConfigElement.InnerXml = nwConfigElement.InnerXml;
                }
                Wizard.SetSANConfig(sanDesc);
                Wizard.SetDeviceConfig(device);
            }
            return true;
        }

        protected internal override string OnWizardBack()
        {
            CreateNetworkConfigurationNode();
            return "";
        }

        /// <summary>
        /// For example, a saved file with DeviceConfiguration but no NetworkConfiguration child
        /// gets an empty one appended. A file that already has one is left alone. Either way the
        /// flag is set.
        /// </summary>
        private void CreateNetworkConfigurationNode()
        {
            if (!xmlNodeCreated)
            {
                string xpath = string.Format("/SAN/Device[@Hostname='{0}']/DeviceConfiguration", device.Hostname);
                XmlElement sanConfigDeviceConfigNode = (XmlElement)sanDesc.SANConfigXmlDoc.SelectSingleNode(xpath);
                XmlElement sanConfigNetworkConfigNode = sanDesc.SANConfigXmlDoc.CreateElement("NetworkConfiguration");
                // A saved configuration that already has the node keeps its one node.
                if (sanConfigDeviceConfigNode["NetworkConfiguration"] == null)
                    sanConfigDeviceConfigNode.AppendChild(sanConfigNetworkConfigNode);
                xmlNodeCreated = true;
            }
        }

        private void modifyBtn_Click(object sender, System.EventArgs e)
        {
            // MultiSelect is off, so this holds at most one index.
            System.Windows.Forms.ListView.SelectedIndexCollection selectedItems = portList.SelectedIndices;
            if (selectedItems.Count == 0)
            {
                MessageBox.Show("You must select a row to modify. Your control port should not be modified using this application. You may modify additional Ethernet ports if they are available");
                return;
            }

            foreach (int listIdx in selectedItems)
            {
                //Make sure it's not the control port
                if (listIdx == 0)
                {
                    MessageBox.Show("You cannot modify the control Ethernet port using this application. You may modify it using the operating system's network configuration tools on the device", "K2 System Configuration", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    continue;
                }

                // Values are read back from the row's text, so DHCP is known only as the "Yes" or
                // "No" written during the fill.
                string dhcpText = portList.Items[listIdx].SubItems[1].Text;
                string mac = portList.Items[listIdx].SubItems[2].Text;
                string ip = portList.Items[listIdx].SubItems[3].Text;
                string subnet = portList.Items[listIdx].SubItems[4].Text;
                ModifyIP modifyIP = new ModifyIP();
                modifyIP.IPAddress = ip;
                modifyIP.SubnetMask = subnet;
                modifyIP.MACAddress = mac;
                if (dhcpText == "Yes")
                {
                    modifyIP.DHCP = true;
                }
                else
                {
                    modifyIP.DHCP = false;
                }
                bool modifyNetConfig = false;
                DialogResult result = modifyIP.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Three cases ask for confirmation: DHCP to static, static to DHCP, and an
                    // unchanged DHCP setting with a different address or mask. If the dialog
                    // returns OK with nothing changed, no case matches and the device is left
                    // untouched.
                    if ((dhcpText == "Yes") && (modifyIP.DHCP == false))
                    {
                        if (MessageBox.Show(string.Format("Confirm if you would like to modify this port to have a static IP configuration with the IP address '{0}' and subnet mask '{1}'.", modifyIP.IPAddress, modifyIP.SubnetMask), "K2 System Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            modifyNetConfig = true;
                        }
                    }
                    else if ((dhcpText == "No") && (modifyIP.DHCP == true))
                    {
                        if (MessageBox.Show("Confirm if you would like this port to be DHCP enabled.", "K2 System Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            modifyNetConfig = true;
                        }
                    }
                    else if ((ip != modifyIP.IPAddress) || (subnet != modifyIP.SubnetMask))
                    {
                        if (MessageBox.Show(string.Format("Confirm if you would like to modify this port's IP configuration with the IP address '{0}' and subnet mask '{1}'.", modifyIP.IPAddress, modifyIP.SubnetMask), "K2 System Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            modifyNetConfig = true;
                        }
                    }

                    // The && short-circuits, so the device is contacted only after the user
                    // answers Yes.
                    if ((modifyNetConfig) && (ModifyNetworkConfiguration(mac, modifyIP.IPAddress, modifyIP.SubnetMask, modifyIP.DHCP)))
                    {
                        //Sucessfully modified the nic, update the ListView
                        ip = modifyIP.IPAddress;
                        subnet = modifyIP.SubnetMask;
                        // Without device XML the device may still change, but neither xdoc nor the
                        // row is updated and nwConfigChanged stays false.
                        if (nwConfig != string.Empty)
                        {
                            //Update the local copy of the KasaApp network configuration
                            string xpath = string.Format("/NetworkConfiguration/NetworkAdapter[@MACAddress='{0}']", mac);
                            XmlElement nodeToModify = (XmlElement)xdoc.SelectSingleNode(xpath);
                            nodeToModify.SetAttribute("IPAddress", ip);
                            nodeToModify.SetAttribute("SubnetMask", subnet);
                            // bool.ToString gives "True" or "False", which Boolean.Parse reads
                            // back on the next fill.
                            nodeToModify.SetAttribute("DHCPEnabled", modifyIP.DHCP.ToString());
                            portList.Items[listIdx].SubItems[1].Text = modifyIP.DHCP ? "Yes" : "No";
                            portList.Items[listIdx].SubItems[3].Text = ip;
                            portList.Items[listIdx].SubItems[4].Text = subnet;
                            nwConfigChanged = true;
                        }
                    }
                }
                // The dialog is disposed each time round the loop, whatever its result.
                modifyIP.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when SetNetworkConfiguration reports success. A false result shows a
        /// warning, and an exception is logged; both return false. The reboot notice appears only
        /// outside a navigable wizard.
        /// </summary>
        private bool ModifyNetworkConfiguration(string macAddr, string ipAddr, string subnet, bool enableDhcp)
        {
            bool result = false;
            try
            {
                bool needReboot = false;
                if (device.NetworkConfiguration.SetNetworkConfiguration(macAddr, ipAddr, subnet, enableDhcp, out needReboot))
                {
                    MessageBox.Show("Network configuration successfully modified.", "K2 System Configuration");
                    if ((needReboot) && (!Wizard.IsNavigableWizard))
                    {
                        //Wizard must be finished before we do any reboots
                        //We are just configuring this device.  A reboot is okay.
                        MessageBox.Show("This device will need to be rebooted for the network configuration to take effect.", "K2 System Configuration");
                    }
                    result = true;
                }
                else
                {
                    MessageBox.Show("Network configuration could not be modified. Try changing this configuration manually on the device.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
                result = false;
            }
            return result;
        }

        private string NicNames(string name)
        {
            //This function simply converts nic names such as en0, en1 to Control and Ethernet N...
            if (name == "en0")
                return "Control";

            // The pattern takes the digits after "en", for example en1 gives "Ethernet 2" and en10
            // "Ethernet 11". Plain "en" yields an empty group, so Int32.Parse throws, the error is
            // logged and the raw name is returned.
            Regex reg = new Regex(@"en(\d*)");
            // The match is unanchored, so a label such as "gen3" also matches and gives "Ethernet
            // 4". A label without "en" does not match and is returned unchanged.
            Match m = reg.Match(name);
            try
            {
                if (m.Success)
                {
                    int num = Int32.Parse(m.Groups[1].Value);
                    return string.Format("Ethernet {0}", num + 1);
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }
            return name;
        }

	}

}
