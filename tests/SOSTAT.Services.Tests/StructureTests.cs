/*
 * Checks the services that the input form and its pickers build on: field variables with their
 * filter rules and colours, compiled rules, sections, labels, tab jumps, help texts, code-table
 * lookups, combo-box queries, responsibilities, extra fields and the local plausibility run. Each
 * test first writes its own rows with raw SQL. It deletes any earlier rows with the same ids, so
 * reruns start from the same state. It then calls the service and compares its result or the rows
 * its query returns. Own filters query results to this class's codes, because the synchronised
 * master data can fill the same code tables.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using Concevis.Data.Common;
using Concevis.Windows.Controls.Db;
using Concevis.Windows.Forms.Db;
using SOSTAT.Services.DbControls;
using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.Repository;
using SOSTAT.Services.Utils;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// Form structure, code tables, responsibilities and the local plausibility check; ids 91xx / -91xxx are this class's own.
	[Collection("Settings")]
	public class StructureTests
	{
		/// <summary>
		/// Language 1 is passed wherever a query needs the language value.
		/// </summary>
		static readonly CDbValueInt32 German = new CDbValueInt32("sprache_id", 1);
		/// <summary>
		/// A current value that matches no code, so the pickers add no extra row for a selected
		/// inactive entry.
		/// </summary>
		static readonly CDbValueInt32 None = new CDbValueInt32("x", -99);

		static void Sql(string sql)
		{
			// The SQL is the assertion message, so a failing statement shows which one it was.
			Assert.True(CDbHelper.ExecuteNonQuery(Db.Factory(), sql), sql);
		}

		// every row of a query as its columns joined by '|'
		static List<string> Rows(string sql)
		{
			// The command's connection is opened here and closed only after the reader is
			// disposed.
			List<string> rows = new List<string>();
			DbCommand cmd = Db.Factory().CreateCommand(sql);
			cmd.Connection.Open();
			using (DbDataReader r = cmd.ExecuteReader())
				while (r.Read())
					rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r.GetValue(i))));
			cmd.Connection.Close();
			return rows;
		}

		// the rows of this class's codes 91xx (the master-data synchronisation may fill the same code tables)
		static List<string> Own(string sql)
		{
			return Rows(sql).Where(r => r.StartsWith("91")).ToList();
		}

		/// <summary>
		/// Replaces one code and its single name in language 1. aktiv gives the flag column and its
		/// value as "column=value", and the id also serves as sort order. For example
		/// CodeTable("land", 9101, "b_aktiv=1", "Testland") inserts v_land (land_id,
		/// sort_reihenfolge, b_aktiv) = (9101, 9101, 1) and the name row (9101, 1, 'Testland'). The
		/// name rows are deleted before their code row.
		/// </summary>
		static void CodeTable(string x, int id, string aktiv, string bez)
		{
			Sql($"DELETE FROM v_{x}_bez WHERE {x}_id = {id}; DELETE FROM v_{x} WHERE {x}_id = {id}; INSERT INTO v_{x} ({x}_id, sort_reihenfolge, {aktiv.Split('=')[0]}) VALUES ({id}, {id}, {aktiv.Split('=')[1]}); INSERT INTO v_{x}_bez ({x}_id, sprache_id, bezeichnung) VALUES ({id}, 1, '{bez}')");
		}

		[Fact]
		public void FieldVariablesLoadWithTheirRulesAndColours()
		{
			// The parameter in position 2 is inserted before the one in position 1, so the check
			// below shows that the list follows position and not insert order.
			Sql("DELETE FROM str_datenkatalog WHERE feldnr = 'V91.01'; DELETE FROM str_variable WHERE feldnr = 'V91.01'; DELETE FROM str_filterregel WHERE feldnr = 'V91.01'; DELETE FROM str_filterregel_param WHERE feldnr = 'V91.01'; DELETE FROM str_filterfarbe WHERE feldnr = 'V91.01';" +
				"INSERT INTO str_datenkatalog VALUES ('V91.01', 'antragsteller', 'dat_geburt', 5); INSERT INTO str_datenkatalog_bez VALUES ('V91.01', 1, 'Geburtsdatum');" +
				"INSERT INTO str_variable VALUES ('V91.1.01', 'V91.01', 'gelb'); INSERT INTO str_filterregel VALUES ('V91.01', 'bReturn = values[0] == values[1];', '2020-01-01');" +
				"INSERT INTO str_filterregel_param VALUES ('V91.01', 2, 'V91.1.03'), ('V91.01', 1, 'V91.1.02'); INSERT INTO str_filterfarbe VALUES ('V91.01', 1, 'rotgelb'), ('V91.01', 2, 'grau')");

			// Loads the variables of language 1, then adds the colour of each filter result to
			// them.
			Dictionary<string, Variable> variables = BoFilter.GetFilterfarben(BoVariable.GetVariableList(Db.Factory(), 1), Db.Factory());

			// The dictionary key is the variable number, not the field number.
			Variable v = variables["V91.1.01"];
			Assert.Equal(new[] { "V91.01", "antragsteller", "dat_geburt", "Geburtsdatum" }, new[] { v.Feldnr, v.Tabelle, v.Feld, v.Bezeichnung });
			Assert.Equal(new[] { "V91.1.02", "V91.1.03" }, v.FilterParameterList);
			Assert.Equal(new DateTime(2020, 1, 1), v.FilterDat);
			// No activation rule was written, so the rule is empty and its date is MinValue.
			Assert.Equal("", v.Aktivregel);
			Assert.Equal(DateTime.MinValue, v.AktivDat);
			Assert.Equal(Variable.FilterValue.gelb, v.FilterfarbeAnfangszustand);
			// FilterValues is keyed by the result number from str_filterfarbe.
			Assert.Equal(Variable.FilterValue.rotgelb, v.FilterValues[1]);
			Assert.Equal(Variable.FilterValue.grau, v.FilterValues[2]);
		}

		[Fact]
		public void ARuleCompilesIntoTheDataPathAndRuns()
		{
			// Compiled rules are written under the user's data path, in the folder filter.
			SOSTATRegistryService.SetValue(SOSTATRegistryService.ConfigKeyBase + "\\user", "Data", Path.GetTempPath() + "sostat-structure");
			string code = "public class Script : ScriptingInterface.IScriptType1 { public bool RunScript(params string[] values) { return values[0] == values[1]; } }";

			// The date passed in is the rule's date. It is compared with the DLL's date on later
			// calls.
			var script = EmbeddedScripting.CompileCode("V91.02_filter", DateTime.Now, code);

			Assert.True(File.Exists(Path.Combine(Path.GetTempPath() + "sostat-structure", "filter", "V91.02_filter.dll")));
			Assert.True(EmbeddedScripting.RunScript(script, "a", "a"));
			Assert.False(EmbeddedScripting.RunScript(script, "a", "b"));
			// a DLL newer than the rule is loaded again instead of compiled
			Assert.True(EmbeddedScripting.RunScript(EmbeddedScripting.CompileCode("V91.02_filter", DateTime.Now.AddDays(-1), "not C#"), "a", "a"));
		}

		/// <summary>
		/// Builds a variable whose rule reads one parameter, V91.3.9, and colours result 1 with
		/// rotgelb. The variable is bound to the given control in the given section.
		/// </summary>
		static Variable Field(string nr, string rule, CDbTextBox box, int section)
		{
			Variable v = new Variable { Variablenr = nr, Feldnr = nr, Filterregel = rule, FilterDat = DateTime.Now };
			v.FilterParameterList.Add("V91.3.9");
			v.FilterValues.Add(1, Variable.FilterValue.rotgelb);
			v.SectionDbControlList.Add(new SectionDbControl(box, section));
			return v;
		}

		[Fact]
		public void ControlsAreColouredByTheirRule()
		{
			SOSTATRegistryService.SetValue(SOSTATRegistryService.ConfigKeyBase + "\\user", "Data", Path.GetTempPath() + "sostat-structure");
			// hidden starts blue, so the last check can show that its colour was not touched.
			CDbTextBox input = new CDbTextBox { Text = "1" }, checkedBox = new CDbTextBox(), broken = new CDbTextBox(), hidden = new CDbTextBox { BackColor = Color.Blue };
			Variable inputVar = new Variable { Variablenr = "V91.3.9" };
			inputVar.SectionDbControlList.Add(new SectionDbControl(input, 1));
			Dictionary<string, Variable> variables = new Dictionary<string, Variable> { ["V91.3.9"] = inputVar };
			Variable rule = Field("V91.3.1", "bReturn = values[0] == \"1\";", checkedBox, 1);
			// Section 7 is the inactive one for the control bound to it below.
			SectionService sections = new SectionService("7");

			// The rule reads input's text "1", so it returns true, and the control gets the first
			// expected colour.
			rule.SetBackColor(1, variables, "", sections, false);
			Assert.Equal(Color.FromArgb(0xFF, 0x69, 0x69).ToArgb(), checkedBox.BackColor.ToArgb());
			// The normal colour follows, so the control keeps this colour after it loses focus.
			Assert.Equal(checkedBox.BackColor, checkedBox.NormalBackColor);
			// With "0" the rule returns false and gives the second colour, and the control stays
			// enabled.
			input.Text = "0";
			rule.SetBackColor(1, variables, "", sections, false);
			Assert.Equal(Color.FromArgb(0xFF, 0xFF, 0xC0).ToArgb(), checkedBox.BackColor.ToArgb());
			Assert.True(checkedBox.Enabled);

			// a rule that does not compile shows the colour of a missing rule; a control in an inactive section is left alone
			Field("V91.3.2", "bReturn = ;", broken, 1).SetBackColor(1, variables, "", sections, false);
			Assert.Equal(Color.DarkOliveGreen.ToArgb(), broken.BackColor.ToArgb());
			Field("V91.3.3", "bReturn = true;", hidden, 7).SetBackColor(1, variables, "", sections, false);
			Assert.Equal(Color.Blue.ToArgb(), hidden.BackColor.ToArgb());
		}

		[Fact]
		public void SectionsLabelsTabJumpsAndHelpTexts()
		{
			Sql("DELETE FROM str_sektion WHERE sektion_id = 9101; DELETE FROM str_label WHERE label_code = 'L91'; DELETE FROM str_tabsprung WHERE leistungsfilter_id = 91;" +
				"DELETE FROM str_datenkatalog WHERE feldnr = 'V91.04'; DELETE FROM str_help_text WHERE help_id IN (91, 9103);" +
				"INSERT INTO str_sektion VALUES (9101); INSERT INTO str_sektion_bez VALUES (9101, 1, 'Antragsteller', 91); INSERT INTO str_label VALUES ('L91'); INSERT INTO str_label_bez VALUES ('L91', 2, 'Requérant');" +
				"INSERT INTO str_tabsprung VALUES (91, 'V91.1', 9101, 'V91.5', NULL); INSERT INTO str_datenkatalog VALUES ('V91.04', 'sh_dossier', 'jahr', 91);" +
				"INSERT INTO str_help_text VALUES (91, 1, 'Jahr', 'Erhebungsjahr'), (9103, 1, 'Jahr', 'Jahr der Beihilfe')");

			// The section name and help id come from the language 1 row.
			Assert.Equal("Antragsteller", BoSektion.GetSektionList(Db.Factory(), 1)[9101].Bezeichnung);
			Assert.Equal(91, BoSektion.GetSektionList(Db.Factory(), 1)[9101].HelpId);
			// Section 9101 has no name row in language 2, but it is still listed, with no help id.
			Assert.Null(BoSektion.GetSektionList(Db.Factory(), 2)[9101].HelpId);
			Assert.Equal("Requérant", BoLabel.GetLabelList(Db.Factory(), 2)["L91"]);
			// The label has text only in language 2; language 1 gets an empty string.
			Assert.Equal("", BoLabel.GetLabelList(Db.Factory(), 1)["L91"]);
			// With true the jump is found by its leistungsfilter, from-variable and section, and
			// it points to V91.5.
			Assert.Equal("V91.5", BoTabsprung.GetTabsprungList(Db.Factory(), true)[new BoTabsprung.TabsprungKey(91, "V91.1", 9101)].NachVariableNr);
			// With false the same jump is found under its target V91.5 with no section, and it
			// leads back to section 9101.
			Assert.Equal(9101, BoTabsprung.GetTabsprungList(Db.Factory(), false)[new BoTabsprung.TabsprungKey(91, "V91.5", null)].NachSektionId);
			// the text of the Leistungsfilter before the general one
			Assert.Equal("Jahr der Beihilfe", BoHelp.GetHelpText("V91.04", 3, German, Db.Factory()));
			// No row for filter 1 is written here, so the general text of help id 91 comes back.
			Assert.Equal("Erhebungsjahr", BoHelp.GetHelpText("V91.04", 1, German, Db.Factory()));
			Assert.Equal("Erhebungsjahr", BoHelp.GetHelpText(91, null, German, Db.Factory()));
			// Without a field or help id the text is empty.
			Assert.Equal("", BoHelp.GetHelpText(null, 3, German, Db.Factory()));
		}

		[Fact]
		public void CodeTableTextsForIds()
		{
			CodeTable("land", 9101, "b_aktiv=1", "Testland");
			CodeTable("beruf", 9101, "b_aktiv=0", "Bäcker");
			CodeTable("geschlecht", 9101, "b_aktiv=0", "Divers");
			// Bäcker is set to gender 1 and Bäckerin to gender 2. The postcode row is valid from
			// 2000 to 2010.
			Sql("UPDATE v_land SET alpha_code = 'Z1', bfs_nr = 9101, dat_von = '2000-01-01' WHERE land_id = 9101; INSERT INTO v_beruf_bez VALUES (9101, 1, 'Bäckerin', 2); UPDATE v_beruf_bez SET geschlecht_id = 1 WHERE beruf_id = 9101 AND bezeichnung = 'Bäcker';" +
				"DELETE FROM v_plz_neu WHERE plz_id = 9101; INSERT INTO v_plz_neu VALUES (9101, 9999, 'Testdorf ZZ', 9101, '2000-01-01', '2010-12-31')");

			Assert.Equal("Testland", BoStammdaten.GetLandBezeichnung(9101, 1, 2020, Db.Factory()));
			// Without a year no name is returned.
			Assert.Null(BoStammdaten.GetLandBezeichnung(9101, 1, null, Db.Factory()));
			// The lookup by alpha code Z1 for 1990 falls before dat_von 2000, so the name comes
			// back marked with ">> ".
			Assert.Equal(">> Testland", BoStammdaten.GetLandBezeichnung("Z1", 1, 1990, Db.Factory()));
			Assert.Equal(9101, BoStammdaten.GetLandIdFromBfsNr(9101, 2020, Db.Factory()));
			Assert.Equal("9101", BoStammdaten.GetBfsNrFromLandId(9101, 2020, Db.Factory()));
			Assert.Equal("Testdorf ZZ", BoStammdaten.GetGemeindeBezeichnung("9101", 2005, German, Db.Factory()));
			// 2005 lies inside the postcode's validity and 2020 does not, so only 2020 gets the
			// ">> " mark.
			Assert.Equal(">> Testdorf ZZ", BoStammdaten.GetGemeindeBezeichnung("9101", 2020, German, Db.Factory()));
			// The trade is inactive, so both texts are marked. With no gender the gender 1 text
			// comes, and with 2 the feminine one.
			Assert.Equal(">> Bäcker", BoStammdaten.GetBerufBezeichnung("9101", 1, null, Db.Factory()));
			Assert.Equal(">> Bäckerin", BoStammdaten.GetBerufBezeichnung("9101", 1, 2, Db.Factory()));
			Assert.Equal(">> Divers", BoStammdaten.GetGeschlechtList(German, Db.Factory())[9101]);
			Assert.Equal("Adresse principale", BoAdresse.GetAdressgruppeBez(1, 2, Db.Factory()));
		}

		[Fact]
		public void ComboBoxAndPickerQueriesRun()
		{
			CodeTable("zivilstand", 9101, "b_aktiv=1", "Ledig");
			CodeTable("zivilstand", 9102, "b_aktiv=0", "Alt");
			CodeTable("zivilstand", 9103, "b_aktiv=0", "Sehr alt");
			CodeTable("antwort", -1, "b_aktiv=1", "Unbekannt");
			Sql("DELETE FROM v_plz_neu WHERE plz_id = 9102; INSERT INTO v_plz_neu VALUES (9102, 9998, 'Prüfdorf ZZ', 9101, '2000-01-01', NULL);" +
				"DELETE FROM sozialleistungstraeger WHERE sozialleistungstraeger_id = 910001; INSERT INTO sozialleistungstraeger (sozialleistungstraeger_id, name1, kanton_id, dat_von) VALUES (910001, 'Testamt', 91, '2000-01-01');" +
				"DELETE FROM v_kanton WHERE kanton_id = 91; INSERT INTO v_kanton VALUES (91, 'ZZ'); DELETE FROM v_gemeinde WHERE gemeinde_id = 9101; INSERT INTO v_gemeinde (gemeinde_id, name, gmf_status_id) VALUES (9101, 'Testgemeinde', 'A');" +
				"DELETE FROM v_sh_zustaendigkeit WHERE sozialleistungstraeger_id = 910001; INSERT INTO v_sh_zustaendigkeit (gemeinde_id, sozialleistungstraeger_id) VALUES (9101, 910001)");

			// When the current value is 9102, the inactive 9102 is still offered with ">> ".
			// Inactive 9103 is left out, and the active 9101 is shown as "id: text".
			Assert.Equal(new[] { "9101|9101: Ledig", "9102|>> 9102: Alt" }, Own(ComboBoxQueryHelper.GetCodetableQuery("v_zivilstand", CDbDialog.DbOperation.DbUpdate, new CDbValueInt32("x", 9102), true, Db.Factory(), German)));
			// The search ignores case: "prüfdorf" finds "Prüfdorf ZZ". A row is postcode|name|id.
			Assert.Equal(new[] { "9998|Prüfdorf ZZ|9102" }, Rows(SqlStatements.GetPlz2SelectCommand("prüfdorf", 2020, German, Db.Factory())));
			Assert.Equal(new[] { "-1|Unbekannt|-1" }, Rows(SqlStatements.GetPlz2SelectCommand("Unbek", 2020, German, Db.Factory())));
			// An institution row is id|name|canton abbreviation.
			Assert.Equal(new[] { "910001|Testamt|ZZ" }, Rows(SqlStatements.GetInstitutionSelectCommand("testamt", Db.Factory(), 2020)));
			// The key joins the municipality and the carrier with a dot.
			Assert.Contains("9101.910001|>> 9101.910001: Testgemeinde/Testamt", Rows(ComboBoxQueryHelper.GetZustaendigkeitQuery(CDbDialog.DbOperation.DbUpdate, new CDbValueInt32("g", 9101), new CDbValueInt32("s", 910001), 2020)));
			// On insert the version picker offers only the current version, 0.
			Assert.Equal(new[] { "0|aktuell" }, Rows(ComboBoxQueryHelper.GetVersionQuery(CDbDialog.DbOperation.DbInsert, null, Db.Factory())));
		}

		[Fact]
		public void PickersFollowTheLeistungsart()
		{
			CodeTable("aufenthaltsstatus", 9101, "b_aktiv_ant=1", "B");
			CodeTable("aufenthaltsstatus", 9102, "b_aktiv_flustat_ant=1", "F");
			CodeTable("antragsart", 9101, "b_aktiv=1", "Erstantrag");
			CodeTable("antragsart", 9102, "b_aktiv_wbsl=1", "Beihilfe");
			CodeTable("sh_wohnsituation", 9101, "leistungsartengruppe_id=91", "Wohnung");
			CodeTable("sh_wohnsituation", 9102, "leistungsartengruppe_id=92", "Heim");
			// Antragsart 9102 is active only through b_aktiv_wbsl. Leistungsart 1 is linked to
			// group 91.
			Sql("UPDATE v_antragsart SET b_aktiv = 0 WHERE antragsart_id = 9102; DELETE FROM v_leistungsartengruppe_sh_leistungsart WHERE leistungsartengruppe_id = 91; INSERT INTO v_leistungsartengruppe_sh_leistungsart VALUES (91, 1)");
			Func<int, string> aufenthalt = lsa => ComboBoxQueryHelper.GetAufenthaltstatusQuery(new CDbValueInt32("la", lsa), false, CDbDialog.DbOperation.DbUpdate, None, true, Db.Factory(), German);
			Func<int, string> antragsart = lsa => ComboBoxQueryHelper.GetLAKCodetableQuery("v_antragsart", new CDbValueInt32("la", lsa), CDbDialog.DbOperation.DbUpdate, None, false, Db.Factory(), German);

			// Leistungsart 1 uses b_aktiv_ant and 40 uses b_aktiv_flustat_ant, so each gets only
			// the status flagged for it.
			Assert.Equal(new[] { "9101|9101: B" }, Own(aufenthalt(1)));
			Assert.Equal(new[] { "9102|9102: F" }, Own(aufenthalt(40)));
			Assert.Equal(new[] { "9101|Erstantrag" }, Own(antragsart(1)));
			// For 23 both entries are offered, 9101 through b_aktiv and 9102 through b_aktiv_wbsl.
			// For 1 only b_aktiv counts.
			Assert.Equal(new[] { "9101|Erstantrag", "9102|Beihilfe" }, Own(antragsart(23)));
			// Leistungsart 1 belongs to group 91, so Wohnung is offered. Heim belongs to group 92
			// and is shown marked only because it is the current value 9102.
			Assert.Equal(new[] { "9101|Wohnung", "9102|>> Heim" }, Own(ComboBoxQueryHelper.GetLAGCodetableQuery("v_sh_wohnsituation", new CDbValueInt32("la", 1), CDbDialog.DbOperation.DbUpdate, new CDbValueInt32("x", 9102), false, Db.Factory(), German)));
		}

		[Fact]
		public void ResponsibilitiesAreTakenOverForActiveMunicipalities()
		{
			Sql("DELETE FROM sozialleistungstraeger WHERE sozialleistungstraeger_id = 910002; INSERT INTO sozialleistungstraeger (sozialleistungstraeger_id, name1, dat_von) VALUES (910002, 'Zweitamt', '2000-01-01');" +
				"DELETE FROM v_gemeinde WHERE gemeinde_id IN (9102, 9103); INSERT INTO v_gemeinde (gemeinde_id, name, gmf_status_id) VALUES (9102, 'Aktiv', 'A'), (9103, 'Fusioniert', 'I');" +
				"DELETE FROM v_sh_zustaendigkeit WHERE sozialleistungstraeger_id = 910002; INSERT INTO v_sh_zustaendigkeit (gemeinde_id, sozialleistungstraeger_id) VALUES (9102, 910002), (9103, 910002)");

			Assert.True(BoSozialleistungstraeger.InsertShZustaendigkeit(Db.Factory(), 910002, 2020));
			// A second take-over of the same carrier also succeeds.
			Assert.True(BoSozialleistungstraeger.InsertShZustaendigkeit(Db.Factory(), 910002, 2020));
			Assert.True(BoSozialleistungstraeger.ShZustaendigkeitExists(Db.Factory(), 910002, 9102));
			// Only the municipality with status A is taken over; 9103 has status I.
			Assert.False(BoSozialleistungstraeger.ShZustaendigkeitExists(Db.Factory(), 910002, 9103));
			Assert.True(BoSozialleistungstraeger.HasAktiveZustaendigkeiten(Db.Factory(), 910002, 2020));
			// True for 2020 and false for 1990.
			Assert.False(BoSozialleistungstraeger.HasAktiveZustaendigkeiten(Db.Factory(), 910002, 1990));
			Assert.True(BoSozialleistungstraeger.DeleteShZustaendigkeit(Db.Factory(), 910002));
			Assert.False(BoSozialleistungstraeger.ShZustaendigkeitExists(Db.Factory(), 910002, 9102));
		}

		[Fact]
		public void ExtraFieldsAndTheSpecialistOffice()
		{
			Sql("DELETE FROM zusatzfeld WHERE zusatzfeld_id IN (109, 9113); INSERT INTO zusatzfeld (zusatzfeld_id, zusatzfeldtyp_id, bezeichnung) VALUES (109, 1, 'Nur Zürich'), (9113, 2, 'Testfeld');" +
				"DELETE FROM v_fachstelle WHERE fachstellen_id = 91; INSERT INTO v_fachstelle VALUES (91, 'fachstelle@zz.example', 1); DELETE FROM v_fachstelle_kanton WHERE kanton_id = 91; INSERT INTO v_fachstelle_kanton VALUES (91, 91);" +
				"DELETE FROM v_kanton WHERE kanton_id = 91; INSERT INTO v_kanton VALUES (91, 'ZZ'); DELETE FROM sh_dossier WHERE sh_dossier_id = -91010; INSERT INTO sh_dossier (sh_dossier_id, version, sozialleistungstraeger_id) VALUES (-91010, 0, 910001)");
			ZusatzfeldRepository repository = new ZusatzfeldRepository(Db.Factory());

			// The row is found by its key value in GetAll.
			var field = repository.GetAll().Single(z => (int)z.DbKey.GetDbValue("zusatzfeld.zusatzfeld_id").Value == 9113);
			// The row's values are loaded only by SelectDb, before bezeichnung is read.
			Assert.True(field.DbRow.SelectDb());
			Assert.Equal("Testfeld", field.DbRow.DbValues["bezeichnung"].Value);
			Assert.Contains(repository.GetAll(), z => (int)z.DbKey.GetDbValue("zusatzfeld.zusatzfeld_id").Value == 109);
			// Field 109 is returned by GetAll but not by GetAllJuraZusatzfelder.
			Assert.DoesNotContain(repository.GetAllJuraZusatzfelder(), z => (int)z.DbKey.GetDbValue("zusatzfeld.zusatzfeld_id").Value == 109);
			Assert.Equal("fachstelle@zz.example", BoFachstelle.GetEmailFachstelle(Db.Factory()));
		}

		[Fact]
		public void LocalPlausibilityRunWritesTheFindingsOfTheDossier()
		{
			// Dossier -91001 has no address and a last payment before its first payout. Dossier
			// -91002 is complete. Dossier -91003 has an address, but its last payment is
			// 2019-03-01.
			Sql("DELETE FROM sh_dossier WHERE sh_dossier_id IN (-91001, -91002, -91003); DELETE FROM adresse WHERE adresse_id IN (-91002, -91003);" +
				"INSERT INTO sh_dossier (sh_dossier_id, version, jahr, sozialleistungstraeger_id, dat_erste_auszahlung, dat_letzte_zahlung) VALUES (-91001, 0, 2020, 910003, '2020-05-01', '2020-02-01');" +
				"INSERT INTO antragsteller (sh_dossier_id, version, versichertennummer) VALUES (-91001, 0, '756.9217.0769.84');" +
				"INSERT INTO sh_dossier (sh_dossier_id, version, dossiernummer, jahr, gemeinde_id, sozialleistungstraeger_id, sh_leistungsart_id, b_bezug_stichtag, dat_letzte_zahlung) VALUES (-91002, 0, 91002, 2020, 9104, 910003, 1, 2, '2020-01-31'), (-91003, 0, 91003, 2020, 9104, 910003, 1, 2, '2019-03-01');" +
				"INSERT INTO antragsteller (sh_dossier_id, version, dat_geburt, versichertennummer) VALUES (-91002, 0, '1980-04-01', '756.9217.0769.85');" +
				"INSERT INTO adresse (adresse_id, adressgruppe_id) VALUES (-91002, 1), (-91003, 1); INSERT INTO sh_dossier_adresse (sh_dossier_id, version, adresse_id) VALUES (-91002, 0, -91002), (-91003, 0, -91003);" +
				"DELETE FROM sh_zustaendigkeit WHERE sozialleistungstraeger_id = 910003; INSERT INTO sh_zustaendigkeit (gemeinde_id, sozialleistungstraeger_id) VALUES (9104, 910003)");
			// The finding ids the stored run left for version 0 of a dossier.
			Func<int, int[]> findings = id => BoPlausi.GetPlausiIds(id, 0, Db.Factory()).Cast<int>().ToArray();

			// A null part and an empty part both run the full check.
			Assert.True(BoPlausi.ExecutePlausis(1, -91001, 0, null, Db.Factory()));
			Assert.True(BoPlausi.ExecutePlausis(1, -91002, 0, "", Db.Factory()));

			Assert.Equal(new[] { 1, 2, 3, 5, 6, 7 }, findings(-91001));
			Assert.Empty(findings(-91002));
			// -91001 has findings from SOSTAT; -91002 has none, so its source is None.
			Assert.Equal(BoPlausi.ePlausiSource.SOSTAT, BoPlausi.GetLatestPlausiSource(Db.Factory(), -91001, 0));
			Assert.Equal(BoPlausi.ePlausiSource.None, BoPlausi.GetLatestPlausiSource(Db.Factory(), -91002, 0));
			int? problem = null;
			CDbHelper.ExecuteScalar(Db.Factory(), "SELECT b_plausiproblem FROM sh_dossier WHERE sh_dossier_id = -91001", ref problem);
			// The dossier is also flagged as having a plausibility problem.
			Assert.Equal(1, problem);

			// a partial run replaces only the findings of its part
			Sql("UPDATE sh_dossier SET sh_leistungsart_id = 1, gemeinde_id = 9105 WHERE sh_dossier_id = -91001");
			// The administration part runs inside a transaction that Db.InTransaction opens on the
			// same factory.
			Db.InTransaction(Db.Factory(), tx => BoPlausi.ExecutePlausis(1, -91001, 0, "administration", Db.Factory(), tx));
			// Findings 1 and 2 belonged to the administration part and were replaced by 4; 3, 5, 6
			// and 7 were kept.
			Assert.Equal(new[] { 3, 4, 5, 6, 7 }, findings(-91001));

			// dossiers of the year with an address, without those whose payments ended before July of the year before
			Assert.Equal(new[] { -91002 }, BoPlausi.GetPlausiDossiersKeys(Db.Factory(), 2020, 910003).Select(k => (int)k.GetDbValue("sh_dossier_id").Value));
		}
	}
}
