using System;
using System.Collections.Generic;

namespace IxmeZo.ProductFrame.Networking
{
    /// <summary>
    /// One network interface as the discovery agent reports it. Fields so that callers can fill
    /// them by ref; the lists start empty, never null.
    /// </summary>
    public class NetworkInterfaceInfo
    {
        /// <summary>
        /// ProductFrame adapter types; also parsed from System.Net.NetworkInformation's interface
        /// type names (case-insensitive), so CAN and TUNNEL stand beside the ProductFrame ones.
        /// </summary>
        public enum AdapterType
        {
            ETHERNET,
            ETHERNET_TEAM,
            FIBRE_CHANNEL,
            ISCSI,
            CAN,
            TUNNEL,
            OTHER,
            UNKNOWN
        }

        public string Id = "";
        public string Name = "";
        public string Description = "";
        public AdapterType Type;
        public uint Ordinal;
        public string PhysicalLocation = "";
        public string OperationalStatus = "";
        public string MACAddress;
        public bool IsEnabled;
        public bool IsDHCPEnabled;
        public bool IsDNSLookupEnabled;
        public bool SupportsDHCP = true;
        public bool SupportsDNS = true;
        public string DNSSuffix = "";
        public int MTU;
        public ushort TCPWindowSize;
        public IPAddressDescriptorList StaticIPAddressList = new IPAddressDescriptorList();
        public DNSInfo DNSInfo = new DNSInfo();

        /// <summary>
        /// Throws for a name that is no AdapterType.
        /// </summary>
        public static AdapterType AdapterTypeFromString(string typeName)
        {
            return (AdapterType)Enum.Parse(typeof(AdapterType), typeName, true);
        }

        public static bool SupportsIP(AdapterType type)
        {
            return type != AdapterType.FIBRE_CHANNEL && type != AdapterType.CAN;
        }
    }

    /// <summary>
    /// The interfaces of one device, with the device's type and names.
    /// </summary>
    public class NetworkInterfaceInfoList
    {
        public string DeviceType = "";
        public string HostName = "";
        public string DomainName = "";
        public List<NetworkInterfaceInfo> Items = new List<NetworkInterfaceInfo>();

        public void AddNetworkInterfaceInfo(NetworkInterfaceInfo info)
        {
            Items.Add(info);
        }
    }
}
