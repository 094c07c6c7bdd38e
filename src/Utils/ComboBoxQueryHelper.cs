/*
 * Builds SQL SELECT text for filling combo boxes. Most methods return an id column and a
 * display-text column from a code table view v_X joined to its per-language label view v_X_bez.
 * Rows that fail the active test get a ">> " prefix on their text. Most methods still keep the row
 * whose id equals the current value, so a stored choice stays visible even after it has been
 * deactivated. Values become SQL literals through GetSqlString with the factory's Database and are
 * spliced in with string.Format. Nothing here runs a query, and the methods share no state.
 */
using Concevis.Data.Common;
using Concevis.Windows.Forms.Db;

namespace SOSTAT.Services.Utils
{
    public static class ComboBoxQueryHelper
    {
        #region ComboBox query functions

        /// <summary>
        /// Takes the code table name with or without its "v_" prefix and derives the view v_X, the
        /// label view v_X_bez and the key column X_id. A row is listed if it is active with an id
        /// of 0 or more, or if its id equals dbCurrentValue. Negative ids therefore show up only as
        /// the current value. Rows are ordered by sort_reihenfolge, and labels are filtered to the
        /// language in dbValueSpracheId.
        /// </summary>
        public static string GetCodetableQuery(string sCodetableName, CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, bool bShowId, CDbObjectFactory dbObjectFactory, CDbValueInt32 dbValueSpracheId)
        {
            string sReturnValue = string.Empty;
            // Normalises the name so both spellings give the same query: "v_abc" and "abc" both
            // become "abc". Without this, "v_abc" would produce v_v_abc and v_abc_id.
            string sCodetableSimpleName = sCodetableName.StartsWith("v_")
                ? sCodetableName.Substring(2)
                : sCodetableName;
            // With bShowId, the id is put in front of the label, so id 7 with label "Text" shows
            // as "7: Text". The inactive marker is added before this prefix, giving ">> 7: Text".
            // Without bShowId the empty string makes placeholder {3} disappear.
            var showIdBeforeValue = bShowId
                ? string.Format("CAST(v_{0}_bez.{0}_id AS VARCHAR(10)) + ': ' + ", sCodetableSimpleName)
                : "";
            // The placeholders are {0} simple name, {1} language literal, {2} current-value
            // literal and {3} optional id prefix. The WHERE clause keeps active rows with
            // non-negative ids, plus the current value whatever its state.
            sReturnValue = string.Format(@"SELECT 
						v_{0}_bez.{0}_id, 
						CASE v_{0}.b_aktiv WHEN 1 THEN '' ELSE '>> ' END + {3}v_{0}_bez.bezeichnung
					FROM v_{0}, v_{0}_bez 
					WHERE v_{0}.{0}_id = v_{0}_bez.{0}_id 
						AND v_{0}_bez.sprache_id = {1} 
						AND ((v_{0}.b_aktiv = 1 AND v_{0}.{0}_id >= 0) OR v_{0}.{0}_id = {2}) 
					ORDER BY v_{0}.sort_reihenfolge",
                new object[]
                {
                    sCodetableSimpleName,
                    dbValueSpracheId.GetSqlString(dbObjectFactory.Database),
                    dbCurrentValue.GetSqlString(dbObjectFactory.Database), showIdBeforeValue
                });

            return sReturnValue;
        }

