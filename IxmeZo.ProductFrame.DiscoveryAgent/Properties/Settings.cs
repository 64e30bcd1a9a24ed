/*
 * Exposes the discovery agent's application-scoped settings as typed read-only properties over the
 * ApplicationSettingsBase indexer, which loads the values on first access. Application-scoped
 * values cannot be saved back, so there are no setters. Each indexer key must equal its property
 * name, or the lookup throws SettingsPropertyNotFoundException.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace IxmeZo.ProductFrame.DiscoveryAgent.Properties
{
    /// <summary>
    /// The agent's settings, read from PFDiscoveryAgent.exe.config (applicationSettings).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// StringCollection settings are stored in the config file as a serialized XML string
        /// array, one string per entry.
        /// </summary>
        [ApplicationScopedSetting]
        public StringCollection DeviceIdentificationPlugins { get { return (StringCollection)this["DeviceIdentificationPlugins"]; } }

        [ApplicationScopedSetting]
        public StringCollection NetworkConfigurationPlugins { get { return (StringCollection)this["NetworkConfigurationPlugins"]; } }

        [ApplicationScopedSetting]
        public string ProductFrameDeviceType { get { return (string)this["ProductFrameDeviceType"]; } }

        [ApplicationScopedSetting]
        public bool EnableNetConfig { get { return (bool)this["EnableNetConfig"]; } }

        [ApplicationScopedSetting]
        public uint NetConfigClassID { get { return (uint)this["NetConfigClassID"]; } }

        [ApplicationScopedSetting]
        public int WebServicePort { get { return (int)this["WebServicePort"]; } }

        [ApplicationScopedSetting]
        public StringCollection SupportedEthernetTeamHardwareIds { get { return (StringCollection)this["SupportedEthernetTeamHardwareIds"]; } }

        [ApplicationScopedSetting]
        public StringCollection ExcludedSCSIAdapterHardwareIds { get { return (StringCollection)this["ExcludedSCSIAdapterHardwareIds"]; } }

        [ApplicationScopedSetting]
        public StringCollection SupportediSCSIAdapterHardwareIds { get { return (StringCollection)this["SupportediSCSIAdapterHardwareIds"]; } }

        [ApplicationScopedSetting]
        public StringCollection SupportedFibreChannelAdapterHardwareIds { get { return (StringCollection)this["SupportedFibreChannelAdapterHardwareIds"]; } }

        [ApplicationScopedSetting]
        public StringCollection SupportedFibreChannelAdapterDeviceDescriptions { get { return (StringCollection)this["SupportedFibreChannelAdapterDeviceDescriptions"]; } }

        [ApplicationScopedSetting]
        public StringCollection ExcludedNetworkAdapterBusEnumerators { get { return (StringCollection)this["ExcludedNetworkAdapterBusEnumerators"]; } }

        [ApplicationScopedSetting]
        public StringCollection ExcludedSCSIAdapterBusEnumerators { get { return (StringCollection)this["ExcludedSCSIAdapterBusEnumerators"]; } }

        [ApplicationScopedSetting]
        public StringCollection ExcludedEthernetTeamBusEnumerators { get { return (StringCollection)this["ExcludedEthernetTeamBusEnumerators"]; } }
    }
}
