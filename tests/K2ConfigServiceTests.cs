/*
 * Each test starts the K2ConfigHost example as a child process on a free loopback port and calls
 * the service over HTTP with WebClient. It then checks the replies against the WMI repository,
 * hosts file and event log that a StateDir keeps. Host owns both the process and the StateDir. Its
 * Set edits the repository file on disk, and the next request is expected to see the change.
 * Operations that change an adapter are checked with Until, which polls GetDeviceInfo until the
 * new values appear. One test loads the service assembly into this process instead, so a file lock
 * taken here is seen by the service.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Reflection;
	using System.Threading;
	using System.Xml.Linq;
	using Xunit;

	/// <summary>K2ConfigService served by examples/K2ConfigHost on loopback, over the sample WMI repository.</summary>
	public class K2ConfigServiceTests
	{
		/// <summary>
		/// Data-contract serialization namespace. Pattern wraps a regex in its string element, the
		/// body GetInterfaceIP reads.
		/// </summary>
		static readonly XNamespace Ser = "http://schemas.microsoft.com/2003/10/Serialization/";

		/// <summary>
		/// One per test. The constructor blocks until the host reports it is listening, so requests
		/// can follow straight away. Dispose must run, or the child process outlives the test.
		/// </summary>
		sealed class Host : IDisposable
		{
			public readonly StateDir State = new StateDir();
			readonly Process process;
			readonly string address;

			public Host()
			{
				// Takes one free port from StateDir. The trailing slash lets operation names be
				// appended directly, as in address + "GetDeviceInfo".
				address = "http://127.0.0.1:" + StateDir.FreePorts(1)[0] + "/K2ConfigService/";
				// Set before the process is started.
				State.Env["K2CONFIG_ADDRESS"] = address;
				process = State.Start("mono", "\"" + Path.Combine(StateDir.Out, "K2ConfigHost.exe") + "\"");
				// Waits up to 30 seconds for the first stdout line. A null line (stdout closed
				// because the host exited) or a line without "listening" fails with the message.
				var line = process.StandardOutput.ReadLineAsync();
				Assert.True(line.Wait(30000) && line.Result != null && line.Result.Contains("listening"), "K2ConfigHost did not start");
			}

			/// <summary>
			/// Parses the response body as the XML root. An HTTP error or a non-XML body throws out
			/// of the test.
			/// </summary>
			public XElement Get(string operation)
			{
				using (WebClient client = new WebClient())
					return XElement.Parse(client.DownloadString(address + operation));
			}

			public XElement Post(string operation, XElement body)
			{
				using (WebClient client = new WebClient())
				{
					client.Headers[HttpRequestHeader.ContentType] = "application/xml";
					// The body goes out without formatting whitespace.
					return XElement.Parse(client.UploadString(address + operation, body.ToString(SaveOptions.DisableFormatting)));
				}
			}

			/// <summary>Sets a property of the n-th instance of a class in the host's WMI repository.</summary>
			public void Set(string className, int instance, string property, string value)
			{
				// The class is matched by name, the instance by zero-based position among that
				// class's instance elements, and the property by name. Single throws on a missing
				// or duplicated class or property, and ElementAt throws past the last instance.
				XDocument doc = XDocument.Load(State.Env["WMI_REPOSITORY"]);
				doc.Root.Elements("class").Single(c => (string)c.Attribute("name") == className).Elements("instance").ElementAt(instance)
					.Elements("property").Single(p => (string)p.Attribute("name") == property).Value = value;
				doc.Save(State.Env["WMI_REPOSITORY"]);
			}

			public string[] Adapter(int interfaceIndex)
			{
				// Single fails if no adapter, or more than one, carries that interfaceIndex.
				XElement a = Get("GetDeviceInfo").Elements("AdapterInfo").Single(e => (string)e.Attribute("interfaceIndex") == interfaceIndex.ToString());
				// The fixed order is name, address, mask, gateway, so tests read [1] for the
				// address and [3] for the gateway. A missing attribute gives null.
				return new[] { "name", "ipAddress", "subnetMask", "gateway" }.Select(n => (string)a.Attribute(n)).ToArray();
			}

			public string EventLog()
			{
				// Joins every .log file under eventlog/NetworkConfigLog in the order
				// Directory.GetFiles returns them. The tests only use Contains on the result.
				return string.Concat(Directory.GetFiles(State.File("eventlog", "NetworkConfigLog"), "*.log").Select(File.ReadAllText));
			}

			public void Dispose()
			{
				// The process is stopped and awaited before State.Dispose, so it no longer runs
				// against the state directory when that is removed.
				process.Kill();
				process.WaitForExit();
				State.Dispose();
			}
		}

		/// <summary>
		/// Polls up to 100 times at 100 ms, about ten seconds, then asserts once more. A condition
		/// that never holds fails, and one that first holds on the last check passes.
		/// </summary>
		static void Until(Func<bool> done)
		{
			for (int i = 0; i < 100 && !done(); i++)
				Thread.Sleep(100);
			Assert.True(done());
		}

		static XElement Pattern(string regex)
		{
			return new XElement(Ser + "string", regex);
		}

		/// <summary>SetInterfaceIP's parameters go in the query string: Mono's WebHttpBehavior reads one body part only.</summary>
		static XElement SetInterfaceIP(Host host, int index, string ip, string mask, string gateway)
		{
			// The body is an empty SetInterfaceIP element; every value travels in the query,
			// unescaped. A blank gateway gives "newGateway=&isDHCP=false".
			return host.Post(string.Format("SetInterfaceIP?interfaceIndex={0}&newIPAddress={1}&newSubnetMask={2}&newGateway={3}&isDHCP=false", index, ip, mask, gateway),
				new XElement(XName.Get("SetInterfaceIP", "http://tempuri.org/")));
		}

		[Fact]
		public void GetMessage_GreetsWithTheMachineName()
		{
			using (Host host = new Host())
				Assert.Equal("Hello! This is " + Environment.MachineName, host.Get("GetMessage").Value);
		}

		[Fact]
		public void GetDeviceInfo_ListsIpEnabledNamedAdaptersButLoopback()
		{
			using (Host host = new Host())
			{
				XElement info = host.Get("GetDeviceInfo");
				Assert.Equal(Dns.GetHostName(), (string)info.Attribute("hostName"));
				// Only indices 11 and 12 are listed, in that order.
				Assert.Equal(new[] { "11", "12" }, info.Elements("AdapterInfo").Select(a => (string)a.Attribute("interfaceIndex")));
				Assert.Equal(new[] { "Local Area Connection", "192.168.10.20", "255.255.255.0", "192.168.10.1" }, host.Adapter(11));
				XElement first = info.Elements("AdapterInfo").First();
				// The string forms of the first adapter's enabled flag, speed and MAC.
				Assert.Equal(new[] { "true", "1000000000", "00:15:5D:0A:00:01" }, new[] { "enabled", "speed", "macAddress" }.Select(n => (string)first.Attribute(n)));

				// Clearing IPEnabled on the second configuration drops one adapter. Renaming the
				// first adapter to the loopback pseudo-interface name drops the other, so the list
				// comes back empty.
				host.Set("Win32_NetworkAdapterConfiguration", 1, "IPEnabled", "false");
				host.Set("Win32_NetworkAdapter", 0, "NetConnectionID", "Loopback Pseudo-Interface");
				Assert.Empty(host.Get("GetDeviceInfo").Elements("AdapterInfo"));
			}
		}

		[Fact]
		public void SetHostTable_MergesEntriesIntoTheHostsFile()
		{
			using (Host host = new Host())
			{
				string hosts = host.State.File("Windows", "System32", "drivers", "etc", "hosts");
				// The starting file holds a comment, localhost, nodeb with an alias, "NodeB" in
				// other case, and noded. GetHostTable must return these lines verbatim.
				File.WriteAllLines(hosts, new[] { "# hosts", "127.0.0.1 localhost", "10.0.0.5 nodeb nodeb.old", "10.0.0.6 NodeB", "10.0.0.7 noded" });
				Assert.Equal(File.ReadAllLines(hosts), host.Get("GetHostTable").Elements().Select(e => e.Value));

				XNamespace arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
				XElement entries = new XElement(arrays + "ArrayOfstring",
					new[] { "10.1.0.20 nodeb nodeb.example.local", "10.1.0.21 nodec nodec.example.local", "10.9.9.9 " + Dns.GetHostName() + " self", "10.1.0.22 nodee" }
						.Select(l => new XElement(arrays + "string", l)));
				Assert.Equal("true", host.Post("SetHostTable", entries).Value);
				// Traced result: the nodeb line is replaced in place and the "NodeB" line becomes
				// empty, so names match without regard to case. Comment, localhost and noded stay.
				// nodec and nodee are appended. The entry naming this machine's host name is not
				// written, and the file ends with an empty line.
				Assert.Equal(new[] { "# hosts", "127.0.0.1 localhost", "10.1.0.20 nodeb nodeb.example.local", "", "10.0.0.7 noded", "10.1.0.21 nodec nodec.example.local", "10.1.0.22 nodee", "" },
					File.ReadAllLines(hosts));
			}
		}

		[Fact]
		public void SetHostTable_FailsAndKeepsTheHostsFileWhileItCannotBeRead()
		{
			// In this process: Mono keeps file sharing within a process. Another program holds
			// the hosts file open for reading and lets others write it only.
			using (StateDir state = new StateDir())
			{
				// Set on this process, because the service instance below runs here and reads them
				// from here.
				Environment.SetEnvironmentVariable("SystemRoot", state.Env["SystemRoot"]);
				Environment.SetEnvironmentVariable("WMI_REPOSITORY", state.Env["WMI_REPOSITORY"]);
				// Created by type name from the built assembly and invoked through StateDir.Call,
				// not over HTTP.
				object service = Assembly.LoadFrom(Path.Combine(StateDir.Out, "K2ConfigWCFService.dll")).CreateInstance("K2ConfigWCFService.K2ConfigService");
				string hosts = state.File("Windows", "System32", "drivers", "etc", "hosts");
				File.WriteAllLines(hosts, new[] { "127.0.0.1 localhost", "10.0.0.7 noded" });
				// FileShare.Write lets others open the file for writing but not for reading. While
				// the stream is open SetHostTable returns false, and afterwards both original
				// lines remain.
				using (new FileStream(hosts, FileMode.Open, FileAccess.Read, FileShare.Write))
					Assert.False((bool)StateDir.Call(service, "SetHostTable", new object[] { new[] { "10.1.0.20 nodeb nodeb.example.local" } }));
				Assert.Equal(new[] { "127.0.0.1 localhost", "10.0.0.7 noded" }, File.ReadAllLines(hosts));
			}
		}

		[Fact]
		public void GetInterfaceIP_GivesTheAddressOfTheEnabledAdapterWhoseNameMatches()
		{
			using (Host host = new Host())
			{
				Assert.Equal("http://10.1.0.15/", host.Post("GetInterfaceIP", Pattern("connection 2$")).Value);
				Assert.Equal("http://192.168.10.20/", host.Post("GetInterfaceIP", Pattern("^LOCAL AREA CONNECTION$")).Value);
				Assert.Equal("http://127.0.0.1/", host.Post("GetInterfaceIP", Pattern("wireless")).Value);

				// Turning off IPEnabled on the first configuration and NetEnabled on the second
				// adapter leaves no qualifying adapter, so "connection" falls back to the loopback
				// URL.
				host.Set("Win32_NetworkAdapterConfiguration", 0, "IPEnabled", "false");
				host.Set("Win32_NetworkAdapter", 1, "NetEnabled", "false");
				Assert.Equal("http://127.0.0.1/", host.Post("GetInterfaceIP", Pattern("connection")).Value);
			}
		}

		[Fact]
		public void SetInterfaceIP_ChangesAddressMaskAndGatewayOfTheAdapter()
		{
			using (Host host = new Host())
			{
				// "0" is returned before the change shows in GetDeviceInfo, so Until waits for the
				// new gateway before the full check.
				Assert.Equal("0", SetInterfaceIP(host, 12, "10.1.0.50", "255.255.255.0", "10.1.0.254").Value);
				Until(() => host.Adapter(12)[3] == "10.1.0.254");
				Assert.Equal(new[] { "Local Area Connection 2", "10.1.0.50", "255.255.255.0", "10.1.0.254" }, host.Adapter(12));
				Assert.Contains("EnableStatic: 10.1.0.50 : 255.255.255.0", host.EventLog());
				Assert.Contains("SetGateways: 10.1.0.254", host.EventLog());
			}
		}

		[Fact]
		public void SetInterfaceIP_SkipsUnchangedAddressesUsesTheAddressForABlankGatewayAndKeepsABadOne()
		{
			using (Host host = new Host())
			{
				// Same address and mask as the current ones: wmi.log must show no EnableStatic
				// call. The blank gateway is replaced by the address itself.
				SetInterfaceIP(host, 11, "192.168.10.20", "255.255.255.0", "");
				Until(() => host.Adapter(11)[3] == "192.168.10.20");
				Assert.DoesNotContain("EnableStatic", host.State.Log("wmi.log"));
				Assert.Contains("SetGateways (blank): 192.168.10.20", host.EventLog());

				SetInterfaceIP(host, 12, "10.1.0.999", "255.255.0.0", "10.1.0.1");
				Until(() => host.State.Log("wmi.log").Contains("EnableStatic"));
				Assert.Equal(new[] { "Local Area Connection 2", "10.1.0.15", "255.255.0.0", "10.1.0.1" }, host.Adapter(12));
			}
		}

		[Fact]
		public void SetDeviceInfo_RenamesAdaptersAroundNameConflictsAndSetsTheirAddresses()
		{
			using (Host host = new Host())
			{
				// Adapter 11 asks for the name adapter 12 holds and ends up as "Local Area
				// Connection 3". Adapter 12 becomes Cluster, and both get their addresses.
				XElement doc = XElement.Parse("<DeviceInfo>" +
					"<AdapterInfo interfaceIndex='11' name='Local Area Connection 2' ipAddress='192.168.20.5' subnetMask='255.255.255.0' gateway='192.168.20.1'/>" +
					"<AdapterInfo interfaceIndex='12' name='Cluster' ipAddress='10.1.0.60' subnetMask='255.255.0.0' gateway='10.1.0.1'/></DeviceInfo>");
				Assert.Equal("0", host.Post("SetDeviceInfo", doc).Value);
				Until(() => host.Adapter(11)[1] == "192.168.20.5" && host.Adapter(12)[1] == "10.1.0.60");
				Assert.Equal(new[] { "Local Area Connection 3", "192.168.20.5", "255.255.255.0", "192.168.20.1" }, host.Adapter(11));
				Assert.Equal(new[] { "Cluster", "10.1.0.60", "255.255.0.0", "10.1.0.1" }, host.Adapter(12));
			}
		}

		[Fact]
		public void SetDeviceInfoAndSetInterfaceIP_WorkWithoutTheEventSource()
		{
			using (Host host = new Host())
			{
				// The source as an installer that never ran leaves it: not registered.
				Directory.Delete(host.State.File("eventlog", "NetworkConfigLog", "NetworkConfigSource"));
				// With the source directory gone, both operations still return and apply the same
				// results as in the tests above.
				XElement doc = XElement.Parse("<DeviceInfo>" +
					"<AdapterInfo interfaceIndex='11' name='Local Area Connection 2' ipAddress='192.168.20.5' subnetMask='255.255.255.0' gateway='192.168.20.1'/></DeviceInfo>");
				Assert.Equal("0", host.Post("SetDeviceInfo", doc).Value);
				Until(() => host.Adapter(11)[1] == "192.168.20.5");
				Assert.Equal(new[] { "Local Area Connection 3", "192.168.20.5", "255.255.255.0", "192.168.20.1" }, host.Adapter(11));

				SetInterfaceIP(host, 12, "10.1.0.50", "255.255.255.0", "10.1.0.254");
				Until(() => host.Adapter(12)[3] == "10.1.0.254");
				Assert.Equal(new[] { "Local Area Connection 2", "10.1.0.50", "255.255.255.0", "10.1.0.254" }, host.Adapter(12));
			}
		}
	}
}
