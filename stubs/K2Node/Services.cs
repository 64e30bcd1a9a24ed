// The K2 node's configuration endpoints (stand-in, see K2Node.cs), each published under its class
// name. Members SANConfigApp never calls throw NotSupportedException.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;
using System.Xml;

using IxmeZo.Mseries.Security;
using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.MxClientInterface;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using IxmeZo.Utility.SANConfig.SANServerInterface;
using IxmeZo.Utility.StorageUtility.StorageUtilSrvInterfaces;

namespace K2Node
{
	/// <summary>
	/// An endpoint whose settings are the node.xml element of its name; Purge removes them, Enable
	/// and Disable set its Enabled attribute.
	/// </summary>
	public class Service : MarshalByRefObject, IPurge, IServerRoleState
	{
		protected string Name
		{
			get { return GetType().Name; }
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool Purge()
		{
			return Node.Edit(node =>
			{
				if (node[Name] != null)
					node.RemoveChild(node[Name]);
				return true;
			});
		}

		public bool Enable()
		{
			return Node.Set(Name, "Enabled", true);
		}

		public bool Disable()
		{
			return Node.Set(Name, "Enabled", false);
		}

		protected static Exception NotCalled()
		{
			return new NotSupportedException("Not called by SANConfigApp; the K2 node stand-in does not serve it.");
		}

		protected static bool IsAddress(string text)
		{
			IPAddress address;
			return IPAddress.TryParse(text, out address);
		}
	}

	public class SANServer : Service, ISANServer
	{
		public bool GetSANConfigurationFile(ref string sanConfig)
		{
			string file = System.IO.Path.Combine(Node.Dir, "SANConfig.xml");
			if (!System.IO.File.Exists(file))
				return false;
			sanConfig = System.IO.File.ReadAllText(file);
			return true;
		}

		public bool GetSoftwareConfiguration(ref string swConfig)
		{
			string software = Node.Edit(node => node["Software"] == null ? string.Empty : node["Software"].InnerXml);
			if (software == string.Empty)
				return false;
			swConfig = software;
			return true;
		}

		public bool SaveRoleConfiguration(bool isDbServer, bool isFsServer, bool isBridgeServer, bool isFtpServer, bool isNasServer, bool isSNFSLanGateway)
		{
			return Node.Set(Name, "DbServer", isDbServer, "FsServer", isFsServer, "BridgeServer", isBridgeServer, "FtpServer", isFtpServer,
				"NasServer", isNasServer, "SNFSLanGateway", isSNFSLanGateway);
		}

		public bool SaveStratusRoleConfiguration(bool fsServer, bool httpServer, bool advEncoder, bool coreServices, bool ftpServer, bool nasServer)
		{
			return Node.Set(Name, "FsServer", fsServer, "HttpServer", httpServer, "AdvEncoder", advEncoder, "CoreServices", coreServices,
				"FtpServer", ftpServer, "NasServer", nasServer);
		}
	}

	/// <summary>
	/// The configuration lock: one holder at a time (whatever host it calls from) until it releases
	/// the lock or its lease runs out. Only an account of the node's Administrators may take it.
	/// </summary>
	public class Gateway : Service, IGateway
	{
		static readonly TimeSpan firstLease = TimeSpan.FromSeconds(10);

		public bool Authorize(ref string lockedHostname, out bool isLocal, out bool callAllowed)
		{
			UserCredentials user = CallContext.GetData("UserCredentials") as UserCredentials;
			isLocal = user != null && Node.Edit(node => node.SelectNodes("Administrators/Account").Cast<XmlElement>().Any(account =>
				string.Equals(account.GetAttribute("User"), user.UserName, StringComparison.OrdinalIgnoreCase)
				&& account.GetAttribute("Password") == user.Password
				&& string.Equals(account.GetAttribute("Domain"), user.Domain ?? string.Empty, StringComparison.OrdinalIgnoreCase)));
			callAllowed = false;
			if (!isLocal)
				return false;
			string caller = lockedHostname;
			string holder = Node.Edit(node =>
			{
				XmlElement held = node[Name];
				if (held != null && !Expired(held))
					return held.GetAttribute("Holder");
				held = Node.Section(node, Name);
				held.SetAttribute("Holder", caller);
				held.SetAttribute("Expires", (DateTime.UtcNow + firstLease).ToString("o"));
				return null;
			});
			callAllowed = holder == null;
			if (holder != null)
				lockedHostname = holder;
			return callAllowed;
		}

