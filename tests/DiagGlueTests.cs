/*
 * Tests the DiagGlue library in two ways: by running DiagGlueExample.exe with arguments over a
 * state directory, and by invoking Module1's private static helpers through reflection. Device
 * values are seeded as one-line files under appliance/. Results are read from the example's
 * printed output and the Application event log, and board records written in one run are read back
 * in the next.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Threading;
	using Xunit;

	/// <summary>DiagGlue's calls through examples/DiagGlueExample, over the appliance stand-in's state.</summary>
	public class DiagGlueTests
	{
		static string Run(StateDir state, string args)
		{
			string output;
			// A nonzero exit code fails the test before any output is checked.
			Assert.Equal(0, state.Run("DiagGlueExample.exe", args, out output));
			return output;
		}

		static void SetDevice(StateDir state, string name, string value)
		{
			Directory.CreateDirectory(state.File("appliance"));
			// Each value is one line ending in a newline, so "42" is stored as "42\n".
			File.WriteAllText(state.File("appliance", name), value + "\n");
		}

		/// <summary>A helper of the library's module, called as the library calls it.</summary>
		static object Module(string method, params object[] args)
		{
			// Loaded from the build output, Module1's static non-public methods are invoked
			// directly with the caller's boxed arguments.
			Type module = Assembly.LoadFrom(Path.Combine(StateDir.Out, "DiagGlue.dll")).GetType("Module1");
			return module.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
		}

		[Fact]
		public void Utf8Continuation_OnlyBytesWithTheHighBit()
		{
			// 'a' is 0x61, with the high bit clear; 0xA9 has it set.
			Assert.False((bool)Module("tinyxml2_XMLUtil__IsUTF8Continuation_", (uint)'a'));
			Assert.True((bool)Module("tinyxml2_XMLUtil__IsUTF8Continuation_", 0xA9u));
		}

		[Fact]
		public void ShellCommand_WithMoreErrorTextThanAPipeHolds_Finishes()
		{
			using (var state = new StateDir())
			{
				// This cmd.exe script writes 100000 'e' bytes to standard error and then "done" to
				// standard output. A reader that drains only one stream would block once the error
				// pipe fills.
				File.WriteAllText(state.File("cmd.exe"), "#!/bin/sh\nhead -c 100000 /dev/zero | tr '\\0' e >&2\necho done\n");
				// The script must be executable before it can be started through PATH.
				Process.Start(new ProcessStartInfo("chmod", "+x \"" + state.File("cmd.exe") + "\"") { UseShellExecute = false }).WaitForExit();
				string path = Environment.GetEnvironmentVariable("PATH");
				// The state folder is put first so this cmd.exe is found before any other. The
				// finally block restores PATH even when an assertion fails.
				Environment.SetEnvironmentVariable("PATH", state.Path_ + ":" + path);
				try
				{
					foreach (string method in new[] { "RunShellCmd", "RunShellCmd2" })
					{
						string output = null;
						// A background thread with a 30-second Join turns a hang into a failed
						// assertion, and it cannot keep the test process alive.
						var run = new Thread(() => output = (string)Module(method, "/c build")) { IsBackground = true };
						run.Start();
						Assert.True(run.Join(30000), method + " did not finish");
						// Both streams are captured, with the stdout text "done" followed by the
						// full error text.
						Assert.Equal("  done  " + new string('e', 100000), output);
					}
				}
				finally
				{
					Environment.SetEnvironmentVariable("PATH", path);
				}
			}
		}

		[Fact]
		public void Channel_KillFlagItsOwnBootProgressSharedDataAndTheLog()
		{
			using (var state = new StateDir())
			{
				// Only channel 3's value should be read; boot1 holds a different value so a wrong
				// channel would show.
				SetDevice(state, "boot3", "42");
				SetDevice(state, "boot1", "99");
				SetDevice(state, "platformid", "7");
				string output = Run(state, "3");
				Assert.Contains("InitThreads: True, kill: False\n", output);
				Assert.Contains("KillThreads: True, kill: True\n", output);
				Assert.Contains("SemSetKill(false): True, kill: False\n", output);
				Assert.Contains("GetBootProgress(3): 42\n", output);
				Assert.Contains("PlatformID: 7\n", output);
				Assert.Contains("SetSharedData: True, GetSharedData: 43\n", output);
				// The DiagGlue source name and the channel 3 progress message must reach the
				// Application log.
				string log = string.Concat(Directory.GetFiles(state.File("eventlog", "Application"), "*.log").Select(File.ReadAllText));
				Assert.Contains("Source: DiagGlue", log);
				Assert.Contains("channel 3 boot progress 42", log);
			}
		}

		[Fact]
		public void BoardInfo_WrittenRecordsReadBackInALaterRun()
		{
			using (var state = new StateDir())
			{
				// Argument "1" followed by records writes them and reads them back in the same
				// run.
				Assert.Contains("SetBoardInfo: True\nGetBoardInfo: True\n  [SN 0042]\n  [REV B]\n", Run(state, "1 \"SN 0042\" \"REV B\""));
				string output = Run(state, "1");
				// The second run only reads. Slots persist between runs, and the unwritten third
				// slot reads back as 32 replacement characters.
				Assert.Contains("GetBoardInfo: True\n  [SN 0042]\n  [REV B]\n  [" + new string('\uFFFD', 32) + "]\n", output);
			}
		}

		[Fact]
		public void BoardInfo_SlotsHold32BytesAndWrapAfterEight()
		{
			using (var state = new StateDir())
			{
				string[] records = { "a", "b", "c", "d", "e", "f", "g", "h", "ninth" };
				string output = Run(state, "1 " + string.Join(" ", records));
				// Takes the nine lines that follow "GetBoardInfo: True".
				string[] read = output.Split('\n').SkipWhile(l => l != "GetBoardInfo: True").Skip(1).Take(9).ToArray();
				// Nine records go into eight slots: "ninth" overwrites slot 0, which is why
				// read[0] and read[8] both show it while read[7] keeps "h".
				Assert.Equal("  [ninth]", read[0]);
				Assert.Equal("  [ninth]", read[8]);
				Assert.Equal("  [h]", read[7]);
				// A 40-character record is cut to the 32 bytes a slot holds.
				Assert.Contains("  [" + new string('y', 32) + "]\n", Run(state, "1 " + new string('y', 40)));
			}
		}
	}
}
