/*
 * Tree nodes for the devices of a K2 system and for their configuration pages. A DeviceNode is
 * tied to its Device element in the system XML by hostname. Initialize must run before the node's
 * commands or pages are used, since it stores the document and rebuilds the child PageNodes from
 * what the device has configured. Configure runs the device wizard and raises onComplete on
 * success. RemoveDevice purges the device, drops its element and node, and raises onRemoved. Both
 * nodes expect to sit below a SANNode, where they find the system descriptor.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Tree node of one device of a system. Its children are the device's configuration pages,
    /// one per element under the device's DeviceConfiguration. An unconfigured device is configured
    /// through its wizard once the system enables it.
    /// </summary>
    public class DeviceNode : SANTreeNodeBase
    {
        public delegate void OnConfigComplete();
        public delegate void OnDeviceRemoved();
        public event OnConfigComplete onComplete;
        public event OnDeviceRemoved onRemoved;

        private Device device;
        private XmlDocument sanConfigXmlDoc;
        /// <summary>
        /// Set by the owner through Enable/DisableConfiguration; while false the Configure command
        /// is not offered.
        /// </summary>
        private bool configEnabled = true;

        public DeviceNode(string devType, string nameOfDevice)
        {
            Text = nameOfDevice;
            device = Device.Create(devType, nameOfDevice);
        }

        public string DeviceType
        {
            get { return device.DeviceType; }
        }

        private SANDescriptor SanDesc
        {
            // Valid only while the node is attached directly under a SANNode.
            get { return ((SANNode)Parent).sanDesc; }
        }

        private XmlElement DeviceElement
        {
            // Finds the element by the device's current Hostname; returns null when no element has
            // that hostname.
            get { return sanConfigXmlDoc.SelectSingleNode(string.Format("/SAN/Device[@Hostname='{0}']", device.Hostname)) as XmlElement; }
        }

        public void Initialize(XmlDocument xdoc)
        {
            sanConfigXmlDoc = xdoc;
            // Children are rebuilt from scratch, so Initialize can be called again after a
            // configuration change.
            Nodes.Clear();
            XmlElement element = DeviceElement;
            // Configured means the element has a DeviceConfiguration child, whatever that child
            // contains.
            device.Configured = element != null && element.SelectSingleNode("DeviceConfiguration") != null;
            if (device.Configured)
            {
                foreach (XmlNode page in element.SelectNodes("DeviceConfiguration/*"))
                {
                    // Configuration elements with no matching property page get no tree node.
                    if (device.GetPropertyPage(page.Name) != null)
                        Nodes.Add(new PageNode(device, page.Name));
                }
            }
            SetImage();
        }

        private void SetImage()
        {
            TreeIconValues icon;
            string t = device.DeviceType;
            // Any type not listed, including MX devices, falls back to the MX icon.
            if (t == DeviceTypeEnum.K2Server.ToString() || t == DeviceTypeEnum.STRATUSServer.ToString())
                icon = TreeIconValues.K2UnconfIcon;
            else if (t == DeviceTypeEnum.EthernetSwitch.ToString())
                icon = TreeIconValues.SwitchUnconfIcon;
            else if (t == DeviceTypeEnum.FibreChannelSwitch.ToString())
                icon = TreeIconValues.FCSwitchUnconfIcon;
            else if (t == DeviceTypeEnum.MacClient.ToString())
                icon = TreeIconValues.MacUnconfIcon;
            else if (t == DeviceTypeEnum.GenericClient.ToString())
                icon = TreeIconValues.IscsiClientUnconfIcon;
            else
                icon = TreeIconValues.MXUnconfIcon;
            // Each device has its unconfigured, configured and offline icons in that order.
            ImageIndex = SelectedImageIndex = (int)icon + (device.Configured ? 1 : 0);
        }

        public bool IsConfigured()
        {
            return device.Configured;
        }

        public bool IsServer()
        {
            return device is SANServer;
        }

        public void EnableConfiguration()
        {
            configEnabled = true;
        }

        public void DisableConfiguration()
        {
            configEnabled = false;
        }

        public override CommandsList Commands
        {
            get
            {
                CommandsList list = new CommandsList();
                // Configure is offered only for an unconfigured device while configuration is
                // enabled; Remove is always present, followed by the device's own commands.
                if (configEnabled && !device.Configured)
                {
                    SANTreeNodeCommand configure = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(Configure), "Configure");
                    configure.ImageIndex = (int)TreeIconValues.ConfigureAction;
                    configure.ToolBarBtnText = "Configure";
                    list.Add(configure);
                }
                SANTreeNodeCommand remove = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(RemoveDevice), "Remove");
                remove.ImageIndex = (int)TreeIconValues.RemoveDeviceAction;
                remove.ToolBarBtnText = "Remove";
                list.Add(remove);
                foreach (SANTreeNodeCommand command in device.DeviceCommands)
                {
                    list.Add(command);
                }
                return list;
            }
        }

        public override Form GetConfigurationPage()
        {
            // Shows only the device's summary page.
            WizardPageHost host = new WizardPageHost(false);
            host.AddControls(new WizardPage[] { device.GetSummaryPage() });
            host.SetSANConfig(SanDesc);
            host.SetDeviceConfig(device);
            return host;
        }

        /// <summary>
        /// Runs the device's wizard; its pages write under the device's DeviceConfiguration, which
        /// is taken away again when the wizard is cancelled.
        /// </summary>
        public void Configure()
        {
            XmlElement element = DeviceElement;
            // Added before the wizard opens so its pages have a DeviceConfiguration to write
            // under; this also makes Initialize see the device as configured afterwards.
            XmlElement devConfig = sanConfigXmlDoc.CreateElement("DeviceConfiguration");
            element.AppendChild(devConfig);

            WizardPageHost host = new WizardPageHost();
            host.AddControls(device.GetWizardPages());
            host.SetSANConfig(SanDesc);
            host.SetDeviceConfig(device);
            if (host.ShowDialog() == DialogResult.OK)
            {
                // The caption takes the hostname the device has after the wizard.
                Text = device.Hostname;
                Initialize(sanConfigXmlDoc);
                if (onComplete != null)
                    onComplete();
            }
            else
            {
                // Cancelling removes the element along with anything the pages wrote, leaving the
                // device unconfigured.
                devConfig.ParentNode.RemoveChild(devConfig);
            }
        }

        public void RemoveDevice()
        {
            if (MessageBox.Show(String.Format("Confirm if you would like to remove {0} from this K2 system.", Text), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // Purge failures only warn; the device is removed from the system either way.
            if (device.Configured)
            {
                try
                {
                    if (!device.Purge())
                        MessageBox.Show("The device could not be returned to its unconfigured state.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (Exception)
                {
                    MessageBox.Show("The device could not be reached to return it to its unconfigured state.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            SANTreeView treeView = TreeView as SANTreeView;
            // The open page is closed before the XML element and node go away.
            treeView.CloseActivePage();
            XmlElement element = DeviceElement;
            element.ParentNode.RemoveChild(element);
            Remove();
            // Raised after Remove(), so handlers can no longer reach the system through this
            // node's parent.
            if (onRemoved != null)
                onRemoved();
        }

        public bool TakeMxDeviceOffline()
        {
            return SetMxOnline(false);
        }

        public bool BringMxDeviceOnline()
        {
            return SetMxOnline(true);
        }

        private bool SetMxOnline(bool online)
        {
            try
            {
                string url = String.Format("http://{0}:{1}/MxServer", device.Hostname, MainForm.sanConfigPort);
                MxClientInterface.IMxConfiguration mx = (MxClientInterface.IMxConfiguration)Activator.GetObject(typeof(MxClientInterface.IMxConfiguration), url);
                return mx.SetOnline(online);
            }
            catch (Exception)
            {
                // Any failure, including an unreachable host, is reported as false.
                return false;
            }
        }
    }

    /// <summary>
    /// One configuration page of a configured device.
    /// </summary>
    public class PageNode : SANTreeNodeBase
    {
        private Device device;
        private string pageIdentifier;

        public PageNode(Device device, string pageIdentifier)
        {
            this.device = device;
            this.pageIdentifier = pageIdentifier;
            Text = pageIdentifier;
            ImageIndex = SelectedImageIndex = (int)TreeIconValues.PageIcon;
        }

        public override Form GetConfigurationPage()
        {
            WizardPageHost host = new WizardPageHost(false);
            host.AddControls(new WizardPage[] { device.GetPropertyPage(pageIdentifier) });
            // Expects the tree order SANNode, then DeviceNode, then PageNode.
            host.SetSANConfig(((SANNode)Parent.Parent).sanDesc);
            host.SetDeviceConfig(device);
            return host;
        }
    }
}
