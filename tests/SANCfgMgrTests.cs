/*
 * Runs SANCfgMgr's GetConfiguration through its host program against a K2Node process started for
 * each test. The constructor writes three free ports into the state registry and copies the sample
 * node files into K2Node/127.0.0.1. It then starts K2Node.exe under mono on the HTTP port and
 * waits for the node's first line; Dispose kills the node before the state folder is removed.
 * Known writes the known-systems list. GetConfiguration runs the host with SAN ids and returns one
 * output line per id after the host's banner. EventLog joins the Application event log files that
 * the host wrote.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using Xunit;

	/// <summary>
	/// SANCfgMgr's GetConfiguration through its example host (out/SANCfgMgrHost.exe) with the sample
	/// K2 node stand-in at 127.0.0.1, all on free loopback ports set in the state's registry.
	/// </summary>
	public class SANCfgMgrTests : IDisposable
	{
		/// <summary>
		/// The unique id of the sample system whose server is the node at 127.0.0.1.
		/// </summary>
		const string StudioN = "6f1d2c3e-9a41-4b7e-8d55-2f0c1a7b9e10";
		readonly StateDir state = new StateDir();
		readonly Process node;

		public SANCfgMgrTests()
		{
			string[] ports = StateDir.FreePorts(3).Select(p => p.ToString()).ToArray();
			// The first port is the node's HTTP port, which K2Node is also started with below; the
			// other two go only into the registry.
			state.SetValues(@"SOFTWARE\IxmeZo Group\IxmeZo K2 Config", "HttpPort", ports[0], "TcpPort", ports[1], "StorageUtilityPort", ports[2]);
			Directory.CreateDirectory(state.File("SANConfig"));
			Directory.CreateDirectory(state.File("K2Node", "127.0.0.1"));
			foreach (string f in Directory.GetFiles(Path.Combine(StateDir.Repo, "stubs", "K2Node", "sample")))
				File.Copy(f, state.File("K2Node", "127.0.0.1", Path.GetFileName(f)));

			node = state.Start("mono", "\"" + Path.Combine(StateDir.Out, "K2Node.exe") + "\" " + ports[0]);
			// Reading the first line blocks until the node has announced itself, so the host is
			// never run before the node is up.
			Assert.StartsWith("K2 node at", node.StandardOutput.ReadLine());
		}

		public void Dispose()
		{
			// The node is killed first so that WaitForExit returns, and its process is ended
			// before the state folder is deleted.
			node.Kill();
			node.WaitForExit();
			node.Dispose();
			state.Dispose();
		}

		void Known(string systems)
		{
			File.WriteAllText(state.File("SANConfig", "SANConfig.xml"), "<Settings><KnownSystems>" + systems + "</KnownSystems></Settings>");
		}

		string[] GetConfiguration(params string[] sanIds)
		{
			string output;
			Assert.Equal(0, state.Run("SANCfgMgrHost.exe", string.Join(" ", sanIds), out output));
			string[] lines = output.Split('\n');
			Assert.StartsWith("SANCfgMgr at tcp://127.0.0.1:", lines[0]);
			// Only one line per requested id is kept, after the banner; if the host prints fewer
			// lines, the array is shorter and the comparison fails.
			return lines.Skip(1).Take(sanIds.Length).ToArray();
		}

		string EventLog()
		{
			return string.Concat(Directory.GetFiles(state.File("eventlog", "Application")).Select(File.ReadAllText));
		}

		[Fact]
		public void RemoteSystem_IsTheNodesWithItsRaidControllers()
		{
			Known("<System Name=\"Studio N\" UniqueId=\"" + StudioN + "\" Server=\"127.0.0.1\" />");

			string studioN = "<SAN Label=\"Studio N\" UniqueId=\"" + StudioN + "\">"
				+ "<Device DeviceType=\"K2Server\" Hostname=\"127.0.0.1\" PrimaryServer=\"True\" />"
				+ "<Device DeviceType=\"MacClient\" Hostname=\"127.0.0.2\" PrimaryServer=\"False\" />"
				+ "<Device DeviceType=\"RAID\" Hostname=\"10.16.40.21\" PrimaryServer=\"False\" />"
				+ "<Device DeviceType=\"RAID\" Hostname=\"10.16.40.22\" PrimaryServer=\"False\" /></SAN>";
			Assert.Equal(new[] { studioN, studioN, studioN }, GetConfiguration(StudioN, StudioN, StudioN));
		}

		[Fact]
		public void LocalSystem_IsItsFileWhenTheServerHasNone()
		{
			// Without the server's own file, the host falls back to the local Studio L.xml.
			File.Delete(state.File("K2Node", "127.0.0.1", "SANConfig.xml"));
			string nodeXml = state.File("K2Node", "127.0.0.1", "node.xml");
			// The added controller has an empty address, and the event log must then show
			// GetRAIDConfigFromServer failing, while the two RAID entries still appear in the
			// answer.
			File.WriteAllText(nodeXml, File.ReadAllText(nodeXml).Replace("<StorageMgr>", "<StorageMgr><Controller xmlns=\"x-schema:#Schema1\" IPAddress=\"\" />"));
			Known("<System Name=\"Studio L\" UniqueId=\"L1\" Server=\"127.0.0.1\" />");
			File.WriteAllText(state.File("SANConfig", "Studio L.xml"), "<SAN SANType=\"SiteDesign_SNFSiS\" Label=\"Studio L\" UniqueId=\"L1\">"
				+ "<Device DeviceType=\"K2Server\" Hostname=\"[NetID 1]\"><DeviceConfiguration /></Device>"
				+ "<Device DeviceType=\"K2Server\" Hostname=\"127.0.0.9\"><DeviceConfiguration><FileSystemServerConfiguration FSServerPriority=\"0\" /></DeviceConfiguration></Device>"
				+ "<Device DeviceType=\"K2Server\" Hostname=\"127.0.0.1\"><DeviceConfiguration><IsolatedMetadataFileSystemServerConfiguration FSServerPriority=\"0\" /></DeviceConfiguration></Device>"
				+ "<Device DeviceType=\"GenericClient\" Hostname=\"edit1\" />"
				+ "<Device DeviceType=\"MediaClient\" Hostname=\"play1\"><DeviceConfiguration /></Device></SAN>");

			// The answer keeps the placeholder-free K2Server and MediaClient devices, drops
			// "[NetID 1]" and the GenericClient, and marks as primary the device whose host is the
			// known system's Server.
			Assert.Equal(new[] { "<SAN Label=\"Studio L\" UniqueId=\"L1\">"
				+ "<Device DeviceType=\"K2Server\" Hostname=\"127.0.0.9\" PrimaryServer=\"False\" />"
				+ "<Device DeviceType=\"K2Server\" Hostname=\"127.0.0.1\" PrimaryServer=\"True\" />"
				+ "<Device DeviceType=\"MediaClient\" Hostname=\"play1\" PrimaryServer=\"False\" />"
				+ "<Device DeviceType=\"RAID\" Hostname=\"10.16.40.21\" PrimaryServer=\"False\" />"
				+ "<Device DeviceType=\"RAID\" Hostname=\"10.16.40.22\" PrimaryServer=\"False\" /></SAN>" }, GetConfiguration("L1"));
			Assert.Contains("GetRAIDConfigFromServer() failed", EventLog());
		}

		[Fact]
		public void UnknownOrMissingSystem_AnswersEmpty()
		{
			// This known system has no Server attribute.
			Known("<System Name=\"Gone\" UniqueId=\"G1\" />");

			// Both an unknown id and a system without a server give an empty line; the log shows
			// the failed fetch, with empty names, and that no node answered for RAID information.
			Assert.Equal(new[] { "", "" }, GetConfiguration("no-such-id", "G1"));
			string log = EventLog();
			Assert.Contains("Failed to retrieve XML from  or ", log);
			Assert.Contains("Unable to locate a responsive K2 for RAID information.", log);
		}
	}
}
