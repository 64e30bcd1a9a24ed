/*
 * A fixed-size modal dialog for choosing the type of device to add. The drop-down is filled from
 * DeviceTypeEnum, with XCode left out, and opens on the first remaining type. The caller may set
 * SANType to retitle the dialog, and reads DeviceType after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// Asks the type of device to add to a K2 system.
    /// </summary>
    public class AddDeviceDlg : Form
    {
        private ComboBox typeBox;
        private string sanType = string.Empty;

        public AddDeviceDlg()
        {
            Label label = new Label();
            Button okBtn = new Button();
            Button cancelBtn = new Button();
            this.typeBox = new ComboBox();
            label.Text = "Type of the device to add:";
            label.Location = new Point(12, 16);
            label.Size = new Size(280, 20);
            this.typeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Follows the enum's declared order, so the list order and the default choice change
            // when DeviceTypeEnum does.
            foreach (DeviceTypeEnum type in Enum.GetValues(typeof(DeviceTypeEnum)))
            {
                if (type != DeviceTypeEnum.XCode)
                    this.typeBox.Items.Add(type);
            }
            // Together with DropDownList, this keeps an item always selected, so DeviceType's cast
            // has something to work on.
            this.typeBox.SelectedIndex = 0;
            this.typeBox.Location = new Point(12, 40);
            this.typeBox.Size = new Size(280, 21);
            okBtn.Text = "OK";
            okBtn.DialogResult = DialogResult.OK;
            okBtn.Location = new Point(136, 76);
            cancelBtn.Text = "Cancel";
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Location = new Point(218, 76);
            this.Controls.AddRange(new Control[] { label, this.typeBox, okBtn, cancelBtn });
            this.AcceptButton = okBtn;
            this.CancelButton = cancelBtn;
            this.ClientSize = new Size(305, 112);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Device";
        }

        public string SANType
        {
            get { return sanType; }
            set
            {
                sanType = value;
                // Only the title follows the value; the type list is the same whatever is set.
                Text = "Add Device to a " + value + " K2 system";
            }
        }

        public DeviceTypeEnum DeviceType
        {
            // Unboxes the selected enum value, since the items are the enum values themselves.
            get { return (DeviceTypeEnum)typeBox.SelectedItem; }
        }
    }
}
