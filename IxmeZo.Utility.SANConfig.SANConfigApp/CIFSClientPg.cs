/*
 * A wizard page that turns third-party CIFS client support on or off for a server. OnSetActive
 * loads the server and its ThirdPartyCIFSConfiguration element from the system document and shows
 * the stored state. Apply changes the server first. Only when that succeeds is the element updated
 * and the configuration saved, so the document never records a setting the server refused.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Whether a server serves third-party CIFS clients (FileSystemClientConfiguration Enable and
    /// Disable).
    /// </summary>
    public class CIFSClientPg : WizardPage
    {
        private CheckBox enabledBox;
        private SANDescriptor sanDesc;
        private SANServer server;
        private XmlElement element;

        public CIFSClientPg()
        {
            Button applyBtn = new Button();
            this.enabledBox = new CheckBox();
            this.enabledBox.Text = "Third-party CIFS clients enabled";
            this.enabledBox.Location = new Point(24, 24);
            this.enabledBox.Size = new Size(300, 24);
            this.enabledBox.Name = "enabledBox";
            applyBtn.Text = "Apply";
            applyBtn.Location = new Point(24, 64);
            applyBtn.Click += new EventHandler(this.applyBtn_Click);
            this.Controls.AddRange(new Control[] { this.enabledBox, applyBtn });
            this.Name = "CIFSClientPg";
            this.Size = new Size(556, 376);
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            server = (SANServer)Wizard.GetDeviceConfig();
            element = server.ConfigurationElement(sanDesc.SANConfigXmlDoc, "ThirdPartyCIFSConfiguration");
            // A missing attribute reads as "", which is not "True", so the box starts unchecked.
            enabledBox.Checked = element.GetAttribute("Enabled") == Boolean.TrueString;
            return true;
        }

        private void applyBtn_Click(object sender, EventArgs e)
        {
            bool applied = false;
            try
            {
                // An exception is logged and treated the same as a false return.
                applied = enabledBox.Checked ? server.FSClientConfiguration.Enable() : server.FSClientConfiguration.Disable();
            }
            catch (Exception ex)
            {
                log.Write("CIFSClientPg " + ex.Message);
            }
            if (!applied)
            {
                MessageBox.Show("The CIFS setting could not be applied on " + server.Hostname + ".", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            element.SetAttribute("Enabled", enabledBox.Checked.ToString());
            sanDesc.SaveSanConfig(false);
        }
    }
}
