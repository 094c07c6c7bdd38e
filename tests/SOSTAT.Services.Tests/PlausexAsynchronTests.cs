/*
 * Drives the asynchronous central plausibility check, the yearly export and the loopback test
 * through folders under SEDEX_HOME, where the adapter process picks up the outbox and answers with
 * envl_ and data_ file pairs in the inbox. Tests save dossiers, run the service through Ui.Run and
 * poll the board table until its status and the texts collected in Ui.Shown reach the expected
 * values. Export tests use a random carrier id so that only their own dossiers are exported. Tests
 * that must see no pickup or answer use a temp folder the adapter does not serve.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Concevis.Data.Common;
using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.PlausexCentral;
using SOSTAT.Services.Properties;
using SOSTAT.Services.Repository;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// The asynchronous central plausibility check, the yearly export and the loopback test through the sedex adapter stand-in
	// of the hosts process (folders under SEDEX_HOME); one collection with the synchronous tests, whose message ids share the clock.
	[Collection("Settings")]
	public class PlausexAsynchronTests
	{
		/// <summary>
		/// Falls back to /tmp/sostat-sedex when SEDEX_HOME is not set.
		/// </summary>
		static readonly string Home = Environment.GetEnvironmentVariable("SEDEX_HOME") ?? "/tmp/sostat-sedex";
		readonly CDbObjectFactory f = Db.Factory();
		/// <summary>
		/// Ui.Shown is one shared list, so each test starts by clearing it.
		/// </summary>
		readonly List<string> shown = Ui.Shown;

		public PlausexAsynchronTests()
		{
			shown.Clear();
		}

		/// <summary>
		/// Without an outbox argument the adapter's outbox under Home is used, and the recipient
		/// can be changed to test refusal.
		/// </summary>
		static SedexSettings Settings(string sOutbox = null, string sRecipient = "T6-900001-1")
		{
			SedexSettings s = new SedexSettings();
			s.Common.SenderId = "T6-123456-1";
			s.Common.MessageIdPrefix = "25";
			s.Async.Home = Home;
			s.Async.Outbox = sOutbox ?? Path.Combine(Home, "outbox");
			s.Async.Inbox = Path.Combine(Home, "inbox");
			s.Async.Receipt = Path.Combine(Home, "receipts");
			s.Async.RecipientId = sRecipient;
			s.Async.MessageType = 25;
			s.Async.ResponseTimeout = 60;
			s.Async.ResponseTimeoutTest = 30;
			return s;
		}

		// A folder the adapter does not serve.
		static string Folder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
		}

		ShDossierEx Saved(int nVersion = 0, int nJahr = 2024, int? nGeschlecht = 1, int nSlt = 0)
		{
			ShDossierEx d = new ShDossierEx();
			d.DbRow.DbObjectFactory = f;
			d.Version = nVersion;
			Assert.True(d.InitDependentEntities() && d.InitExtraEntities());
			d.Jahr = nJahr;
			d.ShLeistungsartId = 1;
			d.GemeindeId = 261;
			// Versions above 100000, such as 132024, get Neubezuegerrecord 1, and all others 0.
			d.Neubezuegerrecord = nVersion > 100000 ? 1 : 0;
			d.AnzPersonenHh = 1;
			d.AnzPersonenUe = 2;
			// The first payment falls on 1 February of nJahr, so Saved(132024, 2023) pays first in
			// 2023.
			d.DatErsteAuszahlung = new DateTime(nJahr, 2, 1);
			d.DbRow.DbValues["sozialleistungstraeger_id"] = new CDbValueInt32("sozialleistungstraeger_id", nSlt);
			d.Adresse.Nachname = "Muster";
			d.Antragsteller.GeschlechtId = nGeschlecht;
			d.Antragsteller.DatGeburt = new DateTime(1980, 5, 1);
			Db.InTransaction(f, tx => d.SaveAll(f, tx, false, true));
			// Reloaded so the check works on what was stored.
			ShDossierEx l = new ShDossierEx { ShDossierId = d.ShDossierId, Version = nVersion };
			Assert.True(l.LoadAll(f));
			return l;
		}

		static int BoardStatus(string sExportId)
		{
			// Single throws unless exactly one board row has this export id.
			return (int)Db.Rows("SELECT board_status_id FROM board WHERE export_id = @p0", sExportId).Single()[0];
		}

		static void Until(Func<bool> done)
		{
			// Polls at most 120 times at half-second steps, about a minute, and then asserts one
			// last time.
			for (int i = 0; i < 120 && !done(); i++)
				Thread.Sleep(500);
			Assert.True(done());
		}

		eResult Check(SedexSettings s, params ShDossierEx[] dossiers)
		{
			// The cast selects the asynchronous ExecutePlausis.
			return Ui.Run(() => ((IPlausexCentralAsynchronStrategy)new PlausexCentralService(1, f, "3.0", s)).ExecutePlausis(dossiers.ToList()));
		}

		OpResult Export(SedexSettings s, int nSlt)
		{
			return Ui.Run(() => new PlausexCentralService(1, f, "3.0", s).Export(2024, nSlt));
		}

		// The loopback test as the program composes it; returns its message id.
		string Loopback(SedexSettings s, PlausexCentralService svc)
		{
			// The worker carries the loopback test strategy and an empty dossier list, and its
			// MessageId is set once the progress dialog has run it.
			PlausexCentralExportAsynchronWorker worker = new PlausexCentralExportAsynchronWorker(1, f, "3.0", s, new PlausexCentralExportAsynchronTest(s, svc),
				new SedexRepository(f).GetSedexStepsLabels(1, SedexStepTyp.EXPORT), new List<ShDossierEx>(), 2024, true);
			Assert.Equal(eResult.SUCCESS, Ui.Run(async () =>
			{
				PlausexCentralProgressDialog dlg = new PlausexCentralProgressDialog(worker);
				await dlg.ShowDialogAsync();
				return dlg.Result;
			}));
			return worker.MessageId;
		}

		[Fact]
		public void ExecutePlausisStoresTheFindingsOfTheAnswer()
		{
			ShDossierEx a = Saved(nGeschlecht: null), b = Saved();
			Assert.Equal(eResult.SUCCESS, Check(Settings(), a, b));

			object[] plausi = Db.Rows("SELECT plausi_nr, board_id FROM sh_dossier_plausi_plausex WHERE sh_dossier_id = @p0 ORDER BY plausi_nr", a.ShDossierId).First();
			// Dossier a was saved without a gender, and its lowest finding is 101.
			Assert.Equal(101, plausi[0]);
			Assert.Equal(new[] { 201 }, Db.Rows("SELECT plausi_nr FROM sh_dossier_plausi_plausex WHERE sh_dossier_id = @p0", b.ShDossierId).Select(r => (int)r[0]));
			object[] board = Db.Rows("SELECT board_status_id, board_art_id, dateiname FROM board WHERE board_id = @p0", plausi[1]).Single();
			Assert.Equal(new object[] { 3, 1 }, board.Take(2));
			// The data file of the answer is gone from the inbox once imported.
			Assert.False(File.Exists(Path.Combine(Home, "inbox", (string)board[2])));
			Assert.Empty(shown);
		}

		[Fact]
		public void TheExportBoardTurnsSuccessfulWhenTheAnswerArrives()
		{
			// A random carrier id confines the export to the dossier saved here.
			int nSlt = new Random().Next(100000, int.MaxValue);
			ShDossierEx d = Saved(2024, nSlt: nSlt);
			OpResult r = Export(Settings(), nSlt);
			Assert.Equal(eResult.SUCCESS, r.Result);
			// Status 1 right after sending, before any answer has come.
			Assert.Equal(1, BoardStatus(r.MessageId));

			Until(() => BoardStatus(r.MessageId) == 3 && shown.Count > 0);
			Assert.Equal(new[] { Resources.IDS_SEDEX_EXPORT_DOSSIERS }, shown);
			Assert.Equal(new[] { 201 }, Db.Rows("SELECT plausi_nr FROM sh_dossier_plausi_plausex WHERE sh_dossier_id = @p0 AND version = 2024", d.ShDossierId).Select(x => (int)x[0]));
		}

		[Fact]
		public void AnExportWithTechnicalFindingsIsRefused()
		{
			int nSlt = new Random().Next(100000, int.MaxValue);
			Saved(2024, nSlt: nSlt);
			// A 132024 snapshot paid first in 2023 draws the refusal whose feedback names (2023).
			Saved(132024, 2023, nSlt: nSlt);
			OpResult r = Export(Settings(), nSlt);
			Until(() => BoardStatus(r.MessageId) == 2 && shown.Count > 0);
			Assert.Contains("(2023)", (string)Db.Rows("SELECT rueckmeldung FROM board WHERE export_id = @p0", r.MessageId).Single()[0]);
			Assert.Equal(new[] { Resources.IDS_SEDEX_EXPORT_DOSSIERS }, shown);
		}

		[Fact]
		public void AnAnswerThatArrivesLaterIsImported()
		{
			int nSlt = new Random().Next(100000, int.MaxValue);
			Saved(2024, nSlt: nSlt);
			SedexSettings s = Settings();
			OpResult r = Export(s, nSlt);
			// The program is closed before the answer arrives: its wait looks at an empty folder.
			s.Async.Inbox = Folder();
			string sEnvelope = null;
			// FindEnvelope picks, among all envelopes in the adapter inbox, the one of this
			// message id, and the assignment keeps its path.
			Until(() => (sEnvelope = Directory.GetFiles(Path.Combine(Home, "inbox"), "envl_*").FirstOrDefault(x => x.FindEnvelope(x, r.MessageId))) != null);
			// Answers of other messages stay out of it: the import takes every pair of its inbox.
			SedexSettings later = Settings();
			later.Async.Inbox = Folder();
			File.Move(sEnvelope.Replace("envl_", "data_"), Path.Combine(later.Async.Inbox, Path.GetFileName(sEnvelope.Replace("envl_", "data_"))));
			File.Move(sEnvelope, Path.Combine(later.Async.Inbox, Path.GetFileName(sEnvelope)));
			// Still status 1, since the program's wait looked at an empty folder.
			Assert.Equal(1, BoardStatus(r.MessageId));

			Ui.Run(() =>
			{
				// ImportInboxFiles reads the pair from later's inbox, updates the board and leaves
				// the folder empty.
				new PlausexCentralService(1, f, "3.0", later).ImportInboxFiles();
				return Task.FromResult(0);
			});
			Assert.Equal(3, BoardStatus(r.MessageId));
			Assert.Equal(new[] { Resources.IDS_SEDEX_EXPORT_DOSSIERS }, shown);
			Assert.Empty(Directory.GetFiles(later.Async.Inbox));
		}

		[Fact]
		public void CheckOutboxWarnsOfADeliveryTheAdapterDidNotPickUp()
		{
			int nSlt = new Random().Next(100000, int.MaxValue);
			Saved(2024, nSlt: nSlt);
			// An outbox the adapter does not serve keeps the delivery lying there.
			SedexSettings s = Settings(Folder());
			Assert.Equal(eResult.SUCCESS, Export(s, nSlt).Result);
			Func<int> check = () => Ui.Run(() =>
			{
				new PlausexCentralService(1, f, "3.0", s).CheckOutbox();
				return Task.FromResult(shown.Count);
			});
			// The warning names the last outbox file between spaces and the outbox path followed
			// by a period, with no [ in the text.
			Assert.Equal(1, check());
			Assert.Contains(" " + new SedexRepository(f).GetLastOutboxFile() + " ", shown[0]);
			Assert.Contains(" " + s.Async.Outbox + ".", shown[0]);
			Assert.DoesNotContain("[", shown[0]);

			// Once the outbox is emptied, no further warning is shown, and shown still holds only
			// the first.
			Array.ForEach(Directory.GetFiles(s.Async.Outbox), File.Delete);
			Assert.Equal(1, check());
		}

		[Fact]
		public void TheLoopbackComesBackWithAGoodReceiptAndAnUnknownRecipientIsRefused()
		{
			SedexSettings s = Settings();
			PlausexCentralService svc = new PlausexCentralService(1, f, "3.0", s, true);
			string sId = Loopback(s, svc);
			// SendData returns the receipt for the message id, expected with status 100 for the
			// configured recipient.
			Assert.Equal(100, svc.SendData(sId).statusCode);
			Until(() => File.Exists(Path.Combine(Home, "inbox", $"envl_{sId}.xml")));
			// The answer pair is deleted so later imports of the shared inbox do not meet it.
			File.Delete(Path.Combine(Home, "inbox", $"envl_{sId}.xml"));
			File.Delete(Path.Combine(Home, "inbox", $"data_{sId}.xml"));

			s.Async.RecipientId = "unbekannt";
			sId = Loopback(s, svc);
			receiptType receipt = svc.SendData(sId);
			// With the unknown recipient the receipt carries 301 and the message id, and no
			// envelope arrives.
			Assert.Equal(301, receipt.statusCode);
			Assert.Equal(sId, receipt.messageId);
			Assert.False(File.Exists(Path.Combine(Home, "inbox", $"envl_{sId}.xml")));
			Assert.Empty(shown);
		}

		[Fact]
		public void NoAnswerWithinTheResponseTimeoutEndsInTheTimeoutMessage()
		{
			SedexSettings s = Settings(Folder());
			// A 2-second timeout with an unserved outbox brings no receipt, so the check fails
			// with the no-receipt text.
			s.Async.ResponseTimeout = 2;
			Assert.Equal(eResult.FAILED, Check(s, Saved()));
			Assert.Equal(new[] { Resources.IDS_SEDEX_NO_RECEIPT_FOUND }, shown);
		}
	}
}
