/*
 * During installation, runs a configuration executable from the install directory with the
 * argument -n, waits for it to exit, then continues the standard install steps.
 */
namespace SystemConfigurationCustomAction
{
    using IxmeZo.ProductFrame;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// RunInstaller(true) lets installer tooling find this class and call its Install override.
    /// </summary>
    [RunInstaller(true)]
    public class CustomAction : Installer
    {
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            ProcessStartInfo configSystemConfigurationInfo = new ProcessStartInfo();
            configSystemConfigurationInfo.FileName = System.IO.Path.Combine(Context.Parameters["appDir"], "SiteConfigSystemConfiguration.exe");
            configSystemConfigurationInfo.Arguments = "-n";
            configSystemConfigurationInfo.UseShellExecute = true;
            Process process = Process.Start(configSystemConfigurationInfo);
            // Blocking here means base.Install runs only after the tool has exited.
            process.WaitForExit();
            process.Dispose();

            base.Install(stateSaver);
        }
    }
}
