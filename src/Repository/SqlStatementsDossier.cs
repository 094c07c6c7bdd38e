/*
 * Builds SQL text for dossier records in sh_dossier, where a dossier id and a version together
 * identify one row. Some builders fetch new dossier numbers, versions and flags. Others delete
 * rows or list plausibility errors, with column headers in French for language 2 and German
 * otherwise. The IsAnfangszustandMissing and IsStichtagMissing builders return a row only when
 * every condition holds, so a non-empty result means the state is missing. As with the admin
 * statements, callers run the returned text elsewhere.
 */
using System;

namespace SOSTAT.Services.Repository
{
    public static class SqlStatementsDossier
    {
        public static string GetNewDossiernummer()
        {
            // On an empty sh_dossier the MAX is NULL, so this query then returns NULL rather than
            // 1.
            return "SELECT MAX(dossiernummer)+1 FROM sh_dossier";
        }

        public static string GetNewDossiernummerBySequence()
        {
            // Runs as one batch. The DELETE empties the table, and the INSERT adds a single row
            // whose generated identity SCOPE_IDENTITY returns as DOSSIERNUMMER. DELETE does not
            // reset the identity, so each call yields the next value.
            return "DELETE sequence_dossiernummer;INSERT INTO sequence_dossiernummer VALUES('a'); SELECT SCOPE_IDENTITY() AS DOSSIERNUMMER";
        }

        public static string GetDossiernummerByDossierId(int sh_dossier_id, int version_id)
        {
            return string.Format("SELECT dossiernummer FROM sh_dossier WHERE sh_dossier_id = {0} and version = {1}", sh_dossier_id, version_id);
        }

        public static string GetMutUser(int sh_dossier_id, int version)
        {
            return string.Format(" SELECT mut_usr FROM sh_dossier WHERE sh_dossier_id = {0} and version = {1}", sh_dossier_id, version);
        }

        public static string GetDossierVersions(int sh_dossier_id)
        {
            return string.Format(" SELECT version FROM sh_dossier WHERE sh_dossier_id = {0}", sh_dossier_id);
        }

        public static string GetDossierVersionExists(int sh_dossier_id, int version)
        {
            return string.Format(" SELECT COUNT(*) FROM sh_dossier WHERE sh_dossier_id = {0} AND version = {1}", sh_dossier_id, version);
        }

        public static string GetDossiersForTransfer(int nUserId, int nExportjahr)
        {
            // Picks version 0 rows of the export year that are still open or were closed in a
            // later year. A dossier also needs a row whose version is 13 followed by the year, so
            // nExportjahr 2020 requires version = 132020.
            string sql = " SELECT sh_dossier_id FROM sh_dossier WHERE version = 0"
                         + string.Format(" AND jahr = {0} AND (dat_abgeschlossen is NULL OR YEAR(dat_abgeschlossen) > {0}) ", nExportjahr) 
                         + string.Format(" AND sh_dossier_id IN (SELECT sh_dossier_id FROM sh_dossier WHERE version = 13{0})", nExportjahr);

            // Ascending id order gives callers a stable sequence across runs.
            sql = sql + " ORDER BY sh_dossier_id ASC ";

            return sql;
        }

        public static string GetWBSLAktiv(int nShLeistungsartId)
        {
            // The flag belongs to the class of the service type, so the query joins the given
            // sh_leistungsart_id to its sh_leistungsklasse.
            return string.Format(" SELECT b_aktiv_wbsl FROM v_sh_leistungsklasse lk " + 
                                 " INNER JOIN v_sh_leistungsart la ON lk.sh_leistungsklasse_id = la.sh_leistungsklasse_id " + 
                                 " WHERE la.sh_leistungsart_id = {0}", nShLeistungsartId);
        }

        public static string GetHasAnfangszustand(int nShDossierId)
        {
            // Jahrestranchen Schluss zu Schluss
            return string.Format("SELECT b_neubezuegerrecord FROM sh_dossier WHERE sh_dossier_id = {0} AND version <> 0 AND b_neubezuegerrecord = 0"
                                 , nShDossierId);
        }

        public static string GetUpdateNeubezueger(int nShDossierId, int nVersion, int nNeubezueger)
        {
            // The flag value is the first format argument, so it fills {0} while the id and
            // version fill {1} and {2}.
            return string.Format(" UPDATE sh_dossier SET b_neubezuegerrecord = {0} WHERE sh_dossier_id = {1} AND version = {2}", nNeubezueger, nShDossierId, nVersion);
        }

