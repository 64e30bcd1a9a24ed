/*
 * RSA encryption with PKCS#1 v1.5 padding for at most 8192 plaintext bytes, split into blocks
 * sized by the key. Encrypt takes bytes or a SecureString and hands data larger than one block's
 * capacity to ChunkedEncrypt. Decrypt writes plaintext into a caller-allocated buffer and passes
 * multi-block input to ChunkedDecrypt. DecryptString and DecryptData decode Base64, open the
 * machine key container and turn the decrypted bytes into a UTF-16 string. Block sizes come from
 * GetChunkSize and GetMaxEncryptSize, so encryption and decryption must use the same key size.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

namespace SecurityLib
{
	/// <summary>
	/// This wrapper exists to define buffer size on encryption as 8k which will be the chosen size for all CCS data encryption.
	/// </summary>
	[Guid( "92F52918-7BC1-4DC6-8BB2-36B626FCD4CE" )]
	public class Crypto : ICryptoInterface
	{
		/// <summary>
		/// Plaintext cap in bytes, from which Decrypt derives its ciphertext cap.
		/// </summary>
		private const int MaxDataLength = 8192;

		static public unsafe byte[] Encrypt( RSACryptoServiceProvider rsa, SecureString secureString )
		{
			if( secureString is null )
				return null;

			if( secureString.Length == 0 )
				return new byte[ 0 ];

			// This limit counts characters, but the bytes passed on are twice that, so the byte
			// overload rejects anything over 4096 characters.
			if( secureString.Length > MaxDataLength )
			{
				throw new ArgumentException( string.Format( "Cannot encrypt data longer than {0} bytes.", MaxDataLength ) );
			}

			var bstr = IntPtr.Zero;

			RuntimeHelpers.PrepareConstrainedRegions();

			var byteArrLen = secureString.Length * 2;
			var bytes = new byte[ byteArrLen ];
			// The array is pinned so the garbage collector cannot move it and leave an uncleared
			// copy of the plaintext behind.
			var pin = GCHandle.Alloc( bytes, GCHandleType.Pinned );
			try
			{
				bstr = Marshal.SecureStringToGlobalAllocUnicode( secureString );
				var source = (byte *) bstr;
				var destination = (byte *) pin.AddrOfPinnedObject();
							
				Buffer.MemoryCopy( source, destination, bytes.Length, bytes.Length );	
				return Encrypt( rsa, bytes );
			}
			finally
			{
				Array.Clear( bytes, 0, bytes.Length );

				if( bstr != IntPtr.Zero )
				{
					Marshal.ZeroFreeGlobalAllocUnicode( bstr );
				}
				pin.Free();
			}
		}

		static public byte[] Encrypt( RSACryptoServiceProvider rsa, byte[] data )
		{
			if ( data == null )
				return null;

			if( data.Length == 0 )
				return new byte[0];

			if( data.Length > MaxDataLength )
			{
				throw new ArgumentException( string.Format( "Cannot encrypt data longer than {0} bytes.", MaxDataLength ) );
			}

			// With a 1024-bit key one block carries 117 bytes, so 117 bytes go through one call
			// here and 118 go to ChunkedEncrypt.
			if( data.Length > GetMaxEncryptSize( rsa ) )
			{
				return ChunkedEncrypt( rsa, data );
			}
			// Padding size is mandatory for .Net 4.6.
			return rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1);
		}

		static byte[] ChunkedEncrypt( RSACryptoServiceProvider rsa, byte[] data )
		{
			var maxDataSize = GetMaxEncryptSize( rsa );
			var chunkSize = GetChunkSize( rsa );
			var buffer = new byte[ maxDataSize ];

			// If the number of bytes to encrypt is greater than the maximum data size.
			var chunks = data.Length / maxDataSize;
			var bytesLeft = data.Length % maxDataSize;
			// Each block's ciphertext is chunkSize bytes. For 300 bytes and a 1024-bit key there
			// are 2 full chunks of 117 with 66 left over, so the result holds 3 × 128 = 384 bytes.
			var result = new byte[ bytesLeft > 0 ? chunkSize * (chunks + 1 ) : chunkSize * chunks ];	
			var bytesLeftBuffer = new byte[ bytesLeft ];
			var pin = new GCHandle();
			var bytesLeftPin = new GCHandle();
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				pin = GCHandle.Alloc( buffer, GCHandleType.Pinned );
				var sourceIndex = 0;
				var destinationIndex = 0;

				// The number of iterations is the number of chunks .
				for( var i = 1; i <= chunks; i++ )
				{
					Buffer.BlockCopy( data, sourceIndex, buffer, 0, maxDataSize );
					Buffer.BlockCopy( rsa.Encrypt( buffer, RSAEncryptionPadding.Pkcs1 ), 0, result, destinationIndex, chunkSize );
					// The indexes are recomputed from i, so after the loop they point at the
					// remainder and at its output slot.
					sourceIndex = i * maxDataSize;
					destinationIndex = i * chunkSize;
				}

				Array.Clear( buffer, 0, maxDataSize );
				if( bytesLeft > 0 )
				{
					bytesLeftPin = GCHandle.Alloc( bytesLeftBuffer, GCHandleType.Pinned );
					Buffer.BlockCopy( data, sourceIndex, bytesLeftBuffer, 0, bytesLeft );
					// The remainder is encrypted on its own, and its ciphertext is still a full
					// chunkSize long.
					Buffer.BlockCopy( rsa.Encrypt( bytesLeftBuffer, RSAEncryptionPadding.Pkcs1 ), 0, result, destinationIndex, chunkSize );
				}
			}
			finally
			{
				// This runs even when rsa.Encrypt throws, and the remainder buffer was allocated
				// before the try, so it always exists here.
				Array.Clear( buffer, 0, maxDataSize );
				Array.Clear( bytesLeftBuffer, 0, bytesLeft );
				if( pin.IsAllocated )
					pin.Free();

				if( bytesLeftPin.IsAllocated )
					bytesLeftPin.Free();
			}
			return result;
		}

		/// <summary>
		/// result must be preallocated, at least as long as encrypted. encrypted may be at most the
		/// ciphertext of 8192 bytes, 71 blocks of 128 bytes with a 1024-bit key. Only its first
		/// bytesDecrypted bytes hold plaintext. Null or empty input leaves bytesDecrypted at 0.
		/// </summary>
		static public unsafe void Decrypt( RSACryptoServiceProvider rsa, byte[] encrypted, ref byte[] result, out int bytesDecrypted )
		{
			bytesDecrypted = 0;
			if ( result == null )
				throw new ArgumentException( "result buffer cannot be null; use AllocateBufferForDecryptedContents to create a buffer for the decrypted bytes." );

			if( encrypted == null || encrypted.Length == 0 )
				return;

			// The ciphertext of the most Encrypt takes: one block per GetMaxEncryptSize bytes begun.
			if( encrypted.Length > ( MaxDataLength + GetMaxEncryptSize( rsa ) - 1 ) / GetMaxEncryptSize( rsa ) * GetChunkSize( rsa ) )
			{
				throw new ArgumentException( string.Format( "Cannot decrypt data encrypted from more than {0} bytes.", MaxDataLength ) );
			}

			if( result.Length < encrypted.Length )
			{
				throw new ArgumentException( "result buffer should be the same size or larger than encrypted data; use AllocateBufferForDecryptedContents to create a buffer for the decrypted bytes." );
			}

			var chunkSize = GetChunkSize( rsa );

			// If the number of bytes to decrypt is greater than the allowable amount.
			if( encrypted.Length > chunkSize )
			{
				// Input longer than one block, for example 256 bytes with a 1024-bit key, is
				// decrypted block by block.
				ChunkedDecrypt( rsa, encrypted, ref result, out bytesDecrypted );
			}
			else
			{
				// Padding size is mandatory for .Net 4.6.
				var decrypted = rsa.Decrypt(encrypted, RSAEncryptionPadding.Pkcs1);
				fixed ( byte *source = decrypted )
				{
					for( var i = 0; i < decrypted.Length; i++ )
					{ 
						result[ i ] = source[ i ];
						source[ i ] = 0;
					}
				}
				bytesDecrypted = decrypted.Length;
			}
		}

		/// <summary>
		/// With a 1024-bit key, 256 ciphertext bytes get a 256-byte buffer, while at most 2 × 117 =
		/// 234 plaintext bytes can come out.
		/// </summary>
		static public byte[] AllocateBufferForDecryptedContents( byte[] encrypted )
		{
			// the decrypted content will always be shorter than the source
			return new byte[ encrypted.Length ];
		}

		/// <summary>
		/// Implements ICryptoInterface with the same steps as DecryptData.
		/// </summary>
		unsafe public string DecryptString( string cipherString )
		{
			var decryptedString = string.Empty;
			var encrypted = Convert.FromBase64String( cipherString );
			// Only whole 128-byte blocks are accepted, which is the block length of a 1024-bit
			// key.
			if( encrypted.Length % 128 != 0 )
			{
				throw new CryptographicException( "Invalid length for a Base-64 char array or string." );
			}

			var csp = new CspParameters();
			csp.KeyContainerName = "StratusMachineKey";
			csp.Flags = CspProviderFlags.UseMachineKeyStore;

			using ( var rsaCSP = new RSACryptoServiceProvider(csp) )
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				var pin = new GCHandle();
				var decrypted = AllocateBufferForDecryptedContents(encrypted);
				var bytesDecrypted = 0;
				try
				{
					pin = GCHandle.Alloc( decrypted, GCHandleType.Pinned );
					
					Decrypt( rsaCSP, encrypted, ref decrypted, out bytesDecrypted );

					var pStr = (char *) pin.AddrOfPinnedObject();
					// The plaintext bytes are read as UTF-16 chars of two bytes each, which
					// matches what EncryptHelper produces; an odd trailing byte is dropped.
					decryptedString = new string( pStr, 0, bytesDecrypted / 2 );
				}
				finally
				{
					// Decrypt writes only the first bytesDecrypted bytes, and the rest are still
					// zero from allocation.
					Array.Clear( decrypted, 0, bytesDecrypted );

					if( pin.IsAllocated )
						pin.Free();
				}
			}
			return decryptedString;
		}

		/// <summary>
		/// Static twin of DecryptString. CryptoConsole calls it to test whether a value is already
		/// encrypted and relies on it throwing when the value is not.
		/// </summary>
		unsafe static public string DecryptData( string data )
		{
			var decryptedString = string.Empty;
			var encrypted = Convert.FromBase64String( data );
			if( encrypted.Length % 128 != 0 )
			{
				throw new CryptographicException( "Invalid length for a Base-64 char array or string." );
			}

			var csp = new CspParameters();
			csp.KeyContainerName = "StratusMachineKey";
			csp.Flags = CspProviderFlags.UseMachineKeyStore;

			using ( var rsaCSP = new RSACryptoServiceProvider(csp) )
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				var pin = new GCHandle();
				var decrypted = AllocateBufferForDecryptedContents(encrypted);
				var bytesDecrypted = 0;
				try
				{
					pin = GCHandle.Alloc( decrypted, GCHandleType.Pinned );
					
					Decrypt( rsaCSP, encrypted, ref decrypted, out bytesDecrypted );

					var pStr = (char *) pin.AddrOfPinnedObject();
					decryptedString = new string( pStr, 0, bytesDecrypted / 2 );
				}
				finally
				{
					Array.Clear( decrypted, 0, bytesDecrypted );

					if( pin.IsAllocated )
						pin.Free();
				}
			}
			return decryptedString; 
		}

		static unsafe private void ChunkedDecrypt( RSACryptoServiceProvider rsa, byte[] encrypted, ref byte[] result, out int bytesDecrypted )
		{
			bytesDecrypted = 0;
			var chunkSize = GetChunkSize( rsa );
			var buffer = new byte[ chunkSize ];
			// Only whole blocks are read: 256 bytes with a 128-byte chunkSize gives 2 iterations,
			// and bytes past the last full block are not read.
			var chunks = encrypted.Length / chunkSize;
			var sourceIndex = 0;
			var destinationIndex = 0;

			// The number of iterations is the number of chunks.
			for( var i = 1; i <= chunks; i++ )
			{
				Buffer.BlockCopy( encrypted, sourceIndex, buffer, 0, chunkSize );
				sourceIndex = i * chunkSize;
				var decrypted = rsa.Decrypt( buffer, RSAEncryptionPadding.Pkcs1 );
				fixed( byte *source = decrypted )
				{
					for( var j = 0; j < decrypted.Length; j++ )
					{
						result[ destinationIndex + j ] = source[ j ];
						source[ j ] = 0;
					}
				}
				// The index advances by the actual plaintext length, which can differ per block,
				// so the output blocks are packed with no gaps.
				destinationIndex = destinationIndex + decrypted.Length;
			}
			bytesDecrypted = destinationIndex;
		}

		static int GetChunkSize( RSACryptoServiceProvider rsa )
		{
			// Ciphertext block length in bytes, which is 128 for a 1024-bit key.
			return rsa.KeySize / 8;
		}

		static int GetMaxEncryptSize( RSACryptoServiceProvider rsa )
		{
			// PKCS#1 v1.5 padding takes at least 11 bytes of each block, leaving 117 of 128.
			return ( rsa.KeySize / 8 ) - 11;
		}
	}
}
