/*
 * Modal dialog that asks for a new system name, prefilled with the current one. It keeps an OK
 * close from going through until SANDescriptor.CheckSANName accepts the trimmed text, so callers
 * can read SANName after ShowDialog returns OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Asks the new name of a K2 system.
    /// </summary>
    public class RenameSANDlg : Form
    {
        private TextBox nameBox;

        public RenameSANDlg(SANDescriptor sanDesc)
        {
            Label label = new Label();
            Button okBtn = new Button();
            Button cancelBtn = new Button();
            this.nameBox = new TextBox();
            label.Text = "New name of the K2 system '" + sanDesc.SANName + "':";
            label.Location = new Point(12, 16);
            label.Size = new Size(280, 20);
            this.nameBox.Text = sanDesc.SANName;
            this.nameBox.Location = new Point(12, 40);
            this.nameBox.Size = new Size(280, 20);
            okBtn.Text = "OK";
            // Because the buttons carry DialogResult values, they close the modal dialog without
            // click handlers, and OnFormClosing vets only the OK case.
            okBtn.DialogResult = DialogResult.OK;
            okBtn.Location = new Point(136, 76);
            cancelBtn.Text = "Cancel";
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Location = new Point(218, 76);
            this.Controls.AddRange(new Control[] { label, this.nameBox, okBtn, cancelBtn });
            this.AcceptButton = okBtn;
            this.CancelButton = cancelBtn;
            this.ClientSize = new Size(305, 112);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Rename";
        }

        /// <summary>
        /// OK closes the dialog only with a name the system's file can take.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only an OK close is checked, so Cancel and Esc still close the dialog. Cancelling
            // the event keeps the dialog open with the text as typed, and no message is shown
            // here.
            if (DialogResult == DialogResult.OK && !SANDescriptor.CheckSANName(SANName))
                e.Cancel = true;
            base.OnFormClosing(e);
        }

        public string SANName
        {
            // Trimmed, so surrounding spaces neither fail the check nor end up in the name.
            get { return nameBox.Text.Trim(); }
        }
    }
}
