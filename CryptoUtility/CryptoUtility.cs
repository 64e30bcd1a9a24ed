/*
 * Encrypts a user name and password with the machine's RSA key container, shows the Base64
 * ciphertext for copying, and decrypts a pasted Base64 value back to text. The Encrypt click
 * widens each input with EncryptHelper, encrypts it through SecurityLib.Crypto.Encrypt and
 * Base64-encodes it into read-only boxes. The Copy buttons move those boxes to the clipboard. The
 * Decrypt click hands the pasted text to SecurityLib.Crypto.DecryptData, which opens the same
 * container.
 */
namespace CryptoUtility
{
	using System;
	using System.Windows.Forms;
	using System.Security;
	using System.Security.Cryptography;
	using System.Text;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;

	/// <summary>
	/// Window to encrypt a user name and password with the machine key, copy the results, and
	/// decrypt a pasted value.
	/// </summary>
	public class CryptoUtility : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox uxTextBox_UserName;
		private System.Windows.Forms.TextBox uxTextBox_Password;
		private System.Windows.Forms.Label uxLabel_UserName;
		private System.Windows.Forms.Label uxLabel_Password;
		private System.Windows.Forms.Button uxButton_Encrypt;
		private System.Windows.Forms.TextBox uxTextBox_EPassword;
		private System.Windows.Forms.TextBox uxTextBox_EUserName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button uxButtonCopyUser;
		private System.Windows.Forms.Button uxButtonCopyPwd;
		private System.Windows.Forms.Button uxButton_Show;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem mustBeUsedOnLocalToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem duringEncryptionToolStripMenuItem;
		private System.Windows.Forms.Button uxButton_Decrypt;
		private System.Windows.Forms.TextBox uxTextBox_DecryptedString;
		private System.Windows.Forms.TextBox uxTextBox_EncryptedString;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;

		public CryptoUtility()
		{
			// Creates every control and wires the Click handlers; the handlers read the fields set
			// here, so this must run first.
			InitializeComponent();
		}

		/// <summary>
		/// Must give the same byte layout as CryptoConsole.EncryptHelper, because DecryptData reads
		/// the output of both.
		/// </summary>
		unsafe private byte[] EncryptHelper(string str)
		{
			// Turn the string into an array of bytes
			var bytes = System.Text.Encoding.UTF8.GetBytes(str);
			// Create a secure string with the characters in that array
			var secure = new SecureString();
			// One char per UTF-8 byte, so a string of n UTF-8 bytes yields 2n output bytes.
			foreach (byte b in bytes)
			{
				char chr = (char)b;
				secure.AppendChar(chr);
			}

			IntPtr bstr;
			int skip = 0;
			byte[] bytez;
			bstr = Marshal.SecureStringToGlobalAllocUnicode(secure);
			// SecureString.Length counts chars, and the unmanaged Unicode copy holds 2 bytes each:
			// "DemoAdmin" gives 9 chars and 18 bytes.
			bytez = new byte[skip + (secure.Length * 2)];
			byte* source = (byte*)bstr;
			for (int i = 0; i < bytez.Length - skip; i++)
			{
				bytez[i + skip] = source[i];
				// Each unmanaged byte is zeroed as soon as it is copied.
				source[i] = 0;
			}
			// Frees the unmanaged copy and disposes the SecureString once the managed array holds
			// the bytes.
			Marshal.ZeroFreeGlobalAllocUnicode(bstr);
			secure.Dispose();
			return bytez;
		}