		public void Renew(TimeSpan leaseTime)
		{
			if (!Node.Edit(node =>
			{
				if (node[Name] == null || Expired(node[Name]))
					return false;
				node[Name].SetAttribute("Expires", (DateTime.UtcNow + leaseTime).ToString("o"));
				return true;
			}))
				throw new InvalidOperationException("The configuration lock is not held.");
		}

		public void Release()
		{
			Purge();
		}

		static bool Expired(XmlElement held)
		{
			return DateTime.Parse(held.GetAttribute("Expires"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) <= DateTime.UtcNow;
		}
	}

	/// <summary>
	/// The node itself: power requests are recorded, the network adapters are node.xml's
	/// NetworkConfiguration.
	/// </summary>
	public class SANDevice : Service, IDevice
	{
		public bool Shutdown()
		{
			return Node.Record("Shutdown");
		}

		public bool Reboot()
		{
			return Node.Record("Reboot");
		}

		public bool GetNetworkConfiguration(ref string nwConfig)
		{
			string xml = Node.Xml("NetworkConfiguration");
			if (xml == null)
				return false;
			nwConfig = xml;
			return true;
		}

		public bool SetNetworkConfiguration(string macAddr, string ipAddr, string subnet, bool enableDhcp, ref bool reboot)
		{
			if (!enableDhcp && !(IsAddress(ipAddr) && IsAddress(subnet)))
				return false;
			return Node.Edit(node =>
			{
				foreach (XmlElement adapter in node.SelectNodes("NetworkConfiguration/NetworkAdapter"))
				{
					if (!string.Equals(adapter.GetAttribute("MACAddress"), macAddr, StringComparison.OrdinalIgnoreCase))
						continue;
					adapter.SetAttribute("DHCPEnabled", enableDhcp.ToString());
					if (!enableDhcp)
					{
						adapter.SetAttribute("IPAddress", ipAddr);
						adapter.SetAttribute("SubnetMask", subnet);
					}
					return true;
				}
				return false;
			});
		}

		public bool SetK2SystemType(string systemType) { throw NotCalled(); }
	}

	/// <summary>
	/// The file system server: its priority (1 primary .. 3), its LAN gateway adapter and, as the
	/// element's text, the file system's configuration file.
	/// </summary>
	public class FileSystemServer : Service, IFileSystemServer
	{
		public bool SetFileSystemServerPriority(int priority)
		{
			return priority >= 1 && priority <= 3 && Node.Set(Name, "Priority", priority);
		}

		public string GetFSConfigurationFile()
		{
			return Node.Edit(node => node[Name] == null || node[Name].InnerText == string.Empty ? null : node[Name].InnerText);
		}

		public bool SetLANGateway(string lanGatewayMacAddress)
		{
			return Node.Set(Name, "LANGateway", lanGatewayMacAddress);
		}

		public bool GetFileSystemServerPriority(ref int priority) { throw NotCalled(); }
		public bool SetFSConfigurationFile(string configFile) { throw NotCalled(); }
		public bool GetRvioValue(string host, ref uint rvioValue) { throw NotCalled(); }
		public bool SetRvioValue(string host, uint rvioValue) { throw NotCalled(); }
		public bool RemoveRvioValue(string host) { throw NotCalled(); }
		public bool ReadRvioFile(ref Hashtable rvioValues) { throw NotCalled(); }
		public bool WriteRvioFile(Hashtable rvioValues) { throw NotCalled(); }
		public bool GetReferenceMovieType(ref int refTypeCode) { throw NotCalled(); }
		public bool SetReferenceMovieType(int refTypeCode) { throw NotCalled(); }
		public bool GetMXFExportType(ref int exportType) { throw NotCalled(); }
		public bool SetMXFExportType(int exportType) { throw NotCalled(); }
	}

