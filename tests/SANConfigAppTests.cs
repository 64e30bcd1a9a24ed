/*
 * Drives the SANConfig WinForms program in this process. Dialogs answers each modal dialog in turn
 * from the message loop that ShowDialog runs. The constructor points the program's static paths at
 * a state folder holding a known-systems file and a Studio A system. Open builds MainForm and
 * shows it while answering its startup dialog. Tests then call the tree's and the nodes' commands
 * directly and check the tree and the files those commands write. Sys, Saved and Page find a
 * system node, reload a saved system and return the page shown for a selected node.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;
	using IxmeZo.Utility.SANConfig.CommonLib;
	using IxmeZo.Utility.SANConfig.SANConfigApp;
	using Xunit;
	using static SANConfigForms;

	/// <summary>
	/// Answers the program's modal dialogs in turn, each step on the top one, from the message loop
	/// that ShowDialog runs.
	/// </summary>
	sealed class Dialogs : IDisposable, IMessageFilter
	{
		/// <summary>
		/// One action per expected dialog, run in order on whichever modal form is on top.
		/// </summary>
		readonly Queue<Action<Form>> steps;
		// A dialog's loop ends only after a message that follows its answer: each step waits for one,
		// and posts one through this control.
		readonly Control wake = new Control();
		/// <summary>
		/// Set when a step runs and cleared by the next message, so one idle pass cannot answer a
		/// dialog again before that dialog has seen its answer.
		/// </summary>
		bool waiting;

		public Dialogs(params Action<Form>[] steps)
		{
			this.steps = new Queue<Action<Form>>(steps);
			// Creating the handle here lets BeginInvoke post to this thread's loop.
			wake.CreateControl();
			Application.AddMessageFilter(this);
			Application.Idle += Idle;
		}

		public bool PreFilterMessage(ref Message m)
		{
			// Any message ends the wait; returning false still lets it be dispatched.
			waiting = false;
			return false;
		}

		void Idle(object sender, EventArgs e)
		{
			Form top = null;
			// The last visible modal form in OpenForms is taken as the top dialog.
			foreach (Form f in Application.OpenForms)
				if (f.Modal && f.Visible)
					top = f;
			if (top == null || steps.Count == 0 || waiting)
				return;
			waiting = true;
			// The empty call posts a message, so the loop wakes to see the DialogResult and the
			// filter clears waiting.
			wake.BeginInvoke(new MethodInvoker(delegate { }));
			try
			{
				steps.Dequeue()(top);
			}
			catch (Exception ex)
			{
				// A failing step keeps its exception, drops the remaining steps, and cancels the
				// dialog so ShowDialog returns; Dispose throws the exception again.
				error = ex;
				steps.Clear();
				top.DialogResult = DialogResult.Cancel;
			}
		}

		Exception error;

		public static void Answer(Form f, DialogResult result)
		{
			// Setting DialogResult on a modal form closes it and ends its ShowDialog.
			f.DialogResult = result;
		}

		public void Dispose()
		{
			Application.Idle -= Idle;
			Application.RemoveMessageFilter(this);
			wake.Dispose();
			// A failed step is reported first; otherwise every step must have been used, so fewer
			// dialogs than expected also fails.
			if (error != null)
				throw new Exception("dialog step failed", error);
			Assert.Empty(steps);
		}
	}

	public class SANConfigAppTests : IDisposable
	{
		const string Guid1 = "11111111-2222-3333-4444-555555555555";
		readonly StateDir state = new StateDir();
		MainForm form;
		SANTreeView tree;

		public SANConfigAppTests()
		{
			Directory.CreateDirectory(state.File("SANConfig"));
			// These statics must be set before MainForm is built, since the form loads the known
			// systems from them.
			Utils.sanConfigFileDir = state.File("SANConfig");
			Utils.sanConfigFile = state.File("SANConfig", "SANConfig.xml");
			Known("<System Name='Studio A' UniqueId='" + Guid1 + "' />");
			// Studio A is a LAN system with one configured server, k2-a1, which holds the K2Db
			// role and file system server priority 0, plus three placeholder devices.
			File.WriteAllText(state.File("SANConfig", "Studio A.xml"),
				"<SAN SANType='LAN' IsRedundant='False' Label='Studio A' CustomSANType='' UniqueId='" + Guid1 + "' LiveProduction='True' MulticastIPBase='192' MulticastPortBase='31820'>" +
				"<Device DeviceType='K2Server' Hostname='k2-a1'><Roles><Role RoleType='K2Db'/></Roles><DeviceConfiguration><FileSystemServerConfiguration FSServerPriority='0'/><FtpServerConfiguration Port='2121' StreamCount='4'/></DeviceConfiguration></Device>" +
				"<Device DeviceType='K2Server' Hostname='[K2 Server2]'/><Device DeviceType='EthernetSwitch' Hostname='[Ethernet Switch1]'/><Device DeviceType='MediaClient' Hostname='[K2 Media Client1]'/></SAN>");
		}

		void Known(string systems)
		{
			File.WriteAllText(Utils.sanConfigFile, "<Settings><KnownSystems>" + systems + "</KnownSystems></Settings>");
		}

		void Open()
		{
			form = new MainForm(new string[0]);
			tree = StateDir.Field<SANTreeView>(form, "sanTreeView");
			// Showing the form raises a single startup dialog, answered with OK.
			using (new Dialogs(f => Dialogs.Answer(f, DialogResult.OK)))
				form.Show();
		}

		SANNode Sys(string name)
		{
			foreach (SANNode node in tree.Nodes)
				if (node.Text == name)
					return node;
			return null;
		}

		XmlDocument Saved(string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(state.File("SANConfig", name + ".xml"));
			return doc;
		}

		T Page<T>(TreeNode node) where T : Control
		{
			tree.SelectedNode = node;
			// The page is the first control of the first control on the tree's current form;
			// selecting the node first makes that form the node's.
			return (T)StateDir.Field<Form>(tree, "currentForm").Controls[0].Controls[0];
		}

		public void Dispose()
		{
			if (form != null)
				form.Dispose();
			state.Dispose();
		}

		[Fact]
		public void Tree_OpensTheKnownSystemsWithTheirDevices()
		{
			Open();
			SANNode san = Sys("Studio A");
			Assert.Single(tree.Nodes);
			// Devices appear in file order, and only k2-a1 counts as configured.
			Assert.Equal(new[] { "k2-a1", "[K2 Server2]", "[Ethernet Switch1]", "[K2 Media Client1]" }, new[] { san.Nodes[0].Text, san.Nodes[1].Text, san.Nodes[2].Text, san.Nodes[3].Text });
			Assert.True(((DeviceNode)san.Nodes[0]).IsConfigured());
			// The next server to configure is selected, with its Configure command.
			Assert.Same(san.Nodes[1], tree.SelectedNode);
			// Only the first command is checked, and it must be Configure.
			foreach (SANTreeNodeCommand command in ((DeviceNode)san.Nodes[1]).Commands)
			{
				Assert.Equal("Configure", command.DisplayName);
				break;
			}
			Assert.Equal(2, san.Nodes[0].Nodes.Count);
		}

		[Fact]
		public void Tree_DropsASystemWhoseFileIsGoneSkipsAnUnreadableOneAndTakesTheFilesId()
		{
			// The Studio A entry carries a wrong id, Broken's file cannot be parsed, and Gone has
			// no file.
			Known("<System Name='Studio A' UniqueId='other' /><System Name='Broken' UniqueId='y' /><System Name='Gone' UniqueId='x' />");
			File.WriteAllText(state.File("SANConfig", "Broken.xml"), "<SAN Label='Broken'");
			form = new MainForm(new string[0]);
			tree = StateDir.Field<SANTreeView>(form, "sanTreeView");
			// Loading raises four dialogs in all, each answered with OK.
			using (new Dialogs(f => Dialogs.Answer(f, DialogResult.OK), f => Dialogs.Answer(f, DialogResult.OK), f => Dialogs.Answer(f, DialogResult.OK), f => Dialogs.Answer(f, DialogResult.OK)))
				form.Show();
			// Only Studio A loads; Gone is removed from the known systems, and Studio A's entry
			// takes Guid1 from its file.
			Assert.Single(tree.Nodes);
			string known = File.ReadAllText(Utils.sanConfigFile);
			Assert.DoesNotContain("Gone", known);
			Assert.Contains(Guid1, known);
		}

		[Fact]
		public void NewSystemWizard_SavesTheSystemWithTheChosenDevices()
		{
			Open();
			// The wizard's steps are: page one names the system and picks the type at index 2,
			// which the saved file shows as LAN; page two adds the device type at index 2; then
			// Finish. The saved file then has two K2Servers, one switch and one named media
			// client.
			using (new Dialogs(
				f => { StateDir.Field<TextBox>(Wizard<CreateSANPg1>(f), "nameBox").Text = "News"; StateDir.Field<ComboBox>(Wizard<CreateSANPg1>(f), "typeBox").SelectedIndex = 2; Click(f, "nextBtn_Click"); },
				f => { CreateSANPg2 pg2 = Wizard<CreateSANPg2>(f); StateDir.Field<ListView>(pg2, "typeslistView").Items[2].Selected = true; StateDir.Call(pg2, "selectDevice_Click", pg2, EventArgs.Empty); Click(f, "nextBtn_Click"); },
				f => Click(f, "finishBtn_Click")))
				tree.CreateSAN();
			Assert.NotNull(Sys("News"));
			XmlDocument doc = Saved("News");
			Assert.Equal("LAN", doc.DocumentElement.GetAttribute("SANType"));
			Assert.Equal(2, doc.SelectNodes("/SAN/Device[@DeviceType='K2Server']").Count);
			Assert.Equal(1, doc.SelectNodes("/SAN/Device[@DeviceType='EthernetSwitch']").Count);
			Assert.Equal("[K2 Media Client1]", ((XmlElement)doc.SelectSingleNode("/SAN/Device[@DeviceType='MediaClient']")).GetAttribute("Hostname"));
			Assert.Contains("Name=\"News\"", File.ReadAllText(Utils.sanConfigFile));
		}

		[Fact]
		public void SystemCommands_AddRenameReportAndRemove()
		{
			Open();
			SANNode san = Sys("Studio A");
			// Both dialogs raised by the add are answered with OK.
			using (new Dialogs(f => Dialogs.Answer(f, DialogResult.OK), f => Dialogs.Answer(f, DialogResult.OK)))
				san.AddDevice();
			// Level 3 takes two servers and no more; the refusal leaves the system as it was.
			Assert.Equal(4, san.Nodes.Count);
			// A MacClient is accepted and takes the placeholder name [MacClient1].
			using (new Dialogs(f => { StateDir.Field<ComboBox>(f, "typeBox").SelectedItem = DeviceTypeEnum.MacClient; Dialogs.Answer(f, DialogResult.OK); }))
				san.AddDevice();
			Assert.Equal("[MacClient1]", san.Nodes[4].Text);
			// The server still to configure, chosen again after the add, holds each handler once.
			foreach (string handler in new[] { "onComplete", "onRemoved" })
				Assert.Single(StateDir.Field<Delegate>(san.Nodes[1], handler).GetInvocationList());

			// Renaming moves the saved file and updates its Label.
			using (new Dialogs(f => { StateDir.Field<TextBox>(f, "nameBox").Text = "Studio B"; Dialogs.Answer(f, DialogResult.OK); }))
				san.RenameSAN();
			Assert.Equal("Studio B", san.Text);
			Assert.False(File.Exists(state.File("SANConfig", "Studio A.xml")));
			Assert.Equal("Studio B", Saved("Studio B").DocumentElement.GetAttribute("Label"));

			string cwd = Environment.CurrentDirectory;
			try
			{
				// The launchers run in the state folder, with its PATH and STUBS_STATE_DIR set, so
				// the launched programs log their arguments there. The report is written next to
				// the copied stylesheet, and the working directory is restored in finally.
				Environment.CurrentDirectory = state.Path_;
				File.Copy(Path.Combine(StateDir.Out, "PortAssignments.xsl"), state.File("PortAssignments.xsl"));
				Environment.SetEnvironmentVariable("STUBS_STATE_DIR", state.Path_);
				Environment.SetEnvironmentVariable("PATH", state.Env["PATH"]);
				san.PortAssignments();
				san.LaunchStorageMgr();
				san.LaunchDbServerDisplay();
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
			}
			string html = File.ReadAllText(state.File("PortAssignments.html"));
			Assert.Contains("<td>[MacClient1]</td><td>MacClient</td>", html);
			// Launched programs start on their own, so each log is polled for up to 50 × 100 ms.
			for (int i = 0; i < 50 && state.Log("IExplore.log") == string.Empty; i++)
				System.Threading.Thread.Sleep(100);
			// The browser is given the path of the generated report.
			Assert.Equal(state.File("PortAssignments.html") + "\n", state.Log("IExplore.log"));
			// The primary file system server and the database server, k2-a1 both.
			for (int i = 0; i < 50 && (state.Log("StorageUtility.log") == string.Empty || state.Log("ServerControlPanel.log") == string.Empty); i++)
				System.Threading.Thread.Sleep(100);
			Assert.Equal(new[] { "k2-a1\n", "k2-a1\n" }, new[] { state.Log("StorageUtility.log"), state.Log("ServerControlPanel.log") });

			// Saved on a configured server (k2-a1 is primary), so removal asks once.
			using (new Dialogs(f => Dialogs.Answer(f, DialogResult.Yes)))
				san.RemoveSAN();
			// After the removal, the tree is empty, the saved file is deleted and the known
			// systems no longer mention the system.
			Assert.Empty(tree.Nodes);
			Assert.False(File.Exists(state.File("SANConfig", "Studio B.xml")));
			Assert.DoesNotContain("Studio", File.ReadAllText(Utils.sanConfigFile));
		}

		[Fact]
		public void SummaryPage_DescribesTheSystemAndCountsItsClients()
		{
			Open();
			SANNode san = Sys("Studio A");
			Control summary = Page<Control>(san);
			// Of Studio A's devices, only the MediaClient is counted as a client.
			Assert.Equal("Level 3 Non redundant K2 system", StateDir.Field<Label>(summary, "descriptiveText").Text);
			Assert.Equal("1", StateDir.Field<Label>(summary, "clientCount").Text);
		}

		[Fact]
		public void SaveAndImport_SiteConfigBecomesASavedSystem()
		{
			Open();
			// Saving writes the system's primary server, k2-a1, into the known-systems entry.
			tree.SaveSANConfiguration();
			Assert.Contains("Server=\"k2-a1\"", File.ReadAllText(Utils.sanConfigFile));

			// The site has a K2Server with a K2DbServer role, a GigE switch, a Summit client and a
			// Workstation.
			File.WriteAllText(state.File("SD.xml"),
				"<sd:SystemDescription xmlns:sd='urn:ProductFrame.IxmeZo.com:SystemDescription-1.0' xmlns:s='urn:ProductFrame.IxmeZo.com:Site-1.0' xmlns:g='urn:ProductFrame.IxmeZo.com:Group-1.0' xmlns:d='urn:ProductFrame.IxmeZo.com:Device-1.0' xmlns:p='urn:ProductFrame.IxmeZo.com:PluginDataContainer-1.0'>" +
				"<sd:Sites><sd:Site><s:Name>Plant</s:Name><s:Guid>g-1</s:Guid><s:Groups><g:Group>" +
				"<g:Device><d:Hostname>k2-p1</d:Hostname><d:DeviceType Id='K2Server'/><d:RoleContainers><d:RoleContainer><p:TypeReference Id='K2DbServer'/></d:RoleContainer></d:RoleContainers></g:Device>" +
				"<g:Device><d:Hostname>sw-p1</d:Hostname><d:DeviceType Id='GigESwitch'/></g:Device>" +
				"<g:Device><d:Hostname>s-p1</d:Hostname><d:DeviceType Id='K2SummitSanClient'/></g:Device>" +
				"<g:Device><d:Hostname>pc-p1</d:Hostname><d:DeviceType Id='Workstation'/></g:Device>" +
				"</g:Group></s:Groups></sd:Site></sd:Sites></sd:SystemDescription>");
			// The type at index 11 is saved as SiteDesign_KDS.
			using (new Dialogs(f => { StateDir.Field<ComboBox>(f, "typeBox").SelectedIndex = 11; Dialogs.Answer(f, DialogResult.OK); }))
				tree.ImportSiteConfig(state.File("SD.xml"));
			XmlDocument doc = Saved("Plant");
			Assert.Equal("SiteDesign_KDS", doc.DocumentElement.GetAttribute("SANType"));
			Assert.Equal("g-1", doc.DocumentElement.GetAttribute("UniqueId"));
			// The import maps GigESwitch to EthernetSwitch, K2SummitSanClient to SummitSCSIClient
			// and the K2DbServer role to K2Db. It drops the Workstation, and it names and
			// identifies the system after the site's Name and Guid.
			Assert.Equal(new[] { "K2Server", "EthernetSwitch", "SummitSCSIClient" }, Array.ConvertAll(new[] { 0, 1, 2 }, i => ((XmlElement)doc.SelectNodes("/SAN/Device")[i]).GetAttribute("DeviceType")));
			Assert.Equal(3, doc.SelectNodes("/SAN/Device").Count);
			Assert.NotNull(doc.SelectSingleNode("/SAN/Device[@Hostname='k2-p1']/Roles/Role[@RoleType='K2Db']"));
			Assert.Equal(3, Sys("Plant").Nodes.Count);
		}

		[Fact]
		public void Rename_RefusesNamesThatCannotBeSavedAndAFailedWriteChangesNothing()
		{
			Open();
			SANNode san = Sys("Studio A");
			string known = File.ReadAllText(Utils.sanConfigFile);
			// Empty and unusable names are refused in the dialog, which stays open until Cancel.
			using (new Dialogs(
				f => { StateDir.Field<TextBox>(f, "nameBox").Text = " "; Dialogs.Answer(f, DialogResult.OK); },
				f => Dialogs.Answer(f, DialogResult.OK),
				f => { StateDir.Field<TextBox>(f, "nameBox").Text = "Quay/West"; Dialogs.Answer(f, DialogResult.OK); },
				f => Dialogs.Answer(f, DialogResult.OK),
				f => Dialogs.Answer(f, DialogResult.Cancel)))
				san.RenameSAN();
			// A name whose file cannot be written fails before the known-systems entry changes.
			Directory.CreateDirectory(state.File("SANConfig", "Studio B.xml"));
			// A folder named Studio B.xml makes the file write fail, and the second OK dismisses
			// the error dialog.
			using (new Dialogs(f => { StateDir.Field<TextBox>(f, "nameBox").Text = "Studio B"; Dialogs.Answer(f, DialogResult.OK); }, f => Dialogs.Answer(f, DialogResult.OK)))
				san.RenameSAN();
			// The name, the known systems and the saved Studio A file are all unchanged.
			Assert.Equal("Studio A", san.Text);
			Assert.Equal(known, File.ReadAllText(Utils.sanConfigFile));
			Assert.Equal("Studio A", Saved("Studio A").DocumentElement.GetAttribute("Label"));
		}
	}
}
