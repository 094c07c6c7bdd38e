/*
 * Works with the Notiz rows of one dossier version. QueryNewKey obtains the next Notiz id from a
 * scalar query. GetNotizenIds lists the existing ids from column 0 as boxed ints in an ArrayList,
 * traces errors, and closes its connection in finally.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using System;
using System.Collections;
using System.Data.Common;

namespace SOSTAT.Services.Repository
{
    public class BoNotiz
    {
        /// <summary>
        /// Returns true and writes nNotizId only when ExecuteScalar reports success. On failure,
        /// nNotizId keeps the value the caller passed in.
        /// </summary>
        public static bool QueryNewKey(int nShDossierId, int nVersion, ref int nNotizId, CDbObjectFactory dbObjectFactory)
        {
            bool bIsOk = false;
            string sCmd = SqlStatements.GetNotizNextKeySelectCommand(nShDossierId, nVersion);
            Int32? nResult = null;
            if (CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref nResult) == true)
            {
                nNotizId = (int)nResult;
                bIsOk = true;
            }
            return bIsOk;
        }

        /// <summary>
        /// Liest alle Notizen Ids
        /// </summary>
        public static ArrayList GetNotizenIds(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory)
        {
            DbCommand cmd = null;
            ArrayList lNotizenIds = new ArrayList();
            try
            {
                string sCmd = SqlStatements.GetNotizenIdsSelectCommand(nShDossierId, nVersion);
                cmd = dbObjectFactory.CreateCommand(sCmd);
                cmd.Connection.Open();
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    int nNotizId = dr.GetInt32(0);
                    lNotizenIds.Add(nNotizId);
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
            return lNotizenIds;
        }
    }
}