        /// <summary>
        /// Same filter, order and display text as GetCodetableQuery. The only difference is that
        /// the first column is cast to VARCHAR(10), so the value column comes back as a string
        /// instead of an integer.
        /// </summary>
        public static string GetCodetableQueryIntToString(string sCodetableName, CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, bool bShowId, CDbObjectFactory dbObjectFactory, CDbValueInt32 dbValueSpracheId)
        {
            string sReturnValue = string.Empty;
            string sCodetableSimpleName = sCodetableName.StartsWith("v_")
                ? sCodetableName.Substring(2)
                : sCodetableName;
            var showIdBeforeValue = bShowId
                ? string.Format("CAST(v_{0}_bez.{0}_id AS VARCHAR(10)) + ': ' + ", sCodetableSimpleName)
                : "";
            sReturnValue = string.Format(@"SELECT 
						CAST(v_{0}_bez.{0}_id AS VARCHAR(10)), 
						CASE v_{0}.b_aktiv WHEN 1 THEN '' ELSE '>> ' END + {3}v_{0}_bez.bezeichnung
					FROM v_{0}, v_{0}_bez 
					WHERE v_{0}.{0}_id = v_{0}_bez.{0}_id 
						AND v_{0}_bez.sprache_id = {1} 
						AND ((v_{0}.b_aktiv = 1 AND v_{0}.{0}_id >= 0) OR v_{0}.{0}_id = {2}) 
					ORDER BY v_{0}.sort_reihenfolge",
                new object[]
                {
                    sCodetableSimpleName,
                    dbValueSpracheId.GetSqlString(dbObjectFactory.Database),
                    dbCurrentValue.GetSqlString(dbObjectFactory.Database), showIdBeforeValue
                });

            return sReturnValue;
        }

        /// <summary>
        /// Variant using the aliases v and b. Its lower bound is -1 instead of 0, so an active row
        /// with id -1 is listed even when it is not the current value.
        /// </summary>
        public static string GetCodetableExQuery(string sCodetableName, CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, bool bShowId, CDbObjectFactory dbObjectFactory, CDbValueInt32 dbValueSpracheId)
        {
            string sReturnValue = string.Empty;
            string sCodetableSimpleName = sCodetableName.StartsWith("v_")
                ? sCodetableName.Substring(2)
                : sCodetableName;
            var showIdBeforeValue = bShowId
                ? string.Format("CAST(b.{0}_id AS VARCHAR(10)) + ': ' + ", sCodetableSimpleName)
                : "";
            sReturnValue = string.Format(@"SELECT 
						b.{0}_id, 
						CASE v.b_aktiv WHEN 1 THEN '' ELSE '>> ' END + {3}b.bezeichnung 
					FROM v_{0} v, v_{0}_bez b
					WHERE v.{0}_id = b.{0}_id 
						AND b.sprache_id = {1} 
						AND ((v.b_aktiv = 1 AND v.{0}_id >= -1) OR v.{0}_id = {2}) 
					ORDER BY v.sort_reihenfolge",
                new object[]
                {
                    sCodetableSimpleName,
                    dbValueSpracheId.GetSqlString(dbObjectFactory.Database),
                    dbCurrentValue.GetSqlString(dbObjectFactory.Database), showIdBeforeValue
                });

            return sReturnValue;
        }

        /// <summary>
        /// Activity depends on a leistungsart. {4} selects the leistungsart, which is joined to its
        /// leistungsklasse lk. A row counts as active when both the row and lk have b_aktiv = 1, or
        /// both have b_aktiv_wbsl = 1. If no leistungsart row matches {4}, the inner joins leave no
        /// rows at all, not even the current value.
        /// </summary>
        public static string GetLAKCodetableQuery(string sCodetableName, CDbValueBase dbLeistungsartId, CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, bool bShowId, CDbObjectFactory dbObjectFactory, CDbValueInt32 dbValueSpracheId)
        {
            string sReturnValue = string.Empty;
            string sCodetableSimpleName = sCodetableName.StartsWith("v_")
                ? sCodetableName.Substring(2)
                : sCodetableName;
            var showIdBeforeValue = bShowId
                ? string.Format("CAST(b.{0}_id AS VARCHAR(10)) + ': ' + ", sCodetableSimpleName)
                : "";
            // The same active expression appears twice: in the CASE it sets the ">> " marker, and
            // in the WHERE clause it decides whether a row is listed. Ids below -1 appear only as
            // the current value.
            sReturnValue = string.Format(@"SELECT 
						b.{0}_id, 
						CASE WHEN (v.b_aktiv = 1 AND v.b_aktiv = lk.b_aktiv) OR (v.b_aktiv_wbsl = 1 AND v.b_aktiv_wbsl = lk.b_aktiv_wbsl) THEN '' ELSE '>> ' END + {3}b.bezeichnung 
					FROM v_{0} v, v_{0}_bez b
					JOIN v_sh_leistungsart la ON la.sh_leistungsart_id = {4}
					JOIN v_sh_leistungsklasse lk ON lk.sh_leistungsklasse_id = la.sh_leistungsklasse_id
					WHERE v.{0}_id = b.{0}_id 
					AND b.sprache_id = {1} 
					AND ((((v.b_aktiv = 1 AND v.b_aktiv = lk.b_aktiv) OR (v.b_aktiv_wbsl = 1 AND v.b_aktiv_wbsl = lk.b_aktiv_wbsl)) AND v.{0}_id >= -1) OR v.{0}_id = {2}) 
					ORDER BY v.sort_reihenfolge",
                new object[]
                {
                    sCodetableSimpleName,
                    dbValueSpracheId.GetSqlString(dbObjectFactory.Database),
                    dbCurrentValue.GetSqlString(dbObjectFactory.Database), showIdBeforeValue,
                    dbLeistungsartId.GetSqlString(dbObjectFactory.Database)
                });

            return sReturnValue;
        }

