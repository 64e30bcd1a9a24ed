/*
 * Wraps two .NET Remoting proxies for the FTP server endpoint on a given host. One proxy carries
 * FTP settings and the other enables or disables the server role, and both are built from the same
 * URL. The constructor opens the log and then calls SetUrl, which can be called again later to
 * point both proxies at another host. Every public method forwards one call to a proxy and returns
 * false without calling out when that proxy is null, so false covers both a failed setup and a
 * server-reported failure.
 */
using System;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{    
    public class FTPServerConfiguration
    {
        /// <summary>
        /// Stays null if SetUrl caught an exception before assigning it; every settings method
        /// checks it before calling out.
        /// </summary>
        private SANServerInterface.IFtpServer svrIf = null;
        /// <summary>
        /// Same endpoint as svrIf, seen through the role-state interface; only Enable and Disable
        /// use it.
        /// </summary>
        private SANCfgCommonInterface.IServerRoleState svrRoleIf = null;
        Logger log = new Logger();

        public FTPServerConfiguration(string hostname)
        {
            // Must run before SetUrl so that exceptions caught there have a log to be written to.
            log.CreateLog("IxmeZo K2 Config");
            SetUrl(hostname);
        }

        public void SetUrl(string hostname)
        {
            try
            {
                Type type = typeof(SANServerInterface.IFtpServer);
                string url = String.Format("http://{0}:{1}/FtpServer", hostname, MainForm.sanConfigPort);
                svrIf = Activator.GetObject(type, url) as SANServerInterface.IFtpServer;
                Type type2 = typeof(SANCfgCommonInterface.IServerRoleState);
                // If this second GetObject throws, svrIf already points at the new host while
                // svrRoleIf keeps its previous value.
                svrRoleIf = Activator.GetObject(type2, url) as SANCfgCommonInterface.IServerRoleState;
            }
            catch (System.Runtime.Remoting.RemotingException re)
            {
                // Exceptions are only logged, not rethrown, so callers learn of a failed setup
                // only through false results from the methods below.
                log.Write("FTPServerConfiguration " + re.Message);
            }
            catch (System.MemberAccessException me)
            {
                log.Write("FTPServerConfiguration " + me.Message);
            }
            catch (Exception e)
            {
                log.Write("FTPServerConfiguration " + e.Message);
            }
        }

        public bool VerifyDatabaseServerConnection(string dbServer)
        {
            bool isSuccess = false;

            if (svrIf == null)
            {
                return isSuccess;
            }

            // Exceptions from the remote call itself are not caught here and reach the caller.
            isSuccess = svrIf.VerifyDatabaseServer(dbServer);

            return isSuccess;
        }

        public bool SetDatabaseServers(string dbServer1, string dbServer2)
        {
            bool isSuccess = false;

            if (svrIf == null)
            {
                return isSuccess;
            }

            isSuccess = svrIf.AddDatabaseServers(dbServer1, dbServer2);

            return isSuccess;
        }

        public bool ConfigureFTPForNearline(bool isNearline)
        {
            bool isSuccess = false;

            if (svrIf == null)
            {
                return isSuccess;
            }

            isSuccess = svrIf.SetNearlineBehavior(isNearline);

            return isSuccess;
        }

        public bool RunRestripeTool()
        {
            bool isSuccess = false;

            if (svrIf == null)
            {
                return isSuccess;
            }

            isSuccess = svrIf.SetupRestripeTool();

            return isSuccess;
        }

        public bool SetMaxStreamCount(int streamCount)
        {
            bool isSuccess = false;

            if (svrIf == null)
            {
                return isSuccess;
            }

            isSuccess = svrIf.SetFtpStreamCount(streamCount);

            return isSuccess;
        }

        public bool SetSocketTimeout(int timeout)
        {
            bool isSuccess = false;

            if (svrIf == null)
            {
                return isSuccess;
            }

            isSuccess = svrIf.SetFtpDataSocketTimeout(timeout);

            return isSuccess;
        }

        public bool ConfigureCatchServer()
        {
            bool result = false;
            if (svrIf != null)
            {
                result = svrIf.SetupCatchServer();
            }
            return result;
        }

        public bool SetCatchServerRtiosValue(int rtiosvalue)
        {
            bool result = false;
            if (svrIf != null)
            {
                result = svrIf.SetCatchServerRtios(rtiosvalue);
            }
            return result;
        }

        public bool SetupFtpPort(int portNumber)
        {
            bool result = false;
            if (svrIf != null)
            {
                result = svrIf.SetFtpPort(portNumber);
            }
            return result;
        }

        public bool SetupASIParameters()
        {
            bool result = false;
            if (svrIf != null)
            {
                result = svrIf.SetASIClientParams();
            }
            return result;
        }

        public bool GetFtpOverwrite(out int doOverwrite)
        {
            bool result = false;
            // Set before the null check so the out value is 0 whenever no proxy exists; otherwise
            // the server fills it through the ref argument.
            doOverwrite = 0;
            if (svrIf != null)
            {
                result = svrIf.GetFtpOverwrite(ref doOverwrite);
            }
            return result;
        }

        public bool SetFtpOverwrite(int doOverwrite)
        {
            bool result = false;
            if (svrIf != null)
            {
                result = svrIf.SetFtpOverwrite(doOverwrite);
            }
            return result;
        }

        public bool Enable()
        {
            bool result = false;
            if (svrRoleIf != null)
            {
                // Goes through svrRoleIf, so Enable and Disable succeed or fail independently of
                // the settings proxy.
                result = svrRoleIf.Enable();
            }
            return result;
        }

        public bool Disable()
        {
            bool result = false;
            if (svrRoleIf != null)
            {
                result = svrRoleIf.Disable();
            }
            return result;
        }

        public bool SetFtpBindAddress(string bindAddr)
        {
            bool result = false;
            if (svrIf != null)
            {
                result = svrIf.SetBindAddress(bindAddr);
            }
            return result;
        }
    }
}
