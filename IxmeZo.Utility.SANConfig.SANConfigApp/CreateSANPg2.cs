/*
 * Implements the second page of the new-K2-system wizard, where the user builds a list of devices
 * for the SAN and the page writes that list into the SAN configuration XML. OnSetActive takes the
 * SAN descriptor from the wizard, fills the right-hand list from the /SAN/Device elements and
 * recounts each device type. The Select and Remove buttons then move entries into and out of that
 * list and adjust the same counters, while the two selection handlers enable or disable those
 * buttons according to the SAN type. OnWizardNext checks the counters through
 * ValidateConfiguration, rewrites the Device elements from the list through the node-adding
 * helpers, and hands the descriptor back to the wizard. OnSetActive must run before any other
 * handler, because they all read sanDesc and sanCfgXml.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
	/// <summary>
	/// Summary description for CreateSANPg2.
	/// </summary>
	public class CreateSANPg2 : WizardPage
	{
		/// <summary>
		/// Both are loaded in OnSetActive and used by every other handler, so the page must be
		/// activated before any button or list event can run.
		/// </summary>
		SANDescriptor sanDesc;
		XmlDocument sanCfgXml;
		/// <summary>
		/// Per-type counts of the entries in the assigned list. OnSetActive recounts them from the
		/// XML, and the Select and Remove handlers adjust them afterwards.
		/// </summary>
		int svrCount;
		int switchCount;
		int genericClientCount;
		int k2ApplianceCount;
		int mxCount;
		int fcSwitchCount;
		int summitCount;
		int macClientCount;
		int stratusServerCount;
        int GVIOClientCount;
		/// <summary>
		/// These display strings are also the keys. The type list is built from them, and every
		/// handler decides what a list entry is by comparing its Text with one of them, so changing
		/// a value changes the shown label and the matching together.
		/// </summary>
		const string SANSERVER = "K2 Media Server";
		const string ETHERNETSWITCH = "Ethernet Switch";
		const string GENERICCLIENT = "Generic Client";
		const string MX = "K2 Media Client";
		const string FCSWITCH = "Fibre Channel Switch";
		const string K2APPLIANCE = "K2 Appliance";
		const string K2SUMMIT = "K2 Summit Client";
		const string MACCLIENT = "Mac Client";
		const string STRATUS_SERVER = "STRATUS Server";
		const string STRATUS_IO_APPLIANCE = "STRATUS GV I/O";
        const string GVIOCLIENT = "GV I/O Client";
		#region Constructor
		/// <summary>
		/// Construct an instance of a wizard page representing the K2 system generation
		/// total configuration page.
		/// </summary>
		public CreateSANPg2()
		{
			// Builds the controls only; the SAN-specific text and the assigned devices are filled
			// in later by OnSetActive.
			InitializeComponent();
		}
		#endregion

		#region destructor
		/// <summary>
		/// Releases the designer's component container, which owns the image list, only on explicit
		/// disposal; the base cleanup always runs.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Visual Component Definitions
		private System.Windows.Forms.ImageList deviceimageList;
		private System.Windows.Forms.Button selectDevice;
		private System.Windows.Forms.Button removeDevice;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label sanLabel;
		private System.Windows.Forms.ListView typeslistView;
		private System.Windows.Forms.ListView assignedlistView;
		private System.Windows.Forms.Label instructionText;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.ComponentModel.IContainer components;


		/// <summary>
		/// Designer layout. The second argument of each ListViewItem is an index into
		/// deviceimageList: 0 for both server kinds, 1 for the Ethernet switch, 2 for generic
		/// clients, appliances and GV I/O, 3 for media and Summit clients, 4 for the FC switch and
		/// 5 for Mac. OnSetActive and selectDevice_Click reuse the same indices, so the two lists
		/// show matching icons.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateSANPg2));
			System.Windows.Forms.ListViewItem listViewItem10 = new System.Windows.Forms.ListViewItem(SANSERVER, 0);
			System.Windows.Forms.ListViewItem listViewItem11 = new System.Windows.Forms.ListViewItem(ETHERNETSWITCH, 1);
			System.Windows.Forms.ListViewItem listViewItem12 = new System.Windows.Forms.ListViewItem(MX, 3);
			System.Windows.Forms.ListViewItem listViewItem13 = new System.Windows.Forms.ListViewItem(K2SUMMIT, 3);
			System.Windows.Forms.ListViewItem listViewItem14 = new System.Windows.Forms.ListViewItem(GENERICCLIENT, 2);
			System.Windows.Forms.ListViewItem listViewItem15 = new System.Windows.Forms.ListViewItem(FCSWITCH, 4);
			System.Windows.Forms.ListViewItem listViewItem16 = new System.Windows.Forms.ListViewItem(K2APPLIANCE, 2);
			System.Windows.Forms.ListViewItem listViewItem17 = new System.Windows.Forms.ListViewItem(MACCLIENT, 5);
			System.Windows.Forms.ListViewItem listViewItem18 = new System.Windows.Forms.ListViewItem(STRATUS_SERVER, 0);
            System.Windows.Forms.ListViewItem listViewItem19 = new System.Windows.Forms.ListViewItem(GVIOCLIENT, 2);
			this.deviceimageList = new System.Windows.Forms.ImageList(this.components);
			this.typeslistView = new System.Windows.Forms.ListView();
			this.assignedlistView = new System.Windows.Forms.ListView();
			this.selectDevice = new System.Windows.Forms.Button();
			this.removeDevice = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.sanLabel = new System.Windows.Forms.Label();
			this.instructionText = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// deviceimageList
			// 
			this.deviceimageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("deviceimageList.ImageStream")));
			this.deviceimageList.TransparentColor = System.Drawing.Color.Transparent;
			this.deviceimageList.Images.SetKeyName(0, "");
			this.deviceimageList.Images.SetKeyName(1, "");
			this.deviceimageList.Images.SetKeyName(2, "");
			this.deviceimageList.Images.SetKeyName(3, "");
			this.deviceimageList.Images.SetKeyName(4, "");
			this.deviceimageList.Images.SetKeyName(5, "");
			// 
			// typeslistView
			// 
			this.typeslistView.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.typeslistView.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left;
			this.typeslistView.HideSelection = false;
			this.typeslistView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
																						  listViewItem10,
																						  listViewItem11,
																						  listViewItem12,
																						  listViewItem13,
																						  listViewItem14,
																						  listViewItem15,
																						  listViewItem16,
																						  listViewItem17,
																						  listViewItem18,
                                                                                          listViewItem19});
			this.typeslistView.Location = new System.Drawing.Point(9, 91);
			this.typeslistView.MultiSelect = false;
			this.typeslistView.Name = "typeslistView";
			this.typeslistView.Size = new System.Drawing.Size(200, 214);
			this.typeslistView.SmallImageList = this.deviceimageList;
			this.typeslistView.TabIndex = 0;
			this.typeslistView.UseCompatibleStateImageBehavior = false;
			this.typeslistView.View = System.Windows.Forms.View.List;
			this.typeslistView.SelectedIndexChanged += new System.EventHandler(this.typeslistView_SelectedIndexChanged);
			this.typeslistView.DoubleClick += new System.EventHandler(this.selectDevice_Click);
			// 
			// assignedlistView
			// 
			this.assignedlistView.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left;
			this.assignedlistView.HideSelection = false;
			this.assignedlistView.Location = new System.Drawing.Point(346, 91);
			this.assignedlistView.MultiSelect = false;
			this.assignedlistView.Name = "assignedlistView";
			this.assignedlistView.Size = new System.Drawing.Size(200, 214);
			this.assignedlistView.SmallImageList = this.deviceimageList;
			this.assignedlistView.TabIndex = 1;
			this.assignedlistView.UseCompatibleStateImageBehavior = false;
			this.assignedlistView.View = System.Windows.Forms.View.List;
			this.assignedlistView.SelectedIndexChanged += new System.EventHandler(this.assignedlistView_SelectedIndexChanged);
			this.assignedlistView.DoubleClick += new System.EventHandler(this.removeDevice_Click);
			// 
			// selectDevice
			// 
			this.selectDevice.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.selectDevice.Location = new System.Drawing.Point(242, 101);
			this.selectDevice.Name = "selectDevice";
			this.selectDevice.Size = new System.Drawing.Size(75, 23);
			this.selectDevice.TabIndex = 2;
			this.selectDevice.Text = "Select -->";
			this.selectDevice.Click += new System.EventHandler(this.selectDevice_Click);
			// 
			// removeDevice
			// 
			this.removeDevice.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.removeDevice.Location = new System.Drawing.Point(242, 143);
			this.removeDevice.Name = "removeDevice";
			this.removeDevice.Size = new System.Drawing.Size(75, 23);
			this.removeDevice.TabIndex = 3;
			this.removeDevice.Text = "<-- Remove";
			this.removeDevice.Click += new System.EventHandler(this.removeDevice_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Available device types";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(348, 72);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 16);
			this.label2.TabIndex = 5;
			this.label2.Text = "Number of devices";
			// 
			// sanLabel
			// 
			this.sanLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sanLabel.Location = new System.Drawing.Point(24, 8);
			this.sanLabel.Name = "sanLabel";
			this.sanLabel.Size = new System.Drawing.Size(128, 23);
			this.sanLabel.TabIndex = 6;
			this.sanLabel.Text = "<SAN Name>";
			// 
			// instructionText
			// 
			this.instructionText.BackColor = System.Drawing.SystemColors.Control;
			this.instructionText.Location = new System.Drawing.Point(16, 28);
			this.instructionText.Name = "instructionText";
			this.instructionText.Size = new System.Drawing.Size(512, 40);
			this.instructionText.TabIndex = 7;
			this.instructionText.Text = "Define the number of devices on this K2 system by selecting the appropriate devic" +
				"e type and clicking the \"Select\" button. ";
			this.instructionText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.groupBox1.Controls.Add(this.instructionText);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.typeslistView);
			this.groupBox1.Controls.Add(this.removeDevice);
			this.groupBox1.Controls.Add(this.assignedlistView);
			this.groupBox1.Controls.Add(this.selectDevice);
			this.groupBox1.Location = new System.Drawing.Point(8, 32);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(561, 311);
			this.groupBox1.TabIndex = 8;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Device Assignment";
			// 
			// CreateSANPg2
			// 
			this.Controls.Add(this.sanLabel);
			this.Controls.Add(this.groupBox1);
			this.Name = "CreateSANPg2";
			this.Size = new System.Drawing.Size(577, 407);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		#region SetActive behavior
		/// <summary>
		/// When making the page active, set the appropriate wizard buttons
		/// and load the devices already held by the SAN descriptor.
		/// </summary>
		protected internal override bool OnSetActive()
		{
			// Stops here if the base page refuses activation, leaving the fields and lists as they
			// were.
			if(!base.OnSetActive())
				return false;

			// for this page enable Back and Next
			Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Next );
			Wizard.Text = "New K2 system - Page 2";
			//get the SAN descriptor
			sanDesc = Wizard.GetSANConfig();
			sanLabel.Text = sanDesc.SANName;
			// The page edits this XmlDocument in place, and OnWizardNext later assigns it back to
			// the descriptor.
			sanCfgXml = sanDesc.SANConfigXmlDoc;
			// Only the instruction wording depends on the SAN type here; which device types can
			// actually be chosen is enforced in typeslistView_SelectedIndexChanged.
			if(sanDesc.SANType == SANTypeEnum.IAM.ToString())
			{
				instructionText.Text = "A nearline K2 system can only have K2 Servers.  Define the number of"
					+" servers on this K2 system by selecting the K2 Server device type and clicking the \"Select\""
					+" button.";
	
			}
			else if (sanDesc.SANType == SANTypeEnum.SiteDesign_CustomSAN.ToString())
			{
				instructionText.Text = "A K2 Proxy Storage system can only have K2 STRATUS Servers.  Define the number of"
					+" servers on this K2 system by selecting the STRATUS Server device type and clicking the \"Select\""
					+" button.";
			}
			else if(sanDesc.SANType == SANTypeEnum.NPLUSONE.ToString()
				|| sanDesc.SANType == SANTypeEnum.MDXGVTRINIUM.ToString()
				|| sanDesc.SANType == SANTypeEnum.MDXOMNEON.ToString()
				|| sanDesc.SANType == SANTypeEnum.NEARLINESTRATUS.ToString()
				|| sanDesc.SANType == SANTypeEnum.FIBRECHANNEL.ToString())
			{
				instructionText.Text = "Define the number of"
					+" devices on this K2 system by selecting the appropriate device type and clicking the \"Select\""
					+" button. ";
			}
            else if (sanDesc.SANType == SANTypeEnum.STRATUS_GV_IO.ToString())
            {
                instructionText.Text = "Define the number of"
                    + " devices on this K2 system by selecting the appropriate device type and clicking the \"Select\""
                    + " button. ";
            }
			else
			{
				// Any SAN type not named above falls here. For these types OnWizardNext keeps the
				// existing server and switch elements and rebuilds only the other device kinds.
				instructionText.Text = "For the standard configurations, the"
					+" number of servers and switches is fixed. Define the number of"
					+" clients on this K2 system by selecting"
					+" the appropriate device type and clicking the \"Select\""
					+" button.";
			}
			// The list and counters are rebuilt from the XML on every activation, so the page
			// shows what the document currently holds, and entries that were added but never saved
			// through OnWizardNext are gone.
			XmlNodeList xmlNodeList = sanCfgXml.SelectNodes("/SAN/Device"); //select all of the devices
            assignedlistView.Clear();

			// Counters restart at zero so that they match only the entries added below.
			// ValidateConfiguration later reads the server, switch and STRATUS server counts.
			svrCount = 0;
			switchCount = 0;
			genericClientCount = 0;
			mxCount = 0;
			fcSwitchCount = 0;
			k2ApplianceCount = 0;
			summitCount = 0;
			macClientCount = 0;
			stratusServerCount = 0;
            GVIOClientCount = 0;
			foreach (XmlNode xmlNodeLoop in xmlNodeList)
			{
				//get device type and populate the assigned listview
				string devType = xmlNodeLoop.Attributes.GetNamedItem("DeviceType").Value;
				// Tag keeps the raw DeviceType string from the XML, and OnWizardNext writes that
				// string back, so a device keeps its stored type even when two types share one
				// label.
				ListViewItem item = new ListViewItem();
				item.Tag = devType;
				// A Device whose DeviceType matches none of these branches is neither listed nor
				// counted. For the SAN types where OnWizardNext rebuilds /SAN from scratch, it is
				// then dropped from the XML.
				if(devType == DeviceTypeEnum.K2Server.ToString())
				{
					item.Text = SANSERVER;
					item.ImageIndex = 0;
					assignedlistView.Items.Add(item);
					svrCount++;
				}
				else if(devType == DeviceTypeEnum.EthernetSwitch.ToString())
				{
					item.Text = ETHERNETSWITCH;
					item.ImageIndex = 1;
					assignedlistView.Items.Add(item);
					switchCount++;
				}	
				else if(devType == DeviceTypeEnum.GenericClient.ToString())
				{
					item.Text = GENERICCLIENT;
					item.ImageIndex = 2;
					assignedlistView.Items.Add(item);
					genericClientCount++;
				}
				else if(devType == DeviceTypeEnum.MediaClient.ToString())
				{
					item.Text = MX;
					item.ImageIndex = 3;
					assignedlistView.Items.Add(item);
					mxCount++;
				}
				else if(devType == DeviceTypeEnum.FibreChannelSwitch.ToString())
				{
					item.Text = FCSWITCH;
					item.ImageIndex = 4;
					assignedlistView.Items.Add(item);
					fcSwitchCount++;
				}
				else if(devType == DeviceTypeEnum.K2Appliance.ToString())
				{
					item.Text = K2APPLIANCE;
					item.ImageIndex = 2;
					assignedlistView.Items.Add(item);
					k2ApplianceCount++;
				}
				else if(devType == DeviceTypeEnum.SummitSCSIClient.ToString())
				{
					item.Text = K2SUMMIT;
					item.ImageIndex = 3;
					assignedlistView.Items.Add(item);
					summitCount++;
				}
				else if(devType == DeviceTypeEnum.MacClient.ToString())
				{
					item.Text = MACCLIENT;
					item.ImageIndex = 5;
					assignedlistView.Items.Add(item);
					macClientCount++;
				}
				else if(devType == DeviceTypeEnum.STRATUSServer.ToString())
				{
					item.Text = STRATUS_SERVER;
					item.ImageIndex = 0;
					assignedlistView.Items.Add(item);
					stratusServerCount++;
				}
				else if(devType == DeviceTypeEnum.XCode.ToString()
				     || devType == DeviceTypeEnum.GVIOClient.ToString())
				{
					item.Text = GVIOCLIENT;
					item.ImageIndex = 2;
					assignedlistView.Items.Add(item);
					GVIOClientCount++;
				}			
			}
			return true;
		}
		#endregion

		#region wizard behavior
		/// <summary>
		/// Ask the user about going backwards and wiping out all assinged devices
		/// </summary>
		protected internal override string OnWizardBack()
		{
			// The warning is the only effect here. A Yes answer returns an empty string and a No
			// returns null, the same pair that OnWizardNext returns on success and on failed
			// validation.
			DialogResult result = MessageBox.Show("If you go to the previous page, currently assigned devices will be cleared. Continue ?",
				"K2 System Condfiguration",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question);
			if(result == DialogResult.Yes)
				return "";
			else
				return null;
		}
		#endregion
		/// <summary>
		/// Select the device to be added to the currently selected SAN configuration
		/// </summary>	
		private void typeslistView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// MultiSelect is false on this list, so the loop sees at most one item. With nothing
			// selected the loop does not run, and the Select button keeps its previous state.
			System.Windows.Forms.ListView.SelectedListViewItemCollection si = this.typeslistView.SelectedItems;
			foreach(ListViewItem item in si)
			{
				// For a nearline (IAM) system any client type disables Select and ends the loop;
				// other types fall through to the checks below.
				if(item.Text == MX ||
				   item.Text == GENERICCLIENT || 
				   item.Text == K2APPLIANCE || 
				   item.Text == K2SUMMIT ||
				   item.Text == MACCLIENT ||
                   item.Text == GVIOCLIENT)
				{
					if (sanDesc.SANType == SANTypeEnum.IAM.ToString())
					{
						this.selectDevice.Enabled = false;
						break;
					}
				}
				// Proxy storage allows only STRATUS servers and Ethernet switches; every other
				// type disables Select.
				if (sanDesc.SANType == SANTypeEnum.SiteDesign_CustomSAN.ToString())
				{
					if (item.Text == STRATUS_SERVER
						|| item.Text == ETHERNETSWITCH)
					{
						this.selectDevice.Enabled = true;
					}
					else
					{
						this.selectDevice.Enabled = false;
					}
				}
				else
				{
					// K2 servers and Ethernet switches can be added only for the SAN types listed
					// here. For any other type their number is fixed by the standard
					// configuration, so Select is disabled.
					if(item.Text == SANSERVER || item.Text == ETHERNETSWITCH)
					{
						if(sanDesc.SANType != SANTypeEnum.MDXGVTRINIUM.ToString()
							&& sanDesc.SANType != SANTypeEnum.MDXOMNEON.ToString()
							&& sanDesc.SANType != SANTypeEnum.FIBRECHANNEL.ToString()
							&& sanDesc.SANType != SANTypeEnum.IAM.ToString()
							&& sanDesc.SANType != SANTypeEnum.NEARLINESTRATUS.ToString()
							&& sanDesc.SANType != SANTypeEnum.STRATUS_GV_IO.ToString()
                            && sanDesc.SANType != SANTypeEnum.NPLUSONE.ToString())
						{
							this.selectDevice.Enabled = false;
							continue;
						}
					}
					// A nearline STRATUS system still allows K2 servers, Ethernet switches, FC
					// switches, STRATUS servers and generic clients.
					if(sanDesc.SANType == SANTypeEnum.NEARLINESTRATUS.ToString())
					{
						if(item.Text == MX || 
							item.Text == K2APPLIANCE || 
							item.Text == K2SUMMIT ||
							item.Text == MACCLIENT ||
                            item.Text == GVIOCLIENT)
						{
							this.selectDevice.Enabled = false;
							continue;
						}
					}
					// A Fibre Channel system blocks media, Summit, appliance and GV I/O clients
					// but still allows generic and Mac clients.
					if(sanDesc.SANType == SANTypeEnum.FIBRECHANNEL.ToString())
					{
						if(item.Text == MX || 
							item.Text == K2SUMMIT ||
							item.Text == K2APPLIANCE ||
                            item.Text == GVIOCLIENT)
						{
						  this.selectDevice.Enabled = false;
						  continue;
						}
					}
					// Reached only when none of the rules above rejected the type. Example: in a
					// FIBRECHANNEL system, Mac Client passes the server/switch test, is not
					// checked by the NEARLINESTRATUS rule and is not in the FC block list, so
					// Select is enabled.
					this.selectDevice.Enabled = true;
				}
			}
		}
		/// <summary>
		/// When going to the next panel, update the xml document with the device
		/// configuration for the system.
		/// </summary>
		protected internal override string OnWizardNext()
		{
			// ValidateConfiguration shows its own message box, so a failure here just returns null
			// and leaves the XML untouched.
			if(!ValidateConfiguration())
			{
				return null;
			}
			//get the assigned items
			ListView.ListViewItemCollection li = this.assignedlistView.Items;
			// Per-type counters for the Hostname suffixes. They are pre-incremented at each call,
			// so numbering starts at 1 within each type and follows the order of the assigned
			// list.
			int svrId = 0;
			int switchId = 0; 
			int clientId = 0; 
			int mxClientId = 0;
			int fcSwitchId = 0;
			int k2ApplianceId = 0;
			int k2SummitId = 0;
			int k2MacClientId = 0;
			int k2StratusId = 0;
            int k2GVIOClientId = 0;

			// Standard configurations: existing server and Ethernet switch elements are kept,
			// because their number is fixed. Only the other device kinds are deleted and
			// re-created from the list.
			if(sanDesc.SANType != SANTypeEnum.NPLUSONE.ToString()
				&& sanDesc.SANType != SANTypeEnum.MDXGVTRINIUM.ToString()
				&& sanDesc.SANType != SANTypeEnum.MDXOMNEON.ToString() 
				&& sanDesc.SANType != SANTypeEnum.FIBRECHANNEL.ToString() 
				&& sanDesc.SANType != SANTypeEnum.IAM.ToString()
				&& sanDesc.SANType != SANTypeEnum.NEARLINESTRATUS.ToString()
				&& sanDesc.SANType != SANTypeEnum.STRATUS_GV_IO.ToString()
				&& sanDesc.SANType != SANTypeEnum.SiteDesign_CustomSAN.ToString())
			{
				//remove items to be replaced
				string xmlString = string.Format("/SAN/Device[@DeviceType='{0}']", DeviceTypeEnum.GenericClient.ToString());
				// Every Device of this kind is removed before the list is replayed, so entries the
				// user removed disappear and the rest get fresh numbers.
				XmlNodeList nodeList = sanCfgXml.SelectNodes(xmlString);
				foreach (XmlNode child in nodeList)
				{
					child.ParentNode.RemoveChild(child);
				}
				xmlString = string.Format("/SAN/Device[@DeviceType='{0}']", DeviceTypeEnum.MediaClient.ToString());
				nodeList = sanCfgXml.SelectNodes(xmlString);
				foreach (XmlNode child in nodeList)
				{
					child.ParentNode.RemoveChild(child);
				}
				xmlString = string.Format("/SAN/Device[@DeviceType='{0}']", DeviceTypeEnum.FibreChannelSwitch.ToString());
				nodeList = sanCfgXml.SelectNodes(xmlString);
				foreach (XmlNode child in nodeList)
				{
					child.ParentNode.RemoveChild(child);
				}
				xmlString = string.Format("/SAN/Device[@DeviceType='{0}']", DeviceTypeEnum.K2Appliance.ToString());
				nodeList = sanCfgXml.SelectNodes(xmlString);
				foreach (XmlNode child in nodeList)
				{
					child.ParentNode.RemoveChild(child);
				}
				xmlString = string.Format("/SAN/Device[@DeviceType='{0}']", DeviceTypeEnum.SummitSCSIClient.ToString());
				nodeList = sanCfgXml.SelectNodes(xmlString);
				foreach (XmlNode child in nodeList)
				{
					child.ParentNode.RemoveChild(child);
				}
				xmlString = string.Format("/SAN/Device[@DeviceType='{0}']", DeviceTypeEnum.MacClient.ToString());
				nodeList = sanCfgXml.SelectNodes(xmlString);
				foreach (XmlNode child in nodeList)
				{
					child.ParentNode.RemoveChild(child);
				}
				xmlString = string.Format("/SAN/Device[@DeviceType='{0}']", DeviceTypeEnum.STRATUSServer.ToString());
				nodeList = sanCfgXml.SelectNodes(xmlString);
				foreach (XmlNode child in nodeList)
				{
					child.ParentNode.RemoveChild(child);
				}
				// XCode and GV I/O elements are removed together because both appear as the GV I/O
				// Client entry.
				xmlString = string.Format("/SAN/Device[@DeviceType='{0}' or @DeviceType='{1}']", DeviceTypeEnum.GVIOClient.ToString(), DeviceTypeEnum.XCode.ToString());
				nodeList = sanCfgXml.SelectNodes(xmlString);
				foreach (XmlNode child in nodeList)
				{
					child.ParentNode.RemoveChild(child);
				}
				// Example: the list K2 Media Server, Ethernet Switch, K2 Media Client, Generic
				// Client, K2 Media Client leaves the stored server and switch in place and appends
				// [K2 Media Client1], [GenericClient1] and [K2 Media Client2] after the remaining
				// children.
				foreach (ListViewItem item in li)
				{
					// Server and switch entries are skipped because their elements were never
					// removed.
					if(item.Text != CreateSANPg2.SANSERVER
				    && item.Text != CreateSANPg2.ETHERNETSWITCH)
					{
						if(item.Text == CreateSANPg2.GENERICCLIENT)
							AddClientNode(item.Tag.ToString(),++clientId);
						if(item.Text == CreateSANPg2.MX)
							AddMXNode(item.Tag.ToString(),++mxClientId);
						if(item.Text == CreateSANPg2.FCSWITCH)
							AddFCSwitchNode(item.Tag.ToString(), ++fcSwitchId);
						if(item.Text == CreateSANPg2.K2APPLIANCE)
							AddK2ApplianceNode(item.Tag.ToString(), ++k2ApplianceId);
						if(item.Text == CreateSANPg2.K2SUMMIT)
							AddSummitNode(item.Tag.ToString(), ++k2SummitId);
						if(item.Text == CreateSANPg2.MACCLIENT)
							AddMacClientNode(item.Tag.ToString(), ++k2MacClientId);
						if(item.Text == CreateSANPg2.STRATUS_SERVER)
							AddStratusServerNode(item.Tag.ToString(), ++k2StratusId);
						if(item.Text == CreateSANPg2.GVIOCLIENT)
							AddGVIONode(item.Tag.ToString(), ++k2GVIOClientId);
					}	
				}
			
			}
			else
			{
				//remove items to be replaced
				//This provides individual control of nearline or windows servers
				bool isProxyStorage = (sanDesc.SANType == SANTypeEnum.SiteDesign_CustomSAN.ToString());
				bool isStratus = (sanDesc.SANType == SANTypeEnum.STRATUS_GV_IO.ToString());

				//remove the whole config
				XmlNode noderoot = sanCfgXml.SelectSingleNode("/SAN");
				// Setting InnerXml to empty drops every child of /SAN, not only Device elements;
				// the Add helpers then refill it.
				if(noderoot != null)
				{
					noderoot.InnerXml = "";
				}
				
				//insert back the selected items
				ListView.ListViewItemCollection licollection = this.assignedlistView.Items;
				// The first pass writes servers so that they come before all other devices in the
				// XML. For most types only K2 Media Server entries pass; proxy storage also writes
				// STRATUS servers here, interleaved with K2 servers in list order.
				foreach (ListViewItem item in licollection)
				{
					if(item.Text != CreateSANPg2.GENERICCLIENT
						&& item.Text != CreateSANPg2.MX
						&& item.Text != CreateSANPg2.ETHERNETSWITCH
						&& item.Text != CreateSANPg2.FCSWITCH
						&& item.Text != CreateSANPg2.K2APPLIANCE
						&& item.Text != CreateSANPg2.K2SUMMIT
						&& item.Text != CreateSANPg2.MACCLIENT)
					{
						if (!isProxyStorage)
						{
							if(item.Text != CreateSANPg2.STRATUS_SERVER)
							{
                                if (item.Text != CreateSANPg2.GVIOCLIENT)
                                {
                                    if (item.Text == CreateSANPg2.SANSERVER)
                                        AddServerNode(item.Tag.ToString(), ++svrId);
                                }
							}
						}
						else if (isProxyStorage)
						{
							if(item.Text != CreateSANPg2.GVIOCLIENT)
							{
								if(item.Text == CreateSANPg2.SANSERVER)
								{
									AddServerNode(item.Tag.ToString(), ++svrId);
								}
								else if(item.Text == CreateSANPg2.STRATUS_SERVER)
								{
									AddStratusServerNode(item.Tag.ToString(), ++k2StratusId);
								}
							}
						}
					}
				}
				
                licollection = this.assignedlistView.Items;
				// The second pass writes everything else in list order, skipping K2 servers and,
				// for proxy storage, the STRATUS servers already written. Example for NPLUSONE
				// with Ethernet Switch, K2 Media Server, K2 Media Client, K2 Media Server: the
				// first pass gives [K2 Server1] and [K2 Server2], and this pass gives [Ethernet
				// Switch1] and [K2 Media Client1].
				foreach (ListViewItem item in licollection)
				{
					if(item.Text != CreateSANPg2.SANSERVER)
					{
						if(isProxyStorage && item.Text == CreateSANPg2.STRATUS_SERVER)
						{
							//do nothing
						}
						else
						{
							if (item.Text == CreateSANPg2.ETHERNETSWITCH)
								AddEthernetSwitchNode(item.Tag.ToString(), ++switchId);
							else if(item.Text == CreateSANPg2.GENERICCLIENT)
								AddClientNode(item.Tag.ToString(),++clientId);
							else if(item.Text == CreateSANPg2.MX)
								AddMXNode(item.Tag.ToString(), ++mxClientId);
							else if(item.Text == CreateSANPg2.FCSWITCH)
								AddFCSwitchNode(item.Tag.ToString(), ++fcSwitchId);
							else if(item.Text == CreateSANPg2.K2APPLIANCE)
								AddK2ApplianceNode(item.Tag.ToString(), ++k2ApplianceId);
							else if(item.Text == CreateSANPg2.K2SUMMIT)
								AddSummitNode(item.Tag.ToString(), ++k2SummitId);
							else if(item.Text == CreateSANPg2.MACCLIENT)
								AddMacClientNode(item.Tag.ToString(), ++k2MacClientId);
							else if(!isProxyStorage && item.Text == CreateSANPg2.STRATUS_SERVER)
							{
								// Outside proxy storage, STRATUS servers are written here in list
								// order, after the server pass.
								AddStratusServerNode(item.Tag.ToString(), ++k2StratusId);
							}
							// This test stands apart from the chain above, but a GV I/O Client
							// entry matches none of those branches, so each entry is still written
							// only once.
							if(item.Text == CreateSANPg2.GVIOCLIENT)
								AddGVIONode(item.Tag.ToString(), ++k2GVIOClientId);

						}
					}
				}
			}

			// Stores the edited document in the descriptor and passes the descriptor back to the
			// wizard before returning an empty string.
			sanDesc.SANConfigXmlDoc = sanCfgXml;
			Wizard.SetSANConfig(sanDesc);
			return "";
		}

		#region Add Nodes
		/// <summary>
		/// Add a K2 server with the given ID to the SAN
		/// </summary>
		/// <param name="id"></param>
		private void AddServerNode(string devTypeVal, int id)
		{
			// Each Add helper follows the same steps. It finds /SAN, creates a Device element
			// whose DeviceType is the entry's Tag and whose Hostname is a bracketed label plus the
			// id, and appends it. Example: a K2Server tag with id 2 gives DeviceType K2Server and
			// Hostname [K2 Server2].
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[K2 Server{0}]", id);

			// The element is new, so SetNamedItem leaves it with exactly one DeviceType and one
			// Hostname attribute.
			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			// Appending puts the device after every existing child, which is why the order of
			// calls in OnWizardNext fixes the order of devices in the XML.
			parentNode.AppendChild(devNode);
		}
		/// <summary>
		/// Same steps as AddServerNode, with Hostname [STRATUS Servern]. For proxy storage it is
		/// called in the server pass; otherwise it is called alongside switches and clients.
		/// </summary>
		private void AddStratusServerNode(string devTypeVal, int id)
		{
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[STRATUS Server{0}]", id);

			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			parentNode.AppendChild(devNode);
		}
		/// <summary>
		/// Writes GV I/O entries with Hostname [GVIO Clientn]; DeviceType comes from the Tag, so it
		/// can be GVIOClient or XCode.
		/// </summary>
		private void AddGVIONode(string devTypeVal, int id)
		{
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[GVIO Client{0}]", id);

			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			parentNode.AppendChild(devNode);
		}
		/// <summary>
		/// Add a switch with the given ID to the SAN
		/// </summary>
		/// <param name="id"></param>
		private void AddEthernetSwitchNode(string devTypeVal, int id)
		{
			// Called only from the rebuild-from-scratch branch of OnWizardNext; in standard
			// configurations the stored switch elements are kept instead.
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[Ethernet Switch{0}]", id);

			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			parentNode.AppendChild(devNode);
		}
		/// <summary>
		/// Add a client with the given ID to the SAN
		/// </summary>
		/// <param name="id"></param>
		private void AddClientNode(string devTypeVal, int id)
		{
			// Called from both branches of OnWizardNext, each time with a counter that restarts at
			// zero, so generic clients are renumbered from [GenericClient1] on every Next.
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[GenericClient{0}]", id);


			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			parentNode.AppendChild(devNode);
		}
		/// <summary>
		/// Add a MX client to the K2 configuration xml doc
		/// </summary>
		/// <param name="id"></param>
		private void AddMXNode(string devTypeVal, int id)
		{
			// The Hostname label matches the MX display text, so the first media client becomes
			// [K2 Media Client1].
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[K2 Media Client{0}]", id);


			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			parentNode.AppendChild(devNode);
		}
		/// <summary>
		/// Add a K2 appliance to the xml configuration
		/// </summary>
		/// <param name="id"></param>
		private void AddK2ApplianceNode(string devTypeVal, int id)
		{
			// Appliances share image index 2 with generic clients in the lists but have their own
			// counter, so the first appliance is [K2Appliance1] even after several generic
			// clients.
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[K2Appliance{0}]", id);


			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			parentNode.AppendChild(devNode);
		}
		/// <summary>
		/// Add a K2 summit client to the xml configuration
		/// </summary>
		/// <param name="id"></param>
		private void AddSummitNode(string devTypeVal, int id)
		{
			// Summit entries carry the SummitSCSIClient tag, set in selectDevice_Click or read
			// from the XML; id 3 gives [K2 Summit Client3].
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[K2 Summit Client{0}]", id);


			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			parentNode.AppendChild(devNode);
		}
		/// <summary>
		/// Add a Mac client to the xml configuration
		/// </summary>
		/// <param name="id"></param>
		private void AddMacClientNode(string devTypeVal, int id)
		{
			// Mac clients can be chosen for FIBRECHANNEL systems but not for nearline STRATUS
			// ones, so this runs only where the type rules allowed them or the XML already held
			// them.
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[MacClient{0}]", id);


			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			parentNode.AppendChild(devNode);
		}
		#endregion

		/// <summary>
		/// Checks its rules in order and returns false after showing one warning for the first rule
		/// broken. Every SAN type not named in the two branches passes without checks.
		/// </summary>
		private bool ValidateConfiguration()
		{
			// Proxy storage needs STRATUS servers instead of K2 servers, so the plain server check
			// is skipped for it.
			bool proxyStorage = sanDesc.SANType == SANTypeEnum.SiteDesign_CustomSAN.ToString();
			if(sanDesc.SANType == SANTypeEnum.NPLUSONE.ToString()
				|| sanDesc.SANType == SANTypeEnum.MDXGVTRINIUM.ToString()
				|| sanDesc.SANType == SANTypeEnum.MDXOMNEON.ToString()
				|| sanDesc.SANType == SANTypeEnum.IAM.ToString()
				|| sanDesc.SANType == SANTypeEnum.NEARLINESTRATUS.ToString()
				|| sanDesc.SANType == SANTypeEnum.FIBRECHANNEL.ToString()
				|| sanDesc.SANType == SANTypeEnum.SiteDesign_CustomSAN.ToString())
			{
				if(svrCount == 0 && !proxyStorage)
				{
					MessageBox.Show("A K2 system must have at least one server",
						"Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					return false;
				}
				
				// The counters follow the assigned list, so entries removed with the Remove button
				// have already lowered them.
				if(stratusServerCount == 0 & proxyStorage)
				{
					MessageBox.Show("A K2 Proxy Storage system must have at least one STRATUS server",
						"Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					return false;
				}

				if(switchCount == 0)
				{
					MessageBox.Show("A K2 system configuration must have at least one Ethernet switch",
						"Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					return false;
				}

				// svrCount counts only K2 Media Server entries, since STRATUS servers are counted
				// separately. Example: a redundant NPLUSONE system with 2 servers and 1 switch
				// passes this check and fails the next.
				if(sanDesc.Redundant == true && svrCount < 2)
				{
					MessageBox.Show("A redundant configuration must have at least two servers",
						"Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					return false;
				}
				if(sanDesc.Redundant == true && switchCount < 2)
				{
					MessageBox.Show("A redundant configuration must have at least two Ethernet switches",
						"Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					return false;
				}
				return true;
			}
			else if (sanDesc.SANType == SANTypeEnum.STRATUS_GV_IO.ToString())
			{
				// STRATUS_GV_IO needs only one K2 server; the switch count and redundancy are not
				// checked.
				if(svrCount == 0)
				{
					MessageBox.Show("A K2 system must have at least one server",
						"Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					return false;
				}
				return true;
			}
			return true;
		}
		/// <summary>
		/// Remove device
		/// </summary>
		private void assignedlistView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// As with the type list, at most one item is selected; with none selected, the Remove
			// button keeps its last state.
			System.Windows.Forms.ListView.SelectedListViewItemCollection si = this.assignedlistView.SelectedItems;
			foreach(ListViewItem item in si)
			{
				// A nearline (IAM) system allows removing any entry.
				if(sanDesc.SANType == SANTypeEnum.IAM.ToString())
				{
					this.removeDevice.Enabled = true;
					break;
				}
					
				// In standard configurations servers and switches are fixed, so Remove is disabled
				// for them. Any other entry, or any entry in the listed SAN types, can be removed.
				if(item.Text == CreateSANPg2.SANSERVER || item.Text == CreateSANPg2.ETHERNETSWITCH)
				{
					if(sanDesc.SANType != SANTypeEnum.MDXGVTRINIUM.ToString()
						&& sanDesc.SANType != SANTypeEnum.MDXOMNEON.ToString()
						&& sanDesc.SANType != SANTypeEnum.FIBRECHANNEL.ToString()
						&& sanDesc.SANType != SANTypeEnum.IAM.ToString()
						&& sanDesc.SANType != SANTypeEnum.SiteDesign_CustomSAN.ToString()
						&& sanDesc.SANType != SANTypeEnum.NEARLINESTRATUS.ToString()
						&& sanDesc.SANType != SANTypeEnum.STRATUS_GV_IO.ToString()
                        && sanDesc.SANType != SANTypeEnum.NPLUSONE.ToString())
					{
						this.removeDevice.Enabled = false;
						continue;
					}
				}	
				this.removeDevice.Enabled = true;
			}
		}
		/// <summary>
		/// Add a device to the SAN
		/// </summary>
		private void selectDevice_Click(object sender, System.EventArgs e)
		{
			// This handler also runs on a double-click in the type list, so the Enabled check
			// holds double-clicks to the same type rules as the button.
			if(this.selectDevice.Enabled)
			{
				System.Windows.Forms.ListView.SelectedListViewItemCollection si = this.typeslistView.SelectedItems;
				foreach(ListViewItem item in si)
				{
					// A new item is built instead of moving the selected one, so the type list
					// keeps all its entries and one type can be added many times. Tag gets the
					// DeviceTypeEnum name that OnWizardNext writes as DeviceType.
					ListViewItem item1 = new ListViewItem();
					if(item.Text == CreateSANPg2.SANSERVER)
	 				{
						item1.Tag = DeviceTypeEnum.K2Server.ToString();
						item1.Text = CreateSANPg2.SANSERVER;
						item1.ImageIndex = 0;
						assignedlistView.Items.Add(item1);
						svrCount++;
					}
				    else if(item.Text == CreateSANPg2.ETHERNETSWITCH)
				    {
                        item1.Tag = DeviceTypeEnum.EthernetSwitch.ToString();
						item1.Text = CreateSANPg2.ETHERNETSWITCH;
						item1.ImageIndex = 1;
						assignedlistView.Items.Add(item1);
						switchCount++;
			        }	
				    else if(item.Text == CreateSANPg2.GENERICCLIENT)
				    {
						item1.Tag = DeviceTypeEnum.GenericClient.ToString();
						item1.Text = CreateSANPg2.GENERICCLIENT;
						item1.ImageIndex = 2;
						assignedlistView.Items.Add(item1);
						genericClientCount++;
					}	
				    else if(item.Text == CreateSANPg2.MX)
				    {
						item1.Tag = DeviceTypeEnum.MediaClient.ToString();
						item1.Text = CreateSANPg2.MX;
						item1.ImageIndex = 3;
						assignedlistView.Items.Add(item1);
						mxCount++;
					}	
				    else if(item.Text == CreateSANPg2.FCSWITCH)
				    {
						item1.Tag = DeviceTypeEnum.FibreChannelSwitch.ToString();
						item1.Text = CreateSANPg2.FCSWITCH;
						item1.ImageIndex = 4;
						assignedlistView.Items.Add(item1);
						fcSwitchCount++;
					}	
				    else if(item.Text == CreateSANPg2.K2APPLIANCE)
				    {
						item1.Tag = DeviceTypeEnum.K2Appliance.ToString();
						item1.Text = CreateSANPg2.K2APPLIANCE;
						item1.ImageIndex = 2;
						assignedlistView.Items.Add(item1);
						k2ApplianceCount++;
					}	
				    else if(item.Text == CreateSANPg2.K2SUMMIT)
				    {
						item1.Tag = DeviceTypeEnum.SummitSCSIClient.ToString();
						item1.Text = CreateSANPg2.K2SUMMIT;
						item1.ImageIndex = 3;
						assignedlistView.Items.Add(item1);
						summitCount++;
					}	
				    else if(item.Text == CreateSANPg2.MACCLIENT)
				    {
						item1.Tag = DeviceTypeEnum.MacClient.ToString();
						item1.Text = CreateSANPg2.MACCLIENT;
						item1.ImageIndex = 5;
						assignedlistView.Items.Add(item1);
						macClientCount++;
					}	
					else if(item.Text == CreateSANPg2.STRATUS_SERVER)
					{
						item1.Tag = DeviceTypeEnum.STRATUSServer.ToString();
						item1.Text = CreateSANPg2.STRATUS_SERVER;
						item1.ImageIndex = 0;
						assignedlistView.Items.Add(item1);
						stratusServerCount++;
					}	
					else if(item.Text == CreateSANPg2.GVIOCLIENT)
					{
						// New GV I/O picks are always tagged GVIOClient.
						item1.Tag = DeviceTypeEnum.GVIOClient.ToString();
						item1.Text = CreateSANPg2.GVIOCLIENT;
						item1.ImageIndex = 2;
						assignedlistView.Items.Add(item1);
						GVIOClientCount++;
					}	
				}
			}
		}
		/// <summary>
		/// Remove a device from the SAN
		/// </summary>
		private void removeDevice_Click(object sender, System.EventArgs e)
		{
			// Also wired to double-click in the assigned list, so the Enabled state set by
			// assignedlistView_SelectedIndexChanged gates both paths.
			if(this.removeDevice.Enabled)
			{
				System.Windows.Forms.ListView.SelectedListViewItemCollection si = this.assignedlistView.SelectedItems;
				foreach(ListViewItem item in si)
				{
					// The counter for the entry's type is lowered before the entry is removed,
					// which keeps the counts equal to what the list shows for
					// ValidateConfiguration.
					if(item.Text == CreateSANPg2.SANSERVER)
						svrCount--;
					else if(item.Text == CreateSANPg2.ETHERNETSWITCH)
						switchCount--;
					else if(item.Text == CreateSANPg2.GENERICCLIENT)
						genericClientCount--;
					else if(item.Text == CreateSANPg2.MX)
						mxCount--;
					else if(item.Text == CreateSANPg2.FCSWITCH)
						fcSwitchCount--;
					else if(item.Text == CreateSANPg2.K2APPLIANCE)
						k2ApplianceCount--;
					else if(item.Text == CreateSANPg2.K2SUMMIT)
						summitCount--;
					else if(item.Text == CreateSANPg2.MACCLIENT)
						macClientCount--;
					else if(item.Text == CreateSANPg2.STRATUS_SERVER)
						stratusServerCount--;
					else if(item.Text == CreateSANPg2.GVIOCLIENT)
						GVIOClientCount--;
					item.Remove();
				}
			}
		}
		/// <summary>
		/// Add a FC switch node
		/// </summary>
		/// <param name="id"></param>
		private void AddFCSwitchNode(string devTypeVal, int id)
		{
			// Writes FC switches with Hostname [FC Switchn]. In standard configurations these are
			// deleted and re-created like clients, unlike Ethernet switches.
			XmlElement parentNode = (XmlElement)sanCfgXml.SelectSingleNode("/SAN");
			XmlElement devNode = sanCfgXml.CreateElement("Device");
		
			XmlAttribute devType = sanCfgXml.CreateAttribute("DeviceType");
			XmlAttribute devId = sanCfgXml.CreateAttribute("Hostname");
			devType.Value = devTypeVal;
			
			//assign a name
			devId.Value = string.Format("[FC Switch{0}]", id);

			devNode.Attributes.SetNamedItem(devType);
			devNode.Attributes.SetNamedItem(devId);

			parentNode.AppendChild(devNode);
		}
	}
}