        /// <summary>
        /// Limits entries to those whose leistungsartengruppe is linked to the leistungsart {4}
        /// through v_leistungsartengruppe_sh_leistungsart. The current value is still shown,
        /// marked, when its group is not linked.
        /// </summary>
        public static string GetLAGCodetableQuery(string sCodetableName, CDbValueBase dbLeistungsartId, CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, bool bShowId, CDbObjectFactory dbObjectFactory, CDbValueInt32 dbValueSpracheId)
        {
            string sReturnValue = string.Empty;
            string sCodetableSimpleName = sCodetableName.StartsWith("v_")
                ? sCodetableName.Substring(2)
                : sCodetableName;
            // The id prefix uses the full view names rather than aliases, because the CTE below
            // queries the views without aliases.
            var showIdBeforeValue = bShowId
                ? string.Format("CAST(v_{0}_bez.{0}_id AS VARCHAR(10)) + ': ' + ", sCodetableSimpleName)
                : "";

            // The first UNION branch takes linked rows: ids of -1 or more are unmarked, and ids
            // below that enter only as the current value, with a marker. The second branch adds
            // the current row when its group is not linked to {4}, always with ">> ". UNION
            // removes identical rows. The CTE carries sort_reihenfolge only so the outer SELECT
            // can sort by it.
            sReturnValue = string.Format(
                @"
				WITH cbx_items AS (
					SELECT v_{0}_bez.{0}_id, 
						CASE WHEN v_{0}.{0}_id >= -1 THEN '' ELSE '>> ' END + {3}v_{0}_bez.bezeichnung AS bez,
						 v_{0}.sort_reihenfolge
					FROM v_{0}
					INNER JOIN v_{0}_bez ON v_{0}.{0}_id = v_{0}_bez.{0}_id 
					INNER JOIN v_leistungsartengruppe_sh_leistungsart lag_la ON v_{0}.leistungsartengruppe_id = lag_la.leistungsartengruppe_id AND lag_la.sh_leistungsart_id = {4} 
					WHERE v_{0}_bez.sprache_id = {1} 						
						AND ((v_{0}.{0}_id >= -1) OR v_{0}.{0}_id = {2}) 

					UNION

					SELECT
						v_{0}_bez.{0}_id, 
						'>> '+ {3}v_{0}_bez.bezeichnung AS bez,
						v_{0}.sort_reihenfolge  
					FROM v_{0}
						INNER JOIN v_{0}_bez ON v_{0}.{0}_id = v_{0}_bez.{0}_id 					
					WHERE 
						v_{0}_bez.sprache_id = {1} 
						AND v_{0}.sh_wohnsituation_id = {2} 
						AND (v_{0}.leistungsartengruppe_id NOT IN (SELECT leistungsartengruppe_id FROM v_leistungsartengruppe_sh_leistungsart WHERE v_leistungsartengruppe_sh_leistungsart.sh_leistungsart_id = {4}))
				)
				SELECT sh_wohnsituation_id, bez FROM cbx_items
				ORDER BY sort_reihenfolge",
                sCodetableSimpleName,
                dbValueSpracheId.GetSqlString(dbObjectFactory.Database),
                dbCurrentValue.GetSqlString(dbObjectFactory.Database), showIdBeforeValue,
                dbLeistungsartId.GetSqlString(dbObjectFactory.Database));

            return sReturnValue;
        }

