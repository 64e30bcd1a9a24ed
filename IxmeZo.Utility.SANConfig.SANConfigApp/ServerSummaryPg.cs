/*
 * Wizard page where the user names a device and sees its type, the role types recorded for it in
 * the system document, and whether it is configured. HostnameEntered holds the naming rule and is
 * also called by ServerRolesPg before it saves roles. As a property page, outside the navigable
 * wizard, the hostname box is read-only and the page leaves the wizard buttons and title alone.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// A device's name, type and roles. In a device's wizard the name is given here.
    /// </summary>
    public class ServerSummaryPg : WizardPage
    {
        private TextBox hostnameBox;
        private Label summaryText;
        private SANDescriptor sanDesc;
        private Device device;

        public ServerSummaryPg()
        {
            Label hostnameLabel = new Label();
            this.hostnameBox = new TextBox();
            this.summaryText = new Label();
            hostnameLabel.Text = "Hostname:";
            hostnameLabel.Location = new Point(24, 27);
            hostnameLabel.Size = new Size(100, 20);
            this.hostnameBox.Location = new Point(130, 24);
            this.hostnameBox.Size = new Size(240, 20);
            this.hostnameBox.Name = "hostnameBox";
            this.summaryText.Location = new Point(24, 60);
            this.summaryText.Size = new Size(500, 120);
            this.Controls.AddRange(new Control[] { hostnameLabel, this.hostnameBox, this.summaryText });
            this.Name = "ServerSummaryPg";
            this.Size = new Size(556, 376);
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            device = Wizard.GetDeviceConfig();
            hostnameBox.Text = device.Hostname;
            hostnameBox.ReadOnly = !Wizard.IsNavigableWizard;
            if (Wizard.IsNavigableWizard)
            {
                Wizard.SetWizardButtons(WizardButton.Next | WizardButton.Finish);
                Wizard.Text = "Configure - " + device.Hostname;
            }
            string roles = string.Empty;
            // Role types are joined with a trailing space each; for example, two roles give "A B
            // ". An empty result is shown as none.
            foreach (XmlElement role in sanDesc.SANConfigXmlDoc.SelectNodes(string.Format("/SAN/Device[@Hostname='{0}']/Roles/Role", device.Hostname)))
            {
                roles += role.GetAttribute("RoleType") + " ";
            }
            summaryText.Text = string.Format("Device type: {0}\nRoles: {1}\n{2}", device.DeviceType, roles == string.Empty ? "none" : roles,
                device.Configured ? "Configured" : "Not configured");
            return true;
        }

        protected internal override string OnWizardNext()
        {
            // Null keeps the wizard here after the warning, and an empty string moves on to the
            // next page.
            return HostnameEntered(hostnameBox.Text.Trim(), sanDesc, device) ? "" : null;
        }

        /// <summary>
        /// Names the device once the user gives a name that no other device of the system has.
        /// </summary>
        internal static bool HostnameEntered(string hostname, SANDescriptor sanDesc, Device device)
        {
            // Keeping the current name needs no check, unless that name begins with '[', which
            // forces the user to give another one.
            if (hostname == device.Hostname && !hostname.StartsWith("["))
                return true;
            // Rejects empty names, names containing '[' or a single quote (which would end the
            // XPath literal in the query), and names already held by a Device element. Because the
            // unchanged name returned earlier, any match here belongs to another device.
            if (hostname == string.Empty || hostname.IndexOfAny(new char[] { '[', '\'' }) != -1 ||
                sanDesc.SANConfigXmlDoc.SelectSingleNode(string.Format("/SAN/Device[@Hostname='{0}']", hostname)) != null)
            {
                MessageBox.Show("Enter the device's hostname; each device of a K2 system has its own.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Rename is reached only with a new name that no other device has.
            device.Rename(sanDesc.SANConfigXmlDoc, hostname);
            return true;
        }
    }
}
