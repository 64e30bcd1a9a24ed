using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;


namespace IxmeZo.NetConfig
{
    /// <summary>
    /// Runs three threads: a transmit thread, a receive thread with asynchronous socket receives,
    /// and a dispatcher. The dispatcher parses replies and calls the caller's delegates on its own
    /// thread. m_Devices is the shared device list, and it is guarded by locking on the list
    /// itself.
    /// </summary>
    public class NetConfigController
    {
        #region Private Constants

        private const int NUM_SIMULTANEOUS_RECEIVE_BUFFERS = 10;

        #endregion


        #region Private Members

        private Queue m_TransmitQueue;
        private Queue m_ReceiveQueue;

        private Thread m_TransmitThread;
        private ManualResetEvent m_EventStopTransmitThread;
        private ManualResetEvent m_EventTransmitThreadStopped;
        private AutoResetEvent m_EventTransmitPacketReady;

        private Thread m_ReceiveThread;
        private ManualResetEvent m_EventStopReceiveThread;
        private ManualResetEvent m_EventReceiveThreadStopped;
        private AutoResetEvent m_EventReceivePacketReady;

        private Thread m_ReceiveDispatchThread;
        private ManualResetEvent m_EventStopReceiveDispatchThread;
        private ManualResetEvent m_EventReceiveDispatchThreadStopped;

        private List<tDeviceInfo> m_Devices;

        private NetConfigDeviceAddedDelegate m_added;
        private NetConfigDeviceRemovedDelegate m_removed;
        private NetConfigResponseReceivedDelegate m_packetReceived;


        #endregion

        #region Constructor

        // the constructor takes three delegate methods, the DeviceAdded method
        // will be invoked whenever a new device is discovered, the DeviceRemoved
        // method whenever a device leaves the network and the PacketReceived 
        // method will be invoked whenever we receive a NetConfigResponse object
        // from a device.
        public NetConfigController(NetConfigDeviceAddedDelegate added,NetConfigDeviceRemovedDelegate removed, NetConfigResponseReceivedDelegate packetReceived)
        {
            m_added = added;
            m_removed = removed;
            m_packetReceived = packetReceived;


            // create a new list for storing discovered devices
            m_Devices = new List<tDeviceInfo>();

 
            // we create a transmit queue and and start a thread to process that queue
            m_TransmitQueue = new Queue();
            m_TransmitThread = new Thread(this.TransmitThread);
            m_EventStopTransmitThread = new ManualResetEvent(false);
            m_EventTransmitThreadStopped = new ManualResetEvent(false);
            m_EventTransmitPacketReady = new AutoResetEvent(false);
            m_TransmitThread.Start();


            // we create a receive queue and start a thread to process that queue
            m_ReceiveQueue = new Queue();
            m_ReceiveThread = new Thread(this.ReceiveThread);
            m_EventStopReceiveThread = new ManualResetEvent(false);
            m_EventReceiveThreadStopped = new ManualResetEvent(false);
            m_EventReceivePacketReady = new AutoResetEvent(false);
            m_ReceiveThread.Start();


            // we create a thread that dispatches any received NetConfig packets
            // to the appropriate device or the event handlers
            m_ReceiveDispatchThread = new Thread(this.ReceiveDispatchThread);
            m_EventStopReceiveDispatchThread = new ManualResetEvent(false);
            m_EventReceiveDispatchThreadStopped = new ManualResetEvent(false);            
            m_ReceiveDispatchThread.Start();
        }

        #endregion


        #region Public Methods

        // this method clears out the list of all discovered devices.  It will invoke
        // the device removed delegate for every device in the list
        public void ClearDeviceList()
        {
            // The removed delegate runs on the caller's thread while the list lock is held, once
            // for each device before the list is emptied.
            lock (m_Devices)
            {
                foreach (tDeviceInfo device in m_Devices)
                {
                    if (m_removed != null)
                        m_removed(device);
                }
                m_Devices.Clear();
            }
        }

        
        // this method shuts down this controller and all of its threads.
        public void StopCommunications()
        {
            // The transmit thread is stopped first, then the dispatcher, then the receiver.
            // StopThread returns only after the thread sets its stopped event or ends.
            this.StopThread(m_TransmitThread, m_EventStopTransmitThread, m_EventTransmitThreadStopped);

            this.StopThread(m_ReceiveDispatchThread, m_EventStopReceiveDispatchThread, m_EventReceiveDispatchThreadStopped);
            this.StopThread(m_ReceiveThread, m_EventStopReceiveThread, m_EventReceiveThreadStopped);
        }

        private void StopThread(Thread threadToStop, ManualResetEvent stopThreadEvent,ManualResetEvent threadStoppedEvent)
        {
            // A thread that never started or has already finished is skipped, which allows
            // StopCommunications to be called more than once.
            if (threadToStop!=null && threadToStop.IsAlive)
            {
                stopThreadEvent.Set();

                while (threadToStop.IsAlive)
                {
                    // Waiting in 100 ms slices rechecks IsAlive, so a thread that ended without
                    // setting its event does not hang shutdown.
                    if (WaitHandle.WaitAll(new WaitHandle[] { threadStoppedEvent }, 100, true))
                        break;
                }
            }
        }


        // this just generates and transmits a NetConfig Discovery Request packet
        public void SendDiscoveryRequest()
        {
            NetConfigPacket discoveryRequest = generateDiscoveryRequest();

            // send a broadcast request out (no destination IP address)
            this.Transmit(discoveryRequest, null);
        }


