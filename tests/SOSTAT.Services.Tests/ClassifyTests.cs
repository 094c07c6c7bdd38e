/*
 * Tests the classify service on dossiers written to and read back from the database: snapshots,
 * declassify, delete and the yearly transfer. Saved builds a version-0 dossier with one payment
 * month, one UePerson and one sektion_mutation row, and returns it as reloaded. Save and Transfer
 * run their work through Db.InTransaction, which asserts success and commits. Count then queries a
 * table directly to check which versions have rows. Change alters version 0 after classifying so
 * later assertions can tell which state a snapshot or declassify produced.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using Concevis.Data.Common;
using SOSTAT.Entities.SektionMutation;
using SOSTAT.Services.Klassieren;
using SOSTAT.Services.Repository;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// Snapshots (version YYYY / 13YYYY), declassify, delete and the yearly transfer, on dossiers saved through the code.
	public class ClassifyTests
	{
		readonly CDbObjectFactory f = Db.Factory();

		ShDossierEx Saved(int nAufenthaltsstatus = 1)
		{
			ShDossierEx d = new ShDossierEx();
			d.DbRow.DbObjectFactory = f;
			d.Version = 0;
			d.Jahr = 2016;
			d.ShLeistungsartId = 1;
			d.BetragTotAuszahlungen = 1200;
			// Creates the dependent and extra parts that the next lines fill in; both calls must
			// report success.
			Assert.True(d.InitDependentEntities() && d.InitExtraEntities());
			d.Adresse.Nachname = "Muster";
			d.Antragsteller.AufenthaltsstatusId = nAufenthaltsstatus;
			d.AuszahlungMonatList.ShAuszahlungMonat[0].Betrag = 100;
			d.AddUePersonEx().Vorname = "Lea";
			Save(d, true);
			// Gives version 0 exactly one sektion_mutation row, so the counts below can show where
			// that row is copied or moved.
			new SektionMutationRepository(f).SaveMutations(new[] { new SektionMutation { ShDossierId = d.ShDossierId, Sektion = "Verwaltung", UserId = 1 } });
			// Reloads so the tests work on what the database holds rather than on the object that
			// was saved.
			return Loaded(d.ShDossierId, 0);
		}

		void Save(ShDossierEx d, bool bNew)
		{
			// SaveAll receives bNew as its last argument: Saved passes true for the first save,
			// Change passes false.
			Db.InTransaction(f, tx => d.SaveAll(f, tx, false, bNew));
		}

		ShDossierEx Loaded(int nId, int nVersion)
		{
			ShDossierEx d = new ShDossierEx();
			d.ShDossierId = nId;
			d.Version = nVersion;
			Assert.True(d.LoadAll(f));
			return d;
		}

		/// <summary>
		/// The table name is always a literal from these tests, while the dossier id and version
		/// are passed as parameters.
		/// </summary>
		static int Count(string table, ShDossierEx d, int nVersion)
		{
			using (var c = new SqlConnection(Db.ConnectionString))
			using (var cmd = new SqlCommand("SELECT COUNT(*) FROM " + table + " WHERE sh_dossier_id = @id AND version = @v", c))
			{
				cmd.Parameters.AddWithValue("@id", d.ShDossierId);
				cmd.Parameters.AddWithValue("@v", nVersion);
				c.Open();
				return Convert.ToInt32(cmd.ExecuteScalar());
			}
		}

		// Changes version 0 after it was classified.
		void Change(ShDossierEx d)
		{
			// The value 900 differs from the saved 1200, so a snapshot showing 1200 was taken
			// before this change.
			d.BetragTotAuszahlungen = 900;
			Save(d, false);
		}

		[Fact]
		public void ClassifyWritesTheSnapshotWithItsPartsAndMarksVersion0()
		{
			ShDossierEx d = Saved();
			Assert.True(new DossierClassifyService(f).Classify(d, 132016, false));

			ShDossierEx s = Loaded(d.ShDossierId, 132016);
			Assert.Equal(1200, s.BetragTotAuszahlungen);
			Assert.Equal(1, s.Neubezuegerrecord);
			Assert.Equal(100, s.AuszahlungMonatList.ShAuszahlungMonat[0].Betrag);
			Assert.Equal("Lea", s.UePersonList[0].Vorname);
			Assert.False(s.Antragsteller.IsNew);
			Assert.Equal("Muster", s.Adresse.Nachname);
			// The mutation row was copied to the snapshot version, and version 0 still has its
			// own.
			Assert.Equal(1, Count("sektion_mutation", d, 132016));
			// Classify marks both the stored version 0 and the in-memory dossier that was passed
			// in.
			Assert.Equal(1, Loaded(d.ShDossierId, 0).Neubezuegerrecord);
			Assert.Equal(1, d.Neubezuegerrecord);
		}

		[Fact]
		public void ClassifyReplacesAnExistingSnapshot()
		{
			ShDossierEx d = Saved();
			DossierClassifyService service = new DossierClassifyService(f);
			Assert.True(service.Classify(d, 2016, false));
			Change(d);

			Assert.True(service.Classify(d, 2016, false));
			ShDossierEx s = Loaded(d.ShDossierId, 2016);
			Assert.Equal(900, s.BetragTotAuszahlungen);
			Assert.Equal(0, s.Neubezuegerrecord);
			// Still exactly one row: the earlier snapshot's mutation row was replaced, not added
			// to.
			Assert.Equal(1, Count("sektion_mutation", d, 2016));
		}

		[Fact]
		public void DeclassifyMakesTheSnapshotVersion0()
		{
			ShDossierEx d = Saved();
			DossierClassifyService service = new DossierClassifyService(f);
			Assert.True(service.Classify(d, 2016, false));
			Change(d);

			Assert.True(service.Declassify(Loaded(d.ShDossierId, 2016)));
			// The snapshot's 1200 overwrites the 900 that Change saved into version 0.
			Assert.Equal(1200, Loaded(d.ShDossierId, 0).BetragTotAuszahlungen);
			Assert.Equal(1, Count("sektion_mutation", d, 0));
			// The mutation rows moved back to version 0 and none remain under 2016.
			Assert.Equal(0, Count("sektion_mutation", d, 2016));
		}

		[Fact]
		public void DeclassifyRefusesVersion0()
		{
			ShDossierEx d = Saved();
			// A version-0 dossier is refused, and its mutation row is left in place.
			Assert.False(new DossierClassifyService(f).Declassify(d));
			Assert.Equal(1, Count("sektion_mutation", d, 0));
		}

		[Fact]
		public void DeleteRemovesOnlyThatVersion()
		{
			ShDossierEx d = Saved();
			DossierClassifyService service = new DossierClassifyService(f);
			Assert.True(service.Classify(d, 2016, false));

			Assert.True(service.Delete(Loaded(d.ShDossierId, 2016)));
			Assert.Equal(0, Count("sh_dossier", d, 2016));
			Assert.Equal(0, Count("antragsteller", d, 2016));
			// Version 0 survives the deletion of snapshot 2016.
			Assert.Equal(1, Count("sh_dossier", d, 0));
		}

		[Fact]
		public void TransferMovesIntoTheNextYearAndEmptiesPayments()
		{
			ShDossierEx d = Saved();
			// The transfer is from year 2016 with the payments deleted, so the year becomes 2017,
			// Bearbeitet is reset to 0, the Leistungsart stays 1 and the amounts become null.
			Transfer(d, true);
			ShDossierEx t = Loaded(d.ShDossierId, 0);
			Assert.Equal(2017, t.Jahr);
			Assert.Equal(0, t.Bearbeitet);
			Assert.Equal(1, t.ShLeistungsartId);
			Assert.Null(t.BetragTotAuszahlungen);
			Assert.Null(t.AuszahlungMonatList.ShAuszahlungMonat[0].Betrag);
		}

		[Fact]
		public void TransferChangesTheLeistungsartByResidenceStatus()
		{
			// Residence status 14 moves Leistungsart 1 to 40, and the payments stay at 1200
			// because they are not deleted.
			ShDossierEx d = Saved(14);
			Transfer(d, false);
			ShDossierEx t = Loaded(d.ShDossierId, 0);
			Assert.Equal(40, t.ShLeistungsartId);
			Assert.Equal(1200, t.BetragTotAuszahlungen);
		}

		[Fact]
		public void TransferReportsAFailedSave()
		{
			ShDossierEx d = Saved();
			using (DbConnection c = f.CreateConnection())
			{
				c.Open();
				DbTransaction tx = c.BeginTransaction();
				// The transaction is rolled back before Transfer uses it, so its saves fail, and
				// Transfer must report this by returning false.
				tx.Rollback();
				Assert.False(new DossierTransferService(f, tx).Transfer(d, 2016, false, tx));
			}
		}

		void Transfer(ShDossierEx d, bool bDeleteAuszahlungen)
		{
			Db.InTransaction(f, tx => new DossierTransferService(f, tx).Transfer(d, 2016, bDeleteAuszahlungen, tx));
		}
	}
}
