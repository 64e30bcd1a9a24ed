/*
 * Wizard page that shows a server's hostname and six role checkboxes, labelled from one of two
 * role lists depending on whether the device type is STRATUSServer. On activation it reads the
 * descriptor and device from the wizard and ticks the roles already recorded under the device's
 * Roles element. On Next it first settles the hostname through ServerSummaryPg.HostnameEntered,
 * then sends the six flags to the server. Only when the server accepts them does it rebuild the
 * Roles element and call ConfigurationElement for each chosen role's page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// First page of a server's wizard: its hostname and the roles it takes (SANServer.SaveRoles,
    /// or SaveStratusRoles for a STRATUS server). Each role gets its page under the device's
    /// DeviceConfiguration.
    /// </summary>
    public class ServerRolesPg : WizardPage
    {
        static readonly string[] K2Roles = { "Database server", "File system server", "iSCSI bridge", "FTP server", "NAS server", "SNFS LAN gateway" };
        static readonly string[] StratusRoles = { "File system server", "HTTP proxy server", "Advanced encoder", "Core services", "FTP server", "NAS server" };
        // The page each K2 role brings, by checkbox.
        static readonly string[] K2RolePages = { "DatabaseServerConfiguration", "FileSystemServerConfiguration", "iSCSIBridgeConfiguration", "FtpServerConfiguration", null, "LANGatewayConfiguration" };
        /// <summary>
        /// Matches K2Roles and K2RolePages by index. Null marks the NAS box, which gets no Role
        /// element and no page.
        /// </summary>
        static readonly string[] K2RoleTypes = { RoleTypeEnum.K2Db.ToString(), RoleTypeEnum.SNFSWritableClient.ToString(), RoleTypeEnum.K2iSCSIBridge.ToString(), RoleTypeEnum.K2Ftp.ToString(), null, RoleTypeEnum.SiteDesign_SNFSENetGateway.ToString() };

        private TextBox hostnameBox;
        /// <summary>
        /// Six boxes, one per entry of each role list, so the indices must line up with every array
        /// above.
        /// </summary>
        private CheckBox[] roleBoxes = new CheckBox[6];
        private SANDescriptor sanDesc;
        private SANServer server;

        public ServerRolesPg()
        {
            Label hostnameLabel = new Label();
            this.hostnameBox = new TextBox();
            hostnameLabel.Text = "Hostname:";
            hostnameLabel.Location = new Point(24, 27);
            hostnameLabel.Size = new Size(100, 20);
            this.hostnameBox.Location = new Point(130, 24);
            this.hostnameBox.Size = new Size(240, 20);
            this.hostnameBox.Name = "hostnameBox";
            this.Controls.Add(hostnameLabel);
            this.Controls.Add(this.hostnameBox);
            for (int i = 0; i < roleBoxes.Length; i++)
            {
                roleBoxes[i] = new CheckBox();
                roleBoxes[i].Location = new Point(130, 64 + i * 28);
                roleBoxes[i].Size = new Size(240, 24);
                this.Controls.Add(roleBoxes[i]);
            }
            this.Name = "ServerRolesPg";
            this.Size = new Size(556, 376);
        }

        /// <summary>
        /// Compared with the enum's string form, so any other DeviceType text counts as
        /// non-STRATUS.
        /// </summary>
        private bool IsStratus
        {
            get { return server.DeviceType == DeviceTypeEnum.STRATUSServer.ToString(); }
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            server = (SANServer)Wizard.GetDeviceConfig();
            Wizard.SetWizardButtons(WizardButton.Next);
            Wizard.Text = "Server Roles - " + server.Hostname;
            hostnameBox.Text = server.Hostname;
            for (int i = 0; i < roleBoxes.Length; i++)
            {
                roleBoxes[i].Text = IsStratus ? StratusRoles[i] : K2Roles[i];
                // A box starts ticked only when a Role element with its role type exists under
                // this hostname. STRATUS boxes and the NAS box always start clear, since nothing
                // in the document records them.
                roleBoxes[i].Checked = !IsStratus && K2RoleTypes[i] != null && sanDesc.SANConfigXmlDoc.SelectSingleNode(
                    string.Format("/SAN/Device[@Hostname='{0}']/Roles/Role[@RoleType='{1}']", server.Hostname, K2RoleTypes[i])) != null;
            }
            return true;
        }

        protected internal override string OnWizardNext()
        {
            // Returning null keeps the wizard on this page, because WizardForm's Next handler does
            // nothing on null.
            if (!ServerSummaryPg.HostnameEntered(hostnameBox.Text.Trim(), sanDesc, server))
                return null;
            bool saved = false;
            try
            {
                // Flags are taken in checkbox order and passed by position. For example, ticking
                // only the first and fourth boxes gives {true, false, false, true, false, false}.
                bool[] r = Array.ConvertAll(roleBoxes, delegate(CheckBox box) { return box.Checked; });
                saved = IsStratus ? server.SaveStratusRoles(r[0], r[1], r[2], r[3], r[4], r[5]) : server.SaveRoles(r[0], r[1], r[2], r[3], r[4], r[5]);
            }
            catch (Exception ex)
            {
                // A throw is logged and then treated like a false return, so both cases end in the
                // same warning.
                log.Write("ServerRolesPg " + ex.Message);
            }
            if (!saved)
            {
                MessageBox.Show("The roles could not be saved on " + server.Hostname + ". Check that the server is running and reachable.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            // The document is changed only after the server has accepted the roles, so a failed
            // save leaves it as it was.
            XmlDocument doc = sanDesc.SANConfigXmlDoc;
            // Precondition: a Device element with this hostname exists in the document.
            XmlElement deviceElement = (XmlElement)doc.SelectSingleNode(string.Format("/SAN/Device[@Hostname='{0}']", server.Hostname));
            XmlNode roles = deviceElement.SelectSingleNode("Roles");
            if (roles != null)
                deviceElement.RemoveChild(roles);
            // The old Roles element is replaced wholesale, so unticking a box drops its Role. This
            // method removes no configuration elements that were made earlier.
            roles = deviceElement.AppendChild(doc.CreateElement("Roles"));
            for (int i = 0; i < roleBoxes.Length; i++)
            {
                if (!roleBoxes[i].Checked || IsStratus || K2RoleTypes[i] == null)
                    continue;
                XmlElement role = doc.CreateElement("Role");
                role.SetAttribute("RoleType", K2RoleTypes[i]);
                roles.AppendChild(role);
                // The result of ConfigurationElement is discarded; the call is made for what it
                // does to the document under the role's page name.
                server.ConfigurationElement(doc, K2RolePages[i]);
            }
            // A STRATUS server records no Role elements. Only its first box, the file system
            // server, leads to a configuration element.
            if (IsStratus && roleBoxes[0].Checked)
                server.ConfigurationElement(doc, "FileSystemServerConfiguration");
            // An empty string tells WizardForm to move to the following page.
            return "";
        }
    }
}
