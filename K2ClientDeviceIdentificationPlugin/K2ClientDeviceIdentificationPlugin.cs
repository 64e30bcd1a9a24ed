/*
 * Makes a device identify itself by cycling a status LED through green, yellow and red for a
 * requested number of seconds, and reads the device serial number from the registry.
 * IdentifyDevice creates the status server COM object out of process and hands it, with the
 * duration, to a worker thread. The worker casts the object to ISysLed, runs the blink loop and
 * then switches the LED off. Only one worker runs at a time: a call while the previous thread is
 * still alive returns true and starts nothing. Failures are written to the discovery agent event
 * log rather than thrown to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using IxmeZo.ProductFrame.Common;
using IxmeZo.ProductFrame.DiscoveryAgent;
using Microsoft.Win32;

namespace K2ClientDeviceIdentificationPlugin
{
    [IxmeZo.ProductFrame.Common.ProductFramePlugin(typeof(IxmeZo.ProductFrame.DiscoveryAgent.IDeviceIdentificationPlugin))]
    public class K2ClientDeviceIdentificationPlugin : IDeviceIdentificationPlugin
    {
        public K2ClientDeviceIdentificationPlugin()
        {
            m_EventLogger = new DiscoveryAgentEventLogger();
            m_IdentifyThread = null;
        }

        #region IDeviceIdentificationPlugin Members

        public bool IdentifyDevice(int nDurationInSeconds)
        {
            // A blink already in progress counts as success, and the new duration is ignored
            // rather than extending or restarting the blink.
            if (   m_IdentifyThread != null
                && m_IdentifyThread.IsAlive   )
            {
                return true;
            }

            bool bReturnCode = false;

            Guid sysStatusServerClassID = new Guid("39D0005A-B8DA-4871-96E3-2D76DFEF2E3C");
            Guid iUnknownIID = new Guid("00000000-0000-0000-C000-000000000046");
            object statusServerInstance = null;

            uint statusServerHResult = Ole32Methods.CoCreateInstance(ref sysStatusServerClassID,
                                                                     null,
                                                                     4u, // CLSCTX_LOCAL_SERVER
                                                                     ref iUnknownIID,
                                                                     out statusServerInstance);
            // Zero is S_OK. Any other HRESULT is logged in hex, and the method returns false
            // without starting a thread.
            if (statusServerHResult == 0u)
            {
                //Set the thread to start now

                m_IdentifyThread = new Thread(K2ClientIdentifyThreadProc);
                // The COM object and the duration travel to the worker in one ThreadData, because
                // a parameterized thread start accepts a single object.
                m_IdentifyThread.Start(new ThreadData(statusServerInstance, nDurationInSeconds));

                bReturnCode = true;
            }
            else
            {
                m_EventLogger.LogError("K2ClientDeviceIdentificationPlugin:  Unable to instaniate IxmeZo System Status Server COM Object.  Error Code:  " + String.Format("{0:x}",statusServerHResult));
            }

            return bReturnCode;
        }

        public string GetDeviceSerialNumber()
        {
            return ReadSerialNumberFromRegistry();
        }

        public string GetDynamicDeviceType()
        {
            return null;
        }

        #endregion

        private string ReadSerialNumberFromRegistry()
        {
            string strSerialNumber = null;

            try
            {
                // CreateSubKey opens the key or creates it if absent. Any exception is caught and
                // logged as a warning, which leaves the result null.
                using (RegistryKey productKey = Registry.LocalMachine.CreateSubKey("Software\\141144115411"))
                {
                    if (productKey != null)
                    {
                        strSerialNumber = productKey.GetValue("serialnumber", "") as string;
                    }
                }
            }
            catch
            {
                m_EventLogger.LogWarning("Unable to read serial number from registry.");
            }

            // A missing value returns the empty-string default, and a non-string value becomes
            // null through the cast. The empty case is turned into null here, so callers see a
            // single "no serial number" result.
            if (strSerialNumber != null && strSerialNumber.Length == 0)
            {
                strSerialNumber = null;
            }
            return strSerialNumber;
        }

        private void K2ClientIdentifyThreadProc(object threadParameter)
        {
            // The worker creates its own logger instead of using the m_EventLogger field.
            DiscoveryAgentEventLogger eventLogger = new DiscoveryAgentEventLogger();
            ThreadData threadData = threadParameter as ThreadData;

            if (threadData != null)
            {
                ISysLed sysLed = threadData.StatusServerInstance as ISysLed;

                if (sysLed != null)
                {
                    // An unhandled exception on a worker thread ends the process, so a failure
                    // here is caught and logged.
                    try
                    {
                        // For example, 3 seconds gives 3000 ms. A negative duration makes
                        // Convert.ToUInt32 throw, and the catch below logs it.
                        uint mSecToBlink = Convert.ToUInt32(threadData.DurationInSeconds * 1000);

                        DoBlink(sysLed, mSecToBlink);
                    }
                    catch (Exception e)
                    {
                        eventLogger.LogError("K2ClientIdentifyThread exception:  " + e.Message);
                    }
                }
                else
                {
                    eventLogger.LogError("K2ClientIdentifyThread:  Thread Parameter does not contain an object implementing the ISysLed interface.");
                }
            }
        }

        private void DoBlink(ISysLed sysLed, uint mSecToBlink)
        {
            // Each pass sleeps 150 + 150 + 200 = 500 ms and lowers the budget by 500, so 3000 ms
            // gives six green-yellow-red cycles.
            for (uint msec = mSecToBlink; msec > 0; msec -= 500)
            {
                sysLed.Set(SysLedConstants.SYSLED_CLR_GREEN, SysLedConstants.SYSLED_ON);
                Thread.Sleep(150);
                sysLed.Set(SysLedConstants.SYSLED_CLR_YELLOW, SysLedConstants.SYSLED_ON);
                Thread.Sleep(150);
                sysLed.Set(SysLedConstants.SYSLED_CLR_RED, SysLedConstants.SYSLED_ON);
                Thread.Sleep(200);
            }
            // After the last cycle the LED is left off, with no colour selected.
            sysLed.Set(SysLedConstants.SYSLED_CLR_NONE, SysLedConstants.SYSLED_OFF);
        }

        private class ThreadData
        {
            public object StatusServerInstance;
            public int DurationInSeconds;

            public ThreadData(object statusServerInstance, int nDurationInSeconds)
            {
                StatusServerInstance = statusServerInstance;
                DurationInSeconds = nDurationInSeconds;
            }
        }

        private DiscoveryAgentEventLogger m_EventLogger;
        private Thread m_IdentifyThread;
    }
}
