/*
 * Holds a lock on a remote SAN server through a remoted gateway and keeps it alive. AcquireLock
 * connects to the server's Gateway endpoint and calls Authorize with the local machine name and
 * the caller's credentials. On success it starts a background thread that renews the lease until
 * ReleaseLock or Dispose stops it. The isSanLocked flag is shared between the caller and that
 * thread, and clearing it ends the renewal loop. Only one server is locked at a time; asking for
 * another server releases the first.
 */
using System;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

using System.Windows.Forms;

using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.SANServerInterface;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
	public class SANLock : IDisposable
	{
		Logger				log;
		/// <summary>
		/// Read by the keepalive thread as its loop condition; set false by ReleaseLock or when
		/// that thread is aborted.
		/// </summary>
		bool                isSanLocked = false;
		private string      lockedServerName = string.Empty;
        private UserCredentials credentials;

		IGateway			lockGatewaySvr;
		Thread				lockRenewThread;
		string              hostname = Environment.MachineName;

		#region Constructors
		public SANLock()
		{
			log = new Logger();	// create logger
            log.CreateLog("IxmeZo K2 Config");
		}  //  end constructor

        /// <summary>
        /// Releases only when a keepalive thread exists, which is only while a lock is held,
        /// because ReleaseLock sets the thread to null.
        /// </summary>
        public void Dispose()
        {
			if (lockRenewThread != null)
			{
				GC.SuppressFinalize( this );
				ReleaseLock();
			}
        }
		#endregion 
		#region PublicMethods
        /// <summary>
        /// Returns true at once when the same server is already locked, comparing names without
        /// regard to case; a different server is released first. Throws SecurityException when
        /// Authorize reports isLocal false, and ApplicationException carrying the hostname
        /// Authorize hands back through ref when the call is not allowed.
        /// </summary>
        public bool AcquireLock(string server, UserCredentials userCredentials)
        {
            credentials = userCredentials;
            if (isSanLocked)
            {
                if (string.Compare(server, lockedServerName, true) == 0)
                    return true;
                ReleaseLock();
                isSanLocked = false;
                log.Write("Releasing lock on " + lockedServerName + " and locking " + server);
                lockedServerName = string.Empty;
            }
            Type type = typeof(IGateway);
            string url = string.Format("http://{0}:{1}/Gateway", server, MainForm.sanConfigPort);
            lockGatewaySvr = (IGateway) Activator.GetObject(type, url);

            // Credentials go into the call context before Authorize, here and again before each
            // reconnect attempt in ThreadServerPing.
            CallContext.SetData("UserCredentials", credentials);
            bool isLocal = false;
            bool callAllowed = false;
            string lockedHostname = hostname;
            isSanLocked = lockGatewaySvr.Authorize(ref lockedHostname, out isLocal, out callAllowed);
            if (!isLocal)
                throw new System.Security.SecurityException();
            if (!callAllowed)
                throw new ApplicationException(lockedHostname);
            
            if (isSanLocked)
            {
                lockedServerName = server;
                // A background thread does not keep the process alive on exit; its name is taken
                // from the server.
                lockRenewThread = new Thread(new ThreadStart( ThreadServerPing ));
                lockRenewThread.Name = server + "_keepalive";
                lockRenewThread.IsBackground = true;
                lockRenewThread.Start();
            }
            return isSanLocked;
        }

		public void ReleaseLock()
		{
            isSanLocked = false;
			if (lockRenewThread != null)
			{
				// Release is only sent when a keepalive thread exists, that is after a lock was
				// granted; any error from the server is ignored.
				lockRenewThread.Abort();
                lockRenewThread = null;
			    try
			    {
				    lockGatewaySvr.Release();			
			    }
			    catch(Exception)
			    {
			    }
			}
		}

        public void ThreadServerPing()
        {
            // The 10 second lease is renewed every 5 seconds, so one late renewal still falls
            // inside the lease.
            TimeSpan leaseTime = TimeSpan.FromSeconds(10);
            bool stillTrying, isLocal, callAllowed;
            while (isSanLocked)
            {

                try
                {
                    lockGatewaySvr.Renew(leaseTime);
                    Thread.Sleep(5000);
                }
                catch (ThreadAbortException)
                {
                    isSanLocked = false;
                }
                catch (Exception)
                {
                    // After a failed renewal, Authorize is retried once a second until it grants
                    // the lock again or ReleaseLock clears isSanLocked.
                    log.Write("Lost the lock due to exception on renewal. Attempting to reconnect.");
                    stillTrying = true;
                    while (stillTrying && isSanLocked)
                    {
                        Thread.Sleep(1000);
                        string lockedHostname = hostname;
                        CallContext.SetData("UserCredentials", credentials);
                        try
                        {
                             stillTrying = !lockGatewaySvr.Authorize(ref lockedHostname, out isLocal, out callAllowed);
                        }
                        catch (ThreadAbortException)
                        {
                            isSanLocked = false;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    log.Write("Reacquired the lock.");
                }
            }
        }

		#endregion

        public bool IsSanLocked 
        {
            get 
            { 
                return isSanLocked;
            }
        }
	}
}