        // this method generates and transmits a NetConfig Identify (LED flashing) Request 
        public void SendIdentifyRequest(tDeviceInfo deviceInfo, Int16 identifyDurationInSeconds)
        {
            // A null device returns without sending anything. The other Send methods dereference
            // deviceInfo directly.
            if (deviceInfo == null)
                return;


            NetConfigPacket request = new NetConfigPacket();

            request.generateKLV(NetConfigPacket.eKey.HOP_COUNT);
            // generateKLV returns the offset of the key's length word. It is patched once the body
            // has been written, because the body length is not known in advance.
            int posOfLength = request.generateKLV(NetConfigPacket.eKey.DEVICE_IDENTIFY_REQ);
            int netConfigStart = request.CurrentPosition;

            request.generateKLV(NetConfigPacket.eKey.DEV_MAC_ADDR, deviceInfo);
            request.generateKLV(NetConfigPacket.eKey.DURATION, identifyDurationInSeconds);
            
            // The length counts only the bytes written after the request header. For example, with
            // a body running from offset 20 to offset 36, the word written is 16.
            short netConfigLength = (short)(request.CurrentPosition - netConfigStart);
            request.SetWord(netConfigLength, posOfLength);


            this.Transmit(request, null);
        }


        // this method generates and transmits a NetConfig Config Request based on the 
        // deviceInfo passed in 
        public void SendConfigRequest(tDeviceInfo deviceInfo)
        {
            // create the packet to actually send
            NetConfigPacket request = new NetConfigPacket();

            request.generateKLV(NetConfigPacket.eKey.HOP_COUNT);
            int posOfLength = request.generateKLV(NetConfigPacket.eKey.CONFIG_REQ);
            int netConfigStart = request.CurrentPosition;

            // add the non-optional device attributes
            request.generateKLV(NetConfigPacket.eKey.DEV_MAC_ADDR, deviceInfo);

            // PRIMARY_NET is sent in both branches; the DHCP KLV is added only when DHCP is
            // enabled.
            if (deviceInfo.primaryNicDHCP == true)
            {
                request.generateKLV(NetConfigPacket.eKey.PRIMARY_NET, deviceInfo);
                request.generateKLV(NetConfigPacket.eKey.NWIFX_DHCP, deviceInfo);
            }
            else
            {
                request.generateKLV(NetConfigPacket.eKey.PRIMARY_NET, deviceInfo);
            }

            // seek back to the beginning and write the length KLV field
            short netConfigLength = (short)(request.CurrentPosition - netConfigStart);
            request.SetWord(netConfigLength, posOfLength);


            this.Transmit(request, null);
        }


        // this method generates and transmits a NetConfig Config Request, with the optional
        // reboot when complete flag set, that will cause the device to reboot once it's 
        // processed the message.  The device's MAC address gets passed on the wire, so make
        // sure it contains valid data or the reboot wont occur.
        public void SendRebootRequest(tDeviceInfo deviceInfo)
        {
            NetConfigPacket request = new NetConfigPacket();

            request.generateKLV(NetConfigPacket.eKey.HOP_COUNT);
            int posOfLength = request.generateKLV(NetConfigPacket.eKey.CONFIG_REQ);
            int netConfigStart = request.CurrentPosition;
            
            request.generateKLV(NetConfigPacket.eKey.DEV_MAC_ADDR, deviceInfo);
            // The reboot flag is a single byte set to 1; apart from the MAC address, the config
            // request carries no other settings.
            request.generateKLV(NetConfigPacket.eKey.REBOOT_WHEN_COMPLETE, (byte)1);


            short netConfigLength = (short)(request.CurrentPosition - netConfigStart);
            request.SetWord(netConfigLength, posOfLength);

            this.Transmit(request, null);
        }
        
        public void SendNicInfoListRequest(tDeviceInfo deviceInfo)
        {
            NetConfigPacket request = new NetConfigPacket();

            request.generateKLV(NetConfigPacket.eKey.HOP_COUNT);
            int posOfLength = request.generateKLV(NetConfigPacket.eKey.NWIFX_INFOLIST_REQ);
            int netConfigStart = request.CurrentPosition;

            // No body KLVs are written, so the length written here is always 0.
            short netConfigLength = (short)(request.CurrentPosition - netConfigStart);
            request.SetWord(netConfigLength, posOfLength);

            // This request is unicast to the address of the first interface, not broadcast. An
            // interface address of 0 gives the string of 0.0.0.0.
            string destination = tDeviceInfo.GetIPAddressString(deviceInfo.net[0].ipAddr);

            this.Transmit(request, destination);
        }

        public void SendChangeDeviceNameRequest(tDeviceInfo deviceInfo, string deviceName)
        {
            NetConfigPacket request = new NetConfigPacket();

            request.generateKLV(NetConfigPacket.eKey.HOP_COUNT);
            int posOfLength = request.generateKLV(NetConfigPacket.eKey.CONFIG_REQ);
            int netConfigStart = request.CurrentPosition;
            
            // add the non-optional device attributes
            request.generateKLV(NetConfigPacket.eKey.DEV_MAC_ADDR, deviceInfo);

            // add the new device name
            request.generateKLV(NetConfigPacket.eKey.DEV_NAME, deviceName);

            // seek back to the beginning and write the length KLV field
            short netConfigLength = (short)(request.CurrentPosition - netConfigStart);
            request.SetWord(netConfigLength, posOfLength);

            this.Transmit(request, null);
        }

        #endregion



        #region Private Methods


        // this method searches through the list of discovered devices in the m_Devices
        // list.  The reference returned is the actual device object (giving the caller access
        // to the device object that the NetConfigController object is using) and should never
        // be cached.  the device list may be updated at any time based on incoming network trafic.
        private tDeviceInfo GetDeviceInfoForMACAddress(byte[] MACAddress)
        {
            tDeviceInfo deviceInfo = null;

            // Entries are compared by MAC bytes, and the first match wins.
            lock (m_Devices)
            {
                foreach (tDeviceInfo currDevice in m_Devices)
                {
                    if (currDevice.IsMACAddressEquals(MACAddress))
                    {
                        deviceInfo = currDevice;
                        break;
                    }
                }
            }

            return deviceInfo;
        }



