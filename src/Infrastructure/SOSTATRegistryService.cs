/*
 * Reads and writes per-user configuration values below one base key path through the configuration
 * manager in user scope. Fixed readers cover program and data paths, language, key-file names and
 * a flag under the "allgemein" and "user" subkeys, falling back to a not-found resource text or a
 * default. The backup-reminder helpers share one comma-separated value of three fields. The
 * generic GetValue and SetValue overloads take full key paths, which callers build from
 * ConfigKeyBase.
 */
using Concevis.Windows;
using SOSTAT.Services.Properties;
using System;
using System.IO;
using System.Linq;

namespace SOSTAT.Services.Infrastructure
{
    public class SOSTATRegistryService
	{
		#region C#-Properties

		// -------------------------------------------------------------------------
		// Property ConfigKeyBase
		// -------------------------------------------------------------------------
		public static string ConfigKeyBase
		{
			get { return m_sUserConfigKeyName; }
			// The setter does nothing, so the base path cannot be changed through the property.
			private set { }
		}

		#endregion

		#region Public Variables

		// -------------------------------------------------------------------------
		// Liest aus der Reg-Datenbank im Bereich "allgemein" den Programmpfad.
		// -------------------------------------------------------------------------
		public static string ReadProgramPath()
		{
			string regKey = m_sUserConfigKeyName + "\\allgemein";
			return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, regKey, "PGM", Resources.IDS_NOT_FOUND);
		}

