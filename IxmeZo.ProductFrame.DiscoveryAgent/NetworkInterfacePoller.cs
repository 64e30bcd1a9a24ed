/*
 * The constructor starts the polling thread, so handlers run on that thread rather than the
 * caller's. The first addresses can be reported before the constructor returns or before
 * OnInterfaceDisabled is subscribed. Each pass builds a fresh list of addresses and reports how it
 * differs from the previous list. It then keeps the new list for the next pass.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    /// <summary>
    /// Polls this machine's IPv4 addresses on its own background thread for as long as the process
    /// runs, and reports each new address and each removed one. The first poll reports every
    /// address present.
    /// </summary>
    public class NetworkInterfacePoller
    {
        public delegate void InterfaceHandler(NetworkInterfacePoller source, IPAddress address);

        private const int POLL_INTERVAL_MS = 5000;

        private InterfaceHandler m_OnNewInterface;
        private DiscoveryAgentEventLogger m_EventLogger = new DiscoveryAgentEventLogger();
        /// <summary>
        /// Read and replaced only by the poll thread.
        /// </summary>
        private List<IPAddress> m_KnownAddresses = new List<IPAddress>();

        public event InterfaceHandler OnInterfaceDisabled;

        public NetworkInterfacePoller(InterfaceHandler onNewInterface)
        {
            m_OnNewInterface = onNewInterface;
            Thread pollThread = new Thread(PollThreadFunc);
            pollThread.IsBackground = true;
            pollThread.Start();
        }

        private void PollThreadFunc()
        {
            while (true)
            {
                List<IPAddress> addresses = new List<IPAddress>();
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (UnicastIPAddressInformation unicast in ni.GetIPProperties().UnicastAddresses)
                    {
                        // IPv4 only; Contains compares IPAddress values, so an address seen on two
                        // adapters is kept once.
                        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && !addresses.Contains(unicast.Address))
                        {
                            addresses.Add(unicast.Address);
                        }
                    }
                }
                foreach (IPAddress address in addresses)
                {
                    if (!m_KnownAddresses.Contains(address))
                    {
                        m_EventLogger.LogInfo("Network Interface Poller:  New address " + address);
                        // Handlers run inline on the poll thread; an exception from either one is
                        // not caught here and ends the polling loop.
                        m_OnNewInterface(this, address);
                    }
                }
                foreach (IPAddress address in m_KnownAddresses)
                {
                    if (!addresses.Contains(address))
                    {
                        m_EventLogger.LogInfo("Network Interface Poller:  Removed address " + address);
                        // Copying the event to a local keeps an unsubscribe between the null check
                        // and the call from leaving a null delegate.
                        InterfaceHandler onInterfaceDisabled = OnInterfaceDisabled;
                        if (onInterfaceDisabled != null)
                        {
                            onInterfaceDisabled(this, address);
                        }
                    }
                }
                // With {A, B} on the last pass and {B, C} now, C was reported new and A removed,
                // while B raised nothing.
                m_KnownAddresses = addresses;
                // Changes are noticed up to 5 seconds late.
                Thread.Sleep(POLL_INTERVAL_MS);
            }
        }
    }
}
