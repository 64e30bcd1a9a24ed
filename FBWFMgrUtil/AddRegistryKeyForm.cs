/*
 * A fixed modal dialog collects a class key abbreviation, a relative key path and a file name,
 * which the caller reads through the three properties after it closes. OK and Cancel close it
 * through their DialogResult values, and Enter and Esc press them.
 */
using System;
using System.Windows.Forms;

namespace FBWFMgrUtil
{
    /// <summary>
    /// Asks for a registry key to monitor: its class key abbreviation, the key path relative to it
    /// and the file name (without ".rgf") the registry filter saves it to.
    /// </summary>
    public class AddRegistryKeyForm : System.Windows.Forms.Form
    {
        public AddRegistryKeyForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent fills the list; with DropDownList style, ClassKey is
            // then always one of the five abbreviations, HKLM until changed.
            comboClassKey.SelectedIndex = 0;
        }

        public string ClassKey
        {
            get { return comboClassKey.Text; }
        }

        public string RelativeKey
        {
            // Trimmed only; nothing here rejects an empty value.
            get { return textBoxRelativeKey.Text.Trim(); }
        }

        public string FileName
        {
            get { return textBoxFileName.Text.Trim(); }
        }

        private System.Windows.Forms.Label lblClassKey;
        private System.Windows.Forms.Label lblRelativeKey;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.Label lblExtension;
        private System.Windows.Forms.ComboBox comboClassKey;
        private System.Windows.Forms.TextBox textBoxRelativeKey;
        private System.Windows.Forms.TextBox textBoxFileName;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        private void InitializeComponent()
        {
            this.lblClassKey = new System.Windows.Forms.Label();
            this.lblRelativeKey = new System.Windows.Forms.Label();
            this.lblFileName = new System.Windows.Forms.Label();
            this.lblExtension = new System.Windows.Forms.Label();
            this.comboClassKey = new System.Windows.Forms.ComboBox();
            this.textBoxRelativeKey = new System.Windows.Forms.TextBox();
            this.textBoxFileName = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblClassKey
            // 
            this.lblClassKey.AutoSize = true;
            this.lblClassKey.Location = new System.Drawing.Point(12, 15);
            this.lblClassKey.Text = "Class Key:";
            // 
            // comboClassKey
            // 
            this.comboClassKey.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboClassKey.Items.AddRange(new object[] {
            "HKLM",
            "HKCU",
            "HKU",
            "HKCR",
            "HKCC"});
            this.comboClassKey.Location = new System.Drawing.Point(95, 12);
            this.comboClassKey.Size = new System.Drawing.Size(80, 21);
            this.comboClassKey.TabIndex = 0;
            // 
            // lblRelativeKey
            // 
            this.lblRelativeKey.AutoSize = true;
            this.lblRelativeKey.Location = new System.Drawing.Point(12, 45);
            this.lblRelativeKey.Text = "Relative Key:";
            // 
            // textBoxRelativeKey
            // 
            this.textBoxRelativeKey.Location = new System.Drawing.Point(95, 42);
            this.textBoxRelativeKey.Size = new System.Drawing.Size(300, 20);
            this.textBoxRelativeKey.TabIndex = 1;
            // 
            // lblFileName
            // 
            this.lblFileName.AutoSize = true;
            this.lblFileName.Location = new System.Drawing.Point(12, 75);
            this.lblFileName.Text = "File Name:";
            // 
            // textBoxFileName
            // 
            this.textBoxFileName.Location = new System.Drawing.Point(95, 72);
            this.textBoxFileName.Size = new System.Drawing.Size(160, 20);
            this.textBoxFileName.TabIndex = 2;
            // 
            // lblExtension
            // 
            this.lblExtension.AutoSize = true;
            this.lblExtension.Location = new System.Drawing.Point(258, 75);
            this.lblExtension.Text = ".rgf";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(239, 108);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(320, 108);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            // 
            // AddRegistryKeyForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(409, 143);
            this.Controls.Add(this.lblClassKey);
            this.Controls.Add(this.comboClassKey);
            this.Controls.Add(this.lblRelativeKey);
            this.Controls.Add(this.textBoxRelativeKey);
            this.Controls.Add(this.lblFileName);
            this.Controls.Add(this.textBoxFileName);
            this.Controls.Add(this.lblExtension);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Monitored Key";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
