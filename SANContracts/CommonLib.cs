using System;
using System.Configuration;
using System.Diagnostics;

namespace IxmeZo.Utility.SANConfig.CommonLib
{
	/// <summary>
	/// Writes to the event log under the source given to CreateLog. Logging never throws to the
	/// caller.
	/// </summary>
	public class Logger
	{
		string source = "IxmeZo K2 Config";

		public void CreateLog(string logSource)
		{
			source = logSource;
			try
			{
				if (!EventLog.SourceExists(source))
					EventLog.CreateEventSource(source, "Application");
			}
			catch (Exception)
			{
			}
		}

		public void Write(string message)
		{
			try
			{
				EventLog.WriteEntry(source, message);
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Where the known-systems file and the system XML files live, from the appSettings of the
	/// running program (sanConfigFileDir, sanConfigFile); environment variables in them are
	/// expanded.
	/// </summary>
	public class Utils
	{
		public static string sanConfigFileDir = Setting("sanConfigFileDir", "SANConfig");
		public static string sanConfigFile = Setting("sanConfigFile", System.IO.Path.Combine(sanConfigFileDir, "SANConfig.xml"));

		static string Setting(string name, string defaultValue)
		{
			string value = ConfigurationManager.AppSettings[name];
			return Environment.ExpandEnvironmentVariables(value ?? defaultValue);
		}
	}

	/// <summary>
	/// Written into the system XML by name (ToString), so a member's spelling is its stored value.
	/// </summary>
	public enum DeviceTypeEnum
	{
		K2Server,
		EthernetSwitch,
		GenericClient,
		MediaClient,
		FibreChannelSwitch,
		K2Appliance,
		SummitSCSIClient,
		MacClient,
		STRATUSServer,
		GVIOClient,
		XCode
	}

	/// <summary>
	/// Written into the system XML by name (ToString) as the SANType attribute.
	/// </summary>
	public enum SANTypeEnum
	{
		SNFS,
		IFS,
		LAN,
		CustomSAN,
		IAM,
		SiteDesign_GlidePath,
		SiteDesign_SNFSiS,
		SiteDesign_CustomSAN,
		SiteDesign_KDS,
		SANTYPE_PRODUCTION,
		SANTYPE_WG,
		SANTYPE_WSTORAGE,
		SANTYPE_TPSTORAGE,
		NPLUSONE,
		MDXGVTRINIUM,
		MDXOMNEON,
		NEARLINESTRATUS,
		STRATUS_GV_IO,
		FIBRECHANNEL
	}

	public enum RoleTypeEnum
	{
		SNFSWritableClient,
		K2Db,
		K2Ftp,
		K2iSCSIBridge,
		SiteDesign_ProxyHttp,
		SiteDesign_SNFSENetGateway
	}

	/// <summary>
	/// Device type ids of a SiteConfig system description, compared by name.
	/// </summary>
	public enum SiteConfigDeviceTypeIds
	{
		K2Server,
		GigESwitch,
		CiscoGigESwitch,
		HPEthernetSwitch,
		K2Client,
		FCSwitch,
		AuroraEdit,
		GenericDevice,
		EdiusEditStation,
		K2Appliance,
		K2SummitSanClient,
		MacClient,
		StratusCoreServicesServer,
		StratusIOAppliance,
		GVIOSharedStorageClient
	}

	/// <summary>
	/// Role ids of a SiteConfig system description, compared by name.
	/// </summary>
	public enum SiteConfigRoleTypeIds
	{
		K2DbServer,
		K2FTPServer,
		K2iSCSIBridge,
		SNFSServer,
		ProxyHttpServer,
		SNFSLanGateway
	}
}
