/*
 * Makes the local machine physically identifiable on request and answers identity queries: device
 * type, serial number and NetConfig settings. Identify, GetProductFrameDeviceType and
 * GetDeviceSerialNumber each walk the plugin array from the PluginManager in order, logging and
 * skipping any plugin that throws. Identify falls back to opening and closing the CD drive on a
 * background thread when no plugin reports success. Configuration values come from a fresh
 * Settings instance on every call. Two other routes flash a chassis identify LED: one starts an
 * external command-line tool, and one goes through the WMI IPMI provider, whose completion byte
 * ProcessMicrosoft_IPMI_CompletionCode turns into a message.
 */
using System;
using System.Runtime.InteropServices; 
using System.Diagnostics;
using System.Threading; 
using System.Management;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    public class DeviceIdentification
    {
        /// <summary>
        /// Winmm MCI string interface: any reply text lands in returnValue, capped at returnLength
        /// characters. Only the CD door open and close commands are sent through it here.
        /// </summary>
        [DllImport("winmm.dll")]
	    private static extern long mciSendString(string command,
	        System.Text.StringBuilder returnValue, int returnLength, 
	        IntPtr winHandle); 

        /// <summary>
        /// Command and network-function bytes for IPMI requests; IPMI_Identify_Investigative sends
        /// the chassis identify command with the chassis network function.
        /// </summary>
        private const byte IPMI_CHASSIS_IDENTIFY_COMMAND = 0x04;
        private const byte NW_FUNCTIONCODE_CHASSIS_COMMAND = 0x00;
        private const byte NW_FUNCTIONCODE_BRIDGE_COMMAND = 0x02;
        private const byte NW_FUNCTIONCODE_SENSOR_EVENT_COMMAND = 0x04;
        private const byte NW_FUNCTIONCODE_APP_COMMAND = 0x06;
        private const byte NW_FUNCTIONCODE_FIRMWARE_COMMAND = 0x08;
        private const byte NW_FUNCTIONCODE_STORAGE_COMMAND = 0x0A;
        private const byte NW_FUNCTIONCODE_TRANSPORT_COMMAND = 0x0C;

        private DiscoveryAgentEventLogger m_EventLogger;
        private PluginManager m_PluginManager;
        /// <summary>
        /// Holds the thread that runs the default identification. Identify checks its IsAlive state
        /// so a second CD open/close never overlaps a running one, and replaces it with a new
        /// thread each time it starts a run.
        /// </summary>
        private System.Threading.Thread m_DefaultIdentificationThread;

        //-------------------------------------------------------------------------
        public DeviceIdentification(PluginManager pm)
        {
            m_PluginManager = pm;
            m_EventLogger = new DiscoveryAgentEventLogger(); 
            // Created unstarted, so the IsAlive check in Identify is false on the first call.
            m_DefaultIdentificationThread = new Thread(DefaultIdentificationThread);
            
        }

        //-----------------------------------------------------------------------
        public void Identify(int nDurationInSeconds)
        {
            // Every plugin is asked, even after one succeeds, and the results are ORed, so one
            // true is enough to skip the default identification. Example: plugins returning false,
            // throwing, then true give true, and the CD drive is left alone. With an empty plugin
            // array, or when all plugins return false or throw, the CD fallback runs.
            bool bPluginIdentified = false;
 
            if (m_PluginManager.DeviceIdentificationPlugins.Length > 0)
            {
                foreach (IDeviceIdentificationPlugin plugin in m_PluginManager.DeviceIdentificationPlugins)
                {
                    try
                    {
                        bPluginIdentified |= plugin.IdentifyDevice(nDurationInSeconds);
                    }
                    catch (Exception e)
                    {
                        // A throwing plugin counts as not identified and does not stop the loop.
                        m_EventLogger.LogError("Exception invoking IdentifyDevice() of IDeviceIdentificationPlugin:   " + e.Message);
                    }
                }
            }
     
            //
            // If no device specific identification plugin identified the device, do default identification.
            //

            if (!bPluginIdentified)
            {
                // While a previous default identification is still running, the request is dropped
                // rather than queued. Example: two quick calls with durations 30 and 5 leave the
                // drive following the first call only.
                if (!m_DefaultIdentificationThread.IsAlive)
                {
                    try
                    {
                        // A Thread can be started only once, so a new one is built for each run;
                        // the duration is boxed and passed as the start argument.
                        m_DefaultIdentificationThread = new Thread(DefaultIdentificationThread);
                        m_DefaultIdentificationThread.Start(nDurationInSeconds);
                    }
                    catch (Exception e)
                    {
                        m_EventLogger.LogError("Exception starting default device identification thread:   " + e.Message);
                    }
                    
                }
                bPluginIdentified = true;
            }
        }

        //-----------------------------------------------------------------------
        private void DefaultIdentificationThread(object threadData)
        {
            try
            {
                // The start argument must be the boxed int from Identify; any other type throws an
                // InvalidCastException, which is logged here rather than escaping the thread.
                int nDurationInSeconds = (int)threadData;

                OpenCloseCD(nDurationInSeconds);
            }
            catch (Exception e)
            {
                // Catching here keeps an exception on this background thread from ending the
                // process.
                m_EventLogger.LogError("DefaultIdentificationThread exception:  " + e.Message);
            }

        }


        //-----------------------------------------------------------------------
        // Default device identification implementation.
        //   Open and close the CD drive, if it has one, of the calling machine.
        public void OpenCloseCD(int durationInSeconds)
        {
	        // The reply buffer holds 128 characters and 127 is passed as its length, so any reply
	        // fits. The window handle is zero because no notification is requested.
	        System.Text.StringBuilder sb = new System.Text.StringBuilder(128);
	        IntPtr winHandle = new IntPtr(0);
	        DeviceIdentification.mciSendString("set CDAudio door open", sb, 127, winHandle); 
            // Blocks the calling thread for the whole duration: 10 seconds becomes 10000 ms. A
            // negative duration makes Thread.Sleep throw, and the close command is then not sent.
            // Durations above 2147483 seconds overflow the multiplication.
            Thread.Sleep(durationInSeconds * 1000);
            DeviceIdentification.mciSendString("set CDAudio door close", sb, 127, winHandle); 
        }

        //-----------------------------------------------------------------------
        // Ask a plugin to return the ProductFrame device type string, or return the 
        // device type string from the configuration file.
        public string GetProductFrameDeviceType()
        {
            // The first plugin that returns a non-null string wins, and later plugins are not
            // asked; an empty string counts as an answer. Only when all plugins return null or
            // throw is the configured ProductFrameDeviceType used, so this initial value is always
            // overwritten.
            string strDeviceType = "Default";

            //
            // Get the device type from device specific identification plugins.
            //

            string strPluginDeviceType = null;

            if (m_PluginManager.DeviceIdentificationPlugins.Length > 0)
            {
                foreach (IDeviceIdentificationPlugin plugin in m_PluginManager.DeviceIdentificationPlugins)
                {
                    try
                    {

                        strPluginDeviceType = plugin.GetDynamicDeviceType();
                        if (strPluginDeviceType != null)  break;
                    }
                    catch (Exception e)
                    {
                        m_EventLogger.LogError("Exception invoking GetDynamicDeviceType() of IDeviceIdentificationPlugin:   " + e.Message);
                    }
                }
            }

            //
            // If no plugin specific device type available, get the device type from the config settings.
            //

            if (strPluginDeviceType == null)
            {
                // A new Settings instance reads the configured value on every call.
                IxmeZo.ProductFrame.DiscoveryAgent.Properties.Settings settings = new IxmeZo.ProductFrame.DiscoveryAgent.Properties.Settings();
                strDeviceType = settings.ProductFrameDeviceType;
            }
            else
            {
                strDeviceType = strPluginDeviceType;
            }

            // 
            // Return the ProductFrame device type.
            // 
            return strDeviceType;
        }

        //-----------------------------------------------------------------------
        // Ask a plugin (if any) to return the device serial number
        // If no serial number, return "Unspecified".
        public string GetDeviceSerialNumber()
        {
            // As with the device type, the first non-null plugin answer is returned. With no
            // plugins, or when all return null or throw, the result stays Unspecified. There is no
            // configuration fallback for the serial number.
            string strSerialNumber = "Unspecified";

            // Get the serial number from device specific identification plugins.
 
            string strPluginSerialNumber = null;

            if (m_PluginManager.DeviceIdentificationPlugins.Length > 0)
            {
                foreach (IDeviceIdentificationPlugin plugin in m_PluginManager.DeviceIdentificationPlugins)
                {
                    try
                    {
                        strPluginSerialNumber = plugin.GetDeviceSerialNumber();
                        if (strPluginSerialNumber != null)  break;
                    }
                    catch (Exception e)
                    {
                        m_EventLogger.LogError("Exception invoking GetDeviceSerialNumber() of IDeviceIdentificationPlugin:   " + e.Message);
                    }
                }
            }

            if (strPluginSerialNumber  != null)  strSerialNumber = strPluginSerialNumber;

            // 
            // Return the device serial number.
            // 
            return strSerialNumber;
        }

        //-----------------------------------------------------------------------
        // Return the NetConfig class ID from the config settings.
        public uint GetNetConfigClassID()
        {
            // This initial value is always overwritten by the configured NetConfigClassID.
            uint uiClassID = 0x00000001;

            IxmeZo.ProductFrame.DiscoveryAgent.Properties.Settings settings = new IxmeZo.ProductFrame.DiscoveryAgent.Properties.Settings();
            uiClassID = settings.NetConfigClassID;

            return uiClassID;
        }

        //-----------------------------------------------------------------------
        // Return TRUE if NetConfig is enabled in the config settings.
        public bool IsNetConfigEnabled()
        {
            bool bisEnabled;
            IxmeZo.ProductFrame.DiscoveryAgent.Properties.Settings settings = new IxmeZo.ProductFrame.DiscoveryAgent.Properties.Settings();
            // Read fresh from a new Settings instance on each call, like the other configuration
            // getters.
            bisEnabled = settings.EnableNetConfig;
            return bisEnabled;
        }

        //---------------------------------------------------------------------
        private void LogError(string strError)
        {
            m_EventLogger.LogError(strError);
        }

        //---------------------------------------------------------------------
        public void IPMI_Identify()
        {
            // Starts the tool and returns without waiting for it to exit, so the tool's own result
            // is not seen here. Only a failure to start it, such as the executable not being
            // found, is logged.
            Process proc = new Process();
            try
            {
                proc.StartInfo.FileName = "omconfig.exe";
                proc.StartInfo.Arguments = "chassis leds led=identify flash=on timeout=10";
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
            }
            catch
            {
                LogError("Error starting omconfig.exe process to request chassis identification led to flash.");
            }
            finally
            {
                // Disposing releases only this Process object's resources; the started tool keeps
                // running.
                proc.Dispose();
            }
        }

        //---------------------------------------------------------------------
        // Please note that the Dell transport driver (DSIO) seems to have a bug
        // that causes a race condition within the driver when more than one IPMI
        // command is pending.   To avoid this, wait for the previous command to
        // complete before issuing the next IPMI command.  Additionally, it is 
        // useful to wait to allow the BMC time to prepare for the next command.
        public void IPMI_Identify_Investigative()
        {
            // The chassis identify request is sent directly through the WMI IPMI provider rather
            // than through an external tool. The provider's class is in the root\WMI namespace, and
            // its instance (the BMC) is the one that takes the request.
            ManagementObject mobj = null;
            ManagementBaseObject ParamsObj = null;

            try
            {
                // If several provider instances exist, the loop leaves mobj at the last one
                // enumerated. With none, mobj stays null and no request is sent.
                foreach (ManagementObject instance in new ManagementClass("root\\WMI:Microsoft_IPMI").GetInstances())
                    mobj = instance;

                if (mobj != null)
                {
                    // Obtain in-parameters
                    ParamsObj = mobj.GetMethodParameters("RequestResponse");

                    // Request Data contents for Identify action (seconds)
                    byte[] requestData = new byte[2] { 10, 0 };

                    // RequestResponse takes the raw IPMI fields: command byte, LUN, network
                    // function, data, data length and responder address. RequestDataSize is taken
                    // from the array, so the length and the data cannot disagree.
                    ParamsObj["Command"] = IPMI_CHASSIS_IDENTIFY_COMMAND;
                    ParamsObj["Lun"] = 0;
                    ParamsObj["NetworkFunction"] = NW_FUNCTIONCODE_CHASSIS_COMMAND;
                    ParamsObj["RequestData"] = requestData;
                    ParamsObj["RequestDataSize"] = requestData.Length;
                    ParamsObj["ResponderAddress"] = 0;

                    // Invoke method "RequestResponse"
                    ManagementBaseObject response = mobj.InvokeMethod("RequestResponse", ParamsObj, null);

                    // Obtain return values
                    byte completionCode = (byte)response["CompletionCode"];
                    string errMessage;
                    // Only completion code zero counts as success; any other code skips reading
                    // the response fields.
                    bool bIsOK = ProcessMicrosoft_IPMI_CompletionCode(completionCode, out errMessage);
                    if (bIsOK)
                    {
                        // The casts assume the provider returns these properties as uint and
                        // byte[]; any other type throws and is handled by the catch below.
                        uint responseDataSize = (uint)response["ResponseDataSize"];
                        byte[] responseData = (byte[])response["ResponseData"];
                    }
                }

                // The same disposal is repeated in the catch block, so both objects are released
                // whether or not an exception occurs.
                if (mobj != null)
                    mobj.Dispose();
                if (ParamsObj != null)
                    ParamsObj.Dispose();
            }

            catch (Exception e)
            {
                // Any failure is logged here. Both objects are still released.
                LogError("IPMI_Identify_Investigative exception:  " + e.Message);
                if (mobj != null)
                    mobj.Dispose();
                if (ParamsObj != null)
                    ParamsObj.Dispose();
            }
        }

        //---------------------------------------------------------------------
        protected bool ProcessMicrosoft_IPMI_CompletionCode(byte completionCode, out string errMessage)
        {
            // Maps an IPMI completion byte to a success flag and a readable message. Zero returns
            // true with an empty message; each listed code returns false with its text. Example:
            // 0xC1 gives false with Invalid command, and 0x85 falls into the 0x80 to 0xBE range
            // and gives the OEM message.
            bool bIsOK = false;
            errMessage = "";

            switch (completionCode)
            {
                case 0: bIsOK = true;
                    break;
                case 0xC0: errMessage = "Node Busy.  Command could not be processed because command processing resources are temporarily unavailable.";
                    break;
                case 0xC1: errMessage = "Invalid command.";
                    break;
                case 0xC2: errMessage = "Command invalid for given LUN.";
                    break;
                case 0xC3: errMessage = "Time-out while processing command.  Response unavailable.";
                    break;
                case 0xC4: errMessage = "Out of space.  Command could not be completed due to a lack of storage space required to execute the given command operation.";
                    break;
                case 0xC5: errMessage = "Reservation canceled or invalid reservation ID.";
                    break;
                case 0xC6: errMessage = "Request data truncated.";
                    break;
                case 0xC7: errMessage = "Request data length invalid.";
                    break;
                case 0xC8: errMessage = "Request data field length limit exceeded.";
                    break;
                case 0xC9: errMessage = "Parameter out of range.  One or more parameters in the data field of the Request are out of range.";
                    break;
                case 0xCA: errMessage = "Cannot return number of requested data bytes.";
                    break;
                case 0xCB: errMessage = "Requested sensor, data, or record not present.";
                    break;
                case 0xCC: errMessage = "Invalid data field in request.";
                    break;
                case 0xCD: errMessage = "Command illegal for specified sensor or record type.";
                    break;
                case 0xCE: errMessage = "Command response could not be provided.";
                    break;
                case 0xCF: errMessage = "Cannot execute duplicated request.";
                    break;
                case 0xD0: errMessage = "Command response could not be provided. SDR repository in update mode.";
                    break;
                case 0xD1: errMessage = "Command response could not be provided. Device in firmware update mode.";
                    break;
                case 0xD2: errMessage = "Command response could not be provided. BMC initialization in progress.";
                    break;
                case 0xD3: errMessage = "Destination unavailable.  Cannot deliver request to selected destination.";
                    break;
                case 0xD4: errMessage = "Cannot execute command. Insufficient privilege level or other security-based restriction.";
                    break;
                case 0xD5: errMessage = "Cannot execute command. Command, or request parameters, not supported in present state.";
                    break;
                case 0xFF: errMessage = "Unspecified error.";
                    break;

                default:
                    // Codes that match no case and fall outside both ranges, such as 0x7F, 0xBF or
                    // 0xD6 through 0xFE, return false with an empty message. Callers therefore
                    // cannot rely on errMessage being non-empty on failure.
                    if ((completionCode >= 0x01) && (completionCode <= 0x7e))
                        errMessage = "Unspecified error.";
                    else if ((completionCode >= 0x80) && (completionCode <= 0xBE))
                        errMessage = "Device-specific (OEM) completion code.";
                    break;
            }

            return bIsOK;
        }

    }
}
