using System;
using System.IO;
using System.Security.Cryptography;

namespace Shared.RSACrypto
{
	/// <summary>
	/// RSA file encryption with OAEP (SHA-1) padding. Key files hold the XML of
	/// RSACryptoServiceProvider.ToXmlString: false for the public key, true for the private key.
	/// The whole input is one block (at most nKeyBits / 8 - 42 bytes), the output exactly nKeyBits / 8 bytes.
	/// </summary>
	public class RSACrypto
	{
		/// <summary>Encrypts sInFile with the public key into sOutFile (may be the same file). False with sError set on failure.</summary>
		public bool PublicEncryptFile(string sInFile, string sOutFile, ref string sError, string sPublicKeyFile, int nKeyBits)
		{
			return Transform(sInFile, sOutFile, ref sError, sPublicKeyFile, nKeyBits, true);
		}

		/// <summary>Decrypts sInFile with the private key into sOutFile (may be the same file). False with sMessage set on failure.</summary>
		public bool PrivateDecryptFile(string sInFile, string sOutFile, ref string sMessage, string sPrivateKeyFile, int nKeyBits)
		{
			return Transform(sInFile, sOutFile, ref sMessage, sPrivateKeyFile, nKeyBits, false);
		}

		private static bool Transform(string sInFile, string sOutFile, ref string sError, string sKeyFile, int nKeyBits, bool bEncrypt)
		{
			try
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
				{
					rsa.FromXmlString(File.ReadAllText(sKeyFile));
					if (rsa.KeySize != nKeyBits)
					{
						throw new CryptographicException(string.Format("The key in {0} has {1} bits, expected {2}.", sKeyFile, rsa.KeySize, nKeyBits));
					}
					byte[] arrIn = File.ReadAllBytes(sInFile);
					File.WriteAllBytes(sOutFile, bEncrypt ? rsa.Encrypt(arrIn, true) : rsa.Decrypt(arrIn, true));
				}
				return true;
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return false;
			}
		}
	}
}
