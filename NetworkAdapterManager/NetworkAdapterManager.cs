/*
 * Reads and changes Windows network adapter settings through WMI, using two shared handles, one on
 * Win32_NetworkAdapter and one on Win32_NetworkAdapterConfiguration. An adapter and its
 * configuration are matched across the two classes by InterfaceIndex. GetInterfaceIP turns a
 * connection-name pattern into an index and then returns that adapter's first address as an http
 * Uri. SetInterfaceIP calls the WMI methods only for settings that differ from the current ones.
 * SetInterfaceName renumbers a wanted name until no other adapter holds it, then writes it. Event
 * log entries are written only when the "NetworkConfigSource" source already exists.
 */
using System;
using System.Text;
using System.Management;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace NetworkAdapterManager
{
    public class NetworkAdapterManager
    {

        /// <summary>
        /// Static, so every instance shares these handles; each GetInstances call enumerates the
        /// adapters present at that moment.
        /// </summary>
        private static ManagementClass objMcAdapter = new ManagementClass("Win32_NetworkAdapter");
        private static ManagementClass objMcAdapterConfig = new ManagementClass("Win32_NetworkAdapterConfiguration");

        /// <summary>
        /// Walks every adapter and each of its non-null properties, printing "name: value" to the
        /// console while collecting text in builder. For scalar properties the builder gets only
        /// the name, and for string arrays it gets the name plus each element. Each adapter's block
        /// ends with two blank lines in both outputs.
        /// </summary>
        public string GetAdapterInfo()
        {
            StringBuilder builder = new StringBuilder();

            //Create ManagementObject for each installed adapter
            foreach (ManagementObject objMoAdapter in objMcAdapter.GetInstances())
            {

                foreach (PropertyData property in objMoAdapter.Properties)
                {
                    if (objMoAdapter[property.Name] != null)
                    {
                        // If object is an array, write all array contents.
                        // If object is not array, write its name.
                        if (objMoAdapter[property.Name].GetType().IsArray)
                        {
                            Console.WriteLine(property.Name + ":");
                            builder.AppendLine(property.Name);

                            // The as cast yields null for arrays of any other element type, so
                            // such arrays add only their property name to the result.
                            string[] sa = objMoAdapter[property.Name] as string[];

                            if (sa != null)
                            {
                                foreach (object obj in sa)
                                {
                                    builder.AppendLine(obj.ToString());
                                    Console.WriteLine("\t" + obj);
                                }
                            }
                        }
                        else
                        {
                            builder.AppendLine(property.Name);
                        }

                        // For array properties this prints the array's type name, since ToString
                        // on a .NET array does not list its contents.
                        Console.WriteLine(property.Name + ": " + objMoAdapter[property.Name].ToString());
                    }
                }

                builder.AppendLine();
                builder.AppendLine();

                Console.WriteLine("");
                Console.WriteLine("");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Starts from loopback, which is returned when no configuration has the resolved index or
        /// when that configuration has no addresses. The loop does not stop at a match, so a later
        /// matching entry with addresses overwrites an earlier one.
        /// </summary>
        public Uri GetInterfaceIP(string searchPattern)
        {
            string ret = "http://127.0.0.1";

            //Create ManagementObject for each installed adapter
            ManagementObjectCollection objMoCollection = objMcAdapterConfig.GetInstances();

            uint interfaceIndex = GetActiveAdapterInterfaceIndex(searchPattern);

            foreach (ManagementObject objMoAdapter in objMoCollection)
            {
                if (objMoAdapter["InterfaceIndex"] != null && (uint)objMoAdapter["InterfaceIndex"] == interfaceIndex)
                {
                    if (objMoAdapter["IPAddress"] != null)
                    {
                        ret = string.Format("http://{0}", ((string[])objMoAdapter["IPAddress"])[0]);
                    }
                }
            }

            return new Uri(ret);
        }

        /// <summary>
        /// Returns uint.MaxValue when no configuration has the index, when neither the address nor
        /// the gateway differ, or on any exception. Otherwise it returns the returnValue of the
        /// last WMI method invoked, so a SetGateways code replaces an EnableStatic code.
        /// </summary>
        public uint SetInterfaceIP(uint interfaceIndex, string newIPAddress, string newSubnetMask, string newGateway, bool isDHCP)
        {
            //need to set the given adapter to the static ip supplied

            uint result = uint.MaxValue;

            EventLog eventLog = null;

            // The log is only written when its source already exists. Otherwise nothing is
            // logged.
            if (EventLog.SourceExists("NetworkConfigSource"))
            {
                eventLog = new EventLog();
                eventLog.Source = "NetworkConfigSource";
                eventLog.Log = "NetworkConfigLog";
            }

            try
            {
                ManagementObject adapterConfig = FindAdapterConfig(interfaceIndex);
                if (adapterConfig != null)
                {
                    //set the ip
                    bool ipChanged = true;

                    if (adapterConfig["IPAddress"] != null && ((string[])adapterConfig["IPAddress"])[0] == newIPAddress)
                    {
                        if (adapterConfig["IPSubnet"] != null && ((string[])adapterConfig["IPSubnet"])[0] == newSubnetMask)
                        {
                            ipChanged = false;
                        }
                    }


                    if (ipChanged)
                    {
                        eventLog?.WriteEntry("EnableStatic: " + newIPAddress + " : " + newSubnetMask);
                        ManagementBaseObject setIP = adapterConfig.GetMethodParameters("EnableStatic");
                        setIP["IPAddress"] = new String[] { newIPAddress };
                        setIP["SubnetMask"] = new String[] { newSubnetMask };
                        var enableStaticResult = adapterConfig.InvokeMethod("EnableStatic", setIP, null);
                        result = (uint)enableStaticResult["returnValue"];
                    }


                    //set the gateway
                    bool gatewayChanged = true;

                    // A null DefaultIPGateway always counts as changed. An empty newGateway never
                    // equals an existing gateway string, so in that case SetGateways runs again.
                    if (adapterConfig["DefaultIPGateway"] != null && ((string[])adapterConfig["DefaultIPGateway"])[0] == newGateway)
                    {
                        gatewayChanged = false;
                    }

                    if (gatewayChanged)
                    {
                        ManagementBaseObject setGateways = adapterConfig.GetMethodParameters("SetGateways");

                        // Set DefaultGateway
                        if (string.IsNullOrEmpty(newGateway))
                        {
                            eventLog?.WriteEntry("SetGateways (blank): " + newIPAddress);
                            // With no gateway given, the adapter's own new address is written as
                            // the gateway.
                            setGateways["DefaultIPGateway"] = new String[] { newIPAddress };
                        }
                        else
                        {
                            eventLog?.WriteEntry("SetGateways: " + newGateway);
                            setGateways["DefaultIPGateway"] = new String[] { newGateway };
                        }

                        // Each gateway entry gets one cost metric, so this array has the same
                        // length as the one-element gateway array.
                        setGateways["GatewayCostMetric"] = new UInt16[] { 1 };
                        var setGatewaysResult = adapterConfig.InvokeMethod("SetGateways", setGateways, null);
                        result = (uint)setGatewaysResult["returnValue"];
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception ends up here, so a failed SetGateways after a successful
                // EnableStatic does not report EnableStatic's code.
                result = uint.MaxValue;
                eventLog?.WriteEntry("SetInterfaceIP exception: " + ex.Message);
            }

            // The null-conditional call skips disposal when the source did not exist and no log
            // was created.
            eventLog?.Dispose();
            return result;
        }

        /// <summary>
        /// Returns 0 on every path. The loop looks up the wanted name case-insensitively. If the
        /// adapter holding it is the target one, the method returns early. Otherwise it derives the
        /// next candidate and repeats. "Ethernet" becomes "Ethernet #1", then "Ethernet #2", and
        /// "LAN9" becomes "LAN10".
        /// </summary>
        public uint SetInterfaceName(uint interfaceIndex, string newName)
        {
            EventLog eventLog = null;

            if (EventLog.SourceExists("NetworkConfigSource"))
            {
                eventLog = new EventLog();
                eventLog.Source = "NetworkConfigSource";
                eventLog.Log = "NetworkConfigLog";
            }

            ManagementObject adapter = FindAdapterByName(newName);
            while (adapter != null)
            {
                //is this adapter already named correctly?
                if ((uint)adapter["InterfaceIndex"] == interfaceIndex)
                {
                    //nothing more to do
                    eventLog?.Dispose();
                    return 0;
                }

                //the desired name is being used by another adapter!!!
                //if the name ends in a number then increment the number, otherwise add the number.
                string endingText = Regex.Match(newName, @"\d+$").Value;
                // A name with no trailing digits gets " #1". From then on the loop increments that
                // trailing 1.
                if (string.IsNullOrEmpty(endingText))
                {
                    newName += " #1";
                }
                else
                {
                    // uint.Parse throws OverflowException for a digit run above 4294967295. A run
                    // equal to 4294967295 wraps to 0 when incremented in the default unchecked
                    // context.
                    string incrementedText = ((uint.Parse(endingText) + 1).ToString());
                    newName = newName.Substring(0, newName.Length - endingText.Length) + incrementedText;
                }

                eventLog?.WriteEntry("SetInterfaceName: Name conflict. Trying " + newName);

                adapter = FindAdapterByName(newName);
            }

            // If no adapter has the index, nothing is written and the method still returns 0.
            ManagementObject objMoAdapter = FindAdapter(interfaceIndex);
            if (objMoAdapter != null)
            {
                // Writes only when the stored name differs, so an unchanged name causes no Put
                // call.
                if ((objMoAdapter["NetConnectionID"] as string) != newName)
                {
                    objMoAdapter["NetConnectionID"] = newName;
                    // Put sends the modified NetConnectionID back to WMI. Changing the property in
                    // memory alone has no effect on the system.
                    objMoAdapter.Put();
                }

            }

            eventLog?.Dispose();
            return 0;
        }

        /// <summary>
        /// Returns the index of the first adapter whose NetConnectionID matches searchPattern as a
        /// case-insensitive regular expression, whose NetEnabled is true, and none of whose
        /// configuration rows has IPEnabled false. If no adapter qualifies, it returns
        /// uint.MaxValue. Because the pattern is a regex, characters such as "." or "(" act as
        /// metacharacters rather than literals.
        /// </summary>
        private uint GetActiveAdapterInterfaceIndex(string searchPattern)
        {
            ManagementObjectCollection objMoCollection = objMcAdapter.GetInstances();

            foreach (ManagementObject objMoAdapter in objMoCollection)
            {
                if ((objMoAdapter["NetConnectionID"] != null && Regex.IsMatch(objMoAdapter["NetConnectionID"].ToString(), searchPattern, RegexOptions.IgnoreCase)) && (objMoAdapter["NetEnabled"] != null && (bool)objMoAdapter["NetEnabled"]))
                {
                    uint interfaceIndex = (uint)objMoAdapter["InterfaceIndex"];

                    // The filter is built from a numeric index, so the WQL text is always of the
                    // form "InterfaceIndex = 7".
                    ObjectQuery queryObj = new SelectQuery("Win32_NetworkAdapterConfiguration",
                        "InterfaceIndex = " + interfaceIndex);

                    ManagementObjectSearcher searcherObj =
                        new ManagementObjectSearcher(queryObj);

                    bool ipEnabled;
                    bool ipDisabled;

                    ipEnabled = false;
                    ipDisabled = false;

                    // With zero configuration rows, ipDisabled stays false and the adapter is
                    // accepted.
                    foreach (ManagementObject moAdapter in searcherObj.Get())
                    {
                        // ipEnabled is overwritten on each row; only ipDisabled carries
                        // information out of the loop.
                        ipEnabled = (bool)moAdapter["IPEnabled"];

                        if (!ipEnabled)
                            ipDisabled = true;
                    }

                    if (!ipDisabled)
                    {
                        return interfaceIndex;
                    }
                }
            }

            return uint.MaxValue;
        }

        /// <summary>
        /// Returns the first configuration whose InterfaceIndex equals the argument, or null when
        /// none does.
        /// </summary>
        private ManagementObject FindAdapterConfig(uint interfaceIndex)
        {
            ManagementObject adapterConfig = null;

            //Create ManagementObject for each adapter
            foreach (ManagementObject objMoAdapter in objMcAdapterConfig.GetInstances())
            {
                if ((uint)objMoAdapter["InterfaceIndex"] == interfaceIndex)
                {
                    adapterConfig = objMoAdapter;
                    break;
                }
            }

            return adapterConfig;
        }

        /// <summary>
        /// Same lookup as FindAdapterConfig, but over Win32_NetworkAdapter instances.
        /// SetInterfaceName uses it to find the object it renames.
        /// </summary>
        private ManagementObject FindAdapter(uint interfaceIndex)
        {
            ManagementObject adapter = null;

            //Create ManagementObject for each adapter
            foreach (ManagementObject objMoAdapter in objMcAdapter.GetInstances())
            {
                if ((uint)objMoAdapter["InterfaceIndex"] == interfaceIndex)
                {
                    adapter = objMoAdapter;
                    break;
                }
            }

            return adapter;
        }

        /// <summary>
        /// Returns the first adapter whose connection name equals name, or null when none does.
        /// Adapters without a NetConnectionID are skipped.
        /// </summary>
        private ManagementObject FindAdapterByName(string name)
        {
            ManagementObject adapter = null;

            //Create ManagementObject for each adapter
            foreach (ManagementObject objMoAdapter in objMcAdapter.GetInstances())
            {
                // Lowercasing both sides makes the match case-insensitive, so "ethernet" finds
                // "Ethernet".
                if (objMoAdapter["NetConnectionID"] != null && ((string)objMoAdapter["NetConnectionID"]).ToLower() == name.ToLower())
                {
                    adapter = objMoAdapter;
                    break;
                }
            }

            return adapter;
        }
    }
}
