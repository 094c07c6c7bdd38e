/*
 * Runs the master-data synchronisation against a web service, one data set per URL suffix, and
 * checks its result through SQL on the test database. Sync drives a run the way the program does
 * and hands back the worker's error. The lock tests call CanSynchronizeStammdaten,
 * GetSynchronizationLock and CleanUp directly on separate service instances that share the
 * stammdatenupdate row. Every test that takes the lock frees it again, so later runs can start.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Concevis.Data.Common;
using SOSTAT.Services.Properties;
using SOSTAT.Services.SedexUPI;
using SOSTAT.Services.Stammdaten;
using SOSTAT.Services.Stammdaten.WebService;
using SOSTAT.Services.UPI;
using UPIQuery.Entities;
using UPIQuery.UPIQueryService;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// Master-data synchronisation against the hosts stand-in's web service; its data sets are the folders of stubs/Hosts/data/stammdaten/.
	// In the collection of the sedex tests: one of them takes a UPI person through the sedex adapter stand-in.
	[Collection("Settings")]
	public class StammdatenTests
	{
		/// <summary>
		/// The data set name is appended, for example Url + "ws-v2".
		/// </summary>
		const string Url = "http://127.0.0.1:18080/stammdatenwebservice/v3/data/assessment/";

		/// <summary>
		/// The worker passed here is never started, which is enough for the lock calls.
		/// </summary>
		static StammdatenSyncServiceWebService Service(string set = "ws")
		{
			return new StammdatenSyncServiceWebService(Db.Factory(), 1, null, new BackgroundWorker(), Url + set);
		}

		/// <summary>
		/// Reads the first column of the first row as a string and fails the test if the query
		/// fails.
		/// </summary>
		static string Q(string sql)
		{
			string value = null;
			Assert.True(CDbHelper.ExecuteScalar(Db.Factory(), sql, ref value));
			return value;
		}

		static void Exec(string sql)
		{
			Assert.True(CDbHelper.ExecuteNonQuery(Db.Factory(), sql));
		}

		// As the program runs it: every collection is taken anew, then CanSynchronizeStammdaten and SynchronizeStammdaten on a worker; the run's error is rethrown.
		static void Sync(string set, bool all = true)
		{
			// Emptying mds_synchronisation drops every collection's last update, so all of them
			// are fetched. With all false the rows stay, and only collections whose date changed
			// are taken.
			if (all)
			{
				Exec("DELETE FROM mds_synchronisation");
			}
			var worker = new BackgroundWorker();
			var done = new ManualResetEventSlim();
			Exception error = null;
			// The handler is attached before the run starts, so the completion cannot be missed.
			worker.RunWorkerCompleted += (s, e) => { error = e.Error; done.Set(); };
			var service = new StammdatenSyncServiceWebService(Db.Factory(), 1, null, worker, Url + set);
			string text = null;
			Assert.Equal(eStammdatenSyncServiceCanUpdateResult.eCanUpdate, service.CanSynchronizeStammdaten(ref text));
			Assert.True(service.SynchronizeStammdaten(ref text));
			// The run gets two minutes; a timeout fails the test instead of hanging it.
			Assert.True(done.Wait(120000));
			// The lock has to be free again after the run, whether or not the run failed.
			Assert.Equal(eStammdatenSyncServiceCanUpdateResult.eCanUpdate, service.CanSynchronizeStammdaten(ref text));
			// The error is rethrown only after the lock check, so the failure tests see the run's
			// own message.
			if (error != null)
			{
				throw error;
			}
		}

		[Fact]
		public void CanSynchronizeStammdatenTellsAFreeARunningAndAStaleLock()
		{
			string text = null;
			try
			{
				// Three states of the same row: free, taken just now, and taken seven hours ago.
				// The last one gives a question instead of a refusal.
				Exec("UPDATE stammdatenupdate SET update_in_progress = 0");
				Assert.Equal(eStammdatenSyncServiceCanUpdateResult.eCanUpdate, Service().CanSynchronizeStammdaten(ref text));
				Exec("UPDATE stammdatenupdate SET update_in_progress = 1, update_begin = GETDATE()");
				Assert.Equal(eStammdatenSyncServiceCanUpdateResult.eUpdateInProgress, Service().CanSynchronizeStammdaten(ref text));
				Assert.Equal(Resources.IDS_STAMMDATENUPDATE_IN_PROGRESS, text);
				Exec("UPDATE stammdatenupdate SET update_begin = DATEADD(hh, -7, GETDATE())");
				Assert.Equal(eStammdatenSyncServiceCanUpdateResult.eUpdateInProgressQuestion, Service().CanSynchronizeStammdaten(ref text));
			}
			finally
			{
				// Leaves the lock free even if an assertion above failed.
				Exec("UPDATE stammdatenupdate SET update_in_progress = 0");
			}
		}

		[Fact]
		public void GetSynchronizationLockRefusesASecondClient()
		{
			// Both instances work on the same lock row, so the second sees the first one's lock.
			StammdatenSyncServiceWebService first = Service(), second = Service();
			string text = null;
			try
			{
				Assert.Equal(eStammdatenSyncServiceCanUpdateResult.eCanUpdate, first.GetSynchronizationLock(ref text));
				Assert.Equal(eStammdatenSyncServiceCanUpdateResult.eUpdateInProgress, second.GetSynchronizationLock(ref text));
				Assert.Equal(Resources.IDS_STAMMDATENUPDATE_IN_PROGRESS, text);
				Assert.Equal(eStammdatenSyncServiceCanUpdateResult.eUpdateInProgress, second.CanSynchronizeStammdaten(ref text));
			}
			finally
			{
				// CleanUp on the holder frees the lock for the tests that follow.
				first.CleanUp(ref text);
			}
		}

		[Fact]
		public void CleanUpReleasesTheLock()
		{
			StammdatenSyncServiceWebService first = Service(), second = Service();
			string text = null;
			first.GetSynchronizationLock(ref text);
			Assert.True(first.CleanUp(ref text));
			Assert.Equal(eStammdatenSyncServiceCanUpdateResult.eCanUpdate, second.GetSynchronizationLock(ref text));
			Assert.True(second.CleanUp(ref text));
		}

		[Fact]
		public void SynchronizeStammdatenFillsTheCodeTablesInEveryLanguage()
		{
			Sync("ws");
			// Every collection row carries the date of the ws data set.
			Assert.Equal("38", Q("SELECT COUNT(*) FROM mds_synchronisation WHERE last_update = '15.03.2024T10:00:00'"));
			Assert.Equal("Tessin TI 21", Q("SELECT name + ' ' + autokennzeichen + ' ' + CONVERT(VARCHAR(5), bfs_nr) FROM v_kanton WHERE kanton_id = 21"));
			Assert.Equal("Bellinzona 21 501 3", Q("SELECT name + ' ' + CONVERT(VARCHAR(5), kanton_id) + ' ' + CONVERT(VARCHAR(5), bezirk_id) + ' ' + CONVERT(VARCHAR(5), sprachcode) FROM v_gemeinde WHERE gemeinde_id = 5002"));
			// Language 2 gives the French texts and language 3 the Italian ones, as the expected
			// values show.
			Assert.Equal("Suisse", Q("SELECT bezeichnung FROM v_land_bez WHERE land_id = 8100 AND sprache_id = 2"));
			Assert.Equal("scuola dell'obbligo", Q("SELECT bezeichnung FROM v_ausbildung_bez WHERE ausbildung_id = 1 AND sprache_id = 3"));
			Assert.Equal("menuisière", Q("SELECT bezeichnung FROM v_beruf_bez WHERE beruf_id = 1 AND sprache_id = 2 AND geschlecht_id = 2"));
			Assert.Equal("Servizio sociale Bellinzona", Q("SELECT s.name1 FROM v_sh_zustaendigkeit z JOIN sozialleistungstraeger s ON s.sozialleistungstraeger_id = z.sozialleistungstraeger_id WHERE z.gemeinde_id = 5002"));
			Assert.Equal("6500 Bellinzona TI", Q("SELECT CONVERT(VARCHAR(4), plz) + ' ' + name_politname_kant FROM v_plz_neu WHERE id = 6500"));
			Assert.Equal("Sesso della persona richiedente.", Q("SELECT help_text FROM str_help_text WHERE help_id = 57 AND sprache_id = 3"));
			Assert.Equal("Richiedente 31", Q("SELECT bezeichnung + ' ' + CONVERT(VARCHAR(5), help_id) FROM str_sektion_bez WHERE sektion_id = 3 AND sprache_id = 3"));
			Assert.Equal("1 0", Q("SELECT CONVERT(VARCHAR(1), b_aktiv_ant) + ' ' + CONVERT(VARCHAR(1), b_aktiv_flustat_ant) FROM v_aufenthaltsstatus WHERE aufenthaltsstatus_id = 1"));
		}

		[Fact]
		public void AUpiPersonTakenIntoAnApplicantAfterTheSyncGetsItsCountries()
		{
			Sync("ws");
			// The UPI query runs on the UI thread through Ui.Run. Its answer is then applied to a
			// new 2024 dossier.
			var r = (getInfoPersonResponseType)Ui.Run(() => new SedexUpiService(UpiSedexTests.Settings(), 1, Db.Factory()).ExecuteUpiQueryGetInfoPerson("7563456789012"));
			var dossier = new ShDossierEx { Jahr = 2024 };
			new UPIToSostatAntragsteller(dossier, new UPIInfoPerson(r), new CDbValueInt32("sprache_id", 1), Db.Factory()).ApplyValues();
			// Both country ids are resolved through the country table the sync just filled.
			Assert.Equal(8218, dossier.Antragsteller.NationalitaetLandId);
			Assert.Equal(8218, dossier.Antragsteller.GeburtsortLandId);
		}

		[Fact]
		public void ASecondRunTakesOnlyTheCollectionThatChanged()
		{
			Sync("ws");
			// This local edit shows whether the second run rewrites the country names.
			Exec("UPDATE v_land_bez SET bezeichnung = 'lokal' WHERE land_id = 8248 AND sprache_id = 1");
			Sync("ws-v2", false);
			Assert.Equal("Kanton Zürich", Q("SELECT name FROM v_kanton WHERE kanton_id = 1"));
			Assert.Equal("Genf GE", Q("SELECT name + ' ' + autokennzeichen FROM v_kanton WHERE kanton_id = 25"));
			// The canton collection changed in ws-v2, so it is taken again with the new date. The
			// country names keep the local edit because that collection was not fetched again.
			Assert.Equal("20.03.2024T10:00:00", Q("SELECT last_update FROM mds_synchronisation WHERE collection_code = 'canton'"));
			Assert.Equal("lokal", Q("SELECT bezeichnung FROM v_land_bez WHERE land_id = 8248 AND sprache_id = 1"));
		}

		[Fact]
		public void ValidityDatesGiveTheActiveFlagAndTheStatus()
		{
			Sync("ws");
			// from and through both 1970-01-01 is inactive; a validity that ended stays active with its end date
			Assert.Equal("0", Q("SELECT b_aktiv FROM v_land WHERE land_id = 8217"));
			Assert.Equal("1 2006-06-03", Q("SELECT CONVERT(VARCHAR(1), b_aktiv) + ' ' + CONVERT(VARCHAR(10), dat_bis, 120) FROM v_land WHERE land_id = 8248"));
			// the status is active only from 1970 on
			Assert.Equal("I", Q("SELECT gmf_status_id FROM v_kanton WHERE kanton_id = 1"));
			Assert.Equal("A", Q("SELECT gmf_status_id FROM v_kanton WHERE kanton_id = 26"));
		}

		[Fact]
		public void ALanguageOtherThanGermanFrenchOrItalianStopsTheRun()
		{
			// The run throws the worker's error, and no collection is recorded as synchronised.
			Exception e = Assert.ThrowsAny<Exception>(() => Sync("ws-en"));
			Assert.Contains("Unbekannter Sprachcode en", e.Message);
			Assert.Equal("0", Q("SELECT COUNT(*) FROM mds_synchronisation"));
		}

		[Fact]
		public void AFailingScriptRollsTheWholeRunBack()
		{
			// The rows are removed first so the last check can tell whether the failed run left
			// any of them behind.
			Exec("DELETE FROM v_land_bez WHERE land_id = 8217");
			Exception e = Assert.ThrowsAny<Exception>(() => Sync("ws-broken"));
			// The message names the script that failed.
			Assert.Equal(string.Format(Resources.IDS_STAMMDATENUPDATE_FILE_ERROR_FMT, "zip_0.sql"), e.Message);
			Assert.Equal("0", Q("SELECT COUNT(*) FROM mds_synchronisation"));
			// The rows written before the failing script are gone too: the whole run is rolled
			// back.
			Assert.Equal("0", Q("SELECT COUNT(*) FROM v_land_bez WHERE land_id = 8217"));
		}
	}
}
