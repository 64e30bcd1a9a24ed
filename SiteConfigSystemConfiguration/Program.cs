/*
 * Configures a Windows machine so it can be reached and managed remotely. It reads one optional
 * switch, classifies the running OS by version number, then runs a fixed sequence of firewall,
 * registry and power changes, and may offer to restart the machine. Main sets the static fields
 * osType and indicateReboot before any step runs, and the step methods read osType to choose
 * between legacy netsh firewall commands and advfirewall commands. Each external tool is run
 * through RunProcessAndWait, which blocks until the tool exits, so the steps run strictly one
 * after another. An exception from any step ends in Main's catch, which prints it and writes it to
 * the event log.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace SiteConfigSystemConfiguration
{
    class Program
    {
        /// <summary>
        /// Classification of the running OS, made once in Main. Unknown stops the program before
        /// any system change is made.
        /// </summary>
        private enum OS
        {
            WinXP,
            Win2K3,
            WinVistaAndGreater,
            Unknown
        };

        private EventLog log = new EventLog();

        static OperatingSystem osInfo;
        /// <summary>
        /// Set only in Main before ConfigureForConnection is called. The step methods branch on it,
        /// so calling them before Main has classified the OS would see the default value, WinXP.
        /// </summary>
        static OS osType;
        /// <summary>
        /// Event source name used by the catch in Main. It has to be registered before the try,
        /// because writing an entry needs an existing source.
        /// </summary>
        static string sSource;
        static string sLog;
        /// <summary>
        /// True when the user is asked whether to restart after configuration. It is false only for
        /// the -n switch.
        /// </summary>
        static bool indicateReboot;

        static void Main(string[] args)
        {
            // Two or more arguments exit silently. For example "-r -n" changes nothing and
            // registers no event source.
            if (args.Length > 1)
                return;

            // No argument behaves like -r. The comparisons ignore case, so "-R" and "-N" are
            // accepted too. Any other single argument returns without doing anything.
            if (args.Length == 0)
            {
                indicateReboot = true;
            }
            else if (String.Compare(args[0], "-r", true) == 0)
            {
                indicateReboot = true;
            }
            else if (String.Compare(args[0], "-n", true) == 0)
            {
                indicateReboot = false;
            }
            else
                return;

            sSource = "SiteConfig Connectivity Kit";
            // The Application log is used only when the source does not exist yet and has to be
            // created.
            sLog = "Application";

            // Create the source, if it does not already exist.

            if (!EventLog.SourceExists(sSource))
            {
                // This registration is outside the try below, so an exception here, for instance
                // from lacking rights to create a source, is not caught and ends the program.
                EventLog.CreateEventSource(sSource, sLog);
            }

            Console.WriteLine("Configuring system for SiteConfig connectivity.  This may take several minutes..........");
            
            try
            {
                osInfo = Environment.OSVersion;

                // Classification by major.minor. 5.1 maps to WinXP, and so does 5.0 because of the
                // <= test. 5.2 maps to Win2K3, every 6.x maps to WinVistaAndGreater, and any other
                // major, such as 10, is Unknown.
                switch (osInfo.Version.Major)
                {
                    case 5:
                        // WinXP = 5.1, Win2003 = 5.2
                        if (osInfo.Version.Minor <= 1)
                        {
                            osType = OS.WinXP;
                        }
                        else if (osInfo.Version.Minor == 2)
                        {
                            osType = OS.Win2K3;
                        }
                        else
                        {
                            osType = OS.Unknown;
                        }                            
                        break;
                    case 6:
                        osType = OS.WinVistaAndGreater;
                        break;
                    default:
                        osType = OS.Unknown;
                        break;
                }

                // This exit happens before ConfigureForConnection, so an unrecognised version gets
                // no changes. The message goes only to the console, not to the event log.
                if (osType == OS.Unknown)
                {
                    Console.WriteLine("Unsupported operating system detected.  SiteConfig will be unable to manage this system.");
                    return;
                }

                ConfigureForConnection();

                if (indicateReboot)
                {
                    Console.WriteLine("System configuration is complete.  Do you want to restart your system now (Y/N)?");
                    string sChoice = Console.ReadLine();

                    // Only a single 'y' or 'Y' triggers the restart. Input such as "yes", an empty
                    // line, ended input or anything else gets the reminder instead.
                    if (sChoice != null && sChoice.Length == 1)
                    {
                        if ((sChoice[0] == 'y') || (sChoice[0] == 'Y'))
                        {
                            Console.WriteLine("Restart initiated...");
                            // shutdown -r -t 2 requests a restart after a two-second delay.
                            // Process.Start returns at once, and the ReadLine after it keeps the
                            // console open until the restart closes it or the user presses Enter.
                            ProcessStartInfo processStartInfo = new ProcessStartInfo("shutdown.exe");
                            processStartInfo.Arguments = "-r -t 2";
                            processStartInfo.UseShellExecute = false;
                            processStartInfo.RedirectStandardError = true;
                            processStartInfo.RedirectStandardInput = true;
                            processStartInfo.RedirectStandardOutput = true;
                            processStartInfo.CreateNoWindow = true;

                            Process.Start(processStartInfo);

                            Console.ReadLine();
                        }
                        else
                        {
                            Console.WriteLine("You must restart system for changes to take effect.");
                            Console.ReadLine();
                        }
                    }
                    else
                    {
                        Console.WriteLine("You must restart system for changes to take effect.");
                        Console.ReadLine();
                    }
                }
                else
                {
                    // Nothing waits for input on this path, so a run with -n ends right after
                    // printing the reminder.
                    Console.WriteLine("You must restart system for changes to take effect.");
                }
            }
            catch (Exception exc)
            {
                // Only the exception message is reported, not its type or stack trace. The entry
                // is written under the source registered before the try.
                Console.WriteLine("An exception occurred:  " + exc.Message);
                EventLog.WriteEntry(sSource, "An exception occurred:  " + exc.Message);
            }
        }

        /// <summary>
        /// The steps run in a fixed order, and EnableNetConfigProtocol runs last. The first step that
        /// throws skips every step after it, and its exception reaches Main, which reports it instead
        /// of completion.
        /// </summary>
        private static void ConfigureForConnection()
        {
            try
            {
                EnableRemoteAdministration();
                EnablePing();
                EnableRemoteDesktop();
                DisableForceGuest();
                DisableHibernation();
                EnableAdministrativeShares();
                
                // Interactive services, the token filter policy and the dynamic port range are
                // changed only on major version 6. They run after the common steps and before the
                // NetConfig ports.
                if (osType == OS.WinVistaAndGreater)
                {
                    EnableInteractiveServices();
                    EnableRunningAsAdministrator();
                    ConfigureDynamicPortRange();
                }

                EnableNetConfigProtocol();
            }
            catch
            {
                throw;
            }
        }

        private static void EnablePing()
        {
            Console.WriteLine("Enabling ping through the Windows Firewall.");
            // The legacy netsh firewall context is used here on every supported version. The file
            // sharing and Remote Desktop steps instead switch to advfirewall on version 6.
            RunProcessAndWait("netsh.exe", "firewall set icmpsetting 8 enable");
        }
        
        private static void EnableNetConfigProtocol()
        {
            Console.WriteLine("Enabling the NetConfig protocol ports through the Windows Firewall.");
            // Opens three consecutive TCP ports, 18262 to 18264, in the current firewall profile
            // only. Each netsh call finishes before the next starts.
            RunProcessAndWait("netsh.exe", "firewall set portopening protocol=TCP port=18262 name=gv-pf mode=ENABLE profile=CURRENT");
            RunProcessAndWait("netsh.exe", "firewall set portopening protocol=TCP port=18263 name=NetConfigDeviceChannel mode=ENABLE profile=CURRENT");
            RunProcessAndWait("netsh.exe", "firewall set portopening protocol=TCP port=18264 name=NetConfigControlPointChannel mode=ENABLE profile=CURRENT");
        }

        private static void EnableRemoteAdministration()
        {
            Console.WriteLine("Enabling remote administration through the Windows Firewall.");
            RunProcessAndWait("netsh.exe", "firewall set service RemoteAdmin enable");
        }

        private static void EnableAdministrativeShares()
        {
            Console.WriteLine("Enabling the administrative shares ADMIN$ and IPC$.");
            // The key is opened writable. If it is missing, OpenSubKey yields null and both share
            // values are left alone, but the SMB firewall opening below still runs.
            using (RegistryKey lanManServerKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\LanmanServer\Parameters", true))
            {
                if (lanManServerKey != null)
                {
                    // Each value is written only when it is absent or differs from 1, so running
                    // the tool a second time changes nothing here.
                    object oValue = lanManServerKey.GetValue("AutoShareServer");

                    if (oValue != null)
                    {
                        // The cast expects a DWORD. A value stored as another type, such as a
                        // string, throws InvalidCastException, and that skips this step and every
                        // later step.
                        if ((Int32)oValue != 1)
                        {
                            lanManServerKey.SetValue("AutoShareServer", 1, RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        lanManServerKey.SetValue("AutoShareServer", 1, RegistryValueKind.DWord);
                    }

                    oValue = lanManServerKey.GetValue("AutoShareWks");

                    if (oValue != null)
                    {
                        if ((Int32)oValue != 1)
                        {
                            lanManServerKey.SetValue("AutoShareWks", 1, RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        lanManServerKey.SetValue("AutoShareWks", 1, RegistryValueKind.DWord);
                    }
                }
            }

            Console.WriteLine("Enabling SMB, IPC$ and ADMIN$ through the Windows Firewall.");
            RunProcessAndWait("netsh.exe", "firewall set portopening protocol=TCP port=445 name=smb_port mode=ENABLE profile=CURRENT");

            // An Unknown osType never reaches this point because Main returns first, so exactly
            // one of these branches runs.
            if ((osType == OS.Win2K3) || (osType == OS.WinXP))
            {
                Console.WriteLine("Enabling file and printer sharing through the Windows Firewall.");
                RunProcessAndWait("netsh.exe", "firewall set service FileAndPrint");
            }
            else if (osType == OS.WinVistaAndGreater)
            {
                Console.WriteLine("Enabling file and printer sharing through the Windows Firewall.");
                RunProcessAndWait("netsh.exe", "advfirewall firewall set rule group=\"File and Printer Sharing\" new enable=Yes");
            }
        }

        private static void DisableHibernation()
        {
            Console.WriteLine("Disabling system hibernation.");
            RunProcessAndWait("powercfg.exe", "-h off");
        }
            
        private static void EnableRunningAsAdministrator()
        {
            Console.WriteLine("Allowing remote operations to be run as administrators.");
            // LocalAccountTokenFilterPolicy is set to 1 under the same absent-or-different rule. A
            // missing Policies\System key skips the step without error.
            using (RegistryKey policiesKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", true))
            {
                if (policiesKey != null)
                {
                    object oValue = policiesKey.GetValue("LocalAccountTokenFilterPolicy");

                    if (oValue != null)
                    {
                        if ((Int32)oValue != 1)
                        {
                            policiesKey.SetValue("LocalAccountTokenFilterPolicy", 1, RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        policiesKey.SetValue("LocalAccountTokenFilterPolicy", 1, RegistryValueKind.DWord);
                    }
                }
            }
        }

        private static void ConfigureDynamicPortRange()
        {
            Console.WriteLine("Configuring dynamic port range to be from 52152 through 65535");

            // netsh takes a starting port and a count. Here 52152 + 13383 = 65535. TCP and UDP are
            // set by separate calls with identical values.
            RunProcessAndWait("netsh.exe", "int ipv4 set dynamicport tcp start=52152 num=13383");
            RunProcessAndWait("netsh.exe", "int ipv4 set dynamicport udp start=52152 num=13383");
        }

        private static void EnableInteractiveServices()
        {
            Console.WriteLine("Enabling interactive services.");
            // NoInteractiveServices is forced to 0 when it is absent or nonzero. A missing key
            // leaves the value unset without error.
            using (RegistryKey windowsKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Windows", true))
            {
                if (windowsKey != null)
                {
                    object oValue = windowsKey.GetValue("NoInteractiveServices");

                    if (oValue != null)
                    {
                        if ((Int32)oValue != 0)
                        {
                            windowsKey.SetValue("NoInteractiveServices", 0, RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        windowsKey.SetValue("NoInteractiveServices", 0, RegistryValueKind.DWord);
                    }
                }
            }

            Console.WriteLine("Enabling the Interactive Services Detection service.");
            // Start 2 is the Windows service start type for automatic start. It is written only
            // when absent or different, and a missing UI0Detect key is skipped silently.
            using (RegistryKey ui0Detect = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\UI0Detect", true))
            {
                if (ui0Detect != null)
                {
                    object oValue = ui0Detect.GetValue("Start");

                    if (oValue != null)
                    {
                        if ((Int32)oValue != 2)
                        {
                            ui0Detect.SetValue("Start", 2, RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        ui0Detect.SetValue("Start", 2, RegistryValueKind.DWord);
                    }
                }
            }
        }

        private static void EnableRemoteDesktop()
        {
            Console.WriteLine("Enabling Remote Desktop.");
            // fDenyTSConnections 0 allows incoming Remote Desktop connections. It follows the same
            // absent-or-different rule as the other registry steps.
            using (RegistryKey termServerKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Terminal Server", true))
            {
                if (termServerKey != null)
                {
                    object oValue = termServerKey.GetValue("fDenyTSConnections");

                    if (oValue != null)
                    {
                        if ((Int32)oValue != 0)
                        {
                            termServerKey.SetValue("fDenyTSConnections", 0, RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        termServerKey.SetValue("fDenyTSConnections", 0, RegistryValueKind.DWord);
                    }
                }
            }

            // XP and 2003 get a legacy port exception for TCP 3389. Version 6 gets the
            // authentication change and the built-in "remote desktop" rule group instead.
            if ((osType == OS.Win2K3) || (osType == OS.WinXP))
            {

                Console.WriteLine("Setting Remote Desktop exception for the Windows Firewall.");
                RunProcessAndWait("netsh.exe", "firewall set portopening protocol=TCP port=3389 name=TS mode=ENABLE profile=CURRENT");
            }
            else if (osType == OS.WinVistaAndGreater)
            {
                Console.WriteLine("Disabling user authentication associated with Remote Desktop.");
                // This path names ControlSet001 directly rather than CurrentControlSet. Setting
                // UserAuthentication to 0 means connections no longer require authentication
                // before the session is created. The key is left untouched when it does not exist.
                using (RegistryKey termServerKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\Control\Terminal Server\WinStations\RDP-Tcp", true))
                {
                    if (termServerKey != null)
                    {
                        object oValue = termServerKey.GetValue("UserAuthentication");

                        if (oValue != null)
                        {
                            if ((Int32)oValue != 0)
                            {
                                termServerKey.SetValue("UserAuthentication", 0, RegistryValueKind.DWord);
                            }
                        }
                        else
                        {
                            termServerKey.SetValue("UserAuthentication", 0, RegistryValueKind.DWord);
                        }
                    }
                }

                Console.WriteLine("Setting Remote Desktop exception for the Windows Firewall.");
                RunProcessAndWait("netsh.exe", "advfirewall firewall set rule group=\"remote desktop\" new enable=\"yes\"");
            }
        }

        private static void DisableForceGuest()
        {
            Console.WriteLine("Disabling the Windows Force Guest feature for WMI operations.");
            // CreateSubKey opens the key for writing and creates it when missing. For that reason
            // there is no null check here, unlike the steps that use OpenSubKey.
            using (RegistryKey lsa = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa"))
            {
                object forceGuest = lsa.GetValue("forceguest");

                if (forceGuest == null)
                {
                    lsa.SetValue("forceguest", 0, RegistryValueKind.DWord);
                }
                else
                {
                    // Only a value of exactly 1 is rewritten. Any other existing value, such as 2,
                    // is kept, whereas the other registry steps reset anything that differs from
                    // their target.
                    if ((Int32)forceGuest == 1)
                    {
                        lsa.SetValue("forceguest", 0, RegistryValueKind.DWord);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the tool hidden, with all three standard streams redirected, and blocks until it
        /// exits. The exit code is never read, so a command that runs but fails does not stop later
        /// steps. Only a failure to start the process, such as a missing executable, throws and
        /// ends ConfigureForConnection.
        /// </summary>
        private static void RunProcessAndWait(string processName, string commandLine)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo(processName);
            processStartInfo.Arguments = commandLine;
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardError = true;
            processStartInfo.RedirectStandardInput = true;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.CreateNoWindow = true;

            Process process = Process.Start(processStartInfo);
            // Waiting here is what keeps the steps in order. For example, the advfirewall rule
            // change never overlaps the earlier port opening.
            process.WaitForExit();
            process.Dispose();
        }
    }
}
