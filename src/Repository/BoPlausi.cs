/*
 * Reads and runs data-quality checks ("Plausi") on dossiers in the database. Each method builds a
 * command from a SqlStatements builder or the `sp_plausis` procedure and runs it on a connection
 * from the given CDbObjectFactory. Except for the transaction overload of ExecutePlausis, each
 * method opens that connection itself and closes it in `finally`. Database and other errors never
 * reach the caller: they are traced with CTrace, and the method returns its default or partly
 * filled result. The class keeps no state, so its calls can come in any order.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Windows.Forms;

namespace SOSTAT.Services.Repository
{
    public class BoPlausi
    {
        /// <summary>
        /// The integer values matter because GetLatestPlausiSource casts the stored number straight
        /// into this enum, and it maps a missing value to None (0).
        /// </summary>
        public enum ePlausiSource
        {
            None = 0,
            SOSTAT = 1,
            PlausEx = 2,
        }

        /// <summary>
        /// Returns one three-part key per row of the dossier query for the given survey year and
        /// carrier id. On any failure it returns the keys read before the error, or an empty list,
        /// and never null.
        /// </summary>
        public static List<CDbKey> GetPlausiDossiersKeys(CDbObjectFactory dbObjectFactory, int nErhebungsjahr, int nSozialleistungstraegerId)
        {
            DbCommand dbCommand = null;
            List<CDbKey> lstDbKeys = new List<CDbKey>();

            try
            {
                string sSelect = SqlStatements.GetPlausiDossiersSelectCommand(nErhebungsjahr, nSozialleistungstraegerId);
                dbCommand = dbObjectFactory.CreateCommand(sSelect);
                dbCommand.Connection.Open();
                DbDataReader dbDataReader = dbCommand.ExecuteReader();

                while (dbDataReader.Read())
                {
                    CDbKey dbKey = new CDbKey();

                    // Each key element is named after its result column, so the key's element
                    // names follow the SELECT's column names. All three columns must be non-null
                    // integers, or GetInt32 throws and the loop ends.
                    dbKey.AddKeyElement(new CDbValueInt32(dbDataReader.GetName(0), dbDataReader.GetInt32(0)));
                    dbKey.AddKeyElement(new CDbValueInt32(dbDataReader.GetName(1), dbDataReader.GetInt32(1)));
                    dbKey.AddKeyElement(new CDbValueInt32(dbDataReader.GetName(2), dbDataReader.GetInt32(2)));

                    lstDbKeys.Add(dbKey);
                }
            }

            catch (DbException ex)
            {
                // The trace includes the SQL text when the command was already created. Keys added
                // before the error stay in the returned list.
                CTrace.TraceException(ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            finally
            {
                // close the connection
                if (dbCommand != null && dbCommand.Connection != null)
                {
                    // The connection is closed even when the reader was never created or the query
                    // failed half-way.
                    dbCommand.Connection.Close();
                }
            }

            return lstDbKeys;
        }


        /// <summary>
        /// Plausis ausführen (bei Import aus XML kann man teilweise noch Plausi ausführen)
        /// </summary>
        /// <param name="nUserId"></param>
        /// <param name="nShDossierId"></param>
        /// <param name="nVersion"></param>
        /// <param name="sTeilplausi"></param>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        public static bool ExecutePlausis(int nUserId, int nShDossierId, int nVersion, string sTeilplausi, CDbObjectFactory dbObjectFactory)
        {
            // Stays false unless the procedure call returns a reader, so any traced exception
            // makes the method report failure.
            bool bResult = false;
            DbCommand dbCommand = null;
            string sSqlStoreProcedure = "sp_plausis";

            try
            {
                dbCommand = dbObjectFactory.CreateCommand(sSqlStoreProcedure);
                dbCommand.CommandType = CommandType.StoredProcedure;

                DbParameter dbParameter0 = dbObjectFactory.CreateParameter("@USERID", DbType.Int32, ParameterDirection.Input);
                dbParameter0.Value = nUserId;
                dbCommand.Parameters.Add(dbParameter0);

                DbParameter dbParameter1 = dbObjectFactory.CreateParameter("@DOSSID", DbType.Int32, ParameterDirection.Input);
                dbParameter1.Value = nShDossierId;
                dbCommand.Parameters.Add(dbParameter1);

                DbParameter dbParameter2 = dbObjectFactory.CreateParameter("@VERSION", DbType.Int32, ParameterDirection.Input);
                dbParameter2.Value = nVersion;
                dbCommand.Parameters.Add(dbParameter2);

                // Both overloads always pass null for the second version parameter. Only the first
                // version comes from the caller.
                DbParameter dbParameter3 = dbObjectFactory.CreateParameter("@VERSION2", DbType.Int32, ParameterDirection.Input);
                dbParameter3.Value = null;
                dbCommand.Parameters.Add(dbParameter3);

                DbParameter dbParameter4 = dbObjectFactory.CreateParameter("@TEILPLAUSI", DbType.String, ParameterDirection.Input);
                dbParameter4.Value = sTeilplausi;
                dbCommand.Parameters.Add(dbParameter4);

                dbCommand.Connection.Open();
                // The timeout of 300 seconds is set after Open but before execution, which is all
                // it needs to apply.
                dbCommand.CommandTimeout = 300;
                DbDataReader dbDataReader = dbCommand.ExecuteReader();

                // Any rows the procedure returns are not read. The reader is closed at once, and
                // getting it back counts as success.
                if (dbDataReader != null)
                {
                    dbDataReader.Close();
                    bResult = true;
                }
            }

            catch (DbException ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, sSqlStoreProcedure);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            finally
            {
                // close the connection
                if (dbCommand != null)
                {
                    // The connection opened above is closed here whether the call succeeded or
                    // not. The transaction overload leaves this to its caller.
                    dbCommand.Connection.Close();
                }
            }

            return bResult;
        }

      
        /// <summary>
        /// Same procedure call as the overload above, but it runs on the caller's transaction and
        /// connection. It does not open or close the connection, and commit or rollback stays with
        /// the caller. A null transaction throws when its connection is read, and that is traced,
        /// so the method returns false.
        /// </summary>
        public static bool ExecutePlausis(int nUserId, int nShDossierId, int nVersion, string sTeilplausi, CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
        {
            bool bResult = false;
            DbCommand dbCommand = null;
            string sSqlStoreProcedure = "sp_plausis";

            try
            {
                dbCommand = dbObjectFactory.CreateCommand(sSqlStoreProcedure);
                dbCommand.CommandType = CommandType.StoredProcedure;

                DbParameter dbParameter0 = dbObjectFactory.CreateParameter("@USERID", DbType.Int32, ParameterDirection.Input);
                dbParameter0.Value = nUserId;
                dbCommand.Parameters.Add(dbParameter0);

                DbParameter dbParameter1 = dbObjectFactory.CreateParameter("@DOSSID", DbType.Int32, ParameterDirection.Input);
                dbParameter1.Value = nShDossierId;
                dbCommand.Parameters.Add(dbParameter1);

                DbParameter dbParameter2 = dbObjectFactory.CreateParameter("@VERSION", DbType.Int32, ParameterDirection.Input);
                dbParameter2.Value = nVersion;
                dbCommand.Parameters.Add(dbParameter2);

                DbParameter dbParameter3 = dbObjectFactory.CreateParameter("@VERSION2", DbType.Int32, ParameterDirection.Input);
                dbParameter3.Value = null;
                dbCommand.Parameters.Add(dbParameter3);

                DbParameter dbParameter4 = dbObjectFactory.CreateParameter("@TEILPLAUSI", DbType.String, ParameterDirection.Input);
                dbParameter4.Value = sTeilplausi;
                dbCommand.Parameters.Add(dbParameter4);

                // The command must be enlisted in the transaction. Its connection is replaced by
                // the transaction's, so that the procedure sees the caller's uncommitted changes.
                dbCommand.Transaction = dbTransaction;
                dbCommand.Connection = dbTransaction.Connection;
                // This overload allows up to 3000 seconds, ten times the 300 of the overload
                // without a transaction.
                dbCommand.CommandTimeout = 3000;
                DbDataReader dbDataReader = dbCommand.ExecuteReader();

                if (dbDataReader != null)
                {
                    dbDataReader.Close();
                    bResult = true;
                }
            }

            catch (DbException ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, sSqlStoreProcedure);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            // There is no `finally` here on purpose: closing the shared connection would break the
            // caller's open transaction.
            return bResult;
        }

        /// <summary>
        /// Reads one number for the dossier and version and turns it into an ePlausiSource. If no
        /// value is found, the result is None.
        /// </summary>
        public static ePlausiSource GetLatestPlausiSource(CDbObjectFactory dbObjectFactory, int nshDossierId, int nVersion)
        {
            int? nPlausiSource = null;
            string sql = SqlStatements.GetLatestPlausiSourceSelectCommand(nshDossierId, nVersion);
            CDbHelper.ExecuteScalar(dbObjectFactory, sql, ref nPlausiSource);
            // A null scalar becomes 0, that is None. For example, a stored 2 returns PlausEx. A
            // number outside 0 to 2 still casts, and gives an enum value with no name.
            nPlausiSource = nPlausiSource ?? 0;
            return (ePlausiSource)nPlausiSource.Value;
        }

        /// <summary>
        /// Collects the message ids for the dossier version as boxed ints in an ArrayList. On
        /// failure it returns the ids read so far, or an empty list.
        /// </summary>
        internal static ArrayList GetPlausiIds(int shDossierId, int version, CDbObjectFactory dbObjectFactory)
        {
            DbCommand dbCommand = null;
            ArrayList plausiIds = new ArrayList();

            try
            {
                string sSelect = SqlStatements.GetPlausimeldungIdsSelectCommand(shDossierId, version);
                dbCommand = dbObjectFactory.CreateCommand(sSelect);
                dbCommand.Connection.Open();
                DbDataReader dbDataReader = dbCommand.ExecuteReader();

                while (dbDataReader.Read())
                {
                    // Only the first column is read, and it must be a non-null integer.
                    int nShPlausiId = dbDataReader.GetInt32(0);
                    plausiIds.Add(nShPlausiId);
                }
            }

            catch (DbException ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            finally
            {
                // close the connection
                if (dbCommand != null && dbCommand.Connection != null)
                {
                    dbCommand.Connection.Close();
                }
            }
            return plausiIds;
        }
    }
}