        // this method is invoked whenever a packet is received from the network.
        private void PacketReceived(NetConfigPacketReceived receivedPacket)
        {
            // Packets that fail validation are dropped with no callback.
            if (receivedPacket.Packet.validateReceivedMessage())
            {
                receivedPacket.Packet.hexdump();

                NetConfigResponse response = new NetConfigResponse();

                // processValue walks every KLV and fills response in place. It finds or creates
                // the device when a MAC key is present, and it may fire the added delegate before
                // any response is delivered.
                receivedPacket.Packet.processRxMsg(this.processValue, response);


                // With no MAC match, the response is attributed to the listed device whose first
                // interface address equals the sender's address.
                if (response.DeviceInfo == null)
                {
                    lock (m_Devices)
                    {
                        // if there's no devie associated with this response, but
                        // the source endpoint IP address is on our list... we'll assume
                        // that's the device that should receive this event, this is generally
                        // a bad thing- it means we are receiving NetConfigRsp messages from 
                        // a device that we did not discover, or that we were not able to parse the MAC
                        // address out of the packet properly and didn't find a matching device earlier.
                        foreach (tDeviceInfo currDevice in m_Devices)
                        {
                            if (tDeviceInfo.GetIPAddressString(currDevice.net[0].ipAddr) ==
                                receivedPacket.SourceEndpoint.Address.ToString())
                            {
                                response.DeviceInfo = currDevice;
                                break;
                            }
                        }
                    }
                }


                if (response.DeviceInfo != null)
                {
                    // A Bye removes the device and fires the removed delegate while the list lock
                    // is held. The delegate therefore runs on the dispatch thread and must not
                    // wait on another thread that needs m_Devices.
                    if (response.Type == NetConfigResponse.ResponseType.Bye)
                    {
                        lock (m_Devices)
                        {
                            m_Devices.Remove(response.DeviceInfo);
                            if (m_removed != null)
                                m_removed(response.DeviceInfo);
                        }
                    }
                    else if (response.Type != default(NetConfigResponse.ResponseType))
                    {
                        m_packetReceived(response);
                    }
                }
            }
        }