        public static string GetPlausiFehler(int nJahr, int nInstitutionId, int nSpracheId)
        {
            string sDossierId = string.Empty;
            string sDossiernummer = string.Empty;
            string sLeistungart = string.Empty;
            string sFehlermeldung = string.Empty;
            string sPlausityp = string.Empty;
            string sIdentifikation = string.Empty;
            string sPlausiVersion = string.Empty;

            // Language 2 selects French header texts; any other value, including unknown ones,
            // falls back to German.
            if (nSpracheId == 2)
            {
                sDossierId = "Id. du dossier";
                sDossiernummer = "No. du dossier";
                sLeistungart = "Typ prestation";
                sFehlermeldung = "Message d''erreur";
                sPlausityp = "Typ plausi";
                sIdentifikation = "Identification";
                sPlausiVersion = "Version des plausi";
            }
            else
            {
                sDossierId = "Dossier-ID";
                sDossiernummer = "Dossiernummer";
                sLeistungart = "Leistungsart";
                sFehlermeldung = "Fehlermeldung";
                sPlausityp = "Plausityp";
                sIdentifikation = "Identifikation";
                sPlausiVersion = "Plausi-Version";
            }


            // An institution id of -1 disables the filter. Only the filtered branch joins
            // sh_dossier to reach sozialleistungstraeger_id, and it shifts the identification and
            // version labels to {8} and {9} because {7} holds the institution.
            if (nInstitutionId != -1)
            {
                // The version is matched as text: '13' concatenated with the year converted to
                // char(4), so year 2020 matches '132020'.
                return string.Format("SELECT [Dossier-ID] AS [{0}], ExportPlausi.Version, ExportPlausi.Dossiernummer AS [{1}], ExportPlausi.ShFremdId, ExportPlausi.Leistungsart AS [{2}], ExportPlausi.Identifikation AS [{8}],  ExportPlausi.Plausiversion AS [{9}], ExportPlausi.Fehlermeldung AS [{3}], ExportPlausi.Plausityp AS [{4}]" +
                                     " FROM ExportPlausi " +
                                     " INNER JOIN sh_dossier ON sh_dossier.sh_dossier_id = ExportPlausi.[Dossier-ID] " +
                                     " WHERE ExportPlausi.Version = '13' + convert(char(4), {5} ) " +
                                     " AND ExportPlausi.SpracheId = {6} " +
                                     " AND sh_dossier.sozialleistungstraeger_id = {7} " +
                                     " ORDER BY ExportPlausi.[Dossier-ID] ", sDossierId, sDossiernummer, sLeistungart, sFehlermeldung, sPlausityp, nJahr, nSpracheId, nInstitutionId, sIdentifikation, sPlausiVersion);
            }
            else
            {
                return string.Format("SELECT [Dossier-ID] AS [{0}], Version, Dossiernummer AS [{1}], ShFremdId, Leistungsart AS [{2}], ExportPlausi.Identifikation AS [{7}], ExportPlausi.Plausiversion AS [{8}], Fehlermeldung AS [{3}], Plausityp AS [{4}] " +
                                     " FROM ExportPlausi " +
                                     " WHERE Version = '13' + convert(char(4), {5} ) " +
                                     " AND SpracheId = {6}" +
                                     " ORDER BY [Dossier-ID] ", sDossierId, sDossiernummer, sLeistungart, sFehlermeldung, sPlausityp, nJahr, nSpracheId, sIdentifikation, sPlausiVersion);
            }
        }

        public static string DeleteShDossier(int nShDossierId)
        {
            // Without a version this removes every version of the dossier; the overload below
            // removes a single row.
            return string.Format("DELETE sh_dossier WHERE sh_dossier_id = {0}"
                                    , nShDossierId);
        }

        public static string DeleteShDossier(int nShDossierId, int nVersion)
        {
            return string.Format("DELETE sh_dossier WHERE sh_dossier_id = {0} AND version = {1}"
                                    , nShDossierId, nVersion);
        }

        /// <summary>
        /// Requires an open dossier whose first payment is known, lies after the fixed cutoff
        /// parsed with style 104 (dd.mm.yyyy) and is more than 42 days old. The service type must
        /// be 1 to 6, 40 or 50. The NOT IN then rejects the dossier if any of its rows has a
        /// version equal to that row's own first-payment year.
        /// </summary>
        internal static string IsAnfangszustandMissing(int nShDossierId, int nVersion)
        {
            // Jahrestranche Anfang zu Anfang
            // version = datepart(yyyy, dat_erste_auszahlung)
            return string.Format("SELECT sh_dossier_id, version, dossiernummer, dat_erste_auszahlung, b_neubezuegerrecord, beendigungsgrund_id, dat_abgeschlossen " +
                                    "FROM sh_dossier WHERE sh_dossier_id = {0} AND version = {1} AND " +
                                    "(beendigungsgrund_id IS NULL OR dat_abgeschlossen IS NULL) AND " +
                                    "(datediff(dy, dat_erste_auszahlung, getdate()) > 42) AND " + 
                                    "(dat_erste_auszahlung IS NOT NULL) AND " +
                                    "( (sh_leistungsart_id >= 1 and sh_leistungsart_id <= 6) " +
                                    "OR sh_leistungsart_id = 40 " +
                                    "OR sh_leistungsart_id = 50 " +
                                    ") " +
                                    "AND (dat_erste_auszahlung > convert(datetime,'1.1.2004',104)) " +
                                    "AND sh_dossier_id NOT IN (SELECT sh_dossier_id FROM sh_dossier WHERE version = datepart(yyyy, dat_erste_auszahlung)) "
                                    , nShDossierId, nVersion);
        }

