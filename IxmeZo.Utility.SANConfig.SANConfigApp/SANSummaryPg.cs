/*
 * Fills a wizard summary page from the SAN descriptor and lets the user push a multicast IP and
 * port base to MacClient devices. Each time the page activates, OnSetActive takes the descriptor
 * from the wizard, builds a display label from SANType (and CustomSANType), shows the live
 * production state and device totals, and shows or hides the multicast controls. The descriptor is
 * kept in sanDesc, which the button handler and the device routine read later. Clicking the button
 * writes the bases into the descriptor and its XML and saves. It then contacts each MacClient
 * listed in the XML through remoting URLs built from its Hostname and MainForm.sanConfigPort.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using IxmeZo.Utility.SANConfig.SANConfigApp;
using System.Xml;


namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Wizard page that summarises the current SAN descriptor. For online SANs it also applies a
    /// multicast IP/port base to Macintosh client devices and reboots them.
    /// </summary>
    public class SANSummaryPg : SANConfigApp.WizardPage
    {
        /// <summary>
        /// Set again on every activation and read directly by baseButton_Click and
        /// SetSummitProxyConfiguration, so those rely on OnSetActive having loaded a descriptor
        /// first; the button is hidden until then.
        /// </summary>
        SANDescriptor sanDesc = null;
        private Label label2;
        private Label sanName;
        private Label descriptiveText;
        private Label label1;
        private Label label3;
        private Label label4;
        private Label svrCount;
        private Label swCount;
        private Label clientCount;
        private Label label5;
        private Label numFcSwitches;
        private GroupBox groupBox1;
        private Label lbl_option;
        private Label label6;
        private Button baseButton;
        private Label portBaseLabel;
        private NumericUpDown portBaseBox;
        private Label ipBaseLabel;
        private NumericUpDown ipBaseBox;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only builds the controls; no descriptor data is read until OnSetActive, so labels show
        /// the designer text at first.
        /// </summary>
        public SANSummaryPg()
        {
            // This call is required by the Windows.Forms Form Designer.
            InitializeComponent();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The check lets Dispose run when no container was ever created.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Runs whether or not disposing is true, so the base class always gets its own cleanup
            // call.
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.sanName = new Label();
            this.label2 = new Label();
            this.descriptiveText = new Label();
            this.label1 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.svrCount = new Label();
            this.swCount = new Label();
            this.clientCount = new Label();
            this.label5 = new Label();
            this.numFcSwitches = new Label();
            this.label6 = new Label();
            this.lbl_option = new Label();
            this.groupBox1 = new GroupBox();
            this.baseButton = new Button();
            this.portBaseLabel = new Label();
            this.portBaseBox = new NumericUpDown();
            this.ipBaseLabel = new Label();
            this.ipBaseBox = new NumericUpDown();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.portBaseBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ipBaseBox)).BeginInit();
            this.SuspendLayout();
            // 
            // sanName
            // 
            this.sanName.BackColor = System.Drawing.SystemColors.Control;
            this.sanName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sanName.Location = new System.Drawing.Point(16, 24);
            this.sanName.Name = "sanName";
            this.sanName.Size = new System.Drawing.Size(536, 23);
            this.sanName.TabIndex = 0;
            this.sanName.Text = "<Unknown>";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(28, 92);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 23);
            this.label2.TabIndex = 1;
            this.label2.Text = "Description :";
            // 
            // descriptiveText
            // 
            this.descriptiveText.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
            this.descriptiveText.Location = new System.Drawing.Point(224, 92);
            this.descriptiveText.Name = "descriptiveText";
            this.descriptiveText.Size = new System.Drawing.Size(316, 23);
            this.descriptiveText.TabIndex = 2;
            this.descriptiveText.Text = "<Unknown>";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(28, 158);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(160, 23);
            this.label1.TabIndex = 3;
            this.label1.Text = "Number of servers :";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(28, 196);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(168, 23);
            this.label3.TabIndex = 4;
            this.label3.Text = "Number of Ethernet switches :";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(28, 275);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(152, 23);
            this.label4.TabIndex = 5;
            this.label4.Text = "Number of clients :";
            // 
            // svrCount
            // 
            this.svrCount.Location = new System.Drawing.Point(225, 152);
            this.svrCount.Name = "svrCount";
            this.svrCount.Size = new System.Drawing.Size(188, 23);
            this.svrCount.TabIndex = 6;
            // 
            // swCount
            // 
            this.swCount.Location = new System.Drawing.Point(225, 192);
            this.swCount.Name = "swCount";
            this.swCount.Size = new System.Drawing.Size(100, 23);
            this.swCount.TabIndex = 7;
            // 
            // clientCount
            // 
            this.clientCount.Location = new System.Drawing.Point(224, 272);
            this.clientCount.Name = "clientCount";
            this.clientCount.Size = new System.Drawing.Size(100, 23);
            this.clientCount.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(22, 171);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(152, 23);
            this.label5.TabIndex = 0;
            this.label5.Text = "Number of FC switches :";
            // 
            // numFcSwitches
            // 
            this.numFcSwitches.Location = new System.Drawing.Point(217, 168);
            this.numFcSwitches.Name = "numFcSwitches";
            this.numFcSwitches.Size = new System.Drawing.Size(100, 23);
            this.numFcSwitches.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(21, 60);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(95, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Production Option:";
            // 
            // lbl_option
            // 
            this.lbl_option.Location = new System.Drawing.Point(217, 57);
            this.lbl_option.Name = "lbl_option";
            this.lbl_option.Size = new System.Drawing.Size(217, 23);
            this.lbl_option.TabIndex = 3;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.baseButton);
            this.groupBox1.Controls.Add(this.portBaseLabel);
            this.groupBox1.Controls.Add(this.portBaseBox);
            this.groupBox1.Controls.Add(this.ipBaseLabel);
            this.groupBox1.Controls.Add(this.ipBaseBox);
            this.groupBox1.Controls.Add(this.lbl_option);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.numFcSwitches);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Location = new System.Drawing.Point(8, 64);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(540, 289);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Summary";
            // 
            // baseButton
            // 
            this.baseButton.Location = new System.Drawing.Point(376, 247);
            this.baseButton.Name = "baseButton";
            this.baseButton.Size = new System.Drawing.Size(123, 23);
            this.baseButton.TabIndex = 8;
            this.baseButton.Text = "Apply Multicast Base";
            this.baseButton.UseVisualStyleBackColor = true;
            this.baseButton.Visible = false;
            this.baseButton.Click += new System.EventHandler(this.baseButton_Click);
            // 
            // portBaseLabel
            // 
            this.portBaseLabel.AutoSize = true;
            this.portBaseLabel.Location = new System.Drawing.Point(191, 249);
            this.portBaseLabel.Name = "portBaseLabel";
            this.portBaseLabel.Size = new System.Drawing.Size(98, 13);
            this.portBaseLabel.TabIndex = 7;
            this.portBaseLabel.Text = "Multicast Port Base";
            this.portBaseLabel.Visible = false;
            // 
            // portBaseBox
            // 
            this.portBaseBox.Location = new System.Drawing.Point(295, 247);
            this.portBaseBox.Maximum = new decimal(new int[] {
            31825,
            0,
            0,
            0});
            this.portBaseBox.Minimum = new decimal(new int[] {
            31820,
            0,
            0,
            0});
            this.portBaseBox.Name = "portBaseBox";
            this.portBaseBox.Size = new System.Drawing.Size(62, 20);
            this.portBaseBox.TabIndex = 6;
            this.portBaseBox.Value = new decimal(new int[] {
            31820,
            0,
            0,
            0});
            this.portBaseBox.Visible = false;
            // 
            // ipBaseLabel
            // 
            this.ipBaseLabel.AutoSize = true;
            this.ipBaseLabel.Location = new System.Drawing.Point(21, 249);
            this.ipBaseLabel.Name = "ipBaseLabel";
            this.ipBaseLabel.Size = new System.Drawing.Size(89, 13);
            this.ipBaseLabel.TabIndex = 5;
            this.ipBaseLabel.Text = "Multicast IP Base";
            this.ipBaseLabel.Visible = false;
            // 
            // ipBaseBox
            // 
            this.ipBaseBox.Location = new System.Drawing.Point(116, 247);
            this.ipBaseBox.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.ipBaseBox.Minimum = new decimal(new int[] {
            192,
            0,
            0,
            0});
            this.ipBaseBox.Name = "ipBaseBox";
            this.ipBaseBox.Size = new System.Drawing.Size(46, 20);
            this.ipBaseBox.TabIndex = 4;
            this.ipBaseBox.Value = new decimal(new int[] {
            192,
            0,
            0,
            0});
            this.ipBaseBox.Visible = false;
            // 
            // SANSummaryPg
            // 
            this.Controls.Add(this.clientCount);
            this.Controls.Add(this.swCount);
            this.Controls.Add(this.svrCount);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.descriptiveText);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.sanName);
            this.Controls.Add(this.groupBox1);
            this.Name = "SANSummaryPg";
            this.Size = new System.Drawing.Size(556, 376);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.portBaseBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ipBaseBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region WizardPage behavior overrides
        /// <summary>
        /// Reloads the descriptor on every activation. Without a descriptor, labels keep their
        /// designer text and the page still activates.
        /// </summary>
        protected internal override bool OnSetActive()
        {
            // When the base class refuses activation, nothing is reloaded and the labels keep
            // whatever they showed before.
            if (!base.OnSetActive())
            {
                return false;
            }

            // Fetched afresh on each activation, so changes made on other pages appear when the
            // user comes back here.
            sanDesc = Wizard.GetSANConfig();
            
            if (null != sanDesc)
            {
                sanName.Text = sanDesc.SANName;

				string typeStr = "";
				// The shown label is not the enum name: SNFS displays "Level 1", IFS "Level 2",
				// LAN "Level 3", and so on. A type not listed leaves typeStr empty, so only
				// the suffix is shown.
				if (sanDesc.SANType == SANTypeEnum.SNFS.ToString())
				{
					typeStr = "Level 1 ";
				}
				else if (sanDesc.SANType == SANTypeEnum.IFS.ToString())
				{
					typeStr = "Level 2 ";
				}
				else if (sanDesc.SANType == SANTypeEnum.LAN.ToString())
				{
					typeStr = "Level 3 ";
				}
				else if (sanDesc.SANType == SANTypeEnum.IAM.ToString())
				{
					typeStr = "Nearline ";
				}
				else if (sanDesc.SANType == SANTypeEnum.SANTYPE_PRODUCTION.ToString())
				{
					typeStr = "Custom Fault Tolerant ";
				}
				else if (sanDesc.SANType == SANTypeEnum.SiteDesign_SNFSiS.ToString())
				{
					typeStr = "Custom Isolated Metadata ";
				}
				else if (sanDesc.SANType == SANTypeEnum.CustomSAN.ToString())
				{
					// Online SANs are split further by CustomSANType, compared against the
					// CreateSANPg1 constants.
					if (sanDesc.CustomSANType == CreateSANPg1.TYPE_LEVEL10)
					{
						typeStr = "Level 10 ";
					}
					else if (sanDesc.CustomSANType == CreateSANPg1.TYPE_LEVEL20)
					{
						typeStr = "Level 20 ";
					}
					else if (sanDesc.CustomSANType == CreateSANPg1.TYPE_LEVEL30)
					{
						typeStr = "Level 30 ";
					}
					else
					{
						// A CustomSAN whose CustomSANType matches none of the three constants
						// falls through to this generic label.
						typeStr = "Online or Production ";
					}
				}
				else if (sanDesc.SANType == SANTypeEnum.SANTYPE_WG.ToString())
				{
					typeStr = "Edius Workgroup ";
				}
				else if (sanDesc.SANType == SANTypeEnum.SANTYPE_WSTORAGE.ToString())
				{
					typeStr = "Workgroup Storage ";
				}
				else if (sanDesc.SANType == SANTypeEnum.SiteDesign_CustomSAN.ToString())
				{
					typeStr = "Proxy Storage ";
				}
				else if (sanDesc.SANType == SANTypeEnum.SANTYPE_TPSTORAGE.ToString())
				{
					typeStr = "Third Party SMB Storage ";
				}

				// These four types get the plain "K2 System" suffix, whatever Redundant says.
				if (sanDesc.SANType != SANTypeEnum.SANTYPE_PRODUCTION.ToString() &&
					sanDesc.SANType != SANTypeEnum.SiteDesign_SNFSiS.ToString() &&
					sanDesc.SANType != SANTypeEnum.IAM.ToString() &&
					sanDesc.SANType != SANTypeEnum.SiteDesign_CustomSAN.ToString())
				{
					// Worked examples: SANType LAN with Redundant true gives "Level 3 Redundant K2
					// system"; CustomSAN with TYPE_LEVEL20 and Redundant false gives "Level 20 Non
					// redundant K2 system".
					if (sanDesc.Redundant)
					{
						typeStr += "Redundant K2 system";
					}
					else
					{
						typeStr += "Non redundant K2 system";
					}
				}
				else
				{
					// For example, an IAM SAN gives "Nearline K2 System".
					typeStr += "K2 System";
				}
				descriptiveText.Text = typeStr;

                if (sanDesc.IsLiveProduction == true)
                {
                    lbl_option.Text = "Live Production mode enabled";
                }
                else
                {
                    lbl_option.Text = "Live Production mode not enabled";
                }

                // Only online SANs show the multicast base controls, and other types hide them
                // again, so baseButton_Click can run only for an online SAN.
                if (sanDesc.SANType == SANTypeEnum.CustomSAN.ToString())
                {
                    this.ipBaseBox.Visible = true;
                    this.ipBaseLabel.Visible = true;
                    this.portBaseBox.Visible = true;
                    this.portBaseLabel.Visible = true;
                    this.baseButton.Visible = true;
                    // NumericUpDown throws ArgumentOutOfRangeException when Value is outside
                    // Minimum..Maximum. The stored bases must lie in 192–255 and 31820–31825.
                    this.ipBaseBox.Value = sanDesc.IPBase;
                    // Both Values are assigned only after the controls are made visible, and only
                    // on the online branch, so other SAN types never touch the stored bases.
                    this.portBaseBox.Value = sanDesc.PortBase;
                }
                else
                {
                    this.ipBaseBox.Visible = false;
                    this.ipBaseLabel.Visible = false;
                    this.portBaseBox.Visible = false;
                    this.portBaseLabel.Visible = false;
                    this.baseButton.Visible = false;
                }

                // The server total includes Stratus servers.
                svrCount.Text = (sanDesc.GetServerCount() + sanDesc.GetStratusServerCount()).ToString();
                swCount.Text = (sanDesc.GetEthernetSwitchCount()).ToString();
                numFcSwitches.Text = (sanDesc.GetFCSwitchCount()).ToString();

                // The client total sums six separate client categories.
                clientCount.Text = (sanDesc.GetiSCSIClientCount() + sanDesc.GetMXiSCSIClientCount() + 
                    sanDesc.GetK2ApplianceCount() + sanDesc.GetSummitSCSIClientCount()+ 
                    sanDesc.GetMacClientCount() + sanDesc.GetGVIOCount()).ToString();
            }
            // Activation succeeds even without a descriptor; on a later activation the labels and
            // multicast controls then keep the values from the previous one, not the designer
            // text.
            return true;
        }



        #endregion WizardPage behavior overrides

        /// <summary>
        /// Updates the descriptor first, mirrors it onto the SAN XML element, saves, and only then
        /// touches devices. The saved base therefore stands even if devices are skipped or fail.
        /// </summary>
        private void baseButton_Click(object sender, EventArgs e)
        {
            // Selects the root SAN element whose UniqueId attribute equals the descriptor's.
            string xPath = string.Format("/SAN[@UniqueId='{0}']", sanDesc.UniqueId);
            // The XML must hold a root SAN element with this UniqueId, because the attribute
            // writes below use the result without checking it.
            XmlElement sanElement = sanDesc.SANConfigXmlDoc.SelectSingleNode(xPath) as XmlElement;
            
            // The boxes hold whole numbers within their ranges, so the decimal-to-uint cast is
            // exact.
            sanDesc.IPBase = (uint)ipBaseBox.Value;
            sanDesc.PortBase = (uint)portBaseBox.Value;

            // The uint values are stored as decimal text, so a base of 192 and 31820 becomes
            // MulticastIPBase="192" and MulticastPortBase="31820".
            sanElement.SetAttribute("MulticastIPBase", sanDesc.IPBase.ToString());
            sanElement.SetAttribute("MulticastPortBase", sanDesc.PortBase.ToString());
            sanDesc.SaveSanConfig(false);

            // Runs on the UI thread, so the click blocks through every remote call and message box
            // until all devices are handled.
            SetSummitProxyConfiguration();
                       
        }

        /// <summary>
        /// Sorts every Macintosh client device into three lists: needs setting, already set, or
        /// write-filtered or offline. It asks before each step, then sets and reboots. Other device
        /// types are ignored.
        /// </summary>
        private void SetSummitProxyConfiguration()
        {
            // The three lists hold Hostname strings, and each MacClient lands in exactly one of
            // them.
            ArrayList ipListToProcess = new ArrayList();
            ArrayList ipListAlreadyConfigured = new ArrayList();
            ArrayList ipListWriteFilterOrOffline = new ArrayList();

            try
            {
                // See if there are any Summit Proxies
                XmlNodeList devNodes = sanDesc.SANConfigXmlDoc.SelectNodes("/SAN/Device");

                if (devNodes != null)
                {
                    // The XPath selects only Device elements, so every node in the list can be
                    // cast to XmlElement.
                    foreach (XmlElement devNode in devNodes)
                    {
                        // The Hostname attribute is the address used in every remote URL for this
                        // device.
                        string ip = devNode.GetAttribute("Hostname");
                        string deviceType = devNode.GetAttribute("DeviceType");

                        // The match is against the enum member's name as an exact, case-sensitive
                        // string.
                        if (DeviceTypeEnum.MacClient.ToString() == deviceType)
                        {
                            // WriteFilterEnabled returns true for a device that cannot be
                            // reached, so only a device that answers goes on to the proxy read
                            // below.
                            if (WriteFilterEnabled(ip) == false)
                            {
                                // These start at zero only because ref arguments need a value;
                                // they are compared only when the read succeeds.
                                uint ipAddr = 0;
                                uint port = 0;
                                // A failed read counts as unconfigured, so that device is
                                // rewritten and rebooted.
                                if (GetProxyConfiguration(ip, ref ipAddr, ref port) == false)
                                {
                                    // No proxy configuration
                                    ipListToProcess.Add(ip);
                                }
                                else if ((ipAddr == sanDesc.IPBase) && (port == sanDesc.PortBase))
                                {
                                    // Only an exact match on both values skips the device: a
                                    // device reporting 192 and 31820 while the descriptor holds
                                    // 192 and 31821 goes to the process list.
                                    ipListAlreadyConfigured.Add(ip);
                                }
                                else
                                {
                                    ipListToProcess.Add(ip);
                                }
                            }
                            else
                            {
                                ipListWriteFilterOrOffline.Add(ip);
                            }
                        }
                    }
                }

                // Answering No stops before any device is changed, but the XML was already saved
                // by the caller.
                if (ipListWriteFilterOrOffline.Count > 0)
                {
                    // The hosts appear one per line after the question, as built by ListToString.
                    string wfOfflineMsg = ListToString(ipListWriteFilterOrOffline);
                    string msg = string.Format("The following Summit clients will not be set because either the write filter is on or the unit is offline:. Do you want to continue?\n{0}", wfOfflineMsg);
                    if (MessageBox.Show(msg, "Multicast Proxy Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        // Returning here also skips the already-configured notice and the final
                        // prompt.
                        return;
                    }
                }

                // Purely informational; there is no way to stop at this step.
                if (ipListAlreadyConfigured.Count > 0)
                {
                    string alreadyConfigList = ListToString(ipListAlreadyConfigured);
                    string msg = string.Format("The following Summit clients are already set to the correct configuration and will NOT need to changed or rebooted: {0}.", alreadyConfigList);
                    MessageBox.Show(msg, "Multicast Proxy Configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // Each device is rebooted only after its set succeeds. A failure is reported and
                // the loop moves on to the next device.
                if (ipListToProcess.Count > 0)
                {
                    string strIPList = ListToString(ipListToProcess);
                    string msg = string.Format("The following Summits will have their proxy configuration information set and automatically rebooted. Do you want to continue?\n{0}", strIPList);
                    // Answering No leaves every listed device unchanged and shows no further
                    // message.
                    if (MessageBox.Show(msg, "Multicast Proxy Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        foreach (string ip in ipListToProcess)
                        {
                            // Uses the descriptor values the click handler just stored, the same
                            // ones that were saved to the XML.
                            if (SetProxyConfiguration(ip, sanDesc.IPBase, sanDesc.PortBase))
                            {
                                // RestartDevice reports its own failures in a message box, so the
                                // loop goes on to the next host either way.
                                RestartDevice(ip);
                            }
                            else
                            {
                                MessageBox.Show("Unable to set the proxy configuration the device: " + ip + ". Manually shutdown the Summit Client.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                    }
                }
                else
                {
                    // Shown only when the process list is empty. A No at the prompt above shows
                    // nothing.
                    MessageBox.Show("There are no Summits connected to the system that need to be configured.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (System.Exception e)
            {
                // An exception part-way leaves earlier devices already set and rebooted.
                log.Write("SetSummitProxyConfiguration() " + e.Message);
            }
        }

        /// <summary>
        /// Returns true when the remote query reports the filter on or the device cannot be
        /// reached; a failed query yields false.
        /// </summary>
        private bool WriteFilterEnabled(string hostname)
        {
            try
            {
                // A ref argument needs a starting value; this true is returned only if GetState
                // reports success without changing it.
                bool writeFilterState = true;
                Type type = typeof(MxClientInterface.IWriteFilter);
                string url = String.Format("http://{0}:{1}/WriteFilterMgr", hostname, MainForm.sanConfigPort);
                // Activator.GetObject only builds a remoting proxy, so connection errors surface
                // from GetState and fall into the catch below.
                MxClientInterface.IWriteFilter wf = (MxClientInterface.IWriteFilter)Activator.GetObject(type, url);

                if (wf.GetState(ref writeFilterState))
                {
                    return writeFilterState;
                }
            }
            catch (Exception e)
            {
                log.Write("WriteFilterEnabled() " + e.Message);
                // An unreachable device is listed with the write-filtered ones, as offline.
                return true;
            }
            // Reached when GetState returns false; the device is then treated as having the filter
            // off and goes on to the proxy read.
            return false;
        }

        /// <summary>
        /// On an exception the ref values are left as passed in, and false is returned.
        /// </summary>
        private bool GetProxyConfiguration(string hostname, ref uint IPAddressStart, ref uint UDPPortStart)
        {
            try
            {
                Type type = typeof(MxClientInterface.IMxConfiguration);
                string url = String.Format("http://{0}:{1}/MxServer", hostname, MainForm.sanConfigPort);
                MxClientInterface.IMxConfiguration svc = (MxClientInterface.IMxConfiguration)Activator.GetObject(type, url);

                // Both the return value and the two ref values come straight from the device's
                // answer.
                return svc.GetProxyConfiguration(ref IPAddressStart, ref UDPPortStart);
            }
            catch (Exception e)
            {
                log.Write("GetProxyConfiguration() " + e.Message);
            }
            // Reached only after an exception.
            return false;
        }

        /// <summary>
        /// Sends both bases to the device's MxServer endpoint and returns the device's answer, or
        /// false after logging any exception, so the caller then skips the reboot and reports the
        /// host instead.
        /// </summary>
        private bool SetProxyConfiguration(string hostname, uint IPAddressStart, uint UDPPortStart)
        {
            try
            {
                Type type = typeof(MxClientInterface.IMxConfiguration);
                string url = String.Format("http://{0}:{1}/MxServer", hostname, MainForm.sanConfigPort);
                MxClientInterface.IMxConfiguration svc = (MxClientInterface.IMxConfiguration)Activator.GetObject(type, url);

                return svc.SetProxyConfiguration(IPAddressStart, UDPPortStart);
            }
            catch (Exception e)
            {
                log.Write("SetProxyConfiguration() " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Proxy creation does not contact the host, so connection failures surface from Reboot
        /// inside the try.
        /// </summary>
        private void RestartDevice(string hostname)
        {
            // Uses a separate endpoint, SANDevice, and a different interface from the proxy calls
            // above.
            Type type = typeof(SANCfgCommonInterface.IDevice);
            string url = String.Format("http://{0}:{1}/SANDevice", hostname, MainForm.sanConfigPort);
            SANCfgCommonInterface.IDevice device = Activator.GetObject(type, url) as SANCfgCommonInterface.IDevice;
            try
            {
                // The two messages tell apart a device that answered but declined to reboot from
                // one that threw during the call.
                if (device.Reboot() == false)
                {
                    MessageBox.Show("Unable to reboot the device. Manually shutdown the K2 Media Client.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch(Exception)
            {
                MessageBox.Show("Unable to restart the device. Manually shutdown the K2 Media Client.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Joins with newlines and no trailing separator: ["a","b"] gives "a\nb". An empty list
        /// gives an empty string.
        /// </summary>
        private string ListToString(ArrayList list)
        {
            string theList = "";
            // Every item must be a string, because the loop variable's type casts each element.
            foreach (string ip in list)
            {
                theList += ip + "\n";
            }
            // The guard keeps Substring from being called with a length of -1 when the list is
            // empty.
            if (theList.Length > 0)
                theList = theList.Substring(0, theList.Length - 1);

            return theList;
        }
    }
}
