// Stand-in for the application server's client SDK of a K2 host (IxmeZo.Mseries.AppServer and
// IxmeZo.Mseries.MediaMgr), with only the members viewmovie calls. The AppService it connects to is
// this machine's: a host that does not resolve to an address of this machine cannot be reached.
// The AppService keeps its settings and asset store in $STUBS_STATE_DIR/appserver:
//   settings                  user=, password=, domain= (the accepted credentials), currentbin=V:/default
//   V:/default/Clip1/summary  one folder per bin, in it one folder per asset, one file per property
// Asset paths name the machine after "//" ("edl/cmf//local/V:/default/Clip1"); "local" is this one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

using IxmeZo.Mseries.MediaMgr;

namespace IxmeZo.Mseries.AppServer
{
	public interface IAppServer
	{
		IMediaMgr CreateMediaMgr(string name);
		void CloseConnection();
	}

	public class AppServerMgrProxy
	{
		private string host;
		private string username;
		private string password;
		private string domain;
		private AppService service;

		public void SetHost(string host)
		{
			this.host = host;
		}

		public void SetUserCredentials(string username, string password, string domain, bool persist)
		{
			this.username = username;
			this.password = password;
			this.domain = domain;
		}

		public bool Connect()
		{
			service = null;
			IPAddress[] local = NetworkInterface.GetAllNetworkInterfaces()
				.SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(u => u.Address)).ToArray();
			if (!Dns.GetHostAddresses(host).Any(a => IPAddress.IsLoopback(a) || local.Contains(a)))
				return false;
			AppService candidate = new AppService();
			if (candidate.Settings == null
				|| !string.Equals(candidate.Setting("user"), username, StringComparison.OrdinalIgnoreCase)
				|| candidate.Setting("password") != password
				|| !string.Equals(candidate.Setting("domain"), domain ?? "", StringComparison.OrdinalIgnoreCase))
				return false;
			service = candidate;
			return true;
		}

		public IAppServer CreateAppServer(string appId, string appName, out bool error)
		{
			error = service == null;
			return error ? null : service;
		}
	}

	internal class AppService : IAppServer
	{
		public readonly string Root = Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? ".", "appserver");
		public readonly Dictionary<string, string> Settings;

		public AppService()
		{
			string file = Path.Combine(Root, "settings");
			if (!File.Exists(file))
				return;
			Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string line in File.ReadAllLines(file))
			{
				int eq = line.IndexOf('=');
				if (eq > 0)
					Settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
		}

		public string Setting(string name)
		{
			string value;
			return Settings.TryGetValue(name, out value) ? value : "";
		}

		public IMediaMgr CreateMediaMgr(string name)
		{
			return new MediaMgrClient(this);
		}

		public void CloseConnection()
		{
		}
	}

	internal class MediaMgrClient : IMediaMgr, IDisposable
	{
		private readonly AppService service;

		public MediaMgrClient(AppService service)
		{
			this.service = service;
		}

		public void GetCurrentBin(ref string binHost, ref string bin)
		{
			string current = service.Setting("currentbin").Replace('\\', '/');
			int slash = current.IndexOf('/');
			binHost = slash < 0 ? current : current.Substring(0, slash);
			bin = slash < 0 ? "" : current.Substring(slash + 1);
		}

		public bool AssetExists(string asset)
		{
			string folder = AssetFolder(asset);
			return folder != null && Directory.Exists(folder);
		}

		public object GetProperty(string asset, string name)
		{
			string folder = AssetFolder(asset);
			string file = folder == null ? null : Path.Combine(folder, name);
			return file != null && File.Exists(file) ? File.ReadAllText(file).TrimEnd('\r', '\n') : null;
		}

		public void Dispose()
		{
		}

		private string AssetFolder(string asset)
		{
			string path = asset.Replace('\\', '/');
			int machine = path.IndexOf("//");
			if (machine < 0 || !path.Substring(machine + 2).StartsWith("local/"))
				return null;
			return Path.Combine(service.Root, path.Substring(machine + 8));
		}
	}
}

namespace IxmeZo.Mseries.MediaMgr
{
	public interface IMediaMgr
	{
		void GetCurrentBin(ref string binHost, ref string bin);
		bool AssetExists(string asset);
		object GetProperty(string asset, string name);
	}
}
