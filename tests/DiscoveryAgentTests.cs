/*
 * Tests the discovery agent's web service, its managers and the NetConfig device against the
 * sample machine's WMI repository and registry. WithAgent copies the agent into the state folder
 * and rewrites its config with any overridden settings. It then loads the agent in a new
 * application domain, starts the worker through OnStart, waits until the web service is registered
 * on every IPv4 address, runs the test body there and stops the service. The results are checked
 * in the files the agent writes: wmi.log, soapreceivers.log, the hosts file, Mono's registry
 * folders and the event log. One test instead runs the real service under mono-service and stops
 * it with SIGTERM.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Text.RegularExpressions;
	using System.Threading;
	using IxmeZo.NetConfig.NetworkDevice;
	using IxmeZo.ProductFrame.Common;
	using IxmeZo.ProductFrame.DiscoveryAgent;
	using IxmeZo.ProductFrame.Networking;
	using Xunit;

	/// <summary>
	/// The discovery agent against the sample machine (stubs/wmi.xml, stubs/registry). Each test runs the
	/// service's worker in an application domain of its own, so the agent's statics, settings and Mono's
	/// registry path belong to that test's state, and calls the managers as the web service and the
	/// NetConfig device do.
	/// </summary>
	public class DiscoveryAgentTests
	{
		[Fact]
		public void Service_StartsUnderMonoService_AndStopsOnSigterm()
		{
			using (StateDir state = new StateDir())
			{
				// --no-daemon keeps mono-service in the foreground so the Process can be killed
				// and awaited. The lock file lives in the state folder so parallel runs don't
				// collide.
				using (Process p = state.Start("mono-service", "--no-daemon -d:\"" + StateDir.Out + "\" -l:\"" + state.File("agent.lock") + "\" PFDiscoveryAgent.exe"))
				{
					// The agent must see the loopback address and register the web service on
					// every IPv4 address. On timeout, the event log is the failure message.
					Assert.True(Wait(() => EventLog(state).Contains("New address 127.0.0.1") && Registered(state.Log("soapreceivers.log"))), EventLog(state));
					// SIGTERM makes mono-service stop the service, which produces the "Thread
					// Stopped." entry and the final "Clear".
					Process.Start("kill", "-TERM " + p.Id).WaitForExit();
					Assert.True(p.WaitForExit(30000));
				}
				string log = EventLog(state);
				Assert.Contains("Instance Id:  PCI\\VEN_8086&DEV_10D3&SUBSYS_00000000&REV_00\\3&267A616A&0&18", log);
				Assert.Contains("Worker Thread:  Begin starting Agent.", log);
				Assert.Contains("Thread Stopped.", log);
				string receivers = state.Log("soapreceivers.log");
				Assert.Contains("Add soap.tcp://127.0.0.1:18262/PFConfigWebService IxmeZo.ProductFrame.DiscoveryAgent.PFConfigWebService\n", receivers);
				// Stopping clears all receivers last, after every Add.
				Assert.EndsWith("Clear\n", receivers);
			}
		}

		[Fact]
		public void AdapterInfoList_FromRepositoryRegistryAndDevices()
		{
			using (StateDir state = new StateDir())
			{
				// The dnsdomain file is where the domain name comes from; it reappears as
				// list.DomainName.
				File.WriteAllText(state.File("dnsdomain"), "example.local");
				WithAgent(state, () =>
				{
					string xml, error;
					Assert.True(new PFConfigWebService().GetNetworkInterfaceInfoList(out xml, out error));
					NetworkInterfaceInfoList list = (NetworkInterfaceInfoList)XmlSerialization.DeserializeFromString(xml, typeof(NetworkInterfaceInfoList));
					// "Default" is the device type with no plug-in configured.
					Assert.Equal(new[] { "Default", Dns.GetHostName(), "example.local" }, new[] { list.DeviceType, list.HostName, list.DomainName });
					// Single also fails the test if an ID appears twice.
					NetworkInterfaceInfo first = list.Items.Single(i => i.Id == "ETHERNET0"), second = list.Items.Single(i => i.Id == "ETHERNET1");
					Assert.Equal(new object[] { "Local Area Connection", "00:15:5D:0A:00:01", "PCI bus 3, device 0, function 0", false, "192.168.10.20", "192.168.10.1" },
						new object[] { first.Name, first.MACAddress, first.PhysicalLocation, first.IsDHCPEnabled, first.StaticIPAddressList.StaticIPAddresses[0].IPAddress, first.StaticIPAddressList.StaticIPAddresses[0].GatewayIP });
					Assert.Equal(new object[] { 1u, true, "10.1.0.15", "example.local", true },
						new object[] { second.Ordinal, second.IsDHCPEnabled, second.StaticIPAddressList.StaticIPAddresses[0].IPAddress, second.DNSInfo.DNSDomain, second.DNSInfo.DNSServersInSearchOrder[0].AssignedByDHCP });

					cNetworkDevice device = NetConfigDevice();
					Assert.Equal(2, device.getNumNics());
					Assert.Equal("Default", device.getDeviceDescription());
					Assert.Equal("NotImplementedYet", device.getSerialNumber());
				});
			}
		}

		[Fact]
		public void StaticIP_RefusedWhenAnotherMacAnswersArp_ElseApplied()
		{
			using (StateDir state = new StateDir())
			{
				File.WriteAllText(state.File("arp.txt"), "192.168.10.77 00-11-22-33-44-55\n192.168.10.20 00-15-5d-0a-00-01\n");
				WithAgent(state, () =>
				{
					PFConfigWebService ws = new PFConfigWebService();
					string error;
					bool reboot;
					// The duplicate is refused before any WMI call, so wmi.log stays empty.
					Assert.False(ws.EnableStaticIP("ETHERNET0", StaticAddress("192.168.10.77", "192.168.10.1"), "test", out error, out reboot));
					Assert.Equal("IP Address 192.168.10.77 is already assigned to another Network Interface at MAC Address 00:11:22:33:44:55.", error);
					Assert.Equal("", StateLog("wmi.log"));

					// An address answered by the adapter's own MAC is not a conflict.
					Assert.True(ws.EnableStaticIP("ETHERNET0", StaticAddress("192.168.10.20", "192.168.10.1"), "test", out error, out reboot), error);
					// Read back below as a single static entry with DHCP false.
					Assert.True(ws.EnableStaticIP("ETHERNET1", StaticAddress("10.1.0.99", "10.1.0.1"), "test", out error, out reboot), error);
					IPAddressDescriptorList addresses = new IPAddressDescriptorList();
					Assert.True(PFConfigWebService.NetworkInterfaceManager.GetStaticIPAddressInfo("ETHERNET1", ref addresses, ref error));
					IPAddressDescriptor address = addresses.StaticIPAddresses.Single();
					Assert.Equal(new object[] { "10.1.0.99", "255.255.255.0", "10.1.0.1", false }, new object[] { address.IPAddress, address.SubnetMask, address.GatewayIP, address.DHCP });

					// An unknown adapter ID fails.
					Assert.False(ws.EnableStaticIP("ETHERNET9", StaticAddress("10.1.0.99", "10.1.0.1"), "test", out error, out reboot));
					// A failure that EnableStatic returns is reported as one.
					Assert.False(ws.EnableStaticIP("ETHERNET1", StaticAddress("10.1.0.98", "10.1.0.1", ""), "test", out error, out reboot));
					// The empty mask comes from StaticAddress's third argument.
					Assert.Equal("Invalid subnet mask.", error);
				});
			}
		}

		[Fact]
		public void Dhcp_OnlyOnAConnectedInterface()
		{
			using (StateDir state = new StateDir())
			{
				// The first adapter is made one of this machine's interfaces that are up, as the OS reports them.
				string up = NetworkInterface.GetAllNetworkInterfaces().First(n => n.OperationalStatus == OperationalStatus.Up).Id;
				// The first adapter's GUID is replaced throughout wmi.xml with the live
				// interface's ID.
				File.WriteAllText(state.File("wmi.xml"), File.ReadAllText(state.File("wmi.xml")).Replace(Adapter1, up));
				// The adapter's registry folders are named by its lowercased ID, so they are
				// renamed to match.
				foreach (string key in new[] { "services/tcpip/parameters/interfaces/", "control/network/{4d36e972-e325-11ce-bfc1-08002be10318}/" })
				{
					string dir = state.File("registry", "LocalMachine", "system", "currentcontrolset", key);
					Directory.Move(Path.Combine(dir, Adapter1.ToLowerInvariant()), Path.Combine(dir, up.ToLowerInvariant()));
				}
				WithAgent(state, () =>
				{
					PFConfigWebService ws = new PFConfigWebService();
					string error;
					bool reboot;
					// ETHERNET1 still has an ID the OS does not know, so no live interface is
					// found for it.
					Assert.False(ws.EnableDHCP("ETHERNET1", "test", out error, out reboot));
					Assert.Equal("Error Enabling DHCP for Adapter ETHERNET1:  Unable to acquire network interface for ID", error);
					Assert.True(ws.EnableDHCP("ETHERNET0", "test", out error, out reboot), error);
					Assert.True(PFConfigWebService.NetworkInterfaceManager.IsDHCPEnabled("ETHERNET0"));
					IPAddressDescriptorList addresses = new IPAddressDescriptorList();
					Assert.True(PFConfigWebService.NetworkInterfaceManager.GetStaticIPAddressInfo("ETHERNET0", ref addresses, ref error));
					// After enabling DHCP, the single address entry reports DHCP.
					Assert.True(addresses.StaticIPAddresses.Single().DHCP);
				});
			}
		}

		[Fact]
		public void Dns_StaticServersOnly_AndInvalidServerRefused()
		{
			using (StateDir state = new StateDir())
			{
				WithAgent(state, () =>
				{
					PFConfigWebService ws = new PFConfigWebService();
					string error, xml = "";
					bool reboot;
					DNSInfo dns = new DNSInfo();
					dns.DNSDomain = "corp.local";
					dns.DNSServersInSearchOrder = new[] { new DNSServerAddressInfo { DNSServerIPAddress = "10.1.0.1", AssignedByDHCP = true }, new DNSServerAddressInfo { DNSServerIPAddress = "192.168.10.2" } };
					XmlSerialization.SerializeToString(dns, ref xml);
					Assert.True(ws.EnableDNS("ETHERNET0", xml, "test", out error, out reboot), error);
					Assert.Contains("SetDNSDomain(DNSDomain=corp.local) = 0\n", StateLog("wmi.log"));
					Assert.Contains("SetDNSServerSearchOrder(DNSServerSearchOrder=192.168.10.2) = 0\n", StateLog("wmi.log"));
					DNSInfo read = new DNSInfo();
					Assert.True(PFConfigWebService.NetworkInterfaceManager.GetDNSInfo("ETHERNET0", ref read, ref error));
					Assert.Equal(new[] { "192.168.10.2" }, read.GetDNSServerAddressList(false, true));

					// The static server is made invalid and the XML is rebuilt into the same
					// string.
					dns.DNSServersInSearchOrder[1].DNSServerIPAddress = "no-address";
					XmlSerialization.SerializeToString(dns, ref xml);
					Assert.False(ws.EnableDNS("ETHERNET0", xml, "test", out error, out reboot));
					Assert.Equal("Set DNS Server Search Order:  Invalid IP address.", error);
				});
			}
		}

		[Fact]
		public void HostNameDomainAndHostsFile()
		{
			using (StateDir state = new StateDir())
			{
				WithAgent(state, () =>
				{
					PFConfigWebService ws = new PFConfigWebService();
					string error, hosts;
					bool reboot;
					// A host name change needs a reboot, and the && makes the reboot flag part of
					// the check.
					Assert.True(ws.SetHostName("pf-node1", "test", out error, out reboot) && reboot);
					// An empty adapter ID sets the machine's domain; a named adapter gets a WMI
					// SetDNSDomain on its own index, here 2.
					Assert.True(ws.SetDomainName("", "corp.local", "test", out error, out reboot) && reboot);
					Assert.Equal("pf-node1\n", StateLog("hostname"));
					Assert.Equal("corp.local", PFConfigWebService.NetworkInterfaceManager.DNSDomainName);
					Assert.True(ws.SetDomainName("ETHERNET1", "lab.local", "test", out error, out reboot), error);
					Assert.Contains("Index=\"2\" SetDNSDomain(DNSDomain=lab.local) = 0", StateLog("wmi.log"));

					Assert.True(ws.SetHostFileContents("127.0.0.1 pf-node1\n", "test", out error, out reboot), error);
					Assert.Equal("127.0.0.1 pf-node1\n", StateLog("Windows/System32/drivers/etc/hosts"));
					Assert.True(ws.GetHostFileContents(out hosts, out error));
					Assert.Equal("127.0.0.1 pf-node1\n", hosts);
				});
			}
		}

		[Fact]
		public void EnableAdapter_MarksTheDeviceAndPing_Loopback()
		{
			using (StateDir state = new StateDir())
			{
				WithAgent(state, () =>
				{
					PFConfigWebService ws = new PFConfigWebService();
					string error;
					bool reboot;
					Assert.True(ws.EnableInterface("ETHERNET1", false, "test", out error, out reboot) && reboot, error);
					// Disabling writes ConfigFlags 1 into the adapter's device instance values.xml
					// in Mono's file registry.
					Assert.Contains("name=\"ConfigFlags\"\ntype=\"int\">1<", File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine/system/currentcontrolset/enum/pci/ven_8086&dev_10d3&subsys_00000000&rev_00/3&267a616a&0&20/values.xml")));
					// An adapter ID with no device instance is refused with the message below.
					Assert.False(ws.EnableInterface("ETHERNET7", true, "test", out error, out reboot));
					Assert.Equal("A Device Instance ID could not be located for adapter ID ETHERNET7", error);

					Assert.True(ws.PingRemoteIPAddress("127.0.0.1", "test", out error), error);
				});
			}
		}

		[Fact]
		public void Settings_PluginDeviceTypeAndProductOrdinals()
		{
			using (StateDir state = new StateDir())
			{
				WithAgent(state, () =>
				{
					// With the test configuration plug-in loaded, the IDs come out as ETHERNET2
					// and ETHERNET3 rather than ETHERNET0 and ETHERNET1.
					Assert.Equal(new[] { "ETHERNET2", "ETHERNET3" }, PFConfigWebService.NetworkInterfaceManager.GetNetworkInterfaceIdList().OrderBy(id => id));
					cNetworkDevice device = NetConfigDevice();
					// The type and serial number come from IdentificationPlugin.
					Assert.Equal("K2Client", device.getDeviceDescription());
					Assert.Equal("SN-1", device.getSerialNumber());
					// The plug-in reports success, so the tray is never driven and winmm.log stays
					// empty.
					device.identifyYourself(0);
					Assert.Equal("", StateLog("winmm.log"));
				}, "ProductFrameDeviceType", "K2SummitSanClient", "DeviceIdentificationPlugins", "<ArrayOfString><string>Missing.dll</string><string>IxmeZo.Tests.dll</string></ArrayOfString>",
					"NetworkConfigurationPlugins", "<ArrayOfString><string>DellServerDeviceIdentificationPlugin.dll</string><string>IxmeZo.Tests.dll</string></ArrayOfString>");
				// An entry that fails to load fails alone.
				Assert.Contains("Failed to load IDeviceIdentificationPlugin plugin class from Missing.dll", EventLog(state));
				// The event log is checked after WithAgent returns, once the domain has been
				// unloaded.
				Assert.Contains("Loaded IDeviceIdentificationPlugin plugin class IxmeZo.Tests.IdentificationPlugin", EventLog(state));
				Assert.Contains("Failed to load INetworkConfigurationPlugin plugin class from DellServerDeviceIdentificationPlugin.dll", EventLog(state));
				Assert.Contains("Loaded INetworkConfigurationPlugin plugin class IxmeZo.Tests.ConfigurationPlugin", EventLog(state));
			}
		}

		[Fact]
		public void ShutDown_LogOffLogsOff_ForcedPowerOffForced()
		{
			using (StateDir state = new StateDir())
			{
				WithAgent(state, () =>
				{
					NetworkInterfaceManager nim = PFConfigWebService.NetworkInterfaceManager;
					// Log-off goes through WMI as Win32Shutdown with Flags=0.
					Assert.True(nim.InitiateShutDown(NetworkInterfaceManager.ShutDown.LogOff, NetworkInterfaceManager.RebootBehavior.IMMEDIATE, "test"));
					Assert.EndsWith(" Win32Shutdown(Flags=0, Reserved=0) = 0\n", StateLog("wmi.log"));
					Assert.True(nim.InitiateShutDown(NetworkInterfaceManager.ShutDown.ForcedPowerOff, NetworkInterfaceManager.RebootBehavior.IMMEDIATE, "test"));
					// A forced power-off goes through InitiateSystemShutdown with a 5-second
					// timeout, force set and no reboot, and the caller's name is in the message.
					Assert.Equal("InitiateSystemShutdown machine=\"\" timeout=5 force=1 reboot=0 message=\"ProductFrame-initiated shutdown requested by test\"\n", StateLog("advapi32.log"));
				});
			}
		}

		/// <summary>
		/// The first adapter's GUID in the sample wmi.xml and registry folders.
		/// </summary>
		const string Adapter1 = "{5C1B3B2A-7A4E-4F0B-9C1D-2E8F6A0B1C01}";

		/// <summary>
		/// Runs the agent in a new application domain over a copy of its folder (with the given settings
		/// replaced in its config): the agent is the domain's program, as under mono-service, so its
		/// settings come from its config. Starts the service's worker, runs body once the worker has set
		/// the web service's statics and registered the web service on every address, then stops the service.
		/// </summary>
		internal static void WithAgent(StateDir state, Action body, params string[] settings)
		{
			// The config is read from the build output on every call, so settings changed by one
			// test never carry into the next.
			string dir = state.File("agent"), config = Path.Combine(dir, "PFDiscoveryAgent.exe.config"), text = File.ReadAllText(Path.Combine(StateDir.Out, "PFDiscoveryAgent.exe.config"));
			Directory.CreateDirectory(dir);
			// The agent folder gets the test output's files plus libwin32stub.so; existing copies
			// are overwritten.
			foreach (string file in Directory.GetFiles(Path.Combine(StateDir.Out, "tests")).Concat(new[] { Path.Combine(StateDir.Out, "libwin32stub.so") }))
				File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
			// Settings come as name/value pairs. Each replaces the <value> text of the named
			// setting, so ("WebServicePort", "18367") makes that value 18367. Singleline lets the
			// match span lines, and the lazy .*? stops at the first </value>.
			for (int i = 0; i < settings.Length; i += 2)
				text = Regex.Replace(text, "(<setting name=\"" + settings[i] + "\"[^>]*>\\s*<value>).*?(</value>)", m => m.Groups[1].Value + settings[i + 1] + m.Groups[2].Value, RegexOptions.Singleline);
			File.WriteAllText(config, text);
			string cwd = Environment.CurrentDirectory;
			// Previous values of every variable the state sets are kept and restored in the
			// finally block.
			Dictionary<string, string> saved = state.Env.Keys.ToDictionary(k => k, Environment.GetEnvironmentVariable);
			foreach (KeyValuePair<string, string> e in state.Env)
				Environment.SetEnvironmentVariable(e.Key, e.Value);
			// With ApplicationBase at the copy, the agent's assemblies and config resolve from it.
			AppDomain domain = AppDomain.CreateDomain("agent", null, new AppDomainSetup { ApplicationBase = dir, ConfigurationFile = config });
			string error;
			try
			{
				// Outside mono-service, Main only builds the service and returns.
				domain.DoCallBack(() => Console.SetOut(TextWriter.Null));
				domain.ExecuteAssembly(Path.Combine(dir, "PFDiscoveryAgent.exe"));
				// AgentRun is serializable, so it and Body are carried into the agent's domain and
				// run there.
				domain.DoCallBack(new AgentRun { Body = body }.Run);
				// Null unless AgentRun stored an exception's text.
				error = (string)domain.GetData("error");
			}
			finally
			{
				// Unloading the domain discards the agent's statics before the next test.
				AppDomain.Unload(domain);
				foreach (KeyValuePair<string, string> e in saved)
					Environment.SetEnvironmentVariable(e.Key, e.Value);
				Environment.CurrentDirectory = cwd;
			}
			// Asserted only after cleanup, so a failure inside the domain is reported with its
			// full exception text.
			Assert.True(error == null, error);
		}

		/// <summary>
		/// Runs the service inside the agent's domain and hands any exception back as text, because
		/// only data set on the domain comes back out.
		/// </summary>
		[Serializable]
		class AgentRun
		{
			public Action Body;

			public void Run()
			{
				Service1 service = new Service1();
				try
				{
					// The cast makes the empty array a single argument, not the params list
					// itself.
					StateDir.Call(service, "OnStart", (object)new string[0]);
					// The worker is ready once it has set EventLogger and registered the web
					// service on every address.
					Assert.True(Wait(() => PFConfigWebService.EventLogger != null && Registered(StateLog("soapreceivers.log"))), "worker");
					Body();
				}
				catch (Exception e)
				{
					AppDomain.CurrentDomain.SetData("error", e.ToString());
				}
				finally
				{
					// The service is always stopped, even when the body throws.
					StateDir.Call(service, "OnStop");
				}
			}
		}

		/// <summary>The NetConfig device as the worker creates it.</summary>
		static cNetworkDevice NetConfigDevice()
		{
			// Built with the same arguments the worker uses.
			return new cNetworkDevice(0, PFConfigWebService.NetworkInterfaceManager, PFConfigWebService.DeviceIdentification, PFConfigWebService.EventLogger, 1);
		}

		static string StaticAddress(string address, string gateway, string mask = "255.255.255.0")
		{
			IPAddressDescriptorList list = new IPAddressDescriptorList();
			list.AddStaticIPAddress(new IPAddressDescriptor { IPAddress = address, SubnetMask = mask, GatewayIP = gateway });
			string xml = "";
			XmlSerialization.SerializeToString(list, ref xml);
			return xml;
		}

		internal static string StateLog(string name)
		{
			// STUBS_STATE_DIR is process-wide, so this works from either domain. A missing file
			// reads as "".
			string file = Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR"), name);
			return File.Exists(file) ? File.ReadAllText(file) : "";
		}

		static string EventLog(StateDir state)
		{
			string dir = state.File("eventlog");
			// Files are ordered by their number-only names, so 2.log comes before 10.log. A name
			// that is not a number makes int.Parse throw.
			return !Directory.Exists(dir) ? "" : string.Join("\n", Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories)
				.OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))).Select(File.ReadAllText));
		}

		/// <summary>Whether the web service is registered on each of this machine's IPv4 addresses, as the poller finds them.</summary>
		static bool Registered(string receivers)
		{
			return NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address)
				.Where(a => a.AddressFamily == AddressFamily.InterNetwork).All(a => receivers.Contains("Add soap.tcp://" + a + ":"));
		}

		internal static bool Wait(Func<bool> condition)
		{
			// Up to 300 checks 100 ms apart, about 30 seconds, then one last check decides the
			// result.
			for (int i = 0; i < 300 && !condition(); i++)
				Thread.Sleep(100);
			return condition();
		}
	}

	/// <summary>A network configuration plug-in that registers no device.</summary>
	[ProductFramePlugin(typeof(INetworkConfigurationPlugin))]
	public class ConfigurationPlugin : INetworkConfigurationPlugin
	{
		/// <summary>
		/// Registers no device and fails every query, leaving the ref arguments unchanged.
		/// </summary>
		public string RegisterDevice(PnPNetworkDevice networkDevice)
		{
			return null;
		}

		public bool GetNetworkAdapterInfo(string adapterId, ref NetworkInterfaceInfo naInfo, ref string errorMessage)
		{
			return false;
		}

		public bool SetStaticIPAddresses(string adapterId, IPAddressDescriptorList ipAddressInfo, ref bool bReboot, ref string errorMessage)
		{
			return false;
		}

		public bool GetStaticIPAddressInfo(string adapterId, ref IPAddressDescriptorList ipAddressInfo, ref string errorMessage)
		{
			return false;
		}
	}

	/// <summary>A device identification plug-in, marked as the Dell and K2 client plug-ins are.</summary>
	[ProductFramePlugin(typeof(IDeviceIdentificationPlugin))]
	public class IdentificationPlugin : IDeviceIdentificationPlugin
	{
		/// <summary>
		/// Always succeeds, so nothing else is tried; the Settings test relies on this to keep
		/// winmm.log empty.
		/// </summary>
		public bool IdentifyDevice(int durationInSeconds)
		{
			return true;
		}

		public string GetDeviceSerialNumber()
		{
			return "SN-1";
		}

		public string GetDynamicDeviceType()
		{
			return "K2Client";
		}
	}
}
