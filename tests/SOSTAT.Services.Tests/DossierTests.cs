/*
 * Builds dossiers, saves them with ShDossierEx.SaveAll inside Db.InTransaction and reads them back
 * with LoadAll to check BoDossier's numbering, versions, cleanup by Leistungsart, flags, export
 * selection, and the section log of SektionMutationRepository. Create always builds the same
 * working dossier: applicant income 2000 and need 3000, one supported person with income 500 and
 * need 300, one household person and one measure. The amounts in the asserts are derived from
 * these values. Yearly versions are made with SaveAs, which reloads the stored dossier, changes
 * its version and saves it without a new number. Every test makes its own dossiers.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Entities.SektionMutation;
using SOSTAT.Services.Repository;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// Dossiers saved and read back through ShDossierEx and BoDossier; version 0 is the working dossier, yyyy and 13yyyy its yearly snapshots.
	public class DossierTests
	{
		// A new working dossier with applicant, household person and one supported person with income and need.
		static ShDossierEx Create(CDbObjectFactory f, int? leistungsart, bool jura = false)
		{
			// The flag chooses the Jura variant, which AJuraDossierKeepsItsJuraNeeds uses with the
			// Jura database.
			ShDossierEx d = new ShDossierEx(jura);
			d.DbRow.DbObjectFactory = f;
			d.Version = 0;
			d.Jahr = 2024;
			d.ShLeistungsartId = leistungsart;
			// The two Init calls must come before the lines below, because they provide the list
			// entries that are then filled by index, such as ShBedarf[0] and
			// AntragstellerEinkommen[0].
			Assert.True(d.InitDependentEntities());
			Assert.True(d.InitExtraEntities());
			d.Adresse.Nachname = "Muster";
			d.AddHhPerson().Vorname = "Ben";
			UePersonEx ue = d.AddUePersonEx();
			ue.Vorname = "Carla";
			// Both incomes are marked InAbklaerung = 1, yet CalcNettobedarf still subtracts them.
			ue.UePersonEinkommen[0].Betrag = 500;
			ue.UePersonEinkommen[0].InAbklaerung = 1;
			ue.UePersonBedarf[0].Betrag = 300;
			d.AntragstellerEinkommenList.AntragstellerEinkommen[0].Betrag = 2000;
			d.AntragstellerEinkommenList.AntragstellerEinkommen[0].InAbklaerung = 1;
			d.ShBedarfList.ShBedarf[0].Betrag = 3000;
			d.ShMassnahmeList.ShMassnahme[0].Deleted = false;
			d.ShMassnahmeList.ShMassnahme[0].Kommentar = "Deutschkurs";
			d.AntragstellerBedarfList.AntragstellerBedarf[0].MassnahmeGrundId = 2;
			d.WeitereUeEinkommen = 1;
			return d;
		}

		static void Save(CDbObjectFactory f, ShDossierEx d, bool newNumber = true)
		{
			// When newNumber is true the save draws a new Dossiernummer; when it is false the
			// dossier keeps the one it has.
			Db.InTransaction(f, tx => d.SaveAll(f, tx, false, newNumber));
		}

		static ShDossierEx Load(CDbObjectFactory f, int id, int version, bool jura = false)
		{
			ShDossierEx d = new ShDossierEx(jura) { ShDossierId = id, Version = version };
			Assert.True(d.LoadAll(f));
			return d;
		}

		// Saves the loaded dossier again as the given version.
		static ShDossierEx SaveAs(CDbObjectFactory f, ShDossierEx d, int version)
		{
			// The dossier is reloaded so that the caller's object keeps version 0. SetNew after
			// ChangeVersion lets the save add a second set of rows under the new version while
			// version 0 stays, as GetDossierVersions shows later.
			ShDossierEx v = Load(f, d.ShDossierId, d.Version);
			v.ChangeVersion(version);
			v.SetNew();
			Save(f, v, false);
			return v;
		}

		static int Count(CDbObjectFactory f, string sql)
		{
			int? n = null;
			Assert.True(CDbHelper.ExecuteScalar(f, sql, ref n));
			// .Value throws if ExecuteScalar left the count null.
			return n.Value;
		}

		static CDbKey Key(int id, int version)
		{
			// A dossier row is identified by both its id and its version.
			return new CDbKey(new CDbValueInt32("sh_dossier.sh_dossier_id", id), new CDbValueInt32("sh_dossier.version", version));
		}

		[Fact]
		public void ANewDossierIsSavedWithTheNextNumberAndLoadedBackWithAllItsParts()
		{
			CDbObjectFactory f = Db.Factory();
			int next = BoDossier.GetMaxDossiernummer(f) + 1;
			ShDossierEx d = Create(f, 1);
			d.MutUsr = 1;
			Save(f, d);

			ShDossierEx back = Load(f, d.ShDossierId, 0);
			// The check is >= and not ==, because the number only has to lie above the maximum
			// read before the save.
			Assert.True(back.Dossiernummer >= next);
			Assert.Equal(back.Dossiernummer, BoDossier.GetDossiernummerByDossierId(d.ShDossierId, 0, f, null));
			Assert.Equal(1, BoDossier.GetMutUser(d.ShDossierId, 0, f));
			Assert.Equal("Muster", back.Adresse.Nachname);
			Assert.Equal("Ben", Assert.Single(back.HhPersonList).Vorname);
			UePersonEx ue = Assert.Single(back.UePersonList);
			Assert.Equal("Carla", ue.Vorname);
			Assert.Equal(500, ue.UePersonEinkommen[0].Betrag);
			Assert.Equal(3000, back.CalcBruttoBedarf());
			// Gross need 3000 minus applicant income 2000 minus the supported person's income 500
			// gives 500.
			Assert.Equal(3000 - 2000 - 500, back.CalcNettobedarf());
			// With true, the total is the supported person's need of 300; without it, the total is
			// 0.
			Assert.Equal(300, back.GetTotalEFB(true));
			Assert.Equal(0, back.GetTotalEFB());
		}

		[Fact]
		public void AChangedDossierIsSavedAgainUnderItsNumber()
		{
			CDbObjectFactory f = Db.Factory();
			ShDossierEx d = Create(f, 1);
			Save(f, d);
			ShDossierEx back = Load(f, d.ShDossierId, 0);
			back.Adresse.Nachname = "Neu";
			back.AddUePersonEx().Vorname = "Dora";
			back.ShBedarfList.ShBedarf[1].Betrag = 100;
			Save(f, back, false);

			ShDossierEx again = Load(f, d.ShDossierId, 0);
			Assert.Equal(d.Dossiernummer, again.Dossiernummer);
			Assert.Equal("Neu", again.Adresse.Nachname);
			// The supported persons are numbered within the dossier, and the added person gets
			// number 2 after the reloaded person 1.
			Assert.Equal(new[] { 1, 2 }, again.UePersonList.Select(p => p.UePersonId));
			Assert.Equal(500, again.UePersonList[0].UePersonEinkommen[0].Betrag);
			// The second need entry adds 100 to the 3000, giving 3100.
			Assert.Equal(3100, again.CalcBruttoBedarf());
		}

		[Fact]
		public void ADossierIsSavedAsNewVersionsBesideTheWorkingOne()
		{
			CDbObjectFactory f = Db.Factory();
			ShDossierEx d = Create(f, 1);
			Save(f, d);
			Assert.False(BoDossier.HasAnfangszustand(d.ShDossierId, f));
			// Saving as version 132024 sets Neubezuegerrecord to 1, while saving as version 2024
			// sets it to 0. HasAnfangszustand changes from false to true after these saves.
			Assert.Equal(1, SaveAs(f, d, 132024).Neubezuegerrecord);
			Assert.Equal(0, SaveAs(f, d, 2024).Neubezuegerrecord);

			Assert.Equal(new[] { 0, 2024, 132024 }, BoDossier.GetDossierVersions(d.ShDossierId, f).OrderBy(n => n));
			Assert.True(BoDossier.HasAnfangszustand(d.ShDossierId, f));
			ShDossierEx back = Load(f, d.ShDossierId, 132024);
			Assert.Equal(d.Dossiernummer, back.Dossiernummer);
			Assert.Equal("Muster", back.Adresse.Nachname);
			Assert.Equal("Carla", Assert.Single(back.UePersonList).Vorname);
			Assert.Equal(3000, back.CalcBruttoBedarf());
			Assert.Equal("Deutschkurs", back.ShMassnahmeList.ShMassnahme[0].Kommentar);
			Assert.Equal(2, back.AntragstellerBedarfList.AntragstellerBedarf[0].MassnahmeGrundId);
		}

		[Fact]
		public void AJuraDossierKeepsItsJuraNeeds()
		{
			CDbObjectFactory f = Db.JuraFactory();
			ShDossierEx d = Create(f, 1, true);
			// The applicant's Jura need is set through the raw row value, and the supported
			// person's Jura need is 200; 800 + 200 gives the expected 1000.
			d.AntragstellerBedarfeJuraDbRow[2].DbValues["betrag"].Value = 800.0;
			d.UePersonList[0].UePersonBedarfJura[1].Betrag = 200;
			Save(f, d);
			ShDossierEx back = Load(f, d.ShDossierId, 0, true);
			Assert.Equal(1000, back.GetTotalMIZ_SSR());

			back.ChangeVersion(2024);
			back.SetNew();
			Save(f, back, false);
			// The Jura amounts survive being copied into version 2024.
			Assert.Equal(1000, Load(f, d.ShDossierId, 2024, true).GetTotalMIZ_SSR());
		}

		[Fact]
		public void TheLeistungsartDecidesWhichTablesAreKept()
		{
			CDbObjectFactory f = Db.Factory();
			TableToLeistungsart rules = new TableToLeistungsart();
			Assert.True(rules.IsAllowedInContext(ShWbslEinkommen.StaticTableName, null));
			// WBSL income is allowed when there is no Leistungsart but not for Leistungsart 1.
			Assert.False(rules.IsAllowedInContext(ShWbslEinkommen.StaticTableName, 1));
			Assert.True(rules.IsAllowedInContext(ShAuszahlungMonat.StaticTableName, 23));
			Assert.True(rules.IsAllowedInContext(AntragstellerAlbv.StaticTableName, 25));
			Assert.False(rules.IsAllowedInContext(ShBedarf.StaticTableName, 25));

			ShDossierEx d = Create(f, null);
			d.ShWbslEinkommenList.ShWbslEinkommen[0].InAbklaerung = 1;
			Save(f, d);
			ShDossierEx back = Load(f, d.ShDossierId, 0);
			Assert.Equal(1, back.ShWbslEinkommenList.ShWbslEinkommen[0].InAbklaerung);
			Assert.Equal(500, Assert.Single(back.UePersonList).UePersonEinkommen[0].Betrag);

			back.ShLeistungsartId = 23;
			Save(f, back, false);
			string wbsl = "SELECT count(*) FROM sh_wbsl_einkommen WHERE b_in_abklaerung = 1 AND sh_dossier_id = " + d.ShDossierId;
			string bedarf = "SELECT count(*) FROM sh_bedarf WHERE sh_dossier_id = " + d.ShDossierId;
			// After switching the Leistungsart to 23, CleanDossier removes the sh_bedarf rows but
			// keeps the flagged WBSL income row, so the gross need drops to 0.
			Db.InTransaction(f, tx => BoDossier.CleanDossier(d.ShDossierId, 0, f, tx));
			Assert.Equal(1, Count(f, wbsl));
			Assert.Equal(0, Count(f, bedarf));
			Assert.Equal(0, Load(f, d.ShDossierId, 0).CalcBruttoBedarf());
		}

		[Fact]
		public void DossierNumbersComeFromTheSequenceAndAreRepaired()
		{
			CDbObjectFactory f = Db.Factory();
			int n = BoDossier.GetDossiernummerBySequence(f, null);
			// Each draw from the sequence is higher than the one before.
			Assert.True(BoDossier.GetDossiernummerBySequence(f, null) > n);

			ShDossierEx a = Create(f, 1);
			Save(f, a);
			Assert.True(BoDossier.GetNewDossiernummer(f, null) > a.Dossiernummer);
			Assert.False(BoDossier.ResetIdentityValueDossiernummer(f));
			ShDossierEx b = Create(f, 1);
			// The second dossier is saved with the same number as the first.
			// DossiernummerBereinigen then gives both dossiers new numbers that differ from each
			// other and lie above the shared one.
			b.Dossiernummer = a.Dossiernummer;
			Save(f, b, false);
			BoDossier.DossiernummerBereinigen(f);
			int na = BoDossier.GetDossiernummerByDossierId(a.ShDossierId, 0, f, null);
			int nb = BoDossier.GetDossiernummerByDossierId(b.ShDossierId, 0, f, null);
			Assert.NotEqual(na, nb);
			Assert.True(Math.Min(na, nb) > a.Dossiernummer);

			int max = BoDossier.GetMaxDossiernummer(f);
			// The number returned lies above the current maximum, and later sequence draws follow
			// from it.
			Assert.True(BoDossier.SetNewIdentityValueFromMaxDossiernummer(f) > max);
			Assert.True(BoDossier.GetDossiernummerBySequence(f, null) > max);
		}

		[Fact]
		public void DeletingVersionZeroDeletesEveryVersion()
		{
			CDbObjectFactory f = Db.Factory();
			ShDossierEx a = Create(f, 1);
			Save(f, a);
			SaveAs(f, a, 2024);
			SaveAs(f, a, 132024);
			ShDossierEx b = Create(f, 1);
			Save(f, b);

			// Deleting version 2024 leaves versions 0 and 132024 in place.
			Assert.True(BoDossier.DeleteDossier(a.ShDossierId, 2024, f));
			Assert.Equal(new[] { 0, 132024 }, BoDossier.GetDossierVersions(a.ShDossierId, f).OrderBy(n => n));
			// Deleting by the version-0 keys removes every version of the dossier, including its
			// ue_person rows.
			Assert.True(BoDossier.DeleteDossiers(new List<CDbKey> { Key(a.ShDossierId, 0), Key(b.ShDossierId, 0) }, f));
			Assert.Empty(BoDossier.GetDossierVersions(a.ShDossierId, f));
			Assert.False(BoDossier.DossierVersionExists(b.ShDossierId, 0, f));
			Assert.Equal(0, Count(f, "SELECT count(*) FROM ue_person WHERE sh_dossier_id = " + a.ShDossierId));
		}

		[Fact]
		public void TheFlagsAreSetAndReset()
		{
			CDbObjectFactory f = Db.Factory();
			ShDossierEx d = Create(f, 1);
			Save(f, d);
			// The count of changed rows, compared with 1, gives the bool that InTransaction
			// asserts.
			Db.InTransaction(f, tx => BoDossier.SetNeubezueger(d.ShDossierId, 0, 1, f, tx) == 1);
			Assert.Equal(1, BoDossier.SetBearbeitetFlag(new List<int> { d.ShDossierId }, 0, 1, f));
			ShDossierEx back = Load(f, d.ShDossierId, 0);
			Assert.Equal(1, back.Neubezuegerrecord);
			Assert.Equal(1, back.Bearbeitet);
		}

		[Fact]
		public void MissingYearlySnapshotsAreFound()
		{
			CDbObjectFactory f = Db.Factory();
			ShDossierEx d = Create(f, 1);
			d.DatErsteAuszahlung = new DateTime(2024, 2, 1);
			d.DatLetzteZahlung = new DateTime(2024, 3, 1);
			Save(f, d);
			// With first and last payments in 2024 and no 2024 version, both the initial state and
			// the reference-date snapshot count as missing; SaveAs of 2024 then settles both.
			Assert.True(BoDossier.IsAnfangszustandMissing(d.ShDossierId, 0, f));
			Assert.True(BoDossier.IsStichtagMissing(d.ShDossierId, 0, 1, f));
			SaveAs(f, d, 2024);
			Assert.False(BoDossier.IsAnfangszustandMissing(d.ShDossierId, 0, f));
			Assert.False(BoDossier.IsStichtagMissing(d.ShDossierId, 0, 1, f));
			Assert.False(BoDossier.IsWbsl(1, f));
			Assert.True(BoDossier.IsWbsl(25, f));

			ShDossierEx albv = Create(f, 25);
			// A Leistungsart-25 dossier with BezugStichtag 2 and a last payment lacks its
			// snapshot, while a closed dossier does not.
			albv.AntragstellerAlbv.BezugStichtag = 2;
			albv.AntragstellerAlbv.DatLetzteZahlung = new DateTime(2024, 3, 1);
			Save(f, albv);
			ShDossierEx closed = Create(f, 25);
			closed.DatAbgeschlossen = new DateTime(2024, 3, 1);
			Save(f, closed);
			Assert.True(BoDossier.IsStichtagMissing(albv.ShDossierId, 0, 25, f));
			Assert.False(BoDossier.IsStichtagMissing(closed.ShDossierId, 0, 25, f));
		}

		[Fact]
		public void DossiersAreSelectedForTransferAndExportFullyLoaded()
		{
			CDbObjectFactory f = Db.Factory();
			// The random Sozialleistungstraeger id makes this dossier the only match of the export
			// queries, which Single relies on.
			int slt = new Random().Next(100000, int.MaxValue);
			ShDossierEx d = Create(f, 1);
			d.Jahr = 2019;
			d.DatErsteAuszahlung = new DateTime(2019, 2, 1);
			// The DbValue is replaced directly on the row.
			d.DbRow.DbValues["sozialleistungstraeger_id"] = new CDbValueInt32("sozialleistungstraeger_id", slt);
			Save(f, d);
			SaveAs(f, d, 2019);
			SaveAs(f, d, 132019);

			// The transfer selection returns the working version 0 with its persons loaded.
			ShDossierEx t = Assert.Single(BoDossier.GetDossiersForTransfer(1, 2019, false, f), x => x.ShDossierId == d.ShDossierId);
			Assert.Equal(0, t.Version);
			Assert.Equal("Carla", Assert.Single(t.UePersonList).Vorname);
			// The initial-state export returns version 2019, and the reference-date export returns
			// version 132019.
			ShDossierEx a = Assert.Single(BoDossier.GetAnfangszustandDossiersForExport(2019, slt, f));
			Assert.Equal(2019, a.Version);
			Assert.Equal("Muster", a.Adresse.Nachname);
			ShDossierEx s = Assert.Single(BoDossier.GetStichtagDossiersForExport(2019, slt, f));
			Assert.Equal(132019, s.Version);
			Assert.Equal(3000, s.CalcBruttoBedarf());
		}

		[Fact]
		public void SectionMutationsAreLoggedCopiedAndAged()
		{
			CDbObjectFactory f = Db.Factory();
			ShDossierEx d = Create(f, 1);
			Save(f, d);
			SaveAs(f, d, 2024);
			SektionMutationRepository repo = new SektionMutationRepository(f);
			Assert.True(repo.SaveMutations(new[] { new SektionMutation { ShDossierId = d.ShDossierId, Version = 0, Dossiernummer = d.Dossiernummer.Value, Sektion = "Verwaltung", UserId = 1, SozialleistungstraegerId = 7 } }));

			SektionMutation m = repo.GetLastMutation(d.ShDossierId, 0, "Verwaltung");
			// The user name is filled in from UserId 1 when the mutation is read back.
			Assert.Equal("Administrator", m.Username);
			Assert.Equal(7, m.SozialleistungstraegerId);
			Assert.Null(repo.GetLastMutation(d.ShDossierId, 0, "Budget"));
			Db.InTransaction(f, tx => repo.CopySektionMutations(d.ShDossierId, 0, 2024, tx));
			// Copying to version 2024 keeps the mutation date.
			Assert.Equal(m.MutDat, repo.GetLastMutation(d.ShDossierId, 2024, "Verwaltung").MutDat);
			// Declassifying version 2024 removes only that version's mutations; the single
			// version-0 row stays.
			Assert.True(repo.DeclassifySektionMutations(d.ShDossierId, 2024, null));
			Assert.Null(repo.GetLastMutation(d.ShDossierId, 2024, "Verwaltung"));
			Assert.Equal(1, Count(f, "SELECT count(*) FROM sektion_mutation WHERE version = 0 AND sh_dossier_id = " + d.ShDossierId));

			// Dating the mutations three years back makes DeleteAll(2) remove them, as the null
			// below expects.
			Assert.True(CDbHelper.ExecuteNonQuery(f, "UPDATE sektion_mutation SET mut_dat = DATEADD(year, -3, mut_dat) WHERE sh_dossier_id = " + d.ShDossierId));
			Assert.True(repo.DeleteAll(2));
			Assert.Null(repo.GetLastMutation(d.ShDossierId, 0, "Verwaltung"));
		}
	}
}
