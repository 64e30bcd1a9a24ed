using System;
using System.Collections;
using System.Windows.Forms; 
using System.Runtime.Remoting;

using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using IxmeZo.Utility.SANConfig.SANServerInterface;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Relatively simple device for now -- just a gateway to the other interfaces
    /// </summary>
	public class SANServer : Device
	{
        ServerSwConfiguration swConfig;
        FileSystemServerConfiguration fsSvrConfig;
        FileSystemClientConfiguration fsClientConfig;
        BridgeConfiguration brConfig;
        LANGatewayConfiguration lgConfig;
        DatabaseServerConfiguration dbConfig;
        FTPServerConfiguration ftpConfig;

        FailoverMonitorConfiguration fmConfig; 

        ISANServer sanSvrIf;

        /// <summary>
        /// Each configuration object gets its own remoting proxy for the same host, each at its own
        /// endpoint path on MainForm.sanConfigPort.
        /// </summary>
        public SANServer(string devType, string hostName): base (devType, hostName)
        {
            swConfig = new ServerSwConfiguration(hostName);
            fsSvrConfig = new FileSystemServerConfiguration(hostName);
            fsClientConfig = new FileSystemClientConfiguration(hostName);
            brConfig = new BridgeConfiguration(hostName);
            lgConfig = new LANGatewayConfiguration(hostName);
            dbConfig = new DatabaseServerConfiguration(hostName);
            ftpConfig = new FTPServerConfiguration(hostName);
            fmConfig = new FailoverMonitorConfiguration(hostName); 

            // The proxy used by SaveRoles and SaveStratusRoles is built last. Until it exists,
            // both of those methods return false.
            SetUrl(hostName); 
        }

        private void SetUrl(string hostname)
        {
            Type t = typeof(ISANServer);
            string url = (String.Format("http://{0}:{1}/SANServer", hostname, MainForm.sanConfigPort));

            try
            {
                // GetObject makes no network call, so a non-null proxy does not mean the host is
                // reachable. Failures appear on the first remote call, such as in SaveRoles. If
                // this throws, sanSvrIf keeps its previous value.
                sanSvrIf = Activator.GetObject(t, url) as ISANServer;
            }
            catch (Exception ex)
            {
            }    
        }

        // Configuration
        public ServerSwConfiguration SoftwareConfiguration
        {
            get { return swConfig; }
        }

        public FileSystemServerConfiguration FSServerConfiguration
        {
            get { return fsSvrConfig; }
        }
        
        public FileSystemClientConfiguration FSClientConfiguration
        {
            get { return fsClientConfig; }
        }

        /// <summary>
        /// iSCSI Bridge Configuration
        /// </summary>
        public BridgeConfiguration ISCSIBridgeConfiguration
        {
            get { return brConfig; }
        }

        /// <summary>
        /// LANGateway Configuration
        /// </summary>
        public LANGatewayConfiguration LANGatewayConfiguration
        {
            get { return lgConfig; }
        }

        public DatabaseServerConfiguration DbConfiguration
        {
            get { return dbConfig; }
        }

        public FTPServerConfiguration FtpConfiguration
        {
            get { return ftpConfig; }
        }

        public FailoverMonitorConfiguration FailoverConfiguration
        {
            get { return fmConfig; }
        }


        /// <summary>
        /// Returns false without contacting the host when no proxy could be created. Otherwise it
        /// returns whatever the remote SaveRoleConfiguration reports. Remote exceptions are not
        /// caught here.
        /// </summary>
        public bool SaveRoles(bool isDbServer, bool isFsServer, bool isBridgeServer, 
            bool isFtpServer, bool isNasServer, bool isSNFSLanGateway)
        {
            bool success = false;

            if (sanSvrIf != null)
            {
                success = sanSvrIf.SaveRoleConfiguration(isDbServer, isFsServer, 
                    isBridgeServer, isFtpServer, isNasServer, isSNFSLanGateway);
            }

            return success;
        }

        /// <summary>
        /// Sends the alternate role set through the same SANServer endpoint. As with SaveRoles, it
        /// returns false when no proxy exists.
        /// </summary>
        public bool SaveStratusRoles(bool fsServer, bool httpServer, 
                bool advEncoder, bool coreServices, bool ftpServer, bool nasServer)
        {
            bool success = false;

            if (sanSvrIf != null)
            {
                success = sanSvrIf.SaveStratusRoleConfiguration(
                    fsServer, httpServer,
                    advEncoder, coreServices, ftpServer, nasServer);
            }

            return success;
        }
        
        public override string Hostname
        {
            get
            {
                return base.Hostname;
            }
            // Each configuration object is re-pointed at the new host before base.Hostname
            // changes. Any configuration object added to this class needs its own SetUrl call
            // here, or it keeps talking to the old host.
            set
            {
                SetUrl(value);

                swConfig.SetUrl(value);
                fsSvrConfig.SetUrl(value);
                fsClientConfig.SetUrl(value);     
                brConfig.SetUrl(value);
                lgConfig.SetUrl(value);
                dbConfig.SetUrl(value);
                ftpConfig.SetUrl(value);
                fmConfig.SetUrl(value); 

                 
                base.Hostname = value;
            }
        }

        public override WizardPage GetSummaryPage()
        {
            return new ServerSummaryPg();
        }

        /// <summary>
        /// Unknown identifiers fall through to the base Device, so shared pages stay available. The
        /// identifiers are matched exactly, including case, for example "iSCSIBridgeConfiguration"
        /// and "FtpServerConfiguration".
        /// </summary>
        public override WizardPage GetPropertyPage(string pageIdentifier)
        {
            WizardPage pg = null;

            switch (pageIdentifier)
            {
                case "SoftwareConfiguration":
                    pg = new ServerSwConfigPg();
                    break;
                case "NetworkConfiguration":
                    pg = new ServerNetworkConfigPg();
                    break;
                case "FileSystemServerConfiguration":
                    pg = new FSServerPg();
                    break;
                case "ThirdPartyCIFSConfiguration":
                    pg = new CIFSClientPg();
                    break;
                case "IsolatedMetadataFileSystemServerConfiguration":
                    pg = new IsolatedMetadataCfgPg();
                    break; 
                case "DatabaseServerConfiguration":
                    pg = new DbConfigPg();
                    break;
                case "iSCSIBridgeConfiguration":
                    pg = new BridgePg();
                    break; 
                case "LANGatewayConfiguration":
                    pg = new LANGatewayPg();
                    break;
                case "FtpServerConfiguration":
                    pg = new FtpServerPg();
                    break;
                default:
                    pg = base.GetPropertyPage(pageIdentifier);
                    break;
            }

            return pg; 
        }

        /// <summary>
        /// These are the pages shown when a server is first set up, in this order: roles, then
        /// software, then network.
        /// </summary>
        public override WizardPage[] GetWizardPages()
        {
            WizardPage[] pgList = new WizardPage[] {
                        new ServerRolesPg(),
                        new ServerSwConfigPg(),
                        new ServerNetworkConfigPg()};
            return pgList;
        }


        /// <summary>
        /// A new list is built on every read. Shutdown and Reboot are offered only once the device
        /// is Configured, so an unconfigured server gets an empty list.
        /// </summary>
        public override CommandsList DeviceCommands
        {
            get
            {
                CommandsList nodeCommands = new CommandsList();

                if (Configured)
                {
                    SANTreeNodeCommand shutdownCmd = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(this.ShutdownDevice), "Shutdown");
                    shutdownCmd.ImageIndex = (int)TreeIconValues.ShutdownAction;
                    shutdownCmd.ToolBarBtnText = "Shutdown";
                    nodeCommands.Add(shutdownCmd);

                    SANTreeNodeCommand rebootCmd = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate(this.RebootDevice), "Reboot");
                    rebootCmd.ImageIndex = (int)TreeIconValues.RebootAction;
                    rebootCmd.ToolBarBtnText = "Reboot";
                    nodeCommands.Add(rebootCmd);
                }

                return nodeCommands;
            }
        }


        /// <summary>
        /// Uses the SANDevice endpoint rather than SANServer. The proxy is created before the user
        /// confirms, but nothing is sent to the host unless the user answers Yes.
        /// </summary>
        public void ShutdownDevice()
        {
            Type t = typeof(IDevice);
            string url = (String.Format("http://{0}:{1}/SANDevice", hostName, MainForm.sanConfigPort));
            IDevice svrDevice = Activator.GetObject(t, url) as IDevice;

            if (MessageBox.Show(String.Format("Stop all media access before attempting to shutdown {0}. Proceed to shutdown the server?", Hostname), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                try
                {
                    // A false return means the host answered but refused. An exception means the
                    // host could not be reached, and that case is reported by the catch below.
                    if (svrDevice.Shutdown() == false)
                    {
                        MessageBox.Show("Unable to shutdown the device. Manually shutdown the server.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show("Shutdown initiated successfully.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred while attempting to connect to the device. Check the device state and the network.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

       /// <summary>
       /// Follows the same flow as ShutdownDevice. Here, however, a connection failure and a
       /// refusal show the same message.
       /// </summary>
       public void RebootDevice()
        {
            Type t = typeof(IDevice);
            string url = (String.Format("http://{0}:{1}/SANDevice", hostName, MainForm.sanConfigPort));
            IDevice svrDevice = Activator.GetObject(t, url) as IDevice;

            if (MessageBox.Show(String.Format("Stop all media access before attempting to reboot {0}. Proceed to reboot the server?", Hostname), "",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                try
                {
                    if (svrDevice.Reboot() == false)
                    {
                        MessageBox.Show("Unable to reboot the device. Manually restart the server.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        // Once this message is shown, the host drops its remoting endpoints until
                        // it is back up. Calls through the proxies made in the meantime will fail.
                        MessageBox.Show("Reboot initiated successfully. Please wait until the server is rebooted before checking or performing further configuration", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to reboot the device. Manually restart the server.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// Asks each remote service on the host to return to its factory state, one endpoint at a
        /// time, in the order listed: SANServer, Bridge, FSClient, FileSystemServer,
        /// FailoverMonitor, FtpServer, then NASClient.
        /// </summary>
        public override bool Purge()
        {
            bool purgeState = true; 

            Type t = typeof(IPurge);
            // Every endpoint below is purged even when an earlier one reports failure, so the
            // result is false if any one of them returned false. A call that throws is not caught
            // here, so it skips the remaining endpoints and reaches the caller.
            string url = (String.Format("http://{0}:{1}/SANServer", Hostname, MainForm.sanConfigPort));
            // Activator.GetObject only builds a remoting proxy and does not contact the host. An
            // unreachable host therefore shows up as an exception on the Purge call, not as a null
            // proxy.
            IPurge purgeInterface = Activator.GetObject(t, url) as IPurge;
            if (!purgeInterface.Purge())
            {
                purgeState = false;
            }
            url = (String.Format("http://{0}:{1}/Bridge", Hostname, MainForm.sanConfigPort));
            purgeInterface = Activator.GetObject(t, url) as IPurge;
            if (!purgeInterface.Purge())
            {
                purgeState = false;
            }
            url = (String.Format("http://{0}:{1}/FSClient", Hostname, MainForm.sanConfigPort));
            purgeInterface = Activator.GetObject(t, url) as IPurge;
            if (!purgeInterface.Purge())
            {
                purgeState = false;
            }
            url = (String.Format("http://{0}:{1}/FileSystemServer", Hostname, MainForm.sanConfigPort));
            purgeInterface = (IPurge)Activator.GetObject(t, url);
            if (!purgeInterface.Purge())
            {
                purgeState = false;
            }
            url = (String.Format("http://{0}:{1}/FailoverMonitor", Hostname, MainForm.sanConfigPort));
            purgeInterface = Activator.GetObject(t, url) as IPurge;
            if (!purgeInterface.Purge())
            {
                purgeState = false;
            }
            url = (String.Format("http://{0}:{1}/FtpServer", Hostname, MainForm.sanConfigPort));
            purgeInterface = Activator.GetObject(t, url) as IPurge;
            if (!purgeInterface.Purge())
            {
                purgeState = false;
            }
            url = (String.Format("http://{0}:{1}/NASClient", Hostname, MainForm.sanConfigPort));
            purgeInterface = Activator.GetObject(t, url) as IPurge;
            if (!purgeInterface.Purge())
            {
                purgeState = false;
            }

            return purgeState;
        }

	}

	/// <summary>
	/// Software configuration
	/// </summary>
    public class ServerSwConfiguration
    {
        ISANServer svrIf;
        Logger log = new Logger();

        /// <summary>
        /// Constructor
        /// </summary>
        public ServerSwConfiguration( string hostname)
        {
            log.CreateLog("IxmeZo K2 Config");
            SetUrl (hostname);
        }

        /// <summary>
        /// Any exception is only logged. In that case svrIf keeps its previous value, which is null
        /// if this is the first call from the constructor.
        /// </summary>
        public void SetUrl(string hostname)
        {
            try
            {
                Type t = typeof(ISANServer);
                string url = (String.Format("http://{0}:{1}/SANServer", hostname, MainForm.sanConfigPort));
                svrIf = Activator.GetObject(t, url) as ISANServer;
            }
            catch (RemotingException re)
            {
                log.Write("ServerSwConfiguration " + re.Message);
            }
            catch (MemberAccessException me)
            {
                log.Write("ServerSwConfiguration " + me.Message);
            }
            catch (Exception ex)
            {
                log.Write("ServerSwConfiguration " + ex.Message);
            }
        }


        /// <summary>
        /// Get software config
        /// </summary>
        /// <param name="swConfig">xml file</param>
        /// <returns>true if successful</returns>
        public bool GetSoftwareConfiguration(ref string swConfig)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.GetSoftwareConfiguration(ref swConfig);
            }

            return success;
        }

    }

    /// <summary>
    /// Network configuration
    /// </summary>
    public class ServerNwConfiguration
    {
        /// <summary>
        /// Unlike the other configuration objects, this one can use the tcp scheme instead of http.
        /// The choice is fixed when the object is constructed.
        /// </summary>
        IDevice svrIf;

        Logger log = new Logger();
        bool tcp = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public ServerNwConfiguration(string hostname)
        {
            log.CreateLog("IxmeZo K2 Config");
            SetUrl(hostname);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ServerNwConfiguration(string hostname, bool useTcp)
        {
            log.CreateLog("IxmeZo K2 Config");
            tcp = useTcp;
            SetUrl(hostname);
        }

        public void SetUrl(string hostname)
        {
            try
            {
                string scheme = (tcp == false) ? "http" : "tcp";
                Type t = typeof(IDevice);
                string url = (String.Format("{0}://{1}:{2}/SANDevice", scheme, hostname, MainForm.sanConfigPort));

                svrIf = (IDevice)Activator.GetObject(t, url);
            }
            catch (RemotingException re)
            {
                log.Write("ServerNwConfiguration " + re.Message);
            }
            catch (MemberAccessException me)
            {
                log.Write("ServerNwConfiguration " + me.Message);
            }
            catch (Exception ex)
            {
                log.Write("ServerNwConfiguration " + ex.Message);
            }
        }

        /// <summary>
        /// Get current nw config values
        /// </summary>
        /// <param name="nwConfig">Xml string to be updated</param>        
        /// <returns>true if successful</returns>
        public bool GetNetworkConfiguration(ref string nwConfig)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.GetNetworkConfiguration(ref nwConfig);
            }

            return success;

        }

        /// <summary>
        /// Set the network config
        /// </summary>
        /// <param name="macAddr">mac address of Admin network adapter</param>
        /// <param name="ipAddr">ip address</param>
        /// <param name="subnet">subnet mask</param>
        /// <param name="reboot">will a reboot be initiated?</param>
        /// <returns>true if successful</returns>
        public bool SetNetworkConfiguration(string macAddr, string ipAddr, 
            string subnet, bool enableDhcp, out bool reboot)
        {
            reboot = false;
            bool success = false;
            if (svrIf != null)
            {
                success = svrIf.SetNetworkConfiguration(macAddr, ipAddr, subnet, enableDhcp, ref reboot);
            }
            return success;
        }

        public bool SetSystemType(string systemType)
        {       
            bool success = false;

            if (svrIf != null)
            {               
                success = svrIf.SetK2SystemType(systemType);
            }

            return success;
        }
    }

    #region - FS server interface -
    /// <summary>
    /// FileSystem Server parameters
    /// </summary>
    public class FileSystemServerConfiguration
    {
        IFileSystemServer svrIf;

        Logger log = new Logger();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hostname"></param>
        public FileSystemServerConfiguration(string hostname)
        {
            log.CreateLog("IxmeZo K2 Config");
            SetUrl(hostname);
        }

        /// <summary>
        /// Exceptions are logged under this class name, and svrIf keeps its previous value.
        /// </summary>
        public void SetUrl(string hostname)
        {
            try
            {
                Type t = typeof(ISANServer);
                string url = (String.Format("http://{0}:{1}/FileSystemServer", hostname, MainForm.sanConfigPort));
                svrIf = Activator.GetObject(t, url) as IFileSystemServer;
            }
            catch (RemotingException re)
            {
                log.Write("FileSystemServerConfiguration " + re.Message);
            }
            catch (MemberAccessException me)
            {
                log.Write("FileSystemServerConfiguration " + me.Message);
            }
            catch (Exception ex)
            {
                log.Write("FileSystemServerConfiguration " + ex.Message);
            }
        }



        /// <summary>
        /// Get the priority config. Defines which FS server is primary/secondary/tertiary
        /// </summary>
        /// <param name="priority">config value. If greater than 0, then it has been configured
        /// even if outside the normal range</param>
        /// <returns>true if successful</returns>
        public bool GetFileSystemServerPriority(out int priority)
        {
            bool success = false;
            priority = 0;

            if (svrIf != null)
            {
                success = svrIf.GetFileSystemServerPriority(ref priority);
            }

            return success;
        }

        /// <summary>
        /// Get the config file from the specified FS server.
        /// </summary>
        /// <param name="serverName">FS server to read the config file from</param>
        /// <returns>config file, or null if the server could not be reached</returns>
        public string GetFSConfigurationFileFromServer(string serverName)
        {
            IFileSystemServer remoteServer = null;
            Type t = typeof(ISANServer);
            string url = (String.Format("http://{0}:{1}/FileSystemServer", serverName, MainForm.sanConfigPort));
            remoteServer = Activator.GetObject(t, url) as IFileSystemServer;

            if (remoteServer != null)
            {
                return remoteServer.GetFSConfigurationFile();
            }
            return null;
        }

        public bool SetFSConfigurationFile(string configFile)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.SetFSConfigurationFile(configFile);
            }

            return success;
        }

        /// <summary>
        /// Set the priority for this FS server. Valid values are 1..3
        /// </summary>
        /// <param name="fsserverPriority">Priority</param>
        /// <returns>true if successful</returns>
        public bool SetFileSystemServerPriority(int fsserverPriority)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.SetFileSystemServerPriority(fsserverPriority);

            }
            return success;
        }

        #region V - RVIO interface -
        /// <summary>
        /// Get the RVIO priority value for specified host
        /// </summary>
        /// <param name="host">Client that will be using the access method</param>
        /// <param name="rvioValue">priority setting for clients. Set only unless the entry
        /// for a client exists in the RVIO file, and then reflects that value</param>
        /// <returns>true if successful</returns>
        public bool GetRvioValue(string host, out uint rvioValue)
        {
            bool success = false;
            rvioValue = 0;
            if (svrIf != null)
            {
                success = svrIf.GetRvioValue(host, ref rvioValue);
            }

            return success;
        }

        /// <summary>
        /// Set the RVIO priority value for specified host
        /// </summary>
        /// <param name="host">Client that will be using the access method</param>
        /// <param name="rvioValue">priority setting for this client</param>
        /// <returns>true if successful</returns>
        public bool SetRvioValue(string host, uint rvioValue)
        {
            bool success = false;
            if (svrIf != null)
            {
                success = svrIf.SetRvioValue(host, rvioValue);
            }

            return success;
        }
        /// <summary>
        /// Remove a host from the RVIO priority list.
        /// </summary>
        /// <param name="host">Client that will be using the access method</param>
        /// <returns>true if successful</returns>
        public bool RemoveRvioValue(string host)
        {
            bool success = false;
            if (svrIf != null)
            {
                success = svrIf.RemoveRvioValue(host);
            }

            return success;
        }

        /// <summary>
        /// Read the RVIO file 
        /// </summary>
        /// <param name="rvioValues">list of rvio entries</param>        
        /// <returns>true if successful</returns>
        public bool ReadRvioFile(out Hashtable rvioValues)
        {
            bool success = false;
            rvioValues = null;

            if (svrIf != null)
            {
                success = svrIf.ReadRvioFile(ref rvioValues);
            }

            return success;
        }

        /// <summary>
        /// Write the RVIO file
        /// </summary>
        /// <param name="rvioValues">list of rvio entries</param>
        /// <returns>true if successful</returns>
        public bool WriteRvioFile(Hashtable rvioValues)
        {
            bool success = false;
            if (svrIf != null)
            {
                success = svrIf.WriteRvioFile(rvioValues);
            }

            return success;
        }
        #endregion

        #region - reference movies -
        /// <summary>
        /// Get the reference movie format. Currently only ok values are
        /// 1 = Sony HSR
        /// 2 = Thomson DST
        /// Anything else is illegal
        /// </summary>
        /// <param name="refTypeCode">reference movie format code</param>
        /// <returns>true if successful</returns>
        public bool GetReferenceMovieType(out int refTypeCode)
        {
            bool success = false;
            refTypeCode = (int)(ReferenceMovieType.HSR);

            if (svrIf != null)
            {
                success = svrIf.GetReferenceMovieType(ref refTypeCode);
            }

            return success;
        }

        /// <summary>
        /// Set the reference movie format. Currently only ok values are
        /// 1 = Sony HSR
        /// 2 = Thomson DST
        /// Anything else is illegal
        /// </summary>
        /// <param name="refTypeCode">reference movie format code</param>
        /// <returns>true if successful</returns>
        public bool SetReferenceMovieType(int refTypeCode)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.SetReferenceMovieType(refTypeCode);
            }

            return success;
        }
        #endregion

        #region - MXF parameters -
        /// <summary>
        /// Determine what sort of audio is exported with MXF. Consult the MXF Configuration App
        /// for mapping values.
        /// </summary>
        /// <param name="exportType">encoded value</param>
        /// <returns>true if successful</returns>
        public bool GetMXFExportType(out int exportType)
        {
            bool success = false;
            exportType = 0;

            if (svrIf != null)
            {
                success = svrIf.GetMXFExportType(ref exportType);
            }

            return success;
        }

        /// <summary>
        /// Set the MXF Export profile. Consult the MXF Configuartion App for definition
        /// of a selection
        /// </summary>
        /// <param name="exportType">encoded value</param>
        /// <returns>true if successful</returns>
        public bool SetMXFExportType(int exportType)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.SetMXFExportType(exportType);
            }

            return success;
        }


        #endregion

        /// <summary>
        /// Configure the file system server settings for SNFS-Isolated Metadata version 
        /// </summary>
        /// <param name="lanGatewayMacAddress">string; must be concatenation of all digits of the MAC address
        /// with dashes as separators.  For ex: ab-cd-ef-gh-ij-kl</param>
        /// <returns>success flag, true=success</returns>
        public bool SetLANGateway(string lanGatewayMacAddress)
        {
            bool success = false;
            if (svrIf != null)
            {
                success = svrIf.SetLANGateway(lanGatewayMacAddress);
            }
            return success;
        }


    }

    /// <summary>
    /// FileSystem Client
    /// </summary>
    public class FileSystemClientConfiguration
    {
        IFileSystemClient svrFSClientIf;
        IServerRoleState svrRoleIf;

        Logger log = new Logger();

        /// <summary>
        /// Constructor
        /// </summary>
        public FileSystemClientConfiguration(string hostname)
        {
            log.CreateLog("IxmeZo K2 Config");
            SetUrl(hostname);
        }

        /// <summary>
        /// Both proxies point at the same FSClient URL. One exposes the file system client calls,
        /// and the other exposes Enable/Disable for the role. An exception here leaves both fields
        /// as they were.
        /// </summary>
        public void SetUrl(string hostname)
        {
            try
            {
                Type t = typeof(IFileSystemClient);
                string url = (String.Format("http://{0}:{1}/FSClient", hostname, MainForm.sanConfigPort));

                // Activator.GetObject returns a transparent proxy without contacting the host.
                // This direct cast would only throw if the object returned were not an
                // IFileSystemClient.
                svrFSClientIf = (IFileSystemClient)Activator.GetObject(t, url);

                Type t1 = typeof(IServerRoleState);
                svrRoleIf = Activator.GetObject(t1, url) as IServerRoleState;

            }
            catch (RemotingException re)
            {
                log.Write("FileSystemClientConfiguration " + re.Message);
            }
            catch (MemberAccessException me)
            {
                log.Write("FileSystemClientConfiguration " + me.Message);
            }
            catch (Exception ex)
            {
                log.Write("FileSystemClientConfiguration " + ex.Message);
            }
        }

        /// <summary>
        /// Return a list of fs servers that have been defined
        /// </summary>
        public bool GetFSServers(ref ArrayList fsServers)
        {
            bool success = false;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.GetFSServers(ref fsServers);
            }

            return success;
        }



        /// <summary>
        /// Validate the file system client configuration for the device type
        /// </summary>
        /// <param name="devType"></param>
        public bool ValidateConfiguration(DeviceTypeEnum devType)
        {
            bool success = false;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.ValidateFileSystemClientConfiguration(devType);
            }

            return success;
        }



        /// <summary>
        /// See if the filesystem drive has been mapped successfully.
        /// Used to sort out connection problems to FS Server.
        /// </summary>
        public bool IsFileSystemDriveAccessible()
        {
            bool success = false;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.IsFSDriveAccessible();
            }

            return success;
        }

        /// <summary>
        /// Replace the current configured fs server name
        /// </summary>
        /// <param name="oldName">existing fs server name</param>
        /// <param name="newName">new fs server name</param>
        /// <returns>true if successful</returns>
        public bool ModifyFSServerName(string oldName, string newName)
        {
            bool success = false;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.ModifyFSServer(oldName, newName);
            }

            return success;
        }

        /// <summary>
        /// Add the fs server name to the list of servers.
        /// this is just so that the GUI can 
        /// display previously configured servers
        /// </summary>
        /// <param name="serverName">name of the server to be added</param>
        /// <returns>true if successful, false if unable to write without Admin access</returns>
        public bool AddFSServerName(string serverName)
        {
            
            bool success = false;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.AddFSServer(serverName);
            }

            return success;
        }

        /// <summary>
        /// Configure the fs client configuration parameter file and the fs client internal
        /// settings file.
        /// </summary>
        /// <param name="devType">new device type</param>
        /// <param name="param1">host to sync with</param>
        /// <param name="fileSysName">name of the filesystem</param>
        /// <returns>true if successful</returns>
        public bool CreateFSClientParameters(DeviceTypeEnum devType, string param1, string fileSysName)
        {
            bool success = false;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.CreateFileSystemClientParametersEx(devType, param1, fileSysName);
            }

            return success;
        }


        /// <summary>
        /// Get the name of the filesystem
        /// </summary>
        /// <returns>filesystem name determined from cvfs config file</returns>
        public bool GetFileSystemName(out string fsname)
        {
            bool success = false;
            // fsname starts as empty, so an empty result together with a false return means
            // nothing was read.
            fsname = String.Empty;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.GetFileSystemName(ref fsname);
            }

            return success;
        }

        /// <summary>
        /// Have to share the FS drive with administrator permissions. Used when
        /// the FSClient is configured for the first time.
        /// </summary>
        public bool ShareFileSystemDrive()
        {
            bool success = false;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.ShareFSDrive();
            }

            return success;

        }

        /// <summary>
        /// Write the nameservers file on the client side.
        /// </summary>
        /// <param name="server1">Filesystem server name</param>
        /// <param name="server2">Filesystem server name</param>
        /// <returns>true if successful</returns>
        public bool WriteFSNameserversFile(string server1, string server2)
        {
            bool success = false;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.WriteFSNameserversFile(server1, server2);
            }

            return success;
        }

        /// <summary>
        /// Adds an FSServer name to the remote server's FSClient XML file
        /// </summary>
        /// <param name="serverToCommunicateWith">server to which to add XML file</param>
        /// <param name="serverNameToAdd">name of the FSServer to add</param>
        /// <returns>success flag, True=success</returns>
        public bool AddFSServernameAtServer(string serverToCommunicateWith, string serverNameToAdd)
        {
            Type t = typeof(IFileSystemClient);
            string url = (String.Format("http://{0}:{1}/FSClient", serverToCommunicateWith, MainForm.sanConfigPort));
            IFileSystemClient otherServerFSClientIf = (IFileSystemClient)Activator.GetObject(t, url);

            bool success = false;
            if (otherServerFSClientIf != null)
            {
                success = otherServerFSClientIf.AddFSServer(serverNameToAdd);
            }

            return success;
        }

        /// <summary>
        /// Enable the Cifs portion
        /// </summary>
        public bool Enable()
        {
            bool success = false;
            if (svrRoleIf != null)
            {
                success = svrRoleIf.Enable();
            }
            return success;
        }

        /// <summary>
        /// Disable the cifs portion
        /// </summary>
        public bool Disable()
        {
            bool success = false;
            if (svrRoleIf != null)
            {
                success = svrRoleIf.Disable();
            }
            return success;
        }

        /// <summary>
        /// Based on the drive letters available, create the driveLetters list
        /// which the Hardware config program can use to populate combo boxes etc.
        /// </summary>
        public bool GetAvailableDriveLetters(out string[] driveLetters)
        {
            bool success = false;
            driveLetters = new string[0];

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.GetAvailableDriveLetters(ref driveLetters);
            }

            return success;
        }

        /// <summary>
        /// Passes two empty strings to SetDLCProxyClient. What the remote side does with them is
        /// decided on that side.
        /// </summary>
        public bool SetLANConnect()
        {
            bool success = false;

            if (svrFSClientIf != null)
            {
                success = svrFSClientIf.SetDLCProxyClient("", "");
            }

            return success;
        }

    }
    #endregion

    #region - Bridge interface -
    public class BridgeConfiguration
    {
        IBridge svrIf;

        Logger log = new Logger();

        /// <summary>
        /// Constructor
        /// </summary>
        public BridgeConfiguration(string hostname)
        {
            log.CreateLog("IxmeZo K2 Config");
            SetUrl(hostname);
        }

        /// <summary>
        /// Exceptions are logged under this class name, and svrIf keeps its previous value.
        /// </summary>
        public void SetUrl(string hostname)
        {
            try
            {
                Type t = typeof(IBridge);
                string url = (String.Format("http://{0}:{1}/Bridge", hostname, MainForm.sanConfigPort));
                svrIf = (IBridge)Activator.GetObject(t, url);
            }
            catch (RemotingException re)
            {
                log.Write("BridgeConfiguration " + re.Message);
            }
            catch (MemberAccessException me)
            {
                log.Write("BridgeConfiguration " + me.Message);
            }
            catch (Exception ex)
            {
                log.Write("BridgeConfiguration " + ex.Message);
            }
        }

        /// <summary>
        /// Get the iSCSI HBA port configurations
        /// </summary>
        public bool GetISCSIPortConfiguration(ref string iscsiPortConfig)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.GetISCSIHBAConfiguration(ref iscsiPortConfig);
            }

            return success;
        }

        /// <summary>
        /// Return a simple string representing the fibre card(s).
        /// Introduced after the grid configuration was changed for 3.0
        /// </summary>
        public string GetFCCardInformation()
        {
            string fibreChannelCardInfo = string.Empty;
            if (svrIf != null)
            {
                fibreChannelCardInfo = svrIf.GetFCHBAInformation();
            }

            return fibreChannelCardInfo;
        }

        public bool SetISCSIPortConfiguration( string macAddr, string ipAddr, string subnet)
        {
            bool success = false;
            if (svrIf != null)
            {
                success = svrIf.SetISCSIHBAConfiguration(macAddr, ipAddr, subnet);
            }

            return success;
        }

        /// <summary>
        /// Set up the iscsi target list. For any ports where the target changes, restart is required
        /// </summary>
        /// <returns>true if reboot is required</returns>
        public bool ConfigureiSCSIMediaDrives(out int drivesAdded, out int drivesRemoved)
        {
            drivesAdded = 0;
            drivesRemoved = 0;
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.ConfigureiSCSIMediaDrives(ref drivesAdded, ref drivesRemoved);
            }
            return success;
        }

        public bool WritePersistentTargetName(string tgtName)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.WritePersistentTargetName(tgtName);
            }
            return success;
        }

        public bool SetFSConfigurationFile(string configFile)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.SetFSConfigurationFile(configFile);
            }

            return success;
        }

        /// <summary>
        /// bandwidth defaults to 100 when the remote call is not made or leaves the value
        /// unchanged.
        /// </summary>
        public bool GetToeBandwidth(out int bandwidth)
        {
            bool success = false;
            bandwidth = 100;

            if (svrIf != null)
            {
                success = svrIf.GetToeBandwidth(ref bandwidth);

            }
            return success;
        }
    }

    #endregion

    #region - LAN Gateway interface -
    public class LANGatewayConfiguration
    {
        ILANGateway svrIf;

        Logger log = new Logger();

        /// <summary>
        /// Constructor
        /// </summary>
        public LANGatewayConfiguration(string hostname)
        {
            log.CreateLog("IxmeZo K2 Config");
            SetUrl(hostname);
        }

        /// <summary>
        /// Exceptions are logged under this class name, and svrIf keeps its previous value.
        /// </summary>
        public void SetUrl(string hostname)
        {
            try
            {
                Type t = typeof(ILANGateway);
                string url = (String.Format("http://{0}:{1}/LANGateway", hostname, MainForm.sanConfigPort));
                svrIf = (ILANGateway)Activator.GetObject(t, url);
            }
            catch (RemotingException re)
            {
                log.Write("LANGatewayConfiguration " + re.Message);
            }
            catch (MemberAccessException me)
            {
                log.Write("LANGatewayConfiguration " + me.Message);
            }
            catch (Exception ex)
            {
                log.Write("LANGatewayConfiguration " + ex.Message);
            }
        }

        /// <summary>
        /// Get the LANGateway configurations
        /// </summary>
        public bool GetLANGatewayPortConfiguration(ref string LANGatewayPortConfig)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.GetLANGatewayHBAConfiguration(ref LANGatewayPortConfig);
            }

            return success;
        }

        public bool SetFSConfigurationFile(string configFile)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.SetFSConfigurationFile(configFile);
            }

            return success;
        }
    }

    #endregion

    #region - DB Server interface -
    public class DatabaseServerConfiguration
    {

        IDbServer svrIf;
        IServerRoleState svrRoleIf;

        Logger log = new Logger();

        /// <summary>
        /// Constructor
        /// </summary>
        public DatabaseServerConfiguration(string hostname)
        {
            log.CreateLog("IxmeZo K2 Config");
            SetUrl(hostname);
        }

        /// <summary>
        /// As in FileSystemClientConfiguration, both proxies share the DbServer URL. svrRoleIf
        /// drives Enable/Disable, and svrIf handles the database queries.
        /// </summary>
        public void SetUrl(string hostname)
        {
            try
            {
                Type t = typeof(IDbServer);
                string url = (String.Format("http://{0}:{1}/DbServer", hostname, MainForm.sanConfigPort));
                svrIf = Activator.GetObject(t, url) as IDbServer;

                Type t1 = typeof(IServerRoleState);
                svrRoleIf = Activator.GetObject(t1, url) as IServerRoleState;
            }
            catch (RemotingException re)
            {
                log.Write("DatabaseServerConfiguration " + re.Message);
            }
            catch (MemberAccessException me)
            {
                log.Write("DatabaseServerConfiguration " + me.Message);
            }
            catch (Exception ex)
            {
                log.Write("DatabaseServerConfiguration " + ex.Message);
            }
        }

        /// <summary>
        /// installed and schemaVer are passed through by ref and left untouched when there is no
        /// proxy.
        /// </summary>
        public bool GetDatabaseServerInformation(ref bool installed, ref string schemaVer)
        {
            bool success = false;

            if (svrIf != null)
            {
                success = svrIf.GetDbConfiguration(ref installed, ref schemaVer);
            }

            return success;
        }

        /// <summary>
        /// inUse is false whenever the remote call is not made, so a false value is only meaningful
        /// when the method returns true.
        /// </summary>
        public bool IsDatabaseInUse( out bool inUse)
        {
            bool success = false;
            inUse = false;
            if (svrIf != null)
            {
                success = svrIf.GetDatabaseUsage( ref inUse);
            }

            return success;
        }

        /// <summary>
        /// Returns false without contacting the host if the role proxy could not be created.
        /// </summary>
        public bool Enable()
        {
            bool success = false;
            if (svrRoleIf != null)
            {
                success = svrRoleIf.Enable();
            }
            return success;
        }

        public bool Disable()
        {
            bool success = false;
            if (svrRoleIf != null)
            {
                success = svrRoleIf.Disable();
            }
            return success;
        }

    }

    #endregion
}
