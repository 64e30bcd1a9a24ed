/*
 * Wizard page that shows a server's software configuration, read-only. It asks the server for the
 * configuration and, if nothing comes back, falls back to the copy stored in the device's
 * SoftwareConfiguration element and leaves a message for the user. On Next the shown text is
 * written back into that element: as XML when it parses, and as plain text otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// The software installed on a server (ServerSwConfiguration), kept as its
    /// SoftwareConfiguration page.
    /// </summary>
    public class ServerSwConfigPg : WizardPage
    {
        private TextBox swConfigBox;
        private SANDescriptor sanDesc;
        private SANServer server;

        public ServerSwConfigPg()
        {
            this.swConfigBox = new TextBox();
            this.swConfigBox.Multiline = true;
            this.swConfigBox.ReadOnly = true;
            this.swConfigBox.ScrollBars = ScrollBars.Both;
            this.swConfigBox.Dock = DockStyle.Fill;
            this.Controls.Add(this.swConfigBox);
            this.Name = "ServerSwConfigPg";
            this.Size = new Size(556, 376);
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            server = (SANServer)Wizard.GetDeviceConfig();
            if (Wizard.IsNavigableWizard)
            {
                Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next);
                Wizard.Text = "Software Configuration - " + server.Hostname;
            }
            string swConfig = string.Empty;
            try
            {
                // A throw is only logged. swConfig then stays empty and the stored copy is used
                // instead.
                server.SoftwareConfiguration.GetSoftwareConfiguration(ref swConfig);
            }
            catch (Exception ex)
            {
                log.Write("ServerSwConfigPg " + ex.Message);
            }
            if (swConfig == string.Empty)
            {
                swConfig = server.ConfigurationElement(sanDesc.SANConfigXmlDoc, "SoftwareConfiguration").InnerXml;
                // If both sources are empty, the box stays empty and Next will refuse to leave the
                // page.
                receiveFocusMessage = "Unable to retrieve the software configuration from the device";
            }
            swConfigBox.Text = swConfig;
            return true;
        }

        protected internal override string OnWizardNext()
        {
            // Empty only when neither the server nor the stored element gave any text.
            if (swConfigBox.Text == string.Empty)
            {
                MessageBox.Show("The software configuration could not be retrieved from " + server.Hostname + ".", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            try
            {
                // Assigning InnerXml parses the text. Text that is not well-formed XML throws
                // XmlException and is stored escaped through InnerText instead, so the content is
                // kept either way.
                server.ConfigurationElement(sanDesc.SANConfigXmlDoc, "SoftwareConfiguration").InnerXml = swConfigBox.Text;
            }
            catch (System.Xml.XmlException)
            {
                server.ConfigurationElement(sanDesc.SANConfigXmlDoc, "SoftwareConfiguration").InnerText = swConfigBox.Text;
            }
            return "";
        }
    }
}
