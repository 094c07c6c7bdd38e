using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SOSTAT.AESCodec
{
	/// <summary>
	/// AES-256 file codec, CBC mode with PKCS7 padding. The key file holds the 32-byte key followed
	/// by the 16-byte IV (48 bytes raw), small enough for one RSA-2048 block.
	/// </summary>
	public class AESCodec
	{
		private byte[] m_arrKey;
		private byte[] m_arrIV;

		/// <summary>Whether an existing output or key file may be replaced; otherwise writing to it throws.</summary>
		public bool TargetOverwrite { get; set; }

		/// <summary>Creates a new random key and IV for EncryptFile and WriteKey.</summary>
		public void GenerateKey()
		{
			using (Aes aes = Aes.Create())
			{
				aes.KeySize = 256;
				aes.GenerateKey();
				aes.GenerateIV();
				m_arrKey = aes.Key;
				m_arrIV = aes.IV;
			}
		}

		/// <summary>Writes the generated key and IV to sKeyFile.</summary>
		public void WriteKey(string sKeyFile)
		{
			WriteTarget(sKeyFile, m_arrKey.Concat(m_arrIV).ToArray());
		}

		/// <summary>Encrypts sInFile with the generated key into sOutFile; both may be the same file.</summary>
		public void EncryptFile(string sInFile, string sOutFile)
		{
			Transform(sInFile, sOutFile, true);
		}

		/// <summary>Decrypts sInFile with the key file written by WriteKey into sOutFile; both may be the same file.</summary>
		public void DecryptFile(string sInFile, string sOutFile, string sKeyFile)
		{
			byte[] arrKeyFile = File.ReadAllBytes(sKeyFile);
			if (arrKeyFile.Length != 48)
			{
				throw new CryptographicException("Invalid AES key file: " + sKeyFile);
			}
			m_arrKey = arrKeyFile.Take(32).ToArray();
			m_arrIV = arrKeyFile.Skip(32).ToArray();
			Transform(sInFile, sOutFile, false);
		}

		private void Transform(string sInFile, string sOutFile, bool bEncrypt)
		{
			byte[] arrIn = File.ReadAllBytes(sInFile);
			using (Aes aes = Aes.Create())
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				using (ICryptoTransform transform = bEncrypt ? aes.CreateEncryptor(m_arrKey, m_arrIV) : aes.CreateDecryptor(m_arrKey, m_arrIV))
				{
					WriteTarget(sOutFile, transform.TransformFinalBlock(arrIn, 0, arrIn.Length));
				}
			}
		}

		private void WriteTarget(string sFile, byte[] arrData)
		{
			if (!TargetOverwrite && File.Exists(sFile))
			{
				throw new IOException("Target file exists: " + sFile);
			}
			File.WriteAllBytes(sFile, arrData);
		}
	}
}
