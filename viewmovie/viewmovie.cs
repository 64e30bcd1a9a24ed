/*
 * Command-line tool that connects to an application server host, turns a clip name into a fully
 * qualified asset path and prints that asset's summary property. Main parses arguments with the
 * nested Arguments class, which can also take extra tokens from redirected standard input. It then
 * connects through AppServerMgrProxy, creates an app server and a media manager, checks that the
 * asset exists and reads its summary. Console output is coloured by setting text attributes
 * through kernel32 on a handle fetched once at type initialisation. A ConsoleCtrl instance created
 * with the class registers a native console control handler, and its Ctrl-C event ends the process
 * with -1.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using IxmeZo.Mseries.MediaMgr;
using IxmeZo.Mseries.AppServer;

class viewmovie
{
	/// <summary>
	/// Bit flags that combine into console text attributes; for example Red|Green|Blue gives plain
	/// white text and adding Bright gives bright white.
	/// </summary>
	[Flags]
	public enum ConsoleColor : int
	{
		Black = 0,
		Blue = 1,
		Green = 2,
		Red = 4,
		Bright = 8
	}

	[DllImport("kernel32.dll")]
	public static extern bool SetConsoleTextAttribute(IntPtr hConsoleOutput, int wAttributes);
	[DllImport("kernel32.dll")]
	public static extern IntPtr GetStdHandle(uint nStdHandle);
	/// <summary>
	/// Unsigned form of -11, the standard-output selector, the same value as
	/// Arguments.Constants.StdOutput.
	/// </summary>
	private static uint STD_OUTPUT_HANDLE = 0xFFFFFFF5;
	private static IntPtr hConsole = GetStdHandle(STD_OUTPUT_HANDLE);
	/// <summary>
	/// Created during static initialisation, so the console control handler is registered before
	/// Main runs, and held in a static field for the lifetime of the process.
	/// </summary>
	private static ConsoleCtrl consoleCtrl = new ConsoleCtrl();

	/// <summary>
	/// Prints headings in bright white and body lines in plain white, and leaves the console in
	/// plain white.
	/// </summary>
	private static void Usage()
	{
		SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
		Console.WriteLine("Usage:");
		SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
		Console.WriteLine("viewmovie [moviename] [-h*ost host] [-u*sername username]");
		Console.WriteLine("   [-p*assword password] [-d*omain domain]");
		Console.WriteLine("");
		Console.WriteLine("  [moviename]             if no moviename provided, user will be prompted");
		Console.WriteLine("  -h*ost <hostname>       Host name of K2 or Summit Client. Can use -host or -h");
		Console.WriteLine("  -u*sername <username>   Username (default: Administrator). Can use -username, -user, or -u");
		Console.WriteLine("  -p*assword <password>   Password (default: adminK2). Can use -password, -pass, -pw, or -p");
		Console.WriteLine("  -d*omain <domain>       Domain (default: \"\"). Can use -domain or -d");
		Console.WriteLine("");
		SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
		Console.WriteLine("Examples:");
		SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
		Console.WriteLine("viewmovie");
		Console.WriteLine("viewmovie Clip");
		Console.WriteLine("viewmovie V:/default/Clip");
		Console.WriteLine("viewmovie -h MX-123 V:/default/Clip");
	}

	[STAThread]
	static int Main(string[] args)
	{
		AppServerMgrProxy appServerMgrProxy = null;
		IAppServer appServer = null;
		IMediaMgr mediaMgr = null;
		// Element 0 of the command-line arguments is the program path, used both as the app name
		// and as the prefix of the app id.
		string programName = System.Environment.GetCommandLineArgs()[0];
		// The "N" format gives 32 hex digits without hyphens, so every run gets a distinct app id.
		string sAppId = programName + "_" + Guid.NewGuid().ToString("N");
		string username = "Administrator";
		string password = "adminK2";
		string domain = "";
		string movieName = "";
		string host = "";
		// Subscribing before any connection means Ctrl-C during a blocking connect or prompt ends
		// the process at once.
		consoleCtrl.ControlEvent += new ConsoleCtrl.ControlEventHandler(inputHandler);

		try
		{
			Arguments CommandLine = new Arguments(args);
			string[] defaultArgs = CommandLine.DefaultArguments;

			// Any of these switches prints usage and returns 1 before a connection is made; keys
			// match case-insensitively because StringDictionary lowercases them.
			if (CommandLine.Exists("?", "help", "usage"))
			{
				Usage();
				return 1;
			}

			// Value returns the first alias present, so when both -host and -h are given -host
			// wins; when neither is given, localhost is used.
			host = CommandLine.Value("localhost", "host", "h");
			username = CommandLine.Value("administrator", "username", "user", "u");
			password = CommandLine.Value("adminK2", "password", "pass", "pw", "p");
			domain = CommandLine.Value("", "domain", "d");

			// Only the first free-standing token becomes the movie name; any further ones are
			// ignored.
			if (defaultArgs.Length > 0)
			{
				movieName = defaultArgs[0];
			}
			appServerMgrProxy = new AppServerMgrProxy();
			appServerMgrProxy.SetHost(host);
			appServerMgrProxy.SetUserCredentials(username, password, domain, false);
			bool bConnectedToAppServer = false;
			Exception connectException = null;
			try
			{
				// A connection exception is kept, so its cause is shown with the failure message, which
				// exits with -1.
				bConnectedToAppServer = appServerMgrProxy.Connect();
			}
			catch (Exception ex) { connectException = ex; }
			// Both a false result from Connect and an exception thrown by Connect end up here.
			if (!bConnectedToAppServer)
			{
				appServerMgrProxy = null;
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red));
				Console.Write("ERROR:");
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
				Console.Write(" Could not connect to AppService on host ");
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red | ConsoleColor.Green));
				Console.Write(host);
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
				Console.WriteLine(".");
				if (connectException != null)
					Console.WriteLine(connectException.Message);
				Console.WriteLine("Double-check the host name.");


				return -1;
			}
			Console.WriteLine("Successfully connected to AppService on {0}.", host);
			bool error = false;
			appServer = appServerMgrProxy.CreateAppServer(sAppId, programName, out error);

			mediaMgr = appServer.CreateMediaMgr(programName);

			if (movieName.Length == 0) // No movie name provided
			{
				Console.Write("Which asset do you want to view? [V:/default/Clip]: ");
				movieName = Console.ReadLine();
				// Input that has ended (null) takes the default too.
				if (string.IsNullOrEmpty(movieName))
					movieName = "V:/default/Clip";
			}

			// No path specified, use current bin
			if (-1 == movieName.IndexOf("/") && -1 == movieName.IndexOf("\\"))
			{
				// A name with neither a slash nor a backslash is treated as a bare clip name; for
				// example, if GetCurrentBin fills in "V:" and "default", "Clip" becomes
				// "V:/default/Clip".
				string sCurrentBinHost = "";
				string sCurrentBin = "";
				mediaMgr.GetCurrentBin(ref sCurrentBinHost, ref sCurrentBin);
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
				Console.WriteLine("No bin specified for clip. Using current bin: \"{0}/{1}\"", sCurrentBinHost, sCurrentBin);
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
				movieName = sCurrentBinHost + "/" + sCurrentBin + "/" + movieName;
			}

			// The prefix is added to every name, so "V:/default/Clip" becomes
			// "edl/cmf//local/V:/default/Clip"; AssetExists and GetProperty both receive this
			// form.
			movieName = "edl/cmf//local/" + movieName; // Fully qualify asset path

			if (!mediaMgr.AssetExists(movieName))
			{
				Console.WriteLine();
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red));
				Console.Write("ERROR:");
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red | ConsoleColor.Green));
				Console.Write(" \"{0}\"", movieName);
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
				Console.Write(" does not exist on host ");
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red | ConsoleColor.Green));
				Console.Write(host);
				SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
				Console.WriteLine(".");
				Console.WriteLine("Double-check the clip name and host name.");
			SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
				return -1;
			}
			// The property is cast to string; a non-string value would raise InvalidCastException,
			// which is a SystemException and is caught below.
			string sSummary = (string)mediaMgr.GetProperty(movieName, "summary");
			Console.WriteLine(sSummary);
		}
		catch (System.SystemException ex)
		{
			// Only exceptions derived from SystemException are reported here; any others propagate
			// out of Main after the finally block runs.
			SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red));
			Console.Write("ERROR:");
			SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Bright | ConsoleColor.Red | ConsoleColor.Green));
			Console.Write(" Exception caught trying to view ");
			Console.WriteLine("clip \"{0}\" on host \"{1}\"", movieName, host);
			SetConsoleTextAttribute(hConsole, (int)(ConsoleColor.Red | ConsoleColor.Green | ConsoleColor.Blue));
			Console.WriteLine();
			Console.WriteLine(ex);
			return -1;
		}
		finally
		{
			// On every path the media manager is disposed before the connection that created it is
			// closed.
			if (mediaMgr != null)
				((IDisposable)mediaMgr).Dispose();
			// CloseConnection still runs when CreateMediaMgr threw, as long as the app server was
			// created.
			if (appServer != null)
				appServer.CloseConnection();
		}

		// Only success reaches this and returns 0.
		return 0;
	}

	/// <summary>
	/// Parses tokens into named parameters and free-standing default arguments; when standard input
	/// is not a console, its tokens separated by spaces or commas are placed ahead of the real
	/// arguments.
	/// </summary>
	public class Arguments
	{

		// Variables
		private StringDictionary Parameters;
		/// <summary>
		/// Tokens not consumed as a parameter or as a parameter's value, in the order they were
		/// seen.
		/// </summary>
		private ArrayList defaultArguments;

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr GetStdHandle(int stdHandle);

		/// <summary>
		/// Used as a probe: failure on the stdin handle is taken to mean input is redirected rather
		/// than coming from a console.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool PeekConsoleInput(IntPtr consoleHandle,
			[Out] InputRecord[] buffer, uint bufLength, out uint numOfEvents);

		internal class Constants
		{
			internal const int StdInput = -10;
			internal const int StdOutput = -11;
			internal const int StdError = -12;
			internal static readonly IntPtr InvalidHandle = new IntPtr(-1);
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct COORD
		{
			internal short X;
			internal short Y;
		}

		internal enum EventTypes : ushort
		{
			KeyEvent = 0x0001,
			MouseEvent = 0x0002,
			WindowBufSizeEvent = 0x0004,
			MenuEvent = 0x0008,
			FocusEvent = 0x0010
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct FocusEventRecord
		{
			internal bool setFocus;
		}

		internal struct InputRecord
		{
			internal EventTypes eventType;
			internal KeyEventRecord keyEvent;
			internal MouseEventRecord mouseEvent;
			internal WindowBufSize bufSize;
			internal MenuEventRecord menuEvent;
			internal FocusEventRecord focusEvent;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct KeyEventRecord
		{
			internal bool keyDown;
			internal ushort repeatCount;
			internal ushort virtualKeyCode;
			internal ushort virtualScanCode;
			internal char unicodeChar;
			internal uint controlKeyState;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct MenuEventRecord
		{
			internal uint cmdId;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct MouseEventRecord
		{
			internal COORD mousePosition;
			internal uint buttonState;
			internal uint controlKeyState;
			internal uint eventFlags;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct WindowBufSize
		{
			internal COORD size;
		}

		// Constructor
		public Arguments(string[] Args)
		{
			Parameters = new StringDictionary();
			defaultArguments = new ArrayList();

			ArrayList commandLine = new ArrayList(Args);

			IntPtr handle = GetStdHandle(Constants.StdInput);

			InputRecord[] peekBuffer = new InputRecord[1];
			uint numEvents = 0;

			// Every field of the single record is zeroed before the peek; afterwards only whether
			// the call succeeded is used.
			peekBuffer[0].mouseEvent.mousePosition.X = 0;
			peekBuffer[0].mouseEvent.mousePosition.Y = 0;
			peekBuffer[0].mouseEvent.buttonState = 0;
			peekBuffer[0].mouseEvent.controlKeyState = 0;
			peekBuffer[0].mouseEvent.eventFlags = 0;

			peekBuffer[0].bufSize.size.X = 0;
			peekBuffer[0].bufSize.size.Y = 0;

			peekBuffer[0].menuEvent.cmdId = 0;

			peekBuffer[0].focusEvent.setFocus = false;

			peekBuffer[0].eventType = (EventTypes)0;
			peekBuffer[0].keyEvent.controlKeyState = 0;

			if (!PeekConsoleInput(handle, peekBuffer, (uint)peekBuffer.Length, out numEvents))
			{
				// Counts the tokens inserted so far, so piped tokens keep their order and all sit
				// before the original arguments; for example, piped "a,b" with argument c gives a,
				// b, c.
				int insertPosition = 0;
				String inputLine = Console.In.ReadLine();
				while (inputLine != null)
				{
					// Split on spaces and commas, so we get a normal command line.

					String[] parms = inputLine.Split(new char[] { ' ', ',' });

					foreach (String p in parms)
					{
						// Empty pieces from adjacent separators are dropped.
						if (p.Trim() != "")
						{
							commandLine.Insert(insertPosition, p);
							insertPosition++;
						}
					}
					// Reads to the end of input, so a piped stream must close before parsing goes
					// on.
					inputLine = Console.In.ReadLine();
				}
			}
			Args = (string[])commandLine.ToArray(typeof(System.String));
			commandLine.Clear();
			// Splits off a leading -, -- or / and the first = inside a token.
			Regex Spliter = new Regex(@"^-{1,2}|^/|=",
				RegexOptions.IgnoreCase | RegexOptions.Compiled);

			// Strips one optional leading quote and one optional trailing quote of either kind;
			// the two quotes need not match.
			Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
				RegexOptions.IgnoreCase | RegexOptions.Compiled);

			// Name of a parameter that has been seen but has not yet taken a value.
			string Parameter = null;
			string[] Parts;

			// Valid parameters forms:
			// {-,/,--}param{ ,=,:}((",')value(",'))
			// Examples: 
			// -param1 value1 --param2 /param3:"Test-:-work" 
			//   /param4=happy -param5 '--=nice=--'
			foreach (string Txt in Args)
			{
				// Look for new parameters (-,/ or --) and a
				// possible enclosed value (=,:)
				Parts = Spliter.Split(Txt, 3);

				// Traces: "Clip" gives one part, "-h" gives ["", "h"] and "--user=bob" gives ["",
				// "user", "bob"]. With the limit of 3, "-a=b=c" keeps "b=c" as the value.
				// "V:/default/Clip" has no leading dash or slash, so it stays one part.
				switch (Parts.Length)
				{
					// Parameter = value, based on spliting a
					// string without parameter delimiter
					case 1:
						// A pending parameter takes this token as its value; the first value set
						// for a name is kept and later repeats are dropped.
						if (Parameter != null)
						{
							if (!Parameters.ContainsKey(Parameter))
							{
								Parts[0] = Remover.Replace(Parts[0], "$1");
								Parameters.Add(Parameter, Parts[0]);
							}
							Parameter = null;
						}
						else
						   // No parameter: default argument
						   defaultArguments.Add(Txt);
						break;

					// A new switch: a previous switch that got no value becomes a flag with the
					// value "true".
					case 2:
						if (Parameter != null && !Parameters.ContainsKey(Parameter))
							Parameters.Add(Parameter, "true");

						Parameter = Parts[1];
						break;

					case 3:
						// Parameter with enclosed value
						if (Parameter != null)
							if (!Parameters.ContainsKey(Parameter))
								Parameters.Add(Parameter, "true");

						Parameter = Parts[1];

						// Remove possible enclosing characters (",')
						if (!Parameters.ContainsKey(Parameter))
						{
							Parts[2] = Remover.Replace(Parts[2], "$1");
							Parameters.Add(Parameter, Parts[2]);
						}
						// The value was inline, so the next token is not taken as this parameter's
						// value.
						Parameter = null;
						break;
				}
			}

			// In case a parameter is still waiting
			if (Parameter != null)
				if (!Parameters.ContainsKey(Parameter))
					Parameters.Add(Parameter, "true");
		}

		// Retrieve a parameter value 
		public string this[string Param]
		{
			get
			{
				// StringDictionary returns null for a missing key and matches keys
				// case-insensitively.
				return (Parameters[Param]);
			}
		}

		/// <summary>
		/// True when any one of the aliases was given, including as a flag holding "true".
		/// </summary>
		public bool Exists(params string[] Params)
		{
			foreach (string Param in Params)
			{
				if (Parameters[Param] != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Aliases are tried in the order passed; the default is returned only when none of them
		/// was given.
		/// </summary>
		public string Value(string defaultValue, params string[] Params)
		{
			foreach (string Param in Params)
			{
				if (Parameters[Param] != null)
				{
					return Parameters[Param];
				}
			}
			return defaultValue;
		}

		public string[] DefaultArguments
		{
			get
			{
				// Builds a new array on each call.
				return (string[])defaultArguments.ToArray(typeof(System.String));
			}

		}
	}

	/// <summary>
	/// Only Ctrl-C is acted on; it exits the process with code -1.
	/// </summary>
	public static void inputHandler(ConsoleCtrl.ConsoleEvent consoleEvent)
	{
		if (consoleEvent == ConsoleCtrl.ConsoleEvent.CtrlC)
		{
			Console.WriteLine("\nCtrl-C: Exiting...");
			Environment.Exit(-1);
		}
	}

	/// <summary>
	/// Registers a native console control handler and relays each control event to the managed
	/// ControlEvent subscribers.
	/// </summary>
	public class ConsoleCtrl : IDisposable
	{
		public enum ConsoleEvent
		{
			CtrlC = 0,
			CtrlBreak = 1,
			CtrlClose = 2,
			CtrlLogoff = 5,
			CtrlShutdown = 6
		}

		public delegate void ControlEventHandler(ConsoleEvent consoleEvent);
		/// <summary>
		/// Holds the delegate passed to native code so it is not garbage-collected while still
		/// registered.
		/// </summary>
		private ControlEventHandler eventHandler;

		[DllImport("kernel32.dll")]
		static extern bool SetConsoleCtrlHandler(ControlEventHandler e, bool add);

		public event ControlEventHandler ControlEvent;

		public ConsoleCtrl()
		{
			eventHandler = new ControlEventHandler(Handler);
			SetConsoleCtrlHandler(eventHandler, true);
		}

		~ConsoleCtrl()   // destructor
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Unregisters once and clears the field, so a second call from Dispose or the finalizer
		/// does nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (eventHandler != null)
			{
				SetConsoleCtrlHandler(eventHandler, false);
				eventHandler = null;
			}
		}

		/// <summary>
		/// Events that arrive with no subscribers are ignored.
		/// </summary>
		private void Handler(ConsoleEvent consoleEvent)
		{
			if (ControlEvent != null)
				ControlEvent(consoleEvent);
		}
	}
}
