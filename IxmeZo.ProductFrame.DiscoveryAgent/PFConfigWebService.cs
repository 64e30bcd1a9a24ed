/*
 * Exposes a device's network settings over SOAP. Each web method logs the request through the
 * static EventLogger, then hands the work to the static NetworkInterfaceManager or
 * DeviceIdentification and returns their results through out parameters. The three static
 * properties are shared by every instance the SOAP runtime creates, and the methods use them
 * without null checks, so they must be assigned before the first request. DNS and static IP
 * settings arrive as XML strings and are deserialized before being passed on. A successful
 * Shutdown also raises OnShuttingDown.
 */
using System;
using System.Web.Services;

using IxmeZo.ProductFrame.Common;
using IxmeZo.ProductFrame.Networking;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    [WebService(Namespace="http://discoveryagent.example/webservices/PFConfigWebService")]
    [WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
    public class PFConfigWebService : WebService
    {
        /// <summary>
        /// Shutdown maps these values onto NetworkInterfaceManager.ShutDown. Restart has no
        /// explicit branch and falls to the default Reboot.
        /// </summary>
        public enum ShutdownType
        {
            Restart,
            Shutdown,
            PowerOff
        }

        /// <summary>
        /// Static, so it is shared by every request. It is assigned through the public setter and
        /// never checked for null by the web methods.
        /// </summary>
        private static NetworkInterfaceManager s_NetworkInterfaceManager = null;
        public static NetworkInterfaceManager NetworkInterfaceManager
        {
            get { return PFConfigWebService.s_NetworkInterfaceManager; }
            set { PFConfigWebService.s_NetworkInterfaceManager = value; }
        }

        private static DeviceIdentification s_DeviceIdentification = null;
        public static DeviceIdentification DeviceIdentification
        {
            get { return PFConfigWebService.s_DeviceIdentification; }
            set { PFConfigWebService.s_DeviceIdentification = value; }
        }

        private static DiscoveryAgentEventLogger s_EventLogger = null;
        public static DiscoveryAgentEventLogger EventLogger
        {
            get { return PFConfigWebService.s_EventLogger; }
            set { PFConfigWebService.s_EventLogger = value; }
        }

        /// <summary>
        /// A public static field rather than an event, so any code can replace or clear the handler
        /// list. Shutdown invokes it only after InitiateShutDown reports success, passing the
        /// service instance as sender.
        /// </summary>
        public static EventHandler<System.EventArgs> OnShuttingDown = null;

        [WebMethod]
        public string[] GetSecondaryServiceList()
        {
            // Always returns an empty array.
            return new string[] { };
        }
        [WebMethod]
        public bool EnableInterface(string networkInterfaceId, bool bEnable, string requestor, out string errorMessage, out bool rebootRequired)
        {
            bool success = false;
            // Out parameters must be assigned before they can be passed by ref. The manager can
            // then overwrite these defaults.
            errorMessage = "";
            rebootRequired = false;
            EventLogger.LogInfo("Received " + (bEnable ? "Enable" : "Disable") + " Interface command from " + requestor);
            // EnableAdapter takes rebootRequired before errorMessage, while EnableDHCP and
            // EnableDNS take them in the opposite order.
            success = NetworkInterfaceManager.EnableAdapter(networkInterfaceId, bEnable, ref rebootRequired, ref errorMessage);
            return success;
        }

        [WebMethod]
        public bool EnableDHCP(string networkInterfaceId, string requestor, out string errorMessage, out bool rebootRequired)
        {
            bool success = false;
            errorMessage = "";
            rebootRequired = false;
            EventLogger.LogInfo("Received Enable DHCP command from " + requestor);
            success = NetworkInterfaceManager.EnableDHCP(networkInterfaceId, ref errorMessage, ref rebootRequired);
            return success;
        }

        [WebMethod]
        public bool EnableDNS(string networkInterfaceId, string dnsInfo, string requestor, out string errorMessage, out bool rebootRequired)
        {
            bool success = false;
            errorMessage = "";
            rebootRequired = false;
            try
            {
                // If the XML is malformed, or the cast fails, the exception goes to the catch
                // below and success stays false.
                DNSInfo dnsInfoDeserialized = (DNSInfo)XmlSerialization.DeserializeFromString(dnsInfo, typeof(DNSInfo));
                EventLogger.LogInfo("Received Enable DNS command from " + requestor);
                success = NetworkInterfaceManager.EnableDNS(networkInterfaceId, dnsInfoDeserialized, ref errorMessage, ref rebootRequired);
            }
            catch (Exception e)
            {
                // This catch also traps exceptions thrown by EnableDNS itself, and reports them
                // with the same deserialization prefix.
                errorMessage = "Exception deserializing DNS Info:  " + e.Message;
                EventLogger.LogError(errorMessage);
            }
            return success;
        }

        [WebMethod]
        public bool EnableStaticIP(string networkInterfaceId, string staticIPAddressInfo, string requestor, out string errorMessage, out bool rebootRequired)
        {
            bool success = false;
            errorMessage = "Sample String";
            rebootRequired = false;
            // This log call sits outside the try block. A null networkInterfaceId or
            // staticIPAddressInfo throws NullReferenceException here, which reaches the caller
            // uncaught.
            EventLogger.LogInfo("EnableStaticIP(" + networkInterfaceId.ToString() + " " + staticIPAddressInfo.ToString() + ")");
            try
            {
                IPAddressDescriptorList ipAddressDescriptorList = (IPAddressDescriptorList)XmlSerialization.DeserializeFromString(staticIPAddressInfo, typeof(IPAddressDescriptorList));
                EventLogger.LogInfo("Received Enable Static IP command from " + requestor);
                success = NetworkInterfaceManager.SetStaticIPAddresses(networkInterfaceId, ipAddressDescriptorList, ref rebootRequired, ref errorMessage);
            }
            catch (Exception e)
            {
                errorMessage = "Exception deserializing IPAddressDescriptionList:  " + e.Message;
                EventLogger.LogError(errorMessage);
            }
            return success;
        }
        [WebMethod]
        public bool GetHostFileContents(out string hostFileContents, out string errorMessage)
        {
            errorMessage = "Sample String";
            hostFileContents = "#This is a test";
            // Both out values are passed by ref, so whatever the manager leaves in them is what
            // the caller receives.
            return NetworkInterfaceManager.ReadHostFileContents(NetworkInterfaceManager.HostFileType.Hosts, ref hostFileContents, ref errorMessage);
        }
        [WebMethod]
        public bool GetNetworkInterfaceInfoList(out string networkInterfaceInfoList, out string errorMessage)
        {
            networkInterfaceInfoList = "Sample String";
            errorMessage = "";
            // The manager supplies the adapter list. Device type, domain name and host name are
            // then stamped onto it before it is serialized into the out string.
            NetworkInterfaceInfoList nicList = NetworkInterfaceManager.GetNetworkInterfaceInfoList();
            nicList.DeviceType = DeviceIdentification.GetProductFrameDeviceType();
            nicList.DomainName = NetworkInterfaceManager.DNSDomainName;
            nicList.HostName = NetworkInterfaceManager.HostName;
            XmlSerialization.SerializeToString(nicList, ref networkInterfaceInfoList);
            // Always returns true. Exceptions from the calls above propagate to the caller instead
            // of being reported through errorMessage.
            return true;
        }

        [WebMethod]
        public bool IdentifyDevice(int durationInSeconds, string requestor, out string errorMessage)
        {
            errorMessage = "No Error";
            EventLogger.LogInfo("Received Identify Device command from " + requestor);
            // The result is not checked, so the method reports success regardless of what Identify
            // does.
            DeviceIdentification.Identify(durationInSeconds);
            return true;
        }
        [WebMethod]
        public bool PingRemoteIPAddress(string ipAddress, string requestor, out string details)
        {
            details = "";
            EventLogger.LogInfo("Received ping remote IP address from " + requestor);
            // The manager's details overwrite the empty default.
            return NetworkInterfaceManager.PingRemoteIPAddress(ipAddress, out details);
        }

        [WebMethod]
        public bool Shutdown(ShutdownType type, string requestor)
        {
            EventLogger.LogInfo("Received Shutdown (" + type.ToString() + ") Device command from " + requestor);
            // Reboot is the fallback for any type that is neither PowerOff nor Shutdown.
            // RebootBehavior.IMMEDIATE is always requested.
            NetworkInterfaceManager.ShutDown shutDown = NetworkInterfaceManager.ShutDown.Reboot;
            if (type == ShutdownType.PowerOff)
            {
                shutDown = NetworkInterfaceManager.ShutDown.PowerOff;
            }
            else if (type == ShutdownType.Shutdown)
            {
                shutDown = NetworkInterfaceManager.ShutDown.Shutdown;
            }
            bool success = NetworkInterfaceManager.InitiateShutDown(shutDown, NetworkInterfaceManager.RebootBehavior.IMMEDIATE, requestor);
            // The null check keeps the method from throwing when no handler is attached. Handlers
            // run synchronously before the result is returned.
            if (success && OnShuttingDown != null)
            {
                OnShuttingDown(this, new EventArgs());
            }
            return success;
        }

        [WebMethod]
        public bool SetDomainName(string networkInterfaceId, string domainName, string requestor, out string errorMessage, out bool rebootRequired)
        {
            bool success = false;
            errorMessage = "";
            rebootRequired = false;
            EventLogger.LogInfo("Received Set Domain Name command from " + requestor);
            // Same ref ordering as EnableDHCP: errorMessage, then rebootRequired.
            success = NetworkInterfaceManager.SetDNSDomainName(networkInterfaceId, domainName, ref errorMessage, ref rebootRequired);
            return success;
        }

        [WebMethod]
        public bool SetHostFileContents(string hostFileContent, string requestor, out string errorMessage, out bool rebootRequired)
        {
            errorMessage = "Sample String";
            rebootRequired = false;
            EventLogger.LogInfo("Received Set Host File command from " + requestor);
            // rebootRequired is not passed to WriteHostFileContents, so this method always returns
            // it as false.
            return NetworkInterfaceManager.WriteHostFileContents(NetworkInterfaceManager.HostFileType.Hosts, hostFileContent, ref errorMessage);
        }
        [WebMethod]
        public bool SetHostName(string hostName, string requestor, out string errorMessage, out bool rebootRequired)
        {
            errorMessage = "Sample String";
            rebootRequired = false;
            EventLogger.LogInfo("Received Set Host Name command from " + requestor);
            return NetworkInterfaceManager.SetHostName(hostName, ref errorMessage, ref rebootRequired);
        }

        [WebMethod]
        public bool GetPlatformType(out string platformType)
        {
            platformType = "unknown";
            // IntPtr.Size reflects the bitness of the running process rather than the OS. A 32-bit
            // process on a 64-bit system reports "x86". Any other size keeps "unknown".
            if (IntPtr.Size == 4)
            {
                platformType = "x86";
            }
            else if (IntPtr.Size == 8)
            {
                platformType = "x64";
            }
            return true;
        }
    }
}
