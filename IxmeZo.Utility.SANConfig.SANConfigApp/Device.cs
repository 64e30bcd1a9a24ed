using System.Xml;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// A device of a K2 system as the tree configures it. Devices without their own class have a
    /// summary page and a network page only.
    /// </summary>
    public class Device
    {
        protected string devType;
        protected string hostName;
        private bool configured;
        private ServerNwConfiguration nwConfig;

        public Device(string devType, string hostName)
        {
            this.devType = devType;
            this.hostName = hostName;
            nwConfig = new ServerNwConfiguration(hostName);
        }

        public static Device Create(string devType, string hostName)
        {
            if (devType == DeviceTypeEnum.K2Server.ToString() || devType == DeviceTypeEnum.STRATUSServer.ToString())
                return new SANServer(devType, hostName);
            return new Device(devType, hostName);
        }

        public virtual string Hostname
        {
            get { return hostName; }
            set
            {
                nwConfig.SetUrl(value);
                hostName = value;
            }
        }

        /// <summary>
        /// Names the device: its Device element in the system XML and every proxy follow.
        /// </summary>
        public void Rename(XmlDocument sanConfigXmlDoc, string newName)
        {
            XmlElement element = sanConfigXmlDoc.SelectSingleNode(string.Format("/SAN/Device[@Hostname='{0}']", hostName)) as XmlElement;
            if (element != null)
                element.SetAttribute("Hostname", newName);
            Hostname = newName;
        }

        /// <summary>
        /// The device's element of one configuration page, under its DeviceConfiguration; made
        /// when missing.
        /// </summary>
        public XmlElement ConfigurationElement(XmlDocument sanConfigXmlDoc, string pageIdentifier)
        {
            XmlElement devConfig = sanConfigXmlDoc.SelectSingleNode(string.Format("/SAN/Device[@Hostname='{0}']/DeviceConfiguration", hostName)) as XmlElement;
            XmlElement element = devConfig.SelectSingleNode(pageIdentifier) as XmlElement;
            if (element == null)
            {
                element = sanConfigXmlDoc.CreateElement(pageIdentifier);
                devConfig.AppendChild(element);
            }
            return element;
        }

        public string DeviceType
        {
            get { return devType; }
        }

        public bool Configured
        {
            get { return configured; }
            set { configured = value; }
        }

        public ServerNwConfiguration NetworkConfiguration
        {
            get { return nwConfig; }
        }

        public virtual WizardPage GetSummaryPage()
        {
            return new ServerSummaryPg();
        }

        public virtual WizardPage GetPropertyPage(string pageIdentifier)
        {
            if (pageIdentifier == "NetworkConfiguration")
                return new ServerNetworkConfigPg();
            return null;
        }

        public virtual WizardPage[] GetWizardPages()
        {
            return new WizardPage[] { new ServerSummaryPg() };
        }

        public virtual CommandsList DeviceCommands
        {
            get { return new CommandsList(); }
        }

        /// <summary>
        /// A device without services of its own has nothing to return to factory state.
        /// </summary>
        public virtual bool Purge()
        {
            return true;
        }
    }
}
