/*
 * Runs the viewmovie tool against a state directory that holds an appserver settings file
 * (credentials and current bin) and asset directories, each with a summary file that the tool
 * prints. Tests cover named and bare asset names, piped arguments, the terminal prompt, usage and
 * failure exit codes, and Ctrl-C.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Threading;
	using Xunit;

	public class ViewMovieTests
	{
		const string Login = "-h localhost -u Administrator -p adminK2 ";

		static StateDir Host(string currentBin)
		{
			var state = new StateDir();
			Directory.CreateDirectory(state.File("appserver"));
			// One key=value per line; currentbin is used when an asset name has no bin.
			File.WriteAllText(state.File("appserver", "settings"), "user=Administrator\npassword=adminK2\ndomain=\ncurrentbin=" + currentBin + "\n");
			Asset(state, "V:/default/Clip", "the default clip");
			Asset(state, "V:/default/Clip1", "Clip1 in default");
			return state;
		}

		static void Asset(StateDir state, string path, string summary)
		{
			Directory.CreateDirectory(state.File("appserver", path));
			File.WriteAllText(state.File("appserver", path, "summary"), summary + "\n");
		}

		[Fact]
		public void Summary_OfTheNamedAssetOrInTheCurrentBin()
		{
			using (var state = Host("V:/news"))
			{
				Asset(state, "V:/news/Clip1", "Clip1 in news");
				string output;
				Assert.Equal(0, state.Run("viewmovie.exe", Login + "V:/default/Clip1", out output));
				Assert.EndsWith("Successfully connected to AppService on localhost.\nClip1 in default\n", output);
				// A bare name is looked up in the current bin, V:/news, not V:/default.
				Assert.Equal(0, state.Run("viewmovie.exe", Login + "Clip1", out output));
				Assert.EndsWith("Using current bin: \"V:/news\"\nClip1 in news\n", output);
			}
		}

		[Fact]
		public void PipedInput_SuppliesTheArgumentsAheadOfTheCommandLine()
		{
			using (var state = Host("V:/default"))
			{
				string output;
				// The piped first line holds comma-separated arguments, and they win over the
				// command line's "-p wrong", so the login succeeds.
				Assert.Equal(0, state.Run("viewmovie.exe", "-p wrong", out output, "-h localhost,-p adminK2\n\nV:/default/Clip1\n"));
				Assert.EndsWith("\nClip1 in default\n", output);
			}
		}

		[Fact]
		public void NoMovieName_PromptsOnTheTerminalWithTheDefault()
		{
			using (var state = Host("V:/default"))
			using (Process p = state.Start("script", "-qec \"mono out/viewmovie.exe " + Login + "\" /dev/null", true))
			{
				// Enter alone accepts the default shown in brackets.
				p.StandardInput.Write("\n");
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd();
				Assert.True(p.WaitForExit(60000));
				Assert.Contains("Which asset do you want to view? [V:/default/Clip]: ", output);
				Assert.Contains("the default clip\r\n", output);
				Assert.Equal(0, p.ExitCode);
			}
		}

		[Theory]
		[InlineData("-?", 1, "Usage:\nviewmovie [moviename]")]
		[InlineData(Login + "V:/default/Clip2", 255, "\"edl/cmf//local/V:/default/Clip2\" does not exist on host localhost.\nDouble-check the clip name")]
		[InlineData("-h 127.0.0.1 -u Administrator -p adminK3 Clip1", 255, "ERROR: Could not connect to AppService on host 127.0.0.1.\nDouble-check")]
		public void UsageAndFailures_EndWithTheirMessageAndCode(string args, int code, string message)
		{
			using (var state = Host("V:/default"))
			{
				string output;
				Assert.Equal(code, state.Run("viewmovie.exe", args, out output));
				Assert.Contains(message, output);
			}
		}

		[Fact]
		public void CtrlC_WhileReadingPipedArguments_Exits()
		{
			using (var state = Host("V:/default"))
			using (Process p = state.Start("mono", "out/viewmovie.exe", true))
			{
				string status = "/proc/" + p.Id + "/status";
				// SigCgt is a hex mask of caught signals; bit value 2 is SIGINT. Waits up to 60 s
				// for the tool to install its handler, so the signal is caught rather than killing
				// the process.
				for (int i = 0; i < 600 && (Convert.ToUInt64(SigCgt(status), 16) & 2) == 0; i++)
					Thread.Sleep(100);
				Process.Start("kill", "-INT " + p.Id).WaitForExit();
				string output = p.StandardOutput.ReadToEnd();
				Assert.True(p.WaitForExit(60000));
				Assert.Equal("\nCtrl-C: Exiting...\n", output);
				Assert.Equal(255, p.ExitCode);
			}
		}

		static string SigCgt(string status)
		{
			foreach (string line in File.ReadAllLines(status))
				if (line.StartsWith("SigCgt:"))
					return line.Substring(7).Trim();
			// "0" when the line is missing keeps the loop waiting.
			return "0";
		}
	}
}
