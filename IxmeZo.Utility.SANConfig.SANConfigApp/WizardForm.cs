/*
 * Form that holds WizardPages in one panel and shows one at a time, tracking the shown page in
 * current. Pages are added with AddControls, and loading the form activates the first page whose
 * OnSetActive accepts. In navigable mode, Back, Next and Finish consult the current page through
 * OnWizardBack or OnWizardNext and then OnKillActive. A page name, an empty string or null as the
 * result picks that page, the default neighbour, or staying put. Pages reach the shared descriptor
 * and device through the Get and Set methods, and WizardPageHost only adds constructors.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Hosts WizardPages one at a time. A navigable wizard is a dialog with Back, Next, Finish and
    /// Cancel; otherwise the first page is shown alone, as a property page of the tree node. The
    /// pages share the system descriptor and the device through Get/Set.
    /// </summary>
    public class WizardForm : Form
    {
        private Panel pagePanel;
        private Button backBtn;
        private Button nextBtn;
        private Button finishBtn;
        private Button cancelBtn;
        /// <summary>
        /// Starts empty so that OnLoad and OnClosed work even before AddControls.
        /// </summary>
        private WizardPage[] pages = new WizardPage[0];
        /// <summary>
        /// -1 until a page has been activated.
        /// </summary>
        private int current = -1;
        private bool isNavigable;
        private SANDescriptor sanConfig;
        private Device deviceConfig;

        public WizardForm(bool navigable)
        {
            isNavigable = navigable;
            pagePanel = new Panel();
            pagePanel.Dock = DockStyle.Fill;
            Controls.Add(pagePanel);
            // Without navigation no buttons are created, so the button fields stay null and
            // SetWizardButtons returns early.
            if (isNavigable)
            {
                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.Dock = DockStyle.Bottom;
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.Height = 36;
                // The RightToLeft flow puts the first button added at the right edge, so Cancel
                // ends up rightmost and Back leftmost.
                cancelBtn = AddButton(buttons, "Cancel", new EventHandler(cancelBtn_Click));
                finishBtn = AddButton(buttons, "Finish", new EventHandler(finishBtn_Click));
                nextBtn = AddButton(buttons, "Next >", new EventHandler(nextBtn_Click));
                backBtn = AddButton(buttons, "< Back", new EventHandler(backBtn_Click));
                Controls.Add(buttons);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MaximizeBox = false;
                MinimizeBox = false;
                ClientSize = new Size(580, 450);
            }
        }

        private Button AddButton(Control parent, string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        public bool IsNavigableWizard
        {
            get { return isNavigable; }
        }

        public void AddControls(Control[] controls)
        {
            // Each control must be a WizardPage, or the cast throws InvalidCastException.
            pages = new WizardPage[controls.Length];
            for (int i = 0; i < controls.Length; i++)
            {
                pages[i] = (WizardPage)controls[i];
                pages[i].Dock = DockStyle.Fill;
                pages[i].Visible = false;
                pagePanel.Controls.Add(pages[i]);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Step 1 means that if page 0 declines, the following pages are tried in order.
            if (pages.Length > 0)
                Activate(0, 1);
        }

        /// <summary>
        /// A property page is left when the tree selects another node and its host is closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Only a property page gets OnKillActive here, and its result is ignored. The
            // navigable wizard calls OnKillActive from its buttons instead.
            if (!isNavigable && current != -1)
                pages[current].OnKillActive();
            base.OnClosed(e);
        }

        /// <summary>
        /// Shows the page at index, or the next one in direction step when a page refuses to be
        /// active.
        /// </summary>
        private void Activate(int index, int step)
        {
            // Walks from index by step until a page accepts; for example, Activate(2, -1) with
            // pages 2 and 1 declining lands on page 0. If no page accepts, the loop runs off the
            // end and the old page stays current and visible.
            for (; index >= 0 && index < pages.Length; index += step)
            {
                // The page is made visible before OnSetActive so it is shown while it sets itself
                // up, and it is hidden again if it declines.
                pages[index].Visible = true;
                if (pages[index].OnSetActive())
                {
                    // The previous page is hidden only after the new one accepts, so a page that
                    // declines never leaves the panel blank.
                    if (current != -1 && current != index)
                        pages[current].Visible = false;
                    current = index;
                    return;
                }
                pages[index].Visible = false;
            }
        }

        private int IndexOf(string name, int defaultIndex)
        {
            // An empty name, like an unknown one, falls back to the default neighbour.
            if (name == string.Empty)
                return defaultIndex;
            for (int i = 0; i < pages.Length; i++)
            {
                if (pages[i].Name == name)
                    return i;
            }
            return defaultIndex;
        }

        public void SetWizardButtons(WizardButton buttons)
        {
            if (!isNavigable)
                return;
            backBtn.Enabled = (buttons & WizardButton.Back) != 0;
            nextBtn.Enabled = (buttons & WizardButton.Next) != 0;
            finishBtn.Enabled = (buttons & WizardButton.Finish) != 0;
            // Enter triggers Finish when Finish is enabled, and Next otherwise.
            AcceptButton = finishBtn.Enabled ? finishBtn : nextBtn;
        }

        /// <summary>
        /// Gives the current page the focus and shows the message it left for the user.
        /// </summary>
        public void ReceiveFocus()
        {
            if (current == -1)
                return;
            pages[current].Focus();
            // The message is shown once and then cleared, so it does not appear again on the next
            // focus.
            if (pages[current].ReceiveFocusMessage != string.Empty)
            {
                MessageBox.Show(pages[current].ReceiveFocusMessage, "K2 System Configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                pages[current].ReceiveFocusMessage = string.Empty;
            }
        }

        public SANDescriptor GetSANConfig()
        {
            return sanConfig;
        }

        public void SetSANConfig(SANDescriptor desc)
        {
            sanConfig = desc;
        }

        public Device GetDeviceConfig()
        {
            return deviceConfig;
        }

        public void SetDeviceConfig(Device device)
        {
            deviceConfig = device;
        }

        /// <summary>
        /// Next on the last page finishes the wizard.
        /// </summary>
        private void nextBtn_Click(object sender, EventArgs e)
        {
            // OnWizardNext is asked first and OnKillActive second, and either one can keep the
            // page.
            string next = pages[current].OnWizardNext();
            if (next != null && pages[current].OnKillActive())
            {
                // Running past the last page closes the dialog with OK instead. For example, with
                // 3 pages, current 2 and an empty result, the target is 3.
                if (IndexOf(next, current + 1) < pages.Length)
                    Activate(IndexOf(next, current + 1), 1);
                else
                    DialogResult = DialogResult.OK;
            }
        }

        private void backBtn_Click(object sender, EventArgs e)
        {
            string back = pages[current].OnWizardBack();
            if (back != null && pages[current].OnKillActive())
                Activate(IndexOf(back, current - 1), -1);
        }

        private void finishBtn_Click(object sender, EventArgs e)
        {
            // Finish runs the same checks as Next, so the current page stores and validates its
            // input before the dialog closes.
            if (pages[current].OnWizardNext() != null && pages[current].OnKillActive())
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }

    /// <summary>
    /// The parameterless constructor gives a navigable wizard.
    /// </summary>
    public class WizardPageHost : WizardForm
    {
        public WizardPageHost() : base(true)
        {
        }

        public WizardPageHost(bool navigable) : base(navigable)
        {
        }
    }
}