		/// <summary>
		/// Output differs on every click because PKCS#1 v1.5 padding is random, and any of the
		/// outputs decrypts. With a 1024-bit key, a 9-character ASCII name becomes 18 bytes, one
		/// 128-byte block and 172 Base64 characters. Empty input gives an empty string.
		/// </summary>
		private void uxButton_Encrypt_Click(object sender, System.EventArgs e)
		{
			String usr = uxTextBox_UserName.Text;
			String pwd = uxTextBox_Password.Text;

			// The container name and machine-store flag must match DecryptData and CryptoConsole,
			// or the output can't be decrypted or checked there.
			var csp = new CspParameters();
			csp.KeyContainerName = "StratusMachineKey";
			csp.Flags = CspProviderFlags.UseMachineKeyStore;

			// One provider encrypts both values and is disposed after both boxes are filled.
			using (var rsaCSP = new RSACryptoServiceProvider(csp))
			{
				// More than 4096 UTF-8 bytes widen past 8192 bytes, and Encrypt throws
				// ArgumentException.
				var eusr = Convert.ToBase64String(SecurityLib.Crypto.Encrypt(rsaCSP, EncryptHelper(usr)));
				var epwd = Convert.ToBase64String(SecurityLib.Crypto.Encrypt(rsaCSP, EncryptHelper(pwd)));
				uxTextBox_EUserName.Text = eusr;
				uxTextBox_EPassword.Text = epwd;
			}
		}

		private void uxButtonCopyUser_Click(object sender, System.EventArgs e)
		{
			// Clipboard.SetText throws on an empty string, so an empty box is skipped.
			if (uxTextBox_EUserName.Text != String.Empty)
				Clipboard.SetText(uxTextBox_EUserName.Text);
		}

		private void uxButtonCopyPwd_Click(object sender, System.EventArgs e)
		{
			// Same empty-box guard as the user copy button.
			if (uxTextBox_EPassword.Text != String.Empty)
				Clipboard.SetText(uxTextBox_EPassword.Text);
		}

		private void uxButton_Show_Click(object sender, System.EventArgs e)
		{
			// The box starts masked, because InitializeComponent sets UseSystemPasswordChar to
			// true.
			uxTextBox_Password.UseSystemPasswordChar = !uxTextBox_Password.UseSystemPasswordChar;
			// The button text names the next action: "Show" while the password is masked.
			uxButton_Show.Text = uxTextBox_Password.UseSystemPasswordChar ? "Show" : "Hide";
		}

