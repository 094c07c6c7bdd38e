using System;
using System.Security.Cryptography;
using System.Text;

namespace SOSTAT.Services.Utils
{
	/// <summary>
	/// Decrypts a secret stored in the user settings (e.g. the proxy password): Base64 of the
	/// UTF-8 text protected for the current user (ProtectedData, CurrentUser scope).
	/// </summary>
	public static class AESHelper
	{
		public static string DecryptString(string sEncrypted)
		{
			return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(sEncrypted), null, DataProtectionScope.CurrentUser));
		}
	}
}
