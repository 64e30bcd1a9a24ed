using System.ServiceProcess;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            // 
            // More than one user Service may run within the same process. To add
            // another service to this process, change the following line to
            // create a second service object. For example,
            //
            //   ServicesToRun = new ServiceBase[] {new Service1(), new MySecondUserService()};
            //
            ServicesToRun = new ServiceBase[] { new Service1() };
            // Hands the services to the Service Control Manager and blocks until all of them have
            // stopped.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
