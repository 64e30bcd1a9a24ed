/*
 * Fixed-size notice window with no control box, centred on screen, whose only content is a centred
 * message set through WaitText.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Modeless notice shown while the configuration is read or retrieved.
    /// </summary>
    public class WaitDlg : Form
    {
        private Label waitLabel;

        public WaitDlg()
        {
            this.waitLabel = new Label();
            this.waitLabel.Dock = DockStyle.Fill;
            this.waitLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(this.waitLabel);
            this.ClientSize = new Size(360, 80);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "K2 System Configuration";
        }

        public string WaitText
        {
            get { return waitLabel.Text; }
            set
            {
                waitLabel.Text = value;
                // Refresh repaints the label at once, so the new text appears even while the
                // caller keeps the UI thread busy without pumping messages.
                waitLabel.Refresh();
            }
        }
    }
}
