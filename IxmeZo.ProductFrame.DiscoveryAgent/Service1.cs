using System;
using System.IO;
using System.Threading;
using System.ServiceProcess;
using System.Net;
using System.Diagnostics;
using IxmeZo.NetConfig;
using IxmeZo.NetConfig.NetworkDevice;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    /// <summary>
    /// Windows service "PFDiscoveryAgent". All real work runs on one worker thread, and OnStop
    /// coordinates its end through two manual-reset events.
    /// </summary>
    public class Service1 : ServiceBase
    {
        #region Static Attributes
        /// <summary>
        /// Static so the static interface callbacks and the worker thread share one logger, one
        /// s_nim, one s_di and one NetConfig client.
        /// </summary>
        static DiscoveryAgentEventLogger    s_EventLogger;
        private static NetworkInterfaceManager s_nim;
        private static DeviceIdentification s_di;
        private static NetConfigClient      s_nc;
        #endregion

        #region Member Attributes
        private System.ComponentModel.IContainer components        = null;
        private Thread workerThread                                = null;
        private ManualResetEvent m_EventStopThread                 = null;
        private ManualResetEvent m_EventThreadStopped              = null;
        #endregion

        #region Init and Termination
        public Service1()
        {
            // Created first so every later constructor step can be logged.
            s_EventLogger = new DiscoveryAgentEventLogger();
            s_EventLogger.LogInfo("Service constructor beginning.");
            InitializeComponent();
            s_EventLogger.LogInfo("Service constructor - completed InitializeComponent.");
            // The Service Control Manager starts services with a system directory as current
            // directory; this points relative paths at the executable's folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            s_EventLogger.LogInfo("Service constructor - completed SetCurrentDirectory.");
            // Both events start unsignaled and are manual-reset, so once set they stay set for
            // every later wait.
            m_EventStopThread = new ManualResetEvent(false);
            m_EventThreadStopped = new ManualResetEvent(false);
            s_EventLogger.LogInfo("Service constructor - completed creating events.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "PFDiscoveryAgent";
        }

        protected override void OnStart(string[] args)
        {
            s_EventLogger.LogInfo("Service OnStart - about to create thread.");
            PFConfigWebService.OnShuttingDown = new EventHandler<EventArgs>(OnShuttingDown);
            //
            // Create the worker thread so that OnStart returns promptly to the Service Control Manager
            //
            workerThread = new Thread(WorkerThreadFunc);
            // Not a background thread, so it keeps the process alive until it exits.
            workerThread.Start();
            s_EventLogger.LogInfo("Service OnStart - worker thread started.");
        }

        protected override void OnStop()
        {
            // Nothing to signal if the thread never started or has already ended, for example
            // after plugin detection failed.
            if (workerThread != null && workerThread.IsAlive == true)
            {
                s_EventLogger.LogInfo("Attempting to stop thread.");
                m_EventStopThread.Set();
                WaitHandle[] handles = new WaitHandle[1];
                handles[0] = m_EventThreadStopped;
                // WaitAny returns 0 only when m_EventThreadStopped is signaled; after 10000 ms it
                // returns WaitHandle.WaitTimeout, which takes the abort path.
                if (WaitHandle.WaitAny(handles, 10000, false) != 0)
                {
                    s_EventLogger.LogWarning("Aborting thread after waiting 10 seconds for thread to shut down cleanly.");
                    // Abort raises ThreadAbortException in the worker, whose catch and finally
                    // blocks then run; Join waits up to another 10 seconds for that.
                    workerThread.Abort();
                    workerThread.Join(10000);
                }
                else
                {
                    s_EventLogger.LogInfo("Thread Stopped.");
                }
            }
            // A worker still running after the abort's join may log yet, so it keeps the logger.
            if (workerThread == null || !workerThread.IsAlive)
                s_EventLogger = null;
        }
        #endregion

        #region Thread Functions
        /// <summary>
        /// Runs in a separate thread, starts the discovery agent, reports any errors it encounters
        /// to the event log, and listens for external stop event to shut itself down.
        /// </summary>
        protected void WorkerThreadFunc()
        {
            s_EventLogger.LogInfo("Worker Thread:  Beginning thread.");
            //
            // Locate and load Plugins
            // Plugin locator must be created before NetworkInterfaceManager so that they can operate together.
            //
            PluginManager pim = null;
            // A plugin failure is not retried: the thread sets the stopped event and exits, and
            // OnStop then finds it no longer alive.
            try
            {
                pim = new PluginManager();
                pim.DetectPlugins();
            }
            catch (Exception ex)
            {
                s_EventLogger.LogInfo("Worker Thread:  shutting down due to exception:  " + ex.Message + " " + ex.StackTrace);
                m_EventThreadStopped.Set();
                return; // Exit Worker Thread
            }
             
            //
            // Catch and report errors that occur during instantiation of things like NetworkInterfaceManager.
            // Service frame should maintain a running state until Service is stopped.
            //
            while (s_nim == null)
            {
                // Retried every 5 seconds until construction succeeds; the stop event is not
                // checked in this loop, so only OnStop's abort ends the thread here.
                try
                {
                    s_nim = new NetworkInterfaceManager(pim);
                    // A shutdown raised by the manager sets the same stop event as OnStop, ending
                    // either wait below.
                    s_nim.OnShuttingDown += new EventHandler<EventArgs>(OnShuttingDown);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    s_EventLogger.LogInfo("Worker Thread:  shutting down.");
                    return;  // Exit Worker Thread
                }
                catch (Exception ex)
                {
                    s_EventLogger.LogError("Worker Thread:  " + ex.Message + ".  Will try again in 5 seconds.\r\n\r\n" + ex.StackTrace);
                    Thread.Sleep(5000);
                }
            }
            //
            // Catch and report any other problem, endlessly scan for interfaces
            // and manage the web service registration
            //
            try
            {
                // create static helper classes for our agent and plugins
                s_di = new DeviceIdentification(pim);

                // The web service reads these statics, so they are set before any interface poller
                // exists and cleared in the finally below.
                PFConfigWebService.NetworkInterfaceManager = s_nim;
                PFConfigWebService.DeviceIdentification = s_di;
                PFConfigWebService.EventLogger = s_EventLogger;

                s_EventLogger.LogInfo("Worker Thread:  Begin starting Agent.");

                // trap DEBUG and TRACE strings
                EventLogTraceListener elt = new EventLogTraceListener(s_EventLogger.GetEventLog());
                // From here on debug output is written to the event log, each message flushed as
                // it is written.
                Debug.Listeners.Add(elt);
                Debug.AutoFlush = true;

                // if NetConfig is enabled start the NetConfig listener
                // otherwise fall back to housekeeping interface polling loop
                if (s_di.IsNetConfigEnabled())
                {
                    // create the NetConfig instance and subscribe for significant configuration changes
                    s_nc = new NetConfigClient();
                    // The handler only logs the change.
                    s_nc.OnSignificantIPConfigurationChange += new EventHandler<EventArgs>(OnNetConfigSignificantIPConfigurationChange);
                    // set tracing level
                    s_nc.setTraceLevel(3);

                    // create a network device and install it
                    cNetworkDevice pfARDevice = new cNetworkDevice(0, s_nim, s_di, s_EventLogger, s_di.GetNetConfigClassID());
                    // s_nc is assigned before the poller is created, so in this branch
                    // OnNewInterface and OnInterfaceDisabled always find a client and pass each
                    // address to NetConfig.
                    pfARDevice.install();
                    // set device online
                    pfARDevice.setOnline();

                    // create the new interface poller, register for new interfaces 
                    NetworkInterfacePoller interfacePoller = new NetworkInterfacePoller(OnNewInterface);

                    // register for removals
                    interfacePoller.OnInterfaceDisabled += new NetworkInterfacePoller.InterfaceHandler(OnInterfaceDisabled);

                    // monitor netConfigListening
                    s_nc.Listen(m_EventStopThread);
                }
                else
                {
                    //
                    // Repeatedly look for new network interfaces until this thread is stopped due to the service stopping
                    // When new interfaces are found, register when they are on the network, and they can be safely contacted.
                    //
                    NetworkInterfacePoller interfacePoller = new NetworkInterfacePoller(OnNewInterface);

                    // register for removals
                    interfacePoller.OnInterfaceDisabled += new NetworkInterfacePoller.InterfaceHandler(OnInterfaceDisabled);

                    // stall here until the thread stop event
                    WaitHandle[] handles = new WaitHandle[1];
                    // Waits with no timeout until OnStop or OnShuttingDown sets the stop event.
                    handles[0] = m_EventStopThread;
                    WaitHandle.WaitAny(handles);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Probably happened after being signalled to stop, so just exit thread
                s_EventLogger.LogInfo("Worker Thread:  shutting down.");
            }
            catch (Exception ex)
            {
                // Any other error ends the worker thread; nothing here stops the service itself.
                s_EventLogger.LogError("Worker Thread:  Unexpected Error - DEVICE WILL STOP!  " + ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                //
                // Cleanup all network interfaces and helper services
                //
                PFConfigWebServiceRegistrar.UnregisterAllServices();
                // s_nc is only assigned in the NetConfig branch, so it may be null here.
                if (s_nc != null)
                {
                    // A new delegate removes the earlier one because delegates compare equal by
                    // target and method.
                    s_nc.OnSignificantIPConfigurationChange -= new EventHandler<EventArgs>(OnNetConfigSignificantIPConfigurationChange);
                    s_nc = null;
                }
                PFConfigWebService.NetworkInterfaceManager = null;
                PFConfigWebService.DeviceIdentification = null;
                PFConfigWebService.EventLogger = null;
                // Clearing s_nim lets a later run of WorkerThreadFunc enter the construction loop
                // again.
                s_nim = null;
                s_di = null;
                // Set last, so OnStop's wait succeeds only after all clean-up above is done.
                m_EventThreadStopped.Set();
            }
        }

        /// <summary>
        /// Raised by s_nim and by the web service's shutdown; reuses the stop event so shutdown
        /// follows the same path as a service stop.
        /// </summary>
        private void OnShuttingDown(object sender, EventArgs eventArgs)
        {
            m_EventStopThread.Set();
        }

        /// <summary>
        /// A registration failure is swallowed, so the address is still added to NetConfig.
        /// </summary>
        private static void OnNewInterface(NetworkInterfacePoller source, IPAddress newAddress)
        {
            try
            {
                PFConfigWebServiceRegistrar.RegisterService(newAddress.ToString());
            }
            catch (Exception)
            {
                // Ignore if can't register, may have been removed a split second after it was
                // detected as a new interface.
            }
            // add the new interface for NetConfig participation.
            if (s_nc != null)
                s_nc.AddInterface(newAddress.ToString());
        }

        /// <summary>
        /// The address is removed from NetConfig even when unregistering throws.
        /// </summary>
        private static void OnInterfaceDisabled(NetworkInterfacePoller sender, IPAddress address)
        {
            try
            {
                PFConfigWebServiceRegistrar.UnregisterService(address.ToString());
            }
            catch (Exception)
            {
                // Ignore if can't unregister, may have never been registered if it disappeared a 
                // split second after it was detected as a new interface.
            }
            // remove the interface from NetConfig participation.
            if (s_nc != null)
                s_nc.RemoveInterface(address.ToString());
        }
        #endregion

        #region Event Handlers
        private void OnNetConfigSignificantIPConfigurationChange(object sender, EventArgs eventArgs)
        {
            s_EventLogger.LogInfo("Significant NetConfig IP Configuration Change");
        }
        #endregion
    }
}
