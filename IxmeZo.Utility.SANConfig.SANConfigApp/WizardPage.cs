using System.Windows.Forms;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// One page of a WizardForm. OnWizardNext and OnWizardBack return null to stay on the page,
    /// "" to move on, or the Name of the page to go to.
    /// </summary>
    public class WizardPage : UserControl
    {
        protected Logger log;
        // Shown by the host when it gives the page the focus, then cleared.
        protected string receiveFocusMessage = string.Empty;

        public WizardPage()
        {
            log = new Logger();
            log.CreateLog("IxmeZo K2 Config");
        }

        public WizardForm Wizard
        {
            get { return FindForm() as WizardForm; }
        }

        public string ReceiveFocusMessage
        {
            get { return receiveFocusMessage; }
            set { receiveFocusMessage = value; }
        }

        protected internal virtual bool OnSetActive()
        {
            return true;
        }

        protected internal virtual bool OnKillActive()
        {
            return true;
        }

        protected internal virtual string OnWizardNext()
        {
            return "";
        }

        protected internal virtual string OnWizardBack()
        {
            return "";
        }
    }
}
