using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;
using System.Management;
using System.Diagnostics;
using Microsoft.Win32;
using System.Net;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.ComponentModel;
using IxmeZo.ProductFrame.Networking;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    /// <summary>
    /// 
    /// Windows Installer Documentation: 
    /// http://msdn.microsoft.com/en-us/library/aa370935(v=vs.85).aspx
    /// </summary>
    [NUnit.Framework.TestFixture]
    public class NetworkInterfaceManager
    {
        #region Constants

        /// <summary>
        /// The network name cannot be found.
        /// </summary>
        public const int ERROR_BAD_NET_NAME = 67;

        /// <summary>
        /// The filename or extension is too long.
        /// </summary>
        public const int ERROR_BUFFER_OVERFLOW = 111;

        /// <summary>
        /// A device attached to the system is not functioning.
        /// </summary>
        public const int ERROR_GEN_FAILURE = 31;

        /// <summary>
        /// The parameter is incorrect.
        /// </summary>
        public const int ERROR_INVALID_PARAMETER = 87;

        /// <summary>
        /// Attempt to access invalid address.
        /// </summary>
        public const int ERROR_INVALID_USER_BUFFER = 1784;

        /// <summary>
        /// Element not found.
        /// </summary>
        public const int ERROR_NOT_FOUND = 1168;

        /// <summary>
        /// The request is not supported.
        /// </summary>
        public const int ERROR_NOT_SUPPORTED = 50;

        /// <summary>
        /// WMI method return code that ProcessWMIReturnResult maps to a path, file or object not
        /// found failure. EnableDHCP and EnableDNS compare the numeric result with it to append a
        /// hint that the interface must be connected.
        /// </summary>
        private const uint WMIERROR_PATH_OR_FILE_OR_OBJECT_NOT_FOUND = 94;
        /// <summary>
        /// Return code that ProcessWMIReturnResult treats as success with a warning and a
        /// reboot-required flag rather than as a failure. It is declared uint because the value is
        /// above int.MaxValue and must match the uint switch in ProcessWMIReturnResult.
        /// </summary>
        private const uint WMIERROR_CHANGES_NOT_APPLIED_YET = 0x8004A024;

        #endregion

        #region Public Events
        /// <summary>
        /// A subscriber must be registered so that all plugins will be notified of impending 
        /// shutdowns. This affords the plugins a chance to communicate with external resources 
        /// prior to the potential restart being initiated (which will cut off network communication 
        /// after a few seconds).
        /// </summary>
        public EventHandler<EventArgs> OnShuttingDown;

        #endregion

        #region Member Variables

        /// <summary>
        /// Sink for every log line this class writes. The constructor creates it before any
        /// discovery step, because discovery logs each device it finds.
        /// </summary>
        private DiscoveryAgentEventLogger m_EventLogger;
        /// <summary>
        /// Every device accepted by AcquireDevicesForDeviceClass across all discovery passes, kept
        /// in sorted order once AssignOrdinalsToAllDevices has run. The ordinal stored in each
        /// device's location makes up its short ID, and later lookups scan this list by device
        /// instance ID.
        /// </summary>
        private List<PnPNetworkDevice> m_AllDevices;
        /// <summary>
        /// Filters for the first discovery pass: one for the network adapter class and one for the
        /// SCSI adapter class, run in that order by the constructor.
        /// </summary>
        private List<SupportedDeviceFilter> m_SupportedDeviceFilters;
        /// <summary>
        /// Type specs tried in list order during the first pass: ETHERNET, then FIBRE_CHANNEL, then
        /// ISCSI. The first spec whose IsMatching accepts a device sets that device's adapter type.
        /// </summary>
        private List<AdapterTypeMappingSpecification> m_AdapterTypeMappingSpecifications;

        /// <summary>
        /// Dictionary of <WMI Network Adapter Setting ID, DeviceInstanceID>
        /// Key:  The format is identical to 
        ///   <DeviceID xmlns="http://schemas.microsoft.com/wbem/wsman/1/wmi/root/cimv2/Win32_NetworkAdapterConfiguration?Index=3">
        ///   {E0020AB0-FC79-4CC1-8975-FA84E9235AF7}4
        ///   </DeviceID>
        /// Value:  The format is identical to
        ///   </pnputil -e>
        ///   Instance ID:                PCIVEN_14E4&DEV_165F&SUBSYS_01BE14E4&REV_039473b9710424800
        /// </summary>
        private Dictionary<string, string> m_WMINetworkAdapterIdToDeviceInstanceIDDictionary;

        /// <summary>
        /// Created by having each INetworkConfigurationPlugin register each PnPNetworkDevice
        ///  that is not listed in the m_WMINetworkAdapterIdToDeviceInstanceIDDictionary. 
        /// </summary>
        private Dictionary<string, PluginDeviceInfo> m_InternalIDToNWConfigPluginDictionary;

        /// <summary>
        /// Formed from merging m_WMINetworkAdapterIdToDeviceInstanceIDDictionary and 
        /// m_InternalIDToNWConfigPluginDictionary
        /// Key is <NetworkinformationType><Ordinal>.  NetworkinformationType is a four-character
        ///  sequence formed from m_AdapterTypeMappingSpecifications and maps to the public
        /// enumeration within ProductFrame's class NetworkInterfaceInfo.
        /// Will include Ethernet Teams.
        /// Value is identical to the
        ///   <DeviceID xmlns="http://schemas.microsoft.com/wbem/wsman/1/wmi/root/cimv2/Win32_NetworkAdapterConfiguration?Index=3">
        ///   {E0020AB0-FC79-4CC1-8975-FA84E9235AF7}4
        ///   </DeviceID>
        /// </summary>
        private Dictionary<string, string> m_MapShortIDToInternalID;

        /// <summary>
        /// Substrings from settings that mark Ethernet Team adapters. They exclude team devices
        /// from the ETHERNET spec, select them in the team pass, and are also tested against device
        /// instance IDs in IsEthernetTeamAdapter.
        /// </summary>
        private string[] m_SupportedEthernetTeamHardwareIds;
        /// <summary>
        /// Hardware ID substrings that drop a device from the SCSI-class pass before it is typed.
        /// </summary>
        private string[] m_ExcludedSCSIAdapterHardwareIds;
        /// <summary>
        /// Hardware ID substrings that let the ISCSI spec claim a SCSI-class device that the
        /// FIBRE_CHANNEL spec rejected.
        /// </summary>
        private string[] m_SupportediSCSIAdapterHardwareIds;
        /// <summary>
        /// Hardware ID substrings that make the FIBRE_CHANNEL spec match; a match on these or on a
        /// device description is enough.
        /// </summary>
        private string[] m_SupportedFibreChannelAdapterHardwareIds;
        /// <summary>
        /// Description substrings, compared case-insensitively, that also make the FIBRE_CHANNEL
        /// spec match.
        /// </summary>
        private string[] m_SupportedFibreChannelAdapterDeviceDescriptions;
        /// <summary>
        /// Bus enumerator names handed to WindowsDeviceManager when listing network-class devices
        /// in the first pass.
        /// </summary>
        private string[] m_ExcludedNetworkAdapterBusEnumerators;
        /// <summary>
        /// Bus enumerator names handed to WindowsDeviceManager when listing SCSI-class devices.
        /// </summary>
        private string[] m_ExcludedSCSIAdapterBusEnumerators;
        /// <summary>
        /// Bus enumerator names handed to WindowsDeviceManager for the separate Ethernet Team pass.
        /// </summary>
        private string[] m_ExcludedEthernetTeamBusEnumerators;

        /// <summary>
        /// Source of the INetworkConfigurationPlugin instances that are offered devices WMI did not
        /// link. Its plugin list is read during construction and then through the stored
        /// PluginDeviceInfo entries.
        /// </summary>
        private PluginManager m_PluginManager;
        #endregion

        #region Reboot/Shutdown

        /// <summary>
        /// Immutable pair carried as the timer state object from the deferred path of
        /// InitiateShutDown to DeferredInitiateShutdown, so the callback can replay the requested
        /// type and requestor.
        /// </summary>
        private class ShutdownStateInfo
        {
            private ShutDown m_type;
            private string m_requestor;

            public ShutdownStateInfo(ShutDown type, string requestor)
            {
                m_type = type;
                m_requestor = requestor;
            }

            public ShutDown ShutDownType { get { return m_type; } }
            public string Requestor { get { return m_requestor; } }
        }

        /// <summary>
        /// Values are passed straight through as the Flags argument of WMI
        /// Win32_OperatingSystem.Win32Shutdown, so they follow its bit layout: 0 log off, 1
        /// shutdown, 2 reboot, 4 force, 8 power off. For example ForcedReboot is 2 + 4 = 6 and
        /// ForcedPowerOff is 8 + 4 = 12; changing a value changes what the operating system is
        /// asked to do.
        /// </summary>
        public enum ShutDown
        {
            LogOff = 0,
            Shutdown = 1,
            Reboot = 2,
            ForcedLogOff = 4,
            ForcedShutdown = 5,
            ForcedReboot = 6,
            PowerOff = 8,
            ForcedPowerOff = 12
        }

        /// <summary>
        /// IMMEDIATE acts on the calling thread. DEFERRED only schedules the same request to run
        /// one second later on a timer thread, as IMMEDIATE.
        /// </summary>
        public enum RebootBehavior
        {
            IMMEDIATE = 0,
            DEFERRED
        }

        #endregion

        #region Computer Name

        /// <summary>
        /// Mirrors the Win32 COMPUTER_NAME_FORMAT enumeration. The integer values must stay in this
        /// order because they are marshalled unchanged to GetComputerNameEx and SetComputerNameEx.
        /// </summary>
        private enum COMPUTER_NAME_FORMAT
        {
            ComputerNameNetBIOS = 0,
            ComputerNameDnsHostname = 1,
            ComputerNameDnsDomain = 2,
            ComputerNameDnsFullyQualified = 3,
            ComputerNamePhysicalNetBIOS = 4,
            ComputerNamePhysicalDnsHostname = 5,
            ComputerNamePhysicalDnsDomain = 6,
            ComputerNamePhysicalDnsFullyQualified = 7
        }

        /// <summary>
        /// Sets the physical DNS host name or domain. Physical names take effect at the next
        /// restart, which is why callers report reboot required on success. SetLastError lets a
        /// failure be read back with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetComputerNameEx(COMPUTER_NAME_FORMAT NameType, string lpBuffer);

        /// <summary>
        /// lpnSize passes in the buffer capacity in characters and comes back with the length
        /// written; the call returns false when the name does not fit.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetComputerNameEx(COMPUTER_NAME_FORMAT NameType, [Out] StringBuilder lpBuffer, ref uint lpnSize);

        #endregion

        #region Constructors
        /// <summary>
        /// The steps below run in a required order. Both discovery passes must finish before
        /// ordinals are assigned, the WMI map needs the complete device list to filter against, the
        /// plugin map needs the WMI map to skip devices WMI already knows, and the short-ID map
        /// needs both. A WMI query that throws makes the constructor throw, while a query that
        /// finds no matching adapter leaves an empty map and construction succeeds.
        /// </summary>
        public NetworkInterfaceManager(PluginManager pm)
        {
            m_PluginManager = pm;
            m_EventLogger = new DiscoveryAgentEventLogger();
            m_RebootTimer = null;

            // This is to say meet with **PRODUCT FRAME'S** settings.  Of course it's distinct from the settings
            // below, which are specific to the external network device (which could be a network switch, a new
            // form of NIC, etc).
            Properties.Settings productFrameSettings = new Properties.Settings();
            // StringCollectionToStringArray turns an unset setting into an empty array, so every
            // filter and spec built below can loop over these fields without null checks.
            m_SupportedEthernetTeamHardwareIds = StringCollectionToStringArray(productFrameSettings.SupportedEthernetTeamHardwareIds);
            m_ExcludedSCSIAdapterHardwareIds = StringCollectionToStringArray(productFrameSettings.ExcludedSCSIAdapterHardwareIds);
            m_SupportediSCSIAdapterHardwareIds = StringCollectionToStringArray(productFrameSettings.SupportediSCSIAdapterHardwareIds);
            m_SupportedFibreChannelAdapterHardwareIds = StringCollectionToStringArray(productFrameSettings.SupportedFibreChannelAdapterHardwareIds);
            m_SupportedFibreChannelAdapterDeviceDescriptions = StringCollectionToStringArray(productFrameSettings.SupportedFibreChannelAdapterDeviceDescriptions);
            m_ExcludedNetworkAdapterBusEnumerators = StringCollectionToStringArray(productFrameSettings.ExcludedNetworkAdapterBusEnumerators);
            m_ExcludedSCSIAdapterBusEnumerators = StringCollectionToStringArray(productFrameSettings.ExcludedSCSIAdapterBusEnumerators);
            m_ExcludedEthernetTeamBusEnumerators = StringCollectionToStringArray(productFrameSettings.ExcludedEthernetTeamBusEnumerators);

            m_AllDevices = new List<PnPNetworkDevice>();
            m_SupportedDeviceFilters = new List<SupportedDeviceFilter>();
            m_AdapterTypeMappingSpecifications = new List<AdapterTypeMappingSpecification>();

            // This is to say **MEET WITH THE SPECIFIC DEVICE**. 
            // For example, 0x10DF 0xF100, 0xF102 are all for Emulex FC NIC's
            SupportedDeviceFilter normalNetworkAdaptersFilter = new SupportedDeviceFilter(PNPDeviceDescription.GUID_DEVCLASS_NETWORK_ADAPTER,
                m_ExcludedNetworkAdapterBusEnumerators, new string[] { }, new string[] { });

            // *UNDER* GUID_DEVCLASS_NETWORK_ADAPTER, http://msdn.microsoft.com/en-us/library/windows/hardware/ff556020(v=vs.85).aspx
            SupportedDeviceFilter scsiNetworkAdaptersFilter = new SupportedDeviceFilter(PNPDeviceDescription.GUID_DEVCLASS_SCSI_ADAPTER,
                m_ExcludedSCSIAdapterBusEnumerators, new string[] { }, m_ExcludedSCSIAdapterHardwareIds);

            // Both filters are run one after the other by the loop further down, and their devices
            // are appended to m_AllDevices in this order before sorting.
            m_SupportedDeviceFilters.Add(normalNetworkAdaptersFilter);
            m_SupportedDeviceFilters.Add(scsiNetworkAdaptersFilter);

            // With no supported descriptions or hardware IDs this spec matches every network-class
            // device, except those whose hardware IDs contain an Ethernet Team ID, which its
            // exclude list removes so no first-pass spec types them.
            AdapterTypeMappingSpecification normalNetworkAdaptersMappingSpec = new AdapterTypeMappingSpecification(NetworkInterfaceInfo.AdapterType.ETHERNET,
                PNPDeviceDescription.GUID_DEVCLASS_NETWORK_ADAPTER, new string[] { }, new string[] { }, m_SupportedEthernetTeamHardwareIds);

            // Matches a SCSI-class device whose description contains a configured description or
            // whose hardware IDs contain a configured ID. Because it comes before the ISCSI spec,
            // a device matching both becomes FIBRE_CHANNEL. If both configured lists are empty it
            // matches every SCSI-class device.
            AdapterTypeMappingSpecification fibreChannelAdaptersMappingSpec = new AdapterTypeMappingSpecification(NetworkInterfaceInfo.AdapterType.FIBRE_CHANNEL,
                PNPDeviceDescription.GUID_DEVCLASS_SCSI_ADAPTER, m_SupportedFibreChannelAdapterDeviceDescriptions,
                m_SupportedFibreChannelAdapterHardwareIds, new string[] { });

            // Only consulted for SCSI-class devices that the FIBRE_CHANNEL spec rejected; with an
            // empty hardware ID list from settings it would match every such device.
            AdapterTypeMappingSpecification iSCSIAdaptersMappingSpec = new AdapterTypeMappingSpecification(NetworkInterfaceInfo.AdapterType.ISCSI,
                PNPDeviceDescription.GUID_DEVCLASS_SCSI_ADAPTER, new string[] { }, m_SupportediSCSIAdapterHardwareIds, new string[] { });

            // Put the supported device mapping specifications together.
            m_AdapterTypeMappingSpecifications.Add(normalNetworkAdaptersMappingSpec);
            m_AdapterTypeMappingSpecifications.Add(fibreChannelAdaptersMappingSpec);
            m_AdapterTypeMappingSpecifications.Add(iSCSIAdaptersMappingSpec);

            // First pass: network-class then SCSI-class devices are listed, filtered and typed
            // against all three specs, and appended to m_AllDevices.
            foreach (SupportedDeviceFilter sdf in m_SupportedDeviceFilters)
            {
                AcquireDevicesForDeviceClass(sdf, m_AdapterTypeMappingSpecifications.ToArray());
            }

            // Second pass over the network class, with the team hardware IDs passed as
            // additionally supported IDs and the team pass's own excluded enumerators. Because its
            // only spec is ETHERNET_TEAM, AcquireDevicesForDeviceClass keeps root-enumerated
            // devices in this pass that the first pass drops.
            SupportedDeviceFilter ethernetTeamAdaptersFilter = new SupportedDeviceFilter(PNPDeviceDescription.GUID_DEVCLASS_NETWORK_ADAPTER,
                m_ExcludedEthernetTeamBusEnumerators, m_SupportedEthernetTeamHardwareIds, new string[] { });

            // Re-Acquire declared supported device classes and specifications to detect Ethernet Team adapters
            AdapterTypeMappingSpecification ethernetTeamAdaptersMappingSpec = new AdapterTypeMappingSpecification(NetworkInterfaceInfo.AdapterType.ETHERNET_TEAM,
                PNPDeviceDescription.GUID_DEVCLASS_NETWORK_ADAPTER, new string[] { }, m_SupportedEthernetTeamHardwareIds, new string[] { });

            // Appends the team-pass devices after the first-pass ones; sorting happens only in the
            // next step.
            AcquireDevicesForDeviceClass(ethernetTeamAdaptersFilter, new AdapterTypeMappingSpecification[] { ethernetTeamAdaptersMappingSpec });

            // Must follow both passes: ordinals are counted over the whole sorted list, so devices
            // added afterwards would get none.
            AssignOrdinalsToAllDevices();

            // Needs the finished m_AllDevices, since only WMI adapters whose PNP device ID appears
            // in that list are recorded.
            m_WMINetworkAdapterIdToDeviceInstanceIDDictionary = GetWMINetworkAdapterSettingIdToDeviceInstanceIdDictionary();

            // Abort if there is no Windows-detected network adapter.  
            // This is severe - it will occur if the NIC driver is bad,
            // or if the hardware is not plugged in or is unhealthy
            if (m_WMINetworkAdapterIdToDeviceInstanceIDDictionary == null)
            {
                // Only a null result reaches here, which
                // GetWMINetworkAdapterSettingIdToDeviceInstanceIdDictionary returns when the WMI
                // query itself throws.
                throw new Exception("Error in Network Interface Manager constructor.");
            }

            // Runs after the WMI map so that devices WMI already links are not offered to plugins.
            m_InternalIDToNWConfigPluginDictionary = GetNWAdapterIDToNWConfigPluginDictionary();

            // Last step; every public per-adapter method depends on the map it builds.
            BuildShortIDToInternalIDDictionary();

        }

        /// <summary>
        /// Fills m_MapShortIDToInternalID with keys formed from the adapter type name and the
        /// device ordinal, mapping to a WMI SettingID or a plugin internal ID. For example an
        /// ETHERNET device with ordinal 1 gives the key "ETHERNET1". WMI-linked devices are added
        /// first, plugin-registered ones second.
        /// </summary>
        private void BuildShortIDToInternalIDDictionary()
        {

            m_MapShortIDToInternalID = new Dictionary<string, string>();
            string strResult = null;

            // Create the Device Instance to Network Configuration plugin dictionary.  It may contain duplicate
            // Device Instance IDs.  In that case, "last one wins."
            // Note:  This will return all supported adapters - including those for which WMI did not recognize the adapter. 
            // If you just need the Adapters for which WMI has an adapter settings ID, simply use
            // m_WMINetworkAdapterIdToDeviceInstanceIDDictionary
            Dictionary<string, string>.Enumerator eNWAdapterIDToDevInstIDEnumerator = m_WMINetworkAdapterIdToDeviceInstanceIDDictionary.GetEnumerator();
            // For each WMI SettingID, only the first device in m_AllDevices whose instance ID
            // matches case-insensitively is used; both branches below break out of the inner loop.
            while (eNWAdapterIDToDevInstIDEnumerator.MoveNext())
            {
                // Separate out the WMI-returned Adapter Setting ID from the Device Instance ID 
                string strDeviceInstanceID = eNWAdapterIDToDevInstIDEnumerator.Current.Value;

                // Process each device
                foreach (PnPNetworkDevice device in m_AllDevices)
                {
                    if (device.DeviceInstanceID.ToUpperInvariant() == strDeviceInstanceID.ToUpperInvariant())
                    {
                        NetworkInterfaceInfo.AdapterType effectiveAdapterType = device.AdapterType;

                        // A device whose instance ID contains a team hardware ID is keyed with the
                        // ETHERNET_TEAM prefix even if discovery typed it otherwise; its ordinal
                        // is not recounted.
                        if (IsEthernetTeamAdapter(device.DeviceInstanceID))
                        {
                            effectiveAdapterType = NetworkInterfaceInfo.AdapterType.ETHERNET_TEAM;
                        }

                        // Make sure the device does not already exist.
                        if (m_MapShortIDToInternalID.TryGetValue(effectiveAdapterType.ToString() + device.DeviceLocation.Ordinal.ToString(), out strResult))
                        {
                            // The first SettingID to claim a key keeps it; a later SettingID
                            // producing the same key is only logged and gets no short ID.
                            m_EventLogger.LogInfo("Value already exists: " + effectiveAdapterType.ToString() +
                                device.DeviceLocation.Ordinal.ToString() + " for adapter ID " + eNWAdapterIDToDevInstIDEnumerator.Current.Key);
                            break;
                        }
                        else
                        {
                            m_MapShortIDToInternalID.Add(effectiveAdapterType.ToString() + device.DeviceLocation.Ordinal.ToString(),
                                eNWAdapterIDToDevInstIDEnumerator.Current.Key);
                            break;
                        }
                    }
                }
            }

            // Now add in the Network Configuration plugin-supported devices, which should each have an instance
            // ID that is much more recent than the one intrinsic to Windows.
            {
                // Keys added here must not already exist: Dictionary.Add throws ArgumentException
                // on a duplicate, and that exception propagates out of the constructor.
                Dictionary<string, PluginDeviceInfo>.Enumerator eNWConfigDictEnumerator = m_InternalIDToNWConfigPluginDictionary.GetEnumerator();
                while (eNWConfigDictEnumerator.MoveNext())
                {
                    // The device comes from the PluginDeviceInfo stored at registration, so its
                    // ordinal is the one assigned during discovery.
                    PnPNetworkDevice device = eNWConfigDictEnumerator.Current.Value.Device;
                    NetworkInterfaceInfo.AdapterType effectiveAdapterType = device.AdapterType;

                    if (IsEthernetTeamAdapter(device.DeviceInstanceID))
                    {
                        effectiveAdapterType = NetworkInterfaceInfo.AdapterType.ETHERNET_TEAM;
                    }
                    m_MapShortIDToInternalID.Add(effectiveAdapterType.ToString() + device.DeviceLocation.Ordinal.ToString(), eNWConfigDictEnumerator.Current.Key);
                }
            }
        }

        private Dictionary<string, PluginDeviceInfo> GetNWAdapterIDToNWConfigPluginDictionary()
        {
            Dictionary<string, PluginDeviceInfo> nwConfigDictionary = new Dictionary<string, PluginDeviceInfo>();

            // Each device not linked by WMI is offered to the plugins in the plugin manager's
            // order. The WMI check uses Dictionary.ContainsValue with the default comparer, so it
            // is case-sensitive, unlike the case-insensitive match in
            // BuildShortIDToInternalIDDictionary. Devices that no plugin claims get no short ID.
            foreach (PnPNetworkDevice device in m_AllDevices)
            {
                // Skip this device if Windows already found it.
                if (m_WMINetworkAdapterIdToDeviceInstanceIDDictionary.ContainsValue(device.DeviceInstanceID))
                    continue;

                m_EventLogger.LogInfo("Attempting to register device instance ID " + device.DeviceInstanceID +
                    " (" + device.AdapterType + ") with Network Configuration plugin(s).");

                foreach (INetworkConfigurationPlugin plugin in m_PluginManager.NetworkConfigurationPlugins)
                {
                    string internalId = null;

                    try
                    {
                        // A throwing plugin is logged and treated like one that returned null, so
                        // the next plugin still gets the device.
                        internalId = plugin.RegisterDevice(device);
                    }
                    catch (Exception ex)
                    {
                        m_EventLogger.LogError("Exception invoking RegisterDevice() of INetworkConfigurationPlugin:   " + ex.Message);
                    }

                    // Skip the rest if the above failed or returned null.
                    if (internalId == null)
                    {
                        m_EventLogger.LogInfo("Failed to register device.");
                        continue;
                    }

                    // The first plugin returning a non-null internal ID claims the device and
                    // later plugins are not asked. An internal ID returned twice makes Add throw,
                    // which propagates out of the constructor.
                    nwConfigDictionary.Add(internalId, new PluginDeviceInfo(device, plugin));
                    m_EventLogger.LogInfo("Successfully registered device.");
                    break;
                }
            }

            return nwConfigDictionary;
        }

        /// <summary>
        /// Returns an empty array for a null collection, otherwise a new array holding the strings
        /// in collection order.
        /// </summary>
        private string[] StringCollectionToStringArray(System.Collections.Specialized.StringCollection stringCollection)
        {
            string[] stringArray = new string[] { };
            if (stringCollection != null)
            {
                stringArray = new string[stringCollection.Count];
                stringCollection.CopyTo(stringArray, 0);
            }
            return stringArray;
        }

        /// <summary>
        /// Lists the instance IDs WindowsDeviceManager reports for the filter's device class, reads
        /// each device's location and description, drops excluded devices, types the rest against
        /// mappingSpecs, and appends all kept devices to m_AllDevices in one AddRange at the end.
        /// </summary>
        private void AcquireDevicesForDeviceClass(SupportedDeviceFilter filter, AdapterTypeMappingSpecification[] mappingSpecs)
        {
            // Counter local to one call, so numbering of devices without a location starts again
            // at 0 in each pass.
            int nDevNum = 0;
            // Find all the instance IDs from the device class.
            string[] deviceInstanceIDs = WindowsDeviceManager.GetDeviceInstanceIDsForDeviceClass(filter.DeviceClass, 
                filter.ExcludedDeviceEnumerators, filter.AdditionallySupportedHardwareIds);

            // Process each device
            List<PnPNetworkDevice> subList = new List<PnPNetworkDevice>();

            foreach (string deviceInstanceID in deviceInstanceIDs)
            {
                PNPDeviceLocation location = WindowsDeviceManager.GetDeviceLocation(deviceInstanceID);

                // Adapters intrinsic to the host may be lack locatability.  So, process them sequentially to create a 
                // unique identity for each instance.
                if (location.BusNumber == 0 && location.DeviceNumber == 0 && location.FunctionNumber == 0)
                {
                    // Post-increment gives the first such device 0, the next 1, and so on; three
                    // devices all at bus 0, device 0, function 0 end up with device numbers 0, 1
                    // and 2, so their locations differ.
                    location.DeviceNumber = nDevNum++;
                }

                PNPDeviceDescription description = WindowsDeviceManager.GetDeviceDescription(deviceInstanceID);

                // Exclude devices that match the exclude list.
                bool bExclude = false;
                // Each exclude string is tested as a case-sensitive substring of each hardware ID;
                // one hit is enough. The break only leaves the inner loop, so later exclude
                // strings are still checked, which cannot clear the flag.
                foreach (string excludeString in filter.ExcludedHardwareIDs)
                {
                    foreach (string hardwareID in description.HardwareIDs)
                    {
                        if (hardwareID.IndexOf(excludeString) != -1)
                        {
                            bExclude = true;
                            break;
                        }
                    }
                }

                // Trimmed and lower-cased so the manufacturer and enumerator comparisons below
                // ignore case and surrounding spaces; Manufacturer and EnumeratorName must not be
                // null.
                string strManufacturer = description.Manufacturer.Trim().ToLower();
                string strEnumerator = location.EnumeratorName.Trim().ToLower();

                // Only the first mapping specification decides whether Ethernet Teams are supported.
                bool bEthernetTeamSupported = false;
                // The loop always breaks after its first element. Only the team pass hands in a
                // single ETHERNET_TEAM specification, so that pass is the only one that sets
                // bEthernetTeamSupported. With an empty mappingSpecs it stays false.
                foreach (AdapterTypeMappingSpecification spec in mappingSpecs)
                {
                    if (spec.AdapterType == NetworkInterfaceInfo.AdapterType.ETHERNET_TEAM)
                    {
                        bEthernetTeamSupported = true;
                    }
                    break;
                }

                // Identify Marathon adapters, which present as normal Ethernet adapters whose manufacturer is
                // Marathon and bus enumerator is ROOT.  
                if ((strManufacturer.Equals("marathon")) && strEnumerator.Equals("root"))
				{
                    // Since Marathon is made by Emulex, we have to bypass the Emulex adapter enumeration check *only if* the enumerator is root.
                    bExclude = false;
                    // This branch clears bExclude after the hardware ID test too, so for that
                    // manufacturer on the root enumerator it overrides both exclusion rules.
                    LogInfo("Found a Marathon virtual adapter at " + deviceInstanceID);
				}
                else if (filter.DeviceClass == PNPDeviceDescription.GUID_DEVCLASS_NETWORK_ADAPTER && strEnumerator.Equals("root") && !bEthernetTeamSupported)
                {
                    // Only network-class devices are affected; a root-enumerated SCSI-class device
                    // passes this test and is kept unless its hardware IDs were excluded above.
                    bExclude = true; // Exclude all devices having a root enumerator, with the exception of ethernet team adapters and Marathon adapters.
                    LogInfo("Ignoring a ROOT adapter");
                }

                // A device that survives both exclusion rules is always added, typed or not.
                if (!bExclude)
                {
                    PnPNetworkDevice pnpDev = new PnPNetworkDevice(deviceInstanceID, filter.DeviceClass, location, description);

                    // The first matching spec wins. A device that no spec matches keeps the
                    // adapter type the PnPNetworkDevice constructor gave it and is still added.
                    foreach (AdapterTypeMappingSpecification spec in mappingSpecs)
                    {
                        if (spec.IsMatching(pnpDev))
                        {
                            pnpDev.AdapterType = spec.AdapterType;
                            break;
                        }
                    }
                    subList.Add(pnpDev);
                }
            }


            m_AllDevices.AddRange(subList);
        }

        /// <summary>
        /// Sorts m_AllDevices using the device type's own comparison, then numbers devices within
        /// each run of equal adapter type starting at 0. The counter resets whenever the type
        /// differs from the previous device, so types A, A, B, A get ordinals 0, 1, 0, 0; ordinals
        /// are only unique per type when the sort keeps each type together. Calling it again after
        /// construction renumbers devices but does not rebuild m_MapShortIDToInternalID.
        /// </summary>
        public void AssignOrdinalsToAllDevices()
        {
            m_AllDevices.Sort();

            // Starting from UNKNOWN means the first device starts a new run and gets ordinal 0,
            // unless it is itself UNKNOWN, in which case it gets 1.
            NetworkInterfaceInfo.AdapterType prevAdapterType = NetworkInterfaceInfo.AdapterType.UNKNOWN;
            uint nOrdinal = 0;

            // CMT - Vector and 467 Servers have three vendor Ethernet adapters:  One from Broadcom, One from Intel (onboard), one from Intel ("add-in").
            // Normal Ethernet adapters are sorted by PCI location.  In this case, the ordinals may end up unintuitive for different servers.
            // For example, the onboard Intel adapter (which is rev-2.0 and bus-2) will be enumerated before the "add-in" Intel adapter which is 
            // rev-3.0/bus-3.  In a Vector, which has two devices per bus, it doesn't matter as long as all rev-2.0 Broadcom adapter ordinals are lower.
            // But in a 467, where there are three busses, we get into a rev/bus situation that does not work.
            // So, the KT05/CMT05 products need to re-index the ordinals of the Ethernet adapters using some mechanism.

            for (int i = 0; i < m_AllDevices.Count; i++)
            {
                PnPNetworkDevice dev = m_AllDevices[i];

                if (dev.AdapterType == prevAdapterType)
                {
                    nOrdinal++;
                }
                else
                {
                    prevAdapterType = dev.AdapterType;
                    nOrdinal = 0;
                }
                // The ordinal is written into the device's location object, which
                // BuildShortIDToInternalIDDictionary and GetNetworkAdapterInfo read later.
                dev.DeviceLocation.Ordinal = nOrdinal;

                // Builds the hardware ID block of the log entry, one tab-indented line per ID.
                string strHardwareIDs = "";
                foreach (string strHardwareID in dev.DeviceDescription.HardwareIDs)
                {
                    strHardwareIDs += "\t\t" + strHardwareID + "\r\n";
                }

                string strDevice = string.Format("Found {0} Device:\r\n\tDescription:  {1}\r\n\tManufacturer:  {2}\r\n\tLocation:  {3}\r\n\tOrdinal:  {4}" +
                    "\r\n\tEnumerator:  {5}\r\n\tInstance Id:  {6}\r\n\tClass Guid:  {7}\r\n\tLocation:  {8}\r\n\tHardware IDs:\r\n{9}\r\n\tAdapterType:  {10}" +
                    "\r\n\tBus:  {11}\r\n\tDevice:  {12}\r\n\tFunction:  {13}",
                    dev.DeviceDescription.DeviceClass, dev.DeviceDescription.Description, dev.DeviceDescription.Manufacturer, dev.DeviceDescription.LocationInformation,
                    nOrdinal, dev.DeviceLocation.EnumeratorName, dev.DeviceInstanceID, dev.DeviceClass, dev.DeviceDescription.UINumberDescription, strHardwareIDs, dev.AdapterType,
                    dev.DeviceLocation.BusNumber.ToString(), dev.DeviceLocation.DeviceNumber.ToString(), dev.DeviceLocation.FunctionNumber.ToString()
                    );

                LogInfo(strDevice);
            }

            // The device type setting picks one of two fixed override tables below for Ethernet
            // ordinals; any other value keeps the counted ordinals.
            Properties.Settings ps = new Properties.Settings();
            string strDeviceType = ps.ProductFrameDeviceType;
            if (strDeviceType == "K2Client" || strDeviceType == "K2Standalone")
            {
                LogInfo("Checking ordinals for K2");
                // The return keeps the second override from also running; the two pairs of device
                // type values do not overlap.
                CheckOrdinalsForK2();
                return;
            }
            if (strDeviceType == "K2SummitSanClient" || strDeviceType == "K2SummitStandaloneClient")
            {
                LogInfo("Checking ordinals for K2 Summit");
                CheckOrdinalsForSummit();
            }
        }
        /// <summary>
        /// Overrides ETHERNET ordinals by fixed PCI bus-device-function location: 4-0-1 becomes 0,
        /// 3-0-1 becomes 1, 4-0-0 becomes 2 and 3-0-0 becomes 3. Devices at other locations and
        /// devices of other types keep their counted ordinal, so two devices can end up with the
        /// same ordinal. Only actual changes are logged.
        /// </summary>
        private void CheckOrdinalsForSummit()
        {
            string strLogString = string.Empty;
            for (int i = 0; i < m_AllDevices.Count; i++)
            {
                PnPNetworkDevice dev = m_AllDevices[i];
                if (dev.AdapterType == NetworkInterfaceInfo.AdapterType.ETHERNET)
                {
                    if (dev.DeviceLocation.BusNumber == 4 && dev.DeviceLocation.DeviceNumber == 0 && dev.DeviceLocation.FunctionNumber == 1)    //4-0-1 
                    {
                        if (dev.DeviceLocation.Ordinal != 0) //update to 0
                        {
                            dev.DeviceLocation.Ordinal = 0;
                            strLogString = string.Format("Updated ordinal to {0} for {1} at {2}", 0, dev.DeviceDescription.Description, dev.DeviceDescription.LocationInformation);
                            LogInfo(strLogString);
                        }
                        continue;
                    }
                    if (dev.DeviceLocation.BusNumber == 3 && dev.DeviceLocation.DeviceNumber == 0 && dev.DeviceLocation.FunctionNumber == 1)    //3-0-1
                    {
                        if (dev.DeviceLocation.Ordinal != 1) //update to 1
                        {
                            dev.DeviceLocation.Ordinal = 1;
                            strLogString = string.Format("Updated ordinal to {0} for {1} at {2}", 1, dev.DeviceDescription.Description, dev.DeviceDescription.LocationInformation);
                            LogInfo(strLogString);
                        }
                        continue;
                    }
                    if (dev.DeviceLocation.BusNumber == 4 && dev.DeviceLocation.DeviceNumber == 0 && dev.DeviceLocation.FunctionNumber == 0)    //4-0-0
                    {
                        if (dev.DeviceLocation.Ordinal != 2) //update to 2
                        {
                            dev.DeviceLocation.Ordinal = 2;
                            strLogString = string.Format("Updated ordinal to {0} for {1} at {2}", 2, dev.DeviceDescription.Description, dev.DeviceDescription.LocationInformation);
                            LogInfo(strLogString);
                        }
                        continue;
                    }
                    if (dev.DeviceLocation.BusNumber == 3 && dev.DeviceLocation.DeviceNumber == 0 && dev.DeviceLocation.FunctionNumber == 0)    //3-0-0
                    {
                        if (dev.DeviceLocation.Ordinal != 3) //update to 3
                        {
                            dev.DeviceLocation.Ordinal = 3;
                            strLogString = string.Format("Updated ordinal to {0} for {1} at {2}", 3, dev.DeviceDescription.Description, dev.DeviceDescription.LocationInformation);
                            LogInfo(strLogString);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Overrides ETHERNET ordinals for two bus-4 layouts: device 2 or device 0 with function 0
        /// becomes ordinal 0 and with function 1 becomes ordinal 1. Any other Ethernet device with
        /// function 0 gets 2 and with function 1 gets 3, while other functions keep their counted
        /// ordinal. For example 5-0-0 becomes 2, 5-0-1 becomes 3 and 4-2-1 becomes 1.
        /// </summary>
        private void CheckOrdinalsForK2()
        {
            string strLogString = string.Empty;
            for (int i = 0; i < m_AllDevices.Count; i++)
            {
                PnPNetworkDevice dev = m_AllDevices[i];
                if (dev.AdapterType == NetworkInterfaceInfo.AdapterType.ETHERNET)
                {

                    if ((dev.DeviceLocation.BusNumber == 4 && dev.DeviceLocation.DeviceNumber == 2 && dev.DeviceLocation.FunctionNumber == 0) ||
                        (dev.DeviceLocation.BusNumber == 4 && dev.DeviceLocation.DeviceNumber == 0 && dev.DeviceLocation.FunctionNumber == 0))
                    {
                        if (dev.DeviceLocation.Ordinal != 0) //update to 0
                        {
                            dev.DeviceLocation.Ordinal = 0;
                            strLogString = string.Format("Updated ordinal to {0} for {1} at {2}", 0, dev.DeviceDescription.Description, dev.DeviceDescription.LocationInformation);
                            LogInfo(strLogString);
                        }
                    }
                    else if ((dev.DeviceLocation.BusNumber == 4 && dev.DeviceLocation.DeviceNumber == 2 && dev.DeviceLocation.FunctionNumber == 1) ||
                        (dev.DeviceLocation.BusNumber == 4 && dev.DeviceLocation.DeviceNumber == 0 && dev.DeviceLocation.FunctionNumber == 1))
                    {
                        if (dev.DeviceLocation.Ordinal != 1) //update to 1
                        {
                            dev.DeviceLocation.Ordinal = 1;
                            strLogString = string.Format("Updated ordinal to {0} for {1} at {2}", 1, dev.DeviceDescription.Description, dev.DeviceDescription.LocationInformation);
                            LogInfo(strLogString);
                        }
                    }
                    else if (dev.DeviceLocation.FunctionNumber == 0)
                    {
                        if (dev.DeviceLocation.Ordinal != 2) //update to 2
                        {
                            dev.DeviceLocation.Ordinal = 2;
                            strLogString = string.Format("Updated ordinal to {0} for {1} at {2}", 2, dev.DeviceDescription.Description, dev.DeviceDescription.LocationInformation);
                            LogInfo(strLogString);
                        }
                    }
                    else if (dev.DeviceLocation.FunctionNumber == 1)
                    {
                        if (dev.DeviceLocation.Ordinal != 3) //update to 3
                        {
                            dev.DeviceLocation.Ordinal = 3;
                            strLogString = string.Format("Updated ordinal to {0} for {1} at {2}", 3, dev.DeviceDescription.Description, dev.DeviceDescription.LocationInformation);
                            LogInfo(strLogString);
                        }
                    }
                }
            }
        }
        #endregion


        public string DNSDomainName
        {
            get
            {
                string strRes = "";
                // The buffer holds 260 characters; if the call fails, for example because the
                // domain does not fit, the property returns an empty string rather than throwing.
                UInt32 nSize = 260;
                StringBuilder sbDomain = new StringBuilder((int)nSize);
                if (GetComputerNameEx(COMPUTER_NAME_FORMAT.ComputerNameDnsDomain, sbDomain, ref nSize))
                {
                    strRes = sbDomain.ToString();
                }
                return strRes;
            }
        }

        /// <summary>
        /// Builds one entry per short ID. Adapters whose GetNetworkAdapterInfo call fails are left
        /// out and their error text is dropped, so the result can hold fewer entries than
        /// GetNetworkInterfaceIdList returns.
        /// </summary>
        public NetworkInterfaceInfoList GetNetworkInterfaceInfoList()
        {
            NetworkInterfaceInfoList res = new NetworkInterfaceInfoList();

            string[] interfaceIds = GetNetworkInterfaceIdList();

            foreach (string id in interfaceIds)
            {
                IxmeZo.ProductFrame.Networking.NetworkInterfaceInfo ni = new IxmeZo.ProductFrame.Networking.NetworkInterfaceInfo();
                string strError = "";

                if (GetNetworkAdapterInfo(id, ref ni, ref strError))
                {
                    res.AddNetworkInterfaceInfo(ni);
                }
            }
            return res;
        }

        public bool SetDNSDomainName(string adapterId, string domainName, ref string errorMessage, ref bool rebootRequired)
        {
            bool bSuccess = false;
            // An empty adapterId sets the machine-wide physical DNS domain, which takes effect
            // after restart, so success reports reboot required. A non-empty ID sets the
            // connection-specific domain through WMI SetDNSDomain on that adapter. adapterId must
            // not be null, since its Length is read first.
            if (adapterId.Length == 0)
            {
                bSuccess = SetComputerNameEx(COMPUTER_NAME_FORMAT.ComputerNamePhysicalDnsDomain, domainName);
                if (bSuccess)
                {
                    rebootRequired = true;
                }
                else
                {
                    Win32Exception ex = new Win32Exception(Marshal.GetLastWin32Error());
                    // NativeErrorCode is printed in hexadecimal, so Win32 error 87 appears as 57.
                    errorMessage = ex.Message + "(Error Code: " + ex.NativeErrorCode.ToString("X") + ")";
                }
            }
            else
            {
                // An unknown short ID yields a null WMI object, so the method returns false and
                // leaves errorMessage as the caller passed it.
                ManagementObject mgmtObj = GetNetworkAdapterByInternalID(GetInternalIDFromShortID(adapterId));
                ManagementBaseObject inArgs = null;

                if (mgmtObj != null)
                {
                    try
                    {
                        inArgs = mgmtObj.GetMethodParameters("SetDNSDomain");
                        // Set up the method parameters
                        inArgs["DNSDomain"] = domainName;

                        // Do the work
                        var result = mgmtObj.InvokeMethod("SetDNSDomain", inArgs, null);
                        uint numericResult;
                        bool bWarning;
                        // ProcessWMIReturnResult overwrites errorMessage and rebootRequired, so
                        // both reflect only this WMI call.
                        bSuccess = ProcessWMIReturnResult(result, ref errorMessage, ref rebootRequired, out numericResult, out bWarning);
                        LogWMIReturnResult("SetDNSDomainName", errorMessage, bSuccess, bWarning, rebootRequired);

                        if (mgmtObj != null)
                        {
                            mgmtObj.Dispose();
                        }

                        if (inArgs != null)
                        {
                            inArgs.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        if (mgmtObj != null)
                        {
                            mgmtObj.Dispose();
                        }

                        if (inArgs != null)
                        {
                            inArgs.Dispose();
                        }

                        errorMessage = string.Format("Error Setting DNS Domain Name for Adapter {0}:  {1}",
                            adapterId, e.Message);
                        LogError(errorMessage);
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Chooses severity from the processed result: a failure logs an error, a success with
        /// bWarning logs a warning, and a plain success logs info; a required reboot is appended to
        /// the text in every case.
        /// </summary>
        private void LogWMIReturnResult(string source, string errorMessage, bool bSuccess, bool bWarning, bool bRebootRequired)
        {
            string strLog = source + ":  " + errorMessage;

            if (bRebootRequired)
            {
                strLog += " (reboot required)";
            }

            if (bSuccess)
            {
                if (bWarning)
                {
                    LogWarning(strLog);
                }
                else
                {
                    LogInfo(strLog);
                }
            }
            else
            {
                LogError(strLog);
            }
        }

        public int NumNetworkInterfaces
        {
            // Counts every interface the operating system reports, including ones with no short ID
            // such as loopback, so it can differ from the number of IDs in
            // m_MapShortIDToInternalID.
            get { return NetworkInterface.GetAllNetworkInterfaces().Length; }
        }

        public string HostName { get { return IPGlobalProperties.GetIPGlobalProperties().HostName; } }

        /// <summary>
        /// SetHostName will not check for hostname availability.  That is up to the
        /// caller to ensure this function does not cause a collision.
        /// </summary>
        /// <param name="newHostName"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool SetHostName(string newHostName, ref string errorMessage, ref bool bRebootRequired)
        {
            bool bRes = true;
            try
            {
                // If SetComputerNameEx returns false without throwing, errorMessage is left as the
                // caller passed it; only an exception fills it.
                bRes = SetComputerNameEx(COMPUTER_NAME_FORMAT.ComputerNamePhysicalDnsHostname, newHostName);
            }
            catch (Exception ex)
            {
                bRes = false;
                errorMessage = string.Format("Exception while attempting to SetHostName() to {0}:  {1}",
                    newHostName, ex.Message);
                LogError(errorMessage);
            }
            if (bRes)
            {
                // The physical host name only takes effect after restart, so every successful call
                // reports a reboot.
                bRebootRequired = true;
            }
            return bRes;
        }

        /// <summary>
        /// Holding the one-shot timer in a field keeps it reachable until it fires; a new deferred
        /// request replaces the reference to any earlier timer.
        /// </summary>
        Timer m_RebootTimer;

        /// <summary>
        /// Timer callback for DEFERRED requests; it runs on a thread-pool thread and replays the
        /// stored request as IMMEDIATE, so OnShuttingDown subscribers are called on that thread.
        /// Its return value is discarded.
        /// </summary>
        void DeferredInitiateShutdown(Object stateInfo)
        {
            ShutdownStateInfo info = (ShutdownStateInfo)stateInfo;
            InitiateShutDown(info.ShutDownType, RebootBehavior.IMMEDIATE, info.Requestor);
        }

        /// <summary>
        /// DEFERRED only schedules the request, so true means scheduled, not performed. IMMEDIATE
        /// raises OnShuttingDown synchronously and then issues the request; its result reflects the
        /// last WMI instance processed or the InitiateSystemShutdown call.
        /// </summary>
        public bool InitiateShutDown(ShutDown type, RebootBehavior rebootBehavior, string requestor)
        {
            bool bSuccess = false;

            // ther ProductFrame ComputerResources class uses *deferred* shutdown by default, so the caller can free
            // its own resources before shutting down the host machine.
            if (rebootBehavior == RebootBehavior.DEFERRED)
            {
                // If TokenAdjuster.SetPrivilege reports failure, nothing is scheduled and false is
                // returned.
                if (!TokenAdjuster.SetPrivilege("SeShutdownPrivilege", true))
                {
                    LogError("Cannot initiate shutdown.  SeShutdownPrivilege is not available to this process.");
                    bSuccess = false;
                }
                else
                {
                    TimerCallback rebootTimerCallback = new TimerCallback(DeferredInitiateShutdown);
                    // A due time of 1000 ms and a period of -1 make the callback run once, one
                    // second after this call.
                    m_RebootTimer = new Timer(rebootTimerCallback, 
                        new ShutdownStateInfo(type, requestor),
                        1000,   // Wait 1000 ms before the callback
                        -1);    // Do not use a periodic timer
                    bSuccess = true;
                }
            }

            // This is the immediate flavor of shutdown.  Normally this would ordinarily return only if an error occurs - but for PF and K2/KT/CMT's purposes
            // there is no risk that the host will be returning control to any user interface.  The risk lies with the NetworkDevice objects we
            // contact - especially any that failed to respond to the original MakeContact() message.  So, we notify all plugins that the host is going away
            // so they can properly communicate any network device removal prior to continuing with the actual host reboot/shutdown process.
            //
            // This is the same as calling ComputerResources::PairIfNotPreviouslyPaired() with bPaired = false 
            else
            {
                // Notify the rest of the application that a shutdown or reboot is about to happen.
                if (OnShuttingDown != null)
                {
                    // Subscribers run before any shutdown call and on the same thread, so a slow
                    // handler delays the shutdown and a throwing one propagates to the caller
                    // before anything is requested.
                    OnShuttingDown(this, new EventArgs());
                }

                // The log-off and shutdown/reboot types go through WMI Win32Shutdown. The PowerOff
                // variants take the InitiateSystemShutdown branch.
                switch (type)
                {
                    case ShutDown.LogOff:
                    case ShutDown.ForcedLogOff:
                    case ShutDown.Shutdown:
                    case ShutDown.Reboot:
                    case ShutDown.ForcedShutdown:
                    case ShutDown.ForcedReboot:

                        // This is equivalent to the Windows "shutdown.exe" utility, and allows more fine-grain
                        // control than InitiateSystemShutdown.
                        ManagementClass managementClass = new ManagementClass("Win32_OperatingSystem");
                        // EnablePrivileges lets the WMI connection use the process's privileges,
                        // which Win32Shutdown needs for shutdown and reboot.
                        managementClass.Scope.Options.EnablePrivileges = true;

                        // Check all the instances, even if we expect there to be only one.
                        foreach (ManagementObject instance in managementClass.GetInstances())
                        {
                            // Obtain in-parameters for the method
                            ManagementBaseObject inParams = instance.GetMethodParameters("Win32Shutdown");

                            // Add the input parameters.
                            inParams["Flags"] = type;
                            inParams["Reserved"] = 0;

                            // Execute the method and obtain the return values.
                            ManagementBaseObject outParams = instance.InvokeMethod("Win32Shutdown", inParams, null);

                            int returnValue = System.Convert.ToInt32(outParams["returnValue"]);
                            // Win32Shutdown returns 0 on success; each instance overwrites
                            // bSuccess, so the last instance's result is the one returned.
                            bSuccess = (returnValue == 0);

                            if (!bSuccess)
                            {
                                LogError("Failed to shutdown using WMI call- result " + returnValue.ToString());
                            }

                            // We are going to shutdown or restart - so no sense in continuing and polishing any
                            // resources that will be cut off anyway.
                            instance.Dispose();

                            if (inParams != null)
                            {
                                inParams.Dispose();
                            }

                            if (outParams != null)
                            {
                                outParams.Dispose();
                            }
                        }
                        if (managementClass != null)
                        {
                            managementClass.Dispose();
                        }
                        break;
                    default:

                        // Alternative shutdown mechanism.  Seems to work as "shutdown.exe" works.
                        bool bForced = (type == ShutDown.ForcedPowerOff);
                        // Reached by PowerOff, ForcedPowerOff and any undefined value. Reboot
                        // types are all handled in the case above, so bReboot is false here and
                        // the reason text says shutdown.
                        bool bReboot = (type == ShutDown.Reboot || type == ShutDown.ForcedReboot);
                        string strMachineName = "";

                        string strReason = "ProductFrame-initiated " + (bReboot? "restart" : "shutdown") + " requested by " + requestor;

                        // The 5-second timeout is how long the reason is shown before shutting
                        // down; Convert.ToInt32 turns each boolean into 0 or 1 for the native
                        // flags.
                        bSuccess = InitiateSystemShutdown(strMachineName, strReason, 5, System.Convert.ToInt32(bForced), System.Convert.ToInt32(bReboot));

                        if (!bSuccess)
                        {
                            // GetLastWin32Error is meaningful because the import declares
                            // SetLastError = true.
                            int nErrCode = Marshal.GetLastWin32Error();
                            LogError("InitiateSystemShutdown failed with error code " + nErrCode.ToString() + ".  " + strReason);
                        }
                        break;
                }
            }
            return bSuccess;
        }

        

        /// <summary>
        /// Requires the shutdown privilege in the calling process; on failure it returns false and
        /// sets the last Win32 error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool InitiateSystemShutdown(string Machinename, string Message, uint Timeout, int ForceAppsClosed, int RebootAfterShutdown);

        public bool EnableDHCP(string adapterId, ref string errorMessage, ref bool rebootRequired)
        {
            bool bRes = false;
            // Outputs are reset first, so an unknown short ID returns false with an empty message.
            rebootRequired = false;
            errorMessage = "";

            string strInternalID = GetInternalIDFromShortID(adapterId);
            ManagementObject mgmtObj = GetNetworkAdapterByInternalID(strInternalID);
            ManagementBaseObject inArgs = null;
            if (mgmtObj != null)
            {
                // Besides the WMI instance, the operating system's interface with the same ID must
                // exist and be Up; each missing condition gives false with its own message.
                NetworkInterface ni = GetNetworkInterfaceByInternalID(strInternalID);
                if (ni != null)
                {
                    if (ni.OperationalStatus == OperationalStatus.Up)
                    {
                        try
                        {
                            inArgs = mgmtObj.GetMethodParameters("EnableDHCP");

                            var wmiResult = mgmtObj.InvokeMethod("EnableDHCP", inArgs, null);
                            uint nWmiResult;
                            bool bWarning;
                            // On failure, WMI code 94 gets the connection hint appended because
                            // ProcessWMIReturnResult has just reset errorMessage to its own text.
                            bRes = ProcessWMIReturnResult(wmiResult, ref errorMessage, ref rebootRequired, out nWmiResult, out bWarning);
                            if (!bRes)
                            {
                                if (nWmiResult == WMIERROR_PATH_OR_FILE_OR_OBJECT_NOT_FOUND)
                                {
                                    errorMessage += "  The Network Interface should be in a connected state in order to Enable DHCP.";
                                }
                            }
                            LogWMIReturnResult("EnableDHCP", errorMessage, bRes, bWarning, rebootRequired);

                            if (mgmtObj != null)
                            {
                                mgmtObj.Dispose();
                            }

                            if (inArgs != null)
                            {
                                inArgs.Dispose();
                            }
                        }
                        catch (Exception e)
                        {
                            if (mgmtObj != null)
                            {
                                mgmtObj.Dispose();
                            }

                            if (inArgs != null)
                            {
                                inArgs.Dispose();
                            }

                            errorMessage = string.Format("Error Enabling DHCP for Adapter {0}:  {1}",
                                adapterId, e.Message);
                            LogError(errorMessage);
                        }
                    }
                    else
                    {
                        errorMessage = "The Network Interface should be in a connected state in order to Enable DHCP.";
                        LogError(errorMessage);
                    }

                }
                else
                {
                    errorMessage = string.Format("Error Enabling DHCP for Adapter {0}:  Unable to acquire network interface for ID", adapterId);
                    LogError(errorMessage);
                }
            }
            return bRes;
        }

        public bool IsDHCPEnabled(string adapterId)
        {
            bool bDHCPEnabled = false;
            ManagementObject mgmtObj = null;
            try
            {
                mgmtObj = GetNetworkAdapterByInternalID(GetInternalIDFromShortID(adapterId));

                if (mgmtObj != null)
                {
                    // Unboxing a null DHCPEnabled throws; the catch turns that and any other
                    // exception into false. An unknown short ID also gives false.
                    bDHCPEnabled = (bool)mgmtObj["DHCPEnabled"];
                }

                if (mgmtObj != null)
                {
                    mgmtObj.Dispose();
                }
            }
            catch
            {
                if (mgmtObj != null)
                {
                    mgmtObj.Dispose();
                }
            }

            return bDHCPEnabled;
        }

        /// <summary>
        /// The member names double as file names: GetHostFilePath appends type.ToString(), giving
        /// "Hosts" or "LMHosts".
        /// </summary>
        public enum HostFileType
        {
            Hosts = 0,
            LMHosts
        }

        /// <summary>
        /// Environment variable name; SYSTEMROOT_ESCAPED builds the "%SystemRoot%" token that
        /// GetHostFilePath expands by hand when it appears in the WMI DatabasePath.
        /// </summary>
        private const string SYSTEMROOT = "SystemRoot";
        private const string SYSTEMROOT_ESCAPED = "%" + SYSTEMROOT + "%";
        private const string HOSTFILE_RELATIVE_PATH = "drivers\\etc";
        private const string HOSTFILE_NAME = "hosts";

        /// <summary>
        /// Prefers the DatabasePath of the first Win32_NetworkAdapterConfiguration instance and
        /// falls back to the system folder plus drivers\etc only when that property is null. The
        /// enum name is appended as the file name and a %SystemRoot% token is expanded; for example
        /// "%SystemRoot%\System32\drivers\etc" with Hosts becomes that folder under the actual
        /// SystemRoot value followed by \Hosts.
        /// </summary>
        public string GetHostFilePath(HostFileType type)
        {
            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Ensures exactly one separator before the relative path.
            if (!strPath.EndsWith("\\"))
            {
                strPath += "\\";
            }

            strPath += HOSTFILE_RELATIVE_PATH;
            ManagementClass objMC = null;
            ManagementObjectCollection objMOC = null;
            try
            {
                objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
                objMOC = objMC.GetInstances();

                string strValue = string.Empty;
                foreach (ManagementObject objMO in objMOC)
                {
                    // Strangely, PortArbiter found the hosts file in SYSTEM32 **not** in the drivers\etc path, despite
                    // DatabasePath seeming to indicate otherwise.
                    strValue = (string)objMO["DatabasePath"];
                    // Only the first instance is read; the break leaves the loop after it.
                    objMO.Dispose();
                    break;
                }

                if (strValue != null)
                {
                    strPath = strValue;
                    strPath += "\\" + type.ToString();
                }
                else
                {
                    strPath = strPath + "\\" + type.ToString();
                }

                if (strPath.Contains(SYSTEMROOT_ESCAPED))
                {
                    // The token is replaced with the SystemRoot value from the current process
                    // environment.
                    strPath = strPath.Replace(SYSTEMROOT_ESCAPED, System.Environment.GetEnvironmentVariable(SYSTEMROOT));
                }

                if (objMC != null)
                {
                    objMC.Dispose();
                }

                if (objMOC != null)
                {
                    objMOC.Dispose();
                }
            }
            catch
            {
                if (objMC != null)
                {
                    objMC.Dispose();
                }

                if (objMOC != null)
                {
                    objMOC.Dispose();
                }
            }

            return strPath;
        }

        private string GetInternalIDFromShortID(string shortID)
        {
            string strInternalID = null;
            // Returns null for an unknown short ID, which callers treat as not found. shortID must
            // not be null, since Dictionary.TryGetValue throws ArgumentNullException for a null
            // key.
            m_MapShortIDToInternalID.TryGetValue(shortID, out strInternalID);
            return strInternalID;
        }

        private ManagementObject GetNetworkAdapterByInternalID(string adapterId)
        {
            ManagementObject theObj = null;
            // Enumerates every Win32_NetworkAdapterConfiguration instance with a fresh WMI query
            // on each call and picks the one whose SettingID equals adapterId exactly, case
            // included; the result is null when adapterId is null or nothing matches.
            if (adapterId != null)
            {
                // Retrieve the Network properties.
                ManagementClass mgmtClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mgmtClass.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    // Observation:  If an Ethernet Team adapter is in disabled state, WMI will
                    // always return its SettingID as ClusteringTeam.  This will, advertently, also break persistence.
                    // As it turns out, the ProductFrame NetworkInterfaceManager class captures this behavior by
                    // the m_WMINetworkAdapterIdToDeviceInstanceIDDictionary member.
                    if ((string)mo["SettingID"] == adapterId)
                    {
                        theObj = mo;
                        mo.Dispose();
                        break;
                    }
                }

                if (mgmtClass != null)
                {
                    mgmtClass.Dispose();
                }

                if (moc != null)
                {
                    moc.Dispose();
                }
            }
            return theObj;
        }

        public bool GetStaticIPAddressInfo(string adapterId, ref IPAddressDescriptorList ipAddressInfo, ref string errorMessage)
        {
            bool bRes = false;

            string strInternalID = GetInternalIDFromShortID(adapterId);
            ManagementObject mgmtObj = null;
            try
            {
                mgmtObj = GetNetworkAdapterByInternalID(strInternalID);

                if (mgmtObj != null)
                {
                    try
                    {
                        // Reads the addresses for whichever mode the registry marks as active:
                        // with EnableDHCP set to 1 the single DHCP address and mask, otherwise the
                        // static lists. Each address is paired by index with the mask at the same
                        // index.
                        string[] ipAddresses = GetIPAddressesForAdapterByInternalID(strInternalID);
                        string[] subnetMasks = GetSubnetMasksForAdapterByInternalID(strInternalID);
                        string[] defaultGateways = GetDefaultGatewaysForAdapterByInternalID(strInternalID);

                        // A mask array shorter than the address array makes subnetMasks[i] throw,
                        // which the catch below turns into false with the message and stack trace.
                        for (int i = 0; i < ipAddresses.Length; ++i)
                        {
                            IPAddressDescriptor ipAddr = new IPAddressDescriptor();
                            ipAddr.IPAddress = ipAddresses[i];
                            ipAddr.SubnetMask = subnetMasks[i];
                            // Gateways are optional per address: with two addresses and one
                            // gateway, only the first descriptor gets a GatewayIP.
                            if (defaultGateways.Length > i)
                            {
                                ipAddr.GatewayIP = defaultGateways[i];
                            }
                            // Each address triggers its own WMI read of DHCPEnabled through the
                            // short ID.
                            ipAddr.DHCP = IsDHCPEnabled(adapterId);
                            ipAddressInfo.AddStaticIPAddress(ipAddr);
                        }
                        bRes = true;
                    }
                    catch (Exception e)
                    {
                        errorMessage = string.Format("Exception during GetStaticIPAddressInfo() on adapter {0} : {1}.", adapterId, 
                            e.Message + " " + e.StackTrace);
                        LogError(errorMessage);
                    }
                }
                else if (strInternalID != null && m_InternalIDToNWConfigPluginDictionary.ContainsKey(strInternalID))
                {
                    try
                    {
                        // The plugin fills ipAddressInfo itself and returns its own result; a
                        // throwing plugin leaves bRes false and errorMessage unchanged.
                        bRes = m_InternalIDToNWConfigPluginDictionary[strInternalID].Plugin.GetStaticIPAddressInfo(strInternalID, 
                            ref ipAddressInfo, ref errorMessage);
                    }
                    catch (Exception ex)
                    {
                        m_EventLogger.LogError("Exception invoking GetStaticIPAddressInfo() of INetworkConfigurationPlugin:   " + ex.Message);
                    }
                }

                if (mgmtObj != null)
                {
                    mgmtObj.Dispose();
                }
            }
            catch
            {
                if (mgmtObj != null)
                {
                    mgmtObj.Dispose();
                }
            }
            return bRes;
        }

        /// <summary>
        /// Enables or disables the adapter's device through WindowsDeviceManager.EnableDriver,
        /// which needs the device instance ID. For WMI-known adapters that ID is read from the
        /// registry PnpInstanceID value under the adapter's connection key; for plugin adapters it
        /// is the registered device's ID. bRestartRequired comes back from EnableDriver.
        /// </summary>
        public bool EnableAdapter(string adapterID, bool bEnable, ref bool bRestartRequired, ref string errorMessage)
        {
            bool bRes = false;
            string strInstanceID = null;
            bRestartRequired = false;
            errorMessage = "";

            LogInfo("EnableAdapter(): Entering...");
            string strInternalID = GetInternalIDFromShortID(adapterID);
            ManagementObject mgmtObj = null;
            try
            {
                mgmtObj = GetNetworkAdapterByInternalID(strInternalID);

                if (mgmtObj != null)
                {
                    strInstanceID = GetPnpInstanceIDForAdapterFromRegistryByInternalID(strInternalID);
                }
                else if (strInternalID != null && m_InternalIDToNWConfigPluginDictionary.ContainsKey(strInternalID))
                {
                    strInstanceID = m_InternalIDToNWConfigPluginDictionary[strInternalID].Device.DeviceInstanceID;
                }

                if (strInstanceID != null)
                {
                    LogInfo("EnableAdapter():  About to " + (bEnable ? "Enable" : "Disable") + " the network interface.  Device Instance ID:  " + strInstanceID);
                    bRes = WindowsDeviceManager.EnableDriver(strInstanceID, bEnable, ref bRestartRequired);
                    if (!bRes)
                    {
                        errorMessage = "The Device Manager failed to " + (bEnable ? "Enable" : "Disable") + " adapter " + adapterID + ".";
                        LogError("EnableAdapter():  " + errorMessage);
                    }
                    else
                    {
                        LogInfo("EnableAdapter():  Success.");
                    }
                }
                else
                {
                    errorMessage = "A Device Instance ID could not be located for adapter ID " + adapterID;
                    LogError("EnableAdapter():  " + errorMessage);
                }

                if (mgmtObj != null)
                {
                    mgmtObj.Dispose();
                }
            }
            catch
            {
                if (mgmtObj != null)
                {
                    mgmtObj.Dispose();
                }
            }
            return bRes;
        }

        private NetworkInterface GetNetworkInterfaceByInternalID(string internalId)
        {
            // Linear scan matching NetworkInterface.Id exactly against the internal ID, which
            // relies on both using the same SettingID form; returns null when none matches.
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.Id == internalId)
                {
                    return ni;
                }
            }
            return null;
        }

        public bool GetNetworkAdapterInfo(string adapterId, ref NetworkInterfaceInfo naInfo, ref string errorMessage)
        {
            bool bRes = false;

            // The instance lock serializes this method with SetStaticIPAddresses; C# locks are
            // re-entrant, so SetStaticIPAddresses can call this method while already holding the
            // lock.
            lock (this)
            {
                string strInternalID = GetInternalIDFromShortID(adapterId);

                // For WMI adapters the result combines WMI properties, the matching
                // NetworkInterface, registry and discovery data, then static IP and DNS details;
                // for plugin adapters the plugin fills naInfo and static IP details follow.
                ManagementObject mgmtObj = GetNetworkAdapterByInternalID(strInternalID);
                if (mgmtObj != null)
                {
                    // Try to locate the associated "connection name" for this adapter.
                    NetworkInterface ni = GetNetworkInterfaceByInternalID(strInternalID);
                    try
                    {
                        // TryReadString leaves the field unchanged when a read throws, so values
                        // naInfo held before the call survive a failed read.
                        TryReadString(mgmtObj, "Description", ref naInfo.Description);
                        // Callers see the short ID, not the internal SettingID, as Id.
                        naInfo.Id = adapterId;
                        if (ni != null)
                        {
                            naInfo.Name = ni.Name;
                            naInfo.IsDNSLookupEnabled = ni.GetIPProperties().IsDnsEnabled;
                            try
                            {
                                // Maps the NetworkInterfaceType enum name through
                                // AdapterTypeFromString; a name it does not know throws and is
                                // recorded as UNKNOWN. This value may be replaced by ETHERNET_TEAM
                                // below; the adapter type found during discovery is not copied
                                // otherwise.
                                naInfo.Type = NetworkInterfaceInfo.AdapterTypeFromString(ni.NetworkInterfaceType.ToString());
                            }
                            catch (Exception)
                            {
                                if (mgmtObj != null)
                                {
                                    mgmtObj.Dispose();
                                }
                                naInfo.Type = NetworkInterfaceInfo.AdapterType.UNKNOWN;
                            }
                            naInfo.OperationalStatus = ni.OperationalStatus.ToString();
                            // MTU is only filled for interfaces that support IPv4; otherwise
                            // naInfo keeps its previous MTU.
                            if (ni.Supports(NetworkInterfaceComponent.IPv4))
                            {
                                IPv4InterfaceProperties ipv4InterfaceProperties = ni.GetIPProperties().GetIPv4Properties();
                                naInfo.MTU = ipv4InterfaceProperties.Mtu;
                            }
                        }
                        else
                        {
                            // Without a NetworkInterface only the name is filled, from the
                            // registry connection key; Type, OperationalStatus, MTU and
                            // IsDNSLookupEnabled keep the values naInfo already held.
                            naInfo.Name = GetNameForAdapterFromRegistryByInternalID(strInternalID);
                        }

                        TryReadString(mgmtObj, "DNSDomain", ref naInfo.DNSSuffix);
                        TryReadBool(mgmtObj, "DHCPEnabled", ref naInfo.IsDHCPEnabled);
                        TryReadBool(mgmtObj, "IPEnabled", ref naInfo.IsEnabled);
                        TryReadString(mgmtObj, "MACAddress", ref naInfo.MACAddress);

                        // Expect NULL value with HP adapter using HP SAN software (creates virtual, none of the settings below are available)
                        try
                        {
                            object tcpWindowSize = mgmtObj["TcpWindowSize"];
                            if (tcpWindowSize != null)
                            {
                                // Cast to ushort to match the WMI TcpWindowSize property type; a
                                // null property means it is absent and is reported as 0.
                                naInfo.TCPWindowSize = (ushort)mgmtObj["TcpWindowSize"];
                            }
                            else
                            {
                                naInfo.TCPWindowSize = 0;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (mgmtObj != null)
                            {
                                mgmtObj.Dispose();
                            }
                            LogError("Exception accessing TcpWindowSize.   Detail:  " + ex.Message);
                        }

                        string strWMIDeviceInstanceID;
                        // Ordinal and physical location come from the discovered device linked to
                        // this SettingID; an adapter absent from the WMI map keeps the values
                        // naInfo already had.
                        if (m_WMINetworkAdapterIdToDeviceInstanceIDDictionary.TryGetValue(strInternalID, out strWMIDeviceInstanceID))
                        {
                            // Get the ordinal, physical location and correct type for this device.
                            foreach (PnPNetworkDevice dev in m_AllDevices)
                            {
                                // Case-insensitive instance ID comparison, the same rule
                                // BuildShortIDToInternalIDDictionary uses to assign the short ID.
                                if (dev.DeviceInstanceID.ToUpperInvariant() == strWMIDeviceInstanceID.ToUpperInvariant())
                                {
                                    naInfo.Ordinal = dev.DeviceLocation.Ordinal;
                                    naInfo.PhysicalLocation = dev.DeviceDescription.LocationInformation;
                                    if (!IsEthernetTeamAdapter(dev.DeviceInstanceID))
                                    {
                                        break;
                                    }
                                    naInfo.Type = NetworkInterfaceInfo.AdapterType.ETHERNET_TEAM;
                                    break;
                                }
                            }
                        }

                        bRes = true;

                        if (mgmtObj != null)
                        {
                            mgmtObj.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        if (mgmtObj != null)
                        {
                            mgmtObj.Dispose();
                        }
                        errorMessage = string.Format("Exception during GetNetworkAdapterInfo() on adapter {0} : {1}.", adapterId, e.Message);
                        LogError(errorMessage);
                    }

                    // Get the static information (available regardless of whether DHCP is enabled.
                    if (bRes)
                    {
                        // Static IP and DNS reads run only after the WMI read succeeded, each only
                        // if the previous one did, so a false result can come from any of the
                        // three stages and errorMessage holds the text of the stage that failed.
                        bRes = GetStaticIPAddressInfo(adapterId, ref naInfo.StaticIPAddressList, ref errorMessage);
                        if (bRes)
                        {
                            // Get the dns info.
                            bRes = GetDNSInfo(adapterId, ref naInfo.DNSInfo, ref errorMessage);
                        }
                    }
                }
                else if (strInternalID != null)
                {
                    if (m_InternalIDToNWConfigPluginDictionary.ContainsKey(strInternalID))
                    {
                        try
                        {
                            // The plugin receives its own internal ID and fills naInfo; Id is then
                            // replaced with the short ID so callers see the same form as for WMI
                            // adapters.
                            bRes = m_InternalIDToNWConfigPluginDictionary[strInternalID].Plugin.GetNetworkAdapterInfo(strInternalID,
                                ref naInfo, ref errorMessage);
                            if (bRes)
                            {
                                naInfo.Id = adapterId;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (mgmtObj != null)
                            {
                                mgmtObj.Dispose();
                            }
                            m_EventLogger.LogError("Exception invoking GetNetworkAdapterInfo() of INetworkConfigurationPlugin:   " + ex.Message);
                        }
                    }

                    // Get the static information (available regardless of whether DHCP is enabled.
                    if (bRes)
                    {
                        // Goes back through GetStaticIPAddressInfo, which for a plugin adapter
                        // asks the same plugin again for the address list.
                        bRes = GetStaticIPAddressInfo(adapterId, ref naInfo.StaticIPAddressList, ref errorMessage);
                    }
                }
            }
            return bRes;
        }

        private string GetNameForAdapterFromRegistryByInternalID(string internalID)
        {
            string theName = "";
            // Reads the connection's display Name under the network control key for this internal
            // ID. A missing key or a throwing read leaves an empty string; a missing value yields
            // null, because RegistryKey.GetValue returns null for it.
            string strRegKey = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" + internalID + "\\Connection";
            using (RegistryKey adapterConnectionRegKey = Registry.LocalMachine.OpenSubKey(strRegKey))
            {
                if (adapterConnectionRegKey != null)
                {
                    try
                    {
                        theName = (string)adapterConnectionRegKey.GetValue("Name");
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            return theName;
        }

        private string GetPnpInstanceIDForAdapterFromRegistryByInternalID(string internalID)
        {
            string strInstanceID = "";
            // Same key as GetNameForAdapterFromRegistryByInternalID; an empty string comes back
            // when the key is missing or the read throws, and null when the PnpInstanceID value is
            // absent.
            string strRegKey = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" + internalID + "\\Connection";
            using (RegistryKey adapterConnectionRegKey = Registry.LocalMachine.OpenSubKey(strRegKey))
            {
                if (adapterConnectionRegKey != null)
                {
                    try
                    {
                        strInstanceID = (string)adapterConnectionRegKey.GetValue("PnpInstanceID");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return strInstanceID;
        }

        private void TryReadString(ManagementObject adapterObj, string propertyName, ref string theString)
        {
            try
            {
                // A null string property is stored as null; only an exception, such as an unknown
                // property name, leaves theString unchanged and is logged.
                theString = (string)adapterObj[propertyName];
            }
            catch (Exception ex)
            {
                LogError("Exception accessing " + propertyName + ".  Detail:  " + ex.Message);
            }
        }

        private void TryReadBool(ManagementObject adapterObj, string propertyName, ref bool theBool)
        {
            try
            {
                // Unboxing a null property throws here, so a missing boolean leaves theBool as it
                // was and is logged instead of becoming false.
                theBool = (bool)adapterObj[propertyName];
            }
            catch (Exception ex)
            {
                LogError("Exception accessing " + propertyName + ".  Detail:  " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the DNS domain, host name and server search order from the adapter's WMI instance,
        /// tagging each server as DHCP-assigned or not by comparing it with the registry lists.
        /// Only WMI adapters are handled: an unknown or plugin-only adapter returns false with
        /// errorMessage unchanged.
        /// </summary>
        public bool GetDNSInfo(string adapterId, ref IxmeZo.ProductFrame.Networking.DNSInfo dnsInfo, ref string errorMessage)
        {
            bool bRes = false;
            string strInternalID = GetInternalIDFromShortID(adapterId);
            ManagementObject mgmtObj = null;
            try
            {
                mgmtObj = GetNetworkAdapterByInternalID(strInternalID);

                if (mgmtObj != null)
                {
                    try
                    {

                        dnsInfo.DNSDomain = (string)mgmtObj["DNSDomain"];
                        dnsInfo.DNSHostName = (string)mgmtObj["DNSHostName"];

                        // Build a list of the DNS Servers, including the information as to whether the entry came from DHCP or
                        // was assigned statically.

                        string[] servers = (string[])mgmtObj["DNSServerSearchOrder"];
                        List<DNSServerAddressInfo> listServers = new List<DNSServerAddressInfo>();

                        // A null search order, meaning no servers configured, yields an empty
                        // array rather than null.
                        if (servers != null)
                        {
                            foreach (string server in servers)
                            {
                                DNSServerAddressInfo aServer = new DNSServerAddressInfo();
                                aServer.DNSServerIPAddress = server;
                                // Each server triggers two registry reads, so the cost grows with
                                // the number of servers.
                                aServer.AssignedByDHCP = IsDNSServerAddressAssignedByDHCPByInternalID(strInternalID, server);

                                listServers.Add(aServer);
                            }
                        }

                        dnsInfo.DNSServersInSearchOrder = listServers.ToArray();

                        bRes = true;

                        if (mgmtObj != null)
                        {
                            mgmtObj.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        if (mgmtObj != null)
                        {
                            mgmtObj.Dispose();
                        }
                        errorMessage = string.Format("Exception during GetDNSInfo() on adapter {0} : {1}.", adapterId, e.Message);
                        LogError(errorMessage);
                    }
                }

            }
            catch
            {
                if (mgmtObj != null)
                {
                    mgmtObj.Dispose();
                }
            }
            return bRes;
        }

        /// <summary>
        /// These helpers map empty input to null, so an empty list or string is passed to WMI as
        /// null instead of as an empty value. The input itself must not be null, since Length is
        /// read first.
        /// </summary>
        private string GetStringValueOrNull(string stringVal)
        {
            if (stringVal.Length > 0)
            {
                return stringVal;
            }
            return null;
        }

        private string[] GetStringArrayValueOrNull(string[] stringArray)
        {
            if (stringArray.Length > 0)
            {
                return stringArray;
            }
            return null;
        }

        private UInt16[] GetUInt16ArrayValueOrNull(UInt16[] numArray)
        {
            if (numArray.Length > 0)
            {
                return numArray;
            }
            return null;
        }

        /// <summary>
        /// Sets the adapter's DNS domain and then, only if that succeeded, its DNS server search
        /// order, through two WMI calls. ProcessWMIReturnResult clears errorMessage on each call,
        /// so after both succeed the message holds only the server step's text. Only WMI adapters
        /// are handled: unknown or plugin adapters return false with an empty message.
        /// </summary>
        public bool EnableDNS(string adapterId, IxmeZo.ProductFrame.Networking.DNSInfo dnsInfo, ref string errorMessage, ref bool rebootRequired)
        {
            bool bRes = false;
            rebootRequired = false;
            errorMessage = "";
            bool bDomainRebootRequired = false;
            bool bServerRebootRequired = false;

            string strInternalID = GetInternalIDFromShortID(adapterId);
            ManagementObject mgmtObj = GetNetworkAdapterByInternalID(strInternalID);
            ManagementBaseObject inArgs = null;
            if (mgmtObj != null)
            {
                // Domain!
                try
                {
                    inArgs = mgmtObj.GetMethodParameters("SetDNSDomain");
                    // Set up the method parameters
                    inArgs["DNSDomain"] = dnsInfo.DNSDomain;

                    // Do the work
                    var result = mgmtObj.InvokeMethod("SetDNSDomain", inArgs, null);
                    uint nWmiResult;
                    bool bWarning;
                    bRes = ProcessWMIReturnResult(result, ref errorMessage, ref bDomainRebootRequired, out nWmiResult, out bWarning);
                    if (!bRes)
                    {
                        if (nWmiResult == WMIERROR_PATH_OR_FILE_OR_OBJECT_NOT_FOUND)
                        {
                            errorMessage += "  The Network Interface should be in a connected state in order to Set the Domain Name.";
                        }
                    }
                    // The step prefix is added on success too, so the logged text always names the
                    // step.
                    errorMessage = "Set DNS Domain:  " + errorMessage;
                    LogWMIReturnResult("", errorMessage, bRes, bWarning, bDomainRebootRequired);
                }
                catch (Exception e)
                {
                    errorMessage = string.Format("Error Setting DNS Domain for Adapter {0}:  {1}",
                        adapterId, e.Message);
                    LogError(errorMessage);
                }

                // Servers!
                if (bRes)
                {
                    ManagementBaseObject mgmtBaseObj = null;
                    try
                    {
                        mgmtBaseObj = mgmtObj.GetMethodParameters("SetDNSServerSearchOrder");
                        // An empty server list from GetDNSServerAddressList is passed to WMI as
                        // null.
                        mgmtBaseObj["DNSServerSearchOrder"] = GetStringArrayValueOrNull(dnsInfo.GetDNSServerAddressList(false, true));

                        // Do the work
                        var result = mgmtObj.InvokeMethod("SetDNSServerSearchOrder", mgmtBaseObj, null);
                        uint nWmiResult;
                        bool bWarning;
                        bRes = ProcessWMIReturnResult(result, ref errorMessage, ref bServerRebootRequired, out nWmiResult, out bWarning);
                        if (!bRes)
                        {
                            if (nWmiResult == WMIERROR_PATH_OR_FILE_OR_OBJECT_NOT_FOUND)
                            {
                                errorMessage += "  The Network Interface should be in a connected state in order to update the DNS Server Addresses.";
                            }
                        }
                        // Replaces the domain step's text, so a failure here reports only the
                        // server step.
                        errorMessage = "Set DNS Server Search Order:  " + errorMessage;
                        LogWMIReturnResult("", errorMessage, bRes, bWarning, bServerRebootRequired);

                        if (mgmtBaseObj != null)
                        {
                            mgmtBaseObj.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        if (mgmtBaseObj != null)
                        {
                            mgmtBaseObj.Dispose();
                        }

                        errorMessage = string.Format("Error Setting DNS Server Search Order for Adapter {0}:  {1}",
                            adapterId, e.Message);
                        LogError(errorMessage);
                    }
                }

                // The reboot flag is raised only when both steps succeeded and either asked for a
                // reboot.
                if (bRes)
                {
                    if (bDomainRebootRequired || bServerRebootRequired)
                    {
                        rebootRequired = true;
                    }
                }
            }

            if (mgmtObj != null)
            {
                mgmtObj.Dispose();
            }

            if (inArgs != null)
            {
                inArgs.Dispose();
            }

            return bRes;
        }

        public string GetNetworkInterfaceIdsString(out int numIds)
        {
            string res = "";
            string[] ids = GetNetworkInterfaceIdList();
            // Joins the short IDs with commas in dictionary key order, for example
            // "ETHERNET0,ETHERNET1" with numIds 2; no IDs give an empty string and 0.
            numIds = ids.Length;
            int idx = 0;

            foreach (string id in ids)
            {
                if (idx > 0)
                {
                    res += ",";
                }
                res += id;
                ++idx;
            }
            return res;
        }

        public string[] GetNetworkInterfaceIdList()
        {
            // Returns a new array of the keys, so changes to it do not affect the map.
            string[] res = new string[m_MapShortIDToInternalID.Count];
            m_MapShortIDToInternalID.Keys.CopyTo(res, 0);
            return res;
        }

        /// <summary>
        /// Returns whether the given Device Instance ID contains one of the supported Ethernet Team Hardware IDs that are defined in the
        /// Product Frame Settings file.
        /// </summary>
        /// <param name="deviceInstanceID"></param>
        /// <returns></returns>
        private bool IsEthernetTeamAdapter(string deviceInstanceID)
        {
            bool bRes = false;
            // Case-sensitive substring test against the instance ID, not the hardware IDs; with an
            // empty settings list it returns false for every device.
            foreach (string supportedEthernetTeamHardwareId in m_SupportedEthernetTeamHardwareIds)
			{
                if (deviceInstanceID.Contains(supportedEthernetTeamHardwareId))
				{
                    bRes = true;
                    break;
				}
			}
            return bRes;
        }

        /// <summary>
        /// Utilize the WMI Win32_NetworkAdapterSetting and Win32_NetworkAdapterConfiguration classes to obtain 
        /// the Device Instance ID, which could then be used to aid in turning off adapters.
        /// WMIC> ROOT\CIMV2:Win32_NetworkAdapterSetting
        /// instance of Win32_NetworkAdapterSetting
        /// {
        ///         Element = "Win32_NetworkAdapterConfiguration.Index=3";
        ///         Setting = "Win32_NetworkAdapterSetting.ElementID=\"{E0020AB0-FC79-4CC1-8975-FA84E9235AF7}3\"";
        /// };
        /// </summary>
        public Dictionary<string, string> GetWMINetworkAdapterSettingIdToDeviceInstanceIdDictionary()
        {
            Dictionary<string, string> dictionarySettingIdDeviceInstanceId = new Dictionary<string, string>();
            // Walks every Win32_NetworkAdapterSetting association, resolves its Element adapter
            // and Setting configuration objects, and maps the configuration's SettingID to the
            // adapter's PNPDeviceID when that ID belongs to a discovered device. It must run after
            // m_AllDevices is filled. Null comes back only when the query throws; an empty
            // dictionary is a valid result.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterSetting");
            ManagementObjectCollection searchResults = null;
            try
            {
                searchResults = searcher.Get();
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("Exception Acquiring Win32_NetworkAdapterConfiguration objects.  " + ex.Message);
            }

            if (searchResults == null)
            {
                return null;
            }

            foreach (ManagementObject mgmtObj in searchResults)
            {
                ManagementObject element = null, setting = null;
                // Any exception in the property reads or the Add below skips this association
                // without logging, so that adapter gets no SettingID link and is later offered to
                // plugins.
                try
                {
                    // The association holds object paths as strings; constructing ManagementObject
                    // from a path binds to that instance, whose properties are fetched when first
                    // read.
                    element = new ManagementObject((string)mgmtObj["Element"]);
                    setting = new ManagementObject((string)mgmtObj["Setting"]);

                    // Natively, WMI provides these properties but none of them are aligned with the ones we would expect.  In particular, InterfaceIndex
                    // and Index are not one which you would expect unless you peruse the adapters' information using the GUI tool tunip.cpl.
                    string strAdapterType = (string)element["AdapterType"];
                    uint nErrCode = (uint)element["ConfigManagerErrorCode"];
                    string strDevID = (string)element["DeviceID"];
                    uint nIndex = (uint)element["Index"];
                    string strMACAddr = (string)element["MACAddress"];
                    string strPNPDevID = (string)element["PNPDeviceID"];
                    string strState = (string)element["Status"];

                    // We cannot allow any duplicates, lest the INetworkConfigurationPlugin instances have their RegisterDevice() methods invoked.
                    bool bFound = false;
                    foreach (PnPNetworkDevice device in m_AllDevices)
                    {
                        // Exact, case-sensitive comparison, unlike the case-insensitive lookups in
                        // BuildShortIDToInternalIDDictionary; a PNP ID differing only in case from
                        // the discovered instance ID is not linked here.
                        if (strPNPDevID == device.DeviceInstanceID) 
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (bFound)
                    {
                        // A SettingID seen twice makes Add throw, and the catch below skips the
                        // second association.
                        dictionarySettingIdDeviceInstanceId.Add((string)setting["SettingID"], strPNPDevID);
                    }

                    if (mgmtObj != null)
                    {
                        mgmtObj.Dispose();
                    }

                    if (element != null)
                    {
                        element.Dispose();
                    }

                    if (setting != null)
                    {
                        setting.Dispose();
                    }

                }
                catch (Exception)
                {
                    if (mgmtObj != null)
                    {
                        mgmtObj.Dispose();
                    }

                    if (element != null)
                    {
                        element.Dispose();
                    }

                    if (setting != null)
                    {
                        setting.Dispose();
                    }
                }
            }
            return dictionarySettingIdDeviceInstanceId;
        }

        /// <summary>
        /// Read the contents of the hosts file into the provided string.
        /// </summary>
        /// <param name="numeric, provider-independent hosts file type"></param>
        /// <param name="Hosts file contents are loaded here."></param>
        /// <param name="Operational or parsing error messages are loaded here."></param>
        /// <returns></returns>
        public bool ReadHostFileContents(HostFileType hostFileType, ref string hostFileContents, ref string errorMessage)
        {
            hostFileContents = "";
            errorMessage = "";
            bool bRes = true;
            // Reads the whole file at the computed path; a missing file or denied access returns
            // false with the path in the message and leaves hostFileContents empty.
            string pathToHosts = GetHostFilePath(hostFileType);
            try
            {
                // StreamReader decodes as UTF-8 unless a byte order mark names another encoding.
                using (TextReader tr = new StreamReader(pathToHosts))
                {
                    hostFileContents = tr.ReadToEnd();
                }

            }
            catch (Exception ex)
            {
                bRes = false;
                errorMessage = string.Format("Exception while reading Host File at {0}:  {1}.", pathToHosts, ex.Message);
                LogError(errorMessage);
            }
            return bRes;
        }

        /// <summary>
        /// Write the contents of the hosts file from the provided string.
        /// </summary>
        /// <param name="numeric, provider-independent hosts file type"></param>
        /// <param name="Hosts file contents are found here."></param>
        /// <param name="Operational or parsing error messages are loaded here."></param>
        /// <returns></returns>
        public bool WriteHostFileContents(HostFileType hostFileType, string hostFileContents, ref string errorMessage)
        {
            errorMessage = "";
            bool bRes = true;
            string pathToHosts = GetHostFilePath(hostFileType);
            try
            {
                // StreamWriter with only a path creates or truncates the file and writes UTF-8
                // without a byte order mark, replacing the whole file content.
                using (TextWriter tw = new StreamWriter(pathToHosts))
                {
                    tw.Write(hostFileContents);
                }

            }
            catch (Exception ex)
            {
                bRes = false;
                errorMessage = string.Format("Exception while writing Host File at {0}:  {1}.", pathToHosts, ex.Message);
                LogError(errorMessage);
            }
            return bRes;
        }

        [NUnit.Framework.Test]
        public void TestHostFileReadingAndWriting()
        {
            // Runs against the real host: it builds a full manager, overwrites the hosts file with
            // a marker, reads it back, and restores the saved contents. The restore runs only when
            // the readback matched, since the throw exits before it.
            PluginManager mgt = new PluginManager();
            mgt.DetectPlugins();
            NetworkInterfaceManager nicManager = new NetworkInterfaceManager(mgt);
            string strHostFileContents = "";
            string errorMessage = "";
            nicManager.ReadHostFileContents(HostFileType.Hosts, ref strHostFileContents, ref errorMessage);
            nicManager.WriteHostFileContents(HostFileType.Hosts, "foo", ref errorMessage);
            string strContentsRoundTrip = "";
            nicManager.ReadHostFileContents(HostFileType.Hosts, ref strContentsRoundTrip, ref errorMessage);
            if (strContentsRoundTrip != "foo")
            {
                throw new Exception("Readback of host file contents failed.");
            }
            nicManager.WriteHostFileContents(HostFileType.Hosts, strHostFileContents, ref errorMessage);
        }

        /// <summary>
        /// Under the instance lock, checks each requested address with an ARP probe, then applies
        /// all addresses and masks in one WMI EnableStatic call and, if that succeeded, all
        /// gateways in one SetGateways call. An address that answers ARP from a different MAC
        /// aborts the whole request before anything is changed. Plugin adapters are forwarded to
        /// their plugin.
        /// </summary>
        public bool SetStaticIPAddresses(string adapterId, IPAddressDescriptorList ipAddressInfo, ref bool bReboot, ref string errorMessage)
        {
            bool bRes = false;
            bReboot = false;
            errorMessage = "";
            bool bAddressRebootRequired = false;
            bool bGatewayRebootRequired = false;
            lock (this)
            {
                string strInternalID = GetInternalIDFromShortID(adapterId);
                ManagementObject mgmtObj = null;
                ManagementBaseObject inArgs = null, inArgsGW = null;
                try
                {
                    mgmtObj = GetNetworkAdapterByInternalID(strInternalID);

                    if (mgmtObj != null)
                    {
                        try
                        {
                            if (ipAddressInfo.StaticIPAddresses.Length > 0)
                            {
                                LogInfo(string.Format("Received Request:  SetStaticIPAddress({0},{1},{2})",
                                ipAddressInfo.StaticIPAddresses[0].IPAddress, ipAddressInfo.StaticIPAddresses[0].SubnetMask, ipAddressInfo.StaticIPAddresses[0].GatewayIP));
                            }
                            else
                            {
                                LogError("IP Address Descriptor list has no StaticIPAddresses.");
                            }
                            inArgs = mgmtObj.GetMethodParameters("EnableStatic");

                            IPAddressDescriptor[] ipAddresses = ipAddressInfo.StaticIPAddresses;
                            List<string> listIPAddresses = new List<string>();
                            List<string> listSubnetMasks = new List<string>();
                            List<string> listGateways = new List<string>();

                            // If the adapter is enabled, and has a non-null/non-empty IP address, we leverage it for the 
                            // IsIPAddressAvailable check below.
                            NetworkInterfaceInfo ni = new NetworkInterfaceInfo();
                            string strMessage = "";

                            // The adapter's current state supplies the ARP source address and this
                            // adapter's own MAC, used below to recognise a reply from itself.
                            bool bGetAdapterInfoSucceeded = GetNetworkAdapterInfo(adapterId, ref ni, ref strMessage);

                            foreach (IPAddressDescriptor ipAddressDescriptor in ipAddresses)
                            {
                                // Descriptors with an empty IP are skipped for ARP and for the
                                // address list, but their masks and gateways are still collected,
                                // so the arrays passed to WMI can differ in length.
                                if (ipAddressDescriptor.IPAddress.Length > 0)
                                {
                                    string strSourceIPForArpCheck = null;
                                    string currentAdapterMacAddress = ni.MACAddress;

                                    // We modify strSourceIPForArpCheck only if all the conditions are met:  
                                    // - We were able to get information about the adapter
                                    // - The adapter is in a proper state and has a valid IP address
                                    // - The adapter has an IP Address assigned to it.

                                    if (bGetAdapterInfoSucceeded && ni.StaticIPAddressList.StaticIPAddresses.Length > 0
                                        && ni.StaticIPAddressList.StaticIPAddresses[0].IPAddress != null)
                                    {
                                        IPAddress addr;
                                        if (IPAddress.TryParse(ni.StaticIPAddressList.StaticIPAddresses[0].IPAddress, out addr))
                                        {
                                            if (ni.IsEnabled)
                                            {
                                                if (ni.OperationalStatus == "Up")
                                                {
                                                    // Only the first current address is used as ARP
                                                    // source; without one the source stays null and
                                                    // IsIPAddressAvailable sends 0.
                                                    strSourceIPForArpCheck = ni.StaticIPAddressList.StaticIPAddresses[0].IPAddress;
                                                }
                                            }
                                        }
                                    }

                                    string strDestinationMacAddress;
                                    // The address is accepted when nobody answers ARP or when the
                                    // reply comes from this adapter's own MAC, as when re-applying
                                    // an address it already holds. Both MAC strings are
                                    // colon-separated hex pairs and the compare ignores case, so
                                    // "0a:1b" matches "0A:1B".
                                    if (IsIPAddressAvailable(ipAddressDescriptor.IPAddress, strSourceIPForArpCheck, out strDestinationMacAddress) 
                                        || string.Compare(strDestinationMacAddress, currentAdapterMacAddress, true) == 0)
                                    {
                                        listIPAddresses.Add(ipAddressDescriptor.IPAddress);
                                    }
                                    else
                                    {
                                        errorMessage = string.Format("IP Address {0} is already assigned to another Network Interface at MAC Address {1}.", ipAddressDescriptor.IPAddress, strDestinationMacAddress);

                                        if (mgmtObj != null)
                                        {
                                            mgmtObj.Dispose();
                                        }

                                        if (inArgs != null)
                                        {
                                            inArgs.Dispose();
                                        }

                                        if (inArgsGW != null)
                                        {
                                            inArgsGW.Dispose();
                                        }
                                        // Returning inside the lock still releases it; bReboot
                                        // stays false and none of the requested addresses is
                                        // applied, since EnableStatic has not run.
                                        return false;
                                    }
                                }

                                if (ipAddressDescriptor.SubnetMask.Length > 0)
                                {
                                    listSubnetMasks.Add(ipAddressDescriptor.SubnetMask);
                                }

                                if (ipAddressDescriptor.GatewayIP.Length > 0)
                                {
                                    listGateways.Add(ipAddressDescriptor.GatewayIP);
                                }
                            }

                            string[] ipAddressesToSet = listIPAddresses.ToArray();
                            string[] subnetMasksToSet = listSubnetMasks.ToArray();
                            string[] gatewaysToSet = listGateways.ToArray();

                            // IPAddress is passed as an array even when empty; masks go through
                            // GetStringArrayValueOrNull so an empty list becomes null.
                            inArgs["IPAddress"] = ipAddressesToSet;
                            inArgs["SubnetMask"] = GetStringArrayValueOrNull(subnetMasksToSet);

                            // Do the work
                            var result = mgmtObj.InvokeMethod("EnableStatic", inArgs, null);
                            
                            // Begin diagnostic logging of the EnableStatic result.
                            LogInfo("EnableStatic return:  " + result.ToString());
                            // InvokeMethod with a parameters object returns the out-parameters as
                            // a ManagementBaseObject; the else branch covers a plain numeric
                            // return.
                            if (result is ManagementBaseObject)
                            {
                                foreach (PropertyData testProperty in result.Properties)
                                {
                                    LogInfo("Name:  " + testProperty.Name + " Value:  " + testProperty.Value.ToString());
                                }

                                if (result.Properties.Count < 1)
                                {
                                    LogInfo("Returned management base object has not properties");
                                }
                            }
                            else
                            {
                                LogInfo("Return value:  " + Convert.ToUInt32(result));
                            }

                            // End diagnostic logging

                            uint numericResult;
                            bool bWarning;
                            // numericResult from this call is reused in the failure log below.
                            bRes = ProcessWMIReturnResult(result, ref errorMessage, ref bAddressRebootRequired, out numericResult, out bWarning);
                            LogWMIReturnResult("EnableStatic", errorMessage, bRes, bWarning, bAddressRebootRequired);

                            if (bRes)
                            {
                                LogInfo("Successfully Set Static IP Address(es), Subnet Mask(s).  " + (bAddressRebootRequired ? "Reboot Required." : ""));
                                // If not yet an error, attempt to additionally do a SetGateways()
                                inArgsGW = mgmtObj.GetMethodParameters("SetGateways");
                                inArgsGW["DefaultIPGateway"] = gatewaysToSet;

                                if (gatewaysToSet.Length == 0)
                                {
                                    // This may be necessary to avoid a Class Type Initialization Exception if the Network Interface is started with DHCP.
                                    inArgsGW["GatewayCostMetric"] = new string[] { };
                                }

                                var gwresult = mgmtObj.InvokeMethod("SetGateways", inArgsGW, null);
                                // bRes now reflects SetGateways only; if it fails, the addresses
                                // EnableStatic already applied stay in place and errorMessage
                                // holds the gateway error.
                                bRes = ProcessWMIReturnResult(gwresult, ref errorMessage, ref bGatewayRebootRequired, out numericResult, out bWarning);
                                LogWMIReturnResult("SetGateways", errorMessage, bRes, bWarning, bGatewayRebootRequired);
                            }
                            else
                            {
                                LogError("Error Setting Static IP Address:  " + errorMessage + " (" +
                                    numericResult.ToString() + ")");
                            }
                        }
                        catch (Exception e)
                        {
                            errorMessage = string.Format("Error Setting Static IP Address {0}:  {1}", adapterId, e.Message + " " + e.StackTrace);
                            LogError(errorMessage);
                        }
                    }
                    else if (strInternalID != null)
                    {
                        if (m_InternalIDToNWConfigPluginDictionary.ContainsKey(strInternalID))
                        {
                            try
                            {
                                // The plugin writes bReboot directly; the final block only ever
                                // sets it to true, so the plugin's value is kept.
                                bRes = m_InternalIDToNWConfigPluginDictionary[strInternalID].Plugin.SetStaticIPAddresses(
                                    strInternalID, ipAddressInfo, ref bReboot, ref errorMessage);
                            }
                            catch (Exception ex)
                            {
                                m_EventLogger.LogError("Exception invoking SetStaticIPAddresses() of INetworkConfigurationPlugin:   " + ex.Message);
                            }
                        }
                        else
                        {
                            // Reached for an internal ID that neither WMI nor a plugin knows; an
                            // unknown short ID skips this branch entirely and returns false with
                            // an empty message.
                            errorMessage = string.Format("Error Setting Static IP Address.  GetNetworkAdapterByInternalID for {0} failed.", adapterId);
                        }
                    }

                    if (mgmtObj != null)
                    {
                        mgmtObj.Dispose();
                    }

                    if (inArgs != null)
                    {
                        inArgs.Dispose();
                    }

                    if (inArgsGW != null)
                    {
                        inArgsGW.Dispose();
                    }
                }
                catch
                {
                    if (mgmtObj != null)
                    {
                        mgmtObj.Dispose();
                    }

                    if (inArgs != null)
                    {
                        inArgs.Dispose();
                    }

                    if (inArgsGW != null)
                    {
                        inArgsGW.Dispose();
                    }
                }
            }

            // Reboot is reported only on overall success, when either WMI call asked for it.
            if (bRes)
            {
                if (bAddressRebootRequired || bGatewayRebootRequired)
                {
                    bReboot = true;
                }
            }

            return bRes;
        }

        /// <summary>
        /// Send a ping to the given IP address.  Returns true if a successful reply is received; otherwise
        /// details describes the failure.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public bool PingRemoteIPAddress(string ipAddress, out string details)
        {
            bool bSuccess = false;
            details = "";

            Ping pingSender = new Ping();

            try
            {
                // Send takes a host name or an address string, so an unresolvable name throws and
                // is reported through the catch; a non-success reply reports its IPStatus name,
                // such as TimedOut.
                PingReply reply = pingSender.Send(ipAddress);

                if (reply.Status == IPStatus.Success)
                {
                    bSuccess = true;
                }
                else
                {
                    details = "Error pinging at " + ipAddress + ":  " + reply.Status;
                }
            }
            catch (Exception ex)
            {
                details = "Error pinging at " + ipAddress + ":  " + ex.Message;
            }
            finally
            {
                // The finally disposes the Ping on every path, including an exception from Send.
                pingSender.Dispose();
            }
            return bSuccess;
        }

        #region Address Conflict Detection via Arp Function

        // Import the SendARP system API and assign it to be equivalent to the method named SendARP
        [DllImport("IpHlpApi.dll")]
        public extern static int SendARP(uint DestIP, uint SrcIP, [Out] byte[] pMacAddr, ref int PhyAddrLen);

        /// <summary>
        /// Formats every byte as two uppercase hex digits joined by colons, so {0x0A, 0x1B, 0xFF}
        /// gives "0A:1B:FF"; all six bytes of the buffer are printed whatever length SendARP
        /// reported.
        /// </summary>
        private string GetMACAddrString(byte[] macAddr)
        {
            string strMacAddr = "";
            for (int i = 0; i < macAddr.Length; i++)
            {
                if (i > 0)
                {
                    strMacAddr += ":";
                }
                strMacAddr += macAddr[i].ToString("X2");
            }
            return strMacAddr;
        }

        private UInt32 GetIPAddressAsNumber(IPAddress addr)
        {
            UInt32 nIpAddress = 0;
            byte[] addrBytes = addr.GetAddressBytes();
            for (int i = 0; i < addrBytes.Length; ++i)
            {
                nIpAddress += (UInt32)addrBytes[i] << (i * 8);
            }
            return nIpAddress;
        }

        /// <summary>
        /// Check whether the given IP address is available.
        /// SendARP results:
        ///   "The mapping operation timed out" + errno = 1460, which is what we get if no other device answers the IPAddress available
        ///   "The parameter is incorrect" + errno = 87, set IP OR subnet to null
        ///   "The network name cannot be found." + errno = 67, set subnet to null (which will cause SendARP to treat this like a mask of 255.255.255.0)
        /// </summary>
        /// <returns></returns>
        private bool IsIPAddressAvailable(string destIPAddress, string srcIPAddress, out string macAddrString)
        {
            // Defaults to available: an unparsable destination, each listed error code and each
            // unlisted non-zero SendARP result, including a timeout, leave true. Only a reply (0)
            // marks the address as taken and returns the responder's MAC.
            bool bAvailable = true;

            // The MAC addr will be written into this little byte array.
            byte[] macAddr = new byte[6];

            // Note that physAddrLen must be specified to at least use the 48-bit max even if we expect much smaller.
            int physAddrLen = macAddr.Length;

            // The MAC string stays empty unless an ARP reply arrives, which lets
            // SetStaticIPAddresses short-circuit on available addresses.
            macAddrString = "";

            IPAddress destAddress;

            if (IPAddress.TryParse(destIPAddress, out destAddress))
            {

                UInt32 nDestIPAddress = GetIPAddressAsNumber(destAddress);
                UInt32 nSrcIPAddress = 0;

                IPAddress srcAddress;

                // A source of 0 leaves the choice of outgoing interface to SendARP.
                if (srcIPAddress != null && srcIPAddress.Length > 0 && IPAddress.TryParse(srcIPAddress, out srcAddress))
                {
                    nSrcIPAddress = GetIPAddressAsNumber(srcAddress);
                }

                // Execute the SendARP to see if the desired IP address answers or if the ARP times out (meaning no one is there.
                int arpResult = SendARP(nDestIPAddress, nSrcIPAddress, macAddr, ref physAddrLen);

                switch (arpResult)
                {
                    case ERROR_GEN_FAILURE:
                        break;
                    case ERROR_NOT_SUPPORTED:
                        break;
                    case ERROR_BAD_NET_NAME:
                        break;
                    case ERROR_INVALID_PARAMETER:
                        break;
                    case ERROR_BUFFER_OVERFLOW:
                        break;
                    case ERROR_NOT_FOUND:
                        break;
                    case ERROR_INVALID_USER_BUFFER:
                        break;
                    case 0:
                        // If we got a MAC addr returned we are done for this IP address.
                        macAddrString = GetMACAddrString(macAddr);
                        // Logged as an error even when the caller then accepts the address because
                        // the MAC is its own.
                        m_EventLogger.LogError("IsIPAddressAvailable:  Destination IP Address " + destIPAddress + " is in use by MAC Address " + macAddrString);
                        bAvailable = false;
                        break;
                    default:
                        break;
                }
            }
            return bAvailable;
        }
        #endregion

        #region Logging

        /// <summary>
        /// Thin wrappers that send every message to the same event logger.
        /// </summary>
        private void LogInfo(string strInfo)
        {
            m_EventLogger.LogInfo(strInfo);
        }

        private void LogError(string strError)
        {
            m_EventLogger.LogError(strError);
        }

        private void LogWarning(string strWarning)
        {
            m_EventLogger.LogWarning(strWarning);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Resets all outputs first, so callers that append to errorMessage must do so after this
        /// call. It reads the numeric code from a ReturnValue property or converts the object
        /// directly, disposes a returned ManagementBaseObject, and maps the code: 0 is success, 1
        /// is success with reboot required, WMIERROR_CHANGES_NOT_APPLIED_YET is success with a
        /// warning and reboot required, and any other value is a failure with a message.
        /// </summary>
        private bool ProcessWMIReturnResult(object objReturn, ref string errorMessage, ref bool rebootRequired, out uint numericResult, out bool bWarning)
        {
            bool bResult = true;
            rebootRequired = false;
            bWarning = false;
            errorMessage = "";
            numericResult = 0;
            try
            {
                if (objReturn is ManagementBaseObject)
                {
                    // InvokeMethod with a parameters object returns an out-parameters object whose
                    // ReturnValue holds the code; Convert.ToUInt32 accepts the boxed integer types
                    // WMI uses.
                    numericResult = Convert.ToUInt32(((ManagementBaseObject)objReturn).GetPropertyValue("ReturnValue"));
                }
                else
                {
                    numericResult = Convert.ToUInt32(objReturn);
                }
            }
            catch (Exception ex)
            {
                LogError("ProcessWMIReturnResult:  Error converting objReturn.  " + ex.Message + " " + objReturn.ToString() + " " + objReturn.GetType().ToString());
            }

            if (objReturn != null && objReturn is ManagementBaseObject)
            {
                ((ManagementBaseObject)objReturn).Dispose();
            }

            if (numericResult != 0)
            {
                bResult = false;
                switch (numericResult)
                {
                    // Code 1 counts as success, so callers see true with rebootRequired set.
                    case 1:
                        bResult = true;
                        rebootRequired = true;
                        break;
                    case 100:
                        errorMessage = "DHCP not enabled on adapter.";
                        break;
                    case 98:
                        errorMessage = "Not all DHCP leases could be released/renewed.";
                        break;
                    case 97:
                        errorMessage = "Interface not configurable.";
                        break;
                    case 96:
                        errorMessage = "Unable to notify DNS service.";
                        break;
                    case 95:
                        errorMessage = "Unable to notify service.";
                        break;
                    case WMIERROR_PATH_OR_FILE_OR_OBJECT_NOT_FOUND:
                        errorMessage = "Path, file, or object not found.";
                        break;
                    case 93:
                        errorMessage = "Already exists.";
                        break;
                    case 92:
                        errorMessage = "Out of memory.";
                        break;
                    case 91:
                        errorMessage = "Access denied.";
                        break;
                    case 90:
                        errorMessage = "Parameter out of bounds.";
                        break;
                    case 89:
                        errorMessage = "Duplicate network number.";
                        break;
                    case 88:
                        errorMessage = "Invalid network number.";
                        break;
                    case 87:
                        errorMessage = "Invalid frame type.";
                        break;
                    case 86:
                        errorMessage = "Frame/network number bounds error.";
                        break;
                    case 85:
                        errorMessage = "IPX not enabled on adapter.";
                        break;
                    case 84:
                        errorMessage = "IP not enabled on adapter.";
                        break;
                    case 83:
                        errorMessage = "Unable to release DHCP lease.";
                        break;
                    case 82:
                        errorMessage = "Unable to renew DHCP lease.";
                        break;
                    case 81:
                        errorMessage = "Unable to configure DHCP service.";
                        break;
                    case 80:
                        errorMessage = "Unable to configure TCP/IP service.";
                        break;
                    case 79:
                        errorMessage = "Invalid security parameter.";
                        break;
                    case 78:
                        errorMessage = "File copy failed.";
                        break;
                    case 77:
                        errorMessage = "Invalid system path.";
                        break;
                    case 76:
                        errorMessage = "Invalid file.";
                        break;
                    case 75:
                        errorMessage = "No primary/secondary WINS server defined.";
                        break;
                    case 74:
                        errorMessage = "Invalid host name.";
                        break;
                    case 73:
                        errorMessage = "Invalid domain name.";
                        break;
                    case 72:
                        errorMessage = "An error occurred while accessing the registry for the requested information.";
                        break;
                    case 71:
                        errorMessage = "Invalid gateway IP address.";
                        break;
                    case 70:
                        errorMessage = "Invalid IP address.";
                        break;
                    case 69:
                        errorMessage = "More than five gateways specified.";
                        break;
                    case 68:
                        errorMessage = "Invalid input parameter.";
                        break;
                    case 67:
                        errorMessage = "An error occurred during processing an instance that was returned.";
                        break;
                    case 66:
                        errorMessage = "Invalid subnet mask.";
                        break;
                    case 65:
                        errorMessage = "Unknown failure.";
                        break;
                    case 64:
                        errorMessage = "Method not supported on this platform.";
                        break;
                    case WMIERROR_CHANGES_NOT_APPLIED_YET:
                        bWarning = true;
                        bResult = true;
                        // ToString("x") prints lowercase hex digits without the 0x, which the text
                        // adds itself.
                        errorMessage = "Changes requiring a restart have not yet occurred.  Potential solution:  (a) reboot the machine, or (b) disabling and re-enable the Network Interface.  [Error:  0x" + numericResult.ToString("x") + "]";
                        rebootRequired = true;
                        break;
                    default:
                        // Unknown codes are shown in decimal and hex, so 300 gives "Unknown Error:
                        // 300 (0x12c)".
                        errorMessage = "Unknown Error:  " + numericResult.ToString() + " (0x" + numericResult.ToString("x") + ")";
                        break;
                }
            }
            return bResult;
        }

        public static RegistryKey GetTCPIPParametersRegKeyForAdapterByInternalId(string internalId)
        {
            string strRegKey = string.Format("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces\\{0}", internalId);
            // OpenSubKey with only a name opens the key read-only and returns null if it does not
            // exist; callers own the returned key and dispose it.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(strRegKey);
            return rk;
        }

        public static string[] GetIPAddressesForAdapterByInternalID(string internalId)
        {
            string[] ipAddresses = null;
            using (RegistryKey rk = GetTCPIPParametersRegKeyForAdapterByInternalId(internalId))
            {
                if (rk != null)
                {
                    // EnableDHCP must exist as a DWORD, since the (int) cast of a missing value
                    // throws to the caller. With it set to 1 the single DhcpIPAddress value is
                    // returned as a one-element array, otherwise the IPAddress multi-string list;
                    // a missing key or value gives an empty array.
                    int enableDhcp = (int)rk.GetValue("EnableDHCP");

                    if (enableDhcp == 1)
                    {
                        ipAddresses = new string[] { (string)rk.GetValue("DhcpIPAddress") };
                    }
                    else
                    {
                        ipAddresses = (string[])rk.GetValue("IPAddress");
                    }
                }
            }

            if (ipAddresses == null)
            {
                ipAddresses = new string[] { };
            }
            return ipAddresses;
        }

        public static string[] GetSubnetMasksForAdapterByInternalID(string internalId)
        {
            string[] subnetMasks = null;
            using (RegistryKey rk = GetTCPIPParametersRegKeyForAdapterByInternalId(internalId))
            {
                if (rk != null)
                {
                    // Same mode switch as for addresses, so index i here pairs with index i of
                    // GetIPAddressesForAdapterByInternalID in GetStaticIPAddressInfo.
                    int enableDhcp = (int)rk.GetValue("EnableDHCP");
                    if (enableDhcp == 1)
                    {
                        subnetMasks = new string[] { (string)rk.GetValue("DhcpSubnetMask") };
                    }
                    else
                    {
                        subnetMasks = (string[])rk.GetValue("SubnetMask");
                    }
                }
            }
            if (subnetMasks == null)
            {
                subnetMasks = new string[] { };
            }
            return subnetMasks;
        }

        public static string[] GetDefaultGatewaysForAdapterByInternalID(string internalId)
        {
            string[] defaultGateways = null;
            using (RegistryKey rk = GetTCPIPParametersRegKeyForAdapterByInternalId(internalId))
            {
                if (rk != null)
                {
                    // Unlike addresses and masks, both modes read gateways as multi-string lists,
                    // so the DHCP branch can return several.
                    int enableDhcp = (int)rk.GetValue("EnableDHCP");
                    if (enableDhcp == 1)
                    {
                        defaultGateways = (string[])rk.GetValue("DhcpDefaultGateway");
                    }
                    else
                    {
                        defaultGateways = (string[])rk.GetValue("DefaultGateway");
                    }
                }
            }
            if (defaultGateways == null)
            {
                defaultGateways = new string[] { };
            }
            return defaultGateways;
        }

        public static UInt16[] GetDefaultGatewayMetricsForAdapter(string internalId, int nNumGateways)
        {
            UInt16[] defaultGatewayMetrics = null;
            using (RegistryKey rk = GetTCPIPParametersRegKeyForAdapterByInternalId(internalId))
            {
                if (rk != null)
                {
                    // Only static mode reads DefaultGatewayMetric, converting each string with
                    // Convert.ToUInt16, so a value above 65535 throws OverflowException.
                    int enableDhcp = (int)rk.GetValue("EnableDHCP");
                    if (enableDhcp != 1)
                    {
                        string[] defaultGatewayMetricsRaw = (string[])rk.GetValue("DefaultGatewayMetric");
                        defaultGatewayMetrics = new UInt16[defaultGatewayMetricsRaw.Length];
                        for (int i = 0; i < defaultGatewayMetricsRaw.Length; ++i)
                        {
                            defaultGatewayMetrics[i] = Convert.ToUInt16(defaultGatewayMetricsRaw[i]);
                        }
                    }
                }
            }
            // Settings are usually populated - however, if the adapter is in Static mode it may lead to null metrics
            // if the DNS Server IP Address is indicated to be via DHCP (which is normally the case when set via the GUI)

            // Check if defaultGatewayMetrics is null, and if so, assign it to default values based on the NumGateways
            if (defaultGatewayMetrics == null)
            {
                // In DHCP mode, or when the key is missing, nNumGateways metrics of 1 are
                // returned, so 3 gives {1, 1, 1}; a negative nNumGateways makes the array creation
                // throw.
                defaultGatewayMetrics = new UInt16[nNumGateways];

                // Assign to default value of 1 (not enough information yet to assign to anything higher)
                for (int k = 0; k < nNumGateways; k++)
                {
                    defaultGatewayMetrics[k] = 1;
                }
            }

            return defaultGatewayMetrics;
        }

        public static string[] GetDHCPAssignedDNSServersForAdapterByInternalID(string internalId)
        {
            string[] dnsServers = null;
            using (RegistryKey rk = GetTCPIPParametersRegKeyForAdapterByInternalId(internalId))
            {
                if (rk != null)
                {
                    string dhcpNameServers = (string)rk.GetValue("DhcpNameServer");
                    if (dhcpNameServers != null)
                    {
                        dnsServers = dhcpNameServers.Split(new char[] { ' ', ',' });
                    }
                }
            }
            if (dnsServers == null)
            {
                dnsServers = new string[] { };
            }
            return dnsServers;
        }

        public static string[] GetStaticAssignedDNSServersForAdapterByInternalID(string internalId)
        {
            string[] dnsServers = null;
            using (RegistryKey rk = GetTCPIPParametersRegKeyForAdapterByInternalId(internalId))
            {
                if (rk != null)
                {
                    string nameServers = (string)rk.GetValue("NameServer");
                    if (nameServers != null)
                    {
                        // Same parsing as the DHCP list, applied to the statically configured
                        // NameServer value.
                        dnsServers = nameServers.Split(new char[] { ' ', ',' });
                    }
                }
            }
            if (dnsServers == null)
            {
                dnsServers = new string[] { };
            }
            return dnsServers;
        }

        private static bool IsDNSServerAddressAssignedByDHCPByInternalID(string internalId, string dnsServer)
        {
            bool bIsDHCP = false;
            // True only when the server is in the DHCP list and not in the static list, so an
            // address listed in both counts as static. Each call reads both registry values again,
            // once per server in GetDNSInfo.
            string[] dhcpDnsServers = GetDHCPAssignedDNSServersForAdapterByInternalID(internalId);
            foreach (string dhcpDnsServer in dhcpDnsServers)
            {
                if (dhcpDnsServer == dnsServer)
                {
                    bIsDHCP = true;
                    break;
                }
            }

            bool bIsStatic = false;
            string[] staticDnsServers = GetStaticAssignedDNSServersForAdapterByInternalID(internalId);
            foreach (string staticDnsServer in staticDnsServers)
            {
                if (staticDnsServer == dnsServer)
                {
                    bIsStatic = true;
                    break;
                }
            }

            // This algorithm deliberately ignores the fact that an adapter may hypothetically/abstractly have
            // DNS servers assigned in both ways.  Neither HTML-UI nor Plasma-UI would allow such a situation to occur.
            return (bIsDHCP && !bIsStatic);
        }
        #endregion

        #region DeviceClasses

        /// <summary>
        /// Describes one discovery pass: DeviceClass, ExcludedDeviceEnumerators and
        /// AdditionallySupportedHardwareIds are handed to
        /// WindowsDeviceManager.GetDeviceInstanceIDsForDeviceClass, while ExcludedHardwareIDs is
        /// applied by AcquireDevicesForDeviceClass as a case-sensitive substring test on hardware
        /// IDs.
        /// </summary>
        public class SupportedDeviceFilter
        {
            private Guid m_DeviceClass;
            public Guid DeviceClass
            {
                get { return m_DeviceClass; }
                set { m_DeviceClass = value; }
            }

            private string[] m_ExcludedDeviceEnumerators;
            public string[] ExcludedDeviceEnumerators
            {
                get { return m_ExcludedDeviceEnumerators; }
                set { m_ExcludedDeviceEnumerators = value; }
            }

            private string[] m_AdditionallySupportedHardwareIds;
            public string[] AdditionallySupportedHardwareIds
            {
                get { return m_AdditionallySupportedHardwareIds; }
                set { m_AdditionallySupportedHardwareIds = value; }
            }

            private string[] m_ExcludedHardwareIDs;
            public string[] ExcludedHardwareIDs
            {
                get { return m_ExcludedHardwareIDs; }
                set { m_ExcludedHardwareIDs = value; }
            }

            /// <summary>
            /// Default instance with an empty Guid and empty arrays, so loops over the lists run
            /// zero times.
            /// </summary>
            public SupportedDeviceFilter()
            {
                m_DeviceClass = Guid.Empty;
                m_ExcludedDeviceEnumerators = new string[] { };
                m_AdditionallySupportedHardwareIds = new string[] { };
                m_ExcludedHardwareIDs = new string[] { };
            }

            public SupportedDeviceFilter(Guid deviceClass, string[] excludedEnumerators, string[] additionalSupportedDevices, string[] excludedHardwareIDs)
            {
                // The arrays are stored as given, so they must not be null when the filter is
                // used.
                m_DeviceClass = deviceClass;
                m_ExcludedDeviceEnumerators = excludedEnumerators;
                m_AdditionallySupportedHardwareIds = additionalSupportedDevices;
                m_ExcludedHardwareIDs = excludedHardwareIDs;
            }
        }

        /// <summary>
        /// Rule that assigns an AdapterType to a discovered device. The parameterless constructor
        /// leaves all three arrays null, and IsMatching reads their Length or iterates them, so
        /// they must be set before use.
        /// </summary>
        public class AdapterTypeMappingSpecification
        {
            private NetworkInterfaceInfo.AdapterType m_AdapterType;
            public NetworkInterfaceInfo.AdapterType AdapterType
            {
                get { return m_AdapterType; }
                set { m_AdapterType = value; }
            }

            private Guid m_DeviceClass;
            public Guid DeviceClass
            {
                get { return m_DeviceClass; }
                set { m_DeviceClass = value; }
            }

            private string[] m_SupportedDeviceDescriptions;
            public string[] SupportedDeviceDescriptions
            {
                get { return m_SupportedDeviceDescriptions; }
                set { m_SupportedDeviceDescriptions = value; }
            }

            private string[] m_SupportedHardwareIds;
            public string[] SupportedHardwareIds
            {
                get { return m_SupportedHardwareIds; }
                set { m_SupportedHardwareIds = value; }
            }

            private string[] m_ExcludedHardwareIds;
            public string[] ExcludedHardwareIds
            {
                get { return m_ExcludedHardwareIds; }
                set { m_ExcludedHardwareIds = value; }
            }

            public AdapterTypeMappingSpecification()
            {
            }

            public AdapterTypeMappingSpecification(NetworkInterfaceInfo.AdapterType adapterType, Guid deviceClass, string[] supportedDeviceDescriptions, string[] supportedHardwareIDs,
                string[] excludedHardwareIDs)
            {
                m_AdapterType = adapterType;
                m_DeviceClass = deviceClass;
                m_SupportedDeviceDescriptions = supportedDeviceDescriptions;
                m_SupportedHardwareIds = supportedHardwareIDs;
                m_ExcludedHardwareIds = excludedHardwareIDs;
            }

            /// <summary>
            /// A device must be in DeviceClass; it then matches when both supported lists are
            /// empty, when its description contains a supported description, or when any hardware
            /// ID contains a supported ID, all compared case-insensitively. Any hardware ID
            /// containing an excluded ID rejects it regardless. For example, with descriptions
            /// {"fibre"} a device described "Fibre Channel Adapter" matches unless an excluded ID
            /// hits.
            /// </summary>
            public bool IsMatching(PnPNetworkDevice pnpDev)
            {
                bool bRes = false;
                if (m_DeviceClass == pnpDev.DeviceClass)
                {
                    bool bMatchDevDesc = false;
                    bool bMatchHardwareIDs = false;

                    // Empty supported lists act as a wildcard for the class, which is how the
                    // ETHERNET spec accepts every network-class device.
                    if (m_SupportedDeviceDescriptions.Length == 0 && m_SupportedHardwareIds.Length == 0)
                    {
                        bMatchDevDesc = true;
                        bMatchHardwareIDs = true;
                    }
                    else
                    {
                        foreach (string strDesc in m_SupportedDeviceDescriptions)
                        {
                            if (pnpDev.DeviceDescription.Description.ToUpperInvariant().IndexOf(strDesc.ToUpperInvariant()) != -1)
                            {
                                bMatchDevDesc = true;
                                break;
                            }
                        }

                        foreach (string strHardwareID in m_SupportedHardwareIds)
                        {
                            foreach (string deviceHardwareID in pnpDev.DeviceDescription.HardwareIDs)
                            {
                                if (deviceHardwareID.ToUpperInvariant().IndexOf(strHardwareID.ToUpperInvariant()) != -1)
                                {
                                    bMatchHardwareIDs = true;
                                    // Only the inner loop is left; remaining supported IDs are
                                    // still checked, which cannot turn a true flag back to false.
                                    break;
                                }
                            }
                        }
                    }

                    // Exclude filters always take precedence.
                    bool bExcludeFilterMatches = false;
                    // Exclusion is checked after the supported lists, so it applies even when the
                    // wildcard set both match flags.
                    foreach (string strHardwareID in m_ExcludedHardwareIds)
                    {
                        foreach (string deviceHardwareID in pnpDev.DeviceDescription.HardwareIDs)
                        {
                            if (deviceHardwareID.ToUpperInvariant().IndexOf(strHardwareID.ToUpperInvariant()) != -1)
                            {
                                bExcludeFilterMatches = true;
                                break;
                            }
                        }
                    }

                    if (!bExcludeFilterMatches)
                    {
                        bRes = (bMatchDevDesc || bMatchHardwareIDs);
                    }
                }
                return bRes;
            }
        }
        #endregion
    }
}
