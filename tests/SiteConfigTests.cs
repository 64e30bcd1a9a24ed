/*
 * Runs the system configuration tool in a fresh state directory and inspects what it leaves: each
 * registry key as a values.xml file under registry/LocalMachine, and one log per external command
 * it runs. The tests cover the full run with -n, a failing step, the restart prompt, bad
 * arguments, and the custom-action host.
 */
namespace IxmeZo.Tests
{
	using System.IO;
	using Xunit;

	public class SiteConfigTests
	{
		static string Value(StateDir state, string key)
		{
			// Keys are given as lowercase, slash-separated paths under registry/LocalMachine.
			return File.ReadAllText(state.File("registry", "LocalMachine", key, "values.xml"));
		}

		[Fact]
		public void NoRestart_AppliesEveryStep()
		{
			using (var state = new StateDir())
			{
				string output;
				Assert.Equal(0, state.Run("SiteConfigSystemConfiguration.exe", "-n", out output));
				Assert.Contains("You must restart system", output);
				Assert.Contains("type=\"int\">0<", Value(state, "system/currentcontrolset/control/terminal server"));
				Assert.Contains("type=\"int\">0<", Value(state, "system/controlset001/control/terminal server/winstations/rdp-tcp"));
				// Name and type are on separate lines in values.xml, hence the embedded newline.
				Assert.Contains("name=\"forceguest\"\ntype=\"int\">0<", Value(state, "system/currentcontrolset/control/lsa"));
				Assert.Contains("name=\"AutoShareWks\"\ntype=\"int\">1<", Value(state, "system/currentcontrolset/services/lanmanserver/parameters"));
				Assert.Contains("type=\"int\">2<", Value(state, "system/currentcontrolset/services/ui0detect"));
				Assert.Contains("LocalAccountTokenFilterPolicy", Value(state, "software/microsoft/windows/currentversion/policies/system"));
				string netsh = state.Log("netsh.log");
				Assert.Contains("firewall set service RemoteAdmin enable", netsh);
				Assert.Contains("int ipv4 set dynamicport udp start=52152 num=13383", netsh);
				Assert.Contains("port=18264 name=NetConfigControlPointChannel", netsh);
				Assert.Equal("-h off\n", state.Log("powercfg.log"));
				// With -n nothing is shut down, so the shutdown log is empty.
				Assert.Equal("", state.Log("shutdown.log"));
			}
		}

		[Fact]
		public void AStepThatFails_IsReportedInsteadOfCompletion()
		{
			using (var state = new StateDir())
			{
				// Presetting this value makes one step throw; the run then prints the exception
				// and no restart notice.
				state.SetValues(@"SYSTEM\CurrentControlSet\Services\LanmanServer\Parameters", "AutoShareServer", "1");
				string output;
				state.Run("SiteConfigSystemConfiguration.exe", "-n", out output);
				Assert.Contains("An exception occurred:", output);
				Assert.DoesNotContain("You must restart system", output);
			}
		}

		[Fact]
		public void Restart_OnlyOnASingleY()
		{
			using (var state = new StateDir())
			{
				string output;
				// A full "yes" shuts nothing down; only the single "y", here given with -R, leads
				// to shutdown with -r -t 2.
				state.Run("SiteConfigSystemConfiguration.exe", "-r", out output, "yes\n");
				Assert.Equal("", state.Log("shutdown.log"));
				state.Run("SiteConfigSystemConfiguration.exe", "-R", out output, "y\n");
				Assert.Contains("Restart initiated", output);
				Assert.Equal("-r -t 2\n", state.Log("shutdown.log"));
			}
		}

		[Theory]
		[InlineData("-n -r")]
		[InlineData("-x")]
		public void BadArguments_ChangeNothing(string args)
		{
			using (var state = new StateDir())
			{
				string output;
				// Bad arguments exit with 0 and no output, run no netsh command, and leave the
				// terminal server value at 1.
				Assert.Equal(0, state.Run("SiteConfigSystemConfiguration.exe", args, out output));
				Assert.Equal("", output);
				Assert.Equal("", state.Log("netsh.log"));
				Assert.Contains("type=\"int\">1<", Value(state, "system/currentcontrolset/control/terminal server"));
			}
		}

		[Fact]
		public void CustomAction_StartsTheToolFromAppDir()
		{
			using (var state = new StateDir())
			{
				string output;
				// The host gets the output directory as its only, quoted argument and starts the
				// tool from there.
				Assert.Equal(0, state.Run("CustomActionHost.exe", "\"" + StateDir.Out + "\"", out output));
				Assert.Contains("You must restart system", output);
				Assert.Contains("port=18262 name=gv-pf", state.Log("netsh.log"));
			}
		}
	}
}
