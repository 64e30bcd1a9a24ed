using IxmeZo.ProductFrame.Networking;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
	/// <summary>
	/// Implemented per hardware type to identify a device and report its serial number and type.
	/// </summary>
	public interface IDeviceIdentificationPlugin
	{
		bool IdentifyDevice(int durationInSeconds);
		string GetDeviceSerialNumber();
		string GetDynamicDeviceType();
	}

	public interface INetworkConfigurationPlugin
	{
		// must supply this interface on all hardware that has network adapter capabilities 
		string RegisterDevice(PnPNetworkDevice networkDevice);

	
		// These interfaces are supplied for each network adapter that is capable of being configured
		// Dynamically configured hardware will have the default properties (DHCP) supplied by the Windows OS
		bool GetNetworkAdapterInfo(string adapterId, ref NetworkInterfaceInfo naInfo, ref string errorMessage);

		// This interface is only supplied when the ProductFramework has identified more than one network adapter that 
		// is NOT an internal port on the device (pci, usb, etc....)
		bool SetStaticIPAddresses(string adapterId, 
			IPAddressDescriptorList ipAddressInfo,
			ref bool bReboot,	// indicates to the DI if the system will need to be rebooted
			ref string errorMessage);
		/// <summary>
		/// Fills ipAddressInfo through ref; a false return is expected to come with errorMessage
		/// set.
		/// </summary>
		bool GetStaticIPAddressInfo(string adapterId, ref IPAddressDescriptorList ipAddressInfo, ref string errorMessage);
	}
}
