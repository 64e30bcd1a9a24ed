/*
 * Runs a UDP responder through which a configuration server on the broadcast network can discover,
 * query, reconfigure, identify and update this device, and announces or withdraws the device's
 * interfaces on request. Listen owns the socket and waits on three handles: a stop event, one
 * pending receive, and an event that AddInterface and RemoveInterface set after queuing a command
 * under a lock. Each received datagram is validated and walked KLV by KLV through processValue,
 * which dispatches request keys to process*Request handlers that build a reply from device state.
 * Listen adds a host route to the sender and sends the reply. The handlers share instance fields
 * (target device index, validation gate, reboot flags, cached file name and byte count), so values
 * from earlier KLVs steer later ones, and a reset that a handler flags runs only after the reply
 * has gone out.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace IxmeZo.NetConfig
{
    /// <summary>
    /// The command queue is the only state here guarded by a lock. Every other field is read and
    /// written by the handlers on the thread running Listen, and mpDev is also set through
    /// AddInterface and RemoveInterface.
    /// </summary>
    public class NetConfigClient
    {
        /// <summary>
        /// These are bit flags for setTraceLevel. A hex dump needs VERBOSE together with a
        /// direction bit, so 0x5 (RX plus VERBOSE) dumps received packets, while 0x1 alone dumps
        /// nothing.
        /// </summary>
        public const int TRACE_RX = 0x1;
        public const int TRACE_TX = 0x2;
        public const int TRACE_VERBOSE = 0x4;

        /// <summary>
        /// These are Windows IP Helper routing-table functions. Each takes a MIB_IPFORWARDROW by
        /// reference and returns a Win32 status code.
        /// </summary>
        [DllImport("Iphlpapi.dll")]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int CreateIpForwardEntry(ref MIB_IPFORWARDROW pRoute);
        [DllImport("Iphlpapi.dll")]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int SetIpForwardEntry(ref MIB_IPFORWARDROW pRoute);

        /// <summary>
        /// A pending announcement (Add true) or goodbye (Add false) for one interface. EnqueueItem
        /// creates it and Listen consumes it. NicID holds the device's interface ID, not the IP
        /// address that was given to AddInterface or RemoveInterface.
        /// </summary>
        public class QueuedCommand
        {
            public bool Add;
            public string NicID;
            public QueuedCommand(bool bAdd, string nicID)
            {
                Add = bAdd;
                NicID = nicID;
            }
        }

        /// <summary>
        /// Set by processConfigRequest or processSoftwareUpdateStatusRequest. Listen consumes it
        /// only after the reply for the current datagram is sent, so the server gets its response
        /// before the device says goodbye on each announced interface and resets.
        /// </summary>
        private bool mbResetSystem = false;
        /// <summary>
        /// This gate opens when a DEV_MAC_ADDR KLV matches one of this device's interfaces.
        /// PRIMARY_NET, DEV_NAME and NWIFX_DHCP values are applied only while it is true, so the
        /// MAC KLV has to come before them in a request. The config and identify handlers clear it
        /// before parsing and again after use.
        /// </summary>
        private bool mbNewConfigValid = false;
        /// <summary>
        /// Holds a reboot request that came from a REBOOT_WHEN_COMPLETE KLV or from a successful
        /// device rename. It becomes mbResetSystem at the end of a config request, or when a
        /// software load reports 100 percent.
        /// </summary>
        private bool mRebootWhenComplete = false;


        /// <summary>
        /// The sender of the last datagram. The software-update handler passes it to the device as
        /// the source endpoint.
        /// </summary>
        private EndPoint mCurrentRxIpAddress;
        /// <summary>
        /// The index of the interface the last datagram arrived on, found by subnet match. It is 0
        /// when no local subnet holds the sender. It selects the primary NIC and the interface used
        /// for the reply's host route.
        /// </summary>
        private int mCurrentRxInterfaceIndex;
        /// <summary>
        /// The device or subsystem that config, subsystem discovery, identify and software-update
        /// requests act on. A SUBSYS_IDENTIFIER KLV sets it, and it keeps that value across
        /// datagrams until another SUBSYS_IDENTIFIER arrives.
        /// </summary>
        private uint mCurrentDeviceIndex = 0;

        // cached from receipt of complete config...
        private int mDuration;          // how long the requested desired state is to remain active

        // cached from receipt of filename
        private String mFilename;

        // cached from receipt of SwUpdatePayload          
        private UInt32 mSwLoadByteCount = 0;

        // device state..
        private tDeviceInfo mpDi;
        /// <summary>
        /// Most handlers overwrite mpDev and mpDi from cUserDevice before use. generateKLV's
        /// default case reads its values from mpDi, so mpDi must be set before any response body is
        /// built.
        /// </summary>
        private cUserDevice mpDev;

        private int mDebug = 0;        // no debugging

        /// <summary>
        /// Holds the commands from AddInterface and RemoveInterface, and the queue object also
        /// serves as their lock. The AutoResetEvent wakes Listen. Several Sets before a wait
        /// collapse into one signal, so Listen drains the whole queue each time it wakes.
        /// </summary>
        Queue<QueuedCommand> m_CommandQueue = new Queue<QueuedCommand>();
        AutoResetEvent m_EventAddedToQueue = new AutoResetEvent(false);

        /// <summary>
        /// Raised on the listening thread by processConfigRequest, with the device as sender, when
        /// configComplete reports a significant IP change.
        /// </summary>
        public EventHandler<EventArgs> OnSignificantIPConfigurationChange;

        /// <summary>
        /// Takes a combination of the TRACE_ flags; a dump happens only when VERBOSE is combined
        /// with a direction bit.
        /// </summary>
        public void setTraceLevel(int traceLevel)
        {
            mDebug = traceLevel;
        }

        /// <summary>
        /// Queues an announcement (an implicit discovery response) for the interface holding
        /// ipAddress. Returns false, with nothing queued, when no interface has that address.
        /// </summary>
        public bool AddInterface(string ipAddress)
        {
            return EnqueueItem(true, ipAddress);
        }

        /// <summary>
        /// Queues a goodbye for the interface holding ipAddress. Returns false, with nothing
        /// queued, when the address resolves to no interface.
        /// </summary>
        public bool RemoveInterface(string ipAddress)
        {
            return EnqueueItem(false, ipAddress);
        }

        /// <summary>
        /// The NIC ID is resolved on the caller's thread. The enqueue and the Set both happen under
        /// the same lock that Listen takes when draining.
        /// </summary>
        private bool EnqueueItem(bool bAdd, string ipAddress)
        {
            // Do this here, since the IP could go away before we get to UDP from here.
            String nicID = GetNICIDForIPAddress(ipAddress);
            if (nicID == null)
            {
                return false;
            }
            lock (m_CommandQueue)
            {
                QueuedCommand command = new QueuedCommand(bAdd, nicID);
                m_CommandQueue.Enqueue(command);
                m_EventAddedToQueue.Set();
            }
            return true;
        }

        /// <summary>
        /// Creates device 0 and its info on first use. Because an Add or Remove resolves through
        /// here before anything is queued, Listen always has a non-null mpDev when it processes a
        /// queued command. EnqueueItem treats a null result as "no interface".
        /// </summary>
        private String GetNICIDForIPAddress(String ipAddress)
        {
            if (mpDev == null)
            {
                mpDev = cUserDevice.getDevice(0);
                mpDev.createDeviceInfo();
            }
            return mpDev.getNetworkInterfaceIdForIPAddress(ipAddress);
        }

        /// <summary>
        /// Blocks the calling thread until stopEvent is set, and handles datagrams and queued
        /// commands one at a time on that thread. On return, every interface still announced has
        /// been sent a goodbye and the socket is closed.
        /// </summary>
        public void Listen(ManualResetEvent stopEvent)
        {
            // The interface IDs currently announced. It is kept free of duplicates, so each one
            // gets a single goodbye at shutdown or reset.
            List<String> nicIDs = new List<string>();
            Socket sock = new Socket(AddressFamily.InterNetwork,
              SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint ipep = new IPEndPoint(IPAddress.Any, Constants.UDP_NETCONFIG_CLIENT_LISTEN_PORT);
            /* incoming messages on 18263 to any address */
            IPEndPoint iepBroadcast = new IPEndPoint(Constants.BROADCAST_ADDRESS, Constants.UDP_NETCONFIG_SERVER_LISTEN_PORT);                 /* outgoing messages on 18264 to broadcast address */
            // ReuseAddress lets another socket share the listen port. Broadcast must be enabled
            // before anything can be sent to the broadcast endpoint.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            // We'll wait a while for the IP addresses to propagate before we give up, but we'll also check
            // for need to shut down in the meantime.
            bool success = false;
            // Bind is retried every 5 seconds. If stopEvent is set during one of those waits, the
            // socket is closed and the method returns at once.
            while (!success)
            {
                try
                {
                    sock.Bind(ipep);
                    success = true;
                }
                catch (Exception)
                {
                    if (stopEvent.WaitOne(5000))
                    {
                        sock.Close();
                        return;
                    }
                }
            }

            // At most one receive is outstanding. It is kept across loop passes, so waking for a
            // queued command does not abandon a read that is already posted.
            IAsyncResult pendingRead = null;
            byte[] buf = new byte[1500];               // assume message is less than 1500 bytes??
            while (true)
            {
                int size = 0;
                // This only seeds the ref parameter; EndReceiveFrom replaces it with the sender's
                // address.
                EndPoint ep = ipep;
                SocketFlags flags = SocketFlags.None;
                try
                {
                    if (pendingRead == null)
                    {
                        pendingRead = sock.BeginReceiveFrom(buf, 0, buf.Length, flags, ref ep, null, null);
                    }

                    // WaitAny returns the lowest index among the signaled handles. So stop (0)
                    // wins over a completed read (1), and a completed read wins over queued
                    // commands (2).
                    int signaledItem = WaitHandle.WaitAny(new WaitHandle[] { stopEvent, pendingRead.AsyncWaitHandle, m_EventAddedToQueue });

                    // For a completed read, the size and sender come from EndReceiveFrom. The
                    // arrival interface is then inferred from the sender's address before any
                    // handler needs it.
                    if (signaledItem == 1)
                    {
                        size = sock.EndReceiveFrom(pendingRead, ref ep);
                        mCurrentRxInterfaceIndex = GetNetworkInterfaceIndexForAddress(((IPEndPoint)ep).Address);
                        pendingRead = null;
                    }
                    else if (signaledItem == 2)
                    {
                        // The queue is drained under the lock and the commands run outside it, so
                        // broadcasts and waits do not block callers of AddInterface or
                        // RemoveInterface.
                        List<QueuedCommand> commandList = new List<QueuedCommand>();
                        lock (m_CommandQueue)
                        {
                            while (m_CommandQueue.Count > 0)
                            {
                                commandList.Add(m_CommandQueue.Dequeue());
                            }
                        }
                        foreach (QueuedCommand command in commandList)
                        {
                            // Each command first makes its interface the device's primary one,
                            // then sends the announcement or goodbye, so a batch is handled in
                            // queue order. For example, Add A, Add A, Remove A sends two
                            // announcements and one goodbye, and leaves nicIDs empty.
                            mpDev.setPrimaryNetworkInterfaceID(command.NicID);
                            if (command.Add)
                            {
                                SendImplicitDiscoveryResponse(sock, iepBroadcast);
                                bool bFoundIt = false;
                                foreach (String id in nicIDs)
                                {
                                    if (id == command.NicID)
                                    {
                                        bFoundIt = true;
                                    }
                                }
                                if (!bFoundIt)
                                {
                                    nicIDs.Add(command.NicID);
                                }
                            }
                            else
                            {
                                SendBye(sock, iepBroadcast);
                                bool bFoundIt = false;
                                foreach (String id in nicIDs)
                                {
                                    if (id == command.NicID)
                                    {
                                        bFoundIt = true;
                                        break;
                                    }
                                }
                                if (bFoundIt)
                                {
                                    nicIDs.Remove(command.NicID);
                                }
                            }
                        }

                        // No datagram arrived, so the packet handling below is skipped.
                        continue;
                    }
                    else
                    {
                        // Terminating
                        break;
                    }

                }
                catch (Exception)
                {
                    // Any socket or handler failure discards the outstanding read, so a new one is
                    // posted on the next pass. The datagram being handled, if any, is dropped.
                    pendingRead = null;
                    continue;
                }


                // Copying exactly the received bytes means the parser never sees leftovers from a
                // longer earlier datagram in the shared buffer.
                byte[] rxData = new byte[size];
                Buffer.BlockCopy(buf, 0, rxData, 0, size);

                mCurrentRxIpAddress = ep;

                NetConfigPacket pkt = new NetConfigPacket(rxData);

                if (0 != (mDebug & TRACE_RX) && 0 != (mDebug & TRACE_VERBOSE))
                {
                    pkt.hexdump();
                }

                if (pkt.validateReceivedMessage())                                     // Confirm message checksum is valid..                      
                {
                    // Returns null when nothing needs answering, for example after a software load
                    // or an identify request.
                    NetConfigPacket txMsg = processRxMsg(pkt);                          // processRxMsg

                    if (txMsg != null && txMsg.validateTransmitMessage())                   // Validate the response message??
                    {

                        // A serialized IPv4 SocketAddress holds the family in bytes 0-1, the port
                        // in bytes 2-3 and the address in bytes 4-7, so this copy extracts the
                        // sender's address. The reply goes to that address on the server listen
                        // port, not to the sender's source port.
                        var socketAddress = ep.Serialize();
                        var addressBytes = new byte[4];
                        for (int i = 0; i < 4; i++)
                        {
                            addressBytes[i] = socketAddress[i + 4];
                        }
                        IPAddress address = new IPAddress(addressBytes);
                        IPEndPoint epDest = new IPEndPoint(address, Constants.UDP_NETCONFIG_SERVER_LISTEN_PORT);

                        if (0 != (mDebug & TRACE_RX) && 0 != (mDebug & TRACE_VERBOSE))
                        {
                            txMsg.hexdump();
                        }
                        try
                        {
                            // Adds a host route to the sender before the send. Its next hop is
                            // this device's first configured address and its interface is the one
                            // the request arrived on, so the reply leaves that way.
                            routeNetAdd(address.ToString(), tDeviceInfo.GetIPAddressString(mpDi.net[0].ipAddr), mCurrentRxInterfaceIndex);

                            sock.SendTo(txMsg.Data, epDest);
                        }
                        catch (System.Net.Sockets.SocketException exc)
                        {
                            // On HostUnreachable the route is added again and the send is retried
                            // once. A second failure, or any other error, drops the reply without
                            // notice.
                            if (exc.SocketErrorCode == System.Net.Sockets.SocketError.HostUnreachable)
                            {
                                routeNetAdd(address.ToString(), tDeviceInfo.GetIPAddressString(mpDi.net[0].ipAddr), mCurrentRxInterfaceIndex);
                                try
                                {
                                    sock.SendTo(txMsg.Data, epDest);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Runs after the reply for this datagram has been sent. Each announced interface
                // is set as primary on the target device and gets a goodbye. Then the list is
                // cleared, the device waits 500 and resets.
                if (mbResetSystem)
                {
                    mbResetSystem = false;
                    cUserDevice dev = cUserDevice.getDevice(mCurrentDeviceIndex);
                    if (dev != null)
                    {
                        foreach (String nicID in nicIDs)
                        {
                            dev.setPrimaryNetworkInterfaceID(nicID);
                            SendBye(sock, iepBroadcast);
                        }
                        nicIDs.Clear();
                        dev.wait(500);
                        dev.resetDevice();
                    }
                }
            }
            // Reached only through the stop branch. Goodbyes for every still-announced interface
            // go out before the socket closes. nicIDs can be non-empty only after a queued Add,
            // which guarantees mpDev is set.
            foreach (string nicID in nicIDs)
            {
                mpDev.setPrimaryNetworkInterfaceID(nicID);
                SendBye(sock, iepBroadcast);
            }
            nicIDs.Clear();
            sock.Close();
        }

        /// <summary>
        /// Broadcasts an unsolicited discovery response for the current primary interface. The send
        /// is delayed by the last MAC byte times 8, the same stagger processDiscoveryRequest uses,
        /// so devices announcing together spread out; a last byte of 0x1F waits 248. Send failures
        /// are ignored.
        /// </summary>
        private void SendImplicitDiscoveryResponse(Socket sock, IPEndPoint iepBroadcast)
        {
            NetConfigPacket txMsg = createImplicitDiscoveryResponse();

            if (txMsg.validateTransmitMessage())                   // Validate the response message??
            {
                if (0 != (mDebug & TRACE_TX) && 0 != (mDebug & TRACE_VERBOSE))
                {
                    txMsg.hexdump();
                }

                mpDev.wait(mpDi.macAddr[5] * 8);

                try
                {
                    sock.SendTo(txMsg.Data, iepBroadcast);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Broadcasts a goodbye immediately, without the MAC-based delay. Send failures are
        /// ignored.
        /// </summary>
        private void SendBye(Socket sock, IPEndPoint iepBroadcast)
        {
            NetConfigPacket txMsg = createByeResponse();

            if (txMsg.validateTransmitMessage())                   // Validate the response message??
            {
                if (0 != (mDebug & TRACE_TX) && 0 != (mDebug & TRACE_VERBOSE))
                {
                    txMsg.hexdump();
                }

                try
                {
                    sock.SendTo(txMsg.Data, iepBroadcast);
                }
                catch (Exception)
                {

                }
            }
        }
        
        /// <summary>
        /// Builds the body a full discovery reply would carry, without waiting for a request.
        /// Device 0's info is refreshed, then a fixed key list is written inside a DISCOVERY_RSP
        /// container.
        /// </summary>
        private NetConfigPacket createImplicitDiscoveryResponse()
        {
            // No request was received, but we will initiate the command, so we need device info

            // Assume device zero is the stand alone device, so we need info from that device
            mpDi = cUserDevice.getDeviceInfo(0);
            mpDev = cUserDevice.getDevice(0);
            mpDev.createDeviceInfo();

            NetConfigPacket answerPacket = new NetConfigPacket();


            // The layout is a HOP_COUNT KLV followed by DISCOVERY_RSP, whose length word is filled
            // in after the nested KLVs are written. generateKLV returns the offset of that length
            // word, and current marks where the nested body starts. If the body comes to 180
            // bytes, SetWord writes 180 at posOfLength.
            generateKLV(answerPacket, NetConfigPacket.eKey.HOP_COUNT);
            int posOfLength = generateKLV(answerPacket, NetConfigPacket.eKey.DISCOVERY_RSP);
            int current = answerPacket.CurrentPosition;

            generateKLV(answerPacket, NetConfigPacket.eKey.DEV_MAC_ADDR);
            generateKLV(answerPacket, NetConfigPacket.eKey.DEV_CLASS_ID);
            generateKLV(answerPacket, NetConfigPacket.eKey.SW_APP_NAME);
            generateKLV(answerPacket, NetConfigPacket.eKey.SW_APP_VER);
            generateKLV(answerPacket, NetConfigPacket.eKey.SW_APP_DATE);
            generateKLV(answerPacket, NetConfigPacket.eKey.DEV_DESCRIPTION);
            generateKLV(answerPacket, NetConfigPacket.eKey.SYS_DESCRIPTION);
            generateKLV(answerPacket, NetConfigPacket.eKey.PRIMARY_NET);
            generateKLV(answerPacket, NetConfigPacket.eKey.DEV_NAME);
            // These two keys go through the uint overload with explicit bitmasks; the key-only
            // overload would fetch the same values itself.
            generateKLV(answerPacket, NetConfigPacket.eKey.SUBSYS_INSTALLED, cUserDevice.getSubSystemBitmask());      /* SubSystem offered here */
            generateKLV(answerPacket, NetConfigPacket.eKey.SUBSYS_ONLINE, cUserDevice.getSubSystemOnlineBitMask());      /* SubSystem online ?? */
            generateKLV(answerPacket, NetConfigPacket.eKey.PART_NUMBER);
            generateKLV(answerPacket, NetConfigPacket.eKey.SERIAL_NUMBER);
            generateKLV(answerPacket, NetConfigPacket.eKey.HARDWARE_REVISION_NUMBER);
            generateKLV(answerPacket, NetConfigPacket.eKey.ASSET_TAG);
            generateKLV(answerPacket, NetConfigPacket.eKey.DEV_LOCATION);
            generateKLV(answerPacket, NetConfigPacket.eKey.DEVICE_CAPABILITY_DATA);
            generateKLV(answerPacket, NetConfigPacket.eKey.NWIFX_NAME);
            generateKLV(answerPacket, NetConfigPacket.eKey.NWIFX_ORDINAL);
            generateKLV(answerPacket, NetConfigPacket.eKey.NWIFX_TYPE);
            generateKLV(answerPacket, NetConfigPacket.eKey.NWIFX_DHCP);

            short length = (short)(answerPacket.CurrentPosition - current);
            answerPacket.SetWord(length, posOfLength);                      // insert number of bytes between these two points;

            return answerPacket;
        }

        /// <summary>
        /// A goodbye carries a shorter key set than the announcement, enough to identify the device
        /// and its interface. It sits in a BYE_RSP container whose length is filled in the same
        /// way.
        /// </summary>
        private NetConfigPacket createByeResponse()
        {
            // No request was received, but we will initiate the command, so we need device info

            // Assume device zero is the stand alone device, so we need info from that device
            mpDi = cUserDevice.getDeviceInfo(0);
            mpDev = cUserDevice.getDevice(0);
            mpDev.createDeviceInfo();

            NetConfigPacket answerPacket = new NetConfigPacket();


            generateKLV(answerPacket, NetConfigPacket.eKey.HOP_COUNT);
            int posOfLength = generateKLV(answerPacket, NetConfigPacket.eKey.BYE_RSP);
            int current = answerPacket.CurrentPosition;

            generateKLV(answerPacket, NetConfigPacket.eKey.DEV_MAC_ADDR);
            generateKLV(answerPacket, NetConfigPacket.eKey.DEV_CLASS_ID);
            generateKLV(answerPacket, NetConfigPacket.eKey.PRIMARY_NET);
            generateKLV(answerPacket, NetConfigPacket.eKey.DEV_NAME);
            generateKLV(answerPacket, NetConfigPacket.eKey.PART_NUMBER);
            generateKLV(answerPacket, NetConfigPacket.eKey.SERIAL_NUMBER);
            generateKLV(answerPacket, NetConfigPacket.eKey.HARDWARE_REVISION_NUMBER);
            generateKLV(answerPacket, NetConfigPacket.eKey.DEV_LOCATION);
            generateKLV(answerPacket, NetConfigPacket.eKey.NWIFX_NAME);
            generateKLV(answerPacket, NetConfigPacket.eKey.NWIFX_ORDINAL);
            generateKLV(answerPacket, NetConfigPacket.eKey.NWIFX_TYPE);
            generateKLV(answerPacket, NetConfigPacket.eKey.NWIFX_DHCP);

            short length = (short)(answerPacket.CurrentPosition - current);
            answerPacket.SetWord(length, posOfLength);                      // insert number of bytes between these two points;

            return answerPacket;
        }


        /// <summary>
        /// Answers NWIFX_INFOLIST_REQ with one NWIFX_INFO container per NIC, all inside an
        /// NWIFX_INFOLIST_RSP container. The request body is not read. Returns null, so no reply is
        /// sent, when the device gives no NIC list.
        /// </summary>
        private NetConfigPacket processNicInfoListRequest(NetConfigPacket requestPacket)
        {
            mpDi = cUserDevice.getDeviceInfo(0);
            mpDev = cUserDevice.getDevice(0);

            NetConfigPacket answerPacket = null;

            nicInfo [] nics = mpDev.getCurrentNicInfoList();
            if (nics != null)
            {
                answerPacket = new NetConfigPacket();

                generateKLV(answerPacket, NetConfigPacket.eKey.HOP_COUNT);
                int posOfLength = generateKLV(answerPacket, NetConfigPacket.eKey.NWIFX_INFOLIST_RSP);
                int current = answerPacket.CurrentPosition;

                foreach (nicInfo nic in nics)
                {
                    addNicInfo(answerPacket, nic);
                }

                short length = (short)(answerPacket.CurrentPosition - current);
                answerPacket.SetWord(length, posOfLength);                      // insert number of bytes between these two points;
            }
            return answerPacket;
        }

        /// <summary>
        /// The containers are nested. NWIFX_INFO's length covers only this NIC's KLVs, while the
        /// caller's outer length covers all the NWIFX_INFO blocks, so both fill-ins are needed.
        /// IP-specific KLVs are added only for an ipNICInfo, and DHCP and DNS only when that NIC
        /// supports them.
        /// </summary>
        private void addNicInfo(NetConfigPacket packet, nicInfo nic)
        {
            int posOfLength = generateKLV(packet, NetConfigPacket.eKey.NWIFX_INFO);
            int current = packet.CurrentPosition;
            // The argument's static type is nicInfo here and ipNICInfo below, and that type picks
            // which generateKLV overload writes each key.
            generateKLV(packet, NetConfigPacket.eKey.NWIFX_TYPE, nic);
            generateKLV(packet, NetConfigPacket.eKey.NWIFX_ORDINAL, nic);
            generateKLV(packet, NetConfigPacket.eKey.NWIFX_NAME, nic);
            generateKLV(packet, NetConfigPacket.eKey.NWIFX_DESCRIPTION, nic);
            generateKLV(packet, NetConfigPacket.eKey.NWIFX_STATUS, nic);
            ipNICInfo ipnic = nic as ipNICInfo;
            if (ipnic != null)
            {
                generateKLV(packet, NetConfigPacket.eKey.DEV_MAC_ADDR, ipnic);
                generateKLV(packet, NetConfigPacket.eKey.PRIMARY_NET, ipnic);
                generateKLV(packet, NetConfigPacket.eKey.SECONDARY_NET, ipnic);
                generateKLV(packet, NetConfigPacket.eKey.TERTIARY_NET, ipnic);

                if (ipnic.SupportsDHCP)
                {
                    generateKLV(packet, NetConfigPacket.eKey.NWIFX_DHCP, ipnic);
                }
                if (ipnic.SupportsDNS)
                {
                    generateKLV(packet, NetConfigPacket.eKey.NWIFX_DNSINFO, ipnic);
                }
            }
            short length = (short)(packet.CurrentPosition - current);
            packet.SetWord(length, posOfLength);                      // insert number of bytes between these two points;
        }


        /// <summary>
        /// Installs a /32 host route to remoteIPAddress, with localIPAddress as next hop, on
        /// interface iInterfaceIndex. It does nothing when the remote address is one of this host's
        /// own addresses, such as a request sent from this machine. Failures are not reported to
        /// the caller.
        /// </summary>
        private void routeNetAdd(String remoteIPAddress, String localIPAddress, int iInterfaceIndex)
        {
            String strHostName = System.Net.Dns.GetHostName();
            IPHostEntry ipHost = System.Net.Dns.GetHostByName(strHostName);
            foreach (IPAddress addr in ipHost.AddressList)
            {
                if (remoteIPAddress == addr.ToString())
                {
                    return;
                }
            }

            MIB_IPFORWARDROW route = new MIB_IPFORWARDROW();

            // These values are in network byte order
            int destinationIp = System.Net.IPAddress.HostToNetworkOrder((int)tDeviceInfo.GetIPAddress(remoteIPAddress));
            // An all-ones mask makes the route match the single remote address only.
            int subnetMask = System.Net.IPAddress.HostToNetworkOrder((int)tDeviceInfo.GetIPAddress("255.255.255.255"));
            int nextHop = System.Net.IPAddress.HostToNetworkOrder((int)tDeviceInfo.GetIPAddress(localIPAddress));


            route.dwForwardDest = (uint)destinationIp;
            route.dwForwardMask = (uint)subnetMask;
            route.dwForwardPolicy = 0; // not used
            route.dwForwardNextHop = (uint)nextHop;

            route.dwForwardIfIndex = Convert.ToUInt32(iInterfaceIndex);

            route.dwForwardType = 3; // Local
            route.dwForwardProto = 3; // Local network route
            route.dwForwardAge = 0; //not used although arp table has it!
            route.dwForwardNextHopAS = 0;// not used. supposed to be AS number if you are using AS number(or the protocol above?).
            route.dwForwardMetric1 = 0; // not used
            route.dwForwardMetric2 = 0; // not used
            route.dwForwardMetric3 = 0; // not used
            route.dwForwardMetric4 = 0; // not used
            route.dwForwardMetric5 = 0; // not used

            try
            {
                CreateIpForwardEntry(ref route);

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Searches every adapter for the one whose IPv4 index equals iIndex, skipping adapters
        /// without IPv4 properties. Returns null when none matches, and callers then leave the
        /// primary interface unchanged.
        /// </summary>
        private NetworkInterface GetNetworkInterfaceByIndex(int iIndex)
        {
            NetworkInterface rc = null;
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in nis)
            {
                IPInterfaceProperties props = ni.GetIPProperties();
                IPv4InterfaceProperties v4Props = props.GetIPv4Properties();
                if (v4Props != null)
                {
                    if (v4Props.Index == iIndex)
                    {
                        rc = ni;
                        break;
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Mono gives no packet information with a datagram (ReceiveMessageFrom is unimplemented), so
        /// the arrival interface is taken as the one whose IPv4 subnet holds the sender's address.
        /// </summary>
        private int GetNetworkInterfaceIndexForAddress(IPAddress remoteAddress)
        {
            byte[] remote = remoteAddress.GetAddressBytes();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicast in ni.GetIPProperties().UnicastAddresses)
                {
                    // Skipping IPv6 and addresses without a mask keeps both byte arrays at four
                    // entries for the loop below.
                    if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || unicast.IPv4Mask == null)
                        continue;
                    byte[] local = unicast.Address.GetAddressBytes();
                    byte[] mask = unicast.IPv4Mask.GetAddressBytes();
                    bool sameSubnet = true;
                    for (int i = 0; i < 4; i++)
                        sameSubnet &= (local[i] & mask[i]) == (remote[i] & mask[i]);
                    if (sameSubnet)
                        return ni.GetIPProperties().GetIPv4Properties().Index;
                }
            }
            return 0;
        }

        /// <summary>
        /// A managed copy of the IP Helper route row. A C# struct is laid out sequentially by
        /// default, and this one is passed by reference to native code, so its field order and
        /// types must match the native row exactly.
        /// </summary>
        public struct MIB_IPFORWARDROW
        {
            public uint dwForwardDest;
            public uint dwForwardMask;
            public uint dwForwardPolicy;
            public uint dwForwardNextHop;
            public uint dwForwardIfIndex;
            public uint dwForwardType;
            public uint dwForwardProto;
            public uint dwForwardAge;
            public uint dwForwardNextHopAS;
            public int dwForwardMetric1;
            public int dwForwardMetric2;
            public int dwForwardMetric3;
            public int dwForwardMetric4;
            public int dwForwardMetric5;
        }

        /// <summary>
        /// Hands processValue to the packet's own processRxMsg as the per-key callback. The result
        /// is the reply that Listen sends, or null for none.
        /// </summary>
        public NetConfigPacket processRxMsg(NetConfigPacket receivedPacket)
        {
            return receivedPacket.processRxMsg(processValue, null);
        }


        /// <summary>
        /// Handles one KLV. Request keys build and return a reply packet, while setting keys only
        /// update fields or the device and return null. The value bytes are wrapped in a packet so
        /// the typed Read calls can parse them. The request handlers call back in here for each
        /// nested KLV, which is how DEV_MAC_ADDR, SUBSYS_IDENTIFIER and the cached file fields
        /// reach shared state.
        /// </summary>
        private NetConfigPacket processValue(NetConfigPacket.eKey key, byte[] data, Object parseState)
        {
            NetConfigPacket rxMsg = new NetConfigPacket(data);
            NetConfigPacket txMsg = null;

            switch (key)
            {
                case NetConfigPacket.eKey.DISCOVERY_REQ:
                    {
                        txMsg = processDiscoveryRequest(rxMsg);
                    }
                    break;

                case NetConfigPacket.eKey.STATUS_REQ:
                    {
                        txMsg = processStatusRequest(rxMsg);
                    }
                    break;

                case NetConfigPacket.eKey.CONFIG_REQ:
                    {
                        txMsg = processConfigRequest(rxMsg);
                    }
                    break;

                case NetConfigPacket.eKey.SUBSYS_DISCOVERY_REQ:
                    {
                        txMsg = processSubsystemDiscoveryRequest(rxMsg);
                    }
                    break;

                case NetConfigPacket.eKey.SWUPDATE_LOAD_REQ:                      // perform the software update load 
                    {
                        txMsg = processSoftwareUpdateLoadRequest(rxMsg);
                    }
                    break;

                case NetConfigPacket.eKey.SWUPDATE_STATUS_REQ:
                    {
                        txMsg = processSoftwareUpdateStatusRequest(rxMsg);
                    }
                    break;

                case NetConfigPacket.eKey.NWIFX_INFOLIST_REQ:
                    {
                        txMsg = processNicInfoListRequest(rxMsg);
                    }
                    break;

                case NetConfigPacket.eKey.DEV_MAC_ADDR:                                          // MAC address of target device to Update
                    {
                        // Compares the payload with this device's interface MACs. A match opens
                        // the mbNewConfigValid gate and makes that interface primary. A miss
                        // closes the gate, so later gated settings in the same request are
                        // ignored.
                        String result = mpDev.isMACAddressMatching(data);
                        if (result != null)
                        {
                            mbNewConfigValid = true;
                            mpDev.setPrimaryNetworkInterfaceID(result);
                        }
                        else
                        {
                            mbNewConfigValid = false;
                        }
                    }
                    break;

                // The value is three 32-bit words in the order address, mask, gateway. Each is
                // applied to slot 0 on both the device and the cached mpDi, so later responses
                // echo the new values.
                case NetConfigPacket.eKey.PRIMARY_NET:
                    if (mbNewConfigValid)
                    {
                        uint ipAddress, ipMask, ipGateway;
                        int index = 0;

                        ipAddress = rxMsg.ReadDWord();
                        mpDev.setIpAddress(index, ipAddress);
                        mpDi.net[index].ipAddr = ipAddress;

                        ipMask = rxMsg.ReadDWord();
                        mpDev.setSubnetMask(index, ipMask);
                        mpDi.net[index].ipMask = ipMask;

                        ipGateway = rxMsg.ReadDWord();
                        mpDev.setGatewayAddress(index, ipGateway);
                        mpDi.net[index].ipGateway = ipGateway;
                    }
                    break;

                case NetConfigPacket.eKey.SYS_DESCRIPTION:
                    {
                        String description = rxMsg.ReadString(rxMsg.BytesRemaining);

                        mpDev.setSystemwideDescription(description);
                        // The description always goes to the device, but it is cached in mpDi only
                        // when its length fits within the value length.
                        if (description.Length <= rxMsg.TotalLength)
                        {
                            mpDi.systemwideDescription = description;
                        }
                    }
                    break;

                case NetConfigPacket.eKey.SUBSYS_IDENTIFIER:
                    {
                        // Selects the target device for the rest of this request and for all later
                        // ones until it is replaced.
                        mCurrentDeviceIndex = rxMsg.ReadDWord();
                    }
                    break;

                case NetConfigPacket.eKey.FILENAME:
                    {
                        String filename = rxMsg.ReadString(rxMsg.BytesRemaining);

                        // Cached for processSoftwareUpdateLoadRequest, which passes it to the
                        // device.
                        if (filename.Length <= rxMsg.TotalLength)
                        {
                            mFilename = filename;
                        }

                    }
                    break;

                case NetConfigPacket.eKey.REBOOT_WHEN_COMPLETE:
                    {
                        // Any nonzero byte requests a reboot; 0 clears an earlier request.
                        byte bReboot = rxMsg.ReadByte();
                        if (bReboot != 0)
                            mRebootWhenComplete = true;
                        else
                            mRebootWhenComplete = false;
                    }
                    break;

                case NetConfigPacket.eKey.SWUPDATE_BYTECOUNT:               // Get the number of bytes to load.
                    {
                        // The count is accumulated big-endian over NUM_BYTECOUNT_BYTES bytes. If
                        // four bytes 00 01 86 A0 arrive, the running value goes 0, 1, 390, 100000.
                        mSwLoadByteCount = 0;                   // start with zero

                        for (int i = 0; i < Constants.NUM_BYTECOUNT_BYTES; i++)
                        {
                            mSwLoadByteCount <<= 8;
                            mSwLoadByteCount += rxMsg.ReadByte();
                        }
                    }
                    break;

                case NetConfigPacket.eKey.ASSET_TAG:
                    {
                        // Written to the cache and the device without checking mbNewConfigValid,
                        // so any request containing this key updates the tag.
                        mpDi.assetTag = rxMsg.ReadString(rxMsg.BytesRemaining);

                        mpDev.setAssetTag(mpDi.assetTag);
                    }
                    break;

                case NetConfigPacket.eKey.DEV_LOCATION:
                    {
                        // Like ASSET_TAG, this is applied without checking the MAC gate.
                        mpDi.location = rxMsg.ReadString(rxMsg.BytesRemaining);

                        mpDev.setLocation(mpDi.location);
                    }
                    break;

                case NetConfigPacket.eKey.DEVICE_IDENTIFY_REQ:
                    {
                        txMsg = processDeviceIdentifyRequest(rxMsg);
                    }
                    break;

                case NetConfigPacket.eKey.DURATION:
                    {
                        // Overrides the identify duration that processDeviceIdentifyRequest sets
                        // as a default before parsing.
                        mDuration = rxMsg.ReadWord();
                    }
                    break;

                case NetConfigPacket.eKey.DEV_NAME:
                    {
                        // A successful rename requests a reboot after the reply.
                        if (mbNewConfigValid)
                        {
                            String deviceName = rxMsg.ReadString(rxMsg.BytesRemaining);
                            if (mpDev.setDeviceName(deviceName))
                            {
                                mRebootWhenComplete = true;
                            }
                        }
                    }
                    break;

                case NetConfigPacket.eKey.NWIFX_DHCP:
                    {
                        if (mbNewConfigValid)
                        {
                            // Only a nonzero byte acts; 0 leaves DHCP unchanged here.
                            byte bDHCP = rxMsg.ReadByte();
                            if (bDHCP != 0)
                            {
                                mpDev.enableDHCP();
                            }
                        }
                    }
                    break;
            }

            return txMsg;
        }


        /// <summary>
        /// The request body is a bare list of 16-bit keys, and each is answered from device 0's
        /// info in a DISCOVERY_RSP container. The primary NIC is chosen from the arrival interface
        /// before createDeviceInfo refreshes the info.
        /// </summary>
        private NetConfigPacket processDiscoveryRequest(NetConfigPacket requestPacketValues)
        {
            mpDi = cUserDevice.getDeviceInfo(0);
            mpDev = cUserDevice.getDevice(0);

            SetPrimaryNicBasedOnCurrentMessageSourceAddress();

            mpDev.createDeviceInfo();

            NetConfigPacket answerPacket = new NetConfigPacket();

            generateKLV(answerPacket, NetConfigPacket.eKey.HOP_COUNT);
            int posOfLength = generateKLV(answerPacket, NetConfigPacket.eKey.DISCOVERY_RSP);
            int current = answerPacket.CurrentPosition;
            while (requestPacketValues.BytesRemaining > 0)
            {
                NetConfigPacket.eKey key = (NetConfigPacket.eKey)requestPacketValues.ReadWord();
                generateKLV(answerPacket, key);
            }
            short length = (short)(answerPacket.CurrentPosition - current);
            answerPacket.SetWord(length, posOfLength);                      // insert number of bytes between these two points;
            // delay response..

            mpDev.wait(mpDi.macAddr[5] * 8);

            return answerPacket;
        }

        /// <summary>
        /// Makes the arrival interface's MAC the device's primary interface. Nothing changes when
        /// the stored index matches no adapter.
        /// </summary>
        private void SetPrimaryNicBasedOnCurrentMessageSourceAddress()
        {
            NetworkInterface currentInterface = GetNetworkInterfaceByIndex(mCurrentRxInterfaceIndex);
            if (currentInterface != null)
            {
                PhysicalAddress currentAddress = currentInterface.GetPhysicalAddress();
                byte[] macAddress = currentAddress.GetAddressBytes();
                mpDev.setPrimaryNetworkinterface(macAddress);
            }
        }

        /// <summary>
        /// Works like discovery but without refreshing device info, changing the primary NIC or
        /// delaying. Keys are answered in a STATUS_RSP container.
        /// </summary>
        private NetConfigPacket processStatusRequest(NetConfigPacket requestPacketValues)
        {
            mpDi = cUserDevice.getDeviceInfo(0);
            mpDev = cUserDevice.getDevice(0);
            NetConfigPacket answerPacket = new NetConfigPacket();


            generateKLV(answerPacket, NetConfigPacket.eKey.HOP_COUNT);
            int posOfLength = generateKLV(answerPacket, NetConfigPacket.eKey.STATUS_RSP);
            int current = answerPacket.CurrentPosition;
            while (requestPacketValues.BytesRemaining > 0)
            {
                NetConfigPacket.eKey key = (NetConfigPacket.eKey)requestPacketValues.ReadWord();
                generateKLV(answerPacket, key);
            }
            short length = (short)(answerPacket.CurrentPosition - current);
            answerPacket.SetWord(length, posOfLength);                      // insert number of bytes between these two points;

            return answerPacket;
        }


        /// <summary>
        /// Answers for the subsystem selected by mCurrentDeviceIndex, and returns null when that
        /// device or its info does not exist. SUBSYS_IDENTIFIER is written before the
        /// SUBSYS_DISCOVERY_RSP container, so it falls outside that container's length.
        /// </summary>
        private NetConfigPacket processSubsystemDiscoveryRequest(NetConfigPacket requestPacketValues)
        {

            mpDi = cUserDevice.getDeviceInfo(mCurrentDeviceIndex);
            mpDev = cUserDevice.getDevice(mCurrentDeviceIndex);

            if (mpDev == null || mpDi == null)
            {
                return null;
            }

            mpDev.createDeviceInfo();

            NetConfigPacket answerPacket = new NetConfigPacket();
            generateKLV(answerPacket, NetConfigPacket.eKey.HOP_COUNT);
            generateKLV(answerPacket, NetConfigPacket.eKey.SUBSYS_IDENTIFIER, mCurrentDeviceIndex);

            int posOfLength = generateKLV(answerPacket, NetConfigPacket.eKey.SUBSYS_DISCOVERY_RSP);
            int current = answerPacket.CurrentPosition;
            while (requestPacketValues.BytesRemaining > 0)
            {
                NetConfigPacket.eKey key = (NetConfigPacket.eKey)requestPacketValues.ReadWord();
                generateKLV(answerPacket, key);
            }
            short length = (short)(answerPacket.CurrentPosition - current);
            answerPacket.SetWord(length, posOfLength);                      // insert number of bytes between these two points;

            return answerPacket;
        }

        /// <summary>
        /// Applies a configuration. Each nested KLV (key word, length word, value) goes through
        /// processValue. Nothing is answered unless a DEV_MAC_ADDR in the request matched this
        /// device. The reply echoes every key received, read back from the device info, followed by
        /// a REBOOT_WHEN_COMPLETE flag.
        /// </summary>
        private NetConfigPacket processConfigRequest(NetConfigPacket requestPacketValues)
        {
            mRebootWhenComplete = false;        // don't reboot unless the config is valid

            mpDi = cUserDevice.getDeviceInfo(mCurrentDeviceIndex);
            mpDev = cUserDevice.getDevice(mCurrentDeviceIndex);

            // Only device 0 adopts the arrival interface as its primary NIC.
            if (mCurrentDeviceIndex == 0)
            {
                SetPrimaryNicBasedOnCurrentMessageSourceAddress();
            }

            NetConfigPacket answerPacket = new NetConfigPacket();
            generateKLV(answerPacket, NetConfigPacket.eKey.HOP_COUNT);
            generateKLV(answerPacket, NetConfigPacket.eKey.SUBSYS_IDENTIFIER, mCurrentDeviceIndex);

            int posOfLength = generateKLV(answerPacket, NetConfigPacket.eKey.CONFIG_RSP);

            mbNewConfigValid = false;               // reset to force new valid request

            List<NetConfigPacket.eKey> keysPresent = new List<NetConfigPacket.eKey>();

            int current = answerPacket.CurrentPosition;

            while (requestPacketValues.BytesRemaining > 0)
            {
                NetConfigPacket.eKey key = (NetConfigPacket.eKey)requestPacketValues.ReadWord();          // config data {KLVs)
                short length = requestPacketValues.ReadWord();
                // Parsing stops at a negative length or one that runs past the remaining bytes.
                // Values already applied are kept.
                if (length < 0 || length > requestPacketValues.BytesRemaining)
                    break;
                byte[] data = requestPacketValues.ReadData(length);
                processValue(key, data, null);

                // Keys are recorded in arrival order and echoed in that order in the reply.
                keysPresent.Add(key);
            }

            bool needsReset = false;
            if (mbNewConfigValid)
            {
                bool significantIPChange;
                // configComplete's result says whether a reset is needed, and its out parameter
                // says whether the IP setup changed significantly.
                needsReset = mpDev.configComplete(out significantIPChange);
                if ((significantIPChange) && (OnSignificantIPConfigurationChange != null))
                {
                    OnSignificantIPConfigurationChange(mpDev, new EventArgs());
                }

                // Cleared so the gate is closed for the next datagram.
                mbNewConfigValid = false;
            }
            else
            {
                // No matching MAC was seen, so no reply is sent.
                return null;
            }


            foreach (NetConfigPacket.eKey key in keysPresent)
            {
                generateKLV(answerPacket, key);
            }

            // The reply's flag is set for an explicit reboot request or for a reset required by
            // configComplete. Only an explicit request arms mbResetSystem below.
            byte wantReboot = (byte)((mRebootWhenComplete || needsReset) ? 1 : 0);
            answerPacket.generateKLV(NetConfigPacket.eKey.REBOOT_WHEN_COMPLETE, wantReboot);

            short len = (short)(answerPacket.CurrentPosition - current);
            answerPacket.SetWord(len, posOfLength);
            if (mRebootWhenComplete)
            {
                mbResetSystem = mRebootWhenComplete;
                mRebootWhenComplete = false;
            }

            return answerPacket;
        }


        /// <summary>
        /// Reads the file name, byte count, reboot flag and target subsystem from nested KLVs, then
        /// starts the update with the sender's endpoint. mRebootWhenComplete is cleared first, so
        /// only this request's flag carries over to the status request that later reports
        /// completion. No reply is sent.
        /// </summary>
        private NetConfigPacket processSoftwareUpdateLoadRequest(NetConfigPacket requestPacketValues)
        {
            mRebootWhenComplete = false;
            while (requestPacketValues.BytesRemaining > 0)
            {
                NetConfigPacket.eKey key = (NetConfigPacket.eKey)requestPacketValues.ReadWord();          // config data {KLVs)

                short length = requestPacketValues.ReadWord();
                byte[] data = requestPacketValues.ReadData(length);
                processValue(key, data, null);
            }

            cUserDevice dev = cUserDevice.getDevice(mCurrentDeviceIndex);
            if (dev != null)
            {
                dev.updateSoftware(mCurrentRxIpAddress, mFilename, mSwLoadByteCount);
                mSwLoadByteCount = 0;                       // ok..we are done with it now..
            }

            return null;
        }

        /// <summary>
        /// Starts the device's identify behaviour for mDuration, but only when a DEV_MAC_ADDR in
        /// the request matched. The device is fetched before parsing so the MAC comparison has an
        /// mpDev to test against. No reply is sent.
        /// </summary>
        private NetConfigPacket processDeviceIdentifyRequest(NetConfigPacket requestPacketValues)
        {
            mbNewConfigValid = false;
            mDuration = 20;               // default to 20 seconds

            mpDev = cUserDevice.getDevice(mCurrentDeviceIndex);
            SetPrimaryNicBasedOnCurrentMessageSourceAddress();

            while (requestPacketValues.BytesRemaining > 0)
            {
                NetConfigPacket.eKey key = (NetConfigPacket.eKey)requestPacketValues.ReadWord();

                /* ok part 2 - contains K, L and data */
                short length = requestPacketValues.ReadWord();
                byte[] data = requestPacketValues.ReadData(length);
                processValue(key, data, null);
            }
            if (mbNewConfigValid)
            {
                mbNewConfigValid = false;                    // ok...do this request only once..
                cUserDevice dev = cUserDevice.getDevice(mCurrentDeviceIndex);
                if (dev != null)
                {
                    dev.identifyYourself(mDuration);
                }
            }
            return null;
        }

        /// <summary>
        /// Parses any nested KLVs, then reports the target device's load progress in a
        /// SWUPDATE_STATUS_RSP container. At 100 or more, the reboot flag saved from the load
        /// request becomes mbResetSystem, so Listen resets after sending this reply. Returns null
        /// when the target device does not exist.
        /// </summary>
        private NetConfigPacket processSoftwareUpdateStatusRequest(NetConfigPacket requestPacketValues)
        {
            while (requestPacketValues.BytesRemaining > 0)
            {
                NetConfigPacket.eKey key = (NetConfigPacket.eKey)requestPacketValues.ReadWord();          // config data {KLVs)
                short length = requestPacketValues.ReadWord();
                if (length < 0 || length > requestPacketValues.BytesRemaining)
                    break;
                byte[] data = requestPacketValues.ReadData(length);
                processValue(key, data, null);
            }

            cUserDevice dev = cUserDevice.getDevice(mCurrentDeviceIndex);

            NetConfigPacket answerPacket = null;

            if (dev != null)
            {
                UInt32 percentComplete = dev.getSoftwareLoadStatus();

                answerPacket = new NetConfigPacket();
                generateKLV(answerPacket, NetConfigPacket.eKey.HOP_COUNT);
                int posOfLength = generateKLV(answerPacket, NetConfigPacket.eKey.SWUPDATE_STATUS_RSP);
                int current = answerPacket.CurrentPosition;
                generateKLV(answerPacket, NetConfigPacket.eKey.SUBSYS_IDENTIFIER, mCurrentDeviceIndex);
                generateKLV(answerPacket, NetConfigPacket.eKey.PERCENT_COMPLETE, percentComplete);
                short length = (short)(answerPacket.CurrentPosition - current);
                answerPacket.SetWord(length, posOfLength);                      // insert number of bytes between these two points;

                if (percentComplete >= 100)
                {
                    mbResetSystem = mRebootWhenComplete;
                    mRebootWhenComplete = false;
                }

            }

            return answerPacket;
        }
        /// <summary>
        /// Writes the per-NIC IP values for one key. Returns what the length-word write returned,
        /// or 0 when the key wrote nothing.
        /// </summary>
        private int generateKLV(NetConfigPacket packet, NetConfigPacket.eKey key, ipNICInfo ipNic)
        {
            int val = 0;

            switch (key)
            {
                case NetConfigPacket.eKey.DEV_MAC_ADDR:
                    {
                        packet.GenerateWord(key);
                        val = packet.GenerateWord(Constants.NUM_MAC_BYTES);
                        // Exactly NUM_MAC_BYTES bytes are always written, zeros when the NIC
                        // reports no MAC, so the declared length matches.
                        for (int i = 0; i < Constants.NUM_MAC_BYTES; i++)
                        {
                            if (ipNic.macAddr != null)
                            {
                                packet.GenerateByte(ipNic.macAddr[i]);
                            }
                            else
                            {
                                packet.GenerateByte(0);
                            }
                        }
                    }
                    break;
                case NetConfigPacket.eKey.PRIMARY_NET:
                case NetConfigPacket.eKey.SECONDARY_NET:
                case NetConfigPacket.eKey.TERTIARY_NET:
                    {
                        // The key selects the address slot: PRIMARY 0, SECONDARY 1, TERTIARY 2. A
                        // slot the NIC lacks is left out entirely rather than sent empty.
                        int index = 0;
                        if (key == NetConfigPacket.eKey.SECONDARY_NET)
                        {
                            index = 1;
                        }
                        else if (key == NetConfigPacket.eKey.TERTIARY_NET)
                        {
                            index = 2;
                        }

                        if (ipNic.IPInterfaces.Length > index)
                        {
                            packet.GenerateWord(key);
                            // The length is three times ipAddr's size, for example 12 for a 32-bit
                            // address, mask and gateway.
                            val = packet.GenerateWord((short)(Marshal.SizeOf(ipNic.IPInterfaces[index].ipAddr) * 3));
                            packet.GenerateDWord(ipNic.IPInterfaces[index].ipAddr);
                            packet.GenerateDWord(ipNic.IPInterfaces[index].ipMask);
                            packet.GenerateDWord(ipNic.IPInterfaces[index].ipGateway);
                        }
                    }
                    break;
                case NetConfigPacket.eKey.NWIFX_DHCP:
                    {
                        byte tempVal = (byte)(ipNic.DHCP ? 0x01 : 0x00);
                        val = packet.generateKLV(key, tempVal);
                    }
                    break;
                case NetConfigPacket.eKey.NWIFX_TCPPARAMS:
                    {
                        packet.GenerateWord(key);
                        // The value is two 16-bit words, window size then MTU, each cast to short
                        // before it is written.
                        val = packet.GenerateWord((short)(Marshal.SizeOf(ipNic.TCPWindowSize) + Marshal.SizeOf(ipNic.MTU)));
                        packet.GenerateWord((short)ipNic.TCPWindowSize);
                        packet.GenerateWord((short)ipNic.MTU);
                    }
                    break;

                case NetConfigPacket.eKey.NWIFX_DNSINFO:
                    {
                        packet.GenerateWord(key);
                        // The length adds the sizes of the two DNS server fields to the suffix's
                        // character count. The suffix is written last.
                        val = packet.GenerateWord((short)(Marshal.SizeOf(ipNic.DNSInfo.dnsPrimary) + Marshal.SizeOf(ipNic.DNSInfo.dnsSecondary) + ipNic.DNSInfo.DNSSuffix.Length));
                        packet.GenerateDWord(ipNic.DNSInfo.dnsPrimary);
                        packet.GenerateDWord(ipNic.DNSInfo.dnsSecondary);
                        packet.GenerateString(ipNic.DNSInfo.DNSSuffix);
                    }
                    break;

                // Name and status have no IP-specific form. addNicInfo writes them through the
                // nicInfo overload, and here they add nothing.
                case NetConfigPacket.eKey.NWIFX_NAME:
                    break;
                case NetConfigPacket.eKey.NWIFX_STATUS:
                    break;

            }
            return val;
        }

        /// <summary>
        /// This overload covers fields common to every NIC type. Keys not listed write nothing and
        /// return 0.
        /// </summary>
        private int generateKLV(NetConfigPacket packet, NetConfigPacket.eKey key, nicInfo nic)
        {
            int val = 0;

            switch (key)
            {
                case NetConfigPacket.eKey.NWIFX_ORDINAL:
                    val = packet.generateKLV(key, nic.Ordinal);
                    break;
                case NetConfigPacket.eKey.NWIFX_TYPE:
                    val = packet.generateKLV(key, nic.Type);
                    break;
                case NetConfigPacket.eKey.NWIFX_NAME:
                    val = packet.generateKLV(key, nic.Name);
                    break;
                case NetConfigPacket.eKey.NWIFX_DESCRIPTION:
                    val = packet.generateKLV(key, nic.Description);
                    break;
                case NetConfigPacket.eKey.NWIFX_STATUS:
                    val = packet.generateKLV(key, Convert.ToByte(nic.Status));
                    break;
            }
            return val;
        }

        /// <summary>
        /// The key-only overload used for response bodies. Container and header keys are written
        /// with no value, and the returned offset lets callers fill in the length later. A few keys
        /// get computed values. Any other key, including one copied from a request, is passed to
        /// the packet with mpDi, so mpDi must be set first.
        /// </summary>
        private int generateKLV(NetConfigPacket packet, NetConfigPacket.eKey key)
        {
            int val = 0;

            switch (key)
            {
                case NetConfigPacket.eKey.DISCOVERY_RSP:
                case NetConfigPacket.eKey.CONFIG_RSP:
                case NetConfigPacket.eKey.HOP_COUNT:
                case NetConfigPacket.eKey.SUBSYS_DISCOVERY_RSP:
                case NetConfigPacket.eKey.STATUS_RSP:
                case NetConfigPacket.eKey.SWUPDATE_STATUS_RSP:
                    {
                        val = packet.generateKLV(key);
                    }
                    break;
                case NetConfigPacket.eKey.SUBSYS_INSTALLED:
                    {
                        val = packet.generateKLV(key, cUserDevice.getSubSystemBitmask());
                    }
                    break;
                case NetConfigPacket.eKey.SUBSYS_ONLINE:
                    {
                        val = packet.generateKLV(key, cUserDevice.getSubSystemOnlineBitMask());
                    }
                    break;
                case NetConfigPacket.eKey.REBOOT_WHEN_COMPLETE:
                    {
                        // Reflects the current flag; processConfigRequest writes its own combined
                        // flag directly instead.
                        byte wantReboot = (byte)(mRebootWhenComplete ? 1 : 0); ;
                        val = packet.generateKLV(key, wantReboot);
                    }
                    break;

                case NetConfigPacket.eKey.DEVICE_CAPABILITY_DATA:
                    {
                        val = packet.generateKLV(key, (short)1);                 // no ACT-1 config AND no NTP configuration
                    }
                    break;

                case NetConfigPacket.eKey.NWIFX_INFO:
                case NetConfigPacket.eKey.NWIFX_INFOLIST_RSP:
                case NetConfigPacket.eKey.BYE_RSP:
                    {
                        val = packet.generateKLV(key);
                    }
                    break;

                case NetConfigPacket.eKey.NWIFX_INFOLIST_REQ:
                default:
                    val = packet.generateKLV(key, mpDi);
                    break;

            }
            return val;
        }


        /// <summary>
        /// Forwards uint values, such as the subsystem index, bitmasks and percent complete, to the
        /// packet's uint overload.
        /// </summary>
        private int generateKLV(NetConfigPacket packet, NetConfigPacket.eKey key, uint value)
        {
            return packet.generateKLV(key, value);

        }
    }
}
