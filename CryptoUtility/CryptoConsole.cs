/*
 * Encrypts two credential values kept under a local-machine registry key, in place. Run reads both
 * values and asks DecryptData whether each one already decrypts. Any non-empty value that does not
 * decrypt has its UTF-8 bytes widened to UTF-16 form, is RSA-encrypted with a machine key
 * container, and is written back as Base64. Values that already decrypt are skipped, so running
 * the pass again leaves encrypted values alone.
 */
namespace CryptoUtility
{
	using System;
	using System.Security;
	using System.Security.Cryptography;
	using System.Text;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;

	internal static class CryptoConsole
	{
		/// <summary>
		/// Path below HKEY_LOCAL_MACHINE, opened read-only by Run and created or opened writable by
		/// the two writers.
		/// </summary>
		private const string _VFSKey = @"SOFTWARE\IxmeZo Group\MAN\vfs";

		public static void Run()
		{
			string vfsUser = string.Empty;
			string vfsPassword = string.Empty;
			// This uses the same container name and machine store as DecryptData, so the values
			// written here can be read back by it.
			CspParameters csp = new CspParameters()
				{
					KeyContainerName = "StratusMachineKey",
					Flags = CspProviderFlags.UseMachineKeyStore,
				};

			using (RegistryKey vfsKey = Registry.LocalMachine.OpenSubKey(_VFSKey))
			{
				if (vfsKey != null)
				{
					vfsUser = (string)vfsKey.GetValue("0FsDelegateUser");
					vfsPassword = (string)vfsKey.GetValue("0FsDelegatePwd");

					if (!string.IsNullOrEmpty(vfsUser) && !IsUsernameEncrypted(vfsUser))
					{
						EncryptUsernameInRegistry(csp, vfsUser);
					}

					if (!string.IsNullOrEmpty(vfsPassword) && !IsPasswordEncrypted(vfsPassword))
					{
						EncryptPasswordInRegistry(csp, vfsPassword);
					}
				}
			}
		}

		/// <summary>
		/// Each UTF-8 byte becomes one char, and the SecureString is then copied out as UTF-16, so
		/// the result is twice the byte count with a zero high byte per char: "ab" gives 61 00 62
		/// 00. DecryptData reads this back as bytesDecrypted / 2 chars.
		/// </summary>
		static unsafe private byte[] EncryptHelper(string str)
		{
			// Turn the string into an array of bytes
			var bytes = System.Text.Encoding.UTF8.GetBytes(str);
			// Create a secure string with the characters in that array
			var secure = new SecureString();
			foreach (byte b in bytes)
			{
				char chr = (char)b;
				secure.AppendChar(chr);
			}

			IntPtr bstr;
			int skip = 0;
			// skip is the number of bytes we want to "skip" over
			byte[] bytez;
			bstr = Marshal.SecureStringToGlobalAllocUnicode(secure);
			bytez = new byte[skip + (secure.Length * 2)];
			byte* source = (byte*)bstr;
			for (int i = 0; i < bytez.Length - skip; i++)
			{
				bytez[i + skip] = source[i];
				source[i] = 0;
			}
			Marshal.ZeroFreeGlobalAllocUnicode(bstr);
			secure.Dispose();
			return bytez;
		}

		/// <summary>
		/// The value counts as encrypted only if DecryptData returns without throwing. A bad Base64
		/// string, a length that is not a multiple of 128, or a failed RSA decryption all count as
		/// plain text.
		/// </summary>
		static bool IsUsernameEncrypted(string username)
		{
			try
			{
				SecurityLib.Crypto.DecryptData(username);
				Console.WriteLine("Username is already encrypted");
			}
			catch
			{
				return false;
			}

			return true;
		}

		static bool IsPasswordEncrypted(string password)
		{
			try
			{
				SecurityLib.Crypto.DecryptData(password);
				Console.WriteLine("Password is already encrypted");
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Any exception is printed rather than rethrown, so Run still goes on to the password.
		/// </summary>
		static void EncryptUsernameInRegistry(CspParameters csp, string username)
		{
			try
			{
				string eusr = string.Empty;
				using (var rsaCSP = new RSACryptoServiceProvider(csp))
				{
					eusr = Convert.ToBase64String(SecurityLib.Crypto.Encrypt(rsaCSP, EncryptHelper(username)));
				}

				Console.WriteLine(string.Format("Encrypt Username: {0}", eusr));

				// The key is reopened with CreateSubKey because the key in Run was opened
				// read-only.
				using (RegistryKey vfsKey = Registry.LocalMachine.CreateSubKey(_VFSKey))
				{
					if (vfsKey != null)
					{
						vfsKey.SetValue("0FsDelegateUser", eusr, RegistryValueKind.String);
					}
					else
					{
						Console.WriteLine(string.Format("Could not create registry key: {0}", _VFSKey));
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(string.Format("EncryptUsernameInRegistry(): {0}", e.Message));
			}
		}

		static void EncryptPasswordInRegistry(CspParameters csp, string password)
		{
			try
			{
				string epwd = string.Empty;
				using (var rsaCSP = new RSACryptoServiceProvider(csp))
				{
					epwd = Convert.ToBase64String(SecurityLib.Crypto.Encrypt(rsaCSP, EncryptHelper(password)));
				}

				Console.WriteLine(string.Format("Encrypt Password: {0}", epwd));

				using (RegistryKey vfsKey = Registry.LocalMachine.CreateSubKey(_VFSKey))
				{
					if (vfsKey != null)
					{
						vfsKey.SetValue("0FsDelegatePwd", epwd, RegistryValueKind.String);
					}
					else
					{
						Console.WriteLine(string.Format("Could not create registry key: {0}", _VFSKey));
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(string.Format("EncryptPasswordInRegistry(): {0}", e.Message));
			}
		}
	}
}
