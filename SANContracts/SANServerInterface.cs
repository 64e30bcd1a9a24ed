/*
 * Interfaces for the services a node offers to the configuration tool: its configuration service,
 * a configuration lock, and one service per role. Nearly every call returns a bool and hands data
 * back through ref parameters, so a caller checks the return before using the ref value. Several
 * role services each declare their own SetFSConfigurationFile.
 */
using System;
using System.Collections;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANServerInterface
{
	/// <summary>
	/// The node's configuration service at /SANServer.
	/// </summary>
	public interface ISANServer
	{
		/// <summary>
		/// Being ref, the string must be assigned before the call; ServerSwConfigPg passes
		/// string.Empty for the software configuration.
		/// </summary>
		bool GetSANConfigurationFile(ref string sanConfig);
		bool GetSoftwareConfiguration(ref string swConfig);
		/// <summary>
		/// Six flags in fixed order that match, by position, the non-STRATUS role checkboxes of
		/// ServerRolesPg.
		/// </summary>
		bool SaveRoleConfiguration(bool isDbServer, bool isFsServer, bool isBridgeServer, bool isFtpServer, bool isNasServer, bool isSNFSLanGateway);
		/// <summary>
		/// A different set of six flags for STRATUS servers, matched by position to that page's
		/// second role list.
		/// </summary>
		bool SaveStratusRoleConfiguration(bool fsServer, bool httpServer, bool advEncoder, bool coreServices, bool ftpServer, bool nasServer);
	}

	/// <summary>
	/// The configuration lock at /Gateway. Authorize reads the caller's UserCredentials from the
	/// call context; on refusal lockedHostname names the holder.
	/// </summary>
	public interface IGateway
	{
		/// <summary>
		/// lockedHostname is ref, so the caller passes a value in and reads the holder's name back
		/// on refusal. As out parameters, isLocal and callAllowed are always assigned when the call
		/// returns.
		/// </summary>
		bool Authorize(ref string lockedHostname, out bool isLocal, out bool callAllowed);
		void Renew(TimeSpan leaseTime);
		void Release();
	}

	public interface IFtpServer
	{
		bool VerifyDatabaseServer(string dbServer);
		bool AddDatabaseServers(string dbServer1, string dbServer2);
		bool SetNearlineBehavior(bool isNearline);
		bool SetupRestripeTool();
		bool SetFtpStreamCount(int streamCount);
		bool SetFtpDataSocketTimeout(int timeout);
		bool SetupCatchServer();
		bool SetCatchServerRtios(int rtiosValue);
		bool SetFtpPort(int portNumber);
		bool SetASIClientParams();
		bool GetFtpOverwrite(ref int doOverwrite);
		bool SetFtpOverwrite(int doOverwrite);
		bool SetBindAddress(string bindAddr);
	}

	public interface IFailoverMonitor
	{
		bool SetStartupMode(string startupMode);
		bool SetSwitchAddress(string ipAddress);
	}

	/// <summary>
	/// Explicit values start at 1, so a zero left in an unset int matches no type. The Get and Set
	/// reference movie calls carry the value as an int code.
	/// </summary>
	public enum ReferenceMovieType
	{
		HSR = 1,
		DST = 2
	}

	public interface IFileSystemServer
	{
		bool GetFileSystemServerPriority(ref int priority);
		bool SetFileSystemServerPriority(int priority);
		string GetFSConfigurationFile();
		bool SetFSConfigurationFile(string configFile);
		/// <summary>
		/// rvio values are unsigned and addressed by host. ReadRvioFile and WriteRvioFile move a
		/// whole Hashtable of them at once.
		/// </summary>
		bool GetRvioValue(string host, ref uint rvioValue);
		bool SetRvioValue(string host, uint rvioValue);
		bool RemoveRvioValue(string host);
		bool ReadRvioFile(ref Hashtable rvioValues);
		bool WriteRvioFile(Hashtable rvioValues);
		bool GetReferenceMovieType(ref int refTypeCode);
		bool SetReferenceMovieType(int refTypeCode);
		bool GetMXFExportType(ref int exportType);
		bool SetMXFExportType(int exportType);
		bool SetLANGateway(string lanGatewayMacAddress);
	}

	public interface IFileSystemClient
	{
		bool GetFSServers(ref ArrayList fsServers);
		bool ValidateFileSystemClientConfiguration(DeviceTypeEnum devType);
		bool IsFSDriveAccessible();
		bool ModifyFSServer(string oldName, string newName);
		bool AddFSServer(string serverName);
		bool CreateFileSystemClientParametersEx(DeviceTypeEnum devType, string param1, string fileSysName);
		bool GetFileSystemName(ref string fsname);
		bool ShareFSDrive();
		bool WriteFSNameserversFile(string server1, string server2);
		/// <summary>
		/// Because the array comes back through ref, the caller may pass null in.
		/// </summary>
		bool GetAvailableDriveLetters(ref string[] driveLetters);
		bool SetDLCProxyClient(string param1, string param2);
	}

	public interface IBridge
	{
		bool GetISCSIHBAConfiguration(ref string iscsiPortConfig);
		string GetFCHBAInformation();
		bool SetISCSIHBAConfiguration(string macAddr, string ipAddr, string subnet);
		/// <summary>
		/// Both counts come back through ref, telling the caller how many drives were added and how
		/// many removed.
		/// </summary>
		bool ConfigureiSCSIMediaDrives(ref int drivesAdded, ref int drivesRemoved);
		bool WritePersistentTargetName(string tgtName);
		bool SetFSConfigurationFile(string configFile);
		bool GetToeBandwidth(ref int bandwidth);
	}

	public interface ILANGateway
	{
		bool GetLANGatewayHBAConfiguration(ref string lanGatewayPortConfig);
		bool SetFSConfigurationFile(string configFile);
	}

	public interface IDbServer
	{
		/// <summary>
		/// Two results come back by ref: whether the database is installed, and its schema version.
		/// </summary>
		bool GetDbConfiguration(ref bool installed, ref string schemaVer);
		bool GetDatabaseUsage(ref bool inUse);
	}
}
