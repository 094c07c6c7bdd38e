/*
 * Static database lookups against the caller's CDbObjectFactory, with no state kept between calls.
 * Most methods build a SQL string from their arguments, run it through CDbHelper.ExecuteScalar and
 * turn a count or single value into a flag, a status or an ID. FindFnbr chains up to three queries
 * on sh_dossier to tell whether a dossier exists with the given version, exists only under another
 * version, or not at all. The public GetNext methods ask CDbKey for a new key for a table or
 * sequence and return -1 when none is issued.
 */
using System;
using System.Data.SqlClient;
using Concevis.Data.Common;
using Concevis.Diagnostics;

namespace SOSTAT.Services.Impex
{
    public static class Lookup
    {
        /// <summary>
        /// Result of FindFnbr: eEqual when a row matches every key including the version, eDiff
        /// when none does, eVerDiff when the versionless query yields an ID but the follow-up query
        /// with the version reports failure.
        /// </summary>
        public enum eDBDossierStatus
        {
            eEqual,
            eDiff,
            eVerDiff
        }

        //////////////////////////////////////////////////////////
        public static eDBDossierStatus FindFnbr(CDbObjectFactory dbObjectFactory,
            int? nGemeindeID, //integer(10)
            int? nJahr, //integer(10)
            int? nSozLeistungsTraegerID, //integer(5)
            int? nLeistungstypID, //smallint(5)
            int nVersion, //integer(10)
            int? nDossierNr, //integer(10)
            int? nNeubezueger, //tinyint(3)
            out int nDossierID)
        {
            String sSQL;
            // nFound is reused, first as the row count and then as the dossier ID from the second
            // query.
            int? nFound = 0;
            // If the first query fails, the method returns eEqual with nDossierID 0, because
            // neither value is changed afterwards.
            eDBDossierStatus nStatus = eDBDossierStatus.eEqual;
            nDossierID = 0;

            sSQL = "SELECT COUNT(*) AS Expr1000 FROM sh_dossier " +
                    " WHERE version=" + nVersion.ToString();

            // A null key becomes "is null" because "= null" never matches in SQL; for example, a
            // null nJahr adds " AND jahr is null", while 2021 adds " AND jahr =2021".
            sSQL += " AND gemeinde_id " + ((nGemeindeID == null) ? "is null" : ("=" + nGemeindeID.ToString()));
            sSQL += " AND jahr " + ((nJahr == null) ? "is null" : ("=" + nJahr.ToString()));
            sSQL += " AND sozialleistungstraeger_id " + ((nSozLeistungsTraegerID == null) ? "is null" : ("=" + nSozLeistungsTraegerID.ToString()));
            sSQL += " AND sh_leistungsart_id " + ((nLeistungstypID == null) ? "is null" : ("=" + nLeistungstypID.ToString()));
            sSQL += " AND dossiernummer " + ((nDossierNr == null) ? "is null" : ("=" + nDossierNr.ToString()));
            sSQL += " AND b_neubezuegerrecord " + ((nNeubezueger == null) ? "is null" : ("=" + nNeubezueger.ToString()));

            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nFound) == true)
            {
                if (nFound > 0)
                {
                    nStatus = eDBDossierStatus.eEqual;
                }
                else
                {
                    nStatus = eDBDossierStatus.eDiff;
                    //test for a db-record with the nVersion
                    nDossierID = -1;
                    // Same key filter as above but without the version, so it finds the dossier
                    // under any version; only the single value ExecuteScalar hands back is used.
                    sSQL = "SELECT sh_dossier_id FROM sh_dossier " +
                                " WHERE gemeinde_id " + ((nGemeindeID == null) ? "is null" : ("=" + nGemeindeID.ToString()));
                    sSQL += " AND jahr " + ((nJahr == null) ? "is null" : ("=" + nJahr.ToString()));
                    sSQL += " AND sozialleistungstraeger_id " + ((nSozLeistungsTraegerID == null) ? "is null" : ("=" + nSozLeistungsTraegerID.ToString()));
                    sSQL += " AND sh_leistungsart_id " + ((nLeistungstypID == null) ? "is null" : ("=" + nLeistungstypID.ToString()));
                    sSQL += " AND dossiernummer " + ((nDossierNr == null) ? "is null" : ("=" + nDossierNr.ToString()));
                    sSQL += " AND b_neubezuegerrecord " + ((nNeubezueger == null) ? "is null" : ("=" + nNeubezueger.ToString()));
                    if (CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nFound) == true)
                    {
                        if (nFound != null)
                        {
                            nDossierID = (int)nFound;
                            // Only a non-negative ID goes on to the check for a row of that
                            // dossier with nVersion.
                            if (nDossierID > -1)
                            {
                                sSQL = "SELECT sh_dossier_id, version " +
                                       " FROM sh_dossier " +
                                       " WHERE sh_dossier_id=" + nDossierID.ToString() +
                                       " AND version=" + nVersion.ToString() + ";";
                                // When this query succeeds, the ID is reset to -1 and the status
                                // stays eDiff; when it fails, the ID is kept and the status
                                // becomes eVerDiff.
                                if (CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nFound) == true)
                                {
                                    nDossierID = -1;
                                }
                                else
                                {
                                    nStatus = eDBDossierStatus.eVerDiff;
                                }
                            }
                        }
                    }
                }
            }
            return nStatus;
        }
        //////////////////////////////////////////////////////////
        public static bool LookupShZustaendigkeit(CDbObjectFactory dbObjectFactory, int nGemeindeID, int nLeistungstypID)
        {
            // True only when the query succeeds and counts at least one sh_zustaendigkeit row for
            // the given gemeinde_id and sh_leistungstyp_id; a failed query gives false.
            bool bResult = false;
            String sSQL;
            int? nFound = 0;

            sSQL = "SELECT COUNT(*) FROM sh_zustaendigkeit" +
                   " WHERE gemeinde_id=" + nGemeindeID.ToString() +
                   " AND sh_leistungstyp_id=" + nLeistungstypID.ToString();

            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nFound) == true)
            {
                // A null count compares as false under nullable lifting, so it also gives false.
                if (nFound > 0) bResult = true;
            }
            return bResult;
        }

        //////////////////////////////////////////////////////////
        public static bool LookupTermin(CDbObjectFactory dbObjectFactory, int nTerminID)
        {
            bool bResult = false;
            String sSQL;
            int? nFound = 0;

            // Counts termin rows with this ID; a count of one or more gives true.
            sSQL = "SELECT COUNT(*) As Cnt FROM termin WHERE termin_id=" + nTerminID.ToString() + ";";

            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nFound) == true)
            {
                if (nFound > 0) bResult = true;
            }
            return bResult;
        }

        //////////////////////////////////////////////////////////
        public static bool LookupTableRecord(CDbObjectFactory dbObjectFactory, String sTable,
                                        String sColumn, int nRecordID)
        {
            bool bResult = false;
            String sSQL;
            int? nFound = 0;

            // sTable and sColumn go into the SQL text as they are, so they must be valid
            // identifiers. For example, ("adresse", "adresse_id", 7) yields SELECT COUNT(*) As Cnt
            // FROM adresse WHERE adresse_id=7.
            sSQL = "SELECT COUNT(*) As Cnt FROM " + sTable + " WHERE " + sColumn + "=" + nRecordID.ToString();

            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nFound) == true)
            {
                if (nFound > 0) bResult = true;
            }
            return bResult;
        }

        //////////////////////////////////////////////////////////
        public static bool LookupTableRecord2(CDbObjectFactory dbObjectFactory, String sTable,
                                            String sColumn1, int nRecordID1,
                                            String sColumn2, int nRecordID2)
        {
            bool bResult = false;
            String sSQL;
            int? nFound = 0;

            // Same as LookupTableRecord, but both column conditions must hold on the same row.
            sSQL = "SELECT COUNT(*) As Cnt FROM " + sTable + " WHERE " + sColumn1 + "=" + nRecordID1.ToString() +
                    " AND " + sColumn2 + "=" + nRecordID2.ToString() + ";";

            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nFound) == true)
            {
                if (nFound > 0) bResult = true;
            }
            return bResult;
        }

        //////////////////////////////////////////////////////////
        public static bool LookupShZustaendigkeitEx(CDbObjectFactory dbObjectFactory, int nGemeindeID, int nSozialleistungstraegerID)
        {
            bool bResult = false;
            String sSQL;
            int? nFound = 0;

            // Like LookupShZustaendigkeit, but matches on sozialleistungstraeger_id instead of
            // sh_leistungstyp_id.
            sSQL = "SELECT COUNT(*) As cnt FROM sh_zustaendigkeit" +
                   " WHERE gemeinde_id=" + nGemeindeID.ToString() +
                   " AND sozialleistungstraeger_id=" + nSozialleistungstraegerID.ToString();

            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nFound) == true)
            {
                if (nFound > 0) bResult = true;
            }
            return bResult;

        }

        //////////////////////////////////////////////////////////
        public static int GetNextDossierID(CDbObjectFactory dbObjectFactory)
        {
            // -1 is returned when QueryNewKey does not report success for sh_dossier.
            int nResult = -1;

            // The key is built around one Int32 value, which is read back through GetDbValue(0)
            // and cast to int.
            CDbKey dbKey = new CDbKey(new CDbValueInt32());

            if (dbKey.QueryNewKey("sh_dossier", dbObjectFactory) == true)
            {
                nResult = (int)dbKey.GetDbValue(0).Value;
            }

            return nResult;
        }

        //////////////////////////////////////////////////////////
        public static int GetNextAdressID(CDbObjectFactory dbObjectFactory)
        {
            // Same pattern as GetNextDossierID, for the adresse table.
            int nResult = -1;

            CDbKey dbKey = new CDbKey(new CDbValueInt32());

            if (dbKey.QueryNewKey("adresse", dbObjectFactory) == true)
            {
                nResult = (int)dbKey.GetDbValue(0).Value;
            }

            return nResult;
        }

        //////////////////////////////////////////////////////////
        public static int GetNextID(CDbObjectFactory dbObjectFactory, string sSequenceName)
        {
            int nResult = -1;

            CDbKey dbKey = new CDbKey(new CDbValueInt32());

            // sSequenceName is passed to QueryNewKey unchanged; on failure the result is -1.
            if (dbKey.QueryNewKey(sSequenceName, dbObjectFactory) == true)
            {
                nResult = (int)dbKey.GetDbValue(0).Value;
            }

            return nResult;
        }

        //////////////////////////////////////////////////////////
        private static bool GetNextID(CDbObjectFactory dbObjectFactory, string sTable, string sField, out int nNewID)
        {
            // Returns true whenever no exception occurs, even if ExecuteScalar reports failure, in
            // which case nNewID stays 1.
            bool bResult = false;
            String sSql;
            int? nFound = 0;

            nNewID = 1;

            try
            {
                // The next ID is the current maximum plus one, so a maximum of 41 gives 42; sTable
                // and sField are inserted into the SQL as they are.
                sSql = "SELECT max ( " + sField + " ) + 1 as newid FROM " + sTable;

                if (CDbHelper.ExecuteScalar(dbObjectFactory, sSql, ref nFound) == true)
                {
                    nNewID = (int)nFound;
                }
                bResult = true;
            }
            catch (Exception ex)
            {
                // Any exception is traced, and the method returns false with nNewID still 1.
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            return bResult;
        }
    }
}