	public class FSClient : Service, IFileSystemClient
	{
		public bool GetFSServers(ref ArrayList fsServers) { throw NotCalled(); }
		public bool ValidateFileSystemClientConfiguration(DeviceTypeEnum devType) { throw NotCalled(); }
		public bool IsFSDriveAccessible() { throw NotCalled(); }
		public bool ModifyFSServer(string oldName, string newName) { throw NotCalled(); }
		public bool AddFSServer(string serverName) { throw NotCalled(); }
		public bool CreateFileSystemClientParametersEx(DeviceTypeEnum devType, string param1, string fileSysName) { throw NotCalled(); }
		public bool GetFileSystemName(ref string fsname) { throw NotCalled(); }
		public bool ShareFSDrive() { throw NotCalled(); }
		public bool WriteFSNameserversFile(string server1, string server2) { throw NotCalled(); }
		public bool GetAvailableDriveLetters(ref string[] driveLetters) { throw NotCalled(); }
		public bool SetDLCProxyClient(string param1, string param2) { throw NotCalled(); }
	}

	/// <summary>
	/// The iSCSI bridge: node.xml's iSCSIPorts; the file system configuration it is given is the
	/// element's text, and its media drives are that file's [Disk name] sections.
	/// </summary>
	public class Bridge : Service, IBridge
	{
		public bool GetISCSIHBAConfiguration(ref string iscsiPortConfig)
		{
			string xml = Node.Xml("iSCSIPorts");
			if (xml == null)
				return false;
			iscsiPortConfig = xml;
			return true;
		}

		public bool SetFSConfigurationFile(string configFile)
		{
			return Node.Edit(node => { Node.Section(node, Name).InnerText = configFile; return true; });
		}

		public bool ConfigureiSCSIMediaDrives(ref int drivesAdded, ref int drivesRemoved)
		{
			int added = 0, removed = 0;
			bool configured = Node.Edit(node =>
			{
				XmlElement bridge = node[Name];
				if (bridge == null || bridge.InnerText == string.Empty)
					return false;
				string[] disks = Regex.Matches(bridge.InnerText, @"^\s*\[Disk\s+([^\]\s]+)\]", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
				string[] drives = bridge.GetAttribute("MediaDrives").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				added = disks.Except(drives).Count();
				removed = drives.Except(disks).Count();
				bridge.SetAttribute("MediaDrives", string.Join(" ", disks));
				return true;
			});
			drivesAdded = added;
			drivesRemoved = removed;
			return configured;
		}

		public string GetFCHBAInformation() { throw NotCalled(); }
		public bool SetISCSIHBAConfiguration(string macAddr, string ipAddr, string subnet) { throw NotCalled(); }
		public bool WritePersistentTargetName(string tgtName) { throw NotCalled(); }
		public bool GetToeBandwidth(ref int bandwidth) { throw NotCalled(); }
	}

	public class LANGateway : Service, ILANGateway
	{
		public bool GetLANGatewayHBAConfiguration(ref string lanGatewayPortConfig)
		{
			string xml = Node.Xml("LANGatewayPorts");
			if (xml == null)
				return false;
			lanGatewayPortConfig = xml;
			return true;
		}

		public bool SetFSConfigurationFile(string configFile)
		{
			return Node.Edit(node => { Node.Section(node, Name).InnerText = configFile; return true; });
		}
	}

	/// <summary>
	/// The database: installed when the node's roles include the database server, in use while
	/// enabled.
	/// </summary>
	public class DbServer : Service, IDbServer
	{
		public bool GetDbConfiguration(ref bool installed, ref string schemaVer)
		{
			string[] found = Node.Edit(node => new string[] {
				node["SANServer"] == null ? string.Empty : node["SANServer"].GetAttribute("DbServer"),
				node[Name] == null ? string.Empty : node[Name].GetAttribute("SchemaVersion") });
			installed = found[0] == Boolean.TrueString;
			schemaVer = installed ? found[1] : string.Empty;
			return true;
		}

