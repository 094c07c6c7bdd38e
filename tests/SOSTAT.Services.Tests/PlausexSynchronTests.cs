/*
 * Runs the synchronous central plausibility check against a local HTTP endpoint. It checks the
 * stored findings, board, phases, stages and transport history, and the dialog texts Ui.Shown
 * collected. Each test saves its own version-0 dossiers and builds a PlausexCentralService from
 * Settings. Changing the URL, sender id or timeout there reaches the failure paths.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Concevis.Data.Common;
using SOSTAT.Services.PlausexCentral;
using SOSTAT.Services.Properties;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// The synchronous central plausibility check against the hosts stand-in, through the progress and error dialogs (Xvfb).
	[Collection("Settings")]
	public class PlausexSynchronTests
	{
		readonly CDbObjectFactory f = Db.Factory();

		static SedexSettings Settings(string sUrlBase = "http://127.0.0.1:18080/sedex", string sSenderId = "T6-123456-1")
		{
			SedexSettings s = new SedexSettings();
			s.Common.SenderId = sSenderId;
			s.Common.MessageIdPrefix = "25";
			s.Common.MonitoringUrl = "http://127.0.0.1:18080/sedex-monitor";
			// RetryLimit 1 bounds the retries after a timeout, whose limit message the retry test
			// expects.
			s.Common.RetryLimit = 1;
			s.Sync.UrlBase = sUrlBase;
			s.Sync.ResponseTimeout = 10;
			s.Sync.ResponseTimeoutTest = 5;
			s.Sync.MessageType = 25;
			return s;
		}

		ShDossierEx Saved(int nJahr = 2024, int? nGeschlecht = 1, int? nNeubezueger = 0)
		{
			ShDossierEx d = new ShDossierEx();
			d.DbRow.DbObjectFactory = f;
			d.Version = 0;
			d.Jahr = nJahr;
			d.ShLeistungsartId = 1;
			d.GemeindeId = 261;
			d.Neubezuegerrecord = nNeubezueger;
			d.AnzPersonenHh = 1;
			d.AnzPersonenUe = 2;
			Assert.True(d.InitDependentEntities() && d.InitExtraEntities());
			d.Antragsteller.GeschlechtId = nGeschlecht;
			d.Antragsteller.DatGeburt = new DateTime(1980, 5, 1);
			Db.InTransaction(f, tx => d.SaveAll(f, tx, false, true));
			ShDossierEx l = new ShDossierEx { ShDossierId = d.ShDossierId, Version = 0 };
			Assert.True(l.LoadAll(f));
			return l;
		}

		// What the dialogs of the job showed.
		readonly List<string> shown = Ui.Shown;

		public PlausexSynchronTests()
		{
			// Ui.Shown is shared, so it is cleared before each test.
			shown.Clear();
		}

		eResult Run(PlausexCentralService svc, params ShDossierEx[] dossiers)
		{
			return Ui.Run(() => ((IPlausexCentralSynchronStrategy)svc).ExecutePlausis(dossiers.ToList()));
		}

		static List<object[]> Findings(ShDossierEx d)
		{
			// Version-0 findings ordered by number, so tests compare them as arrays.
			return Db.Rows("SELECT plausi_nr, board_id FROM sh_dossier_plausi_plausex WHERE sh_dossier_id = @p0 AND version = 0 ORDER BY plausi_nr", d.ShDossierId);
		}

		[Fact]
		public void ExecutePlausisStoresTheFindingsForEachDossier()
		{
			ShDossierEx a = Saved(nGeschlecht: null), b = Saved();
			Assert.Equal(eResult.SUCCESS, Run(new PlausexCentralService(1, f, "3.0", Settings()), a, b));

			Assert.Equal(new[] { 101, 201 }, Findings(a).Select(r => (int)r[0]));
			Assert.Equal(new[] { 201 }, Findings(b).Select(r => (int)r[0]));
			// Both dossiers of one call share a board, and its id comes from a's first finding.
			int nBoard = (int)Findings(a)[0][1];
			object[] board = Db.Rows("SELECT board_status_id, board_art_id, export_id FROM board WHERE board_id = @p0", nBoard).Single();
			Assert.Equal(new object[] { 3, 1 }, board.Take(2));
			// One transport history entry with code 1000 for the board's message id.
			Assert.Equal(new[] { 1000 }, Db.Rows("SELECT status_code FROM sedex_transport_history WHERE message_id = @p0", board[2]).Select(r => (int)r[0]));
			// Both dossiers are linked to that board.
			Assert.Equal(2, Db.Rows("SELECT 1 FROM board_sh_dossier WHERE board_id = @p0", nBoard).Count);
			// Each stage of the board's phases as phase_status:etappe_nr:etappe_status, ordered by
			// stage number.
			Assert.Equal(new[] { "2:1:1", "2:2:2" }, Db.Rows("SELECT p.phase_status, e.etappe_nr, e.etappe_status FROM phase p JOIN etappe e ON e.board_id = p.board_id AND e.phase_nr = p.phase_nr WHERE p.board_id = @p0 ORDER BY e.etappe_nr", nBoard)
				.Select(r => $"{r[0]}:{r[1]}:{r[2]}"));
			Assert.Empty(shown);
		}

		[Fact]
		public void ADossierWithoutLeistungsartGemeindeOrYearIsRefused()
		{
			ShDossierEx d = Saved();
			// The Gemeinde is removed only in memory after saving, and the service refuses the
			// dossier with the matching error text.
			d.GemeindeId = null;
			PlausexCentralService svc = new PlausexCentralService(1, f, "3.0", Settings());
			Assert.Equal(eResult.FAILED, Run(svc, d));
			Assert.Equal(Resources.IDS_SEDEX_REQUIRED_GEMEINDE_ID_ERROR, svc.LastErrorMessage.Trim());
			Assert.Equal(new[] { Resources.IDS_PLAUSEX_CENTRAL_PLAUSIBLISIEREN }, shown);
		}

		[Fact]
		public void ASoapFaultOrAnUnreachableServiceEndsInFailedWithItsMessage()
		{
			ShDossierEx d = Saved();
			// An empty sender id draws a fault whose text becomes the first dialog. Port 1 is
			// unreachable and gives the second, non-empty message.
			Assert.Equal(eResult.FAILED, Run(new PlausexCentralService(1, f, "3.0", Settings(sSenderId: "")), d));
			Assert.Equal(eResult.FAILED, Run(new PlausexCentralService(1, f, "3.0", Settings("http://127.0.0.1:1")), d));
			Assert.Equal("Unbekannte sedex-ID ''", shown[0]);
			Assert.NotEmpty(shown[1]);
			Assert.Equal(2, shown.Count);
		}

		[Fact]
		public void ATimeoutIsRetriedUpToTheRetryLimit()
		{
			// Port 0 lets the system choose a free port. The listener never accepts or answers, so
			// each request runs into the 1-second timeout.
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			SedexSettings s = Settings("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
			s.Sync.ResponseTimeout = 1;
			try
			{
				Assert.Equal(eResult.FAILED, Run(new PlausexCentralService(1, f, "3.0", s), Saved()));
				Assert.Equal(new[] { Resources.IDS_SEDEX_RETRY_LIMIT_REACHED }, shown);
			}
			finally
			{
				// Stopped in finally so the port is released even when an assert fails.
				silent.Stop();
			}
		}

		[Fact]
		public void ATechnicalFindingRefusesTheBoardAndDeliveryFindingsAreNotStored()
		{
			// b is of year 2023, and c has Neubezuegerrecord null.
			ShDossierEx a = Saved(), b = Saved(2023), c = Saved(nNeubezueger: null);
			Assert.Equal(eResult.SUCCESS, Run(new PlausexCentralService(1, f, "3.0", Settings()), a, b, c));

			// b gets finding 3001 besides 201.
			Assert.Equal(new[] { 201, 3001 }, Findings(b).Select(r => (int)r[0]));
			object[] board = Db.Rows("SELECT board_status_id, rueckmeldung FROM board WHERE board_id = @p0", Findings(b)[0][1]).Single();
			Assert.Equal(2, board[0]);
			Assert.Contains("(2023)", (string)board[1]);
			// No dossier gets a stored finding numbered 100000.
			Assert.Empty(Db.Rows("SELECT 1 FROM sh_dossier_plausi_plausex WHERE plausi_nr = 100000"));
			Assert.Contains("(2023)", Assert.Single(shown));
		}

		[Fact]
		public void TheSettingsOfferTheSynchronousAndTheAsynchronousTransfer()
		{
			// Option group 2 lists the two transfer modes by their labels.
			Assert.Equal(new[] { "Synchrone (service web)", "Asynchrone (adaptateur sedex)" }, new SOSTAT.Services.Repository.SedexRepository(f).GetSedexOptionBez(2).Values);
		}

		[Fact]
		public void TheConnectionTestPassesAgainstTheProxyAndReportsItWhenDown()
		{
			PlausexCentralSynchronTest test = new PlausexCentralSynchronTest(Settings());
			// Wait blocks until the request ends, and a null ErrorMessage means the check passed.
			test.TestRequest(null).Wait();
			Assert.Null(test.ErrorMessage);

			test = new PlausexCentralSynchronTest(Settings("http://127.0.0.1:1"));
			test.TestRequest(null).Wait();
			// With port 1 the error text is the proxy status format filled with NotFound.
			Assert.Equal(string.Format(Resources.IDS_SEDEX_TEST_WEBSERVICE_PROXY_STATUS_FMT, HttpStatusCode.NotFound), test.ErrorMessage);
		}
	}
}
