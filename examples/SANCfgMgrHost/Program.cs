namespace SANCfgMgrHost
{
    using System;
    using System.Collections;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using System.Runtime.Remoting.Lifetime;
    using System.Threading;
    using IxmeZo.Utility.SANConfig.SANCfgMgr;
    using IxmeZo.Utility.ServerUtil;

    /// <summary>
    /// Does the host's part for SANCfgMgr: publishes one SANConfigMgr over remoting on loopback as
    /// tcp://127.0.0.1:TcpPort/SANCfgMgr (TcpPort of the channel settings) and serves it until
    /// stopped. Given system ids, it calls GetConfiguration of each through that URL as a client
    /// does, prints each answer on a line and exits.
    /// Usage: SANCfgMgrHost.exe [sanId ...]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            int httpPort, tcpPort, timeout;
            ChannelSettings.GetSANConfigChannelSettings("IxmeZo K2 Config", out httpPort, out tcpPort, out timeout);
            IDictionary properties = new Hashtable();
            properties["port"] = tcpPort;
            properties["bindTo"] = "127.0.0.1";
            ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
            LifetimeServices.LeaseTime = TimeSpan.Zero;
            RemotingServices.Marshal(new SANConfigMgr(), "SANCfgMgr");
            string url = "tcp://127.0.0.1:" + tcpPort + "/SANCfgMgr";
            Console.WriteLine("SANCfgMgr at " + url);
            if (args.Length == 0)
                Thread.Sleep(Timeout.Infinite);

            ISANCfgMgr client = (ISANCfgMgr)Activator.GetObject(typeof(ISANCfgMgr), url);
            foreach (string sanId in args)
                Console.WriteLine(client.GetConfiguration(sanId));
        }
    }
}
