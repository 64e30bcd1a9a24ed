/*
 * Runs device identification through the discovery agent, with each test in a fresh state
 * directory and the agent's web service on port 18367. Each test calls IdentifyDevice, the IPMI
 * request or the NetConfig device's serial number. It then reads what the tools recorded in
 * winmm.log, sysled.log, omconfig.log and wmi.log, and what landed in the event log.
 * Identification finishes on the agent's own threads, so results are polled with
 * DiscoveryAgentTests.Wait before they are compared.
 */
namespace IxmeZo.Tests
{
	using System.IO;
	using System.Linq;
	using IxmeZo.NetConfig.NetworkDevice;
	using IxmeZo.ProductFrame.DiscoveryAgent;
	using Microsoft.Win32;
	using Xunit;

	/// <summary>
	/// The K2 client and Dell device identification plug-ins as the agent loads them from its
	/// config, asked through the web service and the NetConfig device.
	/// </summary>
	public class DeviceIdentificationTests
	{
		/// <summary>
		/// Port overrides the WebServicePort setting in every agent run here. Blink is the text one
		/// LED blink writes to sysled.log, so two overlapping requests give Blink twice and then a
		/// single "none off".
		/// </summary>
		const string Port = "18367", Blink = "green on\nyellow on\nred on\n";

		[Fact]
		public void Identify_NoPluginIdentifies_TrayOpensAndCloses()
		{
			using (StateDir state = new StateDir())
			{
				// With PATH cut to the system folders, omconfig.exe is not found, which gives the
				// "Error starting omconfig.exe process" entry checked below.
				state.Env["PATH"] = "/usr/bin:/bin";
				// Removing this class's registration folder makes the COM object creation fail
				// with 80040154. With neither plug-in identifying, the request falls to opening
				// and closing the CD tray.
				Directory.Delete(state.File("registry", "LocalMachine", "software", "classes", "clsid", "{39d0005a-b8da-4871-96e3-2d76dfef2e3c}"), true);
				WithAgent(state, () =>
				{
					string error;
					Assert.True(new PFConfigWebService().IdentifyDevice(1, "test", out error));
					// The tray is driven only after the request returns, so winmm.log is polled
					// until both door commands are in it.
					Assert.True(DiscoveryAgentTests.Wait(() => DiscoveryAgentTests.StateLog("winmm.log") == "set CDAudio door open\nset CDAudio door close\n"));
				});
				string log = EventLog(state.Path_);
				Assert.Contains("Unable to instaniate IxmeZo System Status Server COM Object.  Error Code:  80040154", log);
				Assert.Contains("Error starting omconfig.exe process", log);
				// No plug-in got as far as the LEDs, so sysled.log stays empty.
				Assert.Equal("", state.Log("sysled.log"));
			}
		}

		[Fact]
		public void Identify_AgainDuringABlink_LedNotRestarted()
		{
			using (StateDir state = new StateDir())
			{
				WithAgent(state, () =>
				{
					string error;
					PFConfigWebService ws = new PFConfigWebService();
					// The second request (5 seconds) arrives while the first (1 second) is still
					// blinking. The && means the second is sent only if the first was accepted.
					Assert.True(ws.IdentifyDevice(1, "test", out error) && ws.IdentifyDevice(5, "test", out error));
					Assert.True(DiscoveryAgentTests.Wait(() => DiscoveryAgentTests.StateLog("sysled.log").EndsWith("none off\n")));
					// Two blinks but a single "none off": the LED is switched off once, after the
					// last request ends.
					Assert.Equal(Blink + Blink + "none off\n", DiscoveryAgentTests.StateLog("sysled.log"));
					// Each request starts omconfig.exe on its own, so their records may land in either order.
					Assert.True(DiscoveryAgentTests.Wait(() => DiscoveryAgentTests.StateLog("omconfig.log").Split('\n').Length == 3));
					string omconfig = DiscoveryAgentTests.StateLog("omconfig.log");
					Assert.Contains("chassis leds led=identify flash=on timeout=1\n", omconfig);
					Assert.Contains("chassis leds led=identify flash=on timeout=5\n", omconfig);
				});
			}
		}

		[Fact]
		public void Identify_NegativeDuration_K2ThreadLogsTheFailure()
		{
			using (StateDir state = new StateDir())
			{
				WithAgent(state, () =>
				{
					string error;
					// The web service accepts a negative duration. The failure shows only in the
					// K2 client thread's event log entry.
					Assert.True(new PFConfigWebService().IdentifyDevice(-1, "test", out error));
					// The body runs inside the agent's domain, so the state folder is taken from
					// STUBS_STATE_DIR, which WithAgent set from the state's environment.
					Assert.True(DiscoveryAgentTests.Wait(() => EventLog(System.Environment.GetEnvironmentVariable("STUBS_STATE_DIR")).Contains("K2ClientIdentifyThread exception:  ")));
				});
				Assert.Equal("", state.Log("sysled.log"));
			}
		}

		[Fact]
		public void IdentifyInvestigative_RequestGoesToTheIpmiInstance()
		{
			using (StateDir state = new StateDir())
			{
				// Adds one Microsoft_IPMI instance by splicing it in before the closing </wmi>
				// tag, so the agent has an IPMI instance to send to.
				File.WriteAllText(state.File("wmi.xml"), File.ReadAllText(state.File("wmi.xml")).Replace("</wmi>",
					"<class name=\"Microsoft_IPMI\"><instance><property name=\"InstanceName\" type=\"string\" key=\"true\">Root\\SYSTEM\\0001_0</property></instance></class></wmi>"));
				WithAgent(state, () => PFConfigWebService.DeviceIdentification.IPMI_Identify_Investigative());
				// The request must be recorded exactly once, against that instance's key,
				// returning 0.
				Assert.Equal("Microsoft_IPMI.InstanceName=\"Root\\SYSTEM\\0001_0\" RequestResponse(Command=4, Lun=0, NetworkFunction=0, RequestData=10,0, RequestDataSize=2, ResponderAddress=0) = 0\n", state.Log("wmi.log"));
			}
		}

		[Fact]
		public void SerialNumber_FromK2RegistryKey_EmptyFallsToDell()
		{
			using (StateDir state = new StateDir())
			{
				// The key name's case differs from the one reopened below; both resolve to the
				// same registry key.
				state.SetValues("SOFTWARE\\141144115411", "serialnumber", "K2C-0042");
				WithAgent(state, () =>
				{
					cNetworkDevice device = new cNetworkDevice(0, PFConfigWebService.NetworkInterfaceManager, PFConfigWebService.DeviceIdentification, PFConfigWebService.EventLogger, 1);
					Assert.Equal("K2C-0042", device.getSerialNumber());
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\141144115411", true))
						key.SetValue("serialnumber", "");
					Assert.Equal("NotImplementedYet", device.getSerialNumber());
				});
			}
		}

		static string EventLog(string stateDir)
		{
			// Joins every *.log file under eventlog, in the order the file system lists them. That
			// order is good enough only for the Contains checks it feeds.
			return string.Concat(Directory.GetFiles(Path.Combine(stateDir, "eventlog"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
		}

		static void WithAgent(StateDir state, System.Action body, params string[] settings)
		{
			// WebServicePort is appended after the caller's settings, so every agent run in this
			// class listens on Port.
			DiscoveryAgentTests.WithAgent(state, body, settings.Concat(new[] { "WebServicePort", Port }).ToArray());
		}
	}
}
