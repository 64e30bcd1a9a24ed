namespace IxmeZo.Utility.SANConfig.SANCfgCommonInterface
{
	/// <summary>
	/// Turns a server role on or off; served beside the role's own interface at the same URL.
	/// </summary>
	public interface IServerRoleState
	{
		bool Enable();
		bool Disable();
	}

	/// <summary>
	/// The device itself at /SANDevice: power and the network adapters.
	/// </summary>
	public interface IDevice
	{
		bool Shutdown();
		bool Reboot();
		bool GetNetworkConfiguration(ref string nwConfig);
		bool SetNetworkConfiguration(string macAddr, string ipAddr, string subnet, bool enableDhcp, ref bool reboot);
		bool SetK2SystemType(string systemType);
	}

	/// <summary>
	/// Returns a service of the device to its unconfigured state.
	/// </summary>
	public interface IPurge
	{
		bool Purge();
	}
}

namespace IxmeZo.Utility.SANConfig.MxClientInterface
{
	public interface IWriteFilter
	{
		bool GetState(ref bool writeFilterState);
	}

	/// <summary>
	/// A media client's configuration service at /MxServer.
	/// </summary>
	public interface IMxConfiguration
	{
		bool GetProxyConfiguration(ref uint ipAddressStart, ref uint udpPortStart);
		bool SetProxyConfiguration(uint ipAddressStart, uint udpPortStart);
		bool SetOnline(bool online);
	}
}
