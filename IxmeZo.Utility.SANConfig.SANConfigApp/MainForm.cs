/*
 * Main window of the K2 system configuration tool and the program's entry point. A static
 * constructor registers an HTTP client remoting channel once per process, before any form exists.
 * The instance constructor keeps the login and server arguments, and on Load the tree view is
 * initialized with the form itself. The public members expose the toolbar, the login values and
 * the K2 System and Device menus. The toolbar buttons and the File menu only forward to the tree
 * view.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// The main window: the tree of K2 systems on the left, the selected node's page on the right,
    /// the node's commands in the menus and on the toolbar. Arguments: -u user -p password
    /// -d domain (encrypted, as CryptoUtility makes them) to log in without asking, and -s server to
    /// retrieve that server's system at start.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Read from the sanConfigPort app setting, or 8090 when the setting is absent. A
        /// non-numeric setting makes Int32.Parse fail when the type is first used.
        /// </summary>
        public static int sanConfigPort = Int32.Parse(ConfigurationManager.AppSettings["sanConfigPort"] ?? "8090");

        /// <summary>
        /// The K2 nodes are called over HTTP with the binary formatter, with no proxy between.
        /// </summary>
        static MainForm()
        {
            IDictionary properties = new Hashtable();
            properties["proxyName"] = null;
            properties["proxyPort"] = -1;
            BinaryClientFormatterSinkProvider formatter = new BinaryClientFormatterSinkProvider();
            // The binary formatter sink is followed by ResponseBufferSinkProvider in the client
            // sink chain.
            formatter.Next = new IxmeZo.Utility.SANConfig.CommonLib.ResponseBufferSinkProvider();
            ChannelServices.RegisterChannel(new HttpClientChannel(properties, formatter), false);
        }

        private SANTreeView sanTreeView;
        private ToolBar appToolBar;
        private MainMenu mainMenu;
        private MenuItem fileMenu;
        private MenuItem sanMenu;
        private MenuItem deviceMenu;
        private string user = string.Empty;
        private string password = string.Empty;
        private string domain = string.Empty;
        private string primaryServer = string.Empty;

        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new MainForm(args));
        }

        public MainForm(string[] args)
        {
            // Arguments are read as flag and value pairs. A last flag with no value is ignored, an
            // unknown flag skips its value, and a repeated flag keeps the last value. A lone token
            // shifts the pairing: "-v -u a" reads "-v -u" as a pair and then "a" alone, so no user
            // is set.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "-u": user = args[i + 1]; break;
                    case "-p": password = args[i + 1]; break;
                    case "-d": domain = args[i + 1]; break;
                    case "-s": primaryServer = args[i + 1]; break;
                }
            }
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.sanTreeView = new SANTreeView();
            this.appToolBar = new ToolBar();
            this.mainMenu = new MainMenu();
            this.fileMenu = new MenuItem("&File");
            this.sanMenu = new MenuItem("&K2 System");
            this.deviceMenu = new MenuItem("&Device");
            this.SuspendLayout();
            // 
            // fileMenu
            // 
            this.fileMenu.MenuItems.Add(new MenuItem("&Save", new EventHandler(this.saveMenu_Click)));
            this.fileMenu.MenuItems.Add(new MenuItem("&Import SiteConfig...", new EventHandler(this.importMenu_Click)));
            this.fileMenu.MenuItems.Add(new MenuItem("E&xit", new EventHandler(this.exitMenu_Click)));
            this.mainMenu.MenuItems.AddRange(new MenuItem[] { this.fileMenu, this.sanMenu, this.deviceMenu });
            // 
            // appToolBar
            // 
            this.appToolBar.Appearance = ToolBarAppearance.Flat;
            this.appToolBar.ShowToolTips = true;
            this.appToolBar.TextAlign = ToolBarTextAlign.Right;
            this.appToolBar.ButtonClick += new ToolBarButtonClickEventHandler(this.appToolBar_ButtonClick);
            // 
            // sanTreeView
            // 
            this.sanTreeView.Dock = DockStyle.Left;
            this.sanTreeView.Width = 240;
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(820, 520);
            this.Controls.Add(this.sanTreeView);
            this.Controls.Add(this.appToolBar);
            this.Menu = this.mainMenu;
            this.Text = "K2 System Configuration";
            this.Load += new EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }

        public ToolBar AppToolBar
        {
            get { return appToolBar; }
        }

        public string User
        {
            get { return user; }
        }

        public string Password
        {
            get { return password; }
        }

        public string Domain
        {
            get { return domain; }
        }

        public string PrimaryServer
        {
            get { return primaryServer; }
        }

        public void AddSANMenuItem(MenuItem item)
        {
            sanMenu.MenuItems.Add(item);
        }

        public void AddDeviceMenuItem(MenuItem item)
        {
            deviceMenu.MenuItems.Add(item);
        }

        public void ResetSANMenuItems()
        {
            sanMenu.MenuItems.Clear();
        }

        public void ResetDeviceMenuItems()
        {
            deviceMenu.MenuItems.Clear();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Runs before the window is first shown. The tree view gets this form, so it can reach
            // the menus, the toolbar and the login values.
            sanTreeView.Initialize(this);
        }

        /// <summary>
        /// A button's Tag must hold a SANTreeNodeCommand.CommandMethodDelegate, which is called
        /// with no arguments. Any other Tag makes the cast throw.
        /// </summary>
        private void appToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            ((SANTreeNodeCommand.CommandMethodDelegate)e.Button.Tag)();
        }

        private void saveMenu_Click(object sender, EventArgs e)
        {
            sanTreeView.SaveSANConfiguration();
        }

        private void importMenu_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "SiteConfig system description (*.xml)|*.xml";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Only a confirmed file is passed on; Cancel does nothing.
                sanTreeView.ImportSiteConfig(dlg.FileName);
            }
        }

        private void exitMenu_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
