/*
 * Drives the FBWF Manager form on a shown window, reaching its private controls and handlers by
 * name. Answers runs a timer during each modal loop that records message box captions and fills
 * the Add Monitored Key dialog. Each test seeds fbwf.xml with a current and a next session, and
 * the monitored keys in the registry. It then checks what the form wrote back to fbwf.xml,
 * fbwf.log, the MonitoredKeys registry key and the XPEmbedded event log. Settings apply to the
 * next session, while commits and restart prompts depend on the current one.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using System.Xml;
	using FBWFMgrUtil;
	using Microsoft.Win32;
	using Xunit;

	public class FBWFMgrTests
	{
		/// <summary>
		/// Each monitored key is a numbered subkey of this key.
		/// </summary>
		const string MonitoredKeys = @"SYSTEM\CurrentControlSet\Services\RegFilter\Parameters\MonitoredKeys";

		/// <summary>Answers each message box (recording its caption) and fills the Add Monitored Key dialog while a modal loop runs.</summary>
		sealed class Answers : IDisposable
		{
			/// <summary>
			/// A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal
			/// loop of a message box or dialog.
			/// </summary>
			readonly Timer timer = new Timer { Interval = 50 };
			/// <summary>
			/// Each form is answered only once. Any other form is dropped from seen again so later
			/// ticks look at it afresh.
			/// </summary>
			readonly HashSet<Form> seen = new HashSet<Form>();
			public readonly List<string> Captions = new List<string>();

			public Answers(DialogResult answer, Action<Form> addKey = null)
			{
				timer.Tick += delegate
				{
					// The list is copied because closing a form changes OpenForms while it is
					// being walked.
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					{
						if (!seen.Add(f)) continue;
						// Message boxes are recognised by type name, since their class is not
						// public.
						if (f.GetType().Name == "MessageBoxForm")
						{
							Captions.Add(f.Text);
							// Setting DialogResult ends the modal loop with that answer.
							f.DialogResult = answer;
						}
						else if (f is AddRegistryKeyForm)
						{
							// addKey must be supplied wherever the Add Monitored Key dialog can
							// open.
							addKey(f);
							f.DialogResult = DialogResult.OK;
						}
						else seen.Remove(f);
					}
				};
				timer.Start();
			}

			public void Dispose()
			{
				timer.Dispose();
			}
		}

		static string Session(string name, bool filter, bool protect, params string[] excludes)
		{
			// Writes one volume with drive "/" and the given excludes; booleans are written as
			// lowercase "true" or "false".
			string x = string.Format("<Session SessionName=\"{0}\" FilterEnabled=\"{1}\" CompressionEnabled=\"false\" CachePreAllocationEnabled=\"false\">" +
				"<FBWFVolume DriveLetter=\"/\" VolumeName=\"\\Device\\HarddiskVolume1\" Protected=\"{2}\">", name, filter ? "true" : "false", protect ? "true" : "false");
			foreach (string e in excludes)
				x += "<Excludes Path=\"" + e + "\" />";
			return x + "</FBWFVolume></Session>";
		}

		/// <summary>Sets the stand-in filter's sessions (no call: a fresh state has the filter off everywhere).</summary>
		static void Filter(StateDir s, string current, string next)
		{
			// 67108864 bytes is 64 MB, which the form shows as "64". DirStructure 1234567 shows as
			// "1,234,567 bytes".
			File.WriteAllText(s.File("fbwf.xml"), "<FBWFSystem><MemoryUsage CurrentCacheThreshold=\"67108864\" NextCacheThreshold=\"67108864\" DirStructure=\"1234567\" FileData=\"4096\" />" +
				current + next + "</FBWFSystem>");
		}

		static string Next(StateDir s, string path, string attribute)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(s.File("fbwf.xml"));
			// The path is relative to FBWFSystem. A missing element gives null, which the
			// exclusion checks rely on.
			XmlElement e = (XmlElement)doc.SelectSingleNode("FBWFSystem/" + path);
			return e == null ? null : e.GetAttribute(attribute);
		}

		/// <summary>The monitored keys a Windows Embedded machine has, plus the given indexes.</summary>
		static void Keys(params int[] extra)
		{
			// false means no error when the key is absent, so every call starts from exactly 0, 1
			// and the extras.
			Registry.LocalMachine.DeleteSubKeyTree(MonitoredKeys, false);
			foreach (int i in new[] { 0, 1 }.Concat(extra))
				using (RegistryKey k = Registry.LocalMachine.CreateSubKey(MonitoredKeys + "\\" + i))
				{
					k.SetValue("ClassKey", "HKLM");
					k.SetValue("RelativeKeyName", @"SOFTWARE\Key" + i);
					// Keys(2) gives key 2 the values SOFTWARE\Key2 and Key2.rgf.
					k.SetValue("FileNameForSaving", "Key" + i + ".rgf");
				}
		}

		static FBWFMgrForm Open(StateDir s)
		{
			// The form reads this state's files, and Show runs its load code.
			Environment.SetEnvironmentVariable("STUBS_STATE_DIR", s.Path_);
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", s.Env["MONO_EVENTLOG_TYPE"]);
			FBWFMgrForm form = new FBWFMgrForm();
			form.Show();
			return form;
		}

		static T F<T>(Form form, string name)
		{
			return StateDir.Field<T>(form, name);
		}

		static void Ok(Form form)
		{
			// Invokes the OK handler directly, with the form as sender.
			StateDir.Call(form, "btnOK_Click", form, EventArgs.Empty);
		}

		[Fact]
		public void Opens_BothTabsWithTheFilterState()
		{
			using (var s = new StateDir())
			{
				Keys();
				Filter(s, Session("CurrentSession", true, true, "tmp"), Session("NextSession", true, true, "tmp", "var/log"));
				using (FBWFMgrForm form = Open(s))
				{
					Assert.Equal("Enabled", F<ComboBox>(form, "comboFilter").Text);
					Assert.Equal("64", F<TextBox>(form, "textBoxThreshold").Text);
					Assert.Equal("1,234,567 bytes", F<Label>(form, "lblDirStruc").Text);
					Assert.Equal("/", F<Label>(form, "lblDrive1").Text);
					Assert.Equal("Protected", F<ComboBox>(form, "comboDrvProtected1").Text);
					ListView excl = F<ListView>(form, "listViewExclusions");
					Assert.Equal(new[] { "/tmp", "/var/log" }, excl.Items.Cast<ListViewItem>().Select(i => i.Text));
					// Visible when the two sessions' exclusion lists differ: "tmp" now versus
					// "tmp" and "var/log" next.
					Assert.True(F<Label>(form, "lblExclusionStar").Visible);

					Assert.Contains(F<TabPage>(form, "RegFilterPage"), F<TabControl>(form, "tabControl").TabPages.Cast<TabPage>());
					ListView keys = F<ListView>(form, "listViewMonitoredKeys");
					Assert.Equal(new[] { "0", "1" }, keys.Items.Cast<ListViewItem>().Select(i => i.Text));
					// SubItems[2] holds the relative key name.
					Assert.Equal(@"SOFTWARE\Key1", keys.Items[1].SubItems[2].Text);
					// The system volume is protected now: monitored keys cannot be edited.
					Assert.False(F<Button>(form, "btnAdd").Enabled);
				}
			}
		}

		[Fact]
		public void Ok_AppliesSettingsToTheNextSession_RefusingAnOutOfRangeThreshold()
		{
			using (var s = new StateDir())
			{
				Keys();
				using (FBWFMgrForm form = Open(s))
				{
					Assert.Equal("Disabled", F<ComboBox>(form, "comboFilter").Text);
					Assert.Equal("Unprotected", F<ComboBox>(form, "comboDrvProtected1").Text);
					// Enabling the filter protects the first volume at once.
					F<ComboBox>(form, "comboFilter").SelectedIndex = 0;
					// The change reaches fbwf.xml as soon as the selection changes, before OK.
					Assert.Equal("true", Next(s, "Session[@SessionName='NextSession']/FBWFVolume", "Protected"));
					F<ComboBox>(form, "comboCompression").SelectedIndex = 0;
					F<ComboBox>(form, "comboPrealloc").SelectedIndex = 0;
					// A threshold of 2000 is refused with "Validate Input", and the compression
					// choice is not saved either, as the next check shows.
					F<TextBox>(form, "textBoxThreshold").Text = "2000";
					using (var answers = new Answers(DialogResult.OK))
					{
						Ok(form);
						Assert.Equal(new[] { "Validate Input" }, answers.Captions);
					}
					Assert.Equal("false", Next(s, "Session[@SessionName='NextSession']", "CompressionEnabled"));

					// 128 MB is saved as 134217728 bytes (128 × 1048576). Answering No to the
					// "FBWF Manager" prompt leaves fbwf.log empty.
					F<TextBox>(form, "textBoxThreshold").Text = "128";
					using (var answers = new Answers(DialogResult.No))
					{
						Ok(form);
						Assert.Equal(new[] { "FBWF Manager" }, answers.Captions);
					}
				}
				Assert.Equal("true", Next(s, "Session[@SessionName='NextSession']", "FilterEnabled"));
				Assert.Equal("true", Next(s, "Session[@SessionName='NextSession']", "CompressionEnabled"));
				Assert.Equal("true", Next(s, "Session[@SessionName='NextSession']", "CachePreAllocationEnabled"));
				Assert.Equal("134217728", Next(s, "MemoryUsage", "NextCacheThreshold"));
				// The current session is never changed.
				Assert.Equal("false", Next(s, "Session[@SessionName='CurrentSession']", "FilterEnabled"));
				Assert.Equal("", s.Log("fbwf.log"));
			}
		}

		[Fact]
		public void Ok_AsksForARestartOnlyWhenTheRunningFilterChanges()
		{
			using (var s = new StateDir())
			{
				Keys();
				// Filter off now: a compression change waits for the next restart without asking.
				using (FBWFMgrForm form = Open(s))
				using (var answers = new Answers(DialogResult.Yes))
				{
					F<ComboBox>(form, "comboCompression").SelectedIndex = 0;
					Ok(form);
					Assert.Empty(answers.Captions);
				}
				Assert.Equal("true", Next(s, "Session[@SessionName='NextSession']", "CompressionEnabled"));

				// Now the filter is running on an unprotected volume, so a threshold change asks
				// to restart, and Yes logs "Reboot".
				Filter(s, Session("CurrentSession", true, false), Session("NextSession", true, false));
				using (FBWFMgrForm form = Open(s))
				using (var answers = new Answers(DialogResult.Yes))
				{
					F<TextBox>(form, "textBoxThreshold").Text = "32";
					Ok(form);
					Assert.Equal(new[] { "FBWF Manager" }, answers.Captions);
				}
				Assert.Equal("Reboot", s.Log("fbwf.log").Trim());
			}
		}

		[Fact]
		public void Exclusions_AddedAndRemovedOnOk_OnlyOnProtectedVolumes()
		{
			using (var s = new StateDir())
			{
				Keys();
				string dir = Directory.CreateDirectory(s.File("data")).FullName;
				File.WriteAllText(s.File("log.txt"), "x");
				Filter(s, Session("CurrentSession", true, true), Session("NextSession", true, true, "tmp/old"));
				using (FBWFMgrForm form = Open(s))
				using (var answers = new Answers(DialogResult.No))
				{
					StateDir.Call(form, "AddExclusion", dir, false);
					StateDir.Call(form, "AddExclusion", s.File("log.txt"), false);
					// A path beneath an excluded folder is refused.
					StateDir.Call(form, "AddExclusion", Path.Combine(dir, "a.txt"), false);
					ListView excl = F<ListView>(form, "listViewExclusions");
					// Existing entries are shown with a leading "/"; added paths appear as given,
					// after them.
					Assert.Equal(new[] { "/tmp/old", dir, s.File("log.txt") }, excl.Items.Cast<ListViewItem>().Select(i => i.Text));
					excl.Items[0].Selected = true;
					StateDir.Call(form, "btnRemoveExclusion_Click", form, EventArgs.Empty);
					Ok(form);
					// "Add Exclusion" comes from the refused nested path, and "FBWF Manager" from
					// OK's prompt answered No.
					Assert.Equal(new[] { "Add Exclusion", "FBWF Manager" }, answers.Captions);
				}
				// tmp/old is removed, and the added paths are stored relative to volume "/",
				// without their leading slash.
				Assert.Null(Next(s, "Session[@SessionName='NextSession']/FBWFVolume/Excludes[@Path='tmp/old']", "Path"));
				Assert.NotNull(Next(s, "Session[@SessionName='NextSession']/FBWFVolume/Excludes[@Path='" + dir.Substring(1) + "']", "Path"));
				Assert.NotNull(Next(s, "Session[@SessionName='NextSession']/FBWFVolume/Excludes[@Path='" + s.File("log.txt").Substring(1) + "']", "Path"));

				// An unprotected volume takes no exclusions.
				Filter(s, Session("CurrentSession", true, false), Session("NextSession", true, false));
				using (FBWFMgrForm form = Open(s))
				using (var answers = new Answers(DialogResult.OK))
				{
					StateDir.Call(form, "AddExclusion", dir, false);
					// The refusal is shown as "Protect Volume", and nothing is added.
					Assert.Equal(new[] { "Protect Volume" }, answers.Captions);
					Assert.Empty(F<ListView>(form, "listViewExclusions").Items);
				}
			}
		}

		[Fact]
		public void CommitFile_OnlyExistingFilesOfVolumesProtectedNow()
		{
			using (var s = new StateDir())
			{
				Keys();
				File.WriteAllText(s.File("log.txt"), "x");
				// Protected only in the next session: a commit is refused and nothing is logged.
				Filter(s, Session("CurrentSession", true, false), Session("NextSession", true, true));
				using (FBWFMgrForm form = Open(s))
				using (var answers = new Answers(DialogResult.OK))
				{
					F<TextBox>(form, "textBoxCommit").Text = s.File("log.txt");
					StateDir.Call(form, "btnCommit_Click", form, EventArgs.Empty);
					Assert.Equal(new[] { "Commit File" }, answers.Captions);
					Assert.Equal("", s.Log("fbwf.log"));
				}

				Filter(s, Session("CurrentSession", true, true), Session("NextSession", true, true));
				using (FBWFMgrForm form = Open(s))
				using (var answers = new Answers(DialogResult.OK))
				{
					// A missing file is refused, and the existing one is committed and logged
					// against volume "/".
					F<TextBox>(form, "textBoxCommit").Text = s.File("missing.txt");
					StateDir.Call(form, "btnCommit_Click", form, EventArgs.Empty);
					F<TextBox>(form, "textBoxCommit").Text = s.File("log.txt");
					StateDir.Call(form, "btnCommit_Click", form, EventArgs.Empty);
					Assert.Equal(new[] { "Commit File", "Commit File" }, answers.Captions);
				}
				Assert.Equal("CommitFile / " + s.File("log.txt").Substring(1), s.Log("fbwf.log").Trim());
			}
		}

		[Fact]
		public void MonitoredKeys_AddedAndRemovedOnOk_AndLogged()
		{
			using (var s = new StateDir())
			{
				Keys(2);
				using (FBWFMgrForm form = Open(s))
				{
					ListView keys = F<ListView>(form, "listViewMonitoredKeys");
					Assert.Equal(new[] { "0", "1", "2" }, keys.Items.Cast<ListViewItem>().Select(i => i.Text));
					using (var answers = new Answers(DialogResult.OK, dialog =>
					{
						// The key is typed with forward slashes; it is stored with backslashes,
						// and ".rgf" is added to the file name.
						F<TextBox>(dialog, "textBoxRelativeKey").Text = @"SYSTEM/CurrentControlSet/Services/RegFilter";
						F<TextBox>(dialog, "textBoxFileName").Text = "RegFilter";
					}))
					{
						StateDir.Call(form, "btnAdd_Click", form, EventArgs.Empty);
						// The same key again, and a key that does not exist, are refused.
						StateDir.Call(form, "btnAdd_Click", form, EventArgs.Empty);
						// The first call adds without any message; only the second call's refusal
						// shows a caption.
						Assert.Equal(new[] { "Add Monitored Key" }, answers.Captions);
					}
					using (var answers = new Answers(DialogResult.OK, dialog => F<TextBox>(dialog, "textBoxRelativeKey").Text = @"SOFTWARE\NoSuchKey"))
					{
						StateDir.Call(form, "btnAdd_Click", form, EventArgs.Empty);
						Assert.Equal(new[] { "Add Monitored Key" }, answers.Captions);
					}

					// The remove button's state is computed with the registry filter tab selected.
					F<TabControl>(form, "tabControl").SelectedTab = F<TabPage>(form, "RegFilterPage");
					keys.Items[1].Selected = true;
					StateDir.Call(form, "listViewMonitoredKeys_SelectedIndexChanged", form, EventArgs.Empty);
					// Key 1, one of the two keys Keys always creates, cannot be removed; key 2
					// can.
					Assert.False(F<Button>(form, "btnRemove").Enabled);
					keys.Items[1].Selected = false;
					keys.Items[2].Selected = true;
					StateDir.Call(form, "listViewMonitoredKeys_SelectedIndexChanged", form, EventArgs.Empty);
					Assert.True(F<Button>(form, "btnRemove").Enabled);
					StateDir.Call(form, "btnRemove_Click", form, EventArgs.Empty);
					// The new key took index 3, one past the highest, 2, so removing 2 leaves 0, 1
					// and 3.
					Assert.Equal(new[] { "0", "1", "3" }, keys.Items.Cast<ListViewItem>().Select(i => i.Text));
					Ok(form);
				}
				// The registry matches only after OK is pressed.
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(MonitoredKeys))
					Assert.Equal(new[] { "0", "1", "3" }, k.GetSubKeyNames().OrderBy(n => n));
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(MonitoredKeys + "\\3"))
				{
					Assert.Equal("HKLM", k.GetValue("ClassKey"));
					Assert.Equal(@"SYSTEM\CurrentControlSet\Services\RegFilter", k.GetValue("RelativeKeyName"));
					Assert.Equal("RegFilter.rgf", k.GetValue("FileNameForSaving"));
				}
				// Both the addition and the removal of key 2 are logged to the XPEmbedded event
				// log.
				string log = string.Concat(Directory.GetFiles(s.File("eventlog", "XPEmbedded"), "*.log").Select(File.ReadAllText));
				Assert.Contains(@"Added monitored key [3] [HKLM\SYSTEM\CurrentControlSet\Services\RegFilter] in registry filter.", log);
				Assert.Contains(@"monitored key [2] [HKLM\SOFTWARE\Key2] in registry filter.", log);
			}
		}

		[Fact]
		public void MonitoredKeys_AddedPastTheHighestIndex()
		{
			using (var s = new StateDir())
			{
				// Keys 0 to 10, read in name order: 9 last.
				Keys(Enumerable.Range(2, 9).ToArray());
				using (FBWFMgrForm form = Open(s))
				{
					using (new Answers(DialogResult.OK, dialog =>
					{
						F<TextBox>(dialog, "textBoxRelativeKey").Text = @"SYSTEM\CurrentControlSet\Services\RegFilter";
						F<TextBox>(dialog, "textBoxFileName").Text = "RegFilter";
					}))
						StateDir.Call(form, "btnAdd_Click", form, EventArgs.Empty);
					Ok(form);
				}
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(MonitoredKeys + "\\10"))
					Assert.Equal(@"SOFTWARE\Key10", k.GetValue("RelativeKeyName"));
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(MonitoredKeys + "\\11"))
					Assert.Equal("RegFilter.rgf", k.GetValue("FileNameForSaving"));
			}
		}
	}
}
