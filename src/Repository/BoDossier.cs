/*
 * Static data-access helpers for sh_dossier rows and their Dossiernummer. Each method builds SQL,
 * mostly from SqlStatementsDossier or SqlStatements and sometimes inline or as a stored procedure
 * name, runs it through CDbHelper or a DbCommand from the supplied CDbObjectFactory, and maps the
 * result to a number, flag or list. Methods that accept a DbTransaction pass it on or attach it to
 * their command, so their work joins the caller's transaction. Several readers trace database
 * errors with CTrace and return a default, while the Dossiernummer lookups and
 * DossierVersionExists throw instead. The identity helpers at the end combine GetMaxDossiernummer
 * or GetDossierCount with dbo.sp_set_new_identity_dossiernummer.
 */
using Concevis.Data.Common;
using SOSTAT.Services.Extensions;
using Concevis.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace SOSTAT.Services.Repository
{
    public static class BoDossier
    {
        /// <summary>
        /// Reads a new Dossiernummer with the GetNewDossiernummer statement, inside the caller's
        /// transaction when one is given. Throws when CDbHelper reports failure, and returns 1 when
        /// no value comes back.
        /// </summary>
        public static int GetNewDossiernummer(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
        {
            int nDossiernummer;
            Int32? nResult = null;
            string sCmd = SqlStatementsDossier.GetNewDossiernummer();
            bool result = true;
            if (dbTransaction != null)
            {
                result = CDbHelper.ExecuteScalar(dbObjectFactory, dbTransaction, sCmd, ref nResult);
            }
            else
            {
                result = CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref nResult);
            }

            if (result == false)
            {
                // A plain Exception without a message marks a failed scalar call, which is kept
                // apart from the case where no value is returned.
                throw new Exception();
            }

            if (!nResult.HasValue)
            {
                // A query without a value yields 1 instead of failing.
                nDossiernummer = 1;
            }
            else
            {

                nDossiernummer = nResult.Value;
            }

            return nDossiernummer;
        }

        public static int GetDossiernummerBySequence(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
        {
            int nDossiernummer = -1;
            DbCommand cmd = dbObjectFactory.CreateCommand("dbo.sp_sequence_dossiernummer");

            cmd.CommandType = CommandType.StoredProcedure;

            // The SqlClient parameter is created directly rather than through the factory, so the
            // command from dbObjectFactory has to be a SqlCommand for its parameter collection to
            // accept it.
            DbParameter param = new System.Data.SqlClient.SqlParameter("@nextDossiernummer", SqlDbType.Int);
            param.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(param);

            // With a transaction, the command borrows the transaction's connection, which the
            // caller has already opened and still owns. Without one, the connection created with
            // the command is opened here and closed in finally.
            if (dbTransaction != null)
            {
                cmd.Transaction = dbTransaction;
                cmd.Connection = dbTransaction.Connection;
            }
            else
            {
                cmd.Connection.Open();
            }

            try
            {
                cmd.ExecuteNonQuery();

                if (param.Value != null && param.Value != DBNull.Value)
                {
                    // The output parameter is declared as SQL int, so the boxed value unboxes
                    // directly to int.
                    nDossiernummer = (int)param.Value;
                }
                else
                {
                    throw new Exception("GetDossiernummerBySequence failed");
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                if (cmd != null)
                {
                    if (cmd.Connection != null)
                    {
                        // Only a connection opened by this method is closed, because closing the
                        // transaction's connection would end the caller's transaction.
                        if (dbTransaction == null)
                        {
                            cmd.Connection.Close();
                        }
                    }
                }
            }

            return nDossiernummer;
        }

        /// <summary>
        /// Looks up the Dossiernummer stored for one dossier version. Throws when CDbHelper reports
        /// failure, and returns -1 when no value comes back.
        /// </summary>
        public static int GetDossiernummerByDossierId(int sh_dossier_id, int version_id, CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
        {
            int nDossiernummer;
            Int32? nResult = null;
            string sCmd = SqlStatementsDossier.GetDossiernummerByDossierId(sh_dossier_id, version_id);
            bool result = true;
            if (dbTransaction != null)
            {
                result = CDbHelper.ExecuteScalar(dbObjectFactory, dbTransaction, sCmd, ref nResult);
            }
            else
            {
                result = CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref nResult);
            }

            if (result == false)
            {
                throw new Exception();
            }

            if (!nResult.HasValue)
            {
                nDossiernummer = -1;
            }
            else
            {
                nDossiernummer = nResult.Value;
            }

            return nDossiernummer;
        }



        /// <summary>
        /// Joins both ids with a dot without any lookup, so gemeindeId 261 and
        /// sozialleistungstraegerId 3 give "261.3".
        /// </summary>
        public static string GetGemeindecodeInstitutionscode(int gemeindeId, int sozialleistungstraegerId)
        {
            string sGeminstcode = gemeindeId + "." + sozialleistungstraegerId;
            return sGeminstcode;
        }

        /// <summary>
        /// Returns nResult as ExecuteScalar leaves it, so null stands for no value read.
        /// </summary>
        public static int? GetAdresseId(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory)
        {
            int? nResult = null;
            string sCmd = SqlStatements.GetAdresseIdSelectCommand(nShDossierId, nVersion);
            CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref nResult);
            return nResult;
        }

        /// <summary>
        /// Same pattern as GetAdresseId: the result is null when the scalar query supplies no
        /// value.
        /// </summary>
        public static int? GetMutUser(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory)
        {
            int? nResult = null;
            string sCmd = SqlStatementsDossier.GetMutUser(nShDossierId, nVersion);
            CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref nResult);
            return nResult;
        }


        /// <summary>
        /// sResult starts as string.Empty and is returned as ExecuteScalar leaves it.
        /// </summary>
        public static string GetInactiveSections(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory)
        {
            string sResult = string.Empty;
            string sCmd = SqlStatements.GetInactiveSectionsSelectCommand(nShDossierId, nVersion);
            CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref sResult);
            return sResult;
        }

        /// <summary>
        /// Reads column 0 of every row as a version number, and the value must be a boxed int for
        /// the cast to succeed. On any error the exception is traced and the versions read so far
        /// are returned, possibly none. The connection is closed in finally in every case.
        /// </summary>
        public static List<int> GetDossierVersions(int nShDossierId, CDbObjectFactory dbObjectFactory)
        {
            DbCommand cmd = null;
            List<int> versions = new List<int>();
            string sCmd = SqlStatementsDossier.GetDossierVersions(nShDossierId);
            try
            {
                cmd = dbObjectFactory.CreateCommand(sCmd);
                cmd.Connection.Open();
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    versions.Add((int)dr.GetValue(0));
                }
            }
            catch (DbException de)
            {
                CTrace.TraceException(de.StackTrace, de.Message, cmd == null ? "" : cmd.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if (cmd != null)
                {
                    if (cmd.Connection != null)
                    {
                        cmd.Connection.Close();
                    }
                }
            }
            return versions;
        }

        /// <summary>
        /// Treats the scalar as a count: a value above 0 means the version exists, and 0 or less
        /// means it does not. Unlike most readers here, it throws "Invalid result" when no value
        /// comes back instead of returning a default.
        /// </summary>
        public static bool DossierVersionExists(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory)
        {
            int? nResult = null;
            string sCmd = SqlStatementsDossier.GetDossierVersionExists(nShDossierId, nVersion);
            CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref nResult);
            if (nResult.HasValue)
            {
                if (nResult > 0)
                {
                    return true;
                }

                return false;
            }

            throw new Exception("Invalid result");
        }

        /// <summary>
        /// Runs sp_CleanDossier for one dossier version inside the caller's transaction, so
        /// dbTransaction must be given because its connection is used directly. Returns true once
        /// the procedure has produced a reader. Errors are traced and give false, and committing or
        /// rolling back is left to the caller.
        /// </summary>
        public static bool CleanDossier(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
        {
            bool bSqlOk = false;
            string sCmd = "sp_CleanDossier";
            try
            {
                DbCommand cmd = dbObjectFactory.CreateCommand(sCmd);
                cmd.CommandType = CommandType.StoredProcedure;
                // The connection belongs to the transaction, so it is neither opened nor closed
                // here.
                cmd.Connection = dbTransaction.Connection;
                cmd.Transaction = dbTransaction;
                DbParameter param1 = dbObjectFactory.CreateParameter("@sh_dossier_id", DbType.Int32, ParameterDirection.Input);
                param1.Value = nShDossierId;
                cmd.Parameters.Add(param1);
                DbParameter param2 = dbObjectFactory.CreateParameter("@version", DbType.Int32, ParameterDirection.Input);
                param2.Value = nVersion;
                cmd.Parameters.Add(param2);
                DbDataReader dr = cmd.ExecuteReader();
                if (dr != null)
                {
                    bSqlOk = true;
                    // The reader is closed so that later commands on the transaction's shared
                    // connection are not held up by an open reader.
                    dr.Close();
                }
            }
            catch (DbException de)
            {
                CTrace.TraceException(de.StackTrace, de.Message, sCmd);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            return bSqlOk;
        }

        public static bool ConvertAltdaten(string sDbVersion, CDbObjectFactory dbObjectFactory)
        {
            bool bSqlOk = false;
            DbCommand cmd = null;
            string sCmd = "sp_ConvertAltdaten";
            try
            {
                cmd = dbObjectFactory.CreateCommand(sCmd);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection.Open();
                DbParameter param1 = dbObjectFactory.CreateParameter("@Version", DbType.String, ParameterDirection.Input);
                param1.Value = sDbVersion;
                cmd.Parameters.Add(param1);
                DbDataReader dr = cmd.ExecuteReader();
                if (dr != null)
                {
                    bSqlOk = true;
                    dr.Close();
                }
                cmd.Connection.Close();
            }
            catch (DbException de)
            {
                CTrace.TraceException(de.StackTrace, de.Message, sCmd);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if (cmd != null)
                {
                    if (cmd.Connection != null)
                    {
                        cmd.Connection.Close();
                    }
                }
            }
            return bSqlOk;
        }

        /// <summary>
        /// Lists the dossiers selected for transfer by user and export year. Each id read is
        /// wrapped in a ShDossierEx, given version 0 and fully loaded via LoadAll while this reader
        /// is still open. An error stops the loop and is traced, and the dossiers loaded up to then
        /// are returned.
        /// </summary>
        public static List<ShDossierEx> GetDossiersForTransfer(int nUserId, int nExportjahr, bool bIsJuraVersion, CDbObjectFactory dbObjectFactory)
        {
            DbCommand cmd = null;
            List<ShDossierEx> lDossiers = new List<ShDossierEx>();
            string sCmd = SqlStatementsDossier.GetDossiersForTransfer(nUserId, nExportjahr);
            try
            {
                cmd = dbObjectFactory.CreateCommand(sCmd);
                cmd.Connection.Open();
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    ShDossierEx oDossier = new ShDossierEx(bIsJuraVersion);
                    oDossier.ShDossierId = (int)dr.GetValue(0);
                    // The version is set to 0 for every row, regardless of what the select returns
                    // beyond the id.
                    oDossier.Version = 0;
                    oDossier.LoadAll(dbObjectFactory, true);
                    lDossiers.Add(oDossier);
                }
            }
            catch (DbException de)
            {
                CTrace.TraceException(de.StackTrace, de.Message, cmd == null ? "" : cmd.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if (cmd != null)
                {
                    if (cmd.Connection != null)
                    {
                        cmd.Connection.Close();
                    }
                }
            }
            return lDossiers;
        }

        /// <summary>
        /// Returns false without a query when no sh_leistungsart_id is given, and also when the
        /// query yields no value. Otherwise it returns the bool read via GetWBSLAktiv.
        /// </summary>
        public static bool IsWbsl(int? sh_leistungsart_id, CDbObjectFactory dbObjectFactory)
        {
            bool? result = null;
            if (sh_leistungsart_id.HasValue)
            {
                string sCmd = SqlStatementsDossier.GetWBSLAktiv(sh_leistungsart_id.Value);
                CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref result);
            }
            return result.HasValue ? result.Value : false;
        }

        /// <summary>
        /// Only the presence of a value decides the result. Any non-null scalar, even false, yields
        /// true, and no value yields false.
        /// </summary>
        public static bool HasAnfangszustand(int nShDossierId, CDbObjectFactory dbObjectFactory)
        {
            bool? result = null;
            string sCmd = SqlStatementsDossier.GetHasAnfangszustand(nShDossierId);
            CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref result);
            if (result.HasValue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the Neubezueger update inside dbTransaction. rows starts at 0 and is returned as
        /// CDbHelper leaves it, as the affected row count.
        /// </summary>
        public static int SetNeubezueger(int nShDossierId, int nVersion, int nNeubezueger, CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
        {
            int rows = 0;
            string sCmd = SqlStatementsDossier.GetUpdateNeubezueger(nShDossierId, nVersion, nNeubezueger);
            CDbHelper.ExecuteNonQuery(dbTransaction, sCmd, ref rows);
            return rows;
        }

        /// <summary>
        /// Sets b_bearbeitet to nBearbeitet on one version of every listed dossier in a single
        /// UPDATE, with the ids joined into the IN clause by GetIdList. For example, ids 4 and 9
        /// with version 0 and nBearbeitet 1 give SET b_bearbeitet = 1 WHERE sh_dossier_id IN (4 and
        /// 9 as formatted by GetIdList) AND version = 0. Returns the affected row count.
        /// </summary>
        public static int SetBearbeitetFlag(List<int> dossier_ids, int nVersion, int nBearbeitet, CDbObjectFactory dbObjectFactory)
        {
            int rows = 0;
            string idlist = dossier_ids.GetIdList();
            string sCmd = string.Format("UPDATE sh_dossier SET b_bearbeitet = {0} WHERE sh_dossier_id IN ({1}) AND version = {2}", nBearbeitet, idlist, nVersion);
            CDbHelper.ExecuteNonQuery(dbObjectFactory, sCmd, ref rows);
            return rows;
        }

        /// <summary>
        /// Clears the flag on every row where it is 1, across all dossiers and versions, and
        /// returns how many rows changed.
        /// </summary>
        public static int ResetBearbeitetFlagForAllDossiers(CDbObjectFactory dbObjectFactory)
        {
            int rows = 0;
            string sCmd = "UPDATE sh_dossier SET b_bearbeitet = 0 WHERE b_bearbeitet = 1";
            CDbHelper.ExecuteNonQuery(dbObjectFactory, sCmd, ref rows);
            return rows;
        }

        /// <summary>
        /// All deletes share one transaction on a new connection, which is committed after the loop
        /// and rolled back when a DbException reaches the catch. Each key must carry non-null int
        /// values for sh_dossier.sh_dossier_id and sh_dossier.version. The result is the outcome of
        /// the last delete call, and false for an empty key list, where nothing runs.
        /// </summary>
        public static bool DeleteDossiers(List<CDbKey> keys, CDbObjectFactory dbObjectFactory)
        {
            int rows = 0;
            bool bSqlOk = false;
            string sCmd = string.Empty;

            using (DbConnection connection = dbObjectFactory.CreateConnection())
            {
                connection.Open();
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        foreach (CDbKey key in keys)
                        {
                            int nDossierId = (int)key.GetDbValue("sh_dossier.sh_dossier_id").Value;
                            int nVersion = (int)key.GetDbValue("sh_dossier.version").Value;
                            // Version 0 uses the one-argument DeleteShDossier overload, and every
                            // other version uses the overload that also takes the version.
                            if (nVersion == 0)
                            {
                                sCmd = SqlStatementsDossier.DeleteShDossier(nDossierId);
                            }
                            else
                            {
                                sCmd = SqlStatementsDossier.DeleteShDossier(nDossierId, nVersion);
                            }

                            // sCmd is assigned before each call, so the catch traces the statement
                            // that failed.
                            bSqlOk = CDbHelper.ExecuteNonQuery(transaction, sCmd, ref rows);
                        }
                        transaction.Commit();
                    }
                    catch (DbException de)
                    {
                        transaction.Rollback();
                        CTrace.TraceException(de.StackTrace, de.Message, sCmd);
                    }
                }
            }
            return bSqlOk;
        }

        /// <summary>
        /// Deletes one dossier version in its own connection and transaction. Unlike
        /// DeleteDossiers, it always passes the version, including 0. Returns the ExecuteNonQuery
        /// outcome, or false after a traced DbException.
        /// </summary>
        public static bool DeleteDossier(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory)
        {
            int rows = 0;
            bool bSqlOk = false;
            string sCmd = string.Empty;
            using (DbConnection connection = dbObjectFactory.CreateConnection())
            {
                connection.Open();
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        sCmd = SqlStatementsDossier.DeleteShDossier(nShDossierId, nVersion);
                        bSqlOk = CDbHelper.ExecuteNonQuery(transaction, sCmd, ref rows);
                        transaction.Commit();
                    }
                    catch (DbException de)
                    {
                        transaction.Rollback();
                        CTrace.TraceException(de.StackTrace, de.Message, sCmd);
                    }
                }
            }
            return bSqlOk;
        }

        public static bool IsAnfangszustandMissing(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory)
        {
            bool? result = null;
            string sCmd = SqlStatementsDossier.IsAnfangszustandMissing(nShDossierId, nVersion);
            CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref result);
            if (result.HasValue)
            {
                return true; // "Anfangszustand" missing
            }
            return false; // "Anfangszustand" is present
        }

        /// <summary>
        /// Picks the Stichtag check from nShLeistungsartId. Without an id nothing is queried and
        /// the result is false. When IsWbsl is false, IsStichtagMissingWsh is used; otherwise
        /// IsStichtagMissingAlbv is used when IsALBV holds and IsStichtagMissingWbsl when it does
        /// not.
        /// </summary>
        public static bool IsStichtagMissing(int nShDossierId, int nVersion, int? nShLeistungsartId, CDbObjectFactory dbObjectFactory)
        {
            bool? result = null;
            if (nShLeistungsartId.HasValue)
            {
                bool bWBSLRequired = IsWbsl(nShLeistungsartId, dbObjectFactory);
                string sCmd = string.Empty;
                if (!bWBSLRequired)
                {
                    sCmd = SqlStatementsDossier.IsStichtagMissingWsh(nShDossierId, nVersion);
                }
                else
                {
                    if (!BoShLeistungsart.IsALBV(nShLeistungsartId))
                    {
                        sCmd = SqlStatementsDossier.IsStichtagMissingWbsl(nShDossierId, nVersion);
                    }
                    else
                    {
                        sCmd = SqlStatementsDossier.IsStichtagMissingAlbv(nShDossierId, nVersion);
                    }
                }
                if (sCmd != string.Empty)
                {
                    CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref result);
                }
            }

            if (result.HasValue)
            {
                return true; // "Stichtag" missing
            }
            return false; // "Stichtag" is present
        }

        /// <summary>
        /// Loads the dossier keys via GetShDossiers, with the id in column 0 and the version in
        /// column 2. It then calls LoadAll on each dossier after that reader and its connection
        /// have been disposed.
        /// </summary>
        public static List<ShDossierEx> GetAnfangszustandDossiersForExport(int nYear, int nSozialleistungstraegerId, CDbObjectFactory dbObjectFactory)
        {
            string sCmd = SqlStatements.GetDossiersAnfangszustandForExportSelectCommand(nYear, nSozialleistungstraegerId);
            List<ShDossierEx> dossiers = GetShDossiers(sCmd, 0, 2, dbObjectFactory);
            dossiers.ForEach(x => x.LoadAll(dbObjectFactory, true));
            return dossiers;
        }

        /// <summary>
        /// Same flow as GetAnfangszustandDossiersForExport, using the Stichtag export select.
        /// </summary>
        public static List<ShDossierEx> GetStichtagDossiersForExport(int nYear, int nSozialleistungstraegerId, CDbObjectFactory dbObjectFactory)
        {
            string sCmd = SqlStatements.GetDossiersStichtagForExportSelectCommand(nYear, nSozialleistungstraegerId);
            List<ShDossierEx> dossiers = GetShDossiers(sCmd, 0, 2, dbObjectFactory);
            dossiers.ForEach(x => x.LoadAll(dbObjectFactory, true));
            return dossiers;
        }

        /// <summary>
        /// Collects every version-0 row whose dossiernummer is shared by more than one row and
        /// passes them to dbo.sp_update_dossiernummer. The window count groups rows by
        /// dossiernummer, so three rows sharing 12 each get cnt 3 and all three are selected. NULL
        /// numbers count as 0 and stay out. Nothing is caught here, so errors reach the caller.
        /// </summary>
        public static void DossiernummerBereinigen(CDbObjectFactory dbObjectFactory)
        {
            string sCmd = @"SELECT t.sh_dossier_id, t.version FROM
                (
                    SELECT sh_dossier_id, version, COUNT(dossiernummer) OVER (PARTITION BY dossiernummer) as cnt
                    FROM sh_dossier
                    WHERE version = 0
                )t
                where t.cnt > 1";
            DataTable table = new DataTable();
            DbCommand cmd = dbObjectFactory.CreateCommand(sCmd);
            DbDataAdapter adapter = dbObjectFactory.CreateDataAdapter(cmd);
            using (var connection = cmd.Connection)
            {
                // The connection is opened before Fill so the adapter leaves it open for the
                // procedure call. The using block closes it at the end.
                connection.Open();
                adapter.Fill(table);
                DbCommand cmdx = dbObjectFactory.CreateCommand(connection);
                cmdx.CommandText = "dbo.sp_update_dossiernummer";
                cmdx.CommandType = CommandType.StoredProcedure;
                // The cast to SqlCommand needs a SqlClient factory. The DataTable's two columns,
                // id and then version, are matched by position to dbo.DossierIdTableType.
                var param = ((System.Data.SqlClient.SqlCommand)cmdx).Parameters.AddWithValue("@dossier_ids", table);
                param.SqlDbType = SqlDbType.Structured;
                param.TypeName = "dbo.DossierIdTableType";
                cmdx.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets the identity value for Dossiernummer one past the current maximum, so a maximum of
        /// 57 gives 58 and an empty table, read as 0, gives 1. Returns the procedure's check value.
        /// </summary>
        public static int SetNewIdentityValueFromMaxDossiernummer(CDbObjectFactory dbObjectFactory)
        {
            int nNewIdentityValue = 0;
            nNewIdentityValue = GetMaxDossiernummer(dbObjectFactory);
            return SetNewIdentityValueForDossiernummer(dbObjectFactory, (nNewIdentityValue == 0 ? 1 : nNewIdentityValue + 1));
        }

        /// <summary>
        /// Resets to 1 only when sh_dossier has no rows, and returns true only if the procedure's
        /// check value then equals 1. When rows exist, the procedure is not called and the result
        /// is false.
        /// </summary>
        public static bool ResetIdentityValueDossiernummer(CDbObjectFactory dbObjectFactory)
        {
            int newIdentityValue = 0;
            const int resetValue = 1;
            if (GetDossierCount(dbObjectFactory) == 0)
            {
                newIdentityValue = SetNewIdentityValueForDossiernummer(dbObjectFactory, resetValue);
            }
            return newIdentityValue == resetValue;
        }

        public static int SetNewIdentityValueForDossiernummer(CDbObjectFactory dbObjectFactory, int nNewIdentityValue)
        {
            int checkValue = 0;
            using (System.Data.SqlClient.SqlCommand cmd1 = (System.Data.SqlClient.SqlCommand)dbObjectFactory.CreateCommand("dbo.sp_set_new_identity_dossiernummer"))
            using (cmd1.Connection)
            {
                cmd1.Connection.Open();
                cmd1.CommandType = CommandType.StoredProcedure;
                cmd1.Parameters.AddWithValue("@value", nNewIdentityValue);
                cmd1.Parameters.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@check_value", Direction = ParameterDirection.Output, SqlDbType = SqlDbType.Int });
                cmd1.ExecuteNonQuery();
                checkValue = Convert.ToInt32(cmd1.Parameters["@check_value"].Value);
            }
            return checkValue;
        }

        /// <summary>
        /// nResult starts at 0, and GetValueOrDefault turns a missing value into 0, so an empty
        /// table reports 0.
        /// </summary>
        public static int GetMaxDossiernummer(CDbObjectFactory dbObjectFactory)
        {
            Int32? nResult = 0;
            string sCmd = "SELECT max(dossiernummer) FROM sh_dossier";
            CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref nResult);
            return nResult.GetValueOrDefault();
        }

        public static int GetDossierCount(CDbObjectFactory dbObjectFactory)
        {
            Int32? nResult = 0;
            string sCmd = "SELECT count(*) FROM sh_dossier";
            CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref nResult);
            return nResult.Value; // must have value because "count(*)" is called
        }

        /// <summary>
        /// Builds bare ShDossierEx objects holding only an id and a version, read from the given
        /// column positions. Both columns must be non-null ints because GetInt32 is used. The
        /// constructor gets false where GetDossiersForTransfer passes bIsJuraVersion. Errors are
        /// not caught and go to the caller, and the reader, command and connection are disposed by
        /// using.
        /// </summary>
        private static List<ShDossierEx> GetShDossiers(string sSelectCommand, int nDossierIdIndex, int nVersionIndex, CDbObjectFactory dbObjectFactory)
        {
            List<ShDossierEx> lResult = new List<ShDossierEx>();
            using (DbCommand cmd = dbObjectFactory.CreateCommand(sSelectCommand))
            using (cmd.Connection)
            {
                cmd.Connection.Open();
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ShDossierEx shDossier = new ShDossierEx(false);
                        shDossier.ShDossierId = dr.GetInt32(nDossierIdIndex);
                        shDossier.Version = dr.GetInt32(nVersionIndex);
                        lResult.Add(shDossier);
                    }
                }
            }
            return lResult;
        }
    }
}
