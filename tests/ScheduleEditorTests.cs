/*
 * Tests a schedule editor published over .NET Remoting. The first test starts a host process on a
 * free port and drives it through the command-line client, one client process per call, reading
 * results from its output and exit code. The second marshals an editor in-process with a short
 * lease and checks that expiry makes it unusable. Ids reduces a schedule listing to its event ids.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Lifetime;
	using System.Text.RegularExpressions;
	using System.Threading;
	using Xunit;

	public class ScheduleEditorTests
	{
		// Starts the example host on a free loopback port; returns once the editor is published.
		static Process StartHost(StateDir state, string clientHostName, out string url)
		{
			int port = StateDir.FreePorts(1)[0];
			Process host = state.Start("mono", "\"" + Path.Combine(StateDir.Out, "ScheduleEditorHost.exe") + "\" " + port + " " + clientHostName);
			// The banner must echo the client host name and URL, and reading it waits until the
			// editor is published.
			Assert.Equal("ScheduleEditor for " + clientHostName + " at tcp://127.0.0.1:" + port + "/ScheduleEditor.rem", host.StandardOutput.ReadLine());
			url = "tcp://127.0.0.1:" + port + "/ScheduleEditor.rem";
			return host;
		}

		static string Call(StateDir state, string url, string args, int exitCode = 0)
		{
			string output;
			// Failing calls are expected to exit with 1 and print the exception name.
			Assert.Equal(exitCode, state.Run("ScheduleEditorClient.exe", url + " " + args, out output));
			return output.Trim();
		}

		static string Ids(string listXml)
		{
			// Takes the id from each element whose name ends in Event, in document order: a
			// listing of PlayEvent id="1" and RecordEvent id="3" gives "1,3", and a listing with
			// no events gives "".
			return string.Join(",", Regex.Matches(listXml, "<\\w+Event [^>]*\\bid=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
		}

		[Fact]
		public void RemoteClient_EditsTheScheduleAndDetaches()
		{
			using (var state = new StateDir())
			{
				string url;
				Process host = StartHost(state, "studio-pc", out url);
				try
				{
					// Ids are handed out 1 to 6 in insert order, whatever the event type.
					Assert.Equal("1", Call(state, url, "InsertPlayEvent clip://a 1 Play 2026-01-01 00:00:10:00 00:00:01:00 true 00:00:30:00 \"\""));
					Assert.Equal("2", Call(state, url, "InsertPlayEvent clip://b 1 Play \"\" 00:01:00:00 0 false \"\" 1"));
					Assert.Equal("3", Call(state, url, "InsertRecordEvent clip://rec 00:05:00:00 Record \"\" 00:02:00:00"));
					Assert.Equal("4", Call(state, url, "InsertTransferEvent clip://a ftp://archive/a Transfer \"\" \"\" 1"));
					Assert.Equal("5", Call(state, url, "InsertDeleteEvent clip://old Delete \"\" \"\" 3"));
					Assert.Equal("6", Call(state, url, "InsertSwitchEvent \"\" 00:03:00:00 true"));

					string play = Call(state, url, "GetEventXml 1");
					Assert.Contains("layer=\"1\"", play);
					Assert.Contains("startTimecode=\"00:00:10:00\" markIn=\"00:00:01:00\" absoluteMarkIn=\"1\" tcDuration=\"00:00:30:00\"", play);
					Assert.Contains("markIn=\"0\" absoluteMarkIn=\"0\"", Call(state, url, "GetEventXml 2"));
					Assert.Contains("eToE=\"1\"", Call(state, url, "GetEventXml 6"));

					Call(state, url, "SetEventProperty 1 uri clip://c");
					Assert.Equal("clip://c", Call(state, url, "GetEventProperty 1 uri"));
					Call(state, url, "SetEventStartTimecode 2 true 2026-01-02 00:09:00:00");
					string timed = Call(state, url, "GetEventXml 2");
					Assert.Contains("startDate=\"2026-01-02\" startTimecode=\"00:09:00:00\"", timed);
					Assert.Contains("absoluteTimecode=\"1\"", timed);
					Call(state, url, "MoveEvent 2 0 3");
					Assert.Contains("layer=\"0\"", Call(state, url, "GetEventXml 2"));
					Call(state, url, "RemoveEvent 4");
					// The native editor's failure comes back to the client as it was thrown.
					Assert.StartsWith("ArgumentException", Call(state, url, "GetEventXml 4", 1));

					Assert.EndsWith("count=8", Call(state, url, "GetXmlChanges 8 0"));

					Call(state, url, "ClearAllEvents");
					Assert.Equal("", Ids(Call(state, url, "GetListXml")));

					Call(state, url, "Detach");
					// After Detach the host's editor throws NullReferenceException, which the
					// client reports with exit code 1.
					Assert.StartsWith("NullReferenceException", Call(state, url, "GetListXml", 1));
				}
				finally
				{
					host.Kill();
					host.WaitForExit();
				}
			}
		}

		[Fact]
		public void LeaseEnd_DisposesTheEditor()
		{
			using (var state = new StateDir())
			{
				// The environment variable and the poll time are process-wide, so both are saved
				// here and restored in finally.
				string stateDir = Environment.GetEnvironmentVariable("STUBS_STATE_DIR");
				Environment.SetEnvironmentVariable("STUBS_STATE_DIR", state.Path_);
				TimeSpan pollTime = LifetimeServices.LeaseManagerPollTime;
				try
				{
					var editor = new IxmeZo.Mseries.ScheduleEditor.ScheduleEditor(AppServer.ScheduleEditor.Create());
					ILease lease = (ILease)editor.InitializeLifetimeService();
					// A lease's times can be changed only while it is still in its initial state,
					// which means before Marshal.
					lease.InitialLeaseTime = TimeSpan.FromSeconds(1);
					// Shortened from the default 10 seconds, so expiry is detected within about
					// 200 ms.
					LifetimeServices.LeaseManagerPollTime = TimeSpan.FromMilliseconds(200);
					RemotingServices.Marshal(editor);
					Assert.Equal("<Schedule lastId=\"0\" />", editor.GetListXml());
					// Waits up to 100 × 100 ms = 10 s for the lease to expire.
					for (int i = 0; i < 100 && lease.CurrentState != LeaseState.Expired; i++)
						Thread.Sleep(100);
					Assert.Equal(LeaseState.Expired, lease.CurrentState);
					Assert.Throws<NullReferenceException>(() => editor.GetListXml());
				}
				finally
				{
					LifetimeServices.LeaseManagerPollTime = pollTime;
					Environment.SetEnvironmentVariable("STUBS_STATE_DIR", stateDir);
				}
			}
		}
	}
}