		public bool GetDatabaseUsage(ref bool inUse)
		{
			inUse = Node.Get(Name, "Enabled") == Boolean.TrueString;
			return true;
		}
	}

	public class FtpServer : Service, IFtpServer
	{
		public bool SetFtpPort(int portNumber)
		{
			return Node.Set(Name, "Port", portNumber);
		}

		public bool SetFtpStreamCount(int streamCount)
		{
			return Node.Set(Name, "StreamCount", streamCount);
		}

		public bool GetFtpOverwrite(ref int doOverwrite)
		{
			string value = Node.Get(Name, "Overwrite");
			doOverwrite = value == string.Empty ? 0 : Int32.Parse(value);
			return true;
		}

		public bool SetFtpOverwrite(int doOverwrite)
		{
			return Node.Set(Name, "Overwrite", doOverwrite);
		}

		public bool VerifyDatabaseServer(string dbServer) { throw NotCalled(); }
		public bool AddDatabaseServers(string dbServer1, string dbServer2) { throw NotCalled(); }
		public bool SetNearlineBehavior(bool isNearline) { throw NotCalled(); }
		public bool SetupRestripeTool() { throw NotCalled(); }
		public bool SetFtpDataSocketTimeout(int timeout) { throw NotCalled(); }
		public bool SetupCatchServer() { throw NotCalled(); }
		public bool SetCatchServerRtios(int rtiosValue) { throw NotCalled(); }
		public bool SetASIClientParams() { throw NotCalled(); }
		public bool SetBindAddress(string bindAddr) { throw NotCalled(); }
	}

	public class FailoverMonitor : Service, IFailoverMonitor
	{
		public bool SetSwitchAddress(string ipAddress)
		{
			return IsAddress(ipAddress) && Node.Set(Name, "SwitchAddress", ipAddress);
		}

		public bool SetStartupMode(string startupMode) { throw NotCalled(); }
	}

	/// <summary>
	/// The write filter of a media client; node.xml's WriteFilterMgr Enabled="True" turns it on.
	/// </summary>
	public class WriteFilterMgr : Service, IWriteFilter
	{
		public bool GetState(ref bool writeFilterState)
		{
			writeFilterState = Node.Get(Name, "Enabled") == Boolean.TrueString;
			return true;
		}
	}

	/// <summary>
	/// A media client's multicast proxy configuration; none until one is set.
	/// </summary>
	public class MxServer : Service, IMxConfiguration
	{
		public bool GetProxyConfiguration(ref uint ipAddressStart, ref uint udpPortStart)
		{
			string[] found = Node.Edit(node => node[Name] == null ? null : new string[] { node[Name].GetAttribute("IPAddressStart"), node[Name].GetAttribute("UDPPortStart") });
			if (found == null || found[0] == string.Empty)
				return false;
			ipAddressStart = UInt32.Parse(found[0]);
			udpPortStart = UInt32.Parse(found[1]);
			return true;
		}

		public bool SetProxyConfiguration(uint ipAddressStart, uint udpPortStart)
		{
			return Node.Set(Name, "IPAddressStart", ipAddressStart, "UDPPortStart", udpPortStart);
		}

		public bool SetOnline(bool online) { throw NotCalled(); }
	}

	public class NASClient : Service
	{
	}

	/// <summary>
	/// The node's storage manager, at /StorageMgr over TCP: its RAID controllers are the Controller
	/// elements (namespace x-schema:#Schema1) of node.xml's StorageMgr; none when it has none.
	/// </summary>
	public class StorageMgr : Service, IStorageMgr
	{
		public void Initialize()
		{
		}

		public string PopulateStorageTree()
		{
			return Node.Xml(Name) ?? string.Empty;
		}
	}
}
