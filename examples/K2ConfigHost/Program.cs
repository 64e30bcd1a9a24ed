namespace K2ConfigHost
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Threading;
    using K2ConfigWCFService;

    /// <summary>
    /// Does the WCF host's part for K2ConfigService: creates the event source NetworkConfigSource
    /// in NetworkConfigLog as its installer would, then serves IK2ConfigService over REST
    /// (WebServiceHost, WebHttpBinding) at K2CONFIG_ADDRESS, default http://127.0.0.1:18270/K2ConfigService/,
    /// until it is stopped.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            if (!EventLog.SourceExists("NetworkConfigSource"))
                EventLog.CreateEventSource("NetworkConfigSource", "NetworkConfigLog");

            Uri address = new Uri(Environment.GetEnvironmentVariable("K2CONFIG_ADDRESS") ?? "http://127.0.0.1:18270/K2ConfigService/");
            using (WebServiceHost host = new WebServiceHost(typeof(K2ConfigService), address))
            {
                host.AddServiceEndpoint(typeof(IK2ConfigService), new WebHttpBinding(), "");
                host.Open();
                Console.WriteLine("K2ConfigService listening at " + address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
