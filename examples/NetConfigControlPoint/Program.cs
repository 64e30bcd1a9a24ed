/*
 * Command-line control point that always sends a discovery request and prints whatever
 * NetConfigController reports through the Added, Removed and Received callbacks. For a command
 * aimed at one device, Received stores that device's discovery reply and sets an event that Main
 * waits on. Main then builds a request from the reply, edits it as the command needs, and sends
 * it. Main sleeps to let replies arrive and always stops the controller before exiting, returning
 * 0 on success, 1 when the device never answered, and 2 for an unknown command.
 */
namespace NetConfigControlPoint
{
    using System;
    using System.Threading;
    using IxmeZo.NetConfig;

    /// <summary>
    /// A NetConfig control point over NetConfigController. It broadcasts a discovery request and prints
    /// every device added, every reply and every device that says bye, as the controller's callbacks
    /// report them. With a command and a MAC address, it waits for that device's discovery reply, sends
    /// it the request and prints what comes back within the given seconds (default 2).
    /// Usage: NetConfigControlPoint.exe discover [seconds]
    ///        NetConfigControlPoint.exe identify MAC [duration]
    ///        NetConfigControlPoint.exe config MAC address mask [gateway]   or   config MAC dhcp
    ///        NetConfigControlPoint.exe rename MAC name
    ///        NetConfigControlPoint.exe reboot MAC
    ///        NetConfigControlPoint.exe nics MAC
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Upper-cased with dashes turned into colons, so 00-1a-2b-3c-4d-5e becomes
        /// 00:1A:2B:3C:4D:5E before it is compared with GetMACAddrString. Null in discover mode.
        /// </summary>
        static string s_Mac;
        /// <summary>
        /// Written by Received before s_Found is set, and read by Main only after the wait
        /// succeeds.
        /// </summary>
        static tDeviceInfo s_Device;
        static readonly ManualResetEvent s_Found = new ManualResetEvent(false);

