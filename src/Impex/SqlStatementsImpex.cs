/*
 * Builds SQL query strings that callers execute; no method here runs anything. The queries cover
 * single-value lookups of gemeinde, kanton and land IDs and of zusatzfeld amounts, counts of
 * dossiers for a year, and a listing of ExportPlausi rows with headings in the chosen language.
 * String values that sit inside quoted literals pass through EscapeLiteral, while numbers are
 * formatted in directly. Where a year is involved, dossier versions are matched in forms built
 * from the year, such as 132021 for 2021.
 */
using System;
using Concevis.Diagnostics;

namespace SOSTAT.Services.Impex
{
    public static class SqlStatementsImpex
    {
        //////////////////////////////////////////////////////////
        internal static string GetBrancheSQL(int nLanguage, String sSearch)
        {
            // sSearch is placed into the text unquoted; GetBranche passes the parameter name
            // "@search" here and binds the real value on the command. Only active branches whose
            // description row has the given sprache_id are returned.
            return string.Format("SELECT a.branche_id as id, " +
                                        "a.alpha_code as alpha_code, " +
                                        "b.bezeichnung " +
                                  "FROM  v_branche a, v_branche_bez b " +
                                  "WHERE b.sprache_id = {0} " +
                                    "AND a.b_aktiv = 1 " +
                                    "AND a.branche_id = b.branche_id " +
                                    "AND b.branche_id = {1} ", nLanguage, sSearch);

        }
        //////////////////////////////////////////////////////////
        internal static String GetGemIDSQL(String sPlzID)
        {
            // The value goes inside single quotes after EscapeLiteral doubles any quote, so a'b
            // becomes 'a''b'; a null value formats as the empty literal ''.
            return string.Format("SELECT gemeinde_id FROM v_plz_neu WHERE plz_id = '{0}'", EscapeLiteral(sPlzID));
        }

