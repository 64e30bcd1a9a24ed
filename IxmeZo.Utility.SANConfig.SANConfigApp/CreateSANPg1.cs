/*
 * The first page of the New K2 System wizard. It collects the system name, type, redundancy and
 * live-production choice. On Next it builds a SANDescriptor and a new /SAN XML document, then
 * hands both to the wizard through SetSANConfig. The type list and TypeValues are parallel arrays
 * indexed by the combo box position. For most types the document is seeded with bracketed K2
 * server and Ethernet switch entries, sized by type and redundancy.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// First page of the New K2 System wizard: name, type, redundancy and live production. Next
    /// builds the system descriptor and its /SAN document; the standard types get their fixed
    /// servers and Ethernet switches here, as page 2 does not let them be chosen.
    /// </summary>
    public class CreateSANPg1 : WizardPage
    {
        public const string TYPE_LEVEL1 = "Level 1";
        public const string TYPE_LEVEL2 = "Level 2";
        public const string TYPE_LEVEL3 = "Level 3";
        public const string TYPE_LEVEL10 = "Level 10";
        public const string TYPE_LEVEL20 = "Level 20";
        public const string TYPE_LEVEL30 = "Level 30";
        public const string TYPE_CUSTOM_ONLINE = "Custom Online";
        public const string TYPE_NEARLINE = "Nearline";
        public const string TYPE_GLIDE_PATH = "Site Design Glide Path";
        public const string TYPE_ISOLATED_METADATA = "Site Design Isolated Metadata";
        public const string TYPE_PROXY_STORAGE = "Proxy Storage";
        public const string TYPE_ALWAYS_ON = "Site Design Always On";

        public static readonly string[] Types = { TYPE_LEVEL1, TYPE_LEVEL2, TYPE_LEVEL3, TYPE_LEVEL10, TYPE_LEVEL20, TYPE_LEVEL30, TYPE_CUSTOM_ONLINE, TYPE_NEARLINE, TYPE_GLIDE_PATH, TYPE_ISOLATED_METADATA, TYPE_PROXY_STORAGE, TYPE_ALWAYS_ON };
        /// <summary>
        /// Must keep the same order and length as Types: position 0, "Level 1", maps to SNFS, and
        /// positions 3 to 6 all map to CustomSAN.
        /// </summary>
        static readonly SANTypeEnum[] TypeValues = { SANTypeEnum.SNFS, SANTypeEnum.IFS, SANTypeEnum.LAN,
            SANTypeEnum.CustomSAN, SANTypeEnum.CustomSAN, SANTypeEnum.CustomSAN, SANTypeEnum.CustomSAN, SANTypeEnum.IAM,
            SANTypeEnum.SiteDesign_GlidePath, SANTypeEnum.SiteDesign_SNFSiS, SANTypeEnum.SiteDesign_CustomSAN, SANTypeEnum.SiteDesign_KDS };

        private TextBox nameBox;
        private ComboBox typeBox;
        private CheckBox redundantBox;
        private CheckBox liveProductionBox;

        public CreateSANPg1()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Label nameLabel = new Label();
            Label typeLabel = new Label();
            this.nameBox = new TextBox();
            this.typeBox = new ComboBox();
            this.redundantBox = new CheckBox();
            this.liveProductionBox = new CheckBox();
            this.SuspendLayout();
            nameLabel.Text = "K2 system name:";
            nameLabel.Location = new Point(24, 27);
            nameLabel.Size = new Size(120, 20);
            this.nameBox.Location = new Point(150, 24);
            this.nameBox.Size = new Size(240, 20);
            this.nameBox.Name = "nameBox";
            typeLabel.Text = "K2 system type:";
            typeLabel.Location = new Point(24, 63);
            typeLabel.Size = new Size(120, 20);
            this.typeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.typeBox.Items.AddRange(Types);
            this.typeBox.SelectedIndex = 0;
            this.typeBox.Location = new Point(150, 60);
            this.typeBox.Size = new Size(240, 21);
            this.typeBox.Name = "typeBox";
            this.redundantBox.Text = "Redundant";
            this.redundantBox.Location = new Point(150, 96);
            this.redundantBox.Name = "redundantBox";
            this.liveProductionBox.Text = "Live production";
            this.liveProductionBox.Checked = true;
            this.liveProductionBox.Location = new Point(150, 124);
            this.liveProductionBox.Size = new Size(200, 24);
            this.liveProductionBox.Name = "liveProductionBox";
            this.Controls.AddRange(new Control[] { nameLabel, this.nameBox, typeLabel, this.typeBox, this.redundantBox, this.liveProductionBox });
            this.Name = "CreateSANPg1";
            this.Size = new Size(577, 407);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Only Next is offered, since this is the first page.
        /// </summary>
        protected internal override bool OnSetActive()
        {
            Wizard.SetWizardButtons(WizardButton.Next);
            Wizard.Text = "New K2 system - Page 1";
            return true;
        }

        /// <summary>
        /// Returns null without building anything when the name fails CheckSANName; otherwise it
        /// returns "".
        /// </summary>
        protected internal override string OnWizardNext()
        {
            string name = nameBox.Text.Trim();
            if (!SANDescriptor.CheckSANName(name))
                return null;

            SANDescriptor desc = new SANDescriptor();
            desc.SANName = name;
            desc.SANType = TypeValues[typeBox.SelectedIndex].ToString();
            // Only Level 10, 20 and 30 (positions 3 to 5) keep their label as the custom type;
            // "Custom Online" maps to CustomSAN with an empty custom type.
            desc.CustomSANType = (typeBox.SelectedIndex >= 3 && typeBox.SelectedIndex <= 5) ? (string)typeBox.SelectedItem : string.Empty;
            desc.Redundant = redundantBox.Checked;
            desc.IsLiveProduction = liveProductionBox.Checked;

            XmlDocument doc = new XmlDocument();
            XmlElement san = doc.CreateElement("SAN");
            san.SetAttribute("SANType", desc.SANType);
            san.SetAttribute("IsRedundant", desc.Redundant.ToString());
            san.SetAttribute("Label", desc.SANName);
            san.SetAttribute("CustomSANType", desc.CustomSANType);
            san.SetAttribute("UniqueId", desc.UniqueId);
            san.SetAttribute("LiveProduction", desc.IsLiveProduction.ToString());
            san.SetAttribute("MulticastIPBase", desc.IPBase.ToString());
            san.SetAttribute("MulticastPortBase", desc.PortBase.ToString());
            // The root must be in place before AddDevice, which appends to DocumentElement.
            doc.AppendChild(san);

            // Nearline (IAM) and Proxy Storage (SiteDesign_CustomSAN) start with no devices; every
            // other type is seeded here.
            if (desc.SANType != SANTypeEnum.IAM.ToString() && desc.SANType != SANTypeEnum.SiteDesign_CustomSAN.ToString())
            {
                int copies = desc.Redundant ? 2 : 1;
                // Level 3 (LAN) has two servers per copy: redundant gives 4 servers and 2
                // switches, while non-redundant Level 1 gives one of each.
                int servers = (desc.SANType == SANTypeEnum.LAN.ToString() ? 2 : 1) * copies;
                for (int i = 1; i <= servers; i++)
                    AddDevice(doc, DeviceTypeEnum.K2Server, string.Format("[K2 Server{0}]", i));
                for (int i = 1; i <= copies; i++)
                    AddDevice(doc, DeviceTypeEnum.EthernetSwitch, string.Format("[Ethernet Switch{0}]", i));
            }
            desc.SANConfigXmlDoc = doc;
            Wizard.SetSANConfig(desc);
            return "";
        }

        /// <summary>
        /// The hostname is set to the given text as it stands; later lookups by hostname depend on
        /// it being unique within the system.
        /// </summary>
        private void AddDevice(XmlDocument doc, DeviceTypeEnum type, string hostname)
        {
            XmlElement device = doc.CreateElement("Device");
            device.SetAttribute("DeviceType", type.ToString());
            device.SetAttribute("Hostname", hostname);
            doc.DocumentElement.AppendChild(device);
        }
    }
}
