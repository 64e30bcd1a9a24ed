using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.SANServerInterface;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Configuration;
using System.Security;
using utils = IxmeZo.Utility.SANConfig.CommonLib.Utils;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Summary description for SANTreeView.
    /// </summary>
    public class SANTreeView : System.Windows.Forms.TreeView
    {
        // common
        private Form currentForm = null;
        private System.Windows.Forms.ContextMenu m_TreeMenu = null;
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ImageList treeViewImageList = null;
        private IxmeZo.Utility.SANConfig.CommonLib.Logger log = null;
        private IxmeZo.Mseries.Security.UserCredentials userCredentials = null;
        public MainForm appForm = null;

        private bool isDisposed = false;

        public SANTreeView ()
        {
            InitializeComponent();

            // treeViewImageList is created in InitializeComponent, so this assignment has to come
            // after that call.
            ImageList = treeViewImageList;
            m_TreeMenu = new ContextMenu();

            log = new IxmeZo.Utility.SANConfig.CommonLib.Logger();
            log.CreateLog("IxmeZo K2 Config");
        }

        protected override void Dispose(bool disposing)
        {
            // Child nodes are disposed only once, guarded by isDisposed, even if Dispose is called
            // again.
            base.Dispose(disposing);
            if (!isDisposed)
            {
                isDisposed = true;
                GC.SuppressFinalize(this);
                // Every top-level node is cast to SANNode; a node of any other type would throw
                // here.
                foreach(SANNode node in Nodes)
                {
                    node.Dispose();
                }
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SANTreeView));
            this.treeViewImageList = new System.Windows.Forms.ImageList(this.components);

            this.SuspendLayout();

            // treeViewImageList
            this.treeViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeViewImageList.ImageStream")));
            this.treeViewImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeViewImageList.Images.SetKeyName(0, "");
            this.treeViewImageList.Images.SetKeyName(1, "");
            this.treeViewImageList.Images.SetKeyName(2, "");
            this.treeViewImageList.Images.SetKeyName(3, "");
            this.treeViewImageList.Images.SetKeyName(4, "");
            this.treeViewImageList.Images.SetKeyName(5, "");
            this.treeViewImageList.Images.SetKeyName(6, "");
            this.treeViewImageList.Images.SetKeyName(7, "");
            this.treeViewImageList.Images.SetKeyName(8, "");
            this.treeViewImageList.Images.SetKeyName(9, "");
            this.treeViewImageList.Images.SetKeyName(10, "");
            this.treeViewImageList.Images.SetKeyName(11, "");
            this.treeViewImageList.Images.SetKeyName(12, "");
            this.treeViewImageList.Images.SetKeyName(13, "");
            this.treeViewImageList.Images.SetKeyName(14, "");
            this.treeViewImageList.Images.SetKeyName(15, "");
            this.treeViewImageList.Images.SetKeyName(16, "");
            this.treeViewImageList.Images.SetKeyName(17, "");
            this.treeViewImageList.Images.SetKeyName(18, "");
            this.treeViewImageList.Images.SetKeyName(19, "");
            this.treeViewImageList.Images.SetKeyName(20, "");
            this.treeViewImageList.Images.SetKeyName(21, "");
            this.treeViewImageList.Images.SetKeyName(22, "");
            this.treeViewImageList.Images.SetKeyName(23, "");
            this.treeViewImageList.Images.SetKeyName(24, "");
            this.treeViewImageList.Images.SetKeyName(25, "");
            this.treeViewImageList.Images.SetKeyName(26, "");
            this.treeViewImageList.Images.SetKeyName(27, "");
            this.treeViewImageList.Images.SetKeyName(28, "");
            this.treeViewImageList.Images.SetKeyName(29, "");
            this.treeViewImageList.Images.SetKeyName(30, "");

            this.HideSelection = false;

            // treeView
            this.MouseUp += new MouseEventHandler(this.SANTreeView_MouseUp);
            this.AfterSelect += new TreeViewEventHandler(this.SANTreeView_AfterSelect);
            this.MouseDown += new MouseEventHandler(this.SANTreeView_MouseDown);

            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Initialize the tree and populate
        ///  from the SAN config file.
        /// </summary>
        /// <param name="frm">The MainForm</param>
        public void Initialize(MainForm frm)
        {
            appForm = frm;
            // The app toolbar shares this image list, so command ImageIndex values (TreeIconValues)
            // refer to entries in treeViewImageList.
            appForm.AppToolBar.ImageList = treeViewImageList;

            AddCreateSANBtn();
            AddConnectSANBtn();

            // Command-line credentials are used only when user, password and domain are all
            // non-empty, and are passed as already encrypted; otherwise the login dialog is shown
            // and cancelling it skips loading entirely.
            if (appForm.User != string.Empty && appForm.Password != string.Empty && appForm.Domain != string.Empty)
                // Login information was supplied on the command line so log in using that information
                userCredentials = new IxmeZo.Mseries.Security.UserCredentials(appForm.User, appForm.Password, appForm.Domain, true/*IsAlreadyEncrypted*/);
            else if (GetLoginInformation() == false)
                return;

            ReadConfiguration();

            // Runs after ReadConfiguration so that VerifyUniqueSANName can reject a system that
            // was already loaded from the known-systems file.
            if (appForm.PrimaryServer != string.Empty)
            {
                GetConfigurationFromServer(appForm.PrimaryServer);
            }
        }

        /// <summary>
        /// Get username and password
        /// </summary>
        /// <returns>true if user enters un and pw, false if user cancels</returns>
        public bool GetLoginInformation()
        {
            LoginDlg loginDlg = new LoginDlg();
            if (DialogResult.OK == loginDlg.ShowDialog())
            {
                userCredentials = new IxmeZo.Mseries.Security.UserCredentials(loginDlg.UserName, loginDlg.Password, loginDlg.Domain, false/*IsAlreadyEncrypted*/);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Create new SAN definition.
        /// </summary>
        public void CreateSAN()
        {
            WizardPageHost host = new WizardPageHost();
            Control [] controls = new Control[]
            {
                new CreateSANPg1(),
                new CreateSANPg2(),
                new CreateSANFinishPg()
            };

            host.AddControls(controls);

            DialogResult result;
            result = host.ShowDialog();
            if ( result == DialogResult.OK)
            {
                SANDescriptor d = host.GetSANConfig();
                // Saved before it is added to the tree; the new node gets credentials but no
                // SanLock.
                d.SaveSanConfig(false);

                SANNode newNode = new SANNode();
                Nodes.Add(newNode);
                newNode.Initialize(d);
                newNode.sanDesc.UserCredentials = userCredentials;
            }

        }

        /// <summary>
        /// Do something when a new item in the tree is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SANTreeView_AfterSelect ( object sender, System.Windows.Forms.TreeViewEventArgs e )
        {
            // The previous page is closed and removed before the menus are reset, so its toolbar
            // and menu items do not survive into the new selection.
            if ( currentForm != null )
            {
                currentForm.Close();        // closing the form clears toolbar and menu items
                // Remove it from the appform's list of children to ensure it doesn't come back when the app refreshes
                appForm.Controls.Remove ( currentForm );
            }
            ResetMenuAndToolbar();

            // A null selection leaves only the base Create and Retrieve commands.
            if ( SelectedSANTreeNode == null )
            {
                return;
            }

            appForm.SuspendLayout();
            // Get list of commands specific to the current node
            foreach ( SANTreeNodeCommand command in SelectedSANTreeNode.Commands )
            {
                CommandEventHandlerAdapter commandEventHandlerAdapter = new CommandEventHandlerAdapter ( command );
                MenuItem command_Menu = new MenuItem ( command.DisplayName, new System.EventHandler ( commandEventHandlerAdapter.AdapterMethod ) );
                // Add the current command node's commands to the main menu.

                if ( SelectedSANTreeNode is SANNode )
                {
                    appForm.AddSANMenuItem ( command_Menu );
                }
                else if ( SelectedSANTreeNode is DeviceNode )
                {
                    appForm.AddDeviceMenuItem ( command_Menu );
                }

                // An ImageIndex of -1 means the command appears in the menu only.
                if ( command.ImageIndex != -1 )
                {
                    ToolBarButton button = new ToolBarButton();
                    button.ImageIndex = command.ImageIndex;
                    button.Text = command.ToolBarBtnText;
                    // Button tags carry the command delegate, which the toolbar click handler is
                    // expected to invoke.
                    button.Tag = command.Method;
                    appForm.AppToolBar.Buttons.Add ( button );
                    appForm.AppToolBar.Refresh();
                }

            }

            currentForm = SelectedSANTreeNode.GetConfigurationPage();
            // The configuration page is hosted as a borderless child control filling appForm, not
            // as a separate window.
            currentForm.TopLevel = false;

            currentForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            currentForm.ControlBox = false;
            currentForm.Text = String.Empty;

            appForm.Controls.Add ( currentForm );
            currentForm.Dock = System.Windows.Forms.DockStyle.Fill;
            currentForm.BringToFront();
            currentForm.Show();

            if ( currentForm is WizardForm )
            {
                ((WizardForm)currentForm).ReceiveFocus();   // required to get focus to the child form
            }
            appForm.ResumeLayout();
        }

        /// <summary>
        /// Get the curently selected SANTree node.
        /// </summary>
        public SANTreeNodeBase SelectedSANTreeNode
        {
            // Overriding default selectednode to return a Client side SANTreeNode
            get
            {
                // Throws InvalidCastException if the selected node is not a SANTreeNodeBase.
                return (SANTreeNodeBase)SelectedNode;
            }
        }

        /// <summary>
        /// Add Create SAN command button and command to the app Toolbar and menu respectively.
        /// </summary>
        private void AddCreateSANBtn()
        {
            ToolBarButton createK2System_Btn = new ToolBarButton();
            SANTreeNodeCommand CreateK2System_Command = new SANTreeNodeCommand(new SANTreeNodeCommand.CommandMethodDelegate ( this.CreateSAN ), "New K2 System" );
            createK2System_Btn.ImageIndex = (int)TreeIconValues.SanIcon;
            createK2System_Btn.Text = "New K2 System";
            createK2System_Btn.Tag = CreateK2System_Command.Method;
            appForm.AppToolBar.Buttons.Add(createK2System_Btn);

            CommandEventHandlerAdapter commandEventHandlerAdapter = new CommandEventHandlerAdapter(CreateK2System_Command);
            MenuItem createK2System_Menu = new MenuItem(CreateK2System_Command.DisplayName, new System.EventHandler(commandEventHandlerAdapter.AdapterMethod));
            appForm.AddSANMenuItem(createK2System_Menu);
        }

        /// <summary>
        /// Add connect to SAN command button and command to the app toolbar and menu respectively.
        /// </summary>
        private void AddConnectSANBtn()
        {
            ToolBarButton retrieveCfg_Btn = new ToolBarButton();
            SANTreeNodeCommand retrieveCfg_Command = new SANTreeNodeCommand ( new SANTreeNodeCommand.CommandMethodDelegate ( ConnectSAN ), "Retrieve Configuration" );
            retrieveCfg_Btn.ImageIndex = (int)TreeIconValues.ConnectSanAction;
            retrieveCfg_Btn.Text = "Retrieve Configuration";
            retrieveCfg_Btn.Tag = retrieveCfg_Command.Method;
            appForm.AppToolBar.Buttons.Add ( retrieveCfg_Btn );

            CommandEventHandlerAdapter commandEventHandlerAdapter = new CommandEventHandlerAdapter ( retrieveCfg_Command );
            MenuItem retrieveCfg_Menu = new MenuItem ( retrieveCfg_Command.DisplayName, new System.EventHandler ( commandEventHandlerAdapter.AdapterMethod ) );
            appForm.AddSANMenuItem ( retrieveCfg_Menu );
        }

        /// <summary>
        /// Display connect to SAN dialog and attempt to connect to the named control point.
        /// </summary>
        public void ConnectSAN()
        {
            ConnectSAN dlg = new ConnectSAN();
            DialogResult result = dlg.ShowDialog();

            if ( result == DialogResult.OK )
            {
                string server = dlg.ServerName;
                GetConfigurationFromServer ( server );
            }
        }

        /// <summary>
        /// Save the current control point(cpDescriptor) to the app data file.
        /// </summary>
        public void SaveSANConfiguration()
        {
            foreach ( SANNode node in Nodes )
            {
                // Passing false keeps every node's configuration lock after saving.
                node.SaveConfiguration( false );  // do not release lock
            }
        }

        /// <summary>
        /// Load the control points from the app data file.
        /// </summary>
        public void ReadConfiguration()
        {
            ArrayList errorNodes = new ArrayList();
            XmlNodeList nodeList;
            // Open the configuration file, if it doesn't exist, display an error dialog
            XmlDocument xmlSanConfigDoc = new XmlDocument();
            // Any failure to load or parse the known-systems file shows a warning and leaves the
            // tree empty, without a wait dialog.
            try
            {
                // utils.sanConfigFile lists known systems under KnownSystems/System; only entries
                // that have a Name attribute are read.
                xmlSanConfigDoc.Load( utils.sanConfigFile );

                XmlNode RootNode = xmlSanConfigDoc.DocumentElement;
                nodeList = RootNode.SelectNodes( "KnownSystems/System[@Name]" );
            }
            catch ( Exception ex )
            {
                MessageBox.Show( "The configuration file could not be read.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                log.Write ( "Unable to open/read " + utils.sanConfigFile + " due to error: " + ex.Message );
                return;
            }

            WaitDlg wait = new WaitDlg();
            wait.WaitText = "Retrieving configuration information...";
            wait.Show();
            wait.Update();

            bool resetConfigFile = false;
            foreach ( XmlElement node in nodeList )
            {
                SANLock sanlock = null;
                XmlDocument doc = null;
                string sanName = node.GetAttribute( "Name" );
                string sanGuid = node.GetAttribute( "UniqueId" );
                // The local copy of each system is expected at <sanConfigFileDir>\<Name>.xml.
                string sanFile = System.IO.Path.Combine( utils.sanConfigFileDir, sanName + ".xml" );
                string server = node.GetAttribute( "Server" );

                SANNode sanNode = new SANNode();

                // Entries without a Server attribute skip the server entirely and load only from
                // the local <Name>.xml file.
                if ( server != string.Empty )
                {
                    sanlock = new SANLock();
                    wait.WaitText = "Authenticating login information on server - " + server;
                    // Show a message saying login is being processed
                    AcquireLock( server, sanlock );
                    try
                    {
                        // attempt to connect to the service in case anything has changed
                        Type t = typeof( ISANServer );
                        string URL = String.Format( "http://{0}:{1}/SANServer", server, MainForm.sanConfigPort );
                        ISANServer isanserver = Activator.GetObject( t, URL ) as ISANServer;

                        // if the service is available, attempt to get a doc
                        string sanData = string.Empty;
                        wait.WaitText = "Retrieving configuration file...";
                        if ( isanserver.GetSANConfigurationFile( ref sanData ) )
                        {
                            doc = new XmlDocument();
                            doc.LoadXml( sanData );
                        }

                    }
                    catch ( Exception ex )
                    {
                        log.Write( "ReadConfiguration: " + ex.Message );
                        doc = null;
                    }
                }

                if ( doc == null)
                {
                    // The lock is released when no document came from the server, so a system
                    // loaded from its local file has no SanLock assigned.
                    if ( server != string.Empty && sanlock != null )
                    {
                        sanlock.ReleaseLock();
                    }
                    // Try to load from the local file
                    if ( sanFile != null )
                    {
                        if ( System.IO.File.Exists ( sanFile ) )
                        {
                            doc = new XmlDocument();
                            try
                            {
                                doc.Load( sanFile );
                            }
                            catch ( Exception )
                            {
                                MessageBox.Show( "The file '" + sanFile + "' could not be opened and the K2 System will not be loaded.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                                doc = null;
                            }
                        }
                        else
                        {
                            MessageBox.Show( "Configuration file for " + sanName + " was not found on the local system drive. Cannot retrieve SAN configuration.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                            // The entry is removed after the loop: SelectNodes may read its list
                            // as it goes, and a removed node would end it. The trimmed list is
                            // saved afterwards.
                            errorNodes.Add ( node );
                            resetConfigFile = true;
                        }
                    }
                }
                // Once the doc has been loaded, load and add the node.
                if ( doc != null )
                {
                    // Read Unique ID and verify match with configFile guid
                    XmlElement san = (XmlElement)doc.SelectSingleNode ( "/SAN" );
                    string sanFileGuid = san.GetAttribute( "UniqueId" );
                    // The id stored in the server or local file wins; the known-systems entry is
                    // updated to match and saved at the end.
                    if ( sanGuid != sanFileGuid )
                    {
                        MessageBox.Show( "Database files for " + sanName + " have a mismatching SAN Unique ID. " + Environment.NewLine + " Has this system been configured by another Control Point system?  Reassigning local unique ID.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        node.SetAttribute( "UniqueId", sanFileGuid );
                        resetConfigFile = true;
                    }

                    Nodes.Add( sanNode );
                    bool retVal = false;
                    // retVal true means Initialize changed something that has to be written back
                    // to the known-systems file.
                    sanNode.Initialize( doc, out retVal );
                    {
                        if ( retVal == true )
                        {
                            resetConfigFile = retVal;
                        }
                    }
                    if ( sanlock != null )
                    {
                        sanNode.sanDesc.SanLock = sanlock;
                    }
                    
                    sanNode.sanDesc.UserCredentials = userCredentials;
                }
            }

            foreach ( XmlElement node in errorNodes )
            {
                node.ParentNode.RemoveChild ( node );
            }
            // resave the config file if any reordering has been done
            if ( resetConfigFile == true )
            {
                // Written only when an entry was removed, an id was reassigned, or a node reported
                // a change.
                xmlSanConfigDoc.Save( utils.sanConfigFile );
            }

            wait.Close();
        }

        /// <summary>
        /// Clears/closes the currently loaded child form hosted by the app.
        /// </summary>
        public void CloseActivePage()
        {
            if ( currentForm != null )
            {
                currentForm.Close();        // closing the form clears toolbar and menu items
                // Remove it from the appform's list of children to ensure it doesn't come back when the app refreshes
                appForm.Controls.Remove ( currentForm );
            }
        }

        /// <summary>
        /// Reset menu and toolbar to base state.
        /// </summary>
        public void ResetMenuAndToolbar()
        {
            // Remove all menu commands except the Insert Control Point item
            appForm.ResetSANMenuItems();
            appForm.ResetDeviceMenuItems();

            // Clear the toolbar
            appForm.AppToolBar.Buttons.Clear();
            // Add the Create SAN command to the toolbar
            this.AddCreateSANBtn();
            this.AddConnectSANBtn();
        }

        private void SANTreeView_MouseUp(object sender, MouseEventArgs e)
        {
        }

        private void SANTreeView_MouseDown(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Get login and pw to try and acquire a lock on the selected machine
        /// Return true if lock is acquired, false if not
        /// </summary>
        /// <param name="server"></param>
        /// <param name="sanlock"></param>
        /// <returns></returns>
        private bool AcquireLock( string server, SANLock sanlock)
        {
            // Every failure shows its own message and returns false; exceptions never reach the
            // caller.
            bool gotLock = false;
            try
            {
                gotLock = sanlock.AcquireLock ( server, userCredentials );
            }
            catch ( System.Security.SecurityException )
            {
                MessageBox.Show( "You do not have sufficient privileges to configure the K2 system located on '" + server + "'. You must be logged in with an account that has administrator privileges on that server.", "Insufficient Privileges", MessageBoxButtons.OK, MessageBoxIcon.Warning );
            }
            catch ( ApplicationException appex )
            {
                // An ApplicationException carries the identity of the current lock holder in its
                // message.
                MessageBox.Show( "The K2 system is already being configured by '" + appex.Message + "'.", "In Use", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                log.Write("AcquireLock - " + appex.Message );
            }
            catch ( Exception serverEx )
            {
                log.Write("Couldn't acquire lock: " + serverEx.Message );
                MessageBox.Show( "The K2 '" + server + "' is not responding. This K2 system cannot be loaded. Check network connectivity to this device.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning );
            }

            return gotLock;
        }

        /// <summary>
        /// Attempts to acquire a configuration from the supplied server
        /// </summary>
        /// <param name="server">Hostname or IP address as a string</param>
        private void GetConfigurationFromServer( string server )
        {
            WaitDlg wait = new WaitDlg();
            wait.WaitText = "Retrieving configuration...";
            wait.Show();
            wait.Update();

            try
            {
                Type t = typeof( ISANServer );
                string URL = String.Format( "http://{0}:{1}/SANServer", server, MainForm.sanConfigPort );
                ISANServer isanserver = Activator.GetObject( t, URL ) as ISANServer;

                string sanData = string.Empty;
                if ( isanserver.GetSANConfigurationFile( ref sanData ) )
                {
                    XmlDocument sanConfigDoc = new XmlDocument();
                    sanConfigDoc.LoadXml( sanData );

                    XmlElement sanNode = (XmlElement)sanConfigDoc.SelectSingleNode ( "/SAN" );
                    string sanName = sanNode.GetAttribute( "Label" );
                    // Matching is case-insensitive on the Label attribute, so a system already in
                    // the tree is never added twice.
                    if ( VerifyUniqueSANName ( sanName ) )
                    {
                        string sanType = sanNode.GetAttribute( "SANType" );
                        string searchPath = string.Empty;

                        // if the san type is SNSFiS. It uses IsolatedMetadataFileSystemServerConfiguration for the isolated metadata server.
                        // KDS uses a mds metadata server.
                        if ( sanType.Equals ( SANTypeEnum.SiteDesign_SNFSiS.ToString() ) || sanType.Equals ( SANTypeEnum.SiteDesign_KDS.ToString() ) )
                        {
                            searchPath = string.Format ( "/SAN/Device[DeviceConfiguration/IsolatedMetadataFileSystemServerConfiguration/@FSServerPriority='0']" );
                        }
                        else
                        {
                            searchPath = string.Format ( "/SAN/Device[DeviceConfiguration/FileSystemServerConfiguration/@FSServerPriority='0']" );
                        }
                        XmlElement deviceElement = sanConfigDoc.SelectSingleNode( searchPath ) as XmlElement;
                        if ( deviceElement != null )
                        {
                            // The lock is taken on the primary server's Hostname rather than on
                            // the server that was queried, since the two may differ.
                            string hostname = deviceElement.Attributes.GetNamedItem( "Hostname" ).Value;
                            SANLock sanlock = null;

                            sanlock = new SANLock();
                            wait.WaitText = "Attempting to authenticate...";
                            // Returning here is still inside try, so finally closes the wait
                            // dialog.
                            if ( !AcquireLock( hostname, sanlock ) )
                            {
                                return;
                            }

                            SANNode node = new SANNode();
                            Nodes.Add( node );

                            bool retVal = false;
                            node.Initialize( sanConfigDoc, out retVal );
                            // The retrieved configuration is saved locally before the lock is
                            // attached, and the lock is kept so the user can go on editing.
                            node.SaveConfiguration( false );
                            if ( sanlock != null )
                            {
                                node.sanDesc.SanLock = sanlock;
                            }
                            node.sanDesc.UserCredentials = userCredentials;
                        }
                        else
                        {
                            MessageBox.Show( "Could not find a primary K2 Server in the configuration. Make sure that the K2 System you are connecting to has a configured primary file system server.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        }
                    }
                    else
                    {
                        MessageBox.Show( String.Format( "The K2 System named {0} already appears in the application UI. ", sanName ), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                    }
                }
                else
                {
                    MessageBox.Show( "Could not retrieve the configuration from the server. Check if there is network connectivity to the server. Configuration can be retrieved only if the server has been configured and has a functioning file system.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                }
            }
            catch ( System.Net.Sockets.SocketException sockEx )
            {
                MessageBox.Show( String.Format( "A connection error occuring while connecting to {0}. Verify the hostname or IP address and check network connectivity to the server.", server ), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                log.Write("GetConfigurationFromServer " + sockEx.Message);
            }
            catch ( System.Runtime.Remoting.RemotingException remEx )
            {
                MessageBox.Show( String.Format( "A remoting error occurred while connecting to {0}. Check that the K2 Config service is running on the server.", server ), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                log.Write("GetConfigurationFromServer " + remEx.Message);
            }
            catch ( Exception ex )
            {
                MessageBox.Show( "The server connection failed with the error '" + ex.Message + Environment.NewLine + "' If the name is correct, check the event log on the remote server.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                log.Write("GetConfigurationFromServer " + ex.Message);
            }
            finally
            {
                if ( wait != null )
                {
                    wait.Close();
                }
            }
        }

        public bool VerifyUniqueSANName ( string sanName )
        {
            foreach ( SANNode node in Nodes )
            {
                // Case-insensitive, so "K2Sys" and "k2sys" count as the same name.
                if ( String.Compare ( node.sanDesc.SANName, sanName, true ) == 0 )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Import an SD_SiteConfig file and create K2 systems based on the nodes in it
        /// </summary>
        /// <param name="fileName">SD_SiteConfig.xml file</param>
        public void ImportSiteConfig ( string fileName )
        {
            XmlDocument xmlSCDoc = new XmlDocument();
            try
            {
                xmlSCDoc.Load( fileName );

                // Create the xml name space manager
                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager( xmlSCDoc.NameTable );
                // Add the necessary namespaces to use in selection queries
                xmlnsManager.AddNamespace ( "SystemDescription", "urn:ProductFrame.IxmeZo.com:SystemDescription-1.0" );
                xmlnsManager.AddNamespace ( "Site", "urn:ProductFrame.IxmeZo.com:Site-1.0" );
                xmlnsManager.AddNamespace ( "Group", "urn:ProductFrame.IxmeZo.com:Group-1.0" );
                xmlnsManager.AddNamespace ( "Device", "urn:ProductFrame.IxmeZo.com:Device-1.0" );
                xmlnsManager.AddNamespace ( "PluginDataContainer", "urn:ProductFrame.IxmeZo.com:PluginDataContainer-1.0" );
                xmlnsManager.AddNamespace ( "RoleContainer", "urn:ProductFrame.IxmeZo.com:RoleContainer-1.0" );

                // Get the system sites and pass them out to be analyzed individually
                XmlNode rootNode = xmlSCDoc.DocumentElement;

                // Only top-level sites are selected here; sub-sites are reached by the recursion
                // in ProcessSite.
                XmlNodeList systemSiteNodeList = rootNode.SelectNodes ( "/SystemDescription:SystemDescription/SystemDescription:Sites/SystemDescription:Site", xmlnsManager );
                if ( systemSiteNodeList != null )
                {
                    foreach ( XmlNode sitesNode in systemSiteNodeList )
                    {
                        ProcessSite ( sitesNode, xmlnsManager );
                    }
                }
            }
            catch ( Exception ex )
            {
                MessageBox.Show( "The SiteConfig System Description file could not be imported.", "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                log.Write( "ImportSiteConfig :" + ex.Message );
            }
        }   // ImportSiteConfig

        /// <summary>
        /// Process a site node and all subsite nodes of the SC document
        /// </summary>
        /// <param name="siteNode">The node to process in the SC doc /SystemDescription/Sites/Site</param>
        /// <param name="xmlnsManager">XmlNamespaceManager for use with the XmlNode selections</param>
        private void ProcessSite ( XmlNode siteNode, XmlNamespaceManager xmlnsManager )
        {
            // Check to see if the node contains a K2Server as this is all we are interested in here.
            string sanName = siteNode.SelectSingleNode ( "Site:Name", xmlnsManager ).InnerText;
            // Both Name and Guid are required; if either is missing, SelectSingleNode returns
            // null, the exception escapes, and the import stops at the catch in ImportSiteConfig.
            string sanGuid = siteNode.SelectSingleNode ( "Site:Guid", xmlnsManager ).InnerText;
            // The // axis matches DeviceType elements at any depth under Groups, so nested groups
            // are included.
            string k2ServerXPath = string.Format( "Site:Groups//Device:DeviceType[@Id='{0}']", "K2Server" );
            string coreServicesServerXPath = string.Format( "Site:Groups//Device:DeviceType[@Id='{0}']", "StratusCoreServicesServer" );

            XmlNodeList k2ServerDevices = siteNode.SelectNodes( k2ServerXPath, xmlnsManager );
            XmlNodeList coreServicesServerList = siteNode.SelectNodes ( coreServicesServerXPath, xmlnsManager );
            ArrayList coreServerNodes = new ArrayList();
            
            // If there are any proxy storage clients, create must be done separately so the server isn't a client of a custom SAN
            if ( coreServicesServerList.Count != 0 )
            {   
                foreach ( XmlNode coreServicesServer in coreServicesServerList )
                {
                    // Save away the core services server for later checking to make sure it isn't a client of a san created here
                    // This ensures that K2 Config still works in non-K2iiS situations in site config
                    string devHostname = string.Empty;
                    // A missing Hostname leaves devHostname empty, giving a system named
                    // "ProxyStorage_" and an empty host entry in coreServerNodes.
                    XmlElement hostNameElement = (XmlElement)coreServicesServer.ParentNode.SelectSingleNode ( "Device:Hostname", xmlnsManager );
                    if ( hostNameElement != null )
                    {
                        devHostname = hostNameElement.InnerText;
                    }
                    // Just create a Dual LAN - Single Metadata_v2 SAN and call it ProxyStorage_<hostName>
                    XmlNodeList Roles = coreServicesServer.ParentNode.SelectNodes( "Device:RoleContainers/Device:RoleContainer/PluginDataContainer:TypeReference", xmlnsManager );

                    bool bSnfsServer = false;
                    if ( Roles.Count != 0 )
                    {
                        foreach ( XmlNode Role in Roles )
                        {
                            string roleId = ((XmlElement)Role).GetAttribute( "Id" );
                            if ( roleId == SiteConfigRoleTypeIds.SNFSServer.ToString() )
                            {
                                bSnfsServer = true;
                            }
                        }
                    }

                    if ( bSnfsServer )
                    {
                        coreServerNodes.Add ( devHostname );
                        ArrayList roleList = new ArrayList();
                        // A new Guid is generated because the site file supplies no id for the
                        // proxy system; it is non-redundant and not live production.
                        SANDescriptor newSANDesc = CreateNewSAN ( "ProxyStorage_" + devHostname, Guid.NewGuid().ToString(), false, CreateSANPg1.TYPE_PROXY_STORAGE, false );
                        AddDevice ( ref newSANDesc, devHostname, DeviceTypeEnum.STRATUSServer, roleList );

                        newSANDesc.SaveSanConfig( false );
                        SANNode node = new SANNode();
                        Nodes.Add( node );
                        node.Initialize ( newSANDesc );
                        node.sanDesc.UserCredentials = userCredentials;
                    }
                }
            }

            // Create a new SANDescriptor node and add it to the tve. Checking added to prevent
            // unnamed SAN containers from just containing a shared web browsing device.
            if ( k2ServerDevices.Count != 0 && VerifyUniqueSANName ( sanName ) )
            {
                // popup the dialog to get the san type
                GetSANTypeDlg getSANTypeDlg = new GetSANTypeDlg();
                getSANTypeDlg.SANName = sanName;
                getSANTypeDlg.ShowDialog();

                bool isRedundant = true;// true by default                
                string sanType = string.Empty;

                // Cancelling the type dialog skips this site's system, but its sub-sites are still
                // processed.
                if ( getSANTypeDlg.DialogResult == DialogResult.OK )
                {
                    isRedundant = getSANTypeDlg.Redundant;
                    sanType = getSANTypeDlg.SANType;

                    SANDescriptor newSANDesc = CreateNewSAN ( sanName, sanGuid, isRedundant, sanType, getSANTypeDlg.LiveProduction );

                    string anyDeviceXPath = "Site:Groups//Group:Device";
                    XmlNodeList anyDeviceList = siteNode.SelectNodes( anyDeviceXPath, xmlnsManager );
                    if ( anyDeviceList.Count != 0 )
                    {
                        // For each device node in the site update add it in the descriptor
                        foreach ( XmlNode deviceNode in anyDeviceList )
                        {
                            // Get the hostname
                            string hostname = string.Empty;
                            XmlElement deviceHostnameNode = (XmlElement)deviceNode.SelectSingleNode ( "Device:Hostname", xmlnsManager );
                            if ( deviceHostnameNode != null )
                            {
                                hostname = deviceHostnameNode.InnerText;
                            }
                            // Get the device type
                            string typeId = string.Empty;
                            XmlElement deviceTypeNode = (XmlElement)deviceNode.SelectSingleNode ( "Device:DeviceType", xmlnsManager );
                            if ( deviceTypeNode != null )
                            {
                                typeId = deviceTypeNode.GetAttribute( "Id" );
                            }
                            DeviceTypeEnum devType;
                            bool isValidDevice = false;

                            // Device types with no mapping are accepted only when they carry the
                            // NonK2iSCSIClient role, and then they are added as GenericClient;
                            // otherwise the device is skipped.
                            if ( GetDeviceTypeFromSiteConfigType ( typeId, out devType ) == false )
                            {
                                // See if it is a manual client type
                                string manualClientXPath = string.Format( "Device:RoleContainers/Device:RoleContainer/PluginDataContainer:TypeReference[@Id='{0}']", "NonK2iSCSIClient" );
                                if ( deviceNode.SelectSingleNode( manualClientXPath, xmlnsManager ) != null )
                                {
                                    devType = DeviceTypeEnum.GenericClient;
                                    isValidDevice = true;
                                }
                            }
                            else
                            {
                                isValidDevice = true;
                            }

                            ArrayList roleList = new ArrayList();

                            // Evaluated per device, but it depends only on the system type chosen
                            // in the dialog, so it is the same for every device in this site.
                            bool isAlwaysOnCustomSystem = newSANDesc.SANType.Equals(SANTypeEnum.SiteDesign_KDS.ToString(), StringComparison.OrdinalIgnoreCase);
                            bool isCommonServicesServer = false;
                            bool isSNFSOnlySystem = false;

                            if ( isValidDevice == true )
                            {
                                // Roles are only gathered for media and custom SAN servers; every
                                // other device type is added with an empty role list.
                                if ( devType == DeviceTypeEnum.K2Server || devType == DeviceTypeEnum.STRATUSServer )
                                {
                                    // Only look for valid roles for K2 media servers and k2 app servers
                                    XmlNodeList roleNodes = deviceNode.SelectNodes( "Device:RoleContainers/Device:RoleContainer/PluginDataContainer:TypeReference", xmlnsManager );
                                    if ( roleNodes.Count != 0 )
                                    {
                                        foreach ( XmlNode roleNode in roleNodes )
                                        {
                                            RoleTypeEnum roleType;
                                            string roleId = ((XmlElement)roleNode).GetAttribute( "Id" );

                                            // A custom SAN server carrying StratusCommonServices
                                            // marks the device as a core services server, which
                                            // later excludes it from the imported system.
                                            if(devType == DeviceTypeEnum.STRATUSServer && roleId.Equals ( "StratusCommonServices", StringComparison.InvariantCultureIgnoreCase ) )
                                            {
                                                // StratusCommonServices role indicates a core services (proxy storage device) which there no longer should be any of
                                                isCommonServicesServer = true;
                                                // Breaking here stops role collection for this
                                                // device; roles listed after StratusCommonServices
                                                // are never read, and the device is later treated as
                                                // a bad design.
                                                break;
                                            }

                                            // An SNFSClient role makes a custom SAN server
                                            // acceptable even when the system is not
                                            // SiteDesign_KDS, unless one of the exclusions above
                                            // also applies.
                                            if ( devType == DeviceTypeEnum.STRATUSServer && roleId.Equals ( "SNFSClient", StringComparison.InvariantCultureIgnoreCase ) )
                                            {
                                                // Special case for FIS server that is a client of a Proxy Storage (CustomSAN) installation as opposed to being part of
                                                // the custom SAN. Don't add it as part of the SAN in this case since it is an SNFS system being converted and
                                                // it is a client of a different SAN
                                                isSNFSOnlySystem = true;
                                            }

                                            // Role ids with no mapping are dropped silently, but
                                            // the device itself is still added.
                                            if ( GetRoleTypeFromSiteConfigType( roleId, out roleType ) == true )
                                            {
                                                roleList.Add( roleType );
                                            }
                                        }
                                    }
                                }
                            }

                            bool badDesign = false;
                            bool serverIsClientOfCoreServices = false;
                            if (isValidDevice && devType == DeviceTypeEnum.STRATUSServer)
                            {
                                // check that core services is listed before the client in the site config doc, otherwise, this is a bad app server 
                                foreach ( string csName in coreServerNodes )
                                {
                                    if ( csName.Equals ( hostname, StringComparison.InvariantCultureIgnoreCase ) )
                                    {
                                        serverIsClientOfCoreServices = true;
                                        break;
                                    }
                                }

                                // && binds tighter than | and ||, so this reads
                                // (serverIsClientOfCoreServices | isCommonServicesServer) ||
                                // (!isAlwaysOnCustomSystem && !isSNFSOnlySystem); a custom SAN
                                // server is kept only when none of the first two hold and the
                                // system is SiteDesign_KDS or the device has an SNFSClient role.
                                if ( serverIsClientOfCoreServices | isCommonServicesServer || !isAlwaysOnCustomSystem && !isSNFSOnlySystem )
                                {
                                    badDesign = true;
                                }
                            }

                            if ( isValidDevice && (badDesign == false))
                            {
                                AddDevice ( ref newSANDesc, hostname, devType, roleList );
                            }
                        }
                    }

                    newSANDesc.SaveSanConfig( false );
                    SANNode node = new SANNode();
                    Nodes.Add( node );
                    node.Initialize ( newSANDesc );
                    node.sanDesc.UserCredentials = userCredentials;
                }
                getSANTypeDlg.Dispose();
            }

            // Search for and process sub sites
            XmlNodeList subSites = siteNode.SelectNodes ( "Site:Sites/Site:Site", xmlnsManager );
            if ( subSites.Count != 0 )
            {
                foreach ( XmlNode site in subSites )
                {
                    ProcessSite ( site, xmlnsManager );
                }
            }
        }

        private SANDescriptor CreateNewSAN(string sanName, string sanGuid, bool isRedundant, string sanType, bool isLiveProd)
        {
            SANDescriptor newSANDesc = new SANDescriptor();
            newSANDesc.UniqueId = sanGuid;
            newSANDesc.SANName = sanName;
            newSANDesc.CustomSANType = string.Empty;
            newSANDesc.IsLiveProduction = isLiveProd;
            // Every new system starts with multicast IP base 192 and port base 31820, and both are
            // written into the SAN element below.
            newSANDesc.IPBase = 192u;
            newSANDesc.PortBase = 31820u;

            // A sanType matching none of the TYPE constants leaves SANType unset, so the SANType
            // attribute is written from whatever default the descriptor holds.
            if ( sanType == CreateSANPg1.TYPE_LEVEL1 )
            {
                newSANDesc.SANType = SANTypeEnum.SNFS.ToString();
            }
            else if ( sanType == CreateSANPg1.TYPE_LEVEL2 )
            {
                newSANDesc.SANType = SANTypeEnum.IFS.ToString();
            }
            else if ( sanType == CreateSANPg1.TYPE_LEVEL3 )
            {
                newSANDesc.SANType = SANTypeEnum.LAN.ToString();
            }

            // It requires seperate custom SAN type for configuration file.
            // Otherwise, the configuration file is messed up. 
            else if ( sanType == CreateSANPg1.TYPE_LEVEL10 || sanType == CreateSANPg1.TYPE_LEVEL20 || sanType == CreateSANPg1.TYPE_LEVEL30 )
            {
                newSANDesc.SANType = SANTypeEnum.CustomSAN.ToString();
                newSANDesc.CustomSANType = sanType;
            }
            else if ( sanType == CreateSANPg1.TYPE_CUSTOM_ONLINE )
            {
                newSANDesc.SANType = SANTypeEnum.CustomSAN.ToString();
            }
            else if ( sanType == CreateSANPg1.TYPE_NEARLINE )
            {
                newSANDesc.SANType = SANTypeEnum.IAM.ToString();
            }

            else if ( sanType == CreateSANPg1.TYPE_GLIDE_PATH  )
            {
                newSANDesc.SANType = SANTypeEnum.SiteDesign_GlidePath.ToString();
            }
            else if ( sanType == CreateSANPg1.TYPE_ISOLATED_METADATA )
            {
                newSANDesc.SANType = SANTypeEnum.SiteDesign_SNFSiS.ToString();
            }
            else if ( sanType == CreateSANPg1.TYPE_PROXY_STORAGE )
            {
                newSANDesc.SANType = SANTypeEnum.SiteDesign_CustomSAN.ToString();
            }
            else if ( sanType == CreateSANPg1.TYPE_ALWAYS_ON )
            {
                newSANDesc.SANType = SANTypeEnum.SiteDesign_KDS.ToString();
            }

            newSANDesc.Redundant = isRedundant;

            // Create the XML doc
            XmlDocument doc = new XmlDocument();
            // The declaration node is created but never appended, so the document has no XML
            // declaration.
            doc.CreateXmlDeclaration ( "1.0", null, null );

            XmlElement sanRootNode = doc.CreateElement ( "SAN" );

            XmlAttribute sanTypeAttribute = doc.CreateAttribute ( "SANType" );
            XmlAttribute isRedundantAttribute = doc.CreateAttribute ( "IsRedundant" );
            XmlAttribute labelAttribute = doc.CreateAttribute ( "Label" );
            XmlAttribute customSANAttribute = doc.CreateAttribute ( "CustomSANType" );
            XmlAttribute uniqueIdAttribute = doc.CreateAttribute ( "UniqueId" );
            XmlAttribute liveProductionAttribute = doc.CreateAttribute ( "LiveProduction" );
            XmlAttribute multicastIPBaseAttribute = doc.CreateAttribute ( "MulticastIPBase" );
            XmlAttribute multicastPortBaseAttribute = doc.CreateAttribute ( "MulticastPortBase" );

            sanTypeAttribute.Value = newSANDesc.SANType;
            isRedundantAttribute.Value = newSANDesc.Redundant.ToString();

            labelAttribute.Value = newSANDesc.SANName;

            customSANAttribute.Value = newSANDesc.CustomSANType;
            uniqueIdAttribute.Value = newSANDesc.UniqueId;
            liveProductionAttribute.Value = newSANDesc.IsLiveProduction.ToString();
            multicastIPBaseAttribute.Value = newSANDesc.IPBase.ToString();
            multicastPortBaseAttribute.Value = newSANDesc.PortBase.ToString();

            sanRootNode.Attributes.SetNamedItem ( sanTypeAttribute );
            sanRootNode.Attributes.SetNamedItem ( isRedundantAttribute );
            sanRootNode.Attributes.SetNamedItem ( labelAttribute );
            sanRootNode.Attributes.SetNamedItem ( customSANAttribute );
            sanRootNode.Attributes.SetNamedItem ( uniqueIdAttribute );
            sanRootNode.Attributes.SetNamedItem ( liveProductionAttribute );
            sanRootNode.Attributes.SetNamedItem ( multicastIPBaseAttribute );
            sanRootNode.Attributes.SetNamedItem ( multicastPortBaseAttribute );
            doc.AppendChild( sanRootNode );
            newSANDesc.SANConfigXmlDoc = doc;

            return newSANDesc;
        }   // CreateNewSAN

        /// <summary>
        /// Get a device type enum from its SetupConfig type xml string.
        /// </summary>
        /// <param name="deviceTypeId">SiteConfig device type id</param>
        /// <param name="devType">Device type enum that is equal-ish to SiteConfig device type id</param>
        /// <returns>True if the incoming device type id is valid, false if not</returns>
        private bool GetDeviceTypeFromSiteConfigType (string deviceTypeId, out DeviceTypeEnum devType)
        {
            bool retVal = true;
            // devType defaults to K2Server so the out parameter is always assigned; callers should
            // only use it when the method returns true.
            devType = DeviceTypeEnum.K2Server;
            if ( deviceTypeId == SiteConfigDeviceTypeIds.K2Server.ToString() )
            {
                devType = DeviceTypeEnum.K2Server;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.GigESwitch.ToString() || deviceTypeId == SiteConfigDeviceTypeIds.CiscoGigESwitch.ToString() || deviceTypeId == SiteConfigDeviceTypeIds.HPEthernetSwitch.ToString() )
            {
                devType = DeviceTypeEnum.EthernetSwitch;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.K2Client.ToString() )
            {
                devType = DeviceTypeEnum.MediaClient;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.FCSwitch.ToString() )
            {
                devType = DeviceTypeEnum.FibreChannelSwitch;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.AuroraEdit.ToString() || deviceTypeId == SiteConfigDeviceTypeIds.GenericDevice.ToString() || deviceTypeId == SiteConfigDeviceTypeIds.EdiusEditStation.ToString() )
            {
                devType = DeviceTypeEnum.GenericClient;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.K2Appliance.ToString() )
            {
                devType = DeviceTypeEnum.K2Appliance;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.K2SummitSanClient.ToString() )
            {
                devType = DeviceTypeEnum.SummitSCSIClient;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.MacClient.ToString() )
            {
                devType = DeviceTypeEnum.MacClient;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.StratusCoreServicesServer.ToString() )
            {
                devType = DeviceTypeEnum.STRATUSServer;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.StratusIOAppliance.ToString() )
            {
                devType = DeviceTypeEnum.GVIOClient;
            }
            else if ( deviceTypeId == SiteConfigDeviceTypeIds.GVIOSharedStorageClient.ToString() )
            {
                devType = DeviceTypeEnum.GVIOClient;
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }   // GetDeviceTypeFromSiteConfigType

        /// <summary>
        /// Get the role type enum from its SetupConfig string version.
        /// </summary>
        /// <param name="roleId">SiteConfig role type id</param>
        /// <param name="roleType">Role type enum</param>
        /// <returns>True if the incoming role type id is valid, false if not</returns>
        private bool GetRoleTypeFromSiteConfigType(string roleId, out RoleTypeEnum roleType)
        {
            bool retVal = true;

            // The default is only there to assign the out parameter; it is meaningful only when
            // the method returns true.
            roleType = RoleTypeEnum.SNFSWritableClient;
            if ( roleId == SiteConfigRoleTypeIds.K2DbServer.ToString() )
            {
                roleType = RoleTypeEnum.K2Db;
            }
            else if ( roleId == SiteConfigRoleTypeIds.K2FTPServer.ToString() )
            {
                roleType = RoleTypeEnum.K2Ftp;
            }
            else if ( roleId == SiteConfigRoleTypeIds.K2iSCSIBridge.ToString() )
            {
                roleType = RoleTypeEnum.K2iSCSIBridge;
            }
            else if ( roleId == SiteConfigRoleTypeIds.SNFSServer.ToString() )
            {
                // The SNFSServer role maps to SNFSWritableClient.
                roleType = RoleTypeEnum.SNFSWritableClient;
            }
            else if ( roleId == SiteConfigRoleTypeIds.ProxyHttpServer.ToString() )
            {
                roleType = RoleTypeEnum.SiteDesign_ProxyHttp;
            }
            else if ( roleId == SiteConfigRoleTypeIds.SNFSLanGateway.ToString() )
            {
                roleType = RoleTypeEnum.SiteDesign_SNFSENetGateway;
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }   // GetRoleTypeFromSiteConfigType

        /// <summary>
        /// Adds a device to the proper places in the SC document.
        /// </summary>
        /// <param name="sanDesc">The SC document as a XML DOC</param>
        /// <param name="hostname">Device hostname</param>
        /// <param name="devType">The type of device being added</param>
        private void AddDevice ( ref SANDescriptor sanDesc, string hostname, DeviceTypeEnum devType, ArrayList roles)
        {
            XmlElement sanNode = (XmlElement)sanDesc.SANConfigXmlDoc.SelectSingleNode ( "/SAN");

            XmlElement deviceNode = sanDesc.SANConfigXmlDoc.CreateElement ( "Device" );
            XmlAttribute deviceTypeAttribute = sanDesc.SANConfigXmlDoc.CreateAttribute ( "DeviceType" );
            XmlAttribute hostnameAttribute = sanDesc.SANConfigXmlDoc.CreateAttribute ( "Hostname" );
            deviceTypeAttribute.Value = devType.ToString();
            hostnameAttribute.Value = hostname;
            deviceNode.Attributes.SetNamedItem( deviceTypeAttribute );
            deviceNode.Attributes.SetNamedItem( hostnameAttribute );

            // Add the roles
            if ( roles.Count != 0 )
            {
                XmlElement rolesNode = sanDesc.SANConfigXmlDoc.CreateElement ( "Roles" );
                foreach ( RoleTypeEnum role in roles )
                {
                    XmlElement roleNode = sanDesc.SANConfigXmlDoc.CreateElement ( "Role" );
                    XmlAttribute roleTypeAttribute = sanDesc.SANConfigXmlDoc.CreateAttribute ( "RoleType" );
                    roleTypeAttribute.Value = role.ToString();
                    roleNode.Attributes.SetNamedItem( roleTypeAttribute );
                    rolesNode.AppendChild( roleNode );
                }
                deviceNode.AppendChild( rolesNode );
            }
            sanNode.AppendChild( deviceNode );
        }   // AddDevice
    }
}
