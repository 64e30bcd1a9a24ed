/*
 * A wizard page for a server's database role. It shows whether the database is installed, its
 * schema version and whether it is in use, and lets the role be switched on or off. OnSetActive
 * loads the server and its DatabaseServerConfiguration element and queries the server. The page
 * activates even when the query fails. Apply changes the server first and writes the Enabled
 * attribute and saves only on success.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// A database server's state (DatabaseServerConfiguration: installed, schema, in use) and
    /// whether the role is enabled.
    /// </summary>
    public class DbConfigPg : WizardPage
    {
        private Label stateText;
        private CheckBox enabledBox;
        private SANDescriptor sanDesc;
        private SANServer server;
        private XmlElement element;

        public DbConfigPg()
        {
            Button applyBtn = new Button();
            this.stateText = new Label();
            this.enabledBox = new CheckBox();
            this.stateText.Location = new Point(24, 24);
            this.stateText.Size = new Size(500, 40);
            this.enabledBox.Text = "Database server enabled";
            this.enabledBox.Location = new Point(24, 72);
            this.enabledBox.Size = new Size(300, 24);
            this.enabledBox.Name = "enabledBox";
            applyBtn.Text = "Apply";
            applyBtn.Location = new Point(24, 108);
            applyBtn.Click += new EventHandler(this.applyBtn_Click);
            this.Controls.AddRange(new Control[] { this.stateText, this.enabledBox, applyBtn });
            this.Name = "DbConfigPg";
            this.Size = new Size(556, 376);
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            server = (SANServer)Wizard.GetDeviceConfig();
            element = server.ConfigurationElement(sanDesc.SANConfigXmlDoc, "DatabaseServerConfiguration");
            // Unlike the CIFS page, a missing attribute counts as enabled; only an explicit
            // "False" unchecks the box.
            enabledBox.Checked = element.GetAttribute("Enabled") != Boolean.FalseString;
            bool installed = false;
            bool inUse = false;
            string schemaVer = string.Empty;
            try
            {
                // IsDatabaseInUse is asked only when the first query succeeds; if either fails or
                // throws, the fallback text below is shown.
                if (server.DbConfiguration.GetDatabaseServerInformation(ref installed, ref schemaVer) && server.DbConfiguration.IsDatabaseInUse(out inUse))
                {
                    stateText.Text = string.Format("Installed: {0}, schema version: {1}, in use: {2}", installed, schemaVer, inUse);
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Write("DbConfigPg " + ex.Message);
            }
            stateText.Text = "Unable to retrieve the database state from the server.";
            // Returns true in both cases, so a failed query does not block the page.
            return true;
        }

        private void applyBtn_Click(object sender, EventArgs e)
        {
            bool applied = false;
            try
            {
                // An exception is logged and treated as a failed apply, leaving the document
                // unchanged.
                applied = enabledBox.Checked ? server.DbConfiguration.Enable() : server.DbConfiguration.Disable();
            }
            catch (Exception ex)
            {
                log.Write("DbConfigPg " + ex.Message);
            }
            if (!applied)
            {
                MessageBox.Show("The database server setting could not be applied on " + server.Hostname + ".", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            element.SetAttribute("Enabled", enabledBox.Checked.ToString());
            sanDesc.SaveSanConfig(false);
        }
    }
}
