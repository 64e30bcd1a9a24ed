/*
 * These tests cover the CryptoUtility window, its console run, and SecurityLib.Crypto's chunked
 * RSA encryption. They use the machine-store key container that the code under test decrypts with.
 * The console test runs the program against a state directory whose registry is kept in files, and
 * checks that stored credentials are encrypted on the first run and left untouched on later runs.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Windows.Forms;
	using Xunit;

	public class CryptoUtilityTests
	{
		const string VfsKey = @"SOFTWARE\IxmeZo Group\MAN\vfs";

		static RSACryptoServiceProvider MachineKey()
		{
			// The RSA key is opened from the named machine-store container, the same key that
			// DecryptString succeeds with in the test below.
			return new RSACryptoServiceProvider(new CspParameters { KeyContainerName = "StratusMachineKey", Flags = CspProviderFlags.UseMachineKeyStore });
		}

		[Fact]
		public void Window_EncryptDecryptCopyAndShow()
		{
			using (var form = new CryptoUtility.CryptoUtility())
			{
				StateDir.Field<TextBox>(form, "uxTextBox_UserName").Text = "DemoAdmin";
				StateDir.Field<TextBox>(form, "uxTextBox_Password").Text = "s3cret!";
				StateDir.Call(form, "uxButton_Encrypt_Click", form, EventArgs.Empty);
				string eusr = StateDir.Field<TextBox>(form, "uxTextBox_EUserName").Text;
				string epwd = StateDir.Field<TextBox>(form, "uxTextBox_EPassword").Text;
				// A short user name fits in one block, so its ciphertext is a single 128-byte RSA
				// block.
				Assert.Equal(128, Convert.FromBase64String(eusr).Length);

				StateDir.Field<TextBox>(form, "uxTextBox_EncryptedString").Text = epwd;
				StateDir.Call(form, "uxButton_Decrypt_Click", form, EventArgs.Empty);
				Assert.Equal("s3cret!", StateDir.Field<TextBox>(form, "uxTextBox_DecryptedString").Text);

				// Text that is not Base64, or not whole blocks of ciphertext, gets a message, not a crash.
				var shown = new List<string>();
				foreach (string pasted in new[] { "not base64!", Convert.ToBase64String(new byte[100]) })
				{
					StateDir.Field<TextBox>(form, "uxTextBox_EncryptedString").Text = pasted;
					using (new Dialogs(f => { shown.Add(StateDir.Field<string>(f, "msgbox_text")); Dialogs.Answer(f, DialogResult.OK); }))
						StateDir.Call(form, "uxButton_Decrypt_Click", form, EventArgs.Empty);
				}
				// Each bad input shows exactly one message box.
				Assert.Equal(2, shown.Count);

				StateDir.Call(form, "uxButtonCopyUser_Click", form, EventArgs.Empty);
				Assert.Equal(eusr, Clipboard.GetText());
				StateDir.Call(form, "uxButtonCopyPwd_Click", form, EventArgs.Empty);
				Assert.Equal(epwd, Clipboard.GetText());

				TextBox pwd = StateDir.Field<TextBox>(form, "uxTextBox_Password");
				Button show = StateDir.Field<Button>(form, "uxButton_Show");
				bool masked = pwd.UseSystemPasswordChar;
				StateDir.Call(form, "uxButton_Show_Click", form, EventArgs.Empty);
				Assert.NotEqual(masked, pwd.UseSystemPasswordChar);
				// The button names the action its next click takes: "Show" while the text is
				// masked, "Hide" while it is visible.
				Assert.Equal(pwd.UseSystemPasswordChar ? "Show" : "Hide", show.Text);
			}
		}

		[Fact]
		public void Console_EncryptsStoredValuesOnce()
		{
			using (var state = new StateDir())
			{
				string output;
				// No key: nothing is done and nothing is written.
				Assert.Equal(0, state.Run("CryptoUtility.exe", "x", out output));
				Assert.DoesNotContain("Encrypt", output);

				state.SetValues(VfsKey, "0FsDelegateUser", "DemoAdmin", "0FsDelegatePwd", "pw");
				state.Run("CryptoUtility.exe", "x", out output);
				Assert.Contains("Encrypt Username: ", output);
				Assert.Contains("Encrypt Password: ", output);
				// The registry is kept under the state directory, one folder per key part in lower
				// case, with the values in values.xml.
				string values = File.ReadAllText(state.File("registry", "LocalMachine", "software", "ixmezo group", "man", "vfs", "values.xml"));
				Assert.DoesNotContain(">DemoAdmin<", values);

				state.Run("CryptoUtility.exe", "x", out output);
				Assert.Contains("Username is already encrypted", output);
				Assert.Contains("Password is already encrypted", output);
				// The second run leaves the file byte-for-byte the same, so values are never
				// encrypted twice.
				Assert.Equal(values, File.ReadAllText(state.File("registry", "LocalMachine", "software", "ixmezo group", "man", "vfs", "values.xml")));
			}
		}

		[Fact]
		public void DecryptString_ThroughTheInterface()
		{
			using (var rsa = MachineKey())
			{
				string cipher = Convert.ToBase64String(SecurityLib.Crypto.Encrypt(rsa, System.Text.Encoding.Unicode.GetBytes("user")));
				SecurityLib.ICryptoInterface crypto = new SecurityLib.Crypto();
				Assert.Equal("user", crypto.DecryptString(cipher));
			}
		}

		[Fact]
		public void ChunkedEncrypt_SplitsIn117ByteBlocks_AndDecryptChecksLength()
		{
			using (var rsa = MachineKey())
			{
				byte[] data = new byte[250];
				for (int i = 0; i < data.Length; i++)
					data[i] = (byte)i;
				byte[] encrypted = SecurityLib.Crypto.Encrypt(rsa, data);
				// 250 bytes split into 117-byte blocks need 3 blocks (117 + 117 + 16), and each
				// encrypts to 128 bytes: 3 * 128 = 384.
				Assert.Equal(3 * 128, encrypted.Length);

				byte[] result = SecurityLib.Crypto.AllocateBufferForDecryptedContents(encrypted);
				int n;
				SecurityLib.Crypto.Decrypt(rsa, encrypted, ref result, out n);
				Assert.Equal(250, n);
				Assert.Equal(data, result.Take(n).ToArray());

				// One byte over the largest input Encrypt accepts is refused with
				// ArgumentException.
				Assert.Throws<ArgumentException>(() => SecurityLib.Crypto.Encrypt(rsa, new byte[8193]));
				byte[] small = new byte[10];
				// A 10-byte buffer cannot hold the 250 decrypted bytes, so Decrypt refuses it.
				Assert.Throws<ArgumentException>(() => SecurityLib.Crypto.Decrypt(rsa, encrypted, ref small, out n));
				// Decoded length not a multiple of 128.
				Assert.Throws<CryptographicException>(() => SecurityLib.Crypto.DecryptData(Convert.ToBase64String(new byte[100])));

				// The most Encrypt takes, 8192 bytes, decrypts whole.
				byte[] most = new byte[8192];
				for (int i = 0; i < most.Length; i++)
					most[i] = (byte)i;
				encrypted = SecurityLib.Crypto.Encrypt(rsa, most);
				result = SecurityLib.Crypto.AllocateBufferForDecryptedContents(encrypted);
				SecurityLib.Crypto.Decrypt(rsa, encrypted, ref result, out n);
				Assert.Equal(most, result.Take(n).ToArray());
			}
		}
	}
}