        /// <summary>
        /// Fixed to the massnahme_grund table. sMassnahmeGruppe is inserted as raw text inside IN
        /// (...), not through GetSqlString, so the caller passes a ready SQL list: "1,3" becomes IN
        /// (1,3). Results are grouped by massnahme_gruppe_id first, then ordered by
        /// sort_reihenfolge.
        /// </summary>
        public static string GetMassnahmeGrundQuery(string sMassnahmeGruppe, CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, bool bShowId, CDbObjectFactory dbObjectFactory, CDbValueInt32 dbValueSpracheId)
        {
            string sReturnValue = string.Empty;
            string sCodetableSimpleName = @"massnahme_grund";
            string showIdBeforeValue = bShowId
                ? string.Format("CAST(v_{0}_bez.{0}_id AS VARCHAR(10)) + ': ' + ", sCodetableSimpleName)
                : "";

            sReturnValue = string.Format(@"SELECT 
						v_{0}_bez.{0}_id, 
						CASE v_{0}.b_aktiv WHEN 1 THEN '' ELSE '>> ' END + {3}v_{0}_bez.bezeichnung
					FROM v_{0}, v_{0}_bez 
					WHERE v_{0}.{0}_id = v_{0}_bez.{0}_id 
						AND v_{0}_bez.sprache_id = {1} 
						AND ((v_{0}.b_aktiv = 1 AND v_{0}.{0}_id >= 0) OR v_{0}.{0}_id = {2}) 
						AND massnahme_gruppe_id IN ({4})
					ORDER BY v_{0}.massnahme_gruppe_id, v_{0}.sort_reihenfolge",
                new object[]
                {
                    sCodetableSimpleName,
                    dbValueSpracheId.GetSqlString(dbObjectFactory.Database),
                    dbCurrentValue.GetSqlString(dbObjectFactory.Database), showIdBeforeValue,
                    sMassnahmeGruppe
                });
            return sReturnValue;
        }

        /// <summary>
        /// Always shows the id in front of the label; there is no bShowId switch. The leistungsart
        /// and the applicant flag choose which activity column decides both the marker and the
        /// filter. Ids below -1 appear only as the current value.
        /// </summary>
        public static string GetAufenthaltstatusQuery(CDbValueBase dbLeistungsartId, bool bIsWbsl, CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, bool bAntragsteller, CDbObjectFactory dbObjectFactory, CDbValueInt32 dbValueSpracheId)
        {
            string sReturnValue = string.Empty;
            string sCodetableName = @"aufenthaltsstatus";
            string sShowIdBeforeValue = string.Format("CAST(v_{0}_bez.{0}_id AS VARCHAR(10)) + ': ' + ", sCodetableName);
            string sAktivColumnName;

            // A null Value falls through to default. A non-null Value must be a boxed int, or the
            // cast to int? throws InvalidCastException.
            switch ((int?)dbLeistungsartId.Value)
            {
                case 40:
                    sAktivColumnName = bAntragsteller ? "b_aktiv_flustat_ant" : "b_aktiv_flustat_ue";
                    break;
                case 50:
                    sAktivColumnName = bAntragsteller ? "b_aktiv_asyl_ant" : "b_aktiv_asyl_ue";
                    break;
                default:
                    // This nested conditional reads as follows: an applicant with bIsWbsl uses
                    // b_aktiv, an applicant without it uses b_aktiv_ant, and a non-applicant uses
                    // b_aktiv_ue whatever bIsWbsl is.
                    sAktivColumnName = bAntragsteller ? bIsWbsl ? "b_aktiv" : "b_aktiv_ant" : "b_aktiv_ue";
                    break;
            }
            // {4} is a column name, not a value, so it is inserted unquoted. With leistungsart 50
            // and an applicant, both the CASE and the WHERE test b_aktiv_asyl_ant = 1.
            sReturnValue = string.Format(@"SELECT v_{0}_bez.{0}_id, 
					CASE WHEN v_{0}.{0}_id >= -1 AND {4} = 1 THEN '' ELSE '>> ' END + {3}v_{0}_bez.bezeichnung 
				FROM v_{0}
				INNER JOIN v_{0}_bez ON v_{0}.{0}_id = v_{0}_bez.{0}_id 
				WHERE v_{0}_bez.sprache_id = {1} 
					AND ((v_{0}.{0}_id >= -1 AND {4} = 1) OR v_{0}.{0}_id = {2}) 
				ORDER BY v_{0}.sort_reihenfolge",
                new object[] { sCodetableName, dbValueSpracheId.GetSqlString(dbObjectFactory.Database), dbCurrentValue.GetSqlString(dbObjectFactory.Database), sShowIdBeforeValue, sAktivColumnName });
            return sReturnValue;
        }

