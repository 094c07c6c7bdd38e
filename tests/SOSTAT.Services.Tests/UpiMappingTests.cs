/*
 * Checks how the three UPI comparers set a register person beside a stored applicant, household
 * person or supported person. Each comparer builds nine display lines per side, and ApplyValues
 * writes the register values into the entity it was given. The static constructor seeds genders
 * and two test countries with inserts guarded by NOT EXISTS, so a rerun against the same database
 * inserts nothing twice. The comparers resolve the register's gender code and BFS country numbers
 * to these rows and labels. UpiPerson supplies the same register person to every test, and
 * Differing reduces a comparer to the indexes where its two lists disagree.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Infrastructure.Helpers;
using SOSTAT.Services.UPI;
using UPIQuery.Entities;
using UPIQuery.UPIQueryService;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// A UPI person read from an eCH-0085 getInfoPersonResponse, set beside an applicant, a household person and a supported person.
	public class UpiMappingTests
	{
		/// <summary>
		/// Language id 1, under which the German labels are seeded; most comparers here get it as
		/// their display language.
		/// </summary>
		static readonly CDbValueInt32 Deutsch = new CDbValueInt32("sprache_id", 1);

		static UpiMappingTests()
		{
			// genders 1/2 as the master data has them; two countries of the tests' own with BFS numbers 8991/8992
			foreach (string sql in new[] {
				"INSERT INTO v_geschlecht (geschlecht_id, b_aktiv, sort_reihenfolge) SELECT 1, 1, 1 WHERE NOT EXISTS (SELECT 1 FROM v_geschlecht WHERE geschlecht_id = 1)",
				"INSERT INTO v_geschlecht (geschlecht_id, b_aktiv, sort_reihenfolge) SELECT 2, 1, 2 WHERE NOT EXISTS (SELECT 1 FROM v_geschlecht WHERE geschlecht_id = 2)",
				"INSERT INTO v_geschlecht_bez (geschlecht_id, sprache_id, bezeichnung) SELECT 1, 1, 'männlich' WHERE NOT EXISTS (SELECT 1 FROM v_geschlecht_bez WHERE geschlecht_id = 1 AND sprache_id = 1)",
				"INSERT INTO v_geschlecht_bez (geschlecht_id, sprache_id, bezeichnung) SELECT 2, 1, 'weiblich' WHERE NOT EXISTS (SELECT 1 FROM v_geschlecht_bez WHERE geschlecht_id = 2 AND sprache_id = 1)",
				"INSERT INTO v_land (land_id, bfs_nr, dat_von, b_aktiv) SELECT 99101, 8991, '2000-01-01', 1 WHERE NOT EXISTS (SELECT 1 FROM v_land WHERE land_id = 99101)",
				"INSERT INTO v_land (land_id, bfs_nr, dat_von, b_aktiv) SELECT 99102, 8992, '2000-01-01', 1 WHERE NOT EXISTS (SELECT 1 FROM v_land WHERE land_id = 99102)",
				"INSERT INTO v_land_bez (land_id, sprache_id, bezeichnung) SELECT 99101, 1, 'Frankreich (Test)' WHERE NOT EXISTS (SELECT 1 FROM v_land_bez WHERE land_id = 99101)",
				"INSERT INTO v_land_bez (land_id, sprache_id, bezeichnung) SELECT 99102, 1, 'Italien (Test)' WHERE NOT EXISTS (SELECT 1 FROM v_land_bez WHERE land_id = 99102)" })
				CDbHelper.ExecuteNonQuery(Db.Factory(), sql);
		}

		// Muster Anna Maria, formerly Beispiel, female, born 5.3.1980 in Lyon (country 8991), nationality 8992
		static UPIInfoPerson UpiPerson(string sOriginalName = "<eCH-0084:originalName>Beispiel</eCH-0084:originalName>")
		{
			// Pins the thread culture, so any culture-dependent text the comparers produce, such
			// as the day-month string checked at the end, does not vary with the machine's
			// settings.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-CH");
			string xml = @"<eCH-0085:getInfoPersonResponse xmlns:eCH-0085='http://www.ech.ch/xmlns/eCH-0085/1' xmlns:eCH-0084='http://www.ech.ch/xmlns/eCH-0084/1'
				xmlns:eCH-0044='http://www.ech.ch/xmlns/eCH-0044/1' xmlns:eCH-0011='http://www.ech.ch/xmlns/eCH-0011/3' xmlns:eCH-0008='http://www.ech.ch/xmlns/eCH-0008/2'>
				<eCH-0085:timestamp>2024-05-01T10:00:00</eCH-0085:timestamp><eCH-0085:InputAhvvn>7561234567897</eCH-0085:InputAhvvn>
				<eCH-0085:accepted><eCH-0085:latestAhvvn>7569999999991</eCH-0085:latestAhvvn><eCH-0085:valuesStoredUnderAhvvn>
				<eCH-0084:person><eCH-0084:firstNames>Anna Maria</eCH-0084:firstNames><eCH-0084:officialName>Muster</eCH-0084:officialName>" + sOriginalName + @"
				<eCH-0084:sex>2</eCH-0084:sex><eCH-0084:dateOfBirth><eCH-0044:yearMonthDay>1980-03-05</eCH-0044:yearMonthDay></eCH-0084:dateOfBirth>
				<eCH-0084:nationality><eCH-0084:nationalityStatus>2</eCH-0084:nationalityStatus><eCH-0084:countryId>8992</eCH-0084:countryId></eCH-0084:nationality></eCH-0084:person>
				<eCH-0084:placeOfBirth><eCH-0011:foreignCountry><eCH-0011:country><eCH-0008:countryId>8991</eCH-0008:countryId><eCH-0008:countryNameShort>Frankreich</eCH-0008:countryNameShort></eCH-0011:country>
				<eCH-0011:foreignBirthTown>Lyon</eCH-0011:foreignBirthTown></eCH-0011:foreignCountry></eCH-0084:placeOfBirth>
				</eCH-0085:valuesStoredUnderAhvvn></eCH-0085:accepted></eCH-0085:getInfoPersonResponse>";
			// The XML is read with the eCH-0085 namespace and the root element name; passing an
			// empty sOriginalName drops the originalName element, so the register has no former
			// name.
			return new UPIInfoPerson(XmlHelper.Deserialize<getInfoPersonResponseType>(xml, XNamespace.Get("http://www.ech.ch/xmlns/eCH-0085/1"), "getInfoPersonResponse"));
		}

		// indexes where the two lists differ
		static int[] Differing(UPIToSostatValueComparer c)
		{
			// Both lists must have nine entries, because the indexes below are fixed positions.
			Assert.Equal(9, c.DisplayFieldsUPI.Count);
			// Plain string comparison per position: a line differs as soon as its text differs,
			// even if only a label differs.
			return Enumerable.Range(0, 9).Where(i => c.DisplayFieldsSostat[i] != c.DisplayFieldsUPI[i]).ToArray();
		}

		[Fact]
		public void ApplicantDifferingValuesAreListedAndTakenOver()
		{
			var dossier = new ShDossierEx { Jahr = 2024 };
			dossier.Adresse.Nachname = "Muster";
			dossier.Adresse.Vorname = "Anna";
			// Equals the register's InputAhvvn, but the register reports a different latestAhvvn,
			// so index 0 still differs and the newer number is taken over.
			dossier.Antragsteller.Versichertennummer = "7561234567897";
			dossier.Antragsteller.GeschlechtId = 1;
			dossier.Antragsteller.DatGeburt = new DateTime(1980, 3, 5);
			dossier.Antragsteller.NationalitaetLandId = 99101;
			dossier.Antragsteller.Geburtsort = "Paris";

			var upi = new UPIToSostatAntragsteller(dossier, UpiPerson(), Deutsch, Db.Factory());
			// Of the nine fields, only 1 and 5 agree, because the last name and the birth date are
			// the same on both sides; the EndsWith checks show that 4, 6 and 8 carry the
			// register's gender, nationality and birth country with their seeded labels.
			Assert.Equal(new[] { 0, 2, 3, 4, 6, 7, 8 }, Differing(upi));
			Assert.EndsWith(": weiblich", upi.DisplayFieldsUPI[4]);
			Assert.EndsWith(": Italien (Test)", upi.DisplayFieldsUPI[6]);
			Assert.EndsWith(": Frankreich (Test)", upi.DisplayFieldsUPI[8]);
			upi.ApplyValues();

			Assert.Equal("7569999999991", dossier.Antragsteller.Versichertennummer);
			Assert.Equal("Muster", dossier.Adresse.Nachname);
			Assert.Equal("Anna Maria", dossier.Adresse.Vorname);
			Assert.Equal("Beispiel", dossier.Adresse.FruehererName);
			Assert.Equal(2, dossier.Antragsteller.GeschlechtId);
			Assert.Equal(new DateTime(1980, 3, 5), dossier.Antragsteller.DatGeburt);
			// The register's nationality 8992 is mapped to land 99102, and its birth country 8991
			// to 99101.
			Assert.Equal(99102, dossier.Antragsteller.NationalitaetLandId);
			Assert.Equal("Lyon", dossier.Antragsteller.Geburtsort);
			Assert.Equal(99101, dossier.Antragsteller.GeburtsortLandId);
		}

		// The register's gender is shown in the language of each comparison, French after German.
		[Fact]
		public void TheRegisterGenderIsShownInTheLanguageOfEachComparison()
		{
			// Adds a French label for gender 2 under language 2, guarded like the seeds so a rerun
			// adds nothing.
			CDbHelper.ExecuteNonQuery(Db.Factory(), "INSERT INTO v_geschlecht_bez (geschlecht_id, sprache_id, bezeichnung) SELECT 2, 2, 'féminin' WHERE NOT EXISTS (SELECT 1 FROM v_geschlecht_bez WHERE geschlecht_id = 2 AND sprache_id = 2)");
			var dossier = new ShDossierEx { Jahr = 2024 };

			// Two comparers over the same dossier and register person that differ only in
			// language; each looks up the label in its own language.
			Assert.EndsWith(": weiblich", new UPIToSostatAntragsteller(dossier, UpiPerson(), Deutsch, Db.Factory()).DisplayFieldsUPI[4]);
			Assert.EndsWith(": féminin", new UPIToSostatAntragsteller(dossier, UpiPerson(), new CDbValueInt32("sprache_id", 2), Db.Factory()).DisplayFieldsUPI[4]);
		}

		[Fact]
		public void HouseholdPersonTakesOverTheDateAndKeepsWhatTheRegisterLacks()
		{
			// The name, gender and nationality already match the register, and the former name
			// "Alt" has no counterpart there because UpiPerson("") omits it.
			var person = new HhPerson { Nachname = "Muster", Vorname = "Anna Maria", FruehererName = "Alt", GeschlechtId = 2, NationalitaetLandId = 99102 };

			var upi = new UPIToSostatHhPerson(person, UpiPerson(""), Deutsch, 2024, Db.Factory());
			// Index 3 differs ("Alt" against nothing), yet ApplyValues keeps "Alt": an empty
			// register value does not overwrite a stored one.
			Assert.Equal(new[] { 0, 3, 5, 7, 8 }, Differing(upi));
			upi.ApplyValues();

			Assert.Equal("Alt", person.FruehererName);
			Assert.Equal(new DateTime(1980, 3, 5), person.DatGeburt);
			Assert.Equal(99102, person.NationalitaetLandId);
			Assert.Equal(99101, person.GeburtsortLandId);
		}

		[Fact]
		public void SupportedPersonSplitsTheDateAndKeepsCountriesWithoutAYear()
		{
			// Only a birth year is stored, without a day and month; nationality 99101 deliberately
			// disagrees with the register's 8992.
			var person = new UePersonEx { Nachname = "Muster", Vorname = "Anna Maria", Geburtsjahr = 1980, NationalitaetLandId = 99101 };

			// The null passed here instead of a year leaves the countries out: 6 and 8 are missing
			// from the differing indexes, and neither country is written.
			var upi = new UPIToSostatUePerson(person, UpiPerson(), Deutsch, null, Db.Factory());
			Assert.Equal("1980", upi.DisplayFieldsSostat[5].Split(' ').Last());
			Assert.Equal(new[] { 0, 3, 4, 5, 7 }, Differing(upi));
			upi.ApplyValues();

			Assert.Equal(1980, person.Geburtsjahr);
			// The register date 1980-03-05 is split into the year 1980 and the text "05.03".
			Assert.Equal("05.03", person.Tagmonat);
			Assert.Equal(2, person.GeschlechtId);
			Assert.Equal("Lyon", person.Geburtsort);
			Assert.Equal(99101, person.NationalitaetLandId);
			Assert.Null(person.GeburtsortLandId);
		}
	}
}
