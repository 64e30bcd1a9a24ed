/*
 * Modal dialog that asks for the type of one K2 system, whether it is redundant and whether it is
 * used for live production. The caller sets SANName to label the question, shows the dialog, and
 * on OK reads SANType, Redundant and LiveProduction. The OK and Cancel buttons carry their
 * DialogResult, so clicking either one closes the dialog and ShowDialog returns that result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Asks the type of a K2 system found in an imported SiteConfig file; SANType is one of the
    /// CreateSANPg1 types.
    /// </summary>
    public class GetSANTypeDlg : Form
    {
        private Label sanLabel;
        private ComboBox typeBox;
        private CheckBox redundantBox;
        private CheckBox liveProductionBox;

        public GetSANTypeDlg()
        {
            Button okBtn = new Button();
            Button cancelBtn = new Button();
            this.sanLabel = new Label();
            this.typeBox = new ComboBox();
            this.redundantBox = new CheckBox();
            this.liveProductionBox = new CheckBox();
            this.sanLabel.Location = new Point(12, 12);
            this.sanLabel.Size = new Size(300, 20);
            this.typeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The types come from CreateSANPg1.Types with the first one preselected, so SANType is
            // never null. Its items must be strings for the cast in SANType to work.
            this.typeBox.Items.AddRange(CreateSANPg1.Types);
            this.typeBox.SelectedIndex = 0;
            this.typeBox.Location = new Point(12, 40);
            this.typeBox.Size = new Size(300, 21);
            this.redundantBox.Text = "Redundant";
            // Redundant starts checked and live production starts unchecked.
            this.redundantBox.Checked = true;
            this.redundantBox.Location = new Point(12, 72);
            this.liveProductionBox.Text = "Live production";
            this.liveProductionBox.Location = new Point(140, 72);
            this.liveProductionBox.Size = new Size(160, 24);
            okBtn.Text = "OK";
            okBtn.DialogResult = DialogResult.OK;
            okBtn.Location = new Point(156, 108);
            cancelBtn.Text = "Cancel";
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Location = new Point(238, 108);
            this.Controls.AddRange(new Control[] { this.sanLabel, this.typeBox, this.redundantBox, this.liveProductionBox, okBtn, cancelBtn });
            // Enter acts as OK and Escape acts as Cancel.
            this.AcceptButton = okBtn;
            this.CancelButton = cancelBtn;
            this.ClientSize = new Size(326, 144);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "K2 System Type";
        }

        public string SANName
        {
            // Write-only: the name is used only in the label text.
            set { sanLabel.Text = "Type of the K2 system '" + value + "':"; }
        }

        public string SANType
        {
            get { return (string)typeBox.SelectedItem; }
        }

        public bool Redundant
        {
            get { return redundantBox.Checked; }
        }

        public bool LiveProduction
        {
            get { return liveProductionBox.Checked; }
        }
    }
}
