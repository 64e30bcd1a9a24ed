using System;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace IxmeZo.Utility.SANConfig.SANCfgMgr
{
	#region SANConfigMgr
    public class SANConfigMgr : MarshalByRefObject, ISANCfgMgr
    {
        XmlDocument xdocFromK2 = new XmlDocument();
        XmlDocument xdocFromRAID = new XmlDocument();
        XmlDocument xdocToReturn = new XmlDocument();

        private int httpPort;
        private int tcpPort;
        private CommonLib.Logger log;

		public SANConfigMgr()
        {
            log = new CommonLib.Logger();
            log.CreateLog("IxmeZo K2 Config");

            xdocToReturn.CreateXmlDeclaration("1.0", null, null);

			int timeout;
			Utility.ServerUtil.ChannelSettings.GetSANConfigChannelSettings("IxmeZo K2 Config", out httpPort, out tcpPort, out timeout);

			// Register HTTP Channel to access SANServer
			System.Collections.IDictionary properties = new System.Collections.Hashtable();
			properties["timeout"] = timeout;
            properties["proxyName"] = null;
            properties["proxyPort"] = -1;
			System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider serverSinkProvider = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
			serverSinkProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
			System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider clientSinkProvider = new System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider();
			clientSinkProvider.Next = new CommonLib.ResponseBufferSinkProvider();
			System.Runtime.Remoting.Channels.Http.HttpChannel channel =	new System.Runtime.Remoting.Channels.Http.HttpChannel(properties, clientSinkProvider, serverSinkProvider);
			System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel);
		}

        /// <summary>
        /// Gets whole XML of a K2 system configuration made of XML having SAN, Device as the
        /// main nodes which can be used by CornerStone to populate K2 tree.
        /// Input : K2 UID
        /// Output: K2 XML (with SAN, Device as the main nodes)
        /// </summary>
        public string GetConfiguration(string sanId)
        {
            // Clean at first
            if (xdocFromK2.DocumentElement != null)
            {
                XmlNode node = xdocFromK2.DocumentElement;
                xdocFromK2.DocumentElement.RemoveAll();
                node.ParentNode.RemoveChild(node);
            }

            if (xdocFromRAID.DocumentElement != null)
            {
                XmlNode node = xdocFromRAID.DocumentElement;
                xdocFromRAID.DocumentElement.RemoveAll();
                node.ParentNode.RemoveChild(node);
            }

            if (xdocToReturn.DocumentElement != null)
            {
                XmlNode node = xdocToReturn.DocumentElement;
                xdocToReturn.DocumentElement.RemoveAll();
                node.ParentNode.RemoveChild(node);
            }


            try
            {
                GetXMLDocument(sanId);

                GetRAIDXML();

                if (xdocFromK2.OuterXml != string.Empty)
                {
                    // Create root nodes
                    if (!CreateRootNodeInformation())
                    {
                        return string.Empty;
                    }
                    
                    PopulateDevices();
                }
            }
            catch (Exception e)
            {
                log.Write("GetConfiguration() failed : " + e.Message);
            }

            return xdocToReturn.OuterXml;
        }

        /// <summary>
        /// Gets the configuration of the file pointed out from the server
        /// </summary>
        private bool GetConfigurationFromServer(string serverName)
        {
            try
            {
                Type controllerObjType = typeof(SANServerInterface.ISANServer);
                string url = string.Format("http://{0}:{1}/SANServer", serverName, httpPort);
                SANServerInterface.ISANServer sanServer = Activator.GetObject(controllerObjType, url) as SANServerInterface.ISANServer;
                string sanXml = "";

                if (sanServer.GetSANConfigurationFile(ref sanXml))
                {
                    xdocFromK2.LoadXml(sanXml);
                    return true;
                }
                else
                {
#if DEBUG
                    log.Write("Unable to get SAN Configuraion Information from '" + url + "'");
#endif
                }
            }
            catch (System.Exception ex)
            { log.Write("GetConfigurationFromServer() failed " + ex.Message); }

            // Return failure if we got to this point.
            return false;
        }

        private void GetXMLDocument(string sanId)
        {
            XmlDocument confDoc = new XmlDocument();
            XmlNode rootNode;
            try
            {
                confDoc.Load(CommonLib.Utils.sanConfigFile);
                rootNode = confDoc.DocumentElement;
            }
            catch (System.Exception ex)
            {
                log.Write("Unable to open configuration file '" + CommonLib.Utils.sanConfigFile + "' due to error: " + ex.Message);
                return;
            }

            string search = string.Format("/Settings/KnownSystems/System[@Name and @UniqueId='{0}']", sanId);
            XmlElement node = rootNode.SelectSingleNode(search) as XmlElement;
            if (node != null)
            {
                string k2Server = node.GetAttribute("Server");
                if (k2Server == "" || !GetConfigurationFromServer(k2Server))
                {
					string sanName = node.GetAttribute("Name");
					string sanConfig = CommonLib.Utils.sanConfigFileDir + "\\" + sanName + ".xml";
					if (File.Exists(sanConfig))
					{
						try { xdocFromK2.Load(sanConfig); }
						catch (Exception ex) { log.Write("Failed to retrieve XML from " + sanConfig + " due to error of type: " + ex.GetType()); }
					}
					else
					{
						log.Write("Failed to retrieve XML from " + k2Server + " or " + sanConfig);
					}
                }
            }
        }

        /// <summary>
        /// It creates root nodes and adds that to the xmldocument object that will be returned as XML
        /// </summary>
        private bool CreateRootNodeInformation()
        {
            string Label = "";
            string uniqueId = "";
            XmlElement rootElement = xdocFromK2.SelectSingleNode("/SAN") as XmlElement;
            // Get SAN Label
            if (rootElement != null)
            {
                Label = rootElement.GetAttribute("Label");
                uniqueId = rootElement.GetAttribute("UniqueId");
            }
            else
            {
                log.Write("CreateRootNodeInformation() cannot get the SAN root element");
                return false;
            }

            // To return XML Nodes
            XmlElement xRoot_SAN = xdocToReturn.CreateElement("SAN");
            XmlAttribute xAttrLabel = xdocToReturn.CreateAttribute("Label");
            XmlAttribute xAttrUId = xdocToReturn.CreateAttribute("UniqueId");
            xAttrLabel.Value = Label;
            xAttrUId.Value = uniqueId;
            xRoot_SAN.Attributes.SetNamedItem(xAttrLabel);
            xRoot_SAN.Attributes.SetNamedItem(xAttrUId);
            xdocToReturn.AppendChild(xRoot_SAN);

            return true;
        }

        private bool PopulateDevices()
        {
            XmlNode xRoot_SAN = xdocToReturn.SelectSingleNode("/SAN");
            XmlElement xSource_SAN = xdocFromK2.SelectSingleNode("/SAN") as XmlElement;
            string san_type = xSource_SAN != null ? xSource_SAN.GetAttribute("SANType") : string.Empty;
            string devType;
            string hostName;
            XmlNodeList sourceNodes = xdocFromK2.SelectNodes("/SAN/Device");
            XmlNode xdevConfig;
            XmlNode xfsServerConfig;
            foreach (XmlElement xdeviceNode in sourceNodes)
            {
                devType = xdeviceNode.GetAttribute("DeviceType");
                hostName = xdeviceNode.GetAttribute("Hostname");

                if (devType == CommonLib.DeviceTypeEnum.K2Server.ToString() && hostName.IndexOf("[") != -1)
                {
                    // Don't include K2 servers with an unknown hostname (NetID)
                    continue;
                }

                xdevConfig = xdeviceNode.SelectSingleNode("DeviceConfiguration");
                if (xdevConfig != null)
                {
                    xfsServerConfig = null;
                    if ((san_type.Equals(CommonLib.SANTypeEnum.SiteDesign_SNFSiS.ToString())) ||
                   (san_type.Equals(CommonLib.SANTypeEnum.SiteDesign_KDS.ToString())))
                    {
                        xfsServerConfig = xdevConfig.SelectSingleNode("IsolatedMetadataFileSystemServerConfiguration");
                    }
                    else
                    {
                        xfsServerConfig = xdevConfig.SelectSingleNode("FileSystemServerConfiguration");
                    }


                    if (xfsServerConfig != null)
                    {
                        int fsservPriority = Int32.Parse(xfsServerConfig.Attributes.GetNamedItem("FSServerPriority").Value);
                        if (fsservPriority == 0)
                        {
                            AddDeviceNode(xRoot_SAN, devType, hostName, true);
                            continue;
                        }
                    }
                    AddDeviceNode(xRoot_SAN, devType, hostName, false);
                }
            }

            // now add RAIDs
            XmlNamespaceManager xNsMan = new XmlNamespaceManager(xdocFromRAID.NameTable);
            xNsMan.AddNamespace("ns", "x-schema:#Schema1");

            XmlNodeList nodeList = xdocFromRAID.SelectNodes("//ns:Controller", xNsMan);
            foreach (XmlNode xController in nodeList)
            {
                string ipAddress = xController.Attributes["IPAddress"].Value;

                if (String.Empty != ipAddress)
                {
                    AddDeviceNode(xRoot_SAN, "RAID", ipAddress, false);
                }
            }

            return true;
        }

        private bool AddDeviceNode(XmlNode toReturnRootNode, string devType, string hostName, bool isPrimaryFSServer)
        {
            XmlElement xdevice = xdocToReturn.CreateElement("Device");
            XmlAttribute xdevtype = xdocToReturn.CreateAttribute("DeviceType");
            XmlAttribute xhname = xdocToReturn.CreateAttribute("Hostname");
            XmlAttribute xIsPrimaryServer = xdocToReturn.CreateAttribute("PrimaryServer");

            xdevtype.Value = devType;
            xhname.Value = hostName;
            xIsPrimaryServer.Value = isPrimaryFSServer.ToString();

            xdevice.Attributes.SetNamedItem(xdevtype);
            xdevice.Attributes.SetNamedItem(xhname);
            xdevice.Attributes.SetNamedItem(xIsPrimaryServer);
            toReturnRootNode.AppendChild(xdevice);

            return true;
        }

        private void GetRAIDXML()
        {
            XmlNodeList nodeList = xdocFromK2.SelectNodes("/SAN/Device[@DeviceType='K2Server']");
            bool found = false;
            foreach (XmlElement node in nodeList)
            {
                string hostname = node.GetAttribute("Hostname");
                if (String.Empty != hostname && hostname.IndexOf("[") == -1)
                {
                    if (GetRAIDConfigFromServer(hostname))
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (!found)
            {
                log.Write("Unable to locate a responsive K2 for RAID information.");
            }
        }

        private bool GetRAIDConfigFromServer(string serverName)
        {
            int storageUtilityPort;
            Utility.ServerUtil.ChannelSettings.GetStorageUtilityChannelSettings("IxmeZo K2 Config", out storageUtilityPort);

            try
            {
                StorageUtility.StorageUtilSrvInterfaces.IStorageMgr storageMgr;
                Type controllerObjType = typeof(StorageUtility.StorageUtilSrvInterfaces.IStorageMgr);
                string url = string.Format("tcp://{0}:{1}/StorageMgr", serverName, storageUtilityPort);
                storageMgr = Activator.GetObject(controllerObjType, url) as StorageUtility.StorageUtilSrvInterfaces.IStorageMgr;

                storageMgr.Initialize();

                string xmlStr = storageMgr.PopulateStorageTree();
                if (xmlStr.Length > 0)
                {
                    xdocFromRAID.LoadXml(xmlStr);
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                log.Write("GetRAIDConfigFromServer() failed : " + ex.Message);
                return false;
            }

            return true;
        }

    }
	#endregion
}
