/*
 * Exposes the network configuration of the local Windows machine to service callers. Adapter
 * details are read through WMI, the hosts file is read and merged in place, and adapter renames
 * and IP changes are handed to one shared NetworkAdapterManager instance. Every call into that
 * instance is serialized through a single static lock, because the service may run requests
 * concurrently. SetDeviceInfo renames and readdresses each listed adapter, reusing SetInterfaceIP,
 * which queues the change on the thread pool and returns before it is applied. Failures are
 * written to an event log when its source exists, or to the console, and are not thrown back to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using System.Diagnostics;
using System.Management; 
using NetworkAdapterManager;

namespace K2ConfigWCFService
{
    // NOTE: You can use the "Rename" command on the "Refactor" menu to change the class name "K2ConfigService" in both code and config file together.
    public class K2ConfigService : IK2ConfigService
    {
        /// <summary>
        /// One instance is shared by all requests, and every use of it below goes through
        /// netDLLLock.
        /// </summary>
        static NetworkAdapterManager.NetworkAdapterManager netDLL = new NetworkAdapterManager.NetworkAdapterManager();
         
        /// <summary>
        /// Guards netDLL so that lookups, renames and address changes from different requests never
        /// overlap.
        /// </summary>
        static object netDLLLock = new object();
        
        /// <summary>
        /// Resolved once, when the class is first used; both the read and the rewrite of the hosts
        /// file use this path.
        /// </summary>
        static readonly string hostPath= Environment.ExpandEnvironmentVariables(@"%SystemRoot%\System32\drivers\etc\hosts");

        public XElement GetDeviceInfo()
        {
            // Logging is optional: when the source is not registered, eventLog stays null and the
            // null-conditional writes below do nothing.
            EventLog eventLog = null;
            if (EventLog.SourceExists("NetworkConfigSource"))
            {
                eventLog = new EventLog();
                eventLog.Source = "NetworkConfigSource";
                eventLog.Log = "NetworkConfigLog";
            }

            // The root element and its hostName attribute are built before the try, so a WMI
            // failure still returns this element, just without AdapterInfo children.
            XElement result = new XElement("DeviceInfo");
            string hostName = System.Net.Dns.GetHostName();
            result.Add(new XAttribute("hostName", hostName));

            try
            {
                // Both WMI collections are fetched once; the adapter collection is then scanned
                // for each configuration to join the two on InterfaceIndex.
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection adaptersInformation = mc.GetInstances();

                ManagementClass adapters = new ManagementClass("Win32_NetworkAdapter");
                ManagementObjectCollection adapterCollection = adapters.GetInstances();

                foreach (ManagementObject objMO in adaptersInformation)
                {
                    if ((bool)objMO["IPEnabled"] == true)
                    {
                        bool enabled = false;
                        UInt64 speed = 0;
                        string name = string.Empty;
                        string ipAddress = string.Empty;
                        string subnetMask = string.Empty;
                        string gateway = string.Empty;
                        string macAddress = string.Empty;

                        XElement adapterInfo = new XElement("AdapterInfo");

                        uint interfaceIndex = (uint)objMO["InterfaceIndex"];

                        // Because of the IPEnabled check above, enabled always ends up true here.
                        if (objMO["IPEnabled"] != null)
                        {
                            enabled = (bool)objMO["IPEnabled"];
                        }

                        // Finds the Win32_NetworkAdapter with the same InterfaceIndex to get the
                        // connection name and speed; the first match ends the scan, and without a
                        // match name stays empty and the configuration is skipped below.
                        foreach (ManagementObject objAdapter in adapterCollection)
                        {
                            if ((uint)objAdapter["InterfaceIndex"] == interfaceIndex)
                            {
                                if (objAdapter["NetConnectionID"] != null)
                                {
                                    name = objAdapter["NetConnectionID"] as string;
                                }

                                if (objAdapter["Speed"] != null)
                                {
                                    speed = (UInt64)objAdapter["Speed"];
                                }
                                break;
                            }
                        }

                        if (objMO["IPAddress"] != null)
                        {
                            // Only the first entry of each multi-valued address property is
                            // reported; any further addresses, masks or gateways are dropped.
                            ipAddress = ((string[])(objMO["IPAddress"]))[0];
                        }
                        if (objMO["IPSubnet"] != null)
                        {
                            subnetMask = ((string[])(objMO["IPSubnet"]))[0];
                        }
                        gateway = ((objMO["DefaultIPGateway"] != null) ? ((string[])(objMO["DefaultIPGateway"]))[0] : String.Empty);
                        if (objMO["MACAddress"] != null)
                        {
                            macAddress = objMO["MACAddress"] as string;
                        }

                        // Adapters without a connection name, and any whose name contains loopback
                        // in any letter case, are left out of the result.
                        if (!String.IsNullOrEmpty(name) && !name.ToLower().Contains("loopback"))
                        {
                            adapterInfo.Add(new XAttribute("interfaceIndex", interfaceIndex));
                            adapterInfo.Add(new XAttribute("enabled", enabled));
                            adapterInfo.Add(new XAttribute("name", name));
                            adapterInfo.Add(new XAttribute("speed", speed));
                            adapterInfo.Add(new XAttribute("ipAddress", ipAddress));
                            adapterInfo.Add(new XAttribute("subnetMask", subnetMask));
                            adapterInfo.Add(new XAttribute("gateway", gateway));
                            adapterInfo.Add(new XAttribute("macAddress", macAddress));

                            result.Add(adapterInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the scan, and the adapters added before it stay in the
                // returned element.
                eventLog?.WriteEntry("GetDeviceInfo Exception: " + e.Message);
            }

            return result;
        }

        public string[] GetHostTable()
        {
            try
            {
                // Returns every line exactly as stored, comments and blank lines included.
                return File.ReadAllLines(hostPath);
            }
            catch
            {
                // On any failure the caller gets a one-line array holding an error text instead of
                // an exception.
                return new string[] { "An exception occurred when trying to access the host table" };
            }
        }

        public Uri GetInterfaceIP(string searchPattern)
        {
            Uri result;
            // The lock keeps this lookup from running alongside a rename or address change from
            // another request.
            lock (netDLLLock)
            {
                result = netDLL.GetInterfaceIP(searchPattern);
            }
            return result;
        }

        public string GetMessage()
        {
            return "Hello! This is " + Environment.MachineName;
        }

        public bool SetHostTable(string[] newHostEntries)
        {
            try
            {
                // Merges newHostEntries into the hosts file: existing lines are copied in order, a
                // new entry replaces the line that already holds its host name or is otherwise
                // appended, and the whole file is then rewritten.
                string[] hostTableLines = File.ReadAllLines(hostPath);
                // Sized for the case where every new entry is appended; unused trailing slots stay
                // null and are treated as blank when writing.
                string[] output = new string[hostTableLines.Length + newHostEntries.Length];
                // Starts at -1 so that each pre-increment yields the slot of the current line.
                int outputIdx = -1;

                // Maps a lower-cased host name to the slot of the first line declaring it, so a
                // later new entry can overwrite that slot.
                Dictionary<string, int> hostTableKeys = new Dictionary<string, int>();
                foreach (string line in hostTableLines)
                {
                    outputIdx++;
                    output[outputIdx] = line;
                    // Comment and blank lines are kept in output but never indexed.
                    if (line.Trim().StartsWith("#") || String.IsNullOrEmpty(line.Trim())) continue; // Pretty lame way to determine the line is a comment

                    string[] lineParts = line.Trim().Split((char[])null, 10, StringSplitOptions.RemoveEmptyEntries);
                    if (lineParts.Length < 2)
                        continue;

                    for (int idx = 0; idx < lineParts.Length; idx++)
                    {
                        if (!string.IsNullOrEmpty(lineParts[idx]) && char.IsLetter(lineParts[idx][0]))
                        {
                            // A line whose name was already seen is blanked in output, so only the
                            // first declaration of each name survives the rewrite.
                            if (hostTableKeys.ContainsKey(lineParts[idx].ToLower()))
                            {
                                // duplicate host name - we don't want it
                                output[outputIdx] = string.Empty;
                            }
                            else
                            {
                                hostTableKeys[lineParts[idx].ToLower()] = outputIdx;
                            }
                            break;
                        }
                    }
                }

                string currentHost;
                try
                {
                    // If the local host name cannot be read, the merge stops with false and
                    // nothing is written.
                    currentHost = System.Net.Dns.GetHostName();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception caught!!!");
                    Console.WriteLine("Source : " + ex.Source);
                    Console.WriteLine("Message : " + ex.Message);
                    return false;
                }

                foreach (string line in newHostEntries)
                {
                    // Parsed like the existing lines; an entry with no token starting with a
                    // letter keeps an empty name, never matches a key and is appended.
                    string[] lineParts = line.Trim().Split((char[])null, 10, StringSplitOptions.RemoveEmptyEntries);
                    if (lineParts.Length < 2)
                        continue;

                    string name = string.Empty;
                    for (int idx = 0; idx < lineParts.Length; idx++)
                    {
                        if (!string.IsNullOrEmpty(lineParts[idx]) && char.IsLetter(lineParts[idx][0]))
                        {
                            name = lineParts[idx].ToLower();
                            break;
                        }
                    }

                    // Don't override the current host
                    if ((currentHost.ToLower() == name) || ((currentHost.ToLower() + "_he0") == name))
                        continue;

                    if (hostTableKeys.ContainsKey(name))
                    {
                        output[hostTableKeys[name]] = line;
                    }
                    else
                    {
                        outputIdx++;
                        output[outputIdx] = line;
                    }
                }

                // The file is truncated and rewritten; runs of empty or null slots collapse to one
                // blank line, and empty slots before the first written line are dropped because
                // prevEntry starts empty.
                using (StreamWriter sw = new StreamWriter(hostPath))
                {
                    string prevEntry = string.Empty;
                    foreach (string line in output)
                    {
                        if (string.IsNullOrEmpty(line))
                        {
                            if (!string.IsNullOrEmpty(prevEntry)) // don't write multiple blank lines
                                sw.WriteLine(line); // write blank line
                        }
                        else
                        {
                            sw.WriteLine(line);
                        }
                        prevEntry = line;
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                // Any read, parse or write failure is printed to the console and reported to the
                // caller as false.
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        public UInt32 SetInterfaceIP(UInt32 interfaceIndex, string newIPAddress, string newSubnetMask, string newGateway, bool isDHCP)
        {
            // The work is queued on the thread pool and 0 is returned at once, so 0 only means the
            // request was queued; the caller never sees the manager's result or any failure.
            System.Threading.ThreadPool.QueueUserWorkItem(o => { _SetInterfaceIP(interfaceIndex, newIPAddress, newSubnetMask, newGateway, isDHCP); });
            return 0;
        }

        UInt32 _SetInterfaceIP(UInt32 interfaceIndex, string newIPAddress, string newSubnetMask, string newGateway, bool isDHCP)
        {
            // MaxValue is returned when the manager throws, and otherwise the manager's own code
            // passes through; the queued caller discards either value.
            UInt32 result = UInt32.MaxValue; 
            try
            {
                lock (netDLLLock)
                {
                    result = netDLL.SetInterfaceIP(interfaceIndex, newIPAddress, newSubnetMask, newGateway, isDHCP);
                }
            }
            catch
            {
            }
            return result;
        }

        public UInt32 SetDeviceInfo(XElement infoDoc)
        {
            EventLog eventLog = null;
            if (EventLog.SourceExists("NetworkConfigSource"))
            {
                eventLog = new EventLog();
                eventLog.Source = "NetworkConfigSource";
                eventLog.Log = "NetworkConfigLog";
            }

            try
            {
                eventLog?.WriteEntry("Starting SetDeviceInfo");
                // Each child node must be an element with interfaceIndex, name, ipAddress,
                // subnetMask and gateway attributes; a missing attribute, a non-numeric index or a
                // non-element child throws, ends the loop and returns MaxValue, leaving adapters
                // handled earlier already changed.
                foreach (XElement info in infoDoc.Nodes())
                {
                    UInt32 interfaceIndex = Convert.ToUInt32(info.Attribute("interfaceIndex").Value);

                    string interfaceName = info.Attribute("name").Value;
                    eventLog?.WriteEntry("SetInterfaceName " + interfaceIndex.ToString() + " " + interfaceName);
                    // The rename runs synchronously under the lock, before the address change for
                    // the same adapter is queued.
                    lock (netDLLLock)
                    {
                        netDLL.SetInterfaceName(interfaceIndex, interfaceName);
                    }

                    string ipAddress = info.Attribute("ipAddress").Value;
                    string subnetMask = info.Attribute("subnetMask").Value;
                    string gateway = info.Attribute("gateway").Value;
                    // Addresses from this path are always applied as static settings; DHCP is
                    // never requested here.
                    bool isDHCP = false;

                    eventLog?.WriteEntry("SetInterfaceIP " + ipAddress + " " + subnetMask + " " + gateway + " " + isDHCP.ToString());
                    // Returns at once; the queued change runs later and may still be waiting on
                    // the lock when this method reports success.
                    SetInterfaceIP(interfaceIndex, ipAddress, subnetMask, gateway, isDHCP);
                }
            }
            catch(Exception ke)
            {
                eventLog?.WriteEntry("SetDeviceInfo exception: " + ke.Message);
                return UInt32.MaxValue;
            }

            eventLog?.WriteEntry("Finished with SetDeviceInfo");
            // 0 means every element was processed and its address change queued, not that any
            // change has taken effect.
            return 0;
        }
    }
}
