/*
 * Writes values into the program's configuration keys through SOSTATRegistryService, then checks
 * that the typed readers return them and that missing values give their defaults. The tests share
 * one store. A test that changes a value other tests read writes the usual value back before it
 * ends.
 */
using System;
using System.Globalization;
using System.Threading;
using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.Properties;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// .ci/run gives the test run a temporary HOME, so Mono's registry files are the run's own.
	[Collection("Settings")]
	public class SettingsTests
	{
		/// <summary>
		/// ReadLanguage and the data path behind the log path come from User; the program path, key
		/// files and Jura flag come from General.
		/// </summary>
		static readonly string User = SOSTATRegistryService.ConfigKeyBase + "\\user";
		static readonly string General = SOSTATRegistryService.ConfigKeyBase + "\\allgemein";

		[Fact]
		public void WrittenSettingsAreReadBack()
		{
			SOSTATRegistryService.SetValue(General, "PGM", "/opt/sostat");
			SOSTATRegistryService.SetValue(User, "Data", "/var/sostat");
			SOSTATRegistryService.SetValue(User, "Language", 2);
			SOSTATRegistryService.SetValue(General, "ExpPubKey", "/keys/export.key");
			SOSTATRegistryService.SetValue(General, "Jura", "1");

			Assert.Equal("/opt/sostat", SOSTATRegistryService.ReadProgramPath());
			// The data path gets the log's relative path appended with backslashes, even when the
			// data path is a Unix path.
			Assert.Equal("/var/sostat\\Autoupdate\\Autoupdate.log", SOSTATRegistryService.GetAutoupdateLogPath());
			Assert.Equal(2, SOSTATRegistryService.ReadLanguage());
			// Only the file name of the stored path comes back.
			Assert.Equal("export.key", SOSTATRegistryService.ReadExpPubKey());
			Assert.Equal("1", SOSTATRegistryService.ReadJuraVersion());
			// other tests run as a standard installation
			SOSTATRegistryService.SetValue(General, "Jura", string.Empty);
		}

		[Fact]
		public void AbsentSettingsGiveTheDefaults()
		{
			Assert.Equal(Resources.IDS_NOT_FOUND, SOSTATRegistryService.ReadBkUpPubKey());
			Assert.Equal(string.Empty, SOSTATRegistryService.GetValue(User, "Missing"));
			Assert.Equal(7, SOSTATRegistryService.GetValue(User, "MissingNumber", 7));
		}

		[Fact]
		public void ALanguageOutOfRangeFallsBackToGerman()
		{
			// 99 is outside the accepted languages, so the reader falls back to 1. The finally
			// block restores 2, the value the first test writes.
			SOSTATRegistryService.SetValue(User, "Language", 99);
			try
			{
				Assert.Equal(1, SOSTATRegistryService.ReadLanguage());
			}
			finally
			{
				SOSTATRegistryService.SetValue(User, "Language", 2);
			}
		}

		[Fact]
		public void BackupReminderKeepsOptionAndIntervalAndReplacesTheDate()
		{
			// Under de-CH dates are written as dd.MM.yyyy, the form the stored string below
			// expects.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-CH");
			string key = User + "\\reminder";
			// A key that has no reminder yet reads as 1901-01-01.
			Assert.Equal(new DateTime(1901, 1, 1), SOSTATRegistryService.GetLastUpdateDate(key));

			// Stored form: option, interval and date joined by commas.
			SOSTATRegistryService.SetValue(key, "BackupReminder", "2,30,01.01.2020");
			SOSTATRegistryService.SetLastUpdateDate(key, new DateTime(2026, 3, 4));

			Assert.Equal("2,30,04.03.2026", SOSTATRegistryService.GetValue(key, "BackupReminder"));
			Assert.Equal(new DateTime(2026, 3, 4), SOSTATRegistryService.GetLastUpdateDate(key));
			Assert.Equal(2, SOSTATRegistryService.GetBackupReminderOption(key));
			Assert.Equal(30, SOSTATRegistryService.GetBackupReminderInterval(key));
		}
	}
}
