/*
 * Declares the string decryption contract that Crypto implements.
 */
using System;
using System.Runtime.InteropServices;

namespace SecurityLib
{
	[Guid( "3AF0A714-C34C-48A0-8C67-E0BB6D69F793" )]
	public interface ICryptoInterface
	{
		string DecryptString( string cipherString );
	}
}
