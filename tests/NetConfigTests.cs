namespace IxmeZo.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.Threading;
	using IxmeZo.NetConfig;
	using IxmeZo.NetConfig.NetworkDevice;
	using IxmeZo.ProductFrame.DiscoveryAgent;
	using Xunit;
	using static DiscoveryAgentTests;

	/// <summary>
	/// NetConfig between the discovery agent's device (UDP 18263) and the example control point
	/// (examples/NetConfigControlPoint, run as a process; replies on 18264), both broadcasting to the
	/// loopback broadcast their configs name. The sample machine's first adapter is given the loopback
	/// address, so the agent's poller finds it and the device joins NetConfig on it.
	/// </summary>
	public class NetConfigTests
	{
		/// <summary>
		/// MAC and adapter id of the first adapter in the WMI repository. Every reply checked here
		/// carries this MAC.
		/// </summary>
		const string Mac = "00:15:5D:0A:00:01", Adapter1 = "{5C1B3B2A-7A4E-4F0B-9C1D-2E8F6A0B1C01}";

		[Fact]
		public void Agent_SaysHelloOnStart_AndByeOnStop()
		{
			using (StateDir state = new StateDir())
			{
				Loopback(state, null);
				StringBuilder heard = new StringBuilder();
				// The listener starts first, with a long discovery window, so it already hears the
				// agent's hello.
				Process listener = Start("mono", "\"" + ControlPointExe + "\" discover 120", state, heard), agent = null;
				try
				{
					// /proc/net/udp lists local ports in hex, and 4758 hex is 18264, the control
					// point's reply port.
					Assert.True(Wait(() => File.ReadAllText("/proc/net/udp").Contains(":4758 ")), "control point bound");
					agent = Start("mono-service", "--no-daemon -d:\"" + StateDir.Out + "\" -l:\"" + state.File("agent.lock") + "\" PFDiscoveryAgent.exe", state, new StringBuilder());
					// The net0 line ends the hello. Once it is there, the output must begin with
					// the Added and Discovery lines for the MAC.
					Assert.True(Wait(() => Text(heard).Contains("  net0 address=127.0.0.1 mask=255.255.255.0 gateway=192.168.10.1\n")), Text(heard));
					Assert.StartsWith("Added " + Mac + "\nDiscovery " + Mac + "\n", Text(heard));
					// A TERM signal rather than Process.Kill, so the agent goes through its stop.
					// The test then waits up to 30 seconds for exit and for the Bye line.
					Process.Start("kill", "-TERM " + agent.Id).WaitForExit();
					Assert.True(agent.WaitForExit(30000));
					Assert.True(Wait(() => Text(heard).EndsWith("Bye " + Mac + "\n")), Text(heard));
				}
				finally
				{
					// Kills whatever still runs, so a failed assertion leaves no process behind.
					foreach (Process p in new[] { listener, agent })
						if (p != null && !p.HasExited)
							p.Kill();
				}
			}
		}

		[Fact]
		public void Discovery_AnsweredWithTheKeysAsked()
		{
			using (StateDir state = new StateDir())
			{
				Loopback(state, null);
				// The domain file supplies the suffix on the reported name, and the registry value
				// supplies serial="K2C-0042".
				File.WriteAllText(state.File("dnsdomain"), "corp.local\n");
				state.SetValues("SOFTWARE\\141144115411", "serialnumber", "K2C-0042");
				WithAgent(state, () =>
				{
					string output = Request("discover 1");
					Assert.Contains("Added " + Mac + "\nDiscovery " + Mac + "\n  name=\"" + IPGlobalProperties.GetIPGlobalProperties().HostName + ".corp.local\" description=\"Default\" system=\"\" class=1 app=\"\" version=\"\" date=\"", output);
					Assert.Contains("\" part=\"\" serial=\"K2C-0042\" hw=\"\" asset=\"\" location=\"\" capability=1\n  nic=\"Local Area Connection\" ordinal=0 type=ETHERNET dhcp=False rebooting=False\n"
						+ "  net0 address=127.0.0.1 mask=255.255.255.0 gateway=192.168.10.1\n  net1 address=10.1.0.15 mask=255.255.0.0 gateway=10.1.0.1\n", output);
				});
			}
		}

		[Fact]
		public void Identify_RunsTheDeviceIdentification()
		{
			using (StateDir state = new StateDir())
			{
				Loopback(state, null);
				WithAgent(state, () =>
				{
					// The trailing 1 shows up as timeout=1 in the omconfig log. The LED log cycles
					// green, yellow, red twice, then ends "none off".
					Assert.Contains("Sent identify to " + Mac, Request("identify " + Mac + " 1"));
					Assert.True(Wait(() => StateLog("sysled.log") == "green on\nyellow on\nred on\ngreen on\nyellow on\nred on\nnone off\n"), StateLog("sysled.log"));
					Assert.True(Wait(() => StateLog("omconfig.log") == "chassis leds led=identify flash=on timeout=1\n"), StateLog("omconfig.log"));
				});
			}
		}

		[Fact]
		public void Config_StaticAddress_RefusedWhenTaken_ElseApplied_AndEchoed()
		{
			using (StateDir state = new StateDir())
			{
				Loopback(state, null);
				File.WriteAllText(state.File("arp.txt"), "127.0.0.3 00-11-22-33-44-55\n");
				WithAgent(state, () =>
				{
					Request("config " + Mac + " 127.0.0.3 255.0.0.0");
					Assert.True(Wait(() => AgentLog().Contains("NetConfig:  Failure setting IP Addresses for Nic ETHERNET0 :  IP Address 127.0.0.3 is already assigned")));
					Assert.Equal("", StateLog("wmi.log"));

					// A free address with a gateway is applied: the reply echoes the new net0, and
					// wmi.xml holds the three new values.
					string output = Request("config " + Mac + " 127.0.0.2 255.0.0.0 127.0.0.254");
					Assert.Contains("Config " + Mac + "\n", output);
					Assert.Contains("  nic=\"Local Area Connection\" ordinal=0 type=ETHERNET dhcp=False rebooting=False\n  net0 address=127.0.0.2 mask=255.0.0.0 gateway=127.0.0.254\n", output);
					string wmi = StateLog("wmi.xml");
					Assert.Contains("<value>127.0.0.2</value></property>\n      <property name=\"IPSubnet\" type=\"string[]\"><value>255.0.0.0</value></property>\n      <property name=\"DefaultIPGateway\" type=\"string[]\"><value>127.0.0.254</value>", wmi);

					// Each reply first routes the control point's address through the device's primary address, on the arrival interface (the loopback).
					int lo = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback).GetIPProperties().GetIPv4Properties().Index;
					// The route line is expected only when the host name does not resolve to the
					// loopback address; otherwise the empty prefix always matches.
					bool ownAddress = Dns.GetHostByName(Dns.GetHostName()).AddressList.Contains(IPAddress.Loopback);
					Assert.StartsWith(ownAddress ? "" : "127.0.0.1 255.255.255.255 127.0.0.1 " + lo + " 3 3\n", StateLog("routes.txt"));
				});
			}
		}

		[Fact]
		public void Config_Dhcp_OnTheUpInterface()
		{
			using (StateDir state = new StateDir())
			{
				// Passes the id of the first interface that is up, so Loopback also renames the
				// adapter's registry keys to that id.
				Loopback(state, NetworkInterface.GetAllNetworkInterfaces().First(n => n.OperationalStatus == OperationalStatus.Up).Id);
				WithAgent(state, () =>
				{
					Assert.Contains(" dhcp=True rebooting=False\n", Request("config " + Mac + " dhcp"));
					Assert.EndsWith("EnableDHCP() = 0\n", StateLog("wmi.log"));
					Assert.Contains(">00:15:5D:0A:00:01</property>\n      <property name=\"IPEnabled\" type=\"boolean\">true</property>\n      <property name=\"DHCPEnabled\" type=\"boolean\">true<", StateLog("wmi.xml"));
				});
			}
		}

		[Fact]
		public void Rename_SetsTheHostNameAndDomain_AndRebootsAfterBye()
		{
			using (StateDir state = new StateDir())
			{
				Loopback(state, null);
				WithAgent(state, () =>
				{
					// "pf-node7.corp.local" is split at the first dot into host name and domain.
					// The reply shows rebooting=True and Bye, and the shutdown with Flags=2 is
					// logged later, so it is waited for.
					string output = Request("rename " + Mac + " pf-node7.corp.local");
					Assert.Equal("pf-node7\n", StateLog("hostname"));
					Assert.Equal("corp.local\n", StateLog("dnsdomain"));
					Assert.Contains(" rebooting=True\n", output);
					Assert.Contains("Bye " + Mac + "\n", output);
					Assert.True(Wait(() => StateLog("wmi.log").EndsWith(" Win32Shutdown(Flags=2, Reserved=0) = 0\n")), StateLog("wmi.log"));
				});
			}
		}

		[Fact]
		public void Reboot_ByeThenTheShutdownRecorded()
		{
			using (StateDir state = new StateDir())
			{
				Loopback(state, null);
				WithAgent(state, () =>
				{
					string output = Request("reboot " + Mac);
					Assert.Contains("Config " + Mac + "\n", output);
					Assert.Contains(" rebooting=True\n", output);
					Assert.Contains("Bye " + Mac + "\n", output);
					// The shutdown privilege is enabled before the shutdown call is logged.
					Assert.Equal("AdjustTokenPrivileges SeShutdownPrivilege enabled\n", StateLog("advapi32.log"));
					Assert.True(Wait(() => StateLog("wmi.log") == "Win32_OperatingSystem.Name=\"Windows|C:\\Windows|\\Device\\Harddisk0\\Partition1\" Win32Shutdown(Flags=2, Reserved=0) = 0\n"), StateLog("wmi.log"));
				});
			}
		}

		[Fact]
		public void NicInfoList_TheDevicesNics()
		{
			using (StateDir state = new StateDir())
			{
				Loopback(state, null);
				WithAgent(state, () =>
				{
					Assert.Contains("NicInfoList " + Mac + "\n"
						+ "  NIC 0 ETHERNET \"Local Area Connection\" \"Ethernet Adapter\" Unknown mac=00:15:5D:0A:00:01 dhcp=False address=127.0.0.1 mask=255.255.255.0 gateway=192.168.10.1 dns=192.168.10.1,0.0.0.0 suffix=\"\"\n"
						+ "  NIC 1 ETHERNET \"Local Area Connection 2\" \"Ethernet Adapter #2\" Unknown mac=00:15:5D:0A:00:02 dhcp=True address=10.1.0.15 mask=255.255.0.0 gateway=10.1.0.1 dns=10.1.0.1,0.0.0.0 suffix=\"example.local\"\n",
						Request("nics " + Mac));
				});
			}
		}

		[Fact]
		public void Config_OfAnotherDevice_IgnoredWhenAnAdapterHasNoMac()
		{
			using (StateDir state = new StateDir())
			{
				Loopback(state, null);
				// Blanks the second adapter's MAC in wmi.xml before the agent starts.
				File.WriteAllText(state.File("wmi.xml"), File.ReadAllText(state.File("wmi.xml")).Replace("\"string\">00:15:5D:0A:00:02</property>", "\"string\" />"));
				WithAgent(state, () =>
				{
					Assert.Contains("Discovery " + Mac + "\n", Request("discover 1"));
					// Another control point configures another device: the request is broadcast, so this device sees it too.
					NetConfigController other = new NetConfigController(d => { }, d => { }, r => { });
					tDeviceInfo device = new tDeviceInfo();
					device.macAddr = tDeviceInfo.MACAddrStringToByteArray("00:15:5D:0A:00:09");
					// A config request for MAC ...:09, sent by a separate controller. The device
					// must ignore it and still answer discovery afterwards.
					other.SendConfigRequest(device);
					// Gives the broadcast time to reach the agent before the controller stops.
					Thread.Sleep(1000);
					other.StopCommunications();
					Assert.Contains("Discovery " + Mac + "\n", Request("discover 1"));
				});
			}
		}

		[Fact]
		public void Device_ReplacedAtItsIndex_KeepsTheSlotWhenTheOldOneIsCollected()
		{
			using (StateDir state = new StateDir())
			{
				Loopback(state, null);
				WithAgent(state, () =>
				{
					// The first device is made in a separate method, so no local here keeps it
					// reachable. The collection then finalizes it, and slot 5 must still hold
					// current, with 0x10 still set in the subsystem bitmask.
					InstallSubsystem(5);
					cNetworkDevice current = new cNetworkDevice(5, PFConfigWebService.NetworkInterfaceManager, PFConfigWebService.DeviceIdentification, PFConfigWebService.EventLogger, 1);
					current.install();
					GC.Collect();
					GC.WaitForPendingFinalizers();
					Assert.Same(current, cUserDevice.getDevice(5));
					Assert.Equal(0x10u, cUserDevice.getSubSystemBitmask() & 0x10u);
				});
			}
		}

		/// <summary>Installs a device at the index and lets it go.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void InstallSubsystem(int index)
		{
			// NoInlining keeps this call out of the caller's frame, so the object is unreachable
			// once the method returns.
			new cNetworkDevice(index, PFConfigWebService.NetworkInterfaceManager, PFConfigWebService.DeviceIdentification, PFConfigWebService.EventLogger, 1).install();
		}

		/// <summary>
		/// The library's controller, as a control point holds it, reading a device's replies sent from a loopback address:
		/// its discovery, a software update's status, a NIC list with a 64K TCP window and an empty NIC list.
		/// </summary>
		[Fact]
		public void Controller_ReadsTheDevicesReplies()
		{
			StringBuilder heard = new StringBuilder();
			// Only replies from MAC ...:09 are recorded: type, rebooting flag, then each NIC's
			// window and MTU. The lock pairs with the one in Text.
			NetConfigController controller = new NetConfigController(d => { }, d => { }, r =>
			{
				if (r.DeviceInfo.GetMACAddrString() != "00:15:5D:0A:00:09")
					return;
				lock (heard)
				{
					heard.Append(r.Type).Append(" rebooting=").Append(r.Rebooting);
					foreach (ipNICInfo nic in r.NicInfoList)
						heard.Append(" window=").Append(nic.TCPWindowSize).Append(" mtu=").Append(nic.MTU);
					heard.Append('\n');
				}
			});
			try
			{
				Assert.True(Wait(() => File.ReadAllText("/proc/net/udp").Contains(":4758 ")), "controller bound");
				tDeviceInfo device = new tDeviceInfo();
				device.macAddr = tDeviceInfo.MACAddrStringToByteArray("00:15:5D:0A:00:09");
				device.net[0].ipAddr = tDeviceInfo.GetIPAddress("127.0.0.9");
				device.net[0].ipMask = tDeviceInfo.GetIPAddress("255.0.0.0");
				using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.9"), 0)))
				{
					foreach (Action<NetConfigPacket> reply in new Action<NetConfigPacket>[]
					{
						p => Klv(p, NetConfigPacket.eKey.DISCOVERY_RSP, () => { p.generateKLV(NetConfigPacket.eKey.DEV_MAC_ADDR, device); p.generateKLV(NetConfigPacket.eKey.PRIMARY_NET, device); }),
						p => Klv(p, NetConfigPacket.eKey.SWUPDATE_STATUS_RSP, () => { p.generateKLV(NetConfigPacket.eKey.SUBSYS_IDENTIFIER, 0u); p.generateKLV(NetConfigPacket.eKey.PERCENT_COMPLETE, (byte)50); }),
						p => Klv(p, NetConfigPacket.eKey.NWIFX_INFOLIST_RSP, () => Klv(p, NetConfigPacket.eKey.NWIFX_INFO, () =>
						{
							p.generateKLV(NetConfigPacket.eKey.DEV_MAC_ADDR, device);
							// TCPPARAMS key, length word 4, then two words. 65535 goes in as the
							// unchecked short bit pattern and must read back as window=65535.
							p.GenerateWord(NetConfigPacket.eKey.NWIFX_TCPPARAMS);
							p.GenerateWord((short)4);
							p.GenerateWord(unchecked((short)65535));
							p.GenerateWord((short)1500);
						})),
						p => Klv(p, NetConfigPacket.eKey.NWIFX_INFOLIST_RSP, () => { }),
					})
					{
						NetConfigPacket packet = new NetConfigPacket();
						// Every packet starts with a HOP_COUNT key before the reply container.
						packet.generateKLV(NetConfigPacket.eKey.HOP_COUNT);
						reply(packet);
						// Sent to the controller's port 18264 on loopback, 200 ms apart.
						udp.Send(packet.Data, packet.Data.Length, new IPEndPoint(IPAddress.Loopback, 18264));
						Thread.Sleep(200);
					}
				}
				// Four complete lines split into five parts, the last one empty after the final
				// newline.
				Assert.True(Wait(() => Text(heard).Split('\n').Length > 4), Text(heard));
				Assert.Equal("Discovery rebooting=False\nSWUpdateStatus rebooting=False\nNicInfoList rebooting=False window=65535 mtu=1500\nNicInfoList rebooting=False\n", Text(heard));
			}
			finally
			{
				controller.StopCommunications();
			}
		}

		/// <summary>Writes a container key and what items writes inside it, then its length.</summary>
		static void Klv(NetConfigPacket packet, NetConfigPacket.eKey key, Action items)
		{
			// generateKLV returns the position of the length field, and start is the position just
			// after it. SetWord then writes the byte count the items added. An empty
			// NWIFX_INFOLIST_RSP gets length 0. A nested NWIFX_INFO gets its length set first, and
			// the outer length includes it.
			int length = packet.generateKLV(key), start = packet.CurrentPosition;
			items();
			packet.SetWord((short)(packet.CurrentPosition - start), length);
		}

		/// <summary>
		/// Gives the sample machine's first adapter the loopback address (in the WMI repository and its TCP/IP
		/// parameters) and, when id is given, that interface id of this machine.
		/// </summary>
		static void Loopback(StateDir state, string id)
		{
			// The adapter id is lowercased for the registry directory names below.
			string reg = state.File("registry", "LocalMachine", "system", "currentcontrolset"), a = Adapter1.ToLowerInvariant();
			foreach (string file in new[] { state.File("wmi.xml"), Path.Combine(reg, "services/tcpip/parameters/interfaces", a, "values.xml") })
				File.WriteAllText(file, File.ReadAllText(file).Replace("192.168.10.20", "127.0.0.1").Replace(Adapter1, id ?? Adapter1));
			// With an id, the adapter's directories under both keys are moved to the lowercased
			// id. With null, nothing moves.
			foreach (string key in id == null ? new string[0] : new[] { "services/tcpip/parameters/interfaces", "control/network/{4d36e972-e325-11ce-bfc1-08002be10318}" })
				Directory.Move(Path.Combine(reg, key, a), Path.Combine(reg, key, id.ToLowerInvariant()));
		}

		/// <summary>The example beside this test assembly (out/tests, or the agent's folder in its domain).</summary>
		static string ControlPointExe
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(NetConfigTests).Assembly.Location), "NetConfigControlPoint.exe"); }
		}

		/// <summary>Runs the control point once the agent's device has said hello (so it listens); returns its output.</summary>
		static string Request(string args)
		{
			// Fails with the agent log as its message if the update line never appears.
			Assert.True(Wait(() => AgentLog().Contains("NetConfig Device:  Successfully updated Primary NIC info")), AgentLog());
			using (Process p = Process.Start(new ProcessStartInfo("mono", "\"" + ControlPointExe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				// Reads stdout to the end before WaitForExit, so a full pipe cannot stall the
				// control point.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		static string AgentLog()
		{
			// Uses this process's STUBS_STATE_DIR. Before the eventlog directory exists the result
			// is empty, so waits simply keep polling.
			string dir = Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR"), "eventlog");
			return !Directory.Exists(dir) ? "" : string.Concat(Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
		}

		static Process Start(string file, string args, StateDir state, StringBuilder output)
		{
			Process p = state.Start(file, args);
			// Appends each line plus a newline under the lock. The final event's null data adds
			// just a newline.
			p.OutputDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append('\n'); };
			p.BeginOutputReadLine();
			return p;
		}

		static string Text(StringBuilder output)
		{
			// Uses the same lock as the output handler, so a line is never read half-written.
			lock (output)
				return output.ToString();
		}
	}
}
