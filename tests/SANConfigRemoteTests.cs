namespace IxmeZo.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;
	using IxmeZo.Utility.SANConfig.CommonLib;
	using IxmeZo.Utility.SANConfig.SANConfigApp;
	using Xunit;
	using static SANConfigForms;

	/// <summary>
	/// SANConfigApp's remote jobs against K2 node stand-ins (out/K2Node.exe) on a free loopback port:
	/// the sample node (stubs/K2Node/sample) at 127.0.0.1 and, where a Mac client is needed, an empty
	/// one at 127.0.0.2.
	/// </summary>
	public class SANConfigRemoteTests : IDisposable
	{
		/// <summary>
		/// UniqueId given to the known "Studio N" entry in the tree-load tests, so the app loads it
		/// from the settings file instead of retrieving it.
		/// </summary>
		const string StudioN = "6f1d2c3e-9a41-4b7e-8d55-2f0c1a7b9e10";
		readonly StateDir state = new StateDir();
		/// <summary>
		/// Every node process and app started by a test, so Dispose can end them even when an
		/// assertion fails midway.
		/// </summary>
		readonly List<Process> nodes = new List<Process>();
		readonly List<MainForm> apps = new List<MainForm>();
		readonly int port;

		public SANConfigRemoteTests()
		{
			// sanConfigPort and the Utils paths are static, so each test instance sets them before
			// any MainForm is created.
			port = StateDir.FreePorts(1)[0];
			MainForm.sanConfigPort = port;
			Utils.sanConfigFileDir = state.File("SANConfig");
			Utils.sanConfigFile = state.File("SANConfig", "SANConfig.xml");
			Directory.CreateDirectory(Utils.sanConfigFileDir);
			// Must follow the directory creation, since it writes SANConfig.xml there; with no
			// systems listed the first app opens with an empty tree.
			Known("");
			Directory.CreateDirectory(state.File("K2Node", "127.0.0.1"));
			foreach (string f in Directory.GetFiles(Path.Combine(StateDir.Repo, "stubs", "K2Node", "sample")))
				File.Copy(f, state.File("K2Node", "127.0.0.1", Path.GetFileName(f)));
			// Started only after the sample files are copied in.
			Node("127.0.0.1");
		}

		public void Dispose()
		{
			// Apps are disposed while their nodes still run; each node is then killed and awaited,
			// so it has exited before the state directory is disposed.
			foreach (MainForm app in apps)
				app.Dispose();
			foreach (Process node in nodes)
			{
				node.Kill();
				node.WaitForExit();
				node.Dispose();
			}
			state.Dispose();
		}

		void Node(string address)
		{
			// Arguments are the shared port and the address to bind; the executable path is quoted
			// in case it contains spaces.
			Process node = state.Start("mono", "\"" + Path.Combine(StateDir.Out, "K2Node.exe") + "\" " + port + " " + address);
			nodes.Add(node);
			// Blocks on the node's first output line, so no test connects before the node has
			// printed its banner.
			Assert.StartsWith("K2 node at", node.StandardOutput.ReadLine());
		}

		void Known(string systems)
		{
			// Overwrites the whole settings file; systems is raw XML placed inside KnownSystems,
			// so callers pass System elements with single-quoted attributes.
			File.WriteAllText(Utils.sanConfigFile, "<Settings><KnownSystems>" + systems + "</KnownSystems></Settings>");
		}

		/// <summary>
		/// Reloads node.xml on every call, so it sees the node's latest write. The XmlElement
		/// indexer returns null when the section is missing, which tests use to check a released
		/// lock or a purged role.
		/// </summary>
		XmlElement NodeState(string section, string address = "127.0.0.1")
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(state.File("K2Node", address, "node.xml"));
			return doc.DocumentElement[section];
		}

		static void Answer(Form f, DialogResult result)
		{
			Dialogs.Answer(f, result);
		}

		static Action<Form> Message(List<string> shown, DialogResult result = DialogResult.OK)
		{
			// Records the box text from its private msgbox_text field before closing it with the
			// chosen result, OK unless given.
			return f => { shown.Add(StateDir.Field<string>(f, "msgbox_text")); Answer(f, result); };
		}

		/// <summary>
		/// The first dialog step always fills the login box; the more steps answer whatever dialogs
		/// open while Show loads the known systems. The Dialogs scope ends when Show returns, so
		/// later dialogs need their own scope.
		/// </summary>
		SANTreeView App(string password = "adminK2", params Action<Form>[] more)
		{
			MainForm app = new MainForm(new string[0]);
			apps.Add(app);
			List<Action<Form>> steps = new List<Action<Form>> { f =>
			{
				StateDir.Field<TextBox>(f, "userBox").Text = "Administrator";
				StateDir.Field<TextBox>(f, "passwordBox").Text = password;
				StateDir.Field<TextBox>(f, "domainBox").Text = "K2";
				Answer(f, DialogResult.OK);
			} };
			steps.AddRange(more);
			using (new Dialogs(steps.ToArray()))
				app.Show();
			return StateDir.Field<SANTreeView>(app, "sanTreeView");
		}

		static SANNode Retrieve(SANTreeView tree)
		{
			using (new Dialogs(f => { StateDir.Field<TextBox>(f, "serverBox").Text = "127.0.0.1"; Answer(f, DialogResult.OK); }))
				tree.ConnectSAN();
			return (SANNode)tree.Nodes[tree.Nodes.Count - 1];
		}

		static T Page<T>(SANTreeView tree, TreeNode node) where T : Control
		{
			// Assigning the already-selected node raises no selection change, so the tree first
			// moves to the parent to make it build the page again.
			if (tree.SelectedNode == node)
				tree.SelectedNode = node.Parent;
			tree.SelectedNode = node;
			// The page control sits two levels inside the tree's current form.
			return (T)StateDir.Field<Form>(tree, "currentForm").Controls[0].Controls[0];
		}

		static TreeNode PageNode(TreeNode device, string name)
		{
			foreach (TreeNode page in device.Nodes)
				if (page.Text == name)
					return page;
			// Carries the missing page name, so a renamed page fails with that name.
			throw new InvalidOperationException(name);
		}

		[Fact]
		public void RetrieveConfiguration_LocksTheSystemRenewsTheLockAndReleasesItOnClose()
		{
			SANTreeView tree = App();
			SANNode san = Retrieve(tree);
			Assert.Equal("Studio N", san.Text);
			Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, new[] { san.Nodes[0].Text, san.Nodes[1].Text });
			Assert.True(san.sanDesc.SanLock.IsSanLocked);
			// The Gateway section is the node's lock record; Holder is the locking machine.
			Assert.Equal(Environment.MachineName, NodeState("Gateway").GetAttribute("Holder"));
			Assert.Contains("Server=\"127.0.0.1\"", File.ReadAllText(Utils.sanConfigFile));
			Assert.True(File.Exists(state.File("SANConfig", "Studio N.xml")));

			// Renewed every 5 seconds for 10 more.
			DateTime first = DateTime.Parse(NodeState("Gateway").GetAttribute("Expires"));
			DateTime lease = first;
			// Polls every 100 ms for at most 8 s until Expires has moved 3 s past its first value.
			// If the first read is T, the loop stops at the first read of at least T+3, and the
			// range accepts up to T+7.
			for (int i = 0; i < 80 && lease < first.AddSeconds(3); i++)
			{
				System.Threading.Thread.Sleep(100);
				lease = DateTime.Parse(NodeState("Gateway").GetAttribute("Expires"));
			}
			Assert.InRange(lease, first.AddSeconds(3), first.AddSeconds(7));

			// Closing the app releases the lock, which removes the whole Gateway section.
			apps[0].Close();
			Assert.Null(NodeState("Gateway"));
		}

		[Fact]
		public void TreeLoad_TakesTheLockOfAKnownRemoteSystemAndRefusesASecondApp()
		{
			// A known system with a Server attribute is locked during tree load, with no Retrieve.
			Known("<System Name='Studio N' UniqueId='" + StudioN + "' Server='127.0.0.1' />");
			SANTreeView first = App();
			Assert.Equal("Studio N", first.Nodes[0].Text);
			Assert.True(((SANNode)first.Nodes[0]).sanDesc.SanLock.IsSanLocked);

			List<string> shown = new List<string>();
			// Both apps run on the same machine, so the refusal names this machine as the holder,
			// and the second app's node stays unlocked.
			SANTreeView second = App("adminK2", Message(shown));
			Assert.Equal(new[] { "The K2 system is already being configured by '" + Environment.MachineName + "'." }, shown);
			Assert.False(((SANNode)second.Nodes[0]).sanDesc.SanLock.IsSanLocked);
			// Closing the refused app leaves the first app's lock in place; only closing the
			// holder removes it.
			apps[1].Close();
			Assert.NotNull(NodeState("Gateway"));
			apps[0].Close();
			Assert.Null(NodeState("Gateway"));
		}

		[Fact]
		public void TreeLoad_RefusesTheLockToAnotherAccountAndNamesANodeThatDoesNotAnswer()
		{
			Known("<System Name='Studio N' UniqueId='" + StudioN + "' Server='127.0.0.1' /><System Name='Gone' UniqueId='x' Server='127.0.0.3' />");
			List<string> shown = new List<string>();
			SANTreeView tree = App("wrong", Message(shown), Message(shown), Message(shown));
			Assert.StartsWith("You do not have sufficient privileges to configure the K2 system located on '127.0.0.1'.", shown[0]);
			Assert.Equal("The K2 '127.0.0.3' is not responding. This K2 system cannot be loaded. Check network connectivity to this device.", shown[1]);
			Assert.Null(NodeState("Gateway"));
			Assert.Single(tree.Nodes);
			Assert.DoesNotContain("Gone", File.ReadAllText(Utils.sanConfigFile));
		}

		[Fact]
		public void NetworkPage_ModifiesAnAdapterOnTheNodeAndInTheSystemXml()
		{
			SANTreeView tree = App();
			SANNode san = Retrieve(tree);
			ServerNetworkConfigPg page = Page<ServerNetworkConfigPg>(tree, PageNode(san.Nodes[0], "NetworkConfiguration"));
			ListView ports = StateDir.Field<ListView>(page, "portList");
			// Rows follow the node's adapters, with the control port first.
			Assert.Equal(new[] { "Control", "Ethernet 2", "Ethernet 3" }, new[] { ports.Items[0].Text, ports.Items[1].Text, ports.Items[2].Text });

			List<string> shown = new List<string>();
			// The control row is refused before any edit dialog opens, so this click consumes one
			// message step.
			ports.Items[0].Selected = true;
			using (new Dialogs(Message(shown)))
				Click(page, "modifyBtn_Click");
			Assert.StartsWith("You cannot modify the control Ethernet port", shown[0]);

			ports.Items[0].Selected = false;
			ports.Items[1].Selected = true;
			// Each later edit opens the address dialog, a Yes confirmation and a result box,
			// adding two messages. This one, with an octet above 255, adds shown[1] and shown[2];
			// the valid address adds shown[3] and shown[4]; DHCP adds shown[5] and shown[6].
			using (new Dialogs(f => { StateDir.Field<TextBox>(f, "ipBox").Text = "10.16.41.300"; Answer(f, DialogResult.OK); }, Message(shown, DialogResult.Yes), Message(shown)))
				Click(page, "modifyBtn_Click");
			Assert.Equal("Network configuration could not be modified. Try changing this configuration manually on the device.", shown[2]);
			using (new Dialogs(f => { StateDir.Field<TextBox>(f, "ipBox").Text = "10.16.41.50"; Answer(f, DialogResult.OK); }, Message(shown, DialogResult.Yes), Message(shown)))
				Click(page, "modifyBtn_Click");
			Assert.Equal("Network configuration successfully modified.", shown[4]);
			Assert.Equal("10.16.41.50", ports.Items[1].SubItems[3].Text);
			// The second adapter in the node's section matches list row 1; SubItems[3] is its
			// address column.
			Assert.Equal("10.16.41.50", ((XmlElement)NodeState("NetworkConfiguration").ChildNodes[1]).GetAttribute("IPAddress"));
			using (new Dialogs(f => { StateDir.Field<CheckBox>(f, "dhcpBox").Checked = true; Answer(f, DialogResult.OK); }, Message(shown, DialogResult.Yes), Message(shown)))
				Click(page, "modifyBtn_Click");
			Assert.Equal(new[] { "Confirm if you would like this port to be DHCP enabled.", "Network configuration successfully modified." }, shown.GetRange(5, 2));
			Assert.Equal("Yes", ports.Items[1].SubItems[1].Text);

			// Selects the system node before reading sanDesc's document; the check below expects
			// both edits to be there.
			tree.SelectedNode = san;
			XmlElement adapter = (XmlElement)san.sanDesc.SANConfigXmlDoc.SelectSingleNode("/SAN/Device[@Hostname='127.0.0.1']/DeviceConfiguration/NetworkConfiguration/NetworkAdapter[@Label='en1']");
			Assert.Equal(new[] { "10.16.41.50", "True" }, new[] { adapter.GetAttribute("IPAddress"), adapter.GetAttribute("DHCPEnabled") });
		}

		[Fact]
		public void ServerWizard_SavesTheRolesAndReadsSoftwareAndAdaptersFromTheNode()
		{
			// The known entry has no Server, and its only device has a placeholder hostname, so
			// Configure opens the device wizard.
			Known("<System Name='Plant' UniqueId='p-1' />");
			File.WriteAllText(state.File("SANConfig", "Plant.xml"), "<SAN SANType='LAN' IsRedundant='False' Label='Plant' CustomSANType='' UniqueId='p-1'><Device DeviceType='K2Server' Hostname='[K2 Server1]' /></SAN>");
			SANTreeView tree = App();
			DeviceNode server = (DeviceNode)tree.Nodes[0].Nodes[0];
			List<string> shown = new List<string>();
			string software = null;
			Action<Form> roles = f =>
			{
				ServerRolesPg pg = Wizard<ServerRolesPg>(f);
				StateDir.Field<TextBox>(pg, "hostnameBox").Text = "127.0.0.1";
				StateDir.Field<CheckBox[]>(pg, "roleBoxes")[0].Checked = true;
				StateDir.Field<CheckBox[]>(pg, "roleBoxes")[3].Checked = true;
				Click(f, "nextBtn_Click");
			};
			using (new Dialogs(
				f => { StateDir.Field<TextBox>(Wizard<ServerRolesPg>(f), "hostnameBox").Text = "127.0.0.3"; Click(f, "nextBtn_Click"); },
				Message(shown),
				roles,
				f => { software = StateDir.Field<TextBox>(Wizard<ServerSwConfigPg>(f), "swConfigBox").Text; Click(f, "nextBtn_Click"); },
				f => { Assert.Equal(3, StateDir.Field<ListView>(Wizard<ServerNetworkConfigPg>(f), "portList").Items.Count); Click(f, "nextBtn_Click"); }))
				server.Configure();
			// The one failure message shows the wizard continued with the retried hostname.
			Assert.Equal(new[] { "The roles could not be saved on 127.0.0.3. Check that the server is running and reachable." }, shown);
			Assert.Contains("K2 System Software", software);

			XmlElement roleState = NodeState("SANServer");
			Assert.Equal(new[] { "True", "False", "True" }, new[] { roleState.GetAttribute("DbServer"), roleState.GetAttribute("FsServer"), roleState.GetAttribute("FtpServer") });
			XmlDocument saved = new XmlDocument();
			saved.Load(state.File("SANConfig", "Plant.xml"));
			// The saved device now carries the hostname typed in the wizard, with roles, software
			// and adapters read from the node.
			XmlElement device = (XmlElement)saved.SelectSingleNode("/SAN/Device[@Hostname='127.0.0.1']");
			Assert.Equal(2, device.SelectNodes("Roles/Role").Count);
			Assert.Equal(3, device.SelectNodes("DeviceConfiguration/SoftwareConfiguration/Package").Count);
			Assert.Equal("10.16.41.11", ((XmlElement)device.SelectSingleNode("DeviceConfiguration/NetworkConfiguration/NetworkAdapter[@Label='en1']")).GetAttribute("IPAddress"));
			Assert.NotNull(device.SelectSingleNode("DeviceConfiguration/FtpServerConfiguration"));
		}

		[Fact]
		public void SettingsPages_ApplyFtpFileSystemFailoverAndCifsOnTheNode()
		{
			SANTreeView tree = App();
			SANNode san = Retrieve(tree);
			TreeNode server = san.Nodes[0];

			FtpServerPg ftp = Page<FtpServerPg>(tree, PageNode(server, "FtpServerConfiguration"));
			StateDir.Field<NumericUpDown>(ftp, "portBox").Value = 2121;
			StateDir.Field<NumericUpDown>(ftp, "streamBox").Value = 8;
			StateDir.Field<CheckBox>(ftp, "overwriteBox").Checked = true;
			// The FTP settings are sent to the node; the test then checks the three values it
			// holds.
			Click(ftp, "applyBtn_Click");
			XmlElement ftpState = NodeState("FtpServer");
			Assert.Equal(new[] { "2121", "8", "1" }, new[] { ftpState.GetAttribute("Port"), ftpState.GetAttribute("StreamCount"), ftpState.GetAttribute("Overwrite") });
			// The node holds Overwrite as "1", while the system XML keeps only port and stream
			// count.
			Assert.Contains("<FtpServerConfiguration Port=\"2121\" StreamCount=\"8\" />", File.ReadAllText(state.File("SANConfig", "Studio N.xml")));

			FSServerPg fs = Page<FSServerPg>(tree, PageNode(server, "FileSystemServerConfiguration"));
			List<string> shown = new List<string>();
			StateDir.Field<TextBox>(fs, "switchBox").Text = "switch-a";
			// "switch-a" produces a failure message and no failover record on the node.
			using (new Dialogs(Message(shown)))
				Click(fs, "applyBtn_Click");
			Assert.Equal(new[] { "The file system server settings could not be applied on 127.0.0.1." }, shown);
			Assert.Null(NodeState("FailoverMonitor"));
			StateDir.Field<ComboBox>(fs, "priorityBox").SelectedIndex = 1;
			StateDir.Field<TextBox>(fs, "switchBox").Text = "10.16.40.1";
			Click(fs, "applyBtn_Click");
			// Priority index 1 shows up on the node as "2".
			Assert.Equal("2", NodeState("FileSystemServer").GetAttribute("Priority"));
			Assert.Equal("10.16.40.1", NodeState("FailoverMonitor").GetAttribute("SwitchAddress"));

			CIFSClientPg cifs = Page<CIFSClientPg>(tree, PageNode(server, "ThirdPartyCIFSConfiguration"));
			StateDir.Field<CheckBox>(cifs, "enabledBox").Checked = true;
			Click(cifs, "applyBtn_Click");
			Assert.Equal("True", NodeState("FSClient").GetAttribute("Enabled"));
		}

		[Fact]
		public void StatePages_ApplyTheDatabaseAndConfigureBridgeAndLanGatewayFromTheFileSystem()
		{
			SANTreeView tree = App();
			SANNode san = Retrieve(tree);
			TreeNode server = san.Nodes[0];

			DbConfigPg db = Page<DbConfigPg>(tree, PageNode(server, "DatabaseServerConfiguration"));
			StateDir.Field<CheckBox>(db, "enabledBox").Checked = false;
			Click(db, "applyBtn_Click");
			Assert.Equal("False", NodeState("DbServer").GetAttribute("Enabled"));

			BridgePg bridge = Page<BridgePg>(tree, PageNode(server, "iSCSIBridgeConfiguration"));
			// Bridge apply opens one dialog, answered OK, before the node records the media
			// drives.
			using (new Dialogs(f => Answer(f, DialogResult.OK)))
				Click(bridge, "applyBtn_Click");
			Assert.Equal("CvfsDisk0 CvfsDisk1", NodeState("Bridge").GetAttribute("MediaDrives"));

			LANGatewayPg gateway = Page<LANGatewayPg>(tree, PageNode(server, "LANGatewayConfiguration"));
			Click(gateway, "applyBtn_Click");
			// The gateway section is filled from the file system server section, so their texts
			// must be equal.
			Assert.Equal(NodeState("FileSystemServer").InnerText, NodeState("LANGateway").InnerText);
		}

		[Fact]
		public void ServerCommands_ShutdownRebootAndPurgeOnRemoval()
		{
			SANTreeView tree = App();
			SANNode san = Retrieve(tree);
			DeviceNode server = (DeviceNode)san.Nodes[0];
			SANServer device = StateDir.Field<SANServer>(server, "device");
			List<string> shown = new List<string>();
			// Declining the confirmation sends nothing, which the two-line power.log proves.
			using (new Dialogs(Message(shown, DialogResult.No)))
				device.ShutdownDevice();
			// Each command takes a Yes confirmation and a result box, so shutdown fills shown[1]
			// and shown[2] and reboot fills shown[3] and shown[4].
			using (new Dialogs(Message(shown, DialogResult.Yes), Message(shown), Message(shown, DialogResult.Yes), Message(shown)))
			{
				device.ShutdownDevice();
				device.RebootDevice();
			}
			Assert.Equal("Shutdown initiated successfully.", shown[2]);
			Assert.StartsWith("Reboot initiated successfully.", shown[4]);
			Assert.Equal("Shutdown\nReboot\n", state.Log(Path.Combine("K2Node", "127.0.0.1", "power.log")));

			using (new Dialogs(f => Answer(f, DialogResult.Yes)))
				server.RemoveDevice();
			foreach (string purged in new[] { "SANServer", "FileSystemServer", "FtpServer" })
				Assert.Null(NodeState(purged));
			Assert.NotNull(NodeState("DbServer"));
			Assert.Null(san.sanDesc.SANConfigXmlDoc.SelectSingleNode("/SAN/Device[@Hostname='127.0.0.1']"));
		}

		[Fact]
		public void SummaryPage_AppliesTheMulticastBaseToMacClientsOnce()
		{
			Node("127.0.0.2");
			SANTreeView tree = App();
			SANNode san = Retrieve(tree);
			// Selecting the system node itself shows the summary page.
			Control summary = Page<Control>(tree, san);
			StateDir.Field<NumericUpDown>(summary, "ipBaseBox").Value = 200;
			List<string> shown = new List<string>();
			using (new Dialogs(Message(shown, DialogResult.Yes)))
				Click(summary, "baseButton_Click");
			Assert.Equal("The following Summits will have their proxy configuration information set and automatically rebooted. Do you want to continue?\n127.0.0.2", shown[0]);
			Assert.Equal(new[] { "200", "31820" }, new[] { NodeState("MxServer", "127.0.0.2").GetAttribute("IPAddressStart"), NodeState("MxServer", "127.0.0.2").GetAttribute("UDPPortStart") });
			Assert.Equal("Reboot\n", state.Log(Path.Combine("K2Node", "127.0.0.2", "power.log")));
			Assert.Equal("200", san.sanDesc.SANConfigXmlDoc.DocumentElement.GetAttribute("MulticastIPBase"));

			using (new Dialogs(Message(shown), Message(shown)))
				Click(summary, "baseButton_Click");
			Assert.StartsWith("The following Summit clients are already set to the correct configuration", shown[1]);
			Assert.Equal("There are no Summits connected to the system that need to be configured.", shown[2]);
			Assert.Equal("Reboot\n", state.Log(Path.Combine("K2Node", "127.0.0.2", "power.log")));
		}
	}
}