        static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "discover";
            // Commands wait two seconds; discover waits three unless a count is given.
            int seconds = 2;
            if (command == "discover")
                seconds = args.Length > 1 ? int.Parse(args[1]) : 3;
            else
                s_Mac = args[1].ToUpperInvariant().Replace('-', ':');
            NetConfigController controller = new NetConfigController(Added, Removed, Received);
            try
            {
                // Discovery is sent for every command, because a targeted command needs that
                // device's reply first.
                controller.SendDiscoveryRequest();
                if (s_Mac != null)
                {
                    // Waits up to five seconds for the matching reply. Replies from other devices
                    // are still printed but do not end the wait.
                    if (!s_Found.WaitOne(5000))
                    {
                        Console.WriteLine("No device {0} answered.", s_Mac);
                        return 1;
                    }
                    // The request is built from a new tDeviceInfo constructed from the stored
                    // reply.
                    tDeviceInfo device = new tDeviceInfo(s_Device);
                    switch (command)
                    {
                        case "identify":
                            // The duration defaults to 20 and must fit a short, or short.Parse
                            // throws.
                            controller.SendIdentifyRequest(device, short.Parse(args.Length > 2 ? args[2] : "20"));
                            break;
                        case "config":
                            // "config MAC dhcp" switches the primary NIC to DHCP. Any other third
                            // argument is read as the first interface's address and needs a mask
                            // after it; the gateway is optional.
                            device.primaryNicDHCP = args[2] == "dhcp";
                            if (!device.primaryNicDHCP)
                            {
                                device.net[0].ipAddr = tDeviceInfo.GetIPAddress(args[2]);
                                device.net[0].ipMask = tDeviceInfo.GetIPAddress(args[3]);
                                if (args.Length > 4)
                                    device.net[0].ipGateway = tDeviceInfo.GetIPAddress(args[4]);
                            }
                            controller.SendConfigRequest(device);
                            break;
                        case "rename":
                            controller.SendChangeDeviceNameRequest(device, args[2]);
                            break;
                        case "reboot":
                            controller.SendRebootRequest(device);
                            break;
                        case "nics":
                            controller.SendNicInfoListRequest(device);
                            break;
                        default:
                            Console.WriteLine("Unknown command {0}.", command);
                            return 2;
                    }
                    Console.WriteLine("Sent {0} to {1}.", command, s_Mac);
                }
                // Gives replies to the request time to arrive and be printed by Received.
                Thread.Sleep(seconds * 1000);
                return 0;
            }
            finally
            {
                controller.StopCommunications();
                // Closing the receive socket completes its pending receives on pool threads; Mono
                // aborts the runtime if the process exits while they still run.
                Thread.Sleep(500);
            }
        }

        static void Added(tDeviceInfo device)
        {
            Console.WriteLine("Added {0}", device.GetMACAddrString());
        }

        static void Removed(tDeviceInfo device)
        {
            Console.WriteLine("Bye {0}", device.GetMACAddrString());
        }

        static void Received(NetConfigResponse response)
        {
            tDeviceInfo d = response.DeviceInfo;
            Console.WriteLine("{0} {1}", response.Type, d.GetMACAddrString());
            // NIC list replies skip the device fields, while every reply's NIC list is printed
            // below.
            if (response.Type != NetConfigResponse.ResponseType.NicInfoList)
            {
                Console.WriteLine("  name=\"{0}\" description=\"{1}\" system=\"{2}\" class={3} app=\"{4}\" version=\"{5}\" date=\"{6}\" part=\"{7}\" serial=\"{8}\" hw=\"{9}\" asset=\"{10}\" location=\"{11}\" capability={12}",
                    d.deviceName, d.deviceDescription, d.systemwideDescription, d.deviceClassId, d.swApplication, d.swVersion, d.swReleaseDate,
                    d.partNumber, d.serialNumber, d.hwVersion, d.assetTag, d.location, d.deviceCapabilityData);
                Console.WriteLine("  nic=\"{0}\" ordinal={1} type={2} dhcp={3} rebooting={4}", d.primaryNicName, d.primaryNicOrdinal, d.primaryNicType, d.primaryNicDHCP, response.Rebooting);
                // Bounded by both the reported count and the array length, so a count larger than
                // the array is cut to the array.
                for (int i = 0; i < d.numberOfInterfaces && i < d.net.Length; i++)
                    Console.WriteLine("  net{0} {1}", i, Net(d.net[i]));
            }
            foreach (nicInfo nic in response.NicInfoList)
            {
                ipNICInfo ip = nic as ipNICInfo;
                Console.Write("  NIC {0} {1} \"{2}\" \"{3}\" {4}", nic.Ordinal, nic.Type, nic.Name, nic.Description, nic.Status);
                if (ip != null)
                    Console.Write(" mac={0} dhcp={1} {2} dns={3},{4} suffix=\"{5}\"", ip.macAddr == null ? "" : tDeviceInfo.ByteArrayToMACAddrString(ip.macAddr), ip.DHCP,
                        ip.IPInterfaces == null ? "" : Net(ip.IPInterfaces[0]), tDeviceInfo.GetIPAddressString(ip.DNSInfo.dnsPrimary), tDeviceInfo.GetIPAddressString(ip.DNSInfo.dnsSecondary), ip.DNSInfo.DNSSuffix);
                Console.WriteLine();
            }
            // Only a discovery reply from the chosen device releases Main. A later matching reply
            // replaces s_Device, and setting the event again has no further effect.
            if (response.Type == NetConfigResponse.ResponseType.Discovery && d.GetMACAddrString() == s_Mac)
            {
                s_Device = d;
                s_Found.Set();
            }
        }

        static string Net(netInfo net)
        {
            return string.Format("address={0} mask={1} gateway={2}", tDeviceInfo.GetIPAddressString(net.ipAddr), tDeviceInfo.GetIPAddressString(net.ipMask), tDeviceInfo.GetIPAddressString(net.ipGateway));
        }
    }
}
