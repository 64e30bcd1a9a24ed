using System;
using Microsoft.Win32;

namespace IxmeZo.Utility.ServerUtil
{
    /// <summary>
    /// The remoting channel settings of a server application, from the values of
    /// HKLM\SOFTWARE\IxmeZo Group\&lt;appName&gt;: HttpPort (8090, the K2 nodes' configuration
    /// services), TcpPort (8091, where the application itself is served), Timeout (milliseconds,
    /// 30000) and StorageUtilityPort (8092, the storage manager of a K2 node).
    /// </summary>
    public static class ChannelSettings
    {
        public static void GetSANConfigChannelSettings(string appName, out int httpPort, out int tcpPort, out int timeout)
        {
            httpPort = Setting(appName, "HttpPort", 8090);
            tcpPort = Setting(appName, "TcpPort", 8091);
            timeout = Setting(appName, "Timeout", 30000);
        }

        public static void GetStorageUtilityChannelSettings(string appName, out int port)
        {
            port = Setting(appName, "StorageUtilityPort", 8092);
        }

        static int Setting(string appName, string name, int defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IxmeZo Group\" + appName))
                return key == null ? defaultValue : Convert.ToInt32(key.GetValue(name, defaultValue));
        }
    }
}
