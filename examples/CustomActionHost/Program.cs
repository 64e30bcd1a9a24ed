namespace CustomActionHost
{
    using System;
    using System.Collections;
    using System.Configuration.Install;

    /// <summary>
    /// Does the installer host's part for the custom action: Mono's installutil gives installers an
    /// empty context, so this hands it "appDir" as Windows Installer does, then calls Install.
    /// Usage: CustomActionHost.exe appDir
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            SystemConfigurationCustomAction.CustomAction action = new SystemConfigurationCustomAction.CustomAction();
            action.Context = new InstallContext();
            action.Context.Parameters["appDir"] = args[0];
            action.Install(new Hashtable());
        }
    }
}
