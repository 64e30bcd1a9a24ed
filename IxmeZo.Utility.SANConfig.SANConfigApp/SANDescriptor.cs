using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Mseries.Security;
using utils = IxmeZo.Utility.SANConfig.CommonLib.Utils;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// One K2 system: its attributes, its system XML (the /SAN document with one Device element per
    /// device) and the lock and credentials it is configured with. It is saved as
    /// <sanConfigFileDir>/<SANName>.xml and listed in the known-systems file.
    /// </summary>
    public class SANDescriptor : IDisposable
    {
        public string SANName = string.Empty;
        public string SANType = string.Empty;
        public string CustomSANType = string.Empty;
        public bool Redundant;
        public bool IsLiveProduction = true;
        public string UniqueId = Guid.NewGuid().ToString();
        public uint IPBase = 192u;
        public uint PortBase = 31820u;
        public bool OnlineState = true;
        public XmlDocument SANConfigXmlDoc;
        public UserCredentials UserCredentials;
        public SANLock SanLock;

        private Logger log = new Logger();

        public SANDescriptor()
        {
            log.CreateLog("IxmeZo K2 Config");
        }

        public void Dispose()
        {
            if (SanLock != null)
            {
                SanLock.Dispose();
                SanLock = null;
            }
        }

        private string ConfigFile(string sanName)
        {
            return Path.Combine(utils.sanConfigFileDir, sanName + ".xml");
        }

        /// <summary>
        /// A system's name also names its file: false, after telling the user, when it is empty or
        /// cannot name a file.
        /// </summary>
        public static bool CheckSANName(string sanName)
        {
            if (sanName == string.Empty || sanName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                MessageBox.Show("Enter a K2 system name that can also name a file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the system XML and its known-systems entry (Name, UniqueId and, once a primary
        /// file system server is named, Server).
        /// </summary>
        public void SaveSanConfig(bool sendTrap)
        {
            Directory.CreateDirectory(utils.sanConfigFileDir);
            SANConfigXmlDoc.Save(ConfigFile(SANName));

            XmlDocument known = LoadKnownSystems();
            XmlElement system = FindKnownSystem(known, SANName);
            if (system == null)
            {
                system = known.CreateElement("System");
                known.DocumentElement.SelectSingleNode("KnownSystems").AppendChild(system);
                system.SetAttribute("Name", SANName);
            }
            system.SetAttribute("UniqueId", UniqueId);
            string server = GetFSServerName(true);
            if (server != string.Empty)
                system.SetAttribute("Server", server);
            known.Save(utils.sanConfigFile);
        }

        private XmlDocument LoadKnownSystems()
        {
            XmlDocument known = new XmlDocument();
            if (File.Exists(utils.sanConfigFile))
                known.Load(utils.sanConfigFile);
            else
                known.LoadXml("<Settings><KnownSystems/></Settings>");
            return known;
        }

        private XmlElement FindKnownSystem(XmlDocument known, string sanName)
        {
            foreach (XmlElement system in known.DocumentElement.SelectNodes("KnownSystems/System"))
            {
                if (system.GetAttribute("Name") == sanName)
                    return system;
            }
            return null;
        }

        /// <summary>
        /// Forgets the system on this machine: its file and its known-systems entry.
        /// </summary>
        public void DeleteSANConfiguration()
        {
            try
            {
                File.Delete(ConfigFile(SANName));
                XmlDocument known = LoadKnownSystems();
                XmlElement system = FindKnownSystem(known, SANName);
                if (system != null)
                {
                    system.ParentNode.RemoveChild(system);
                    known.Save(utils.sanConfigFile);
                }
            }
            catch (Exception ex)
            {
                log.Write("DeleteSANConfiguration " + ex.Message);
            }
            Dispose();
        }

        /// <summary>
        /// Moves the system's file (with its new Label) and known-systems entry to the new name;
        /// false, with both as they were, when either cannot be written or the new name is taken.
        /// </summary>
        public bool RenameSAN(string oldName, string newName)
        {
            try
            {
                XmlDocument known = LoadKnownSystems();
                if (FindKnownSystem(known, newName) != null || File.Exists(ConfigFile(newName)))
                    return false;
                // The new file is written first: the entry is changed only once it stands.
                XmlDocument renamed = (XmlDocument)SANConfigXmlDoc.Clone();
                renamed.DocumentElement.SetAttribute("Label", newName);
                renamed.Save(ConfigFile(newName));
                XmlElement system = FindKnownSystem(known, oldName);
                if (system != null)
                {
                    system.SetAttribute("Name", newName);
                    known.Save(utils.sanConfigFile);
                }
                File.Delete(ConfigFile(oldName));
                return true;
            }
            catch (Exception ex)
            {
                log.Write("RenameSAN " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The system's file reaches the shared drive only through a configured primary file
        /// system server.
        /// </summary>
        public bool IsXMLOnSharedDrive()
        {
            return GetFSServerName(true) != string.Empty;
        }

        private int CountDevices(params DeviceTypeEnum[] types)
        {
            int count = 0;
            foreach (DeviceTypeEnum type in types)
            {
                count += SANConfigXmlDoc.SelectNodes(string.Format("/SAN/Device[@DeviceType='{0}']", type)).Count;
            }
            return count;
        }

        public int GetServerCount()
        {
            return CountDevices(DeviceTypeEnum.K2Server);
        }

        public int GetEthernetSwitchCount()
        {
            return CountDevices(DeviceTypeEnum.EthernetSwitch);
        }

        public int GetiSCSIClientCount()
        {
            return CountDevices(DeviceTypeEnum.GenericClient);
        }

        public int GetMXiSCSIClientCount()
        {
            return CountDevices(DeviceTypeEnum.MediaClient);
        }

        public int GetFCSwitchCount()
        {
            return CountDevices(DeviceTypeEnum.FibreChannelSwitch);
        }

        public int GetK2ApplianceCount()
        {
            return CountDevices(DeviceTypeEnum.K2Appliance);
        }

        public int GetSummitSCSIClientCount()
        {
            return CountDevices(DeviceTypeEnum.SummitSCSIClient);
        }

        public int GetMacClientCount()
        {
            return CountDevices(DeviceTypeEnum.MacClient);
        }

        public int GetStratusServerCount()
        {
            return CountDevices(DeviceTypeEnum.STRATUSServer);
        }

        public int GetGVIOCount()
        {
            return CountDevices(DeviceTypeEnum.GVIOClient, DeviceTypeEnum.XCode);
        }

        /// <summary>
        /// Hostname of the primary (priority 0) or secondary (priority 1) file system server, empty
        /// when none is configured.
        /// </summary>
        public string GetFSServerName(bool primary)
        {
            string xpath = string.Format("/SAN/Device[DeviceConfiguration/*/@FSServerPriority='{0}']", primary ? 0 : 1);
            XmlElement device = SANConfigXmlDoc.SelectSingleNode(xpath) as XmlElement;
            return device == null ? string.Empty : device.GetAttribute("Hostname");
        }

        public bool GetDbServers(ref ArrayList dbServers)
        {
            XmlNodeList devices = SANConfigXmlDoc.SelectNodes(string.Format("/SAN/Device[Roles/Role/@RoleType='{0}']", RoleTypeEnum.K2Db));
            foreach (XmlElement device in devices)
            {
                dbServers.Add(device.GetAttribute("Hostname"));
            }
            return true;
        }

        /// <summary>
        /// Warns when clients are configured before any file system server they could use.
        /// </summary>
        public void VerifyFileSystemClientCount()
        {
            int clients = SANConfigXmlDoc.SelectNodes("/SAN/Device[DeviceConfiguration and @DeviceType!='K2Server' and @DeviceType!='STRATUSServer' and @DeviceType!='EthernetSwitch' and @DeviceType!='FibreChannelSwitch']").Count;
            if (clients > 0 && GetFSServerName(true) == string.Empty)
            {
                MessageBox.Show("This K2 system has configured clients but no configured file system server.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public void LaunchStorageManager()
        {
            Launch("StorageUtility.exe", GetFSServerName(true));
        }

        public void LaunchDbServerViewer()
        {
            ArrayList dbServers = new ArrayList();
            GetDbServers(ref dbServers);
            Launch("ServerControlPanel.exe", dbServers.Count > 0 ? (string)dbServers[0] : string.Empty);
        }

        private void Launch(string program, string server)
        {
            try
            {
                Process.Start(program, server);
            }
            catch (Exception ex)
            {
                log.Write("Launch " + program + " " + ex.Message);
                MessageBox.Show("Could not start " + program + ".", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