		// -------------------------------------------------------------------------
		// Liest aus der Reg-Datenbank im Bereich "user" den Datenpfad.
		// -------------------------------------------------------------------------
		public static string ReadDataPath()
		{
			string regKey = m_sUserConfigKeyName + "\\user";
			return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, regKey, "Data", Resources.IDS_NOT_FOUND);
		}

		public static string GetAutoupdateLogPath()
		{
			// The suffix is appended to whatever ReadDataPath returns, including its not-found
			// text when no data path is stored.
			return ReadDataPath() + "\\Autoupdate\\Autoupdate.log";
		}

		public static int ReadLanguage()
		{
			string regKey = m_sUserConfigKeyName + "\\user";
			int nLanguage = CConfigurationManager.ReadConfigInt(CConfigurationManager.Scope.User, regKey, "Language", (int)Language.German);
			// Stored values outside the German to FrenchBelgian range of the Language enum fall
			// back to German; for example, a stored 99 or -1 returns German.
			if (nLanguage < (int)Language.German || nLanguage > (int)Language.FrenchBelgian)
				nLanguage = (int)Language.German;
			return nLanguage;
		}

		// -------------------------------------------------------------------------
		// Liest aus der Reg-Datenbank im Bereich "allgemein" den Pfad des 
		// Schlüssels zur Verschlüsselung des Exports aus
		// -------------------------------------------------------------------------
		public static string ReadExpPubKey()
		{
			// The value is cut to its file name only when ".key" occurs after the first character:
			// "C:\keys\exp.key" becomes "exp.key", while a plain name stays unchanged.
			string regKey = m_sUserConfigKeyName + "\\allgemein";
			string sKeyFilePath =
				CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, regKey, "ExpPubKey", Resources.IDS_NOT_FOUND);
			// sKeyFilePath could be a path in previous version. Now it is only a filename.
			if (sKeyFilePath.LastIndexOf(".key") > 0)
				sKeyFilePath = Path.GetFileName(sKeyFilePath);
			return sKeyFilePath;
		}
		// -------------------------------------------------------------------------
		// Liest aus der Reg-Datenbank im Bereich "user" den Pfad des 
		// Schlüssels zur Verschlüsselung des Backups aus
		// -------------------------------------------------------------------------
		public static string ReadBkUpPubKey()
		{
			// Same rule as ReadExpPubKey, applied to the backup key under the "user" subkey.
			string regKey = m_sUserConfigKeyName + "\\user";
			string sKeyFilePath =
				CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, regKey, "BkUpPubKey", Resources.IDS_NOT_FOUND);
			// sKeyFilePath could be a path in previous version. Now it is only a filename.
			if (sKeyFilePath.LastIndexOf(".key") > 0)
				sKeyFilePath = Path.GetFileName(sKeyFilePath);
			return sKeyFilePath;
		}

		public static string ReadJuraVersion()
		{
			// An absent value reads as an empty string, which IsJuraVersion treats as false.
			return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, m_sUserConfigKeyName + "\\allgemein", "Jura", string.Empty);
		}

		#endregion Public Variables

		#region Public Methods

		// -------------------------------------------------------------------------
		// Read last update date out of sKey\BackupReminder
		// -------------------------------------------------------------------------
		public static DateTime? GetLastUpdateDate(string sKey)
		{
			DateTime? lastUpdateDate = null;
			// BackupReminder holds three comma-separated fields: option, interval and date. The
			// default "1,0,01.01.1901" applies when nothing is stored, and a value with any other
			// field count gives null.
			string sDefaults = "1,0,01.01.1901";

			string[] sArr = CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, sKey, "BackupReminder", sDefaults).Split(',');
			// The date is parsed with the current culture, and the default gives 1 January 1901.
			// Unlike the option and interval readers, a bad date throws instead of returning null.
			if (sArr.Count() == 3)
				lastUpdateDate = Convert.ToDateTime(sArr[2]);

			return lastUpdateDate;
		}
		public static void SetLastUpdateDate(string sKey, DateTime date)
		{
			string sDefaults = "1,0,01.01.1901";

			// Only the date field is replaced, using ToShortDateString in the current culture.
			// With nothing stored the defaults apply, so "1,0," plus the new date is written. A
			// value without exactly three fields is left unchanged.
			string[] sArr = CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, sKey, "BackupReminder", sDefaults).Split(',');
			if (sArr.Count() == 3)
			{
				sArr[2] = date.ToShortDateString();
				string sValue = sArr[0] + "," + sArr[1] + "," + sArr[2];
				CConfigurationManager.WriteConfigString(CConfigurationManager.Scope.User, sKey, "BackupReminder", sValue);
			}
		}

		// -------------------------------------------------------------------------
		// Read backup reminder option out of sKey\BackupReminder
		// -------------------------------------------------------------------------
		public static int? GetBackupReminderOption(string sKey)
		{
			int? option = null;
			string sDefaults = "1,0,01.01.1901";

			string[] sArr = CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, sKey, "BackupReminder", sDefaults).Split(',');
			if (sArr.Count() == 3)
			{
				try
				{
					// A non-numeric first field is swallowed and gives null.
					option = Convert.ToInt32(sArr[0]);
				}
				catch
				{
				}
			}

			return option;
		}

		// -------------------------------------------------------------------------
		// Read backup reminder interval out of sKey\BackupReminder
		// -------------------------------------------------------------------------
		public static int? GetBackupReminderInterval(string sKey)
		{
			int? interval = null;
			string sDefaults = "1,0,01.01.1901";

			string[] sArr = CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, sKey, "BackupReminder", sDefaults).Split(',');
			if (sArr.Count() == 3)
			{
				try
				{
					// Same handling for the second field: the default value gives 0, and a
					// non-numeric field gives null.
					interval = Convert.ToInt32(sArr[1]);
				}
				catch
				{
				}
			}

			return interval;
		}

		// -------------------------------------------------------------------------
		// Read value of ConfigValue in Section ConfigKey
		// -------------------------------------------------------------------------
		public static string GetValue(string sConfigKey, string sConfigValue)
		{
			// An absent value reads as an empty string. sConfigKey is the full key path, not one
			// relative to ConfigKeyBase.
			return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, sConfigKey, sConfigValue, string.Empty);
		}
		public static string GetValue(string sConfigKey, string sConfigValue, string sDefaultValue)
		{
			return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, sConfigKey, sConfigValue, sDefaultValue);
		}

		// -------------------------------------------------------------------------
		// Write ConfigValue to Section ConfigKey
		// -------------------------------------------------------------------------
		public static void SetValue(string sConfigKey, string sConfigValue, string sValue)
		{
			CConfigurationManager.WriteConfigString(CConfigurationManager.Scope.User, sConfigKey, sConfigValue, sValue);
		}

		public static int GetValue(string sConfigKey, string sConfigValue, int nDefault)
		{
			// ProxyHelper reads the proxy port and smart-card flag through this overload, with
			// defaults 8080 and 0.
			return CConfigurationManager.ReadConfigInt(CConfigurationManager.Scope.User, sConfigKey, sConfigValue, nDefault);
		}

		public static void SetValue(string sConfigKey, string sConfigValue, int nValue)
		{
			CConfigurationManager.WriteConfigInt(CConfigurationManager.Scope.User, sConfigKey, sConfigValue, nValue);
		}
		#endregion Public Methods

		#region Private Variables

		private static string m_sUserConfigKeyName = @"Software\Examplesoft\SOSTAT3";

		#endregion Private Variables
	}
}
