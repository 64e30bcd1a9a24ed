using System;
using System.Runtime.Remoting.Messaging;

namespace IxmeZo.Mseries.Security
{
	/// <summary>
	/// The user a configuration call runs for. Set in the call context as "UserCredentials", it
	/// travels with every remote call. Values already encrypted (with the machine key, as
	/// CryptoUtility makes them) are decrypted here.
	/// </summary>
	[Serializable]
	public class UserCredentials : ILogicalThreadAffinative
	{
		readonly string userName;
		readonly string password;
		readonly string domain;

		public UserCredentials(string userName, string password, string domain, bool isAlreadyEncrypted)
		{
			this.userName = isAlreadyEncrypted ? SecurityLib.Crypto.DecryptData(userName) : userName;
			this.password = isAlreadyEncrypted ? SecurityLib.Crypto.DecryptData(password) : password;
			this.domain = domain;
		}

		public string UserName
		{
			get { return userName; }
		}

		public string Password
		{
			get { return password; }
		}

		public string Domain
		{
			get { return domain; }
		}
	}
}
