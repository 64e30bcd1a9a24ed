/*
 * The closing page of the New K2 System wizard, which shows the system name and its device count
 * when it becomes active.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Last page of the New K2 System wizard: what Finish will create.
    /// </summary>
    public class CreateSANFinishPg : WizardPage
    {
        private Label summaryText;

        public CreateSANFinishPg()
        {
            this.summaryText = new Label();
            this.summaryText.Location = new Point(24, 24);
            this.summaryText.Size = new Size(520, 120);
            this.Controls.Add(this.summaryText);
            this.Name = "CreateSANFinishPg";
            this.Size = new Size(577, 407);
        }

        protected internal override bool OnSetActive()
        {
            SANDescriptor sanDesc = Wizard.GetSANConfig();
            // Only Back and Finish are offered, so this page ends the wizard.
            Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Finish);
            Wizard.Text = "New K2 system - Finish";
            summaryText.Text = string.Format("Click Finish to create the K2 system '{0}' with {1} devices. Each device is then configured from the tree.",
                sanDesc.SANName, sanDesc.SANConfigXmlDoc.SelectNodes("/SAN/Device").Count);
            return true;
        }
    }
}
