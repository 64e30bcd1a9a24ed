namespace ScheduleEditorHost
{
    using System;
    using System.Collections;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using System.Runtime.Remoting.Lifetime;
    using System.Threading;

    /// <summary>
    /// Does the application server's part for one schedule editor client: creates a ScheduleEditor
    /// over the native editor, names its client, publishes it over remoting on loopback as
    /// tcp://127.0.0.1:port/ScheduleEditor.rem and serves it until its lease has ended.
    /// Usage: ScheduleEditorHost.exe port clientHostName [leaseSeconds]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 2)
            {
                LifetimeServices.LeaseTime = LifetimeServices.RenewOnCallTime = TimeSpan.FromSeconds(int.Parse(args[2]));
                LifetimeServices.LeaseManagerPollTime = TimeSpan.FromSeconds(1);
            }
            IDictionary properties = new Hashtable();
            properties["port"] = args[0];
            properties["bindTo"] = "127.0.0.1";
            ChannelServices.RegisterChannel(new TcpServerChannel(properties, null), false);

            IxmeZo.Mseries.ScheduleEditor.ScheduleEditor editor = new IxmeZo.Mseries.ScheduleEditor.ScheduleEditor(AppServer.ScheduleEditor.Create());
            editor.ClientHostName = args[1];
            RemotingServices.Marshal(editor, "ScheduleEditor.rem");
            Console.WriteLine("ScheduleEditor for {0} at tcp://127.0.0.1:{1}/ScheduleEditor.rem", editor.ClientHostName, args[0]);

            ILease lease = (ILease)RemotingServices.GetLifetimeService(editor);
            while (lease.CurrentState != LeaseState.Expired)
                Thread.Sleep(500);
            Console.WriteLine("Lease ended.");
        }
    }
}
