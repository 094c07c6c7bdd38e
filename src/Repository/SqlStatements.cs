/*
 * Builds SQL text for reads, inserts and deletes that the repository cannot generate on its own;
 * every method only returns a string, and callers run it against the database. String arguments
 * pass through CDbHelper.ToSqlString with the caller's CDbObjectFactory before they are placed in
 * the text, integers go in as plain digits, and language ids given as CDbValueInt32 are rendered
 * by GetSqlString for the factory's database. Many lookups share one validity test, "year BETWEEN
 * year(dat_von) AND ISNULL(year(dat_bis), year)", which treats a missing end date as open. Rows
 * that are inactive or out of date are marked by prefixing '>> ' to their text instead of being
 * dropped. No state is shared, so the methods can be called in any order.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using SOSTAT.Entities.Model;
using System;
using System.Linq;

namespace SOSTAT.Services.Repository
{
    using Infrastructure = SOSTAT.Entities.Model.Infrastructure;
    /// <summary>
    /// provides special sql statements which can't be managed automatically
    /// </summary>
    public static class SqlStatements
    {
        /// <summary>
        /// returns version of current database schema
        /// </summary>
        public static string GetDbVersion()
        {
            // The subquery picks the highest version_id, so only the label of the newest row in
            // v_version is returned, e.g. ids 1, 2 and 5 give the bezeichnung of row 5.
            return "SELECT bezeichnung FROM v_version WHERE version_id = " +
                    "(SELECT MAX(version_id) FROM v_version)";
        }

        /// <summary>
        /// determines database type: 0: default database, 1: JU-database
        /// </summary>
        public static string GetDbType(CDbObjectFactory dbObjectFactory)
        {
            // The table name becomes a literal through CDbHelper.ToSqlString; the template below
            // puts no quotes around it, so the helper's result alone forms the compared value.
            var table = CDbHelper.ToSqlString(dbObjectFactory, "antragsteller_bedarf_ju");
            // COUNT(*) is 0 when the table is absent and 1 when one table of that name exists,
            // which matches the 0/1 meaning in the summary; more than one schema holding such a
            // table would raise the count above 1.
            return $"SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE table_name= {table}";
        }

        /// <summary>
        /// returns sql string for retrieving Adresse.Id from ShDossierAdresse
        /// </summary>
        public static string GetAdresseIdSelectCommand(int nShDossierId, int nVersion)
        {
            // Only addresses of adressgruppe_id 1 are returned, so a dossier version whose
            // addresses all belong to other groups yields no row.
            return $@"SELECT adresse.adresse_id FROM sh_dossier_adresse 
								   JOIN adresse ON adresse.adresse_id = sh_dossier_adresse.adresse_id
								   WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion} AND adressgruppe_id = 1";
        }

        /// <summary>
        /// returns sql string for retrieving Bezeichnung from Adressgruppe
        /// </summary>
        public static string GetAdressgruppeBezSelectCommand(int nAdressgruppeId, int nSpracheId)
        {
            // Both ids are integers placed straight into the text; a missing translation for the
            // language gives an empty result, not a fallback.
            return $@"SELECT bezeichnung FROM v_adressgruppe_bez WHERE adressgruppe_id = {nAdressgruppeId} AND sprache_id = {nSpracheId}";
        }

        /// <summary>
        /// returns sql string for retrieving card name (BenutzerBez) for card number
        /// </summary>
        public static string GetBenutzerBezSelectCommand(int? nBenutzerNr)
        {
            // A null nBenutzerNr interpolates as nothing, leaving "benutzer_nr = " with no value
            // in the text.
            return $@"SELECT benutzer_bez FROM benutzer WHERE benutzer_nr = {nBenutzerNr} ";
        }

        /// <summary>
        /// returns sql string for retrieving card number (BenutzerNr) for card name
        /// </summary>
        public static string GetBenutzerNrSelectCommand(string sBenutzerBez, CDbObjectFactory dbObjectFactory)
        {
            // The name is converted before use because the template supplies no quotes of its own
            // around it.
            sBenutzerBez = CDbHelper.ToSqlString(dbObjectFactory, sBenutzerBez);
            return $@"SELECT benutzer_nr FROM benutzer WHERE benutzer_bez = {sBenutzerBez} ";
        }

        /// <summary>
        /// returns sql string for retrieving card password (Pwd) for card name
        /// </summary>
        public static string GetBenutzerPwdSelectCommand(string sBenutzerBez, CDbObjectFactory dbObjectFactory)
        {
            // Same conversion and lookup as GetBenutzerNrSelectCommand, but this one returns the
            // stored pwd column for the name.
            sBenutzerBez = CDbHelper.ToSqlString(dbObjectFactory, sBenutzerBez);
            return $@"SELECT pwd FROM benutzer WHERE benutzer_Bez = {sBenutzerBez} ";
        }

        /// <summary>
        /// returns sql string for retrieving card detail for username
        /// </summary>
        public static string GetBenutzerDetailsCommand(string sBenutzername, CDbObjectFactory dbObjectFactory)
        {
            // Returns one row of contact fields per benutzer_bez match; callers read the columns
            // in the listed order, number first.
            sBenutzername = CDbHelper.ToSqlString(dbObjectFactory, sBenutzername);
            return $@"SELECT benutzer_nr, benutzer_bez, nachname, vorname, tel, email FROM benutzer WHERE benutzer_bez = {sBenutzername} ";
        }

        /// <summary>
        /// returns sql string for retrieving next notiz object key
        /// </summary>
        public static string GetNotizNextKeySelectCommand(int nShDossierId, int nVersion)
        {
            // Computes the next free note id within one dossier version: no notes make MAX null,
            // so ISNULL returns 1; existing ids 1, 4 and 7 give 8. Gaps are not reused.
            return $@"SELECT ISNULL(MAX(notiz_id) + 1, 1) FROM notiz WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion}";
        }




        /// <summary>
        /// returns sql string for inserting a new ShDossierAdresse
        /// </summary>
        public static string GetShDossierAdresseInsertCommand(int nShDossierId, int nVersion, int nAdresseId)
        {
            // Links an existing address to a dossier version; the three integers are written in
            // the listed column order.
            return $@"INSERT INTO sh_dossier_adresse (sh_dossier_id, version, adresse_id) VALUES ({nShDossierId}, {nVersion}, {nAdresseId})";
        }

        /// <summary>
        /// returns sql string for retrieving inactive sections
        /// </summary>
        public static string GetInactiveSectionsSelectCommand(int nShDossierId, int nVersion)
        {
            // Follows dossier to its leistungsart and then to the leistungsfilter; the "> 0" test
            // drops leistungsarten with id 0 or below, so such a dossier yields no row.
            return $@"SELECT v_sh_leistungsfilter.sektionen_nicht_aktiv FROM sh_dossier INNER JOIN v_sh_leistungsart ON sh_dossier.sh_leistungsart_id = v_sh_leistungsart.sh_leistungsart_id INNER JOIN v_sh_leistungsfilter ON v_sh_leistungsart.sh_leistungsfilter_id=v_sh_leistungsfilter.sh_leistungsfilter_id WHERE sh_dossier.sh_dossier_id = {nShDossierId} AND sh_dossier.Version = {nVersion} AND v_sh_leistungsart.sh_leistungsart_id > 0";
        }

        /// <summary>
        /// returns sql string for retrieving inactive sections from LeistungsartId
        /// </summary>
        public static string GetInactiveSectionsSelectCommand(int nShLeistungsartId)
        {
            // Same filter lookup as the dossier overload, but starts directly from a leistungsart
            // id and has no "> 0" test.
            return $@"SELECT v_sh_leistungsfilter.sektionen_nicht_aktiv FROM v_sh_leistungsart INNER JOIN v_sh_leistungsfilter ON v_sh_leistungsart.sh_leistungsfilter_id=v_sh_leistungsfilter.sh_leistungsfilter_id WHERE v_sh_leistungsart.sh_leistungsart_id = {nShLeistungsartId} ";
        }

        /// <summary>
        /// returns sql string for retrieving inactive sections for all LeistungsartId's
        /// </summary>
        public static string GetInactiveSectionsSelectCommand()
        {
            // Returns id and inactive-sections pairs for every leistungsart at once, so a caller
            // can cache them instead of querying per id.
            return "SELECT v_sh_leistungsart.sh_leistungsart_id, v_sh_leistungsfilter.sektionen_nicht_aktiv FROM v_sh_leistungsart INNER JOIN v_sh_leistungsfilter ON v_sh_leistungsart.sh_leistungsfilter_id=v_sh_leistungsfilter.sh_leistungsfilter_id ";
        }

        /// <summary>
        /// returns sql string for retrieving compatible sh leistungsarten for a given dossier leistungsart
        /// </summary>
        public static string GetCompatibleLeistungsartenSelectCommand(int sh_leistungsart_id, CDbValueInt32 dbSpracheId)
        {
            // Finds other active leistungsarten in the same leistungsklasse as the given one, with
            // their text in one language. For id 7 in class 3, the subquery yields 3, the outer
            // query keeps active rows of class 3, and the "<> 7" clause removes id 7 itself.
            return $"SELECT v_sh_leistungsart.sh_leistungsart_id, v_sh_leistungsart_bez.bezeichnung " +
                    "FROM " +
                    "	v_sh_leistungsart " +
                    "INNER JOIN " +
                    "	v_sh_leistungsart_bez " +
                    "ON " +
                    "	v_sh_leistungsart_bez.sh_leistungsart_id = v_sh_leistungsart.sh_leistungsart_id " +
                    "WHERE " +
                    "	v_sh_leistungsart.sh_leistungsklasse_id " +
                    "IN " +
                    "	( " +
                    "	SELECT sh_leistungsklasse_id " +
                    "	FROM " +
                    "		v_sh_leistungsart " +
                    $"	WHERE v_sh_leistungsart.sh_leistungsart_id = {sh_leistungsart_id} " +
                    "	) " +
                    "AND v_sh_leistungsart.b_aktiv = 1 " +
                    "AND v_sh_leistungsart.sh_leistungsart_id <> " + sh_leistungsart_id + " " +
                    "AND v_sh_leistungsart_bez.sprache_id = " + dbSpracheId.Value + " ";
        }

        /// <summary>
        /// returns sql string for retrieving UePerson Ids
        /// </summary>
        public static string GetUePersonenIdsSelectCommand(int nShDossierId, int nVersion)
        {
            // Ids come back sorted ascending, so callers receive the persons of one dossier
            // version in a stable order.
            return $"SELECT ue_person_id FROM ue_person WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion} ORDER BY ue_person_id";
        }

        /// <summary>
        /// returns sql string for retrieving HhPerson Ids
        /// </summary>
        public static string GetHhPersonenIdsSelectCommand(int nShDossierId, int nVersion)
        {
            // Same pattern as the UePerson query, applied to hh_person.
            return $"SELECT hh_person_id FROM hh_person WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion} ORDER BY hh_person_id";
        }

        /// <summary>
        /// returns sql string for retrieving Notiz Ids
        /// </summary>
        public static string GetNotizenIdsSelectCommand(int nShDossierId, int nVersion)
        {
            // Same pattern, listing the note ids of one dossier version in ascending order.
            return $"SELECT notiz_id FROM notiz WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion} ORDER BY notiz_id";
        }

        /// <summary>
        /// returns sql string for retrieving Plausimeldung Ids
        /// </summary>
        public static string GetPlausimeldungIdsSelectCommand(int nShDossierId, int nVersion)
        {
            // Same pattern for plausibility messages stored in sh_dossier_plausi.
            return $"SELECT plausimeldung_id FROM sh_dossier_plausi WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion} ORDER BY plausimeldung_id";
        }

        /// <summary>
        /// returns sql string for retrieving Termin Ids
        /// </summary>
        public static string GetTerminIdsSelectCommand(int nShDossierId, int nVersion)
        {
            // Same pattern for appointments stored in sh_dossier_termin.
            return $"SELECT termin_id FROM sh_dossier_termin WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion} ORDER BY termin_id";
        }

        /// <summary>
        /// returns sql string for retrieving leistungsfilter for a certain LeistungsartId
        /// </summary>
        public static string GetLeistungsfilterSelectCommand(int nShLeistungsartId)
        {
            // Returns the leistungsfilter id of one leistungsart, or no row when the id is
            // unknown.
            return $@"SELECT sh_leistungsfilter_id FROM v_sh_leistungsart WHERE v_sh_leistungsart.sh_leistungsart_id = {nShLeistungsartId} ";
        }

        /// <summary>
        /// returns sql string for retrieving leistungsfilter for all LeistungsartId's
        /// </summary>
        public static string GetLeistungsfilterSelectCommand()
        {
            // Returns id and leistungsfilter pairs for all leistungsarten, the bulk counterpart of
            // the overload above.
            return "SELECT v_sh_leistungsart.sh_leistungsart_id, sh_leistungsfilter_id FROM v_sh_leistungsart ";
        }

        /// <summary>
        /// returns sql string for retrieving leistungsklasse for a certain LeistungsartId
        /// </summary>
        public static string GetLeistungsklasseSelectCommand(int nShLeistungsartId)
        {
            // Returns the leistungsklasse of one leistungsart, or no row when the id is unknown.
            return $@"SELECT v_sh_leistungsart.sh_leistungsklasse_id FROM v_sh_leistungsart WHERE v_sh_leistungsart.sh_leistungsart_id = {nShLeistungsartId} ";
        }

        /// <summary>
        /// returns sql string for retrieving leistungsklasse abkuerzung for a certain LeistungsartId and SpracheId
        /// </summary>
        public static string GetLeistungsklasseAbkuerzungSelectCommand(int nShLeistungsartId, int nSpracheId)
        {
            // Joins the leistungsart to its klasse text to fetch the abbreviation in the requested
            // language.
            return $@"SELECT v_sh_leistungsklasse_bez.abkuerzung FROM v_sh_leistungsklasse_bez JOIN v_sh_leistungsart ON v_sh_leistungsart.sh_leistungsklasse_id = v_sh_leistungsklasse_bez.sh_leistungsklasse_id WHERE v_sh_leistungsart.sh_leistungsart_id = {nShLeistungsartId} AND v_sh_leistungsklasse_bez.sprache_id = {nSpracheId} ";
        }


        /// <summary>
        /// returns sql string for retrieving all variables with filterregel, aktivregel and datum
        /// </summary>
        public static string GetVariableSelectCommand(int nSpracheId)
        {
            // Left outer joins keep every row of str_variable even without a catalog, text, filter
            // or activity rule, in which case those columns are null. A feldnr with several filter
            // or activity rules produces one row per combination. The language test sits in the
            // join condition, so a missing translation leaves bezeichnung null instead of dropping
            // the variable.
            return $"SELECT v.variablenr " +
                "	  , dk.feldnr " +
                "	  , dk.tabelle " +
                "	  , dk.feld " +
                "	  , dk_bez.bezeichnung " +
                "	  , fr.filterregel " +
                "	  , dbo.ConcatFilterregelParams(v.variablenr) as filterregelparams " +
                "	  , fr.dat as filterdat " +
                "	  , ar.aktivregel " +
                "	  , dbo.ConcatAktivregelParams(v.variablenr) as aktivregelparams " +
                "	  , ar.dat as aktivdat " +
                "	  , v.filterfarbe_anfangszustand " +
                "	FROM str_variable v " +
                "	LEFT OUTER JOIN str_datenkatalog dk " +
                "		ON v.feldnr = dk.feldnr " +
                "	LEFT OUTER JOIN str_datenkatalog_bez dk_bez " +
                "		ON dk_bez.feldnr = dk.feldnr " +
                $"	AND dk_bez.sprache_id = {nSpracheId} " +
                "	LEFT OUTER JOIN str_filterregel fr " +
                "		ON dk.feldnr = fr.feldnr " +
                "	LEFT OUTER JOIN str_aktivregel ar " +
                "		ON dk.feldnr = ar.feldnr " +
                "	ORDER BY v.variablenr ";
        }

        /// <summary>
        /// returns sql string for retrieving all filterfarben
        /// </summary>
        public static string GetFilterfarbenSelectCommand()
        {
            // The inner join lists only variables that have at least one colour entry; a variable
            // can appear once per leistungsfilter_id.
            return $"SELECT v.variablenr " +
                "	  ,ff.leistungsfilter_id " +
                "	  ,ff.filterfarbe " +
                "	FROM str_variable v " +
                "	JOIN str_filterfarbe ff " +
                "		ON v.feldnr = ff.feldnr ";
        }

        /// <summary>
        /// returns sql string for retrieving all tabsprung objects
        /// </summary>
        public static string GetTabsprungSelectCommand(bool bForward)
        {
            // Both branches read str_tabsprung, but the backward branch swaps the two pairs, so
            // column positions 2 and 3 always hold the start of the jump and 4 and 5 its target.
            // Readers can then walk jumps in either direction with the same code.
            if (bForward)
                return $"SELECT leistungsfilter_id " +
                "							, vonVariablenr  " +
                "							, vonSektion" +
                "							, nachVariablenr  	" +
                "							, nachSektion" +
                "					   FROM str_tabsprung ";
            else
                return $"SELECT leistungsfilter_id " +
                "							, nachVariablenr  " +
                "							, nachSektion" +
                "							, vonVariablenr  	" +
                "							, vonSektion" +
                "					   FROM str_tabsprung ";
        }

        /// <summary>
        /// returns sql string for retrieving all sektions to a certain language
        /// </summary>
        public static string GetSektionSelectCommand(int nSpracheId)
        {
            // Putting the language in the ON clause keeps every section even without a translation
            // for that language; its text and help_id are then null.
            return $@"SELECT s.sektion_id 
					  , s_bez.bezeichnung
					  , s_bez.help_id
					FROM str_sektion s
					LEFT OUTER JOIN str_sektion_bez s_bez 
						ON s_bez.sektion_id = s.sektion_id 
					AND s_bez.sprache_id = {nSpracheId} 
					ORDER BY s.sektion_id ";
        }

        /// <summary>
        /// returns sql string for retrieving all labels to a certain language
        /// </summary>
        public static string GetLabelSelectCommand(int nSpracheId)
        {
            // Same left-join pattern as the section query, so labels lacking a translation still
            // appear with a null bezeichnung.
            return $@"SELECT l.label_code
					  , l_bez.bezeichnung 
					FROM str_label l
					LEFT OUTER JOIN str_label_bez l_bez 
						ON l_bez.label_code = l.label_code
					AND l_bez.sprache_id = {nSpracheId} 
					ORDER BY l.label_code ";
        }

        /// <summary>
        /// returns sql string for retrieving all Bezeichnungen of ID tables
        /// </summary>
        public static string GetIDBezeichnungenSelectCommand(string sCodetableName, string sSearch, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            // The language value is rendered with GetSqlString for the factory's database further
            // down, not inserted directly.
            var dbSpracheId = dbValueSpracheId;

            // A leading "v_" is stripped so both the base view and its _bez view can be formed
            // from one stem, e.g. "v_beruf" and "beruf" both give the stem "beruf".
            string sTableName = sCodetableName.StartsWith("v_") == true ? sCodetableName.Substring(2) : sCodetableName;
            // The search term is wrapped in % on both sides before conversion, so it matches
            // anywhere in the text; an empty term becomes "%%" and matches every non-null value.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, $"%{sSearch}%");

            // The stem builds every table and column name, so v_{stem} and v_{stem}_bez must exist
            // with a {stem}_id column and sort_reihenfolge. Ids below -1 are excluded, and
            // inactive rows keep their place but get '>> ' before the text.
            return $@"SELECT v_{sTableName}_bez.{sTableName}_id AS ID, CASE v_{sTableName}.b_aktiv WHEN 1 THEN '' ELSE '>> ' END + v_{sTableName}_bez.bezeichnung As Bezeichnung
								   FROM v_{sTableName}, v_{sTableName}_bez 
								   WHERE v_{sTableName}.{sTableName}_id = v_{sTableName}_bez.{sTableName}_id 
									 AND v_{sTableName}.{sTableName}_id >= -1 
									 AND v_{sTableName}_bez.sprache_id = {dbSpracheId.GetSqlString(dbObjectFactory.Database)}
									 AND (v_{sTableName}.{sTableName}_id LIKE {sSearch} OR v_{sTableName}_bez.bezeichnung LIKE {sSearch}) 
								   ORDER BY sort_reihenfolge";
        }

        /// <summary>
        /// returns sql string for retrieving all Bezeichnungen of ID tables
        /// </summary>
        public static string GetCodeBezeichnungenSelectCommand(string sCodetableName, string sSearch, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory, bool? bAktiv = default, int? nErhebungsJahr = null)
        {
            // Same stem rule as GetIDBezeichnungenSelectCommand: "v_land" and "land" both yield
            // "land".
            string sTableName = sCodetableName.StartsWith("v_") == true ? sCodetableName.Substring(2) : sCodetableName;

            // Two conditions are built: sDatWhere filters the rows, while sBaktivWhere decides
            // which rows are shown without the '>> ' prefix.
            string sDatWhere = string.Empty;
            string sBaktivWhere = string.Empty; ;
            // Without a year, filtering follows the bAktiv argument and marking follows the
            // b_aktiv flag; with a year, both follow the validity dates.
            if (nErhebungsJahr == null)
            {
                // bAktiv becomes 1, 0 or the word null. With true the condition reads "1 is NULL
                // OR v_x.b_aktiv = 1", which keeps active rows only. With false it keeps inactive
                // rows only. With null, "null is NULL" is true, so every row passes.
                sDatWhere = string.Format("{1} is NULL OR v_{0}.b_aktiv = {1}", sTableName, bAktiv.HasValue ? (bAktiv.Value == true ? 1.ToString() : 0.ToString()) : "null");
                // Without a year, only rows with b_aktiv = 1 show without the '>> ' prefix.
                sBaktivWhere = $" v_{sTableName}.b_aktiv = 1 ";
            }
            else
            {
                // With a year, e.g. 2020, a row valid from 2018 with no end date passes, because
                // ISNULL turns the missing end year into 2020.
                sDatWhere = nErhebungsJahr.HasValue ? $" {nErhebungsJahr.Value} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr.Value}) " : " 1 = 1 ";
                // The same date test both filters and marks, so with a year every returned row is
                // in range and shows no prefix.
                sBaktivWhere = sDatWhere;
            }

            // The search is wrapped in % for a contains match against both the alpha_code and the
            // text.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, $"%{sSearch}%");

            // Column aliases come from the resource strings, so callers must read results by those
            // localized names. Results are sorted by text, not by sort_reihenfolge as in the ID
            // variant.
            return $@"SELECT v_{sTableName}.alpha_code AS {Properties.Resources.IDS_COLUMN_CODE}, CASE WHEN {sBaktivWhere} THEN '' ELSE '>> ' END + v_{sTableName}_bez.bezeichnung As {Properties.Resources.IDS_COLUMN_BEZEICHNUNG}
								   FROM v_{sTableName}, v_{sTableName}_bez 
								   WHERE v_{sTableName}.{sTableName}_id = v_{sTableName}_bez.{sTableName}_id 
									 AND v_{sTableName}.{sTableName}_id >= -1 
									 AND v_{sTableName}_bez.sprache_id = {dbValueSpracheId.GetSqlString(dbObjectFactory.Database)}
									 AND (v_{sTableName}.alpha_code LIKE {sSearch} OR v_{sTableName}_bez.bezeichnung LIKE {sSearch}) 
									 AND ({sDatWhere})
								   ORDER BY v_{sTableName}_bez.bezeichnung";
        }

        /// <summary>
        /// returns sql string for retrieving all Bezeichnungen of ID tables and a specific gender
        /// </summary>
        public static string GetIDBezeichnungenSelectCommand(string sCodetableName, CDbValueInt32 dbGeschlechtId, string sSearch, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            // Unlike the two-argument overload, this one also filters on b_aktiv = 1 and a gender
            // id, so inactive rows never appear.
            var dbSpracheId = dbValueSpracheId;

            string sTableName = sCodetableName.StartsWith("v_") == true ? sCodetableName.Substring(2) : sCodetableName;
            // Contains-search on both the id and the text, as in the other ID query.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, $"%{sSearch}%");

            // Because b_aktiv = 1 is already in the WHERE clause, the CASE never adds the '>> '
            // prefix here. Both the language and the gender value are rendered through
            // GetSqlString.
            return $@"SELECT v_{sTableName}_bez.{sTableName}_id AS {Properties.Resources.IDS_COLUMN_ID}, CASE v_{sTableName}.b_aktiv WHEN 1 THEN '' ELSE '>> ' END + v_{sTableName}_bez.bezeichnung As {Properties.Resources.IDS_COLUMN_BEZEICHNUNG}
								   FROM v_{sTableName}, v_{sTableName}_bez 
								   WHERE v_{sTableName}.{sTableName}_id = v_{sTableName}_bez.{sTableName}_id 
									 AND v_{sTableName}.{sTableName}_id >= -1 
                                     AND v_{sTableName}.b_aktiv = 1
									 AND v_{sTableName}_bez.sprache_id = {dbSpracheId.GetSqlString(dbObjectFactory.Database)}
									 AND v_{sTableName}_bez.geschlecht_id = {dbGeschlechtId.GetSqlString(dbObjectFactory.Database)} 
									 AND (v_{sTableName}.{sTableName}_id LIKE {sSearch} OR v_{sTableName}_bez.bezeichnung LIKE {sSearch}) 
								   ORDER BY v_{sTableName}_bez.bezeichnung";
        }

        /// <summary>
        /// returns sql string for searching Plzs
        /// </summary>
        public static string GetPlzSelectCommand(string sSearch, int? nErhebungsJahr, CDbObjectFactory dbObjectFactory)
        {
            // The search term matches anywhere in the place text or the postcode.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, $"%{sSearch}%");
            // Mended: the alias "Ort/Gemeinde/Kanton" is bracketed, unbracketed it is no valid column name.
            // When a year is given, entries outside their validity dates are filtered out by this
            // condition.
            string sDatWhere = nErhebungsJahr.HasValue ? $" AND {nErhebungsJahr.Value} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr.Value}) " : "";
            // Without a year, the CASE uses 1 = 1, so no row gets the '>> ' prefix, and sDatWhere
            // is empty, so every matching postcode is returned. Sorting is by the combined place
            // text alias.
            return $@"SELECT 
									plz AS {Properties.Resources.IDS_COLUMN_PLZ}, 
									CASE WHEN {(nErhebungsJahr.HasValue ? $" {nErhebungsJahr.Value} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr.Value}) " : " 1 = 1 ")} THEN '' ELSE '>> ' END + name_politname_kant as [{Properties.Resources.IDS_COLUMN_ORTGEMEINDEKANTON}],
									plz_id
								  FROM v_plz_neu 
								  WHERE (name_politname_kant like {sSearch} OR plz like {sSearch}) {sDatWhere}
			                      ORDER BY [{Properties.Resources.IDS_COLUMN_ORTGEMEINDEKANTON}]";
        }

        /// <summary>
        /// returns sql string for searching Plzs including Unknown and Other plz/gemeinde
        /// </summary>
        public static string GetPlz2SelectCommand(string sSearch, int? nErhebungsJahr, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            // Same contains-search conversion as GetPlzSelectCommand; the same value is used in
            // both halves of the UNION.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, $"%{sSearch}%");
            // Appended only to the postcode half, so the added answer rows are never filtered by
            // year.
            string sDatWhere = nErhebungsJahr.HasValue ? $" AND {nErhebungsJahr.Value} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr.Value}) " : "";

            // The language applies only to the v_antwort_bez half of the UNION.
            var dbSpracheId = dbValueSpracheId;

            // Mended: the alias "Ort/Gemeinde/Kanton" is bracketed, unbracketed it is no valid column name.
            // The first branch is the postcode search. The UNION adds the localized rows for
            // antwort_id -1 with plz and plz_id both -1, so they can be told apart from real
            // postcodes.
            return $@"SELECT 
									plz AS {Properties.Resources.IDS_COLUMN_PLZ}, 
									CASE WHEN {(nErhebungsJahr.HasValue ? $" {nErhebungsJahr.Value} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr.Value}) " : " 1 = 1 ")} THEN '' ELSE '>> ' END + name_politname_kant as [{Properties.Resources.IDS_COLUMN_ORTGEMEINDEKANTON}],
									plz_id
								   FROM v_plz_neu 
								   WHERE (name_politname_kant like {sSearch} OR plz like {sSearch}) {sDatWhere}
			                       UNION 
								   SELECT -1 AS {Properties.Resources.IDS_COLUMN_PLZ}, bezeichnung AS [{Properties.Resources.IDS_COLUMN_ORTGEMEINDEKANTON}], -1 AS plz_id
								   FROM v_antwort_bez 
								   WHERE (bezeichnung like {sSearch} OR antwort_id like {sSearch}) 
									AND v_antwort_bez.sprache_id = {dbSpracheId.GetSqlString(dbObjectFactory.Database)} 
									AND v_antwort_bez.antwort_id = -1 
								  ORDER BY [{Properties.Resources.IDS_COLUMN_ORTGEMEINDEKANTON}]";
        }


        /// <summary>
        /// returns sql string for retrieving Bezeichnung of municipality
        /// </summary>
        internal static string GetGemeindeBezeichnungSelectCommand(string sPlzId, int? nErhebungsJahr, CDbValueInt32 dbSpracheId, CDbObjectFactory dbObjectFactory)
        {
            // The exact id is compared with plz_id in the first half of the UNION.
            var sValue = CDbHelper.ToSqlString(dbObjectFactory, sPlzId);
            // The same id wrapped in % is matched against the answer text and antwort_id in the
            // second half.
            var sValueLike = CDbHelper.ToSqlString(dbObjectFactory, $"%{sPlzId}%");
            // Without a year, 1 = 1 makes every place text appear without the '>> ' prefix.
            string sDatWhere = nErhebungsJahr.HasValue ? $" {nErhebungsJahr.Value} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr.Value}) " : " 1 = 1 ";

            // The first SELECT names the result column name_politname_kant, which is why ORDER BY
            // can use that name for both halves. UNION also removes duplicate texts.
            return $@"SELECT CASE WHEN {sDatWhere} THEN '' ELSE '>> ' END + name_politname_kant as name_politname_kant
									FROM v_plz_neu 
									WHERE plz_id = {sValue}
                                     UNION 
								   SELECT bezeichnung 
								   FROM v_antwort_bez 
								   WHERE (bezeichnung like {sValueLike} OR antwort_id like {sValueLike}) 
									AND v_antwort_bez.sprache_id = {dbSpracheId.GetSqlString(dbObjectFactory.Database)} 
									AND v_antwort_bez.antwort_id = -1 
								  ORDER BY name_politname_kant";
        }

        /// <summary>
        /// returns sql string for searching gemeinde
        /// </summary>
        public static string GetGemeindeSelectCommand(string sSearch, int? nErhebungsjahr, CDbObjectFactory dbObjectFactory)
        {
            // The term is matched against gemeinde_id, postcode and place text.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, $"%{sSearch}%");

            // Without a year, the condition becomes 1 <> 1, which is always false, so the query
            // returns no rows at all. With a year, only entries valid in that year are listed,
            // sorted by postcode.
            return $@"SELECT 
					gemeinde_id as {Properties.Resources.IDS_COLUMN_ID}, 
					plz as {Properties.Resources.IDS_COLUMN_PLZ}, 
					name_politname_kant as {Properties.Resources.IDS_COLUMN_BEZEICHNUNG}
					FROM v_plz_neu 
					WHERE (gemeinde_id like {sSearch} 
							OR plz like {sSearch}
							OR name_politname_kant like {sSearch}) 					
					AND {(nErhebungsjahr != null ? $" {nErhebungsjahr} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsjahr})" : " 1 <> 1 ")}
					ORDER BY plz";
        }

        /// <summary>
        /// returns sql string for searching gemeinde
        /// </summary>
        public static string GetGemeindeSuchenSelectCommand(int? nActiveYear)
        {
            // Lists every gemeinde valid in the given year; a null year again gives 1 <> 1 and an
            // empty result.
            return $@"SELECT 
					gemeinde_id as {Properties.Resources.IDS_COLUMN_ID}, 
					plz as {Properties.Resources.IDS_COLUMN_PLZ}, 
					name_politname_kant as {Properties.Resources.IDS_COLUMN_BEZEICHNUNG}
					FROM v_plz_neu  
					 WHERE {(nActiveYear != null ? $" {nActiveYear} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nActiveYear})" : " 1 <> 1 ")}
					 ORDER BY plz";
        }

        /// <summary>
        /// returns sql string for searching institutions
        /// </summary>
        public static string GetInstitutionSuchenSelectCommand(int? nActiveYear)
        {
            // No rows are filtered out; the year only decides which institutions get the '>> '
            // prefix, and a null year leaves every name unprefixed. Institutions without a canton
            // show '--'.
            return $@"SELECT sozialleistungstraeger_id as {Properties.Resources.IDS_COLUMN_ID},  
					CASE WHEN {(nActiveYear != null ? $" {nActiveYear} BETWEEN year(sozialleistungstraeger.dat_von) AND ISNULL(year(sozialleistungstraeger.dat_bis), {nActiveYear})" : " 1 = 1 ")} THEN '' ELSE '>> ' END + name1 as {Properties.Resources.IDS_COLUMN_BEZEICHNUNG}, 
					COALESCE(v_kanton.autokennzeichen, '--') as {Properties.Resources.IDS_COLUMN_KANTON} 
					FROM sozialleistungstraeger 
					LEFT JOIN v_kanton ON sozialleistungstraeger.kanton_id = v_kanton.kanton_id
					--WHERE b_aktiv = 1 
					ORDER BY sozialleistungstraeger_id";
        }

        /// <summary>
        /// returns sql string for searching institutions
        /// </summary>
        public static string GetInstitutionSelectCommand(string sSearch, CDbObjectFactory dbObjectFactory, int? nActiveYear)
        {
            // The contains-search covers the id, name1 and the canton plate, including the '--'
            // placeholder.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, $"%{sSearch}%");

            // The same '>> ' marking and '--' canton fallback as
            // GetInstitutionSuchenSelectCommand, with the search filter added.
            return $@"SELECT sozialleistungstraeger_id as {Properties.Resources.IDS_COLUMN_ID}, 
					  CASE WHEN {(nActiveYear != null ? $" {nActiveYear} BETWEEN year(sozialleistungstraeger.dat_von) AND ISNULL(year(sozialleistungstraeger.dat_bis), {nActiveYear})" : " 1 = 1 ")} THEN '' ELSE '>> ' END + name1 as {Properties.Resources.IDS_COLUMN_BEZEICHNUNG}, 
					  COALESCE(v_kanton.autokennzeichen, '--') as {Properties.Resources.IDS_COLUMN_KANTON} 
					  FROM sozialleistungstraeger 
					  LEFT JOIN v_kanton ON sozialleistungstraeger.kanton_id = v_kanton.kanton_id
					  WHERE (sozialleistungstraeger_id like {sSearch} 
							OR name1 like {sSearch} 
							OR COALESCE(v_kanton.autokennzeichen, '--') like {sSearch}) 
					  --AND b_aktiv = 1 
					  ORDER BY sozialleistungstraeger_id";
        }

        /// <summary>
        /// returns sql string for searching institutions with zustaendigkeiten
        /// </summary>
        public static string GetInstutitionZustaendigkeitSelectCommand(string sSearch, CDbObjectFactory dbObjectFactory, int? nActiveYear)
        {
            // The left join to sh_zustaendigkeit with "sz.sozialleistungstraeger_id IS NULL" keeps
            // only institutions that have no entry there yet. A null year gives 1 <> 1, so nothing
            // is returned. DISTINCT folds the many rows per institution from v_sh_zustaendigkeit
            // into one.
            string sSql = $@"SELECT DISTINCT 
									s.sozialleistungstraeger_id as {Properties.Resources.IDS_COLUMN_ID}, 
									s.name1 as {Properties.Resources.IDS_COLUMN_BEZEICHNUNG}, 
									COALESCE(k.autokennzeichen, '--') as {Properties.Resources.IDS_COLUMN_KANTON} 
									FROM v_sh_zustaendigkeit z 
									JOIN sozialleistungstraeger s ON z.sozialleistungstraeger_id = s.sozialleistungstraeger_id 
									LEFT OUTER JOIN sh_zustaendigkeit sz ON z.sozialleistungstraeger_id = sz.sozialleistungstraeger_id 
									LEFT JOIN v_kanton k ON s.kanton_id = k.kanton_id
									WHERE {(nActiveYear != null ? $" {nActiveYear} BETWEEN year(s.dat_von) AND ISNULL(year(s.dat_bis), {nActiveYear})" : " 1 <> 1")}
									AND sz.sozialleistungstraeger_id IS NULL";
            // An empty search skips the LIKE clause and lists every institution that matches the
            // base condition.
            if (sSearch != string.Empty)
            {
                // The term is converted only when it is used, and wrapped in % for a contains
                // match.
                sSearch = CDbHelper.ToSqlString(dbObjectFactory, $"%{sSearch}%");

                // The clause is added with AND after the base WHERE, so it narrows the result and
                // does not widen it.
                sSql += $@" AND (s.sozialleistungstraeger_id like {sSearch} 
										OR s.name1 like {sSearch} 
										OR COALESCE(k.autokennzeichen, '--') like {sSearch}) ";
            }
            // ORDER BY must be appended last, after the optional search clause; appending it
            // earlier would put the AND clause after ORDER BY.
            sSql += " ORDER BY s.sozialleistungstraeger_id";


            return sSql;
        }


        /// <summary>
        /// returns sql string for retrieving if an entry exists in sh_zustaendigkeit
        /// </summary>
        public static string GetShZustaendigkeitCount(int nSozialleistungstraeger_id, int nGemeinde_id)
        {
            // Counts rows for one institution and gemeinde pair; 0 means no assignment, and above
            // 1 means duplicate rows.
            return $" SELECT count(*) FROM sh_zustaendigkeit WHERE sozialleistungstraeger_id = {nSozialleistungstraeger_id} AND gemeinde_id = {nGemeinde_id}";
        }

        /// <summary>
        /// returns sql string for searching land bez
        /// </summary>
        public static string GetLandBezSelectCommand(string sSearch, int nSpracheId, int? nErhebungsJahr, CDbObjectFactory dbObjectFactory)
        {
            // The code is compared with alpha_code for equality, without % wrapping, so there is
            // no contains match.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, sSearch);

            // A null year gives 1 <> 1 inside the CASE, so every name gets '>> '. With a year,
            // only names out of range are prefixed. Rows are never filtered by date here.
            return $@"SELECT 
					  CASE WHEN {(nErhebungsJahr != null ? $" {nErhebungsJahr} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr}) " : " 1 <> 1 ")} THEN bezeichnung ELSE '>> ' + bezeichnung END bezeichnung 
					  FROM v_land_bez
					  INNER JOIN v_land ON (v_land.land_id = v_land_bez.land_id) 
					  WHERE (alpha_code = {sSearch})
                      AND sprache_id = {nSpracheId}";
        }

        /// <summary>
        /// returns sql string for retrieving land bez
        /// </summary>
        public static string GetLandBezSelectCommand(int nLandId, int nSpracheId, int? nErhebungsJahr)
        {
            // Unlike the code overload, the year filters rows, and a null year gives 1 <> 1 and no
            // result.
            return $@"SELECT 
									bezeichnung 
								  FROM v_land_bez
								  INNER JOIN v_land ON (v_land.land_id = v_land_bez.land_id) 
								  WHERE (v_land.land_id = {nLandId})
			                      AND {(nErhebungsJahr != null ? $" {nErhebungsJahr} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr}) " : " 1 <> 1 ")} and sprache_id = {nSpracheId}";
        }

        /// <summary>
        /// returns sql string for retrieving land bez from BfsNr
        /// </summary>
        public static string GetLandBezFromBfsNrSelectCommand(int nBfsNr, int nSpracheId, int? nErhebungsJahr)
        {
            // Looks up the country by bfs_nr instead of land_id, with the same year filter and the
            // same empty result for a null year.
            return $@"SELECT 
									bezeichnung 
								  FROM v_land_bez
								  INNER JOIN v_land ON (v_land.land_id = v_land_bez.land_id) 
								  WHERE (bfs_nr = {nBfsNr})
			                      AND {(nErhebungsJahr != null ? $" {nErhebungsJahr} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr}) " : " 1 <> 1 ")} AND sprache_id = {nSpracheId}";
        }

        /// <summary>
        /// returns sql string for retrieving LandId from BfsNr
        /// </summary>
        public static string GetLandIdFromBfsNrSelectCommand(int nBfsNr, int? nErhebungsJahr)
        {
            // Returns land_id for a bfs_nr valid in the given year; a null year yields no row.
            return $@"SELECT 
									land_id 
								  FROM v_land
								  WHERE (bfs_nr = {nBfsNr})
			                      AND {(nErhebungsJahr != null ? $" {nErhebungsJahr} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr}) " : " 1 <> 1 ")} ";
        }

        /// <summary>
        /// returns sql string for retrieving BfsNr from LandId
        /// </summary>
        public static string GetBfsNrFromLandIdSelectCommand(int nLandId, int? nErhebungsJahr)
        {
            // The reverse of the bfs_nr lookup; a country may only be found for the years its
            // validity dates cover.
            return $@"SELECT 
									bfs_nr 
								  FROM v_land
								  WHERE (land_id = {nLandId})
			                      AND {(nErhebungsJahr != null ? $" {nErhebungsJahr} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr}) " : " 1 <> 1 ")} ";
        }

        /// <summary>
        /// returns sql string for searching kanton_land bez
        /// </summary>
        public static string GetKantonLandBezSelectCommand(string sSearch, int nSpracheId, int? nErhebungsJahr, CDbObjectFactory dbObjectFactory)
        {
            // Equality match on alpha_code, as in GetLandBezSelectCommand.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, sSearch);

            // Here a null year gives 1 = 1 in both the CASE and the WHERE, so all rows for the
            // code come back without a prefix. With a year, rows out of range are filtered out, so
            // the CASE never adds '>> '.
            return $@"SELECT 
									  CASE WHEN {(nErhebungsJahr != null ? $" {nErhebungsJahr} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr}) " : "1 = 1")} THEN bezeichnung ELSE '>> ' + bezeichnung END bezeichnung 
									  FROM v_kanton_land_bez
									  INNER JOIN v_kanton_land ON (v_kanton_land.kanton_land_id = v_kanton_land_bez.kanton_land_id) 
									  WHERE (alpha_code = {sSearch})
			                          AND {(nErhebungsJahr != null ? $" {nErhebungsJahr} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nErhebungsJahr}) " : "1 = 1")} and sprache_id = {nSpracheId}";
        }

        /// <summary>
        /// returns sql string for searching beruf bez
        /// </summary>
        public static string GetBerufBezSelectCommand(string sSearch, int nSpracheId, int nGeschlechtId, CDbObjectFactory dbObjectFactory)
        {
            // The converted value is compared with v_beruf.beruf_id in the query below.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, sSearch);

            // Returns the job title for one language and gender; inactive jobs are still returned,
            // with '>> ' before the text.
            return $@"SELECT 
									CASE WHEN v_beruf.b_aktiv = 1 THEN bezeichnung ELSE '>> ' + bezeichnung END
								  FROM v_beruf_bez
								  INNER JOIN v_beruf ON (v_beruf.beruf_id = v_beruf_bez.beruf_id) 
								  WHERE (v_beruf.beruf_id = {sSearch})
			                      AND sprache_id = {nSpracheId} AND geschlecht_id = {nGeschlechtId}";
        }

        /// <summary>
        /// returns sql string for retrieving help text
        /// </summary>
        internal static string GetHelpTextSelectCommand(CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory, string sFeldNr, int nLeistungsfilterId)
        {
            // The field number is converted before use because the template supplies no quotes
            // around it.
            sFeldNr = CDbHelper.ToSqlString(dbObjectFactory, sFeldNr);

            // A filter-specific help row is looked up under help_id * 100 + filter id: with
            // help_id 42 and filter 3, the query seeks 4203 and derives leistungsfilter_id as 4203
            // - 4200 = 3. If no such row exists, leistungsfilter_id is null and ISNULL falls back
            // to the general help row 42.
            return $@"SELECT dk.[feldNr]
								  ,ht2.help_id - dk.help_id * 100 as leistungsfilter_id
								  ,ISNULL(ht2.help_id, dk.help_id) AS help_id
								  ,ISNULL(ht2.bezeichnung, ht1.bezeichnung) AS bezeichnung
								  ,ISNULL(ht2.help_text, ht1.help_text) AS help_text
								  FROM str_datenkatalog  dk
								  LEFT OUTER JOIN str_help_text ht1 on ht1.help_id = dk.help_id AND ht1.sprache_id = {dbValueSpracheId.GetSqlString(dbObjectFactory.Database)}
								  LEFT OUTER JOIN str_help_text ht2 on ht2.help_id = dk.help_id * 100 + {nLeistungsfilterId} AND ht2.sprache_id = {dbValueSpracheId.GetSqlString(dbObjectFactory.Database)}
								  WHERE dk.feldNr = {sFeldNr} 
								  ORDER BY feldNr, leistungsfilter_id";

        }

        /// <summary>
        /// returns sql string for retrieving help text
        /// </summary>
        internal static string GetHelpTextSelectCommand(CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory, int nHelpId, int? nLeistungsfilterId)
        {
            // Same fallback scheme, starting from a help id: help 5 with filter 2 seeks 502, else
            // uses row 5. A null filter id is replaced by -9999 in the join expression. The WHERE
            // clause requires the general row in the chosen language, so without it nothing is
            // returned.
            return $@"SELECT ht1.help_id
								  ,ht2.help_id - ht1.help_id * 100 as leistungsfilter_id
								  ,ISNULL(ht2.help_id, ht1.help_id) AS help_id
								  ,ISNULL(ht2.bezeichnung, ht1.bezeichnung) AS bezeichnung
								  ,ISNULL(ht2.help_text, ht1.help_text) AS help_text
								  FROM str_help_text ht1
								  LEFT OUTER JOIN str_help_text ht2 on ht2.help_id = ht1.help_id * 100 + {(nLeistungsfilterId ?? -9999)} AND ht2.sprache_id = {dbValueSpracheId.GetSqlString(dbObjectFactory.Database)}
								  WHERE ht1.help_id = {nHelpId} AND ht1.sprache_id = {dbValueSpracheId.GetSqlString(dbObjectFactory.Database)}
								  ORDER BY ht1.help_id, leistungsfilter_id";
        }

        /// <summary>
        /// returns sql string to insert in sh_zustaendigkeit
        /// </summary>
        public static string GetInsertShZustaendigkeit(int nSozialleistungstraegerId, int nJahr)
        {
            // Copies every row of vw_AktiveZustaendigkeiten for the institution into
            // sh_zustaendigkeit with GETDATE() as the insert date. Pairs already present are
            // inserted again.
            return $@"INSERT INTO sh_zustaendigkeit (gemeinde_id, 
									sozialleistungstraeger_id,
									ins_dat) 
								  SELECT gemeinde_id, 
								  sozialleistungstraeger_id,
								  GETDATE()
								  FROM vw_AktiveZustaendigkeiten 
								  WHERE vw_AktiveZustaendigkeiten.sozialleistungstraeger_id = {nSozialleistungstraegerId}";
        }

        /// <summary>
        /// returns sql string to insert in sh_zustaendigkeit
        /// </summary>
        public static string GetInsertShZustaendigkeitForEP(int nSozialleistungstraegerId, int nJahr)
        {
            // Unlike GetInsertShZustaendigkeit, this limits rows to gemeinden with status 'A' and
            // to assignments valid in nJahr. Missing dates count as open ends: for 2024, dat_von
            // null and dat_bis 2025 gives "2024 BETWEEN 2024 AND 2025", which is true. NOT EXISTS
            // skips pairs already stored, and DISTINCT avoids inserting the same pair twice from
            // one run.
            return $@"INSERT INTO sh_zustaendigkeit (gemeinde_id, 
									sozialleistungstraeger_id,
									ins_dat) 
								  SELECT DISTINCT z.gemeinde_id, 
								  z.sozialleistungstraeger_id,
								  GETDATE()
								  FROM dbo.v_sh_zustaendigkeit AS z INNER JOIN
  								  dbo.v_gemeinde AS g ON z.gemeinde_id = g.gemeinde_id INNER JOIN
								  dbo.sozialleistungstraeger AS s ON z.sozialleistungstraeger_id = s.sozialleistungstraeger_id
								  WHERE(g.gmf_status_id = 'A') AND s.sozialleistungstraeger_id = {nSozialleistungstraegerId}
								  AND {nJahr} BETWEEN ISNULL(year(z.dat_von), {nJahr}) AND ISNULL(year(z.dat_bis), {nJahr})
								  AND NOT EXISTS ( SELECT gemeinde_id, sozialleistungstraeger_id FROM sh_zustaendigkeit 
								  WHERE gemeinde_id = z.gemeinde_id AND sozialleistungstraeger_id = z.sozialleistungstraeger_id)";
        }

        /// <summary>
        /// returns sql string for retrieving aktive zustaendigkeiten count
        /// </summary>
        public static string GetAktiveZustaendigkeitenCount(int nSozialleistungstraegerId, int? nActiveYear)
        {
            // A null year gives 1 != 1, so the count is 0.
            return $@"SELECT COUNT(*)
								  FROM vw_AktiveZustaendigkeiten 
								  WHERE vw_AktiveZustaendigkeiten.sozialleistungstraeger_id = {nSozialleistungstraegerId} AND {(nActiveYear != null ? $" {nActiveYear.Value} BETWEEN year(dat_von) AND ISNULL(year(dat_bis), {nActiveYear.Value}) " : " 1 != 1 ")}";
        }

        /// <summary>
        /// returns sql string for retrieving GemeindeCount
        /// </summary>
        public static string GetAktiveGemeindeCount(int nSozialleistungstraegerId, int nJahr)
        {
            // Returns the matching rows, with the institution's dates, rather than a COUNT(*), so
            // the count is the number of rows. Validity is checked on the institution's dates
            // here, not on those of the assignment.
            return $@"SELECT z.gemeinde_id, z.sozialleistungstraeger_id, s.dat_von, s.dat_bis
					FROM dbo.v_sh_zustaendigkeit AS z INNER JOIN
  					dbo.v_gemeinde AS g ON z.gemeinde_id = g.gemeinde_id INNER JOIN
					dbo.sozialleistungstraeger AS s ON z.sozialleistungstraeger_id = s.sozialleistungstraeger_id
					WHERE(g.gmf_status_id = 'A') AND s.sozialleistungstraeger_id = {nSozialleistungstraegerId}
					AND {nJahr} BETWEEN ISNULL(year(s.dat_von), {nJahr}) AND ISNULL(year(s.dat_bis), {nJahr})";
        }


        /// <summary>
        /// returns sql string to delete from sh_zustaendigkeit
        /// </summary>
        public static string GetDeleteShZustaendigkeit(int nSozialleistungstraegerId)
        {
            // Removes every assignment of the institution in one statement, including rows created
            // by either insert method.
            return $@"DELETE sh_zustaendigkeit
									WHERE sozialleistungstraeger_id = {nSozialleistungstraegerId}";
        }

        /// <summary>
        /// retakes the sql for selecting all HH plausi dossiers
        /// </summary>
        public static string GetPlausiDossiersSelectCommand(int nErhebungsjahr, int nSozialleistungstraegerId)
        {
            // Keeps version 0 dossiers of the survey year that have at least one address. A
            // dossier passes when b_bezug_stichtag is null or not 2, or when it is 2 and the last
            // payment is null or on or after 1 July of the previous year. For 2024, the cutoff is
            // '01.07.2023', read with CONVERT style 104, which is dd.mm.yyyy.
            string sSql = $@"SELECT DISTINCT d.sh_dossier_id, d.version, d.dossiernummer FROM sh_dossier_adresse da JOIN sh_dossier d ON da.sh_dossier_id = d.sh_dossier_id AND da.version = d.version WHERE d.version = 0 
									 AND d.sh_dossier_id IN 
									(SELECT sh_dossier_id FROM sh_dossier
									WHERE ((b_bezug_stichtag IS NULL) 
											OR 
											(b_bezug_stichtag <> 2) 
										   OR (b_bezug_stichtag = 2 AND (dat_letzte_zahlung IS NULL OR dat_letzte_zahlung >= CONVERT(DATETIME, '01.07.{nErhebungsjahr - 1}', 104)))
										  )
								AND jahr = {nErhebungsjahr}
								AND version = 0 ";
            // -1 means no institution filter; any other value adds one inside the still open IN
            // subquery.
            if (nSozialleistungstraegerId != -1)
            {
                // Must be added before the closing parenthesis, so the filter applies to the
                // subquery's sh_dossier rows.
                sSql += $@"   AND sozialleistungstraeger_id = {nSozialleistungstraegerId}";
            }

            // Closes the IN subquery opened in the first part and then sorts; this must come after
            // the optional filter.
            sSql += "  ) ORDER BY d.sh_dossier_id ASC";

            return sSql;
        }

        /// <summary>
        /// Selects dossiers whose version equals their year and whose first payment fell in that
        /// year. Each must have a group-1 address, an antragsteller row and a leistungsart, and is
        /// returned with its leistungsfilter. A value of -1 for the institution id leaves out the
        /// institution filter.
        /// </summary>
        public static string GetDossiersAnfangszustandForExportSelectCommand(int nYear, int nSozialleistungstraegerId)
        {
            // The inner joins drop dossiers lacking any of the joined rows. Multiple group-1
            // addresses or antragsteller rows for one dossier version repeat that dossier in the
            // result.
            return $@"SELECT d.sh_dossier_id, vla.sh_leistungsfilter_id, d.version 
                             FROM   sh_dossier d 
                                    INNER JOIN sh_dossier_adresse da 
                                            ON da.sh_dossier_id = d.sh_dossier_id 
                                               AND da.version = d.version 
                                    INNER JOIN adresse a 
                                            ON a.adresse_id = da.adresse_id 
                                               AND a.adressgruppe_id = 1 
                                    INNER JOIN antragsteller an 
                                            ON an.sh_dossier_id = d.sh_dossier_id 
                                               AND an.version = d.version 
                                    INNER JOIN v_sh_leistungsart vla 
                                            ON vla.sh_leistungsart_id = d.sh_leistungsart_id 
                             WHERE  ( d.version = d.jahr ) 
                                    AND ( Datepart(yyyy, dat_erste_auszahlung) = d.jahr ) 
                                    AND ( d.jahr = {nYear} ) 
                                    {(nSozialleistungstraegerId != -1 ? $" AND d.sozialleistungstraeger_id = {nSozialleistungstraegerId}" : string.Empty)} 
                             ORDER  BY d.sh_dossier_id ASC ";
        }

        /// <summary>
        /// Selects dossiers of version "13" followed by the year, e.g. 2024 gives version 132024.
        /// They need the same joined rows as the Anfangszustand export and pass the same payment
        /// cutoff on 1 July of the previous year.
        /// </summary>
        public static string GetDossiersStichtagForExportSelectCommand(int nYear, int nSozialleistungstraegerId)
        {
            // The four tests are joined by OR, so a dossier passes if any one holds; a null last
            // payment date alone is enough. As in the other export, -1 means all institutions.
            return $@"SELECT d.sh_dossier_id, vla.sh_leistungsfilter_id, d.version 
                               FROM   sh_dossier d 
                                      INNER JOIN sh_dossier_adresse da 
                                              ON da.sh_dossier_id = d.sh_dossier_id 
                                                 AND da.version = d.version 
                                      INNER JOIN adresse a 
                                              ON a.adresse_id = da.adresse_id 
                                                 AND a.adressgruppe_id = 1 
                                      INNER JOIN antragsteller an 
                                              ON an.sh_dossier_id = d.sh_dossier_id 
                                                 AND an.version = d.version 
                                      INNER JOIN v_sh_leistungsart vla 
                                              ON vla.sh_leistungsart_id = d.sh_leistungsart_id 
                               WHERE  ( ( d.b_bezug_stichtag IS NULL ) 
                                          OR ( d.b_bezug_stichtag <> 2 ) 
                                          OR ( dat_letzte_zahlung IS NULL ) 
                                          OR ( dat_letzte_zahlung >= 
                                             CONVERT(DATETIME, '01.07.{nYear - 1}', 104) ) ) 
                                      AND d.version = 13{nYear} {(nSozialleistungstraegerId != -1 ? $" AND d.sozialleistungstraeger_id = {nSozialleistungstraegerId}" : string.Empty)} 
                               ORDER  BY d.sh_dossier_id ASC ";
        }

        /// <summary>
        /// Get SQL command for deleting before import for every dossier
        /// </summary>
        public static string GetDeleteShDossierPlausiPlausexStatement(int nShDossierId, int nVersion)
        {
            // Removes the external plausibility results of one dossier version, so an import can
            // write them fresh.
            return $"DELETE sh_dossier_plausi_plausex WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion}";
        }

        /// <summary>
        /// Get SQL command for deleting before import for every board
        /// </summary>
        public static string GetDeleteShDossierPlausiByBoardId(int nBoardId)
        {
            // Removes every external plausibility result tied to one board, whatever the dossier.
            return $"DELETE sh_dossier_plausi_plausex WHERE board_id = {nBoardId} ";
        }

        /// <summary>
        /// Get SQL command for selecting all zusatzfelder
        /// </summary>
        public static string GetZusatzfelderSelectCommand()
        {
            // Returns every additional field with its type and label, unfiltered.
            return $" SELECT zusatzfeld_id, zusatzfeldtyp_id, bezeichnung FROM zusatzfeld ";
        }

        /// <summary>
        /// Get SQL command for selecting all zusatzfelder
        /// </summary>
        public static string GetZusatzfelderForJuraSelectCommand()
        {
            // Same as GetZusatzfelderSelectCommand, but leaves out the four listed ids.
            return $" SELECT zusatzfeld_id, zusatzfeldtyp_id, bezeichnung FROM zusatzfeld WHERE zusatzfeld_id NOT IN (109,110,111,112)";
        }

        /// <summary>
        /// Derives each dossier's canton from its institution id by integer division, e.g. 190123 /
        /// 10000 gives 19 when the column is an integer type. It then counts how often each active
        /// Fachstelle email occurs across all dossiers and returns the most frequent one. Ties are
        /// broken by the database, and with no dossiers there is no row.
        /// </summary>
        internal static string GetEmailFachstelleSelectCommand()
        {
            string sql = $@"SELECT TOP 1 f.email FROM sh_dossier INNER JOIN v_kanton k ON k.kanton_id = sozialleistungstraeger_id/10000 INNER JOIN v_fachstelle_kanton fk ON k.kanton_id = fk.kanton_id INNER JOIN v_fachstelle f ON f.fachstellen_id = fk.fachstellen_id AND f.b_aktiv = 1 GROUP BY f.email ORDER BY COUNT(f.email) DESC ";

            return sql;
        }

        /// <summary>
        /// admin/gemeinde/infrastructure
        /// </summary>
        internal static string GetSqlVersionSelectCommand()
        {
            // Both values come from SQL Server itself: @@version gives the server's version text
            // and SERVERPROPERTY('servername') gives its name.
            return "SELECT @@version AS version, ServerProperty('servername') AS servername";
        }


        /// <summary>
        /// Each text value of infrastructure passes through CDbHelper.ToSqlString, while BenutzerId
        /// and SozialleistungstraegerId go in as plain numbers. The hashcode column receives
        /// whatever infrastructure.GetHashCode() returns, which is what
        /// FindLoginDataCommandByHashCode later matches.
        /// </summary>
        internal static string GetLoginDataInsertCommand(CDbObjectFactory dbObjectFactory, Infrastructure infrastructure)
        {
            // The column list and VALUES list must stay in the same order, 19 entries each;
            // login_dat is set by the server through GETDATE().
            return $"INSERT INTO login (user_id, computer, windows_user, sqlserver_name, " +
                    "client_os, server_os, sqlserver_version, ffs_version, pgm_version, " +
                    "db_version, login_dat, sozialleistungstraeger_id, " +
                    "sedex_async_home, sedex_async_inbox, sedex_async_outbox, sedex_async_receipt, sedex_sync_urlbase," +
                    "adapter_version, hashcode)" +
                    "	VALUES (" +
                    $"	{infrastructure.BenutzerId}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.ComputerName)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.WindowsUser)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.SqlServerName)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.ClientOS)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.ServerOS)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.SqlServerVersion)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.FFSVersion)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.ProgramVersion)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.DatabaseVersion)}," +
                    $"	GETDATE(), " +
                    $"	{infrastructure.SozialleistungstraegerId}, " +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.SedexAsyncHome)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.SedexAsyncInbox)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.SedexAsyncOutbox)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.SedexAsyncReceipt)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.SedexSyncBaseUrl)}," +
                    $"	{CDbHelper.ToSqlString(dbObjectFactory, infrastructure.SedexAdapterVersion)}," +
                    $"	{infrastructure.GetHashCode()})";
        }

        /// <summary>
        /// Counts earlier logins with the same server, operating system, version and institution
        /// values; the user, computer and sedex fields are not compared.
        /// </summary>
        internal static string FindLoginDataCommand(CDbObjectFactory dbObjectFactory, string sSqlServerName, string sClientOS, string sServerOS, string sSqlServerVersion, string sFfsVersion, string sPgmVersion, string sDbVersion, int nSozialleistungstraegerId)
        {
            // Every text argument is converted before being placed in the statement below, since
            // the template adds no quotes itself.
            sSqlServerName = CDbHelper.ToSqlString(dbObjectFactory, sSqlServerName);
            sClientOS = CDbHelper.ToSqlString(dbObjectFactory, sClientOS);
            sServerOS = CDbHelper.ToSqlString(dbObjectFactory, sServerOS);
            sSqlServerVersion = CDbHelper.ToSqlString(dbObjectFactory, sSqlServerVersion);
            sFfsVersion = CDbHelper.ToSqlString(dbObjectFactory, sFfsVersion);
            sPgmVersion = CDbHelper.ToSqlString(dbObjectFactory, sPgmVersion);
            sDbVersion = CDbHelper.ToSqlString(dbObjectFactory, sDbVersion);

            // Plain concatenation and interpolation are mixed, but both insert the already
            // converted literals unchanged.
            return "SELECT COUNT(*) FROM login WHERE sqlserver_name = " + sSqlServerName + " AND client_os = " + sClientOS + " AND server_os = " + sServerOS + " AND sqlserver_version = " + sSqlServerVersion + " AND ffs_version = " + sFfsVersion + " AND " +
                    $"pgm_version = {sPgmVersion} AND db_version = {sDbVersion} AND sozialleistungstraeger_id = {nSozialleistungstraegerId} ";



        }

        /// <summary>
        /// The int is compared with the hashcode column written by GetLoginDataInsertCommand.
        /// </summary>
        internal static string FindLoginDataCommandByHashCode(int nHashCode)
        {

            // Returns 0 when no login with that hash exists.
            return $"SELECT COUNT(*) FROM login WHERE hashcode = {nHashCode}";
        }

        /// <summary>
        /// returns sql string for retrieving GED-URL
        /// </summary>
        public static string GetGEDURLSelectStatement()
        {
            // Returns every row of GED_URL; picking one row is up to the caller.
            return " SELECT GED_URL From GED_URL ";
        }

        /// <summary>
        /// returns sql string for validating versicherungsnummer
        /// </summary>
        public static string GetVersicherungsnummerValidateCommand(CDbObjectFactory dbObjectFactory, string sVersicherungsnummer)
        {
            // The number is converted to a literal and passed to the database function
            // dbo.fc_test_versichertennummer, whose scalar result is the query's single value.
            sVersicherungsnummer = CDbHelper.ToSqlString(dbObjectFactory, sVersicherungsnummer);
            return $"SELECT dbo.fc_test_versichertennummer({sVersicherungsnummer})";
        }

    
        /// <summary>
        /// GetDossiersForForumlarDesigner
        /// </summary>
        public static string GetDossiersForForumlarDesigner(string sSearch, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            // One contains-pattern is matched against the dossier id, names, gemeinde name and
            // dossier number.
            sSearch = CDbHelper.ToSqlString(dbObjectFactory, $"%{sSearch}%");
            // The inner joins list only dossiers that have an address and a matching
            // neubezuegerrecord row in the language, one row per address. Gemeinde and
            // leistungsart texts are left-joined, so they may be null. The OR chain sits directly
            // in WHERE without an outer filter, so any single match includes the dossier.
            return $@"SELECT sh_dossier.sh_dossier_id AS {Properties.Resources.IDS_COLUMN_ID}, sh_dossier.version AS {Properties.Resources.IDS_COLUMN_VERSION}, sh_dossier.dossiernummer as {Properties.Resources.IDS_COLUMN_DOSSIERNUMMER}, sh_dossier.jahr AS {Properties.Resources.IDS_COLUMN_JAHR}, adresse.nachname as {Properties.Resources.IDS_COLUMN_NACHNAME}, adresse.vorname AS {Properties.Resources.IDS_COLUMN_VORNAME}, v_gemeinde.name AS {Properties.Resources.IDS_COLUMN_GEMEINDE}, v_sh_leistungsart_bez.bezeichnung AS {Properties.Resources.IDS_COLUMN_LEISTUNGSART}, v_neubezuegerrecord_bez.bezeichnung AS {Properties.Resources.IDS_COLUMN_NEUBEZUEGLER}, sh_dossier.sozialleistungstraeger_id AS {Properties.Resources.IDS_COLUMN_DIENSTNUMMER}
					FROM sh_dossier
					INNER JOIN sh_dossier_adresse ON sh_dossier_adresse.sh_dossier_id = sh_dossier.sh_dossier_id AND sh_dossier_adresse.version = sh_dossier.version
					INNER JOIN adresse ON adresse.adresse_id = sh_dossier_adresse.adresse_id
					LEFT OUTER JOIN v_gemeinde ON v_gemeinde.gemeinde_id = sh_dossier.gemeinde_id
					LEFT OUTER JOIN v_sh_leistungsart_bez ON v_sh_leistungsart_bez.sh_leistungsart_id = sh_dossier.sh_leistungsart_id AND v_sh_leistungsart_bez.sprache_id = {dbValueSpracheId.GetSqlString(dbObjectFactory.Database)}
					INNER JOIN v_neubezuegerrecord_bez ON v_neubezuegerrecord_bez.neubezuegerrecord_id = sh_dossier.b_neubezuegerrecord AND v_neubezuegerrecord_bez.sprache_id = {dbValueSpracheId.GetSqlString(dbObjectFactory.Database)}
					LEFT OUTER JOIN benutzer ON benutzer.benutzer_nr = sh_dossier.mut_usr
					LEFT OUTER JOIN record_locking ON record_locking.id1 = sh_dossier.sh_dossier_id AND record_locking.id2 = sh_dossier.version
					WHERE sh_dossier.sh_dossier_id LIKE {sSearch} 
					OR adresse.nachname LIKE {sSearch} 
					OR adresse.vorname LIKE {sSearch} 
					OR v_gemeinde.name LIKE {sSearch} 
					OR sh_dossier.dossiernummer LIKE {sSearch}";

        }


        /// <summary>
        /// returns the sql for retrieving the latest plausi source
        /// </summary>
        public static string GetLatestPlausiSourceSelectCommand(int nShDossierId, int nVersion)
        {
            // Gathers timestamps from three sources for one dossier version: the plausi table as
            // source 1, board exports and the external plausi table as source 2. The newest
            // timestamp wins; the column name ins_dat comes from the first SELECT of the UNION. No
            // entries give no row.
            return $@"SELECT TOP 1 source FROM 
									(
									SELECT ins_dat, sh_dossier_id, version, 1 AS source FROM sh_dossier_plausi 
									UNION 
									SELECT export_date_time, board_sh_dossier.sh_dossier_id, board_sh_dossier.version, 2 AS source FROM board
										JOIN board_sh_dossier ON board.board_id = board_sh_dossier.board_id 
									UNION
									SELECT ins_dat, sh_dossier_id, version, 2 AS source FROM sh_dossier_plausi_plausex 
									)
									AS x
									WHERE x.sh_dossier_id = {nShDossierId} AND x.version = {nVersion}
								ORDER BY x.ins_dat DESC";
        }

        /// <summary>
        /// Returns the sedex option texts in one language, ordered by the base view's
        /// sort_reihenfolge instead of by text.
        /// </summary>
        public static string GetSedexOptionBezString(int nLanguageId)
        {
            // The join to v_sedex_option exists to supply sort_reihenfolge; options without a base
            // row are dropped.
            return $@"SELECT 
				v_sedex_option_bez.sedex_option_id, 
				v_sedex_option_bez.bezeichnung
			FROM 
				v_sedex_option_bez
				JOIN v_sedex_option ON v_sedex_option.sedex_option_id = v_sedex_option_bez.sedex_option_id
			WHERE
				v_sedex_option_bez.sprache_id = {nLanguageId}
			ORDER BY 
				v_sedex_option.sort_reihenfolge ";
        }

        /// <summary>
        /// Returns the sedex step texts for one step type and language, in the base view's sort
        /// order.
        /// </summary>
        public static string GetSedexStepsBezString(int nLanguageId, int nStepTypId)
        {
            // The join matches both step id and step type, so an id reused across types is not
            // mixed up.
            return $@"SELECT 
				v_sedex_step_bez.sedex_step_id, 
				v_sedex_step_bez.beschreibung
			FROM 
				v_sedex_step_bez
				JOIN v_sedex_step ON v_sedex_step.sedex_step_id = v_sedex_step_bez.sedex_step_id AND v_sedex_step.sedex_step_typ_id = v_sedex_step_bez.sedex_step_typ_id
			WHERE
				v_sedex_step_bez.sprache_id = {nLanguageId}
			AND v_sedex_step_bez.sedex_step_typ_id = {nStepTypId}
			ORDER BY 
				v_sedex_step.sort_reihenfolge ";
        }

        /// <summary>
        /// Returns one error text for an error id and language, or no row when there is no such
        /// translation.
        /// </summary>
        public static string GetSedexTransportErrorBezString(int nErrorId, int nLanguageId)
        {
            return $@"SELECT 
				v_sedex_transport_error_bez.beschreibung
			FROM 
				v_sedex_transport_error_bez
			WHERE
				v_sedex_transport_error_bez.sprache_id = {nLanguageId} 
				AND v_sedex_transport_error_bez.transport_error_id = {nErrorId}";
        }

        /// <summary>
        /// Loads every transport error text in all languages at once, so lookups can be done
        /// without querying per error.
        /// </summary>
        public static string GetSedexTransportErrorBezStrings()
        {
            // string.Format gets no arguments and the text holds no braces, so the concatenated
            // string comes back unchanged.
            return string.Format("SELECT " +
				"v_sedex_transport_error_bez.transport_error_id, " +
				"v_sedex_transport_error_bez.sprache_id," +
				"v_sedex_transport_error_bez.beschreibung " +
			"FROM " +
				"v_sedex_transport_error_bez");
        }
    }
}
