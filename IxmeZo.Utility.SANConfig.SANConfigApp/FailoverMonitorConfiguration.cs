/*
 * Holds a .NET Remoting proxy to the failover monitor endpoint on a given host and forwards
 * startup-mode and switch-address settings to it. The constructor opens the log before SetUrl
 * builds the proxy, and each setter returns false without a remote call when the proxy is null.
 */
using System;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{    
    public class FailoverMonitorConfiguration
    {
        private SANServerInterface.IFailoverMonitor svrIf = null;
        Logger log = new Logger();

        public FailoverMonitorConfiguration(string hostname)
        {
            log.CreateLog("IxmeZo K2 Config");
            SetUrl(hostname);
        }

        public void SetUrl(string hostname)
        {
            try
            {
                Type type = typeof(SANServerInterface.IFailoverMonitor);
                string url = String.Format(
                    "http://{0}:{1}/FailoverMonitor", hostname, MainForm.sanConfigPort);
                // A caught exception is logged and leaves svrIf at its earlier value, which is
                // null on first construction.
                svrIf = System.Activator.GetObject(type, url)
                    as SANServerInterface.IFailoverMonitor;
            }
            catch (System.Runtime.Remoting.RemotingException re)
            {
                log.Write("FailoverMonitorConfiguration " + re.Message);
            }
            catch (System.MemberAccessException me)
            {
                log.Write("FailoverMonitorConfiguration " + me.Message);
            }
            catch (Exception e)
            {
                log.Write("FailoverMonitorConfiguration " + e.Message);
            }

        }

        public bool SetStartupMode(string startupMode)
        {
            bool isSuccess = false;

            if (svrIf != null)
            {
                isSuccess = svrIf.SetStartupMode(startupMode);
            }

            return isSuccess;
        }

        public bool SetEthernetSwitchToPing(string ipAddress)
        {
            bool isSuccess = false;

            if (svrIf != null)
            {
                // Exceptions from the remote call are not caught here and reach the caller.
                isSuccess = svrIf.SetSwitchAddress(ipAddress);
            }

            return isSuccess;
        }

    }
    
}
