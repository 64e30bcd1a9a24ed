using System.Diagnostics;
using IxmeZo.ProductFrame.Common;

namespace IxmeZo.ProductFrame.DiscoveryAgent.Dell
{
    /// <summary>
    /// This class implements IDeviceIdentificationPlugin and provides methods to flash a chassis ID light.
    /// It uses the Dell Open Manage (omconfig) utility to perform the work.
    /// </summary>
    [IxmeZo.ProductFrame.Common.ProductFramePlugin(typeof(IDeviceIdentificationPlugin))]
    public class DellServerDeviceIdentificationPlugin :
        IDeviceIdentificationPlugin
    {
        DiscoveryAgentEventLogger m_EventLogger = null;

        /// <summary>
        /// Class constructor
        /// </summary>
        public DellServerDeviceIdentificationPlugin()
        {
            m_EventLogger = new DiscoveryAgentEventLogger();
        }

        #region IDeviceIdentificationPlugin Members
        /// <summary>
        /// Flashes the device identification indicator for a device amongst other similar devices.
        /// </summary>
        /// <param name="durationInSeconds">time of flashing</param>
        /// <returns>
        /// true: If the device identification process successfully started
        /// false: If unable to successfully initiate the device identification
        /// </returns>
        public bool IdentifyDevice( int durationInSeconds )
        {
            bool rc = false;
            Process omconfigProcess = new Process();
            try
            {
                // uses Dell Open Manage omconfig utility to control chassis leds
                omconfigProcess.StartInfo.FileName = "omconfig.exe";
                // The duration is passed through unchecked, so a zero or negative value reaches
                // omconfig as given and the tool decides how to treat it.
                omconfigProcess.StartInfo.Arguments = "chassis leds led=identify flash=on timeout=" + durationInSeconds.ToString();
                omconfigProcess.StartInfo.CreateNoWindow = true;
                // Start only launches omconfig and does not wait for it, so true means the process
                // started, not that the light is flashing or that the command succeeded.
                rc = omconfigProcess.Start();
            }
            catch
            {
                // Any failure to launch, such as omconfig.exe not being found on the path, is
                // logged here and reported as false instead of being thrown to the agent.
                m_EventLogger.LogError("DellServerDeviceIdentificationPlugin:  Error starting omconfig.exe process to request chassis identification led to flash.");
            }
            finally
            {
                // Releases only this object's handle; omconfig keeps running.
                omconfigProcess.Dispose();
            }
            return rc;
        }

        /// <summary>
        /// Get the serial number of the device.
        /// </summary>
        /// <returns>A fixed placeholder text, as the serial number is not retrieved.</returns>
        public string GetDeviceSerialNumber()
        {
            // Callers receive this fixed text instead of a real serial number, so it must not be
            // used to tell machines apart.
            return "NotImplementedYet";
        }

        /// <summary>
        /// Gets the type of the device where it might differ from the discovered one.
        /// </summary>
        /// <returns>type</returns>
        public string GetDynamicDeviceType()
        {
            // Null means no override of the discovered device type.
            return null;
        }
        #endregion
    }
}
