// Stand-in for the K2 configuration service of a K2 node: the .NET remoting objects that
// SANConfigApp calls at http://<node>:<sanConfigPort>/<endpoint> (binary formatter over HTTP).
// One process is one node. It publishes them at a loopback address (127.0.0.1, or the one given)
// and at the port given as its first argument, else at its setting sanConfigPort; a device of a
// system reaches it when its hostname is that address. Its storage manager (/StorageMgr, which
// SANCfgMgr calls) is served over TCP at the same address and the StorageUtilityPort of
// IxmeZo.Utility.ServerUtil.ChannelSettings. The node's state is kept in
// $STUBS_STATE_DIR/K2Node/<address>:
//   SANConfig.xml  the system XML the node holds (GetSANConfigurationFile)
//   node.xml       the administrators' accounts, the software, network adapters and iSCSI and LAN
//                  gateway ports of the node, the configuration lock (Gateway) and one element per
//                  endpoint holding what its calls set (Purge removes that element), the
//                  storage manager's RAID controllers
//   power.log      the shutdown and reboot requests; the machine's power is left alone
// Usage: K2Node.exe [port [address]]
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Xml;
using IxmeZo.Utility.ServerUtil;

namespace K2Node
{
	static class Program
	{
		static void Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["sanConfigPort"];
			IPAddress address = IPAddress.Parse(args.Length > 1 ? args[1] : "127.0.0.1");
			if (!IPAddress.IsLoopback(address))
			{
				Console.Error.WriteLine("A K2 node stand-in listens on a loopback address only.");
				Environment.Exit(1);
			}
			Node.Dir = Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? "state", "K2Node", address.ToString());
			IDictionary properties = new Hashtable();
			properties["port"] = port;
			properties["bindTo"] = address.ToString();
			BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
			formatter.TypeFilterLevel = TypeFilterLevel.Low;
			ChannelServices.RegisterChannel(new HttpServerChannel(properties, formatter), false);
			int storagePort;
			ChannelSettings.GetStorageUtilityChannelSettings("IxmeZo K2 Config", out storagePort);
			properties["port"] = storagePort;
			try
			{
				ChannelServices.RegisterChannel(new TcpServerChannel(properties, null), false);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				Console.Error.WriteLine("No storage manager at port {0}: {1}", storagePort, e.Message);
			}

			Service[] services = { new SANServer(), new Gateway(), new SANDevice(), new FileSystemServer(), new FSClient(), new Bridge(),
				new LANGateway(), new DbServer(), new FtpServer(), new FailoverMonitor(), new WriteFilterMgr(), new MxServer(), new NASClient(), new StorageMgr() };
			foreach (Service service in services)
				RemotingServices.Marshal(service, service.GetType().Name);
			Console.WriteLine("K2 node at http://{0}:{1}/, state in {2}", address, port, Node.Dir);
			Thread.Sleep(Timeout.Infinite);
		}
	}

	/// <summary>
	/// The node's state folder; node.xml is read and written under one lock, a call at a time, and replaced whole.
	/// </summary>
	static class Node
	{
		public static string Dir;
		static readonly object sync = new object();

		public static T Edit<T>(Func<XmlElement, T> change)
		{
			lock (sync)
			{
				string file = Path.Combine(Dir, "node.xml");
				XmlDocument doc = new XmlDocument();
				if (File.Exists(file))
					doc.Load(file);
				else
					doc.LoadXml("<K2Node/>");
				T result = change(doc.DocumentElement);
				Directory.CreateDirectory(Dir);
				// Saved beside and moved in whole, so that a reader never finds it half written.
				doc.Save(file + ".new");
				if (File.Exists(file))
					File.Replace(file + ".new", file, null);
				else
					File.Move(file + ".new", file);
				return result;
			}
		}

		public static XmlElement Section(XmlElement node, string name)
		{
			return node[name] ?? (XmlElement)node.AppendChild(node.OwnerDocument.CreateElement(name));
		}

		public static string Get(string section, string name)
		{
			return Edit(node => node[section] == null ? string.Empty : node[section].GetAttribute(name));
		}

		public static bool Set(string section, params object[] nameValues)
		{
			return Edit(node =>
			{
				for (int i = 0; i < nameValues.Length; i += 2)
					Section(node, section).SetAttribute((string)nameValues[i], nameValues[i + 1].ToString());
				return true;
			});
		}

		/// <summary>The element's XML, or null when the node has none.</summary>
		public static string Xml(string name)
		{
			return Edit(node => node[name] == null ? null : node[name].OuterXml);
		}

		public static bool Record(string line)
		{
			lock (sync)
			{
				Directory.CreateDirectory(Dir);
				File.AppendAllText(Path.Combine(Dir, "power.log"), line + "\n");
			}
			return true;
		}
	}
}
