// Stands in for the Concevis settings store (Concevis.Windows.CConfigurationManager), kept in the registry through Microsoft.Win32.Registry.
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Concevis.Windows
{
	/// <summary>Program languages; the number is the database's sprache_id.</summary>
	public enum Language
	{
		German = 1,
		French = 2,
		Italian = 3,
		FrenchBelgian = 4
	}

	/// <summary>
	/// Settings as registry values: key is a sub-key path under HKEY_CURRENT_USER (User) or
	/// HKEY_LOCAL_MACHINE (Machine); AUTO reads the user's value and falls back to the machine's.
	/// </summary>
	public static class CConfigurationManager
	{
		public enum Scope
		{
			User,
			Machine,
			AUTO
		}

		public static string ReadConfigString(Scope scope, string key, string valueName, string defaultValue)
		{
			object value = Read(scope, key, valueName);
			return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>A DWORD or a numeric string; the default when missing or not a number.</summary>
		public static int ReadConfigInt(Scope scope, string key, string valueName, int defaultValue)
		{
			object value = Read(scope, key, valueName);
			int result;
			if (value is int i)
				return i;
			return value != null && int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static bool WriteConfigString(Scope scope, string key, string valueName, string value)
		{
			return Write(scope, key, valueName, value, RegistryValueKind.String);
		}

		public static bool WriteConfigInt(Scope scope, string key, string valueName, int value)
		{
			return Write(scope, key, valueName, value, RegistryValueKind.DWord);
		}

		// Mono's registry mixes up keys opened and closed at once on several threads
		private static readonly object s_lock = new object();

		private static object Read(Scope scope, string key, string valueName)
		{
			lock (s_lock)
				return ReadUnlocked(scope, key, valueName);
		}

		private static object ReadUnlocked(Scope scope, string key, string valueName)
		{
			object value = null;
			if (scope != Scope.Machine)
				using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
					value = k?.GetValue(valueName);
			if (value == null && scope != Scope.User)
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
					value = k?.GetValue(valueName);
			return value;
		}

		/// <summary>Writes to HKEY_LOCAL_MACHINE for Machine, else to HKEY_CURRENT_USER.</summary>
		private static bool Write(Scope scope, string key, string valueName, object value, RegistryValueKind kind)
		{
			lock (s_lock)
			using (RegistryKey k = (scope == Scope.Machine ? Registry.LocalMachine : Registry.CurrentUser).CreateSubKey(key))
			{
				if (k == null)
					return false;
				k.SetValue(valueName, value, kind);
				return true;
			}
		}
	}
}