        /// <summary>
        /// Builds two conditions for each leistungsart. sAdditionalCondition goes into the WHERE
        /// clause and also lets the current value through. sAktivColumnCondition goes into the CASE
        /// and sets only the "&gt;&gt; " marker, so a current row that fails it still appears, but
        /// marked.
        /// </summary>
        public static string GetErwerbsituationQuery(CDbValueBase dbLeistungsartId, CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, bool bAntragsteller, CDbObjectFactory dbObjectFactory, CDbValueInt32 dbValueSpracheId)
        {
            string sReturnValue = string.Empty;
            string sCodetableName = @"erwerbsituation";
            string sShowIdBeforeValue = string.Format("CAST(v_{0}_bez.{0}_id AS VARCHAR(10)) + ': ' + ", sCodetableName);
            string sAdditionalCondition;
            string sAktivColumnCondition;
            switch ((int?)dbLeistungsartId.Value)
            {
                case 40:
                    sAdditionalCondition = string.Format(bAntragsteller
                        ? "(v_{0}.b_aktiv_flustat_ant = 1"
                        : "(v_{0}.b_aktiv_flustat_ue = 1 ",
                        sCodetableName);
                    // Closes the parenthesis opened above. For leistungsart 40, an applicant and
                    // current value 12, the result is "(v_erwerbsituation.b_aktiv_flustat_ant = 1
                    // OR v_erwerbsituation.erwerbsituation_id = 12)".
                    sAdditionalCondition += string.Format(" OR v_{0}.{0}_id = {1})", sCodetableName, dbCurrentValue.GetSqlString(dbObjectFactory.Database));
                    sAktivColumnCondition = string.Format(bAntragsteller ? "v_{0}.b_aktiv_flustat_ant = 1" : "v_{0}.b_aktiv_flustat_ue = 1", sCodetableName);
                    break;
                case 50:
                    sAdditionalCondition = string.Format(bAntragsteller
                        ? "(v_{0}.b_aktiv_asyl_ant = 1"
                        : "(v_{0}.b_aktiv_asyl_ue = 1", sCodetableName);
                    sAdditionalCondition += string.Format(" OR v_{0}.{0}_id = {1})", sCodetableName, dbCurrentValue.GetSqlString(dbObjectFactory.Database));
                    sAktivColumnCondition = string.Format(bAntragsteller ? "v_{0}.b_aktiv_asyl_ant = 1" : "v_{0}.b_aktiv_asyl_ue = 1", sCodetableName);
                    break;
                default:
                    // AND binds tighter than OR, so each half reads (same as lk AND active) OR id
                    // = current. A row passes through the b_aktiv pair, through the b_aktiv_wbsl
                    // pair, or by being the current value.
                    sAdditionalCondition =
                        string.Format(
                        @"((v_{0}.b_aktiv = lk.b_aktiv AND v_{0}.b_aktiv = 1 OR v_{0}.{0}_id = {1}) OR (v_{0}.b_aktiv_wbsl = lk.b_aktiv_wbsl AND v_{0}.b_aktiv_wbsl = 1 OR v_{0}.{0}_id = {1})) ",
                        sCodetableName,
                        dbCurrentValue.GetSqlString(dbObjectFactory.Database));
                    sAktivColumnCondition =
                        string.Format(
                            "(v_{0}.b_aktiv = lk.b_aktiv AND v_{0}.b_aktiv = 1) OR (v_{0}.b_aktiv_wbsl = lk.b_aktiv_wbsl AND v_{0}.b_aktiv_wbsl = 1)",
                        sCodetableName);
                    break;
            }
            // The lk join is present for every leistungsart, but only the default branch's
            // conditions refer to it. A row must pass both the id test and {5}. If no leistungsart
            // matches {4}, the inner joins return no rows.
            sReturnValue = string.Format(
                @"SELECT v_{0}_bez.{0}_id, 
					CASE WHEN {6} THEN '' ELSE '>> ' END + {3} v_{0}_bez.bezeichnung 
					FROM v_{0}
					INNER JOIN v_{0}_bez ON v_{0}.{0}_id = v_{0}_bez.{0}_id 
					INNER JOIN v_sh_leistungsart la ON la.sh_leistungsart_id = {4}
					INNER JOIN v_sh_leistungsklasse lk ON lk.sh_leistungsklasse_id = la.sh_leistungsklasse_id
					WHERE v_{0}_bez.sprache_id = {1} 
					AND ((v_{0}.{0}_id >= -1 OR v_{0}.{0}_id = {2}) AND {5}) 
					ORDER BY v_{0}.sort_reihenfolge",
                new object[]
                {
                    sCodetableName, dbValueSpracheId.GetSqlString(dbObjectFactory.Database),
                    dbCurrentValue.GetSqlString(dbObjectFactory.Database), sShowIdBeforeValue,
                    dbLeistungsartId.GetSqlString(dbObjectFactory.Database), sAdditionalCondition,
                    sAktivColumnCondition
                });
            return sReturnValue;
        }