		private void uxButton_Decrypt_Click(object sender, System.EventArgs e)
		{
			// The input must be Base64 whose decoded length is a multiple of 128, encrypted with
			// this machine's key container; otherwise DecryptData throws and the reason is shown.
			try
			{
				var decStr = SecurityLib.Crypto.DecryptData(uxTextBox_EncryptedString.Text);
				// The plaintext lands in a read-only box.
				uxTextBox_DecryptedString.Text = decStr;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Cannot decrypt the string. " + ex.Message);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never assigns components, so it stays null and only base.Dispose
			// runs.
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Fixes the window at 450 by 350 and makes every output box read-only, while the
		/// encrypted-string box stays editable for pasting. The Help menu items have no Click
		/// handlers and only show text.
		/// </summary>
		private void InitializeComponent()
		{
			this.uxTextBox_UserName = new System.Windows.Forms.TextBox();
			this.uxTextBox_Password = new System.Windows.Forms.TextBox();
			this.uxLabel_UserName = new System.Windows.Forms.Label();
			this.uxLabel_Password = new System.Windows.Forms.Label();
			this.uxButton_Encrypt = new System.Windows.Forms.Button();
			this.uxTextBox_EPassword = new System.Windows.Forms.TextBox();
			this.uxTextBox_EUserName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.uxButtonCopyUser = new System.Windows.Forms.Button();
			this.uxButtonCopyPwd = new System.Windows.Forms.Button();
			this.uxButton_Show = new System.Windows.Forms.Button();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mustBeUsedOnLocalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.duringEncryptionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.uxButton_Decrypt = new System.Windows.Forms.Button();
			this.uxTextBox_DecryptedString = new System.Windows.Forms.TextBox();
			this.uxTextBox_EncryptedString = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// uxTextBox_UserName
			// 
			this.uxTextBox_UserName.Location = new System.Drawing.Point(139, 33);
			this.uxTextBox_UserName.Name = "uxTextBox_UserName";
			this.uxTextBox_UserName.Size = new System.Drawing.Size(183, 20);
			this.uxTextBox_UserName.TabIndex = 0;
			this.uxTextBox_UserName.Text = "DemoAdmin";
			// 
			// uxTextBox_Password
			// 
			this.uxTextBox_Password.Location = new System.Drawing.Point(139, 64);
			this.uxTextBox_Password.Name = "uxTextBox_Password";
			this.uxTextBox_Password.Size = new System.Drawing.Size(183, 20);
			this.uxTextBox_Password.TabIndex = 1;
			this.uxTextBox_Password.Text = "<password>";
			this.uxTextBox_Password.UseSystemPasswordChar = true;
			// 
			// uxLabel_UserName
			// 
			this.uxLabel_UserName.AutoSize = true;
			this.uxLabel_UserName.Location = new System.Drawing.Point(70, 36);
			this.uxLabel_UserName.Name = "uxLabel_UserName";
			this.uxLabel_UserName.Size = new System.Drawing.Size(63, 13);
			this.uxLabel_UserName.TabIndex = 2;
			this.uxLabel_UserName.Text = "User Name:";
			// 
			// uxLabel_Password
			// 
			this.uxLabel_Password.AutoSize = true;
			this.uxLabel_Password.Location = new System.Drawing.Point(70, 67);
			this.uxLabel_Password.Name = "uxLabel_Password";
			this.uxLabel_Password.Size = new System.Drawing.Size(56, 13);
			this.uxLabel_Password.TabIndex = 3;
			this.uxLabel_Password.Text = "Password:";
			// 
			// uxButton_Encrypt
			// 
			this.uxButton_Encrypt.Location = new System.Drawing.Point(177, 94);
			this.uxButton_Encrypt.Name = "uxButton_Encrypt";
			this.uxButton_Encrypt.Size = new System.Drawing.Size(75, 23);
			this.uxButton_Encrypt.TabIndex = 4;
			this.uxButton_Encrypt.Text = "Encrypt";
			this.uxButton_Encrypt.UseVisualStyleBackColor = true;
			this.uxButton_Encrypt.Click += new System.EventHandler(this.uxButton_Encrypt_Click);
			// 
			// uxTextBox_EPassword
			// 
			this.uxTextBox_EPassword.BackColor = System.Drawing.SystemColors.Window;
			this.uxTextBox_EPassword.Location = new System.Drawing.Point(7, 180);
			this.uxTextBox_EPassword.Name = "uxTextBox_EPassword";
			this.uxTextBox_EPassword.ReadOnly = true;
			this.uxTextBox_EPassword.Size = new System.Drawing.Size(338, 20);
			this.uxTextBox_EPassword.TabIndex = 6;
			// 
			// uxTextBox_EUserName
			// 
			this.uxTextBox_EUserName.BackColor = System.Drawing.SystemColors.Window;
			this.uxTextBox_EUserName.Location = new System.Drawing.Point(7, 136);
			this.uxTextBox_EUserName.Name = "uxTextBox_EUserName";
			this.uxTextBox_EUserName.ReadOnly = true;
			this.uxTextBox_EUserName.Size = new System.Drawing.Size(338, 20);
			this.uxTextBox_EUserName.TabIndex = 5;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 120);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(63, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "User Name:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(7, 164);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Password:";
			// 
			// uxButtonCopyUser
			// 
			this.uxButtonCopyUser.Location = new System.Drawing.Point(351, 134);
			this.uxButtonCopyUser.Name = "uxButtonCopyUser";
			this.uxButtonCopyUser.Size = new System.Drawing.Size(75, 23);
			this.uxButtonCopyUser.TabIndex = 9;
			this.uxButtonCopyUser.Text = "Copy User";
			this.uxButtonCopyUser.UseVisualStyleBackColor = true;
			this.uxButtonCopyUser.Click += new System.EventHandler(this.uxButtonCopyUser_Click);
			// 
			// uxButtonCopyPwd
			// 
			this.uxButtonCopyPwd.Location = new System.Drawing.Point(351, 180);
			this.uxButtonCopyPwd.Name = "uxButtonCopyPwd";
			this.uxButtonCopyPwd.Size = new System.Drawing.Size(75, 23);
			this.uxButtonCopyPwd.TabIndex = 10;
			this.uxButtonCopyPwd.Text = "Copy Pwd";
			this.uxButtonCopyPwd.UseVisualStyleBackColor = true;
			this.uxButtonCopyPwd.Click += new System.EventHandler(this.uxButtonCopyPwd_Click);
			// 
			// uxButton_Show
			// 
			this.uxButton_Show.Location = new System.Drawing.Point(328, 62);
			this.uxButton_Show.Name = "uxButton_Show";
			this.uxButton_Show.Size = new System.Drawing.Size(75, 23);
			this.uxButton_Show.TabIndex = 11;
			this.uxButton_Show.Text = "Show";
			this.uxButton_Show.UseVisualStyleBackColor = true;
			this.uxButton_Show.Click += new System.EventHandler(this.uxButton_Show_Click);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(434, 24);
			this.menuStrip1.TabIndex = 12;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mustBeUsedOnLocalToolStripMenuItem,
            this.duringEncryptionToolStripMenuItem});
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.aboutToolStripMenuItem.Text = "Help";
			// 
			// mustBeUsedOnLocalToolStripMenuItem
			// 
			this.mustBeUsedOnLocalToolStripMenuItem.Name = "mustBeUsedOnLocalToolStripMenuItem";
			this.mustBeUsedOnLocalToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.mustBeUsedOnLocalToolStripMenuItem.Text = "Must be used on local host machine";
			// 
			// duringEncryptionToolStripMenuItem
			// 
			this.duringEncryptionToolStripMenuItem.Name = "duringEncryptionToolStripMenuItem";
			this.duringEncryptionToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.duringEncryptionToolStripMenuItem.Text = "during encryption";
			// 
			// uxButton_Decrypt
			// 
			this.uxButton_Decrypt.Location = new System.Drawing.Point(351, 250);
			this.uxButton_Decrypt.Name = "uxButton_Decrypt";
			this.uxButton_Decrypt.Size = new System.Drawing.Size(75, 23);
			this.uxButton_Decrypt.TabIndex = 13;
			this.uxButton_Decrypt.Text = "Decrypt";
			this.uxButton_Decrypt.UseVisualStyleBackColor = true;
			this.uxButton_Decrypt.Click += new System.EventHandler(this.uxButton_Decrypt_Click);
			// 
			// uxTextBox_DecryptedString
			// 
			this.uxTextBox_DecryptedString.BackColor = System.Drawing.SystemColors.Window;
			this.uxTextBox_DecryptedString.Location = new System.Drawing.Point(7, 271);
			this.uxTextBox_DecryptedString.Name = "uxTextBox_DecryptedString";
			this.uxTextBox_DecryptedString.ReadOnly = true;
			this.uxTextBox_DecryptedString.Size = new System.Drawing.Size(338, 20);
			this.uxTextBox_DecryptedString.TabIndex = 15;
			// 
			// uxTextBox_EncryptedString
			// 
			this.uxTextBox_EncryptedString.BackColor = System.Drawing.SystemColors.Window;
			this.uxTextBox_EncryptedString.Location = new System.Drawing.Point(7, 232);
			this.uxTextBox_EncryptedString.Name = "uxTextBox_EncryptedString";
			this.uxTextBox_EncryptedString.Size = new System.Drawing.Size(338, 20);
			this.uxTextBox_EncryptedString.TabIndex = 14;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(7, 216);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(85, 13);
			this.label3.TabIndex = 16;
			this.label3.Text = "Encrypted String";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(7, 255);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(86, 13);
			this.label4.TabIndex = 17;
			this.label4.Text = "Decrypted String";
			// 
			// CryptoUtility
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(434, 312);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.uxTextBox_DecryptedString);
			this.Controls.Add(this.uxTextBox_EncryptedString);
			this.Controls.Add(this.uxButton_Decrypt);
			this.Controls.Add(this.uxButton_Show);
			this.Controls.Add(this.uxButtonCopyPwd);
			this.Controls.Add(this.uxButtonCopyUser);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.uxTextBox_EPassword);
			this.Controls.Add(this.uxTextBox_EUserName);
			this.Controls.Add(this.uxButton_Encrypt);
			this.Controls.Add(this.uxLabel_Password);
			this.Controls.Add(this.uxLabel_UserName);
			this.Controls.Add(this.uxTextBox_Password);
			this.Controls.Add(this.uxTextBox_UserName);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.MaximumSize = new System.Drawing.Size(450, 350);
			this.MinimumSize = new System.Drawing.Size(450, 350);
			this.Name = "CryptoUtility";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CryptoUtility";
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
