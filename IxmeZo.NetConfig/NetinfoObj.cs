/*
 * Holds the data for a network configuration exchange over UDP: interface descriptions, a device
 * record, a response wrapper and shared constants. tDeviceInfo carries a device's MAC, up to
 * MAX_NICS address entries and descriptive strings. It also supplies static converters between
 * byte arrays, uint IPv4 values and their text forms, and RemoteEndPoint builds on those
 * converters. NetConfigResponse pairs a response type with an optional tDeviceInfo, a rebooting
 * flag and a growing list of nicInfo objects, which can include ipNICInfo. Constants fixes the
 * ports, array sizes and broadcast address the other types depend on.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace IxmeZo.NetConfig
{
    //***************************************************************************	
    // This object holds IP Information
    //***************************************************************************
    public struct dnsInfo
    {
        public uint dnsPrimary;
        public uint dnsSecondary;
        public string DNSSuffix;

        /// <summary>
        /// Because dnsInfo is a struct, calling Init on a copy leaves the stored value untouched,
        /// so it must be called on the field or variable itself.
        /// </summary>
        public void Init()
        {
            dnsPrimary = 0;
            dnsSecondary = 0;
            DNSSuffix = "";
        }
    }

    public class nicInfo
    {
        public byte Ordinal;
        public string Type;
        public string Name;
        public string Description;
        public nicStatus Status;

        /// <summary>
        /// New interfaces start as Ethernet and Up, with empty rather than null name and
        /// description strings.
        /// </summary>
        public nicInfo()
        {
            Ordinal = 0;
            Type = "Ethernet";
            Name = "";
            Description = "";
            Status = nicStatus.Up;
        }
    }

    public class ipNICInfo : nicInfo
    {
        public byte[] macAddr;
        public bool DHCP;
        public netInfo[] IPInterfaces;
        public ushort MTU;
        public ushort TCPWindowSize;
        public dnsInfo DNSInfo;
        public bool SupportsDHCP;
        public bool SupportsDNS;

        /// <summary>
        /// DNSInfo is not set here, so it keeps its struct default and DNSSuffix stays null until
        /// DNSInfo.Init is called.
        /// </summary>
        public ipNICInfo()
        {
            macAddr = null;
            DHCP = false;
            IPInterfaces = null;
            MTU = 0;
            TCPWindowSize = 0;
            SupportsDHCP = false;
            SupportsDNS = false;
        }
    }

    public class tDeviceInfo
    {
        public byte[] macAddr;
        public netInfo[] net;

        public ushort numberOfInterfaces;
        public uint deviceClassId;         // Project-specific Device ID
        public string deviceDescription;   // Device characteristics
        public string deviceName;          // Device "nickname"
        public string systemwideDescription;
        public string swApplication;
        public string swVersion;
        public string swReleaseDate;
        public string serialNumber;
        public string partNumber;
        public string hwVersion;
        public string assetTag;
        public string location;
        public ushort deviceCapabilityData;  // Subsystem capabilities

        public string primaryNicID;
        public string primaryNicName;
        public bool primaryNicDHCP;
        public byte primaryNicOrdinal;
        public string primaryNicType;

        /// <summary>
        /// The arrays are sized from Constants (6 MAC bytes, 3 address entries), and every string
        /// starts empty rather than null, which the copy constructor's String.Copy calls rely on.
        /// </summary>
        public tDeviceInfo()
        {
            macAddr = new byte[Constants.NUM_MAC_BYTES];
            net = new netInfo[Constants.MAX_NICS];
            numberOfInterfaces = 0;
            deviceClassId = 0;
            deviceDescription = "";
            deviceName = "";
            systemwideDescription = "";
            swApplication = "";
            swVersion = "";
            swReleaseDate = "";
            serialNumber = "";
            partNumber = "";
            hwVersion = "";
            assetTag = "";
            location = "";
            primaryNicID = "";
            primaryNicName = "";
            primaryNicDHCP = false;
            primaryNicOrdinal = 0;
            primaryNicType = "Ethernet";

            // NOTE: We're defaulting to all features supported.
            // The device server should tell the truth here!
            deviceCapabilityData = 7;
        }

        /// <summary>
        /// Running this() first allocates fresh arrays, so the copy shares no array with the
        /// original. The original's macAddr and net must each be at least as long as the new ones,
        /// or indexing throws. Its copied string fields must be non-null, because String.Copy
        /// throws on null.
        /// </summary>
        public tDeviceInfo(tDeviceInfo original)
            : this()
        {

            // Copies element by element into the array just allocated by this(), so later changes
            // to the original's bytes do not show up here.
            for (int i = 0; i < macAddr.Length; i++)
                this.macAddr[i] = original.macAddr[i];

            for (int i = 0; i < net.Length; i++)
            {
                this.net[i].ipAddr = original.net[i].ipAddr;
                this.net[i].ipMask = original.net[i].ipMask;
                this.net[i].ipGateway = original.net[i].ipGateway;
            }
            
            this.numberOfInterfaces = original.numberOfInterfaces;
            this.deviceClassId = original.deviceClassId;
            this.deviceDescription = String.Copy(original.deviceDescription);
            this.deviceName = String.Copy(original.deviceName);
            this.systemwideDescription = String.Copy(original.systemwideDescription);
            this.swApplication = String.Copy(original.swApplication);
            this.swVersion = String.Copy(original.swVersion);
            this.swReleaseDate = String.Copy(original.swReleaseDate);
            this.serialNumber = String.Copy(original.serialNumber);
            this.partNumber = String.Copy(original.partNumber);
            this.hwVersion = String.Copy(original.hwVersion);
            this.assetTag = String.Copy(original.assetTag);
            this.location = String.Copy(original.location);
            this.primaryNicID = String.Copy(original.primaryNicID);
            this.primaryNicName = String.Copy(original.primaryNicName);
            this.primaryNicDHCP = original.primaryNicDHCP;
            this.primaryNicOrdinal = original.primaryNicOrdinal;
            this.primaryNicType = original.primaryNicType;
            this.deviceCapabilityData = original.deviceCapabilityData;
        }

        //***************************************************************************	
        // Module Methods
        //***************************************************************************
        public string GetMACAddrString()
        {
            return (ByteArrayToMACAddrString(macAddr));
        }

        //***************************************************************************	
        // Static Module Methods
        //***************************************************************************
        static public string ByteArrayToMACAddrString(byte[] macAddr)
        {
            // Each byte becomes two uppercase hex digits and colons go between bytes, so {0x00,
            // 0x1A, 0x2B, 0x3C, 0x4D, 0x5E} gives "00:1A:2B:3C:4D:5E". An empty array gives "".
            string macAddrStr = "";

            for (int i = 0; i < macAddr.Length; i++)
            {
                if (i > 0)
                    macAddrStr += ":";
                macAddrStr += macAddr[i].ToString("X2");
            }

            return (macAddrStr);
        }

        /// <summary>
        /// Returns null unless the text splits into exactly NUM_MAC_BYTES colon-separated parts, so
        /// a dash-separated MAC yields null. Each part is parsed as base-16, so a non-hex part
        /// throws FormatException and a value above FF throws OverflowException.
        /// </summary>
        static public byte[] MACAddrStringToByteArray(string macAddr)
        {
            byte[] macAddrBytes = null;
            string[] macAddrBytesStr = macAddr.Split(':');
            if (macAddrBytesStr.Length == Constants.NUM_MAC_BYTES)
            {
                macAddrBytes = new byte[macAddrBytesStr.Length];
                for (int i = 0; i < Constants.NUM_MAC_BYTES; i++)
                    macAddrBytes[i] = Convert.ToByte(macAddrBytesStr[i], 16);
            }
            return (macAddrBytes);
        }

        static public string GetIPAddressString(uint ipAddr)
        {
            string ipAddrStr = "";

            // Convert unsigned 32 bit value in dotted decimal format to string
            for (int i = 3; i >= 0; i--)
            {
                if (i < 3)
                    ipAddrStr += '.';

                // Do funky cast to get byte of value specified
                byte val = (byte)(ipAddr >> (i * 8));
                // The "##0" format keeps a single 0 for a zero byte instead of printing nothing.
                ipAddrStr += val.ToString("##0");
            }
            return (ipAddrStr);
        }

        static public uint GetIPAddress(string ipAddress)
        {
            uint retIPAddress = 0x00000000;

            IPAddress ipAddr;

            if (ipAddress != null && IPAddress.TryParse(ipAddress, out ipAddr) && ipAddr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                byte[] ipBytes = ipAddr.GetAddressBytes();
                int shiftBy = 0;
                for (int i = ipBytes.Length - 1; i >= 0; i--)
                {
                    retIPAddress += (uint)ipBytes[i] << (shiftBy * 8);
                    shiftBy++;
                }

            }

            return (retIPAddress);
        }

        public Boolean IsMACAddressEquals(byte[] MACAddress)
        {
            // Arrays of different lengths raise an exception instead of returning false, so
            // callers must pass a MAC of the same length as macAddr.
            if (MACAddress.Length != macAddr.Length)
                throw new Exception("MAC Address Length Mismatch.");

            Boolean retVal = true;
            // Stops at the first differing byte; if no byte differs, retVal stays true.
            for (int i = 0; i < macAddr.Length; i++)
            {
                if (MACAddress[i] != macAddr[i])
                {
                    retVal = false;
                    break;
                }
            }
            return (retVal);

        }

        public IPEndPoint RemoteEndPoint
        {
            get
            {
                // Only the first address entry is used, turned into dotted text and parsed back,
                // then paired with the client listen port.
                IPAddress ipAddr = IPAddress.Parse(GetIPAddressString(net[0].ipAddr));
                return new IPEndPoint(ipAddr, Constants.UDP_NETCONFIG_CLIENT_LISTEN_PORT);
            }
        }
    }

    public class NetConfigResponse
    {
        /// <summary>
        /// The values are message codes and are not sequential, so a new member needs its own
        /// explicit value.
        /// </summary>
        public enum ResponseType
        {
            None            = 0x00,
            Discovery       = 2,
            Config          = 4,
            Status          = 23,
            SubsysDiscovery = 21,
            SWUpdateStatus  = 27,
            SubsystemConfig = 32,
            Bye             = 62,
            NicInfoList     = 61
        }

        private ResponseType m_ResponseType;
        private tDeviceInfo m_DeviceInfo;
        private List<nicInfo> m_NicInfo;
        private bool m_bRebooting;

        public NetConfigResponse()
        {
            m_ResponseType = ResponseType.None;
            // DeviceInfo stays null until a caller sets it, so readers must check it before use.
            m_DeviceInfo = null;
            m_bRebooting = false;
            m_NicInfo = new List<nicInfo>();

        }

        public ResponseType Type { get { return (m_ResponseType); } set { m_ResponseType = value; } }
        public tDeviceInfo DeviceInfo { get { return (m_DeviceInfo); } set { m_DeviceInfo = value; } }
        public bool Rebooting { get { return (m_bRebooting); } set { m_bRebooting = value; } }
        /// <summary>
        /// Each read returns a new array, so changing it does not change the response; AddNicInfo
        /// is the only way to add entries.
        /// </summary>
        public nicInfo[] NicInfoList { get { return (m_NicInfo.ToArray()); } }
        public void AddNicInfo(nicInfo nic)
        {
            m_NicInfo.Add(nic);
        }

    }

    /// <summary>
    /// The port numbers and sizes here are compile-time constants shared by the device record, its
    /// converters and the endpoint logic above.
    /// </summary>
    public class Constants
    {

        public const int UDP_NETCONFIG_PORT_V2                   = 18262;
        public const int UDP_NETCONFIG_CLIENT_LISTEN_PORT = 18263;
        public const int UDP_NETCONFIG_SERVER_LISTEN_PORT = 18264;

        /// <summary>
        /// Where both sides broadcast: the appSettings value NetConfigBroadcastAddress of the program's
        /// config, else the limited broadcast address.
        /// </summary>
        public static readonly IPAddress BROADCAST_ADDRESS = IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["NetConfigBroadcastAddress"] ?? "255.255.255.255");

        public const int NUM_BYTECOUNT_BYTES = 4;

        /// <summary>
        /// NUM_MAC_BYTES sets the length of tDeviceInfo.macAddr and the part count that
        /// MACAddrStringToByteArray requires. MAX_NICS sets the length of tDeviceInfo.net.
        /// </summary>
        public const int NUM_MAC_BYTES = 6;
        public const int MAX_NICS = 3;
    }
}