        /// <summary>
        /// Overload without language handling. It reads bezeichnung straight from the given table,
        /// {0} used as passed, and builds the key column from the name without "v_". Active rows
        /// with id -1 or more are listed, plus the current value. Rows are sorted alphabetically by
        /// bezeichnung rather than by sort_reihenfolge.
        /// </summary>
        public static string GetCodetableQuery(string sTableName, CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, CDbObjectFactory dbObjectFactory)
        {
            string sReturnValue = string.Empty;
            string sCodetableSimpleName = sTableName.StartsWith("v_")
                ? sTableName.Substring(2)
                : sTableName;
            sReturnValue = string.Format(@"SELECT {0}.{1}_id, 
						CASE WHEN {0}.b_aktiv = 1 THEN '' ELSE '>> ' END + {0}.bezeichnung 
					FROM {0} 
					WHERE (({0}.b_aktiv = 1 AND {0}.{1}_id >= -1) OR {0}.{1}_id = {2}) 
					ORDER BY {0}.bezeichnung",
                sTableName, sCodetableSimpleName, dbCurrentValue.GetSqlString(dbObjectFactory.Database));

            return sReturnValue;
        }

        /// <summary>
        /// Shows the alpha_code_2008 code in front of the label, for example "A: label", and sorts
        /// by that code. It uses the same active filter as GetCodetableQuery, with a lower bound of
        /// 0.
        /// </summary>
        public static string GetBrancheTableQuery(CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue, CDbObjectFactory dbObjectFactory, CDbValueInt32 dbValueSpracheId)
        {
            string sReturnValue = string.Empty;
            string sTableName = @"branche";
            string sCodetableSimpleName = sTableName.StartsWith("v_")
                ? sTableName.Substring(2)
                : sTableName;
            sReturnValue = string.Format(@"SELECT v_{0}_bez.{0}_id, v_{0}.alpha_code_2008 + ': ' + v_{0}_bez.bezeichnung as bezeichnung
					FROM v_{0}, v_{0}_bez 
					WHERE v_{0}.{0}_id = v_{0}_bez.{0}_id 
					AND v_{0}_bez.sprache_id = {1} 
					AND ((v_{0}.b_aktiv = 1 AND v_{0}.{0}_id >= 0) OR v_{0}.{0}_id = {2}) 
					ORDER BY v_{0}.alpha_code_2008",
                new object[] 
                {
                    sCodetableSimpleName,
                    dbValueSpracheId.GetSqlString(dbObjectFactory.Database),
                    dbCurrentValue.GetSqlString(dbObjectFactory.Database)
                });

            return sReturnValue;
        }

