/*
 * Represents one SAN in the configuration tree and drives its setup. Initialize builds a
 * SANDescriptor from the /SAN element of the configuration XML, or copies another descriptor, and
 * adds a DeviceNode child for each Device element. Devices are configured in sequence:
 * ResetEnableConfigFlag disables every unconfigured device, then FindNextDeviceToConfigure enables
 * servers one at a time before any clients. CompletedDeviceConfig and DeviceRemoved are wired to
 * each device's events; they save the configuration and move on to the next device. Commands
 * offers removing, renaming, adding devices and launching tools, and the node can also take its
 * configured media clients offline or bring them online.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;

using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
	public class SANNode : SANTreeNodeBase, IDisposable
	{
        public SANDescriptor     sanDesc;
        private Logger           log;
        private string           nextDeviceToConfigure = "";
        private bool             isOnline = true;

		public SANNode()
		{
			ImageIndex = (int)TreeIconValues.SanIcon;
			SelectedImageIndex = (int)TreeIconValues.SanIcon;
            log = new Logger();	// create logger
            log.CreateLog("IxmeZo K2 Config");
		}

        /// <summary>
        /// Only the descriptor is disposed; it stays null until one of the Initialize overloads
        /// runs.
        /// </summary>
        public void Dispose()
        {
            if (sanDesc != null)
            {
                sanDesc.Dispose();
            }
        }

        /// <summary>
        /// Returns a new host form on each call, with a single summary page bound to this SAN's
        /// descriptor.
        /// </summary>
        public override Form GetConfigurationPage()
        {
            WizardPageHost hostPage = new WizardPageHost(false);
            WizardPage[] pages = new WizardPage[] { new SANSummaryPg() };
              
            hostPage.AddControls(pages);
            hostPage.SetSANConfig(sanDesc);

            return hostPage;
        }

        /// <summary>
        /// Runs only once: when a descriptor already exists the call does nothing and xdocUpdate
        /// stays false. xdocUpdate comes back true when PopulateDevices rewrote a device type in
        /// xdoc, so the caller can save the changed document.
        /// </summary>
        public void Initialize(XmlDocument xdoc, out bool xdocUpdate)
		{
            xdocUpdate = false;
            if (sanDesc == null)
            {
                sanDesc = new SANDescriptor();
                sanDesc.SANConfigXmlDoc = xdoc;

                // The document must have a /SAN root element, and IsRedundant must hold a value
                // Boolean.Parse accepts (true or false in any letter case); otherwise this throws
                // before any device is added.
                XmlElement node = (XmlElement)xdoc.SelectSingleNode("/SAN");
                sanDesc.SANName = node.GetAttribute("Label");
                sanDesc.Redundant = Boolean.Parse(node.GetAttribute("IsRedundant"));
                sanDesc.SANType = node.GetAttribute("SANType");
                sanDesc.CustomSANType = node.GetAttribute("CustomSANType");

                // A missing LiveProduction attribute counts as live production.
                if (node.HasAttribute("LiveProduction"))
                    sanDesc.IsLiveProduction = Boolean.Parse(node.GetAttribute("LiveProduction"));
                else
                    sanDesc.IsLiveProduction = true;
                sanDesc.UniqueId = node.GetAttribute("UniqueId");
                // Both multicast attributes must be present. A parse failure is swallowed and
                // stops at that point: if the IP base parses but the port base does not, IPBase is
                // set and PortBase keeps its earlier value.
                if (node.HasAttribute("MulticastIPBase") && node.HasAttribute("MulticastPortBase"))
                {
                    string ipBase = node.GetAttribute("MulticastIPBase");
                    string portBase = node.GetAttribute("MulticastPortBase");
                    try
                    {
                        sanDesc.IPBase = uint.Parse(ipBase);
                        sanDesc.PortBase = uint.Parse(portBase);
                    }
                    catch (Exception)
                    {
                    }
                }
                Tag = sanDesc;
                PopulateDevices(out xdocUpdate);
            }
        }

        /// <summary>
        /// Copies the listed fields into a new descriptor instead of keeping the one passed in.
        /// SANConfigXmlDoc is a reference, so both descriptors share one XmlDocument. The
        /// xdocUpdate result of PopulateDevices is discarded on this path.
        /// </summary>
        public void Initialize(SANDescriptor descriptor)
        {
            if (sanDesc == null)
            {
                sanDesc = new SANDescriptor();
                sanDesc.SANType     = descriptor.SANType;
                sanDesc.SANName     = descriptor.SANName;
                sanDesc.Redundant   = descriptor.Redundant;
                sanDesc.SANConfigXmlDoc = descriptor.SANConfigXmlDoc;
                sanDesc.UniqueId    = descriptor.UniqueId;
                sanDesc.CustomSANType = descriptor.CustomSANType;
                sanDesc.IsLiveProduction = descriptor.IsLiveProduction;
                sanDesc.PortBase = descriptor.PortBase;
                sanDesc.IPBase = descriptor.IPBase;

                Tag = sanDesc;

                bool dummy = false;
                PopulateDevices(out dummy);
            } 
        }

		/// <summary>
		/// Builds a fresh list on every read. The Server Control Panel command appears only when
		/// GetDbServers succeeds and finds at least one server, so the list holds five or six
		/// commands.
		/// </summary>
		public override CommandsList Commands
		{
			get 
			{
				CommandsList list = new CommandsList();
                
				SANTreeNodeCommand remove = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(RemoveSAN), "Remove");
				list.Add(remove);				
				remove.ImageIndex = (int)TreeIconValues.RemoveSanAction;
                remove.ToolBarBtnText = "Remove";

				SANTreeNodeCommand addDevice = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(AddDevice), "Add Device");
				list.Add(addDevice);				
				addDevice.ImageIndex = (int)TreeIconValues.AddDeviceAction;
                addDevice.ToolBarBtnText = "Add Device";

                SANTreeNodeCommand launchStorageMgr = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(LaunchStorageMgr), "Storage Utility");
				list.Add(launchStorageMgr);
                launchStorageMgr.ImageIndex = (int)TreeIconValues.LaunchSMAction;
                launchStorageMgr.ToolBarBtnText = "Storage Utility";

                SANTreeNodeCommand renameSan = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(RenameSAN), "Rename");
                list.Add(renameSan);
                renameSan.ImageIndex = (int)TreeIconValues.RenameSanAction;
                renameSan.ToolBarBtnText = "Rename";

                ArrayList dbServerList = new ArrayList();
                if (sanDesc.GetDbServers(ref dbServerList) && dbServerList.Count > 0) 
                {
                    SANTreeNodeCommand launchDbServerDisplay = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(LaunchDbServerDisplay), "Server Control Panel");
                    list.Add(launchDbServerDisplay);
                    launchDbServerDisplay.ImageIndex = (int)TreeIconValues.LaunchSvrDAction;
                    launchDbServerDisplay.ToolBarBtnText = "Server Control Panel";
                }

                SANTreeNodeCommand portAssignments = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(PortAssignments), "iSCSI Assignments");
                list.Add(portAssignments);
                portAssignments.ImageIndex = (int)TreeIconValues.iSCSIPortAssignmentsIcon;
                portAssignments.ToolBarBtnText = "iSCSI Assignments";


				return list;
			}
		}

		/// <summary>
		/// One confirmation is enough when the configuration XML is on the shared drive. Otherwise
		/// a second warning follows, with No as its default button, since the system information
		/// saved so far cannot be recovered after removal.
		/// </summary>
		public void RemoveSAN()
		{          
            DialogResult dlgResult = MessageBox.Show(String.Format("Confirm if you would like to remove configuration information for this SAN. This does not affect the configuration on the devices on this SAN. Continue ?"),
				"", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dlgResult == DialogResult.Yes)
            {
                if (sanDesc.IsXMLOnSharedDrive())
                    RemoveSANNode();
                else
                {
                    dlgResult = MessageBox.Show(String.Format("It appears that the K2 system configuration file has not been saved to the V: drive on a configured server. If you choose to continue, you will not be able to recover K2 system information saved so far. Continue ?"),
                    "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                   if (dlgResult == DialogResult.Yes)
                   {
                       RemoveSANNode();
                   }
                }
            }
		}

        /// <summary>
        /// The active page is closed before the configuration is deleted and the node removed.
        /// Afterwards the top node is selected, or, with no nodes left, the menu and toolbar are
        /// reset. Nothing happens when the node is not in a SANTreeView.
        /// </summary>
        private void RemoveSANNode()
        {
            SANTreeView treeView = TreeView as SANTreeView;
            if (treeView != null)
            {
                treeView.CloseActivePage();
                sanDesc.DeleteSANConfiguration();
                Remove();
                if (treeView.Nodes.Count > 0)
                    treeView.SelectedNode = treeView.TopNode;
                else
                    treeView.ResetMenuAndToolbar();
            }
        }
        /// <summary>
        /// Nothing changes unless the dialog returns OK with a different name. The descriptor's
        /// RenameSAN runs first. Only when it returns true are the descriptor name, the XML Label
        /// attribute and the node text updated, so a false result leaves the XML and the tree as
        /// they were. Any exception is logged and reported in a message box.
        /// </summary>
        public void RenameSAN()
        {
            RenameSANDlg rename = new RenameSANDlg(sanDesc);
            DialogResult result = rename.ShowDialog();
            if (result == DialogResult.OK && rename.SANName != sanDesc.SANName)
            {
                try
                {
                    XmlNode sanNode = sanDesc.SANConfigXmlDoc.SelectSingleNode("/SAN");
                    if (sanNode != null)
                    {
                        if (sanDesc.RenameSAN(sanDesc.SANName, rename.SANName))
                        {
                            SANTreeView treeView = TreeView as SANTreeView;
                            if (treeView != null)
                            {
                                treeView.CloseActivePage();
                            }

                            sanDesc.SANName = rename.SANName;
				            sanNode.Attributes.GetNamedItem("Label").Value=rename.SANName;
				            Text = rename.SANName;
				            treeView.SelectedNode = this;
                        } else
                        {
                            MessageBox.Show("Could not rename the K2 system because of failure to write to the registry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Could not update the K2 system name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                catch (Exception ex)
                {
                    log.Write("SANNode:RenameSAN() " + ex.Message);
                    MessageBox.Show("Could not update the K2 system name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
			}
        }

        public void LaunchStorageMgr()
        {
            sanDesc.LaunchStorageManager();
        }

        public void LaunchDbServerDisplay()
        {
            sanDesc.LaunchDbServerViewer();
        }

		/// <summary>
		/// Adds a Device element of the chosen type under /SAN, with a placeholder hostname
		/// numbered one past the current count of that type. For example, a SAN that already has
		/// two servers gets "[K2 Server3]". CanAddDevice may refuse a K2 server above the limit,
		/// and then nothing is added.
		/// </summary>
		public void AddDevice()
		{
			AddDeviceDlg addDevice = new AddDeviceDlg();
            addDevice.SANType = sanDesc.SANType;
            DialogResult result = addDevice.ShowDialog();
                        
			if(result == DialogResult.OK)
			{	
                DeviceTypeEnum deviceTypeToAdd = addDevice.DeviceType;
                if (!CanAddDevice(deviceTypeToAdd))
                    return;

				XmlElement    sanElement = (XmlElement)sanDesc.SANConfigXmlDoc.SelectSingleNode("/SAN");
				XmlElement    deviceNode = sanDesc.SANConfigXmlDoc.CreateElement("Device");
				XmlAttribute  deviceTypeAttribute = sanDesc.SANConfigXmlDoc.CreateAttribute("DeviceType");
				XmlAttribute  hostnameattribute = sanDesc.SANConfigXmlDoc.CreateAttribute("Hostname");

                // A device type with no branch here leaves both new attribute values as empty
                // strings.
                if (deviceTypeToAdd == DeviceTypeEnum.K2Server)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.K2Server.ToString();
                    hostnameattribute.Value = String.Format("[K2 Server{0}]", sanDesc.GetServerCount() + 1);
                }
                else if (deviceTypeToAdd == DeviceTypeEnum.EthernetSwitch)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.EthernetSwitch.ToString();
                    hostnameattribute.Value = String.Format("[EthernetSwitch{0}]", sanDesc.GetEthernetSwitchCount() + 1);
                }
                else if (deviceTypeToAdd == DeviceTypeEnum.GenericClient)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.GenericClient.ToString();
                    hostnameattribute.Value = String.Format("[GenericClient{0}]", sanDesc.GetiSCSIClientCount() + 1);
                }
                else if (deviceTypeToAdd == DeviceTypeEnum.MediaClient)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.MediaClient.ToString();
                    hostnameattribute.Value = String.Format("[K2 Media Client{0}]", sanDesc.GetMXiSCSIClientCount() + 1);
                }
                else if (deviceTypeToAdd == DeviceTypeEnum.FibreChannelSwitch)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.FibreChannelSwitch.ToString();
                    hostnameattribute.Value = String.Format("[FibreChannelSwitch{0}]", sanDesc.GetFCSwitchCount() + 1);
                }
                else if (deviceTypeToAdd == DeviceTypeEnum.K2Appliance)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.K2Appliance.ToString();
                    hostnameattribute.Value = String.Format("[K2Appliance{0}]", sanDesc.GetK2ApplianceCount() + 1);
                }
                else if (deviceTypeToAdd == DeviceTypeEnum.SummitSCSIClient)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.SummitSCSIClient.ToString();
                    hostnameattribute.Value = String.Format("[K2 Summit{0}]", sanDesc.GetSummitSCSIClientCount() + 1);
                }
                else if (deviceTypeToAdd == DeviceTypeEnum.MacClient)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.MacClient.ToString();
                    hostnameattribute.Value = String.Format("[MacClient{0}]", sanDesc.GetMacClientCount() + 1);
                }
                else if (deviceTypeToAdd == DeviceTypeEnum.STRATUSServer)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.STRATUSServer.ToString();
                    hostnameattribute.Value = String.Format("[STRATUS Server{0}]", sanDesc.GetStratusServerCount() + 1);
                }
                else if (deviceTypeToAdd == DeviceTypeEnum.GVIOClient)
                {
                    deviceTypeAttribute.Value = DeviceTypeEnum.GVIOClient.ToString();
                    hostnameattribute.Value = String.Format("[GVIO Client{0}]", sanDesc.GetGVIOCount() + 1);
                }

				// The element is in the document before AddDeviceNode hands that document to the
				// new node's Initialize.
				deviceNode.Attributes.SetNamedItem(deviceTypeAttribute);	
				deviceNode.Attributes.SetNamedItem(hostnameattribute);	
				sanElement.AppendChild(deviceNode);

                AddDeviceNode(deviceTypeAttribute.Value, hostnameattribute.Value);
                // Resetting first disables every unconfigured device, the new one included, so
                // that FindNextDeviceToConfigure starts from a known state before it enables the
                // next ones.
                ResetEnableConfigFlag();
                FindNextDeviceToConfigure();				
			}
		}

		/// <summary>
		/// Transforms the whole configuration document with PortAssignments.xsl from the current
		/// directory into PortAssignments.html, then opens the report in Internet Explorer. A
		/// missing stylesheet is reported before anything is written; transform or launch errors
		/// are shown and logged.
		/// </summary>
		public void PortAssignments()
		{
			XmlTextWriter xtw = null;
			string strXsl = Path.Combine(Environment.CurrentDirectory, "PortAssignments.xsl");
			string strHtml = Path.Combine(Environment.CurrentDirectory, "PortAssignments.html");

            if (!File.Exists(strXsl))
            {
                MessageBox.Show("Cannot locate file " + strXsl + " to generate the iSCSI port assignments report", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

			try
			{
                XmlElement root = sanDesc.SANConfigXmlDoc.DocumentElement;
				XPathNavigator nav = root.CreateNavigator();

				XslTransform xslt = new XslTransform();
				xslt.Load(strXsl);

				xtw =  new XmlTextWriter("PortAssignments.html", null);
				xslt.Transform(nav, null, xtw, null);
				// Closed before the browser opens it, so the report is complete on disk.
				xtw.Close();

				Process p = new Process();
				p.StartInfo.FileName = "IExplore.exe";
				p.StartInfo.Arguments = strHtml;
				p.Start();
			}
			catch(Exception e)
			{
				MessageBox.Show("Cannot display " + strHtml + " to generate the iSCSI port assignments report", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                log.Write(e.Message);
			}
			finally
			{
				// Closed in finally as well, so the HTML file is not left open when the transform
				// fails.
				if (xtw != null)
					xtw.Close();
			}
		}

        /// <summary>
        /// The node is added to Nodes before Initialize receives the configuration document. Its
        /// removal event is wired to DeviceRemoved, so deleting a device saves the configuration
        /// and recomputes the configuration order.
        /// </summary>
        private void AddDeviceNode(string devType, string nameOfDevice)
        {            
            DeviceNode newDevice = new DeviceNode(devType, nameOfDevice);
			Nodes.Add(newDevice);
            newDevice.Initialize(sanDesc.SANConfigXmlDoc);
            newDevice.onRemoved += new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnDeviceRemoved(this.DeviceRemoved);
        }

        /// <summary>
        /// Sets the node text and adds one child per /SAN/Device element, in document order;
        /// FindNextDeviceToConfigure scans the children in that same order. Devices typed XCode are
        /// rewritten in the XML as GVIOClient, and xdocUpdate is set so the change can be saved.
        /// </summary>
        private void PopulateDevices(out bool xdocUpdate)
		{
            xdocUpdate = false;
			Text = sanDesc.SANName;
            XmlNodeList nodeList = sanDesc.SANConfigXmlDoc.SelectNodes("/SAN/Device");
			foreach (XmlElement deviceNode in nodeList)
			{
                string devType = deviceNode.GetAttribute("DeviceType");
                if ( devType == DeviceTypeEnum.XCode.ToString())
                {
                    deviceNode.SetAttribute("DeviceType", DeviceTypeEnum.GVIOClient.ToString());
                    devType = DeviceTypeEnum.GVIOClient.ToString();
                    xdocUpdate = true;
                }
                string nameOfDevice = deviceNode.GetAttribute("Hostname");
                AddDeviceNode(devType, nameOfDevice);
			}
            ResetEnableConfigFlag();
            FindNextDeviceToConfigure();
		}

        /// <summary>
        /// Saves the configuration with a trap. It then checks the file system client count, unless
        /// the device last chosen for configuration is the file system server, and finally chooses
        /// the next device.
        /// </summary>
        public void CompletedDeviceConfig()
        {
            SaveConfiguration(true);
            if (nextDeviceToConfigure != this.sanDesc.GetFSServerName(true))  // Do not verify client count on the fs server
            {
                this.sanDesc.VerifyFileSystemClientCount();
            }
            FindNextDeviceToConfigure();
        }

        /// <summary>
        /// Saves with a trap, then recomputes which devices are enabled: all unconfigured ones are
        /// disabled, and the next ones are enabled again.
        /// </summary>
        public void DeviceRemoved()
        {
            SaveConfiguration(true);
            ResetEnableConfigFlag();
            FindNextDeviceToConfigure();

        }

        public void ResetEnableConfigFlag()
        {
            // Set EnableConfig flag to false on all unconfigured devices. These are initialized to true and would be left 
            // so after configuration for, say, an Ethernet switch is complete
            nextDeviceToConfigure = String.Empty;
            // Each child is cast to DeviceNode, so the SAN node must hold only DeviceNode children
            // or this loop throws InvalidCastException.
            foreach (DeviceNode deviceNode in this.Nodes)
            {
                if (!deviceNode.IsConfigured())
                {
                    deviceNode.DisableConfiguration();
                }
            }
        }

        /// <summary>
        /// Servers come first. The first unconfigured server in tree order is enabled, wired to the
        /// completion and removal handlers, selected and recorded as the next device, and the scan
        /// stops there. foundClient is set only when a configured server is passed. Clients are
        /// therefore considered only when at least one server exists and all servers are
        /// configured. In that case every unconfigured client is enabled and wired, and the first
        /// of them is selected and recorded.
        /// </summary>
        private void FindNextDeviceToConfigure()
        {
            // We need to configure servers first
            bool foundServer = false;
            bool foundClient = false;
            foreach (DeviceNode deviceNode in this.Nodes)
            {
                if (deviceNode.IsServer())
                {
                    if (!deviceNode.IsConfigured())
                    {
                        deviceNode.EnableConfiguration();
                        nextDeviceToConfigure = deviceNode.Text;
                        // Each pass detaches the handlers before attaching them, so a node holds
                        // each one once however often it is chosen.
                        deviceNode.onComplete  -= new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnConfigComplete(this.CompletedDeviceConfig);
                        deviceNode.onComplete  += new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnConfigComplete(this.CompletedDeviceConfig);
                        deviceNode.onRemoved -= new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnDeviceRemoved(this.DeviceRemoved);
                        deviceNode.onRemoved += new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnDeviceRemoved(this.DeviceRemoved);
                        TreeView.SelectedNode = deviceNode;
                        foundServer = true;
                        break;
                    }
                    foundClient = true;
                }
            }
            bool doOnce = false;
            // For example, with children [Server A configured, Client B, Client C], the first loop
            // finds no unconfigured server but sets foundClient. B and C are then both enabled,
            // and B is selected and recorded. With no servers at all, no client is enabled.
            if (!foundServer && foundClient)
            {
                foreach (DeviceNode deviceNode in this.Nodes)
                {
                    if (!deviceNode.IsServer() && !deviceNode.IsConfigured())
                    {
                        if (!doOnce)
                        {
                            doOnce = true;
                            nextDeviceToConfigure = deviceNode.Text;
                            deviceNode.EnableConfiguration();
                            deviceNode.onComplete  -= new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnConfigComplete(this.CompletedDeviceConfig);
                            deviceNode.onComplete  += new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnConfigComplete(this.CompletedDeviceConfig);
                            deviceNode.onRemoved -= new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnDeviceRemoved(this.DeviceRemoved);
                            deviceNode.onRemoved += new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnDeviceRemoved(this.DeviceRemoved);
                            TreeView.SelectedNode = deviceNode;
                        } else
                        {
                            deviceNode.EnableConfiguration();
                            deviceNode.onComplete  -= new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnConfigComplete(this.CompletedDeviceConfig);
                            deviceNode.onComplete  += new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnConfigComplete(this.CompletedDeviceConfig);
                            deviceNode.onRemoved -= new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnDeviceRemoved(this.DeviceRemoved);
                            deviceNode.onRemoved += new IxmeZo.Utility.SANConfig.SANConfigApp.DeviceNode.OnDeviceRemoved(this.DeviceRemoved);
                        }                            

                    }
                }
            }
            // Also reached when the SAN has clients but no servers, because the client pass never
            // ran.
            if (!foundServer && !doOnce)
            {
                // No devices to configure
                TreeView.SelectedNode = this;
            }
        }

        /// <summary>
        /// sendTrap is passed straight to the descriptor's SaveSanConfig; both callers in this
        /// class pass true.
        /// </summary>
        public void SaveConfiguration(bool sendTrap)
        {
            sanDesc.SaveSanConfig(sendTrap);
        }

        /// <summary>
        /// Does nothing when already offline. After confirmation, configured media clients are
        /// taken offline in tree order, and the loop stops at the first failure, so earlier clients
        /// stay offline. The SAN is marked offline only if all of them succeeded, but the
        /// descriptor's OnlineState is written either way.
        /// </summary>
        public void TakeSANOffline()
        {
            if (!isOnline)
                return;

            bool success = true;
			if (DialogResult.Yes == MessageBox.Show("This will take all of the configured K2 Media clients offline.  Do you wish to continue with taking this K2 System offline?",
				"",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question))
            {
                foreach (DeviceNode deviceNode in this.Nodes)
                {
                    if (DeviceTypeEnum.MediaClient.ToString() == deviceNode.DeviceType)
                    {
                        if (deviceNode.IsConfigured())
                        {
                            success = deviceNode.TakeMxDeviceOffline();
                            if (!success)
                                break;
                        }
                    }
                }
                if (success)
                {
                    isOnline = false;
                }
                sanDesc.OnlineState = isOnline;
                // Selecting the parent and then this node changes the selection twice, so
                // selection handling runs again for this node even though it was already selected.
                TreeView.SelectedNode = Parent;
                TreeView.SelectedNode = this;
            }
        }

        /// <summary>
        /// No confirmation is asked here. Configured media clients are brought online in order,
        /// stopping at the first failure. isOnline takes that outcome, so a single failure leaves
        /// the SAN marked offline.
        /// </summary>
        public void BringSANOnline()
        {			
            if (isOnline)
                return;

            bool success = true;
			foreach (DeviceNode deviceNode in this.Nodes)
			{
                if (DeviceTypeEnum.MediaClient.ToString() == deviceNode.DeviceType)
                {
                    if (deviceNode.IsConfigured())
                    {
                        success = deviceNode.BringMxDeviceOnline();
			            if (!success)
				            break;
                    }
                }
			}
            isOnline = success;
            sanDesc.OnlineState = isOnline;
            TreeView.SelectedNode = Parent;
            TreeView.SelectedNode = this;
        }

        /// <summary>
        /// Limits the number of servers by system type and redundancy: standalone types allow 1, or
        /// 2 when redundant, and LAN (Level 3) allows 2, or 4 when redundant. Other system types have no
        /// limit here.
        /// </summary>
        private bool CanAddDevice(DeviceTypeEnum deviceTypeToAdd)
        {
            bool okToAdd = true;
            // For example, a redundant LAN system with 4 servers refuses a fifth, while a
            // non-redundant SNFS system with no server accepts its first. Device types other than
            // K2Server always pass.
            if (deviceTypeToAdd == DeviceTypeEnum.K2Server)
            {
                if (sanDesc.SANType == SANTypeEnum.SNFS.ToString() || 
                    sanDesc.SANType == SANTypeEnum.IFS.ToString())
                {
			        if (!sanDesc.Redundant)
                    {
                        if (sanDesc.GetServerCount() == 1)
                        {
                            MessageBox.Show("This K2 system already has a K2 Server. You cannot add another K2 Server", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            okToAdd = false;
                        }                           
                    } else
                    {
                        if (sanDesc.GetServerCount() == 2)
                        {
                            MessageBox.Show("This K2 system already has 2 redundant K2 Servers. You cannot add another K2 Server", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            okToAdd = false;
                        }
                    }	    
                }
            }
			
            // A SAN type matches at most one of the two blocks, so at most one error message is
            // shown.
            if (deviceTypeToAdd == DeviceTypeEnum.K2Server)
            {
                if (sanDesc.SANType == SANTypeEnum.LAN.ToString())
                {
			        if (!sanDesc.Redundant)
                    {
                        if (sanDesc.GetServerCount() == 2)
                        {
                            MessageBox.Show("This Level 3 K2 system already has 2 K2 Server. You cannot add another K2 Server", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            okToAdd = false;
                        }
                    } else
                    {
                        if (sanDesc.GetServerCount() == 4)
                        {
                            MessageBox.Show("This K2 system already has 4 K2 Servers. You cannot add another K2 Server", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            okToAdd = false; 
                        }
                    }	    
                }
            }
            return okToAdd;
        }
	}
}
