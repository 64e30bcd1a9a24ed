namespace IxmeZo.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Reflection;
	using System.Windows.Forms;
	using IxmeZo.Utility.SANConfig.SANConfigApp;

	/// <summary>
	/// A temp state folder of one test: its own Mono registry (seeded from stubs/registry), event
	/// log, WMI repository and Windows folder (from stubs/wmi.xml and stubs/Windows) and stand-in
	/// state, and the environment of the README's start commands.
	/// </summary>
	public sealed class StateDir : IDisposable
	{
		public static readonly string Repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StateDir).Assembly.Location), "..", ".."));
		public static readonly string Out = Path.Combine(Repo, "out");

		public readonly string Path_;
		public readonly Dictionary<string, string> Env = new Dictionary<string, string>();

		public StateDir()
		{
			Path_ = Path.Combine(Path.GetTempPath(), "ixmezo-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path_);
			Env["STUBS_STATE_DIR"] = Path_;
			Env["MONO_REGISTRY_PATH"] = Path.Combine(Path_, "registry");
			Env["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Path_, "eventlog");
			Env["MONO_IOMAP"] = "all";
			Env["PATH"] = Path.Combine(Repo, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
			Process.Start(new ProcessStartInfo("cp", "-r \"" + Path.Combine(Repo, "stubs", "registry") + "\" \"" + Env["MONO_REGISTRY_PATH"] + "\"") { UseShellExecute = false }).WaitForExit();
			Env["WMI_REPOSITORY"] = Path.Combine(Path_, "wmi.xml");
			System.IO.File.Copy(Path.Combine(Repo, "stubs", "wmi.xml"), Env["WMI_REPOSITORY"]);
			Env["SystemRoot"] = Path.Combine(Path_, "Windows");
			Process.Start(new ProcessStartInfo("cp", "-r \"" + Path.Combine(Repo, "stubs", "Windows") + "\" \"" + Env["SystemRoot"] + "\"") { UseShellExecute = false }).WaitForExit();
		}

		public string File(params string[] parts)
		{
			return Path.Combine(Path_, Path.Combine(parts));
		}

		/// <summary>The text of a stand-in's record, empty when it was never called.</summary>
		public string Log(string name)
		{
			string f = File(name);
			return System.IO.File.Exists(f) ? System.IO.File.ReadAllText(f) : string.Empty;
		}

		/// <summary>Writes string values under an HKLM key in Mono's registry layout, as a machine would hold them.</summary>
		public void SetValues(string key, params string[] nameValue)
		{
			string dir = Path.Combine(Env["MONO_REGISTRY_PATH"], "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));
			Directory.CreateDirectory(dir);
			var xml = new System.Text.StringBuilder("<values>\n");
			for (int i = 0; i < nameValue.Length; i += 2)
				xml.AppendFormat("<value name=\"{0}\" type=\"string\">{1}</value>\n", nameValue[i], System.Security.SecurityElement.Escape(nameValue[i + 1]));
			System.IO.File.WriteAllText(Path.Combine(dir, "values.xml"), xml.Append("</values>\n").ToString());
		}

		/// <summary>Runs out/exe under Mono with this state's environment; returns exit code and output.</summary>
		public int Run(string exe, string args, out string output, string input = null, int timeoutMs = 60000)
		{
			ProcessStartInfo psi = StartInfo("mono", "\"" + Path.Combine(Out, exe) + "\" " + args);
			psi.RedirectStandardError = psi.RedirectStandardInput = true;
			using (Process p = Process.Start(psi))
			{
				var err = p.StandardError.ReadToEndAsync();
				var std = p.StandardOutput.ReadToEndAsync();
				if (input != null)
					p.StandardInput.Write(input);
				p.StandardInput.Close();
				if (!p.WaitForExit(timeoutMs))
				{
					p.Kill();
					throw new TimeoutException(exe + " " + args);
				}
				output = std.Result + err.Result;
				return p.ExitCode;
			}
		}

		/// <summary>Starts a program with this state's environment in the repository's folder; its output, and its input when asked, are the test's.</summary>
		public Process Start(string file, string args, bool input = false)
		{
			ProcessStartInfo psi = StartInfo(file, args);
			psi.RedirectStandardInput = input;
			return Process.Start(psi);
		}

		ProcessStartInfo StartInfo(string file, string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Repo };
			foreach (KeyValuePair<string, string> e in Env)
				psi.EnvironmentVariables[e.Key] = e.Value;
			return psi;
		}

		/// <summary>Loopback ports free at the call, as many as asked and all different.</summary>
		public static int[] FreePorts(int count)
		{
			TcpListener[] free = new TcpListener[count];
			for (int i = 0; i < count; i++)
			{
				free[i] = new TcpListener(IPAddress.Loopback, 0);
				free[i].Start();
			}
			int[] ports = Array.ConvertAll(free, l => ((IPEndPoint)l.LocalEndpoint).Port);
			foreach (TcpListener l in free)
				l.Stop();
			return ports;
		}

		public void Dispose()
		{
			try { Directory.Delete(Path_, true); } catch { }
		}

		/// <summary>Calls a non-public member the way the form's own event wiring does.</summary>
		public static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
		}

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}
	}

	/// <summary>The SAN configuration app's wizards and pages, driven as their buttons are.</summary>
	static class SANConfigForms
	{
		/// <summary>The wizard's page of type T, which must be the one shown.</summary>
		internal static T Wizard<T>(Form f) where T : WizardPage
		{
			foreach (Control page in f.Controls[0].Controls)
				if (page is T && page.Visible)
					return (T)page;
			throw new InvalidOperationException(typeof(T).Name + " is not shown");
		}

		/// <summary>A wizard's button (nextBtn_Click, finishBtn_Click, ...).</summary>
		internal static void Click(Form wizard, string handler)
		{
			typeof(WizardForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(wizard, new object[] { wizard, EventArgs.Empty });
		}

		/// <summary>A page's button (applyBtn_Click, ...).</summary>
		internal static void Click(Control page, string handler)
		{
			StateDir.Call(page, handler, page, EventArgs.Empty);
		}
	}
}