        /// <summary>
        /// Requires that beendigungsgrund_id or dat_abgeschlossen is empty and that the last
        /// payment is more than 184 days old. The last payment plus 184 days must fall no later
        /// than the row's jahr; a last payment late in year J lands in J+1 and thus needs jahr at
        /// least J+1. The NOT IN rejects the dossier once any row has a version at or above the
        /// last payment's year.
        /// </summary>
        internal static string IsStichtagMissingWsh(int nShDossierId, int nVersion)
        {
            // ==> Jahrestranchen Schluss zu Schluss
            return string.Format("SELECT sh_dossier_id, version, dossiernummer, beendigungsgrund_id, dat_abgeschlossen, dat_letzte_zahlung " +
                                    "FROM sh_dossier WHERE sh_dossier_id = {0} AND version = {1} AND " +
                                    "(beendigungsgrund_id IS NULL OR dat_abgeschlossen IS NULL) AND " +
                                    "(datediff(dy, dat_letzte_zahlung, getdate()) > 184) AND " +
                                    "(datepart(yyyy, dat_letzte_zahlung + 184) <= jahr) AND " +
                                    "sh_dossier_id NOT IN (SELECT sh_dossier_id FROM sh_dossier WHERE version >= datepart(yyyy, dat_letzte_zahlung)) "
                                    , nShDossierId, nVersion);
        }

        /// <summary>
        /// Same checks as the Wsh variant, except that only dat_abgeschlossen must be empty; a set
        /// beendigungsgrund_id alone does not exclude the row.
        /// </summary>
        internal static string IsStichtagMissingWbsl(int nShDossierId, int nVersion)
        {
            // ==> Jahrestranchen Schluss zu Schluss
            return string.Format("SELECT sh_dossier_id, version, dossiernummer, beendigungsgrund_id, dat_abgeschlossen, dat_letzte_zahlung " +
                                    "FROM sh_dossier WHERE sh_dossier_id = {0} AND version = {1} AND " +
                                    "(dat_abgeschlossen IS NULL) AND " +
                                    "(datediff(dy, dat_letzte_zahlung, getdate()) > 184) AND " +
                                    "(datepart(yyyy, dat_letzte_zahlung + 184) <= jahr) AND " +
                                    "sh_dossier_id NOT IN (SELECT sh_dossier_id FROM sh_dossier WHERE version >= datepart(yyyy, dat_letzte_zahlung)) "
                                    , nShDossierId, nVersion);
        }

        /// <summary>
        /// Takes the last payment date from vw_AlbvAbschlussKriterium, matched on both dossier id
        /// and version, and also requires b_bezug_stichtag = 2. The subquery joins the view the
        /// same way, so the version comparison uses the view's payment date for each row.
        /// </summary>
        internal static string IsStichtagMissingAlbv(int nShDossierId, int nVersion)
        {
            // ==> Jahrestranchen Schluss zu Schluss
            return string.Format(
                "SELECT s.sh_dossier_id, s.version, dossiernummer, beendigungsgrund_id, dat_abgeschlossen " +
                "FROM sh_dossier s INNER JOIN vw_AlbvAbschlussKriterium aak ON aak.sh_dossier_id = s.sh_dossier_id and aak.version = s.version " +
                "WHERE s.sh_dossier_id = {0} AND s.version = {1} AND (aak.b_bezug_stichtag = 2) AND (s.dat_abgeschlossen IS NULL) AND " +
                "(datediff(dy, aak.dat_letzte_zahlung, getdate()) > 184) AND (year(aak.dat_letzte_zahlung + 184) <= s.jahr) " +
                "AND s.sh_dossier_id NOT IN " +
                "(SELECT s.sh_dossier_id FROM sh_dossier s INNER JOIN vw_AlbvAbschlussKriterium aak ON aak.sh_dossier_id = s.sh_dossier_id and aak.version = s.version " +
                "WHERE s.version >= datepart(yyyy, aak.dat_letzte_zahlung)) "
                , nShDossierId, nVersion);
        }
    }


}
