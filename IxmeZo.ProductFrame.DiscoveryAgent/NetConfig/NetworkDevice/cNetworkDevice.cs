/*
 * Keeps a cached view of the machine's network adapters and exposes it through the device contract
 * that NetConfig clients query and configure. NICData holds one adapter's name, status, MAC, first
 * static address, DNS and link settings, and fills them from a NetworkInterfaceManager.
 * cNetworkDevice builds the NICData list at construction, picks a primary adapter, moves it to
 * index 0 and mirrors it into the inherited info record. Setters change only the cached values.
 * configComplete later compares the primary adapter with the live settings and applies them
 * through Modify. Descriptive strings such as asset tag and location are kept in the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Microsoft.Win32;

using IxmeZo.ProductFrame.DiscoveryAgent;
using IxmeZo.ProductFrame.Networking;
using IxmeZo.NetConfig;

namespace IxmeZo.NetConfig.NetworkDevice
{
    /// <summary>
    /// Snapshot of one adapter, keyed by its manager ID. Values stay at the constructor defaults
    /// until Update or UpdateFromNetworkInterfaceInfo fills them, so a fresh object reports address
    /// 0 and type "Ethernet".
    /// </summary>
    public class NICData
    {
        /// <summary>
        /// Addresses are kept as the uint form produced by tDeviceInfo.GetIPAddress; 0 means none
        /// is known, and Modify turns 0 back into an empty string.
        /// </summary>
        private uint m_ipAddress;
        private uint m_subnetMask;
        private uint m_gatewayAddress;

		private byte[] m_macAddress;
        private string m_nicID;
        private bool m_bDHCP;
        private string m_name;
        private string m_description;
        private string m_type;
        private byte m_ordinal;
		private string m_physicalLocation;

        private uint m_primaryDNS;
        private uint m_secondaryDNS;
        private string m_dnsSuffix;
		private string m_operationalStatus;
		private ushort m_mtu;
		private ushort m_tcpWindowSize;
		/// <summary>
		/// The three Supports flags start true, so an adapter that was never updated looks fully
		/// capable; UpdateFromNetworkInterfaceInfo overwrites IP support always, and DHCP/DNS
		/// support only for IP-capable types.
		/// </summary>
		private bool m_bSupportsIP;
		private bool m_bEnabled;
		private bool m_bSupportsDHCP;
		private bool m_bSupportsDNS;

        /// <summary>
        /// Every read and write of live adapter settings goes through this manager, using m_nicID
        /// as the key.
        /// </summary>
        private NetworkInterfaceManager m_nim;

        public NICData( NetworkInterfaceManager nim, string nicID )
        {
            this.m_nim = nim;

            this.m_nicID = nicID;
            this.m_ipAddress = 0;
            this.m_subnetMask = 0;
            this.m_gatewayAddress = 0;
            this.m_macAddress = null;
            this.m_bDHCP = false;
            this.m_name = "";
            this.m_description = "";
            this.m_ordinal = 0;
            this.m_type = "Ethernet";
			this.m_physicalLocation = "";

            this.m_primaryDNS = 0;
            this.m_secondaryDNS = 0;
            this.m_dnsSuffix = "";
			this.m_operationalStatus = "";
			this.m_mtu = 0;
			this.m_tcpWindowSize = 0;
			this.m_bSupportsIP = true;
			this.m_bSupportsDHCP = true;
			this.m_bSupportsDNS = true;
        }

        /// <summary>
        /// Re-reads this adapter by ID. If the manager lookup fails, it returns false and every
        /// cached value is left as it was, so callers still see the previous snapshot.
        /// </summary>
        public bool Update()
        {
            bool bSuccess = false;
            string errMessage = "";

	        NetworkInterfaceInfo nii = new NetworkInterfaceInfo();
	        if (m_nim.GetNetworkAdapterInfo(m_nicID, ref nii, ref errMessage))
            {
                bSuccess = UpdateFromNetworkInterfaceInfo(nii);
	        }

            return bSuccess;
        }

        /// <summary>
        /// Copies descriptive fields for every adapter type, but MAC, address, DNS and link
        /// settings only when the type supports IP, so non-IP adapters keep their defaults there.
        /// The result turns false only through RetrieveIPAddressInfo, which is called only when
        /// there is at least one static entry and then returns true, so in practice it returns true
        /// unless a conversion throws.
        /// </summary>
        public bool UpdateFromNetworkInterfaceInfo(NetworkInterfaceInfo nii)
        {
			bool bSuccess = true;

			m_bSupportsIP = NetworkInterfaceInfo.SupportsIP( nii.Type );

			m_name = nii.Name;
			m_description = nii.Description;
			// Convert.ToByte throws OverflowException for an ordinal above 255, and the ToUInt16
			// calls below do the same for an MTU or window size above 65535.
			m_ordinal = Convert.ToByte( nii.Ordinal );
			m_type = nii.Type.ToString();
			m_physicalLocation = nii.PhysicalLocation;
			m_operationalStatus = nii.OperationalStatus;

			m_bEnabled = nii.IsEnabled;

			if (m_bSupportsIP)
			{
				if (nii.MACAddress != null)
				{
					m_macAddress = tDeviceInfo.MACAddrStringToByteArray( nii.MACAddress );
				}

				// With no static entries, the address fields and DHCP flag keep their old values
				// rather than being reset to 0.
				if (nii.StaticIPAddressList.StaticIPAddresses.Length > 0)
				{
					bSuccess = RetrieveIPAddressInfo( nii.StaticIPAddressList );
				}

				m_bSupportsDHCP = nii.SupportsDHCP;
				m_bSupportsDNS = nii.SupportsDNS;

				m_dnsSuffix = nii.DNSSuffix == null ? "" : nii.DNSSuffix;
				m_mtu = Convert.ToUInt16( nii.MTU );
				m_tcpWindowSize = Convert.ToUInt16( nii.TCPWindowSize );

				// Only the first two servers returned are kept, as primary and secondary. With one
				// server, the secondary keeps its previous value (0 on a fresh object).
				string[] dnsServers = nii.DNSInfo.GetDNSServerAddressList(true, true);
				if (dnsServers.Length > 0)
				{
					m_primaryDNS = tDeviceInfo.GetIPAddress( dnsServers[0] );
				}
				if (dnsServers.Length > 1)
				{
					m_secondaryDNS = tDeviceInfo.GetIPAddress( dnsServers[1] );
				}
			}

			return bSuccess;
        }

		/// <summary>
		/// Shared by the update path and by Modify's post-write refresh. It returns false and
		/// leaves the fields untouched when the list is empty. A null address string maps to 0
		/// instead of being passed to GetIPAddress.
		/// </summary>
		private bool RetrieveIPAddressInfo(IPAddressDescriptorList ipadList)
		{
			bool bSuccess = false;

			// In the NetConfig API we deal exclusively with the primary IP address because all NetConfig clients
			// expect a single IP address per ethernet adapter

			if (ipadList.StaticIPAddresses.Length > 0)
			{
				string ip = ipadList.StaticIPAddresses[0].IPAddress;
				string mask = ipadList.StaticIPAddresses[0].SubnetMask;
				string gateway = ipadList.StaticIPAddresses[0].GatewayIP;

                m_ipAddress = (ip == null) ? 0 : tDeviceInfo.GetIPAddress(ip);
                m_subnetMask = (mask == null) ? 0 : tDeviceInfo.GetIPAddress(mask);
				m_gatewayAddress = (gateway == null) ? 0 : tDeviceInfo.GetIPAddress( gateway );

                m_bDHCP = ipadList.StaticIPAddresses[0].DHCP;

				bSuccess = true;
			}

			return bSuccess;
		}

        public uint ipAddress { get { return m_ipAddress; } set { m_ipAddress = value; } }
        public uint subnetMask { get { return m_subnetMask; } set { m_subnetMask = value; } }
        public uint gatewayAddress { get { return m_gatewayAddress; } set { m_gatewayAddress = value; } }
        public byte[] macAddress { get { return m_macAddress; } set { m_macAddress = value; } }
        public string ID { get { return m_nicID; } set { m_nicID = value; } }
        public bool DHCP { get { return m_bDHCP; } set { m_bDHCP = value; } }
		public bool Enabled { get { return m_bEnabled; } }
        public string Name { get { return m_name; } }
        public string Description { get { return m_description; } }
        public string Type { get { return m_type; } }
        public byte Ordinal { get { return m_ordinal; } }
		public string PhysicalLocation { get { return m_physicalLocation; } }
		public string OperationalStatus { get { return m_operationalStatus; } }
		public bool SupportsIP { get { return m_bSupportsIP; } }
		public string DNSSuffix { get { return m_dnsSuffix; } }
		public ushort MTU { get { return m_mtu; } }
		public ushort TCPWindowSize { get { return m_tcpWindowSize; } }
		public uint PrimaryDNSServerIP { get { return m_primaryDNS; } }
		public uint SecondaryDNSServerIP { get { return m_secondaryDNS; } }

		/// <summary>
		/// Builds a fresh client-facing record on each read. IP-capable adapters get the ipNICInfo
		/// subtype with address, DNS and link data, and other adapters get a bare nicInfo. Enabled
		/// is checked first, so a disabled adapter whose status reads "Up" still reports Disabled.
		/// A status other than exactly "Up" or "Down" stays Unknown.
		/// </summary>
		public nicInfo NicInfo
		{
			get
			{
				nicInfo nic = null;
                ipNICInfo ip;

				if (m_bSupportsIP)
				{
                    nic = new ipNICInfo();
                    ip = (ipNICInfo)nic;
				}
				else
				{
                    nic = new nicInfo();
					ip = null;
				}

				nic.Name = this.m_name;
				nic.Description = this.m_description;
				nic.Ordinal = this.m_ordinal;
				nic.Status = nicStatus.Unknown;

				if (!m_bEnabled) { nic.Status = nicStatus.Disabled; }
				else if (m_operationalStatus == "Up") { nic.Status = nicStatus.Up; }
				else if (m_operationalStatus == "Down") { nic.Status = nicStatus.Down; }
                
				nic.Type = this.m_type;

                if (ip != null)
                {
                    ip.DHCP = m_bDHCP;
                    ip.SupportsDHCP = m_bSupportsDHCP;
                    ip.SupportsDNS = m_bSupportsDNS;
                    ip.macAddr = this.m_macAddress;

                    netInfo net = new netInfo();
                    net.ipAddr = this.m_ipAddress;
                    net.ipGateway = this.m_gatewayAddress;
                    net.ipMask = this.m_subnetMask;
                    // A single-element array, because only the first static address is tracked per
                    // adapter.
                    ip.IPInterfaces = new netInfo[] { net };

                    ip.MTU = this.m_mtu;
                    ip.TCPWindowSize = this.m_tcpWindowSize;

                    ip.DNSInfo.dnsPrimary = this.m_primaryDNS;
                    ip.DNSInfo.dnsSecondary = this.m_secondaryDNS;
                    ip.DNSInfo.DNSSuffix = this.m_dnsSuffix;
                }

				return nic;
			}
		}

        /// <summary>
        /// Reads the live static settings and compares the first entry with the cached address,
        /// mask, gateway and DHCP flag. It returns false when the lookup fails or the list is
        /// empty, so configComplete applies changes only when there is something live to compare
        /// against.
        /// </summary>
        public bool IsModified()
        {
            bool bModified = false;
            string errMessage = "";

            IPAddressDescriptorList ipadList = new IPAddressDescriptorList();
            if (m_nim.GetStaticIPAddressInfo(m_nicID, ref ipadList, ref errMessage))
            {
                if (ipadList.StaticIPAddresses.Length > 0)
                {
                    string ip = ipadList.StaticIPAddresses[0].IPAddress;
                    string mask = ipadList.StaticIPAddresses[0].SubnetMask;
                    string gateway = ipadList.StaticIPAddresses[0].GatewayIP;

                    if (m_ipAddress != tDeviceInfo.GetIPAddress(ip) ||
                        m_subnetMask != tDeviceInfo.GetIPAddress(mask) ||
                        m_gatewayAddress != tDeviceInfo.GetIPAddress(gateway) ||
                        m_bDHCP != ipadList.StaticIPAddresses[0].DHCP)
                    {
                        bModified = true;
                    }
                }
            }

            return bModified;
        }

        /// <summary>
        /// Applies the cached settings. When DHCP is set, only DHCP is enabled and the cached
        /// addresses are ignored. Otherwise a single static entry is written. The reboot flag and
        /// error text come back through the ref parameters.
        /// </summary>
        public bool Modify( ref bool bRebootRequired, ref string errMessage )
        {
            bool bSuccess = false;

            if (DHCP)
            {
                bSuccess = m_nim.EnableDHCP( m_nicID, ref errMessage, ref bRebootRequired );
            }
            else
            {
                IPAddressDescriptorList ipadList = new IPAddressDescriptorList();

                IPAddressDescriptor ipad = new IPAddressDescriptor();
                // A zero value is sent as an empty string. For example, gatewayAddress 0 produces
                // GatewayIP "" while the address and mask are still formatted normally.
                ipad.IPAddress = (this.ipAddress == 0) ? "" : tDeviceInfo.GetIPAddressString(this.ipAddress);
                ipad.SubnetMask = (this.subnetMask == 0) ? "" : tDeviceInfo.GetIPAddressString(this.subnetMask);
                ipad.GatewayIP = (this.gatewayAddress == 0) ? "" : tDeviceInfo.GetIPAddressString(this.gatewayAddress);

                ipadList.AddStaticIPAddress( ipad );

                // Both outputs are reset here so the values seen by the caller reflect only
                // SetStaticIPAddresses. The DHCP branch leaves them as EnableDHCP sets them.
                bRebootRequired = false;
                errMessage = "";

                bSuccess = m_nim.SetStaticIPAddresses( m_nicID, ipadList, ref bRebootRequired, ref errMessage );
            }

            if (bSuccess)
            {
                // Refresh our info from the discovery agent for good measure.  Not really necessary since a reboot is normally required in this case,
                // but it might be important some day to grab this info from the device post-configuration.
                IPAddressDescriptorList ipadList = new IPAddressDescriptorList();
                // If the re-read fails, the cached values stay as written and the successful
                // result is still returned.
                if (m_nim.GetStaticIPAddressInfo(m_nicID, ref ipadList, ref errMessage))
                {
                    RetrieveIPAddressInfo( ipadList );
                }
            }

            return bSuccess;
        }
    }

    /// <summary>
    /// Device facade over every adapter the manager lists except CAN and TUNNEL ones. It keeps the
    /// chosen primary adapter at index 0 of m_NicData, so index-based getters and setters at 0
    /// address the primary.
    /// </summary>
    public class cNetworkDevice : cUserDevice
    {
        /// <summary>
        /// Ordered list of adapters. setPrimaryNetworkInterfaceID reorders it so the primary comes
        /// first, and the other entries keep their relative order.
        /// </summary>
        private List<NICData> m_NicData;

        /// <summary>
        /// Empty string while no adapter has been chosen as primary. Lookups by this ID then return
        /// null, and the primary-only paths do nothing.
        /// </summary>
        private string primaryNICID;

        private uint m_classID;

        private NetworkInterfaceManager m_nim;
        private DeviceIdentification m_di;
        private DiscoveryAgentEventLogger m_EventLogger;

        /// <summary>
        /// Linear search that returns the first adapter with an exactly equal ID, or null.
        /// </summary>
        public NICData GetNICDataByID(string id)
        {
            NICData nicData = null;
            foreach (NICData nic in m_NicData)
            {
                if (nic.ID == id)
                {
                    nicData = nic;
                    break;
                }
            }
            return nicData;
        }

        /// <summary>
        /// A position at or past Count gives null. The index is expected to be non-negative.
        /// </summary>
        public NICData GetNICDataByIndex(int iIndex)
        {
            NICData nicData = null;
            if (m_NicData.Count > iIndex)
            {
                nicData = m_NicData[iIndex];
            }
            return nicData;
        }

        /// <summary>
        /// Lists adapters once, skips CAN and TUNNEL types, and chooses as primary the first added
        /// adapter that is enabled and reports "Up". For example, with a disabled LAN1 and an up
        /// LAN2, LAN2 becomes primary. The closing call then moves it to index 0 and fills info.
        /// </summary>
        public cNetworkDevice( int deviceIndex, NetworkInterfaceManager nim, DeviceIdentification di, DiscoveryAgentEventLogger eventLogger, uint classID ):
            base(deviceIndex)
        {
            m_NicData = new List<NICData>();
            m_nim = nim;
            m_di = di;
            m_EventLogger = eventLogger;
            m_classID = classID;

            primaryNICID = "";
            
            // Create the list of plugged-in NICs
            NetworkInterfaceInfoList nicList = m_nim.GetNetworkInterfaceInfoList();

            foreach (NetworkInterfaceInfo nii in nicList.Items)
            {
				// We currently don't support NetConfig functionality for these two types of network interfaces.
				if (nii.Type == NetworkInterfaceInfo.AdapterType.CAN ||
					nii.Type == NetworkInterfaceInfo.AdapterType.TUNNEL)
				{
					continue;
				}

                NICData nicAdapter = new NICData( m_nim, nii.Id );
                if (nicAdapter.UpdateFromNetworkInterfaceInfo(nii))
                {
                    m_NicData.Add( nicAdapter );

                    // Determine ID of primary NIC
                    if (nii.IsEnabled && primaryNICID == "" && 
						nii.Type != NetworkInterfaceInfo.AdapterType.CAN && nii.OperationalStatus == "Up")
                    {
                        primaryNICID = nii.Id;
                    }
                }
            }

            // With an empty ID and no adapter having that ID, nothing is reordered and info is not
            // filled from any adapter.
            setPrimaryNetworkInterfaceID( primaryNICID );
        }

        /// <summary>
        /// Mirrors the primary adapter and the per-index addresses into the inherited info record.
        /// It expects the primary's MAC to hold at least six bytes. numberOfInterfaces counts every
        /// adapter, but only as many net entries as info.net holds are written. With three adapters
        /// and two slots, the count is 3 and entries 0 and 1 are filled.
        /// </summary>
        private void UpdateNicRelatedInfo(NICData primaryNICData)
        {
			info.macAddr[0] = primaryNICData.macAddress[0];
			info.macAddr[1] = primaryNICData.macAddress[1];
			info.macAddr[2] = primaryNICData.macAddress[2];
			info.macAddr[3] = primaryNICData.macAddress[3];
			info.macAddr[4] = primaryNICData.macAddress[4];
			info.macAddr[5] = primaryNICData.macAddress[5];

            info.numberOfInterfaces = (ushort)m_NicData.Count;
            for (int i = 0; i < m_NicData.Count; ++i)
            {
                if (i < info.net.Length)
                {
                    info.net[i].ipAddr = getIpAddress(i);
                    info.net[i].ipMask = getSubnetMask(i);
                    info.net[i].ipGateway = getGatewayAddress(i);
                }
            }

            info.primaryNicID = primaryNICData.ID;
            info.primaryNicName = primaryNICData.Name;
            info.primaryNicOrdinal = primaryNICData.Ordinal;
            info.primaryNicType = primaryNICData.Type;
            info.primaryNicDHCP = primaryNICData.DHCP;

        }

        /// <summary>
        /// Refreshes only the primary adapter from the live system before rebuilding info. On
        /// failure it logs and keeps the cached values. The logged addresses use index 0, which is
        /// the primary after reordering.
        /// </summary>
        public override void createDeviceInfo()
        {
            // Update Nic related info with the primary Nic's actual info, if available, otherwise use default
            NICData primaryNICData = GetNICDataByID(primaryNICID);
            if (primaryNICData != null)
            {
                bool bSuccessful = primaryNICData.Update();
                if (bSuccessful)
                {
                    m_EventLogger.LogInfo(string.Format("NetConfig Device:  Successfully updated Primary NIC info ({0},{1},{2})",
                        tDeviceInfo.GetIPAddressString(getIpAddress(0)), tDeviceInfo.GetIPAddressString(getSubnetMask(0)), tDeviceInfo.GetIPAddressString(getGatewayAddress(0)) ));
                }
                else
                {
                    m_EventLogger.LogError(string.Format("NetConfig Device:  Failed to update primary Nic Info.  Returning old info ({0},{1},{2})",
                        tDeviceInfo.GetIPAddressString(getIpAddress(0)), tDeviceInfo.GetIPAddressString(getSubnetMask(0)), tDeviceInfo.GetIPAddressString(getGatewayAddress(0)) ));
                }

                UpdateNicRelatedInfo(primaryNICData);
            }

            info.deviceDescription = getDeviceDescription();
            info.deviceName = getDeviceName();
            info.systemwideDescription = getSystemwideDescription();
            info.deviceClassId = getClassId();

            info.swApplication = getSwApplication();
            info.swVersion = getSwVersion();
            info.swReleaseDate = getSwDate();

            info.partNumber = getPartNumber();
            info.serialNumber = getSerialNumber();
            info.hwVersion = getHwVersion();

            info.assetTag = getAssetTag();
            info.location = getLocation();
            
        }

        /// <summary>
        /// Blocks the calling thread for the given time.
        /// </summary>
        public override void wait(int nMilliseconds)
        {
            System.Threading.Thread.Sleep(nMilliseconds);
        }

        /// <summary>
        /// This setter and the two below change only the cached values of the adapter at that index
        /// and switch it to static mode. Nothing reaches the system until configComplete, and
        /// configComplete applies only the primary adapter. An out-of-range index is ignored.
        /// </summary>
        public override void setIpAddress(int nicNumber, uint addr)
        {
            NICData nicData = GetNICDataByIndex(nicNumber);
            if (nicData != null)
            {
                nicData.ipAddress = addr;
                nicData.DHCP = false;
            }
            return;  
        }

        public override void setSubnetMask(int nicNumber, uint addr)
        {
            NICData nicData = GetNICDataByIndex(nicNumber);
            if (nicData != null)
            {
                nicData.subnetMask = addr;
                nicData.DHCP = false;
            }
            return;  
        }

        public override void setGatewayAddress(int nicNumber, uint addr)
        {
            NICData nicData = GetNICDataByIndex(nicNumber);
            if (nicData != null)
            {
                nicData.gatewayAddress = addr;
                nicData.DHCP = false;
            }
            return;  
        }
		
		/// <summary>
		/// Writes under a fixed key in the local-machine hive and creates the key if it is missing.
		/// Any exception is discarded, so the setter reports nothing to its caller.
		/// </summary>
		private void WriteStringToRegistry(string keyName, string value)
		{
			try
			{
				using (RegistryKey subkey = Registry.LocalMachine.CreateSubKey("Software\\Minerex IxmeZo\\ProductFrame\\DiscoveryAgent"))
				{
					if (subkey != null)
					{
						subkey.SetValue(keyName, value);
					}
				}
			}
			catch {} // ignore for now
		}

		/// <summary>
		/// CreateSubKey is used even for reading, so a read can create the key. When the key or
		/// value is missing or an exception occurs, the default comes back. A stored value that is
		/// not a string comes back as null because of the 'as' cast.
		/// </summary>
		private string ReadStringFromRegistry(string keyName, string defaultValue)
		{
			string registryValue = defaultValue;
			try
			{
				using (RegistryKey subkey = Registry.LocalMachine.CreateSubKey("Software\\Minerex IxmeZo\\ProductFrame\\DiscoveryAgent"))
				{
					if (subkey != null)
					{
						registryValue = subkey.GetValue(keyName, defaultValue) as string;
					}
				}
			}
			catch {} // ignore for now

			return registryValue;
		}
		
        
        public override void updateSoftware(EndPoint sourceAddress, string filename, uint byteCount)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Delegates to the identification helper for the given number of seconds.
        /// </summary>
        public override void identifyYourself(int durationInSeconds)
        {
            m_di.Identify(durationInSeconds);
        }

        public override UInt32 getSoftwareLoadStatus()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Requests a deferred reboot through the network manager with a fixed reason string.
        /// </summary>
        public override void resetDevice()
        {
            m_nim.InitiateShutDown(NetworkInterfaceManager.ShutDown.Reboot, NetworkInterfaceManager.RebootBehavior.DEFERRED, "NetConfig client application");            
        }

        /// <summary>
        /// This getter and the two below return the cached value at that index without refreshing
        /// it. An index past the end gives 0.
        /// </summary>
        public override uint getIpAddress(int nicNum)
        {
            uint retVal = 0;

            NICData nicData = GetNICDataByIndex(nicNum);
            if (nicData != null)
            {
                retVal = nicData.ipAddress;
            }
            return retVal;  
        }

        public override uint getSubnetMask(int nicNum)
        {

            uint retVal = 0;

            NICData nicData = GetNICDataByIndex(nicNum);
            if (nicData != null)
            {
                retVal = nicData.subnetMask;
            }
            return retVal;  

        }

        public override uint getGatewayAddress(int nicNum)
        {
            uint retVal = 0;

            NICData nicData = GetNICDataByIndex(nicNum);
            if (nicData != null)
            {
                retVal = nicData.gatewayAddress;
            }
            return retVal;  
        }

        public override string getDeviceDescription()
        {
            return m_di.GetProductFrameDeviceType();
        }


        /// <summary>
        /// Joins the host name and a non-empty domain with a dot. For example, host "node7" and
        /// domain "lab.example" give "node7.lab.example", and an empty domain gives just "node7".
        /// </summary>
        public override string getDeviceName()
        {
            string deviceName = m_nim.HostName;
            if (m_nim.DNSDomainName.Length > 0)
            {
                deviceName = deviceName + "." + m_nim.DNSDomainName;
            }

            return deviceName;
        }

        public override uint getClassId()
        {
            return m_classID;
        }

        public override string getSwApplication()
        {
            return System.String.Empty;
        }

        public override string getSwVersion()
        {
            return System.String.Empty;
        }

        /// <summary>
        /// Uses the file creation time of the assembly that defines the identification helper's
        /// type, formatted as a short date in the current culture.
        /// </summary>
        public override string getSwDate()
        {
            FileInfo fileInfo = new FileInfo(this.m_di.GetType().Assembly.Location);
            return fileInfo.CreationTime.ToShortDateString();
        }

        public override string getPartNumber()
        {
            return System.String.Empty;
        }

        public override string getSerialNumber()
        {
            return m_di.GetDeviceSerialNumber();
        }

        public override string getHwVersion()
        {
            return String.Empty;
        }
		
        public override string getSystemwideDescription()
        {
			return ReadStringFromRegistry("SystemwideDescription", "");
        }

        public override void setSystemwideDescription(string sysDescription)
        {
			WriteStringToRegistry("SystemwideDescription", sysDescription);
        }

        public override string getAssetTag()
        {
			return ReadStringFromRegistry("AssetTag", "");
        }

        public override void setAssetTag(string assetTag)
        {
			WriteStringToRegistry("AssetTag", assetTag);
        }

        public override string getLocation()
        {
			return ReadStringFromRegistry("Location", "");
        }

        public override void setLocation(string location)
        {
			WriteStringToRegistry("Location", location);
        }

        /// <summary>
        /// Second half of the edit cycle. Setter calls change cached values, and this method writes
        /// the primary adapter only when IsModified sees a difference from the live settings. A
        /// failed write is logged and info is left unchanged. A successful one refreshes info. The
        /// significant-change flag is set once a modification has been attempted, whether or not it
        /// succeeded. The return value is the reboot flag.
        /// </summary>
        public override bool configComplete( out bool bSignificantIPConfigurationChange )
        {
            bool bRebootRequired = false;
            bSignificantIPConfigurationChange = false;

            // Update the primary NIC's configuration if it's changed
            NICData primaryNIC = GetNICDataByID(primaryNICID);
            if (primaryNIC != null)
            {
                // Only modify if changed
                if (primaryNIC.IsModified())
                {
                    string errMessage = "";
                    bool thisNICRebootRequired = false;

                    if (!primaryNIC.Modify(ref thisNICRebootRequired, ref errMessage))
                    {
                        string logMessage = string.Format("NetConfig:  Failure setting IP Addresses for Nic {0} :  {1}", primaryNIC.ID, errMessage);
                        m_EventLogger.LogError( logMessage );
                    }
                    else
                    {
                        UpdateNicRelatedInfo( primaryNIC );
                    }

                    bRebootRequired |= thisNICRebootRequired ;

                    if (primaryNIC.ID == primaryNICID)
                    {
                        bSignificantIPConfigurationChange = true;
                    }
                }
            }
            
            return bRebootRequired;
        }

        public override int getNumNics()
        {
            return m_NicData.Count;
        }

        /// <summary>
        /// The first label becomes the host name and the rest, after its dot, the domain: for
        /// "pc1.corp.local" the host is "pc1" and the domain "corp.local". The domain is set only if
        /// setting the host name succeeded.
        /// </summary>
        public override bool setDeviceName(string deviceName)
        {
            // Returns the reboot flag. An empty name leaves it false.
            bool bRebootRequired = false;
            if (deviceName.Length > 0)
            {
                string[] labels = deviceName.Split(new char[]{'.'});
                if (labels.Length > 0)
                {
                    // Preset to true before the call, but SetHostName receives the flag by
                    // reference and may overwrite it.
                    bRebootRequired = true;

                    string errMessage = "";

                    if (m_nim.SetHostName(labels[0], ref errMessage, ref bRebootRequired) && labels.Length > 1)
                    {
                        // Skips the first label and its dot. The dot is the one Split used to
                        // produce labels[0].
                        string domainName = deviceName.Substring(labels[0].Length + 1);
                        m_nim.SetDNSDomainName("", domainName, ref errMessage, ref bRebootRequired);
                    }
                }
            }

            return bRebootRequired;
        }

        /// <summary>
        /// Ignores an ID that matches no adapter and keeps the current primary. On a match, the
        /// adapter moves to the front and info is refreshed. For example, [A, B, C] with B chosen
        /// becomes [B, A, C].
        /// </summary>
        public override void setPrimaryNetworkInterfaceID(string nicID)
        {
            NICData newPrimaryNic = GetNICDataByID(nicID);
            if (newPrimaryNic != null)
            {
                primaryNICID = nicID;

                // Reorder the array such that the primary NIC data object is at the beginning of the list.
                List<NICData> arrReorderedNicData = new List<NICData>();
                for (int i = 0; i < m_NicData.Count; ++i)
                {
                    if (m_NicData[i] == newPrimaryNic)
                    {
                        arrReorderedNicData.Add( m_NicData[i] );
                        break;
                    }
                }
                for (int i = 0; i < m_NicData.Count; ++i)
                {
                    if (m_NicData[i] != newPrimaryNic)
                    {
                        arrReorderedNicData.Add(m_NicData[i]);
                    }
                }

                m_NicData = arrReorderedNicData;

                UpdateNicRelatedInfo(newPrimaryNic);
            }
        }

        /// <summary>
        /// Requires exactly 6 bytes. Adapters without a MAC are skipped.
        /// </summary>
        public override void setPrimaryNetworkinterface(byte[] macAddress)
        {
            // Input of any other length is ignored without an error. When no adapter matches, the
            // current primary is kept.
            if (macAddress.Length == Constants.NUM_MAC_BYTES)
            {
                string primaryNICid = null;
                foreach (NICData nicData in m_NicData)
                {
                    if (nicData.macAddress == null)
                    {
                        continue;
                    }
                    bool bEqual = true;
                    for (int j = 0; j < Constants.NUM_MAC_BYTES; ++j)
                    {
                        if (macAddress[j] != nicData.macAddress[j])
                        {
                            bEqual = false;
                            break;
                        }
                    }
                    if (bEqual)
                    {
                        primaryNICid = nicData.ID;
                        break;
                    }
                }
                if (primaryNICid != null)
                {
                    setPrimaryNetworkInterfaceID(primaryNICid);
                }
            }
        }

        /// <summary>
        /// Returns the ID of the first adapter whose MAC matches all 6 bytes, or null if none
        /// matches. Adapters without a MAC are skipped.
        /// </summary>
        public override string isMACAddressMatching(byte[] macAddress)
        {
            string targetNICid = null;
            if (macAddress.Length == Constants.NUM_MAC_BYTES)
            {
                foreach (NICData nicData in m_NicData)
                {
                    if (nicData.macAddress == null)
                    {
                        continue;
                    }
                    bool bEqual = true;
                    for (int j = 0; j < Constants.NUM_MAC_BYTES; ++j)
                    {
                        if (macAddress[j] != nicData.macAddress[j])
                        {
                            bEqual = false;
                        }
                    }
                    
                    if (bEqual)
                    {
                        targetNICid = nicData.ID;
                        break;
                    }
                }
            }

            return targetNICid;
        }

        /// <summary>
        /// Only marks the cached primary adapter for DHCP. configComplete later turns it on through
        /// Modify, provided IsModified sees the flag differ from the live setting.
        /// </summary>
        public override void enableDHCP()
        {
            NICData nicData = GetNICDataByID(primaryNICID);
            if (nicData != null)
            {
                nicData.DHCP = true;
            }
        }

        /// <summary>
        /// Refreshes the adapters one at a time, in list order, until the first static address of
        /// one equals the parsed address. Adapters after the match are not refreshed. A string that
        /// does not parse returns null without refreshing any adapter.
        /// </summary>
        public override string getNetworkInterfaceIdForIPAddress(string ipAddress)
        {
            string networkInterfaceId = null;

            IPAddress parsedAddress;
            if (IPAddress.TryParse( ipAddress, out parsedAddress))
            {
                uint test_ipAddress = tDeviceInfo.GetIPAddress(ipAddress);
                for (int i = 0; i < m_NicData.Count; i++)
                {
                    m_NicData[i].Update();
                    if (m_NicData[i].ipAddress == test_ipAddress)
                    {
                        networkInterfaceId = m_NicData[i].ID;
                        break;
                    }
                }
            }
            return networkInterfaceId;

        }

        /// <summary>
        /// Builds throwaway NICData objects from a fresh listing, so m_NicData and the primary
        /// choice are untouched. Unlike the constructor, this list also includes CAN and TUNNEL
        /// adapters.
        /// </summary>
        public override IxmeZo.NetConfig.nicInfo[] getCurrentNicInfoList()
        {
            List<IxmeZo.NetConfig.nicInfo> nicInfoList = new List<IxmeZo.NetConfig.nicInfo>();

            NetworkInterfaceInfoList nicList = m_nim.GetNetworkInterfaceInfoList();

            foreach (NetworkInterfaceInfo nii in nicList.Items)
            {
                NICData nicData = new NICData( m_nim, nii.Id );
                if (nicData.UpdateFromNetworkInterfaceInfo(nii))
                {
                    nicInfoList.Add( nicData.NicInfo );
                }
            }

            return nicInfoList.ToArray();
        }
    }
}