        // this is a packet processing callback, currently we just cache the device information
        // for any incoming device.
        private NetConfigPacket processValue(NetConfigPacket.eKey key, byte[] data, object parseState)
        {
            NetConfigPacket response = null;

            NetConfigResponse currPacketInformation = (NetConfigResponse)parseState;
            NetConfigPacket packetReader = new NetConfigPacket(data);

            switch (key)
            {
                case NetConfigPacket.eKey.DISCOVERY_RSP:
                case NetConfigPacket.eKey.CONFIG_RSP:
                case NetConfigPacket.eKey.SUBSYS_DISCOVERY_RSP:
                case NetConfigPacket.eKey.STATUS_RSP:
                case NetConfigPacket.eKey.SWUPDATE_STATUS_RSP:
                case NetConfigPacket.eKey.SUBSYSTEM_CONFIG_RSP:
                case NetConfigPacket.eKey.BYE_RSP:
                    currPacketInformation.Type = (NetConfigResponse.ResponseType)key;

                    // Response bodies are nested KLVs: a key word, then a length word, then data.
                    // Each entry is parsed by recursing with the same parse state.
                    while (packetReader.BytesRemaining > 0)
                    {
                        NetConfigPacket.eKey newKey = (NetConfigPacket.eKey)packetReader.ReadWord();
                        short newDataLength = packetReader.ReadWord();
                        // A negative length, or one longer than the remaining bytes, ends parsing
                        // of this container; the rest of it is ignored.
                        if (newDataLength < 0 || newDataLength > packetReader.BytesRemaining)
                            break;
                        byte[] newData = packetReader.ReadData(newDataLength);

                        this.processValue(newKey, newData, parseState);
                    }
                    break;

                case NetConfigPacket.eKey.NWIFX_INFOLIST_RSP:
                    currPacketInformation.Type = (NetConfigResponse.ResponseType)key;
                    while (packetReader.BytesRemaining > 0)
                    {
                        NetConfigPacket.eKey newKey = (NetConfigPacket.eKey)packetReader.ReadWord();
                        short newDataLength = packetReader.ReadWord();
                        if (newDataLength < 0 || newDataLength > packetReader.BytesRemaining)
                            break;
                        byte[] newData = packetReader.ReadData(newDataLength);

                        processValue(newKey, newData, parseState);
                    }
                    break;


                case NetConfigPacket.eKey.NWIFX_INFO:
                    nicInfo info = null;
                    ipNICInfo ipInfo = null;
                    // An interface entry that carries a MAC address is treated as an IP interface;
                    // all others get a plain nicInfo.
                    bool ipProtocol = packetReader.ContainsKey(NetConfigPacket.eKey.DEV_MAC_ADDR);
                    if (ipProtocol == true)
                    {
                        int numberNICs = 0;
                        if (packetReader.ContainsKey(NetConfigPacket.eKey.PRIMARY_NET))
                        {
                            numberNICs = 1;
                        }
                        if (packetReader.ContainsKey(NetConfigPacket.eKey.SECONDARY_NET))
                        {
                            numberNICs = 2;
                        }
                        if (packetReader.ContainsKey(NetConfigPacket.eKey.TERTIARY_NET))
                        {
                            numberNICs = 3;
                        }
                        ipInfo = new ipNICInfo();
                        info = ipInfo;
                        // The interface array is sized to hold the highest net key present, from 1
                        // to 3. With none present it stays null, and net KLVs for this interface
                        // are then ignored.
                        if (numberNICs > 0)
                        {
                            ipInfo.IPInterfaces = new netInfo[numberNICs];
                        }
                        ipInfo.SupportsDNS = packetReader.ContainsKey(NetConfigPacket.eKey.NWIFX_DNSINFO);
                        ipInfo.SupportsDHCP = packetReader.ContainsKey(NetConfigPacket.eKey.NWIFX_DHCP);
                    }
                    else
                    {
                        info = new nicInfo();
                    }

                    // The info is added before its fields are parsed, so the response holds it
                    // even if parsing stops early.
                    currPacketInformation.AddNicInfo(info);

                    while (packetReader.BytesRemaining > 0)
                    {
                        NetConfigPacket.eKey newKey = (NetConfigPacket.eKey)packetReader.ReadWord();
                        short newDataLength = packetReader.ReadWord();
                        if (newDataLength < 0 || newDataLength > packetReader.BytesRemaining)
                            break;
                        byte[] newData = packetReader.ReadData(newDataLength);

                        // Generic interface keys are tried first; only keys those leave unhandled
                        // reach the IP handler.
                        if (!processNicValue(newKey, newData, info))
                        {
                            if (ipProtocol == true)
                            {
                                processIPNicValue(newKey, newData, ipInfo);
                            }
                        }
                    }
                    break;

                case NetConfigPacket.eKey.DEV_MAC_ADDR:
                    // parse out the MAC address key/value pair by looking for this device
                    // in our list of discovered devices.
                    currPacketInformation.DeviceInfo = this.GetDeviceInfoForMACAddress(data);

                    if (currPacketInformation.DeviceInfo == null)
                    {
                        // if the device wasn't found, add a new device to the list
                        tDeviceInfo newDevice = new tDeviceInfo();
                        // A MAC longer than the device's buffer is ignored and no device is
                        // created. A shorter one is copied into the start of the buffer.
                        if (data.Length > newDevice.macAddr.Length)
                            break;
                        currPacketInformation.DeviceInfo = newDevice;

                        // copy the mac address from the network
                        data.CopyTo(currPacketInformation.DeviceInfo.macAddr, 0);

                        // add it to the list _then_ do the callback.
                        lock (m_Devices)
                        {
                            m_Devices.Add(currPacketInformation.DeviceInfo);
                        }

                        m_added(currPacketInformation.DeviceInfo);
                    }
                    break;


                case NetConfigPacket.eKey.PRIMARY_NET:
                case NetConfigPacket.eKey.SECONDARY_NET:
                case NetConfigPacket.eKey.TERTIARY_NET:
                    if (currPacketInformation.DeviceInfo != null)
                    {
                        // Primary, secondary and tertiary map to interface indexes 0, 1 and 2.
                        ushort interfaceIndex = 0;
                        if (key == NetConfigPacket.eKey.SECONDARY_NET)
                        {
                            interfaceIndex = 1;
                        }
                        else if (key == NetConfigPacket.eKey.TERTIARY_NET)
                        {
                            interfaceIndex = 2;
                        }

                        // numberOfInterfaces only grows. For example, a tertiary entry alone sets
                        // it to 3 even when no secondary entry was received.
                        if (currPacketInformation.DeviceInfo.numberOfInterfaces < (interfaceIndex + 1))
                        {
                            currPacketInformation.DeviceInfo.numberOfInterfaces = (ushort)(interfaceIndex + 1);
                        }

                        // The value holds three 32-bit words in a fixed order: address, mask, then
                        // gateway.
                        UInt32 newIPAddr = packetReader.ReadDWord();
                        currPacketInformation.DeviceInfo.net[interfaceIndex].ipAddr = newIPAddr;

                        UInt32 newIPMask = packetReader.ReadDWord();
                        currPacketInformation.DeviceInfo.net[interfaceIndex].ipMask = newIPMask;

                        UInt32 newIPGateway = packetReader.ReadDWord();
                        currPacketInformation.DeviceInfo.net[interfaceIndex].ipGateway = newIPGateway;
                    }
                    break;


                case NetConfigPacket.eKey.SYS_DESCRIPTION:
                    if (currPacketInformation.DeviceInfo != null)
                    {

                        currPacketInformation.DeviceInfo.systemwideDescription = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;

                case NetConfigPacket.eKey.ASSET_TAG:
                    if (currPacketInformation.DeviceInfo != null)
                    {

                        currPacketInformation.DeviceInfo.assetTag = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;

                case NetConfigPacket.eKey.DEV_LOCATION:
                    if (currPacketInformation.DeviceInfo != null)
                    {

                        currPacketInformation.DeviceInfo.location = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;


                case NetConfigPacket.eKey.DEV_CLASS_ID:
                    if (currPacketInformation.DeviceInfo != null)
                        currPacketInformation.DeviceInfo.deviceClassId = packetReader.ReadDWord();
                    break;

                case NetConfigPacket.eKey.SW_APP_NAME:
                    if (currPacketInformation.DeviceInfo != null)
                        currPacketInformation.DeviceInfo.swApplication = packetReader.ReadString(packetReader.BytesRemaining);
                    break;

                case NetConfigPacket.eKey.SW_APP_VER:
                    if (currPacketInformation.DeviceInfo != null)
                        currPacketInformation.DeviceInfo.swVersion = packetReader.ReadString(packetReader.BytesRemaining);
                    break;

                case NetConfigPacket.eKey.SW_APP_DATE:
                    if (currPacketInformation.DeviceInfo != null)
                        currPacketInformation.DeviceInfo.swReleaseDate = packetReader.ReadString(packetReader.BytesRemaining);
                    break;

                case NetConfigPacket.eKey.DEV_DESCRIPTION:
                    if (currPacketInformation.DeviceInfo != null)
                    {

                        currPacketInformation.DeviceInfo.deviceDescription = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;

                case NetConfigPacket.eKey.DEV_NAME:
                    if (currPacketInformation.DeviceInfo != null)
                    {

                        currPacketInformation.DeviceInfo.deviceName = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;

                case NetConfigPacket.eKey.PART_NUMBER:
                    if (currPacketInformation.DeviceInfo != null)
                    {

                        currPacketInformation.DeviceInfo.partNumber = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;

                case NetConfigPacket.eKey.SERIAL_NUMBER:
                    if (currPacketInformation.DeviceInfo != null)
                    {

                        currPacketInformation.DeviceInfo.serialNumber = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;

                case NetConfigPacket.eKey.HARDWARE_REVISION_NUMBER:
                    if (currPacketInformation.DeviceInfo != null)
                    {

                        currPacketInformation.DeviceInfo.hwVersion = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;

                case NetConfigPacket.eKey.DEVICE_CAPABILITY_DATA:
                    if (currPacketInformation.DeviceInfo != null)
                    {
                        // The capability value is one byte when exactly one byte remains;
                        // otherwise it is read as a word.
                        if (packetReader.TotalLength - packetReader.CurrentPosition == 1)
                            currPacketInformation.DeviceInfo.deviceCapabilityData = packetReader.ReadByte();
                        else
                            currPacketInformation.DeviceInfo.deviceCapabilityData = (UInt16)packetReader.ReadWord();
                    }
                    break;


                // properties of the primary NIC
                case NetConfigPacket.eKey.NWIFX_NAME:
                    if (currPacketInformation.DeviceInfo != null)
                    {
                        currPacketInformation.DeviceInfo.primaryNicName = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;

                // These interface keys at the top level describe the primary interface only.
                case NetConfigPacket.eKey.NWIFX_ORDINAL:
                    if (currPacketInformation.DeviceInfo != null)
                    {
                        currPacketInformation.DeviceInfo.primaryNicOrdinal = packetReader.ReadByte();
                    }
                    break;

                case NetConfigPacket.eKey.NWIFX_TYPE:
                    if (currPacketInformation.DeviceInfo != null)
                    {
                        currPacketInformation.DeviceInfo.primaryNicType = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    break;

                case NetConfigPacket.eKey.NWIFX_DHCP:
                    if (currPacketInformation.DeviceInfo != null)
                    {
                        currPacketInformation.DeviceInfo.primaryNicDHCP = ((packetReader.ReadByte() == 0) ? false : true);
                    }
                    break;

                case NetConfigPacket.eKey.SUBSYS_INSTALLED:
                case NetConfigPacket.eKey.SUBSYS_ONLINE:
                case NetConfigPacket.eKey.SUBSYS_IDENTIFIER:
                case NetConfigPacket.eKey.FILENAME:
                case NetConfigPacket.eKey.PERCENT_COMPLETE:
                case NetConfigPacket.eKey.DURATION:
                  break;

                case NetConfigPacket.eKey.REBOOT_WHEN_COMPLETE:
                  byte rebootStatus = packetReader.ReadByte();
                  currPacketInformation.Rebooting = (rebootStatus != 0)? true :false;
                  break;

                case NetConfigPacket.eKey.DISCOVERY_REQ:

                    break;

                default:
                    break;
            }

            return response;
        }




        // this is a packet processing callback for the IP specific properties
        // of a network interface.
        private NetConfigPacket processIPNicValue(NetConfigPacket.eKey key, byte[] data, ipNICInfo ipNic)
        {
            NetConfigPacket response = null;

            NetConfigPacket packetReader = new NetConfigPacket(data);

            switch (key)
            {
                case NetConfigPacket.eKey.DEV_MAC_ADDR:
                    // Fewer than 6 bytes leaves macAddr unchanged; only the first 6 bytes are
                    // copied.
                    if (data.Length < Constants.NUM_MAC_BYTES)
                        break;
                    ipNic.macAddr = new byte[Constants.NUM_MAC_BYTES];
                    for (int i = 0; i < Constants.NUM_MAC_BYTES; i++)
                    {
                        ipNic.macAddr[i] = data[i];
                    }
                    break;
                case NetConfigPacket.eKey.PRIMARY_NET:
                case NetConfigPacket.eKey.SECONDARY_NET:
                case NetConfigPacket.eKey.TERTIARY_NET:

                    ushort interfaceIndex = 0;
                    if (key == NetConfigPacket.eKey.SECONDARY_NET)
                    {
                        interfaceIndex = 1;
                    }
                    else if (key == NetConfigPacket.eKey.TERTIARY_NET)
                    {
                        interfaceIndex = 2;
                    }

                    // A net key whose index lies beyond the array sized in processValue is
                    // ignored.
                    if (ipNic.IPInterfaces == null || interfaceIndex >= ipNic.IPInterfaces.Length)
                        break;

                    UInt32 newIPAddr = packetReader.ReadDWord();
                    ipNic.IPInterfaces[interfaceIndex].ipAddr = newIPAddr;

                    UInt32 newIPMask = packetReader.ReadDWord();
                    ipNic.IPInterfaces[interfaceIndex].ipMask = newIPMask;

                    UInt32 newIPGateway = packetReader.ReadDWord();
                    ipNic.IPInterfaces[interfaceIndex].ipGateway = newIPGateway;

                    break;

                case NetConfigPacket.eKey.NWIFX_DHCP:
                    ipNic.DHCP = ((packetReader.ReadByte() == 0) ? false : true);
                    break;
                case NetConfigPacket.eKey.NWIFX_DNSINFO:
                    // DNS data is a primary and a secondary server, followed by an optional suffix
                    // string that defaults to empty.
                    ipNic.DNSInfo.dnsPrimary = packetReader.ReadDWord();
                    ipNic.DNSInfo.dnsSecondary = packetReader.ReadDWord();
                    if (packetReader.BytesRemaining > 0)
                    {
                        ipNic.DNSInfo.DNSSuffix = packetReader.ReadString(packetReader.BytesRemaining);
                    }
                    else
                    {
                        ipNic.DNSInfo.DNSSuffix = "";
                    }
                    break;
                case NetConfigPacket.eKey.NWIFX_TCPPARAMS:
                    // The words are unsigned, so 0x8000 or more (such as a 64K window) is cast,
                    // not converted.
                    ipNic.TCPWindowSize = (UInt16)packetReader.ReadWord();
                    ipNic.MTU = (UInt16)packetReader.ReadWord();
                    break;

                case NetConfigPacket.eKey.NWIFX_NAME:
                    break;

                case NetConfigPacket.eKey.NWIFX_STATUS:
                    break;

                default:
                    break;
            }

            return response;
        }


        // this is a packet processing callback for the general properties of a network
        // interface, it returns false if the key was not handled.
        private bool processNicValue(NetConfigPacket.eKey key, byte[] data, nicInfo nic)
        {
            // A result of true means the key was a generic interface key; false tells the caller
            // to try the IP handler.
            bool processed = true;
            NetConfigPacket packetReader = new NetConfigPacket(data);

            switch (key)
            {
                case NetConfigPacket.eKey.NWIFX_NAME:
                    nic.Name = packetReader.ReadString(packetReader.BytesRemaining);
                    break;

                case NetConfigPacket.eKey.NWIFX_DESCRIPTION:
                    nic.Description = packetReader.ReadString(packetReader.BytesRemaining);
                    break;

                case NetConfigPacket.eKey.NWIFX_ORDINAL:
                    nic.Ordinal = packetReader.ReadByte();
                    break;

                case NetConfigPacket.eKey.NWIFX_TYPE:
                    nic.Type = packetReader.ReadString(packetReader.BytesRemaining);
                    break;

                case NetConfigPacket.eKey.NWIFX_STATUS:
                    nic.Status = (nicStatus)(packetReader.ReadByte());
                    break;

                default:
                    processed = false;
                    break;
            }

            return processed;
        }




        private void TransmitThread()
        {
            Socket s = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Dgram,
                ProtocolType.Udp);
            // Every request goes to port 18263. The Broadcast option set next is required before
            // SendTo may target the broadcast address.
            IPEndPoint broadcastEndPoint = new IPEndPoint(Constants.BROADCAST_ADDRESS, Constants.UDP_NETCONFIG_CLIENT_LISTEN_PORT);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            
            WaitHandle[] waitHandles = new WaitHandle[] { m_EventStopTransmitThread, m_EventTransmitPacketReady};

            // Packets queued before this thread reaches its first wait are sent at once. Here
            // waitResult 1 plays the same role as the packet-ready event firing.
            int waitResult = 0;
            lock (m_TransmitQueue.SyncRoot)
            {
                if (m_TransmitQueue.Count > 0)
                    waitResult = 1;
            }

            if (waitResult == 0)
                waitResult = WaitHandle.WaitAny(waitHandles);


            // if event 0 (m_EventStopTransmitThread) was triggered, we exit
            while (waitResult == 1)
            {
                List<NetConfigPacketRequest> transmitThese = new List<NetConfigPacketRequest>();

                // The queue is drained under the lock but sent outside it, so Transmit callers
                // never block on socket I/O.
                lock (m_TransmitQueue.SyncRoot)
                {
                    while (m_TransmitQueue.Count > 0)
                    {
                        NetConfigPacketRequest packetToTx = (NetConfigPacketRequest)m_TransmitQueue.Dequeue();
                        transmitThese.Add(packetToTx);
                    }
                }


                // if we have any packets to send, send them
                foreach (NetConfigPacketRequest sendThisOne in transmitThese)
                {
                    // A null destination means a broadcast to port 18263 on the local segment; a
                    // send failure drops only that packet.
                    if( sendThisOne.DestinationIPAddress == null )
                    {
                        try
                        {
                            s.SendTo(sendThisOne.Packet.Data, broadcastEndPoint);
                        }
                        catch (Exception )
                        {
                        }
                    }
                    else
                    {
                        IPAddress address;

                        // A destination string that does not parse as an IP address causes the
                        // packet to be dropped silently.
                        if (IPAddress.TryParse(sendThisOne.DestinationIPAddress, out address))
                        {
                          try
                          {
                              s.SendTo(sendThisOne.Packet.Data, new IPEndPoint(address, Constants.UDP_NETCONFIG_CLIENT_LISTEN_PORT));
                          }
                          catch (Exception )
                          {
                          }
                        

                        }
                    }
                }


                // check again if we're supposed to exit
                waitResult = WaitHandle.WaitAny(waitHandles);
            }


            s.Close();
            m_EventTransmitThreadStopped.Set();
        }

        private void ReceiveThread()
        {
            Socket s = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

			// Replies are received on 18264, while requests go out to 18263 (see TransmitThread),
			// so the two sockets never share a port.
			IPEndPoint listenIP = new IPEndPoint(IPAddress.Any, Constants.UDP_NETCONFIG_SERVER_LISTEN_PORT);
			
			// ReuseAddress lets this bind succeed even when another socket on the machine already
			// holds the listening port.
			s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            
            // The bind is retried every 5 seconds until it succeeds or a stop is requested. If
            // stop wins, bDone stays false, no receives are posted, and the socket is closed.
            bool bDone = false;
            while (!bDone)
            {
                try
                {
                    s.Bind(listenIP);
                    bDone = true;
                }
                catch (Exception )
                {
                    // wait for 5 seconds;
                    int n = WaitHandle.WaitAny(new WaitHandle[] { m_EventStopReceiveThread}, 5000, false);
                    // Index 0 is the only handle, so 0 means stop was signalled and WaitTimeout
                    // means try binding again.
                    if (n == 0)
                        break; // stop
                }
            }
            if (bDone)
            {

                try
                {
                    // Several receives are kept outstanding at once so that a burst of discovery
                    // replies can be captured while earlier callbacks are still queueing their
                    // packets.
                    for (int i = 0; i < NUM_SIMULTANEOUS_RECEIVE_BUFFERS; i++)
                    {
                        // Each state owns its own 1500-byte buffer; sharing one buffer between
                        // pending receives would let them overwrite each other's data.
                        ReceiveState receiveState = new ReceiveState(s, new AsyncCallback(SocketReceiveCallback), new byte[1500]);
                        receiveState.BeginReceive();
                    }
                    // After the receives are posted, this thread only parks until shutdown; all
                    // further work runs in SocketReceiveCallback on I/O threads.
                    WaitHandle.WaitAny(new WaitHandle[] { m_EventStopReceiveThread});
                }
                catch (Exception )
                {
                }
            }
            // Closing the socket completes every pending receive with ObjectDisposedException,
            // which ends the callback chains.
            s.Close();
            m_EventReceiveThreadStopped.Set();
        }
        
        private void SocketReceiveCallback(IAsyncResult result)
        {
            bool bBeginNewReceive = true;
            // try to do something with the datagram
	        ReceiveState state = result.AsyncState as ReceiveState;
	    	
	        // Socket and parse errors on one datagram are swallowed, so a bad packet costs only
	        // that packet and not the receive chain.
	        try
	        {
                byte[] receivedPacket = state.EndReceive();

                IPEndPoint remoteEP = state.RemoteEndPoint as IPEndPoint;

                // on a quirky PC that has NAT like virtual adapters, 
                // the IP address in the async state can be changed to a virtual host (IPv6) on EndReceive,
                // which then requires a case to IPv4 to pull out bytes for a IPv4 address any more.
                IPAddress sourceHostAddress = new IPAddress(remoteEP.Address.GetAddressBytes());
                IPEndPoint sourceHostEndpoint = new IPEndPoint(sourceHostAddress, remoteEP.Port);

                NetConfigPacketReceived incomingPacket = new NetConfigPacketReceived(new NetConfigPacket(receivedPacket),
                    sourceHostEndpoint, state.IsBroadcast);

	            lock (m_ReceiveQueue.SyncRoot)
                {
                    m_ReceiveQueue.Enqueue(incomingPacket);
                }
                m_EventReceivePacketReady.Set();
            }
	        catch (ObjectDisposedException )
	        {
                // ObjectDisposedException means the receive thread has closed the socket during
                // shutdown.
                bBeginNewReceive = false;
	        }
	        catch (System.Net.Sockets.SocketException )
	        {
    		
	        }
	        catch (Exception )
	        {
    		
	        }
            // The receive is re-armed after every outcome except disposal, so the number of
            // pending receives stays at NUM_SIMULTANEOUS_RECEIVE_BUFFERS. Once the socket is
            // closed, re-arming would throw again, so disposal is the only way this chain ends.
            if (bBeginNewReceive)
            {
                state.BeginReceive();
            }
        }


        private void Transmit(NetConfigPacket packet, string destIPAddress)
        {
            lock (m_TransmitQueue.SyncRoot)
            {
                m_TransmitQueue.Enqueue(new NetConfigPacketRequest(packet, destIPAddress));
                // The event is set inside the lock, after the enqueue, so the transmit thread
                // cannot wake and find the queue still empty for this packet.
                m_EventTransmitPacketReady.Set();
            }
        }

        #endregion



        #region Packet Generation Routines

        /// <summary>
        /// The discovery body lists only key words, with no lengths or values. Each key names an
        /// attribute the device is asked to report.
        /// </summary>
        private NetConfigPacket generateDiscoveryRequest()
        {
            NetConfigPacket request = new NetConfigPacket();

            // the hop count is always 0x01
            request.generateKLV(NetConfigPacket.eKey.HOP_COUNT);

            // generate the NetConfig DiscoveryRequest KLV header
            int posOfLength = request.generateKLV(NetConfigPacket.eKey.DISCOVERY_REQ);
            int netConfigStart = request.CurrentPosition;

            // generate KLV headers for the information we want to request in the DiscoveryReq
            request.GenerateWord(NetConfigPacket.eKey.DEV_MAC_ADDR);
            request.GenerateWord(NetConfigPacket.eKey.DEV_CLASS_ID);
            request.GenerateWord(NetConfigPacket.eKey.SW_APP_NAME);
            request.GenerateWord(NetConfigPacket.eKey.SW_APP_VER);
            request.GenerateWord(NetConfigPacket.eKey.SW_APP_DATE);
            request.GenerateWord(NetConfigPacket.eKey.DEV_DESCRIPTION);
            request.GenerateWord(NetConfigPacket.eKey.SYS_DESCRIPTION);
            request.GenerateWord(NetConfigPacket.eKey.PRIMARY_NET);
            request.GenerateWord(NetConfigPacket.eKey.SECONDARY_NET);
            request.GenerateWord(NetConfigPacket.eKey.TERTIARY_NET);
            request.GenerateWord(NetConfigPacket.eKey.DEV_NAME);
            request.GenerateWord(NetConfigPacket.eKey.SUBSYS_INSTALLED);
            request.GenerateWord(NetConfigPacket.eKey.SUBSYS_ONLINE);
            request.GenerateWord(NetConfigPacket.eKey.PART_NUMBER);
            request.GenerateWord(NetConfigPacket.eKey.SERIAL_NUMBER);
            request.GenerateWord(NetConfigPacket.eKey.HARDWARE_REVISION_NUMBER);
            request.GenerateWord(NetConfigPacket.eKey.ASSET_TAG);
            request.GenerateWord(NetConfigPacket.eKey.DEV_LOCATION);
            request.GenerateWord(NetConfigPacket.eKey.DEVICE_CAPABILITY_DATA);
            // generate KLV headers for the information we want to request in the DiscoveryReq
            request.GenerateWord(NetConfigPacket.eKey.NWIFX_NAME);
            request.GenerateWord(NetConfigPacket.eKey.NWIFX_TYPE);
            request.GenerateWord(NetConfigPacket.eKey.NWIFX_ORDINAL);
            request.GenerateWord(NetConfigPacket.eKey.NWIFX_DHCP);


            // seek back to the beginning and write the length KLV field
            short netConfigLength = (short)(request.CurrentPosition - netConfigStart);
            request.SetWord(netConfigLength, posOfLength);

            return request;
        }
        #endregion



        #region Packet Processing Thread

        // this thread loops until it is told to stop, it waits for new received
        // NetConfig packets from the receive thread, empties the receive queue
        // and then dispatches the packets for processing.
        private void ReceiveDispatchThread()
        {
            // Starting at 1 makes the first pass drain the queue before any wait. The loop exits
            // only when WaitAny returns 0, the stop event.
            int waitResult = 1;


            // if event 0 (m_EventStopReceiveDispatchThread) was triggered, we exit
            while (waitResult != 0)
            {
                // The receive queue is drained under its lock and processed outside it, so receive
                // callbacks are not held up by parsing or delegates.
                List<NetConfigPacketReceived> processThese = new List<NetConfigPacketReceived>();

                lock (m_ReceiveQueue.SyncRoot)
                {
                    while (m_ReceiveQueue.Count > 0)
                    {
                        NetConfigPacketReceived packetToProcess = (NetConfigPacketReceived)m_ReceiveQueue.Dequeue();
                        processThese.Add(packetToProcess);
                    }
                }


                // if we have any received packets, process them
                foreach (NetConfigPacketReceived processThisOne in processThese)
                {
                    // Exceptions from parsing or from caller delegates are swallowed per packet,
                    // so the dispatch thread keeps running.
                    try
                    {
                        PacketReceived(processThisOne);
                    }
                    catch (Exception )
                    {
                    }
                }


                // check again if we're supposed to exit
                waitResult = WaitHandle.WaitAny(new WaitHandle[] { m_EventStopReceiveDispatchThread, m_EventReceivePacketReady });
            }

            m_EventReceiveDispatchThreadStopped.Set();
        }


        // helper class that is used to hold the information about a packet to be transmitted by
        // NetConfigController objects.
        public class NetConfigPacketRequest
        {
            public NetConfigPacket Packet;
            public string DestinationIPAddress;


            /// <summary>
            /// A null destIPAddress marks the request for broadcast.
            /// </summary>
            public NetConfigPacketRequest(NetConfigPacket packet, string destIPAddress)
            {
                Packet = packet;
                DestinationIPAddress = destIPAddress;
            }
        }


        // helper class that is used to hold the information about a packet received by the 
        // NetConfigController objects
        public class NetConfigPacketReceived
        {
            public NetConfigPacket Packet;
            public IPEndPoint SourceEndpoint;
            public bool IsBroadcast;

            /// <summary>
            /// bIsBroadcast is true only for datagrams addressed to the limited broadcast address.
            /// </summary>
            public NetConfigPacketReceived(NetConfigPacket packet, IPEndPoint endPoint, bool bIsBroadcast)
            {
                Packet = packet;
                SourceEndpoint = endPoint;
                IsBroadcast = bIsBroadcast;
            }
        }


        #endregion

        /// <summary>
        /// State for one pending receive: its socket, buffer, async result and the sender endpoint.
        /// One instance is reused for every receive in its chain, so its fields always describe the
        /// most recent datagram.
        /// </summary>
        private class ReceiveState
        {
            public ReceiveState(Socket s, AsyncCallback asyncCallback, byte[] buffer)
            {
                this.asyncCallback = asyncCallback;
                this.m_Socket = s;
                this.m_Buffer = buffer;
                this.m_CurrAsyncResult = null;
                this.m_RemoteEndPoint = null;
                this.m_bIsBroadcast = false;
            }

            // The buffer into which the data will be received
            private byte[] m_Buffer;

            // The socket used to receive data
            private System.Net.Sockets.Socket m_Socket;

            // The callback to invoke when an asynchronous operation completes
            private AsyncCallback asyncCallback;


            // the current async result and receive buffer.
            private IAsyncResult m_CurrAsyncResult;

            private EndPoint m_RemoteEndPoint;

            public EndPoint RemoteEndPoint
            {
                get { return m_RemoteEndPoint; }
            }

            private bool m_bIsBroadcast;
            public bool IsBroadcast
            {
                get { return m_bIsBroadcast; }
            }

        
            // initialize a new async receive operation.
            public IAsyncResult BeginReceive()
            {
                // The remote endpoint must be reset to an IPv4 wildcard before each receive,
                // because BeginReceiveFrom takes it by reference and overwrites it with the
                // sender.
                this.m_RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                this.m_CurrAsyncResult = this.m_Socket.BeginReceiveFrom(this.m_Buffer, 0, this.m_Buffer.Length,
                    SocketFlags.None,
                                                           ref this.m_RemoteEndPoint, 
                                                           this.asyncCallback, this);
                return this.m_CurrAsyncResult;
            }
            
            // returns a buffer cut exactly to the received datagram size.
            public byte[] EndReceive()
            {
                // Mono gives no packet information (ReceiveMessageFrom is unimplemented): the
                // datagram's destination address is not known, so IsBroadcast stays false.
                Int32 byteCount = this.m_Socket.EndReceiveFrom(this.m_CurrAsyncResult, ref this.m_RemoteEndPoint);

                // The buffer is always 1500 bytes, so the datagram is copied into an array of
                // exactly byteCount bytes. Downstream parsing uses the array length as the packet
                // length; an untrimmed buffer would add trailing zeros as extra KLV data.
                byte[] receivedData = new byte[byteCount];
                Buffer.BlockCopy(this.m_Buffer, 0, receivedData, 0, byteCount);
                return receivedData;
            }
        }

        /// <summary>
        /// The added and packet-received delegates are invoked from the dispatch thread. Removal
        /// fires either there or on the thread that calls ClearDeviceList.
        /// </summary>
        public delegate void NetConfigDeviceAddedDelegate(tDeviceInfo deviceInfo);
        public delegate void NetConfigDeviceRemovedDelegate(tDeviceInfo deviceInfo);
        public delegate void NetConfigResponseReceivedDelegate(NetConfigResponse response);

    }
}