        //////////////////////////////////////////////////////////
        public static String GetMaxSozialleistungstraegerSQL(int nYear, int nSozialleistungstraegerId)
        {
            // If building the text throws, the exception is only traced, and whatever text was
            // built so far is returned.
            string sSql = string.Empty;

            try
            {
                // TOP 1 with ORDER BY RecordCount DESC picks the sozialleistungstraeger with the
                // most matching dossiers; the LEFT JOIN together with name1 IS NOT NULL drops
                // dossiers that have no matching sozialleistungstraeger row.
                sSql = "SELECT TOP 1 slt.sozialleistungstraeger_id, slt.name1 , count(slt.sozialleistungstraeger_id) as RecordCount " +
                       "FROM sh_dossier d " +
                       "LEFT OUTER JOIN sozialleistungstraeger slt ON d.sozialleistungstraeger_id = slt.sozialleistungstraeger_id " +
                       "WHERE slt.name1 IS NOT NULL ";

                // nYear 0 means no year filter; otherwise both version forms are accepted, so 2021
                // gives d.version = 2021 OR d.version = 132021.
                if (nYear != 0)
                {
                    sSql = sSql + "AND (d.version = " + nYear.ToString() + " OR d.version = 13" + nYear.ToString() + ") ";
                }
                
                // -1 means all sozialleistungstraeger; any other value restricts the count to that
                // one.
                if (nSozialleistungstraegerId != -1)
                {
                    sSql = sSql + "AND d.sozialleistungstraeger_id = " + nSozialleistungstraegerId.ToString() + " ";
                }

                sSql = sSql + "GROUP BY slt.sozialleistungstraeger_id, slt.name1 ORDER BY RecordCount DESC;";

            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            return sSql;
        }

        //////////////////////////////////////////////////////////
        internal static String GetGemIDExSQL(String sName_Politname_Kant)
        {
            return string.Format("SELECT gemeinde_id FROM v_plz_neu WHERE name_politname_kant = '{0}'", EscapeLiteral(sName_Politname_Kant));
        }

        //////////////////////////////////////////////////////////
        internal static String GetAddBetragSQL(int nDossierID, int nVersion, int nZusatzFeldID)
        {
            // All three values are integers formatted into the text, so no quoting is needed;
            // ReadAddBetrag reads wert as a double.
            return string.Format("SELECT wert FROM sh_dossier_zusatzfeld WHERE sh_dossier_id = {0} AND version = {1} AND zusatzfeld_id = {2}", nDossierID, nVersion, nZusatzFeldID);
        }

        //////////////////////////////////////////////////////////
        internal static String GetKantonAlphaCodeSQL(int nKantonLandID)
        {
            // In modImpex, the length of the alpha code returned here decides whether the lookup
            // continues in v_kanton (two characters) or v_land (three characters).
            return string.Format("SELECT alpha_code FROM v_kanton_land WHERE kanton_land_id = {0}", nKantonLandID);
        }

        //////////////////////////////////////////////////////////
        internal static String GetKantonIdSQL(String sAlphaCode)
        {
            return string.Format("SELECT kanton_id FROM v_kanton WHERE autokennzeichen = '{0}'", EscapeLiteral(sAlphaCode));
        }

        //////////////////////////////////////////////////////////
        internal static String GetLandIdSQL(String sAlphaCode)
        {
            return string.Format("SELECT land_id FROM v_land WHERE alpha_code = '{0}'", EscapeLiteral(sAlphaCode));
        }

        public static String GetExpectedAnfangszustaendeSQL(int nYear, int nSozialleistungstraegerId)
        {
            // Counts dossiers whose version equals their jahr and that have an address in
            // adressgruppe 1, an antragsteller row and a v_sh_leistungsart row. Because these are
            // inner joins, a dossier missing any of them is not counted, and one with several
            // matching rows counts more than once.
            string sSql = string.Format("SELECT count(*) AS number FROM sh_dossier d INNER JOIN sh_dossier_adresse da ON da.sh_dossier_id = d.sh_dossier_id AND da.version = d.version INNER JOIN adresse a ON a.adresse_id = da.adresse_id AND a.adressgruppe_id = {0} ", 1);
            sSql += "INNER JOIN antragsteller an ON an.sh_dossier_id = d.sh_dossier_id AND an.version = d.version INNER JOIN v_sh_leistungsart vla ON vla.sh_leistungsart_id = d.sh_leistungsart_id ";
            sSql += "WHERE (d.version = d.jahr) AND (d.jahr = " + nYear.ToString() + ") ";

            // -1 skips the sozialleistungstraeger filter; any other value is appended with AND.
            if (nSozialleistungstraegerId != -1)
            {
                sSql += string.Format("AND d.sozialleistungstraeger_id = {0} ", nSozialleistungstraegerId);
            }
            return sSql;
        }
            
        public static String GetExpectedStichtageSQL(int nYear, int nSozialleistungstraegerId)
        {
            string sSql = string.Format("SELECT count(*) AS number FROM sh_dossier d INNER JOIN sh_dossier_adresse da ON da.sh_dossier_id = d.sh_dossier_id AND da.version = d.version INNER JOIN adresse a ON a.adresse_id = da.adresse_id AND a.adressgruppe_id = {0} ", 1);
            sSql += "INNER JOIN antragsteller an ON an.sh_dossier_id = d.sh_dossier_id AND an.version = d.version ";
            sSql += "WHERE ";
            // Matches either version 130000 + nYear (132021 for 2021), or rows with version 0 and
            // jahr nYear whose b_bezug_stichtag is 2 and whose last payment precedes 1 July of the
            // previous year.
            sSql += string.Format(" (d.version = 130000 + {0} ", nYear);
            sSql += "  OR ";
            // Style 104 makes SQL Server read the date as dd.mm.yyyy, so for nYear 2021 the
            // literal '01.07.2020' is 1 July 2020.
            sSql += string.Format(" (d.b_bezug_stichtag = 2 AND d.dat_letzte_zahlung < convert(datetime,'01.07.{0}',104) AND ", nYear - 1);
            // The two closing brackets end both the inner and the outer group, so the optional
            // sozialleistungstraeger filter below applies to both branches of the OR.
            sSql += string.Format("  d.version = 0 AND d.jahr = {0}))", nYear);

            if (nSozialleistungstraegerId != -1)
            {
                sSql += string.Format(" AND d.sozialleistungstraeger_id = {0} ", nSozialleistungstraegerId);
            }
            return sSql;
        }

        //////////////////////////////////////////////////////////
        internal static string GetPlausiFehlerSql(int nJahr, int nLanguage)
        {
            String sSql;
            String dossierId = String.Empty;
            String dossierNr = String.Empty;
            String shFremdId = String.Empty;
            String leistungsart = String.Empty;
            String plausiMsgId = String.Empty;
            String fehlerMessage = String.Empty;
            String plausiTyp = String.Empty;

            // Language 2 gets French column headings; any other value gets the German ones.
            if (nLanguage == 2)
            {
                dossierId = "Id. du dossier";
                dossierNr = "No. du dossier";
                shFremdId = "ShFremdId";
                leistungsart = "Typ prestation";
                plausiMsgId = "PlausimeldungId";
                fehlerMessage = "Message d'erreur";
                plausiTyp = "Typ plausi";
            }
            else
            {
                dossierId = "Dossier-ID";
                dossierNr = "Dossiernummer";
                shFremdId = "ShFremdId";
                leistungsart = "Leistungsart";
                plausiMsgId = "PlausimeldungId";
                fehlerMessage = "Fehlermeldung";
                plausiTyp = "Plausityp";
            }

            // Aliases are wrapped in square brackets so that headings with spaces, dots or an
            // apostrophe stay valid. Version is compared with '13' joined to the four-character
            // year, giving '132021' for 2021, and rows are limited to SpracheId nLanguage.
            sSql = "SELECT [Dossier-ID] AS [" + dossierId + "], Version, Dossiernummer AS [" + dossierNr + "], ShFremdId AS [" + shFremdId + "], Leistungsart AS [" + leistungsart + "], Identifikation AS [" + plausiMsgId + "], Fehlermeldung AS [" + fehlerMessage + "], Plausityp AS [" + plausiTyp + "] FROM ExportPlausi WHERE Version = '13' + convert(char(4), " + nJahr + ")AND SpracheId = " + nLanguage;
            return sSql;
        }

        //////////////////////////////////////////////////////////
        private static String EscapeLiteral(String sValue)
        {
            // Doubles each single quote so the value stays inside its quoted SQL literal; null is
            // passed through as null.
            return (sValue == null) ? null : sValue.Replace("'", "''");
        }
    }
}