        /// <summary>
        /// Lists every row of benutzer by benutzer_nr and benutzer_bez, ordered by name. There is
        /// no active filter and no current-value rule.
        /// </summary>
        public static string GetSozialarbeiterQuery(CDbDialog.DbOperation dbOperation, CDbValueBase dbCurrentValue,
            CDbObjectFactory dbObjectFactory)
        {
            string sReturnValue = string.Empty;
            sReturnValue = string.Format(@"SELECT benutzer_nr, benutzer_bez FROM benutzer ORDER BY benutzer_bez",
                dbCurrentValue.GetSqlString(dbObjectFactory.Database));
            return sReturnValue;
        }

        /// <summary>
        /// Each entry's id is the string "gemeinde.traeger", for example "261.5". It is not a
        /// number, so the combo box value must be split by the caller.
        /// </summary>
        public static string GetZustaendigkeitQuery(CDbDialog.DbOperation dbOperation, CDbValueBase dbGemeindeIdValue, CDbValueBase dbSozialleistungstraegerIdValue, int? nActiveYear)
        {
            string sReturnValue = string.Empty;
            // {2} marks a row as current when nActiveYear falls between the year of dat_von and
            // the year of dat_bis. An open dat_bis counts as that year. For example, 2020 with
            // dat_von in 2018 and no dat_bis passes. Without a year, "1 != 1" marks every row. The
            // second branch adds the current pair from v_sh_zustaendigkeit, always marked, only
            // when sh_zustaendigkeit lacks it. A null id is replaced by -9999 so the text stays
            // valid SQL.
            sReturnValue = string.Format(
                    @"SELECT tab.id, tab.name FROM
                                        (
                                        SELECT CAST(sh_zustaendigkeit.gemeinde_id AS VARCHAR(10)) + '.' + CAST(sozialleistungstraeger.sozialleistungstraeger_id AS VARCHAR(10)) AS id,
                                        CASE WHEN {2} THEN '' ELSE '>> ' END + CAST(sh_zustaendigkeit.gemeinde_id AS VARCHAR(10)) + '.' + CAST(sozialleistungstraeger.sozialleistungstraeger_id AS VARCHAR(10)) + ': ' + v_gemeinde.Name + '/' + sozialleistungstraeger.name1 AS name,
                                        v_gemeinde.name as gemeinde
                                        FROM sh_zustaendigkeit
                                        INNER JOIN sozialleistungstraeger ON sozialleistungstraeger.sozialleistungstraeger_id = sh_zustaendigkeit.sozialleistungstraeger_id
                                        INNER JOIN v_gemeinde ON v_gemeinde.gemeinde_id = sh_zustaendigkeit.gemeinde_id
                                        UNION
                                        SELECT TOP 1 CAST(v_sh_zustaendigkeit.gemeinde_id AS VARCHAR(10)) + '.' + CAST(sozialleistungstraeger.sozialleistungstraeger_id AS VARCHAR(10)) as id,
                                        '>> ' + CAST(v_sh_zustaendigkeit.gemeinde_id AS VARCHAR(10)) + '.' + CAST(sozialleistungstraeger.sozialleistungstraeger_id AS VARCHAR(10)) + ': ' + v_gemeinde.Name + '/' + sozialleistungstraeger.name1 as name,
                                        v_gemeinde.name as gemeinde
                                        FROM v_sh_zustaendigkeit
                                        INNER JOIN sozialleistungstraeger ON sozialleistungstraeger.sozialleistungstraeger_id = v_sh_zustaendigkeit.sozialleistungstraeger_id
                                        INNER JOIN v_gemeinde ON v_gemeinde.gemeinde_id = v_sh_zustaendigkeit.gemeinde_id
                                        WHERE v_sh_zustaendigkeit.gemeinde_id = {0} AND v_sh_zustaendigkeit.sozialleistungstraeger_id = {1}
                                        AND NOT EXISTS(SELECT sh_zustaendigkeit.gemeinde_id FROM sh_zustaendigkeit WHERE sh_zustaendigkeit.gemeinde_id = v_sh_zustaendigkeit.gemeinde_id AND sh_zustaendigkeit.sozialleistungstraeger_id = v_sh_zustaendigkeit.sozialleistungstraeger_id)
                                        ) AS tab
                                        ORDER BY tab.gemeinde",
                dbGemeindeIdValue != null && dbGemeindeIdValue.Value != null ? dbGemeindeIdValue.Value : -9999,
                dbSozialleistungstraegerIdValue != null && dbSozialleistungstraegerIdValue.Value != null ? dbSozialleistungstraegerIdValue.Value : -9999,
                nActiveYear.HasValue ? string.Format(" {0} BETWEEN year(sozialleistungstraeger.dat_von) AND ISNULL(year(sozialleistungstraeger.dat_bis), {0})", nActiveYear) : " 1 != 1 "
            );

            return sReturnValue;
        }

