/*
 * Runs the export, backup and import services end to end against a separate database, with
 * registry values that point every folder and RSA key file into a fresh temp folder for each test
 * instance. Each test empties the dossier and address tables and saves dossiers through the entity
 * code. It then runs a service and either decrypts the produced container with the private key or
 * reloads the imported rows to compare them with the saved ones. The constructor must run before
 * any service call, because the services read their paths and keys from those registry values, and
 * Dispose deletes the whole folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using Concevis.Data.Common;
using SOSTAT.Services.Impex;
using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.Klassieren;
using Xunit;

namespace SOSTAT.Services.Tests
{
	/// <summary>
	/// With parallelization disabled, this collection runs apart from all other collections and not
	/// only one test after another.
	/// </summary>
	[CollectionDefinition("Impex", DisableParallelization = true)]
	public class ImpexCollection
	{
	}

	// Export, backup and import run alone: they set the registry values they read and empty sostat_impex, their own database.
	[Collection("Impex")]
	public class ImpexTests : IDisposable
	{
		/// <summary>
		/// Registry base under which the allgemein and user subkeys are written, and which the
		/// services receive so they read the same values.
		/// </summary>
		static readonly string Key = SOSTATRegistryService.ConfigKeyBase;
		/// <summary>
		/// Replacing "=sostat;" with "=sostat_impex;" points the factory at the separate database,
		/// and a connection string without that exact text is left unchanged.
		/// </summary>
		static readonly CDbObjectFactory F = new CDbObjectFactory(Db.ConnectionString.Replace("=sostat;", "=sostat_impex;"));
		/// <summary>
		/// xUnit creates one instance per test, so each test gets its own folder. The trailing
		/// slash is needed because every path below is built by plain concatenation onto it.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "impex" + Guid.NewGuid().ToString("N")) + "/";

		public ImpexTests()
		{
			// Creating out/ also creates m_dir itself, which WriteKey needs before it writes the
			// key files a few lines further down.
			Directory.CreateDirectory(m_dir + "out");
			string pgm = AppDomain.CurrentDomain.BaseDirectory;
			SOSTATRegistryService.SetValue(Key + "\\allgemein", "PGM", pgm);
			// The folder of the test binaries serves as program folder, and SpezPath is its
			// Impex/Data subfolder.
			SOSTATRegistryService.SetValue(Key + "\\allgemein", "SpezPath", pgm + "/Impex/Data/");
			// pub.xml gets only the public half of Rsa, and BkUpPubKey reuses it on the next line.
			// BkUpPriKey gets the full pair, so both exports and backups can be decrypted by Open
			// and Import.
			SOSTATRegistryService.SetValue(Key + "\\allgemein", "ExpPubKey", WriteKey("pub.xml", false));
			SOSTATRegistryService.SetValue(Key + "\\user", "BkUpPubKey", m_dir + "pub.xml");
			SOSTATRegistryService.SetValue(Key + "\\user", "BkUpPriKey", WriteKey("pri.xml", true));
			SOSTATRegistryService.SetValue(Key + "\\user", "ExportPath", m_dir + "work/");
			SOSTATRegistryService.SetValue(Key + "\\user", "ImportPath", m_dir + "import/");
			// Both results land in out/, beside which the yearly export test also expects its
			// reports and version.xml.
			SOSTATRegistryService.SetValue(Key + "\\user", "ExpFilePath", m_dir + "out/sostat.exp");
			SOSTATRegistryService.SetValue(Key + "\\user", "BkUpFilePath", m_dir + "out/sostat.bak");
		}

		public void Dispose()
		{
			// The recursive delete removes the key files, the work folders and every produced
			// container at once.
			Directory.Delete(m_dir, true);
		}

		/// <summary>
		/// One 2048-bit key pair for the whole class, created once, so every pub.xml and pri.xml
		/// written holds halves of the same pair.
		/// </summary>
		static readonly RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider(2048);

		string WriteKey(string name, bool bPrivate)
		{
			// ToXmlString(true) includes the private parameters, while false writes only the
			// modulus and exponent.
			File.WriteAllText(m_dir + name, Rsa.ToXmlString(bPrivate));
			return m_dir + name;
		}

		static void Sql(string sql)
		{
			// Each statement asserts success, so a failing SQL step stops the test right there
			// instead of in a later comparison.
			Assert.True(CDbHelper.ExecuteNonQuery(F, sql));
		}

		static void Empty()
		{
			// Only these two tables are cleared, and rows of other tables such as
			// sozialleistungstraeger stay between tests.
			Sql("DELETE FROM sh_dossier; DELETE FROM adresse");
		}

		// A dossier of the survey year saved through the code, classified as Anfangszustand (version = year) and Stichtag (13year).
		static ShDossierEx SaveDossier(int year, int firstPaymentYear = 0, bool classify = true)
		{
			// Inserting carrier 7 only when it is absent keeps the statement repeatable, since
			// Empty does not clear that table. Its name with a slash shows up in the export file
			// name test as "Sozialamt A B".
			Sql("INSERT INTO sozialleistungstraeger (sozialleistungstraeger_id, name1) SELECT 7, 'Sozialamt A/B' WHERE NOT EXISTS (SELECT 1 FROM sozialleistungstraeger WHERE sozialleistungstraeger_id = 7)");
			ShDossierEx d = new ShDossierEx();
			d.DbRow.DbObjectFactory = F;
			// Both inits must come before the fields below are set, since Adresse, Antragsteller
			// and ShBedarf[0] are used afterwards and the Bedarf list must already hold an
			// element.
			Assert.True(d.InitDependentEntities() && d.InitExtraEntities());
			d.Version = 0;
			d.Jahr = year;
			d.GemeindeId = 261;
			d.ShLeistungsartId = 1;
			// The carrier id is written straight into the row values, which links the dossier to
			// carrier 7 inserted above.
			d.DbRow.DbValues["sozialleistungstraeger_id"] = new CDbValueInt32("sozialleistungstraeger_id", 7);
			// A firstPaymentYear of 0 means the survey year. For example, SaveDossier(2024) pays
			// first on 1 March 2024, and SaveDossier(2024, 2023) on 1 March 2023.
			d.DatErsteAuszahlung = new DateTime(firstPaymentYear == 0 ? year : firstPaymentYear, 3, 1);
			d.BetragTotAuszahlungen = 1234.5;
			d.Adresse.Nachname = "Hübner";
			d.Adresse.Vorname = "Jürg";
			d.Antragsteller.DatGeburt = new DateTime(1980, 5, 17);
			d.Antragsteller.InChSeitJahr = 1999;
			d.ShBedarfList.ShBedarf[0].Betrag = 800;
			d.AddHhPerson().Nachname = "Hübner-Zäch";
			d.AddUePersonEx().Nachname = "Hübner";
			Db.InTransaction(F, tx => d.SaveAll(F, tx, false, true));
			// If classify is false, the short-circuit skips classifying. Otherwise both calls must
			// succeed, the first for version year (2023 gives 2023) and the second for 130000 +
			// year (132023).
			Assert.True(!classify || new DossierClassifyService(F).Classify(d, year, false) && new DossierClassifyService(F).Classify(d, 130000 + year, false));
			return d;
		}

		static ShDossierEx Load(int id, int version)
		{
			ShDossierEx d = new ShDossierEx { ShDossierId = id, Version = version };
			// LoadAll fills the entity from the rows with this id and version, and the assert
			// fails when that does not succeed.
			Assert.True(d.LoadAll(F));
			return d;
		}

		// The dossier's parts as text, without the ids the import gives anew.
		static string Text(ShDossierEx d)
		{
			// Rows in a fixed order: dossier, address, applicant, then each Bedarf, household
			// person and Ue person. Two dossiers with equal content thus give equal strings.
			var rows = new[] { d.DbRow, d.Adresse.DbRow, d.Antragsteller.DbRow }.Concat(d.ShBedarfList.ShBedarf.Select(b => b.DbRow)).Concat(d.HhPersonList.Select(p => p.DbRow)).Concat(d.UePersonList.Select(p => p.DbRow));
			// Columns ending in sh_dossier_id, adresse_id or _dat are ignored. The rest are sorted
			// by name, so the order of DbValues does not matter, and they are joined as key=value
			// separated by |.
			return string.Join("|", rows.SelectMany(r => r.DbValues.Where(v => !v.Key.EndsWith("sh_dossier_id") && !v.Key.EndsWith("adresse_id") && !v.Key.EndsWith("_dat")).OrderBy(v => v.Key).Select(v => v.Key + "=" + Convert.ToString(v.Value.Value))));
		}

		string Backup()
		{
			IExport export = new ExportService(F, Key, Transformation.eExportTyp.eBackup, 1);
			// Init yields one node per table to back up, each with the target xml file name and
			// the sql that selects its rows.
			Assert.True(export.Init(out XmlNodeList nodes));
			foreach (XmlNode node in nodes)
			{
				// Each table is written into its file under BackupPath before that file is added
				// to the zip, so the file must exist when AddToZip runs.
				string file = export.BackupPath + node.Attributes["xml"].Value;
				Assert.True(export.Backup(file, null, node.Attributes["sql"].Value));
				Assert.True(export.AddToZip(file));
			}
			// DoFinish leaves the encrypted container at BkUpFilePath, the path returned below.
			export.DoFinish();
			return m_dir + "out/sostat.bak";
		}

		// Imports the backup (the one BkUpFilePath names when file is null) like the program: false at the first table that fails, then the status tells why.
		static ImportService Import(string file = null)
		{
			ImportService import = new ImportService(F, Key);
			Assert.True(import.Init(out XmlNodeList nodes, file));
			// All stops at the first table whose ImportFile returns false. Later tables are not
			// tried, and the rollback discards what the earlier ones wrote.
			bool ok = nodes.Cast<XmlNode>().All(n => import.ImportFile(n.Attributes["table"].Value, n.Attributes["xml"].Value, n.Attributes["schema"].Value));
			if (ok)
			{
				import.Commit();
			}
			else
			{
				import.Rollback();
			}
			import.Finish();
			return import;
		}

		static int IdOf(int? dossiernummer)
		{
			int? id = null;
			// MAX picks the newest id when a dossier number occurs more than once, as after an
			// import adds a changed dossier under a new id.
			Assert.True(CDbHelper.ExecuteScalar(F, "SELECT MAX(sh_dossier_id) FROM sh_dossier WHERE dossiernummer = " + dossiernummer, ref id));
			// Value throws when no dossier has that number.
			return id.Value;
		}

		// The files of an encrypted container (export, backup, upload), decrypted with the private key into the folder open/.
		string[] Open(string file)
		{
			// The parameterless ImportService is only used to decrypt with pri.xml.
			Assert.True(new ImportService().DecryptAndUnzipFiles(m_dir + "pri.xml", file, m_dir + "open/"));
			// Only file names come back, sorted, so tests can compare them with a fixed array.
			return Directory.GetFiles(m_dir + "open").Select(Path.GetFileName).OrderBy(n => n).ToArray();
		}

		IExport Export(int year)
		{
			IExport export = new ExportService(F, null, Key, Transformation.eExportTyp.eExport, year, -1, "[SOSTAT] 3.0.0.0", 1);
			Assert.True(export.Init(out XmlNodeList nodes));
			foreach (XmlNode node in nodes)
			{
				// Unlike Backup, files go under ExportPath and are written through Export.
				string file = export.ExportPath + node.Attributes["xml"].Value;
				Assert.True(export.Export(file, null, node.Attributes["sql"].Value));
				Assert.True(export.AddToZip(file));
			}
			// After DoFinish, GeneratedExportFileName names the encrypted export file, which the
			// caller opens.
			export.DoFinish();
			return export;
		}

		[Fact]
		public void BackupImportedIntoAnEmptiedDatabaseGivesTheDossiersBack()
		{
			Empty();
			ShDossierEx d = SaveDossier(2023);
			// Versions 0, 2023 and 132023 as text before the backup, compared after the reimport
			// under the id the import gives.
			string[] before = new[] { 0, 2023, 132023 }.Select(v => Text(Load(d.ShDossierId, v))).ToArray();
			Backup();
			// Emptying after the backup leaves nothing equal for the import to skip, so it must
			// insert the dossier.
			Empty();

			ImportService import = Import();

			Assert.Equal(ImportStatus.SUCCEEDED, import.ImportStatus);
			Assert.Equal(1, import.DossierImportCount);
			int id = IdOf(d.Dossiernummer);
			Assert.Equal(before, new[] { 0, 2023, 132023 }.Select(v => Text(Load(id, v))).ToArray());
			ShDossierEx back = Load(id, 0);
			// Umlauts must survive the way through the XML files unchanged.
			Assert.Equal("Jürg Hübner Hübner-Zäch", back.Adresse.Vorname + " " + back.Adresse.Nachname + " " + back.HhPersonList.First().Nachname);
		}

		[Fact]
		public void YearlyExportWritesTheEncryptedFileWithVersionExtensionAndReportsBesideIt()
		{
			Empty();
			SaveDossier(2024);
			// The second dossier is saved without classifying, and its number is expected in
			// extension_bfs.xml.
			ShDossierEx open = SaveDossier(2024, 0, false);
			// Login data for user 1 and carrier 7 are what make infrastruktur.xml carry SostatUser
			// 1.
			Assert.True(SOSTAT.Services.Repository.BoSystemInfo.InsertLoginData(new SOSTAT.Entities.Model.Infrastructure { BenutzerId = 1, SozialleistungstraegerId = 7, SedexAsyncHome = Guid.NewGuid().ToString() }, F));
			// Rows dated 2020 serve the deletion check at the end.
			Sql("INSERT INTO login (user_id, login_dat) VALUES (1, '2020-01-01'); INSERT INTO autoupdate_log (timestamp, sltr_id) VALUES ('2020-01-01', 7)");

			IExport export = Export(2024);

			// The slash in the carrier name becomes a space: 7, "Sozialamt A/B" and 2024 give
			// 7_Sozialamt A B_2024.exp.
			Assert.Equal(m_dir + "out\\7_Sozialamt A B_2024.exp", export.GeneratedExportFileName);
			string[] files = Open(export.GeneratedExportFileName);
			// Superset lets the container hold more than these eight files.
			Assert.Superset(new[] { "sh_dossier.xml", "ue_person_erwerbsit.xml", "UngueltigeFallbearbeitungsnummern.xml", "autoupdate_log.xml", "extension.xml", "extension_bfs.xml", "infrastruktur.xml", "version.xml" }.ToHashSet(), files.ToHashSet());
			XmlDocument version = new XmlDocument();
			// version.xml and extension.xml are read from out/, beside the container, while
			// extension_bfs.xml and infrastruktur.xml come from the decrypted copy in open/.
			version.Load(m_dir + "out/version.xml");
			Assert.Equal("3", version.SelectSingleNode("//Type").InnerText);
			XmlDocument extension = new XmlDocument();
			extension.Load(m_dir + "out/extension.xml");
			// Of the two dossiers only the first was classified, and both counts read (1).
			Assert.Equal("(1)", extension.SelectSingleNode("//Anfangszustand").InnerText);
			Assert.Equal("(1)", extension.SelectSingleNode("//Stichtagszustand").InnerText);
			XmlDocument bfs = new XmlDocument();
			bfs.Load(m_dir + "open/extension_bfs.xml");
			Assert.Equal(open.Dossiernummer.ToString(), bfs.SelectSingleNode("//dossier/dossiernummer").InnerText);
			XmlDocument infrastruktur = new XmlDocument();
			infrastruktur.Load(m_dir + "open/infrastruktur.xml");
			Assert.Equal("1", infrastruktur.SelectSingleNode("//Anmeldung/SostatUser").InnerText);
			Assert.True(File.Exists(m_dir + "out/NichtExportierteDossiers.xls") && File.Exists(m_dir + "out/Plausi.xls"));
			// the logins and update entries older than two years are deleted once exported
			int? old = null;
			// The two counts of rows before 2021 are added, so 0 means both tables lost their 2020
			// rows.
			Assert.True(CDbHelper.ExecuteScalar(F, "SELECT (SELECT COUNT(*) FROM login WHERE login_dat < '2021-01-01') + (SELECT COUNT(*) FROM autoupdate_log WHERE timestamp < '2021-01-01')", ref old));
			Assert.Equal(0, old);
		}

		[Fact]
		public void ZipAndEncryptFilesGivesTheFilesBackWithThePrivateKey()
		{
			Directory.CreateDirectory(m_dir + "upload");
			File.WriteAllText(m_dir + "upload/a.xml", "<a>1</a>");
			File.WriteAllText(m_dir + "upload/b.xml", "<b>2</b>");
			// c.txt does not match *.xml and must stay out of the container.
			File.WriteAllText(m_dir + "upload/c.txt", "not matched");

			Assert.True(new ExportService().ZipAndEncryptFiles(m_dir + "pub.xml", m_dir + "upload/*.xml", m_dir + "out/upload.enc"));

			Assert.Equal(new[] { "a.xml", "b.xml" }, Open(m_dir + "out/upload.enc"));
			// The plain content of a.xml must not appear in the encrypted file.
			Assert.DoesNotContain("<a>", File.ReadAllText(m_dir + "out/upload.enc"));
		}

		// Batches of two rows over six: only the Anfangszustand whose first payment falls in the year and the Stichtage go out, marked and recoded.
		[Fact]
		public void ExportSendsTheSnapshotsOfTheYearOnceMarkedAndRecoded()
		{
			Empty();
			int a = SaveDossier(2024).ShDossierId;
			int b = SaveDossier(2024, 2023).ShDossierId;
			string file = m_dir + "sh_dossier.xml";
			// Carrier -1 and year 2024 select the rows, and SchrittWeite 2 sets the batch size.
			Transformation t = new Transformation { ExportType = Transformation.eExportTyp.eExport, ExportYear = 2024, SozialleistungstraegerId = -1, DbObjectFactory = F, SchrittWeite = 2, XMLFile = file };

			t.DoExportTrans("SELECT * FROM sh_dossier ORDER BY sh_dossier_id, version");

			var rows = XDocument.Load(file).Descendants("z_row").ToList();
			// a keeps version 2024 with flag 0 and 132024 with flag 1. b paid first in 2023, so
			// only its 132024 row goes out. Sorting by length puts the shorter 2024 row first.
			Assert.Equal(new[] { a + "/2024/0", a + "/132024/1", b + "/132024/1" }, rows.Select(r => r.Attribute("sh_dossier_id").Value + "/" + r.Attribute("version").Value + "/" + r.Attribute("b_neubezuegerrecord").Value).OrderBy(r => r.Length).ThenBy(r => r));
			// Every exported row carries 1, 1 and 2024 in these three columns.
			Assert.All(rows, r => Assert.Equal("1|1|2024", r.Attribute("anz_personen_hh").Value + "|" + r.Attribute("sh_leistungstyp_id").Value + "|" + r.Attribute("jahr").Value));
		}

		// The expenses of the Stichtag go out but for those with a negative amount.
		[Fact]
		public void ExportLeavesOutTheExpensesWithANegativeAmount()
		{
			Empty();
			int a = SaveDossier(2024).ShDossierId;
			// Three expenses on a's 132024 snapshot, the third with -1. The DELETE first removes
			// any expenses already in the table.
			Sql("DELETE FROM sh_ausgabe; INSERT INTO sh_ausgabe (sh_dossier_id, version, ausgabeart_id, betrag) VALUES (" + a + ", 132024, 1, 10), (" + a + ", 132024, 2, 20), (" + a + ", 132024, 3, -1)");
			string file = m_dir + "sh_ausgabe.xml";
			Transformation t = new Transformation { ExportType = Transformation.eExportTyp.eExport, ExportYear = 2024, SozialleistungstraegerId = -1, DbObjectFactory = F, XMLFile = file };

			t.DoExportTrans("SELECT * FROM sh_ausgabe ORDER BY ausgabeart_id");

			// Sorting the text values makes the comparison independent of the order the export
			// writes.
			Assert.Equal(new[] { "10", "20" }, XDocument.Load(file).Descendants("z_row").Select(r => r.Attribute("betrag").Value).OrderBy(b => b));
		}

		// Equal dossiers are skipped; a dossier whose version 0 changed comes in as a new dossier with its parts under the new id.
		[Fact]
		public void ImportSkipsEqualDossiersAndTakesAChangedOneUnderANewId()
		{
			Empty();
			ShDossierEx d = SaveDossier(2022);
			string file = Backup();

			// Importing the backup into the unchanged database finds every dossier equal and sets
			// that status.
			ImportService equal = Import(file);
			Assert.Equal(ImportStatus.ALL_DOSSIERS_EQUAL, equal.ImportStatus);

			ShDossierEx changed = Load(d.ShDossierId, 0);
			string before = Text(changed);
			// The new Gemeinde makes the stored version 0 differ from the one in the backup.
			changed.GemeindeId = 262;
			Assert.True(changed.SaveAll(F, null, false, false));
			ImportService import = Import(file);

			Assert.Equal(ImportStatus.SUCCEEDED, import.ImportStatus);
			Assert.Equal(1, import.DossierImportCount);
			int id = IdOf(d.Dossiernummer);
			// The backup's dossier comes in under a new id with only version 0, and its text
			// matches the state before the change.
			Assert.NotEqual(d.ShDossierId, id);
			Assert.Equal(new[] { 0 }, SOSTAT.Services.Repository.BoDossier.GetDossierVersions(id, F));
			Assert.Equal(before, Text(Load(id, 0)));
		}

		[Fact]
		public void ImportRefusesAFileOfAnotherKeyOrAnotherType()
		{
			Directory.CreateDirectory(m_dir + "files");
			// One container declaring type 3 is encrypted twice: export.exp with the test key and
			// other.bak with an unrelated key.
			File.WriteAllText(m_dir + "files/version.xml", "<Export><Version>3.00, 01.2016</Version><Type>3</Type></Export>");
			new ExportService().ZipAndEncryptFiles(m_dir + "pub.xml", m_dir + "files/*.xml", m_dir + "out/export.exp");
			File.WriteAllText(m_dir + "other.xml", new RSACryptoServiceProvider(2048).ToXmlString(false));
			new ExportService().ZipAndEncryptFiles(m_dir + "other.xml", m_dir + "files/*.xml", m_dir + "out/other.bak");
			ImportService import = new ImportService(F, Key);

			// A container for another key throws at Init. The one with the right key but the
			// export type makes Init return false with WRONG_EXPORTTYPE.
			Assert.Throws<Exception>(() => import.Init(out XmlNodeList nodes, m_dir + "out/other.bak"));
			Assert.False(import.Init(out XmlNodeList none, m_dir + "out/export.exp"));
			Assert.Equal(ImportStatus.WRONG_EXPORTTYPE, import.ImportStatus);
		}
	}
}