        /// <summary>
        /// Lists each institution referenced by at least one sh_dossier once, as "id: name1",
        /// ordered by id.
        /// </summary>
        public static string GetInstitutionQuery()
        {
            string sReturnValue = string.Empty;
            sReturnValue = string.Format(@"SELECT DISTINCT s.sozialleistungstraeger_id, CAST(s.sozialleistungstraeger_id AS VARCHAR(10)) + ': ' + s.name1 FROM sh_dossier d JOIN sozialleistungstraeger s ON s.sozialleistungstraeger_id = d.sozialleistungstraeger_id ORDER BY s.sozialleistungstraeger_id ");

            return sReturnValue;
        }

        /// <summary>
        /// On insert, returns the single constant row (0, 'aktuell') without reading sh_dossier.
        /// Otherwise it lists every version row of the given dossier, showing version 0 as
        /// 'aktuell' and the others as their number.
        /// </summary>
        public static string GetVersionQuery(CDbDialog.DbOperation dbOperation, CDbValueBase dbShDossierIdValue, CDbObjectFactory dbObjectFactory)
        {
            string sReturnValue;
            if (dbOperation == CDbDialog.DbOperation.DbInsert)
            {
                sReturnValue = string.Format(
                    @"SELECT 0, 'aktuell' AS bez");
            }
            else
            {
                sReturnValue = string.Format(
                    @"SELECT version, CASE version WHEN 0 THEN 'aktuell' ELSE CAST (version AS VARCHAR(10)) END AS bez FROM sh_dossier WHERE sh_dossier.sh_dossier_id = {0} ORDER BY sh_dossier.version ",
                    dbShDossierIdValue.GetSqlString(dbObjectFactory.Database));

            }

            return sReturnValue;
        }

        /// <summary>
        /// The distinct typedoc values from GED_Docs serve as both the value column and the display
        /// column.
        /// </summary>
        public static string GetTypeDocQuery()
        {
            string sReturnValue;
                sReturnValue = string.Format(@"SELECT DISTINCT typedoc, typedoc FROM GED_Docs ");

            return sReturnValue;
        }

        /// <summary>
        /// The filter uses LIKE with the literal from GetSqlString, so any % or _ inside the type
        /// value acts as a wildcard rather than an exact character.
        /// </summary>
        public static string GetSubTypeDocQuery(CDbValueBase dbTypeDoc, CDbObjectFactory dbObjectFactory)
        {
            string sReturnValue;
                sReturnValue = string.Format(
@"SELECT DISTINCT subtypedoc, subtypedoc FROM GED_Docs WHERE typedoc LIKE {0}", dbTypeDoc.GetSqlString(dbObjectFactory.Database));

            return sReturnValue;
        }
        #endregion
    }
}
