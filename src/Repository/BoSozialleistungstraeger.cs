/*
 * Wraps single statements about one Sozialleistungstraeger: it inserts and deletes its
 * sh_zustaendigkeit rows, counts rows to answer yes/no questions and reads the highest id. Each
 * method gets its SQL text from SqlStatements or SqlStatementsImpex and runs it through CDbHelper
 * with the factory passed in. The class has no fields, so calls share no state and can come in any
 * order.
 */
using System;
using System.Data.Common;
using Concevis.Data.Common;
using Concevis.Diagnostics;
using SOSTAT.Entities;
using SOSTAT.Services.Extensions;
using SOSTAT.Services.Impex;

namespace SOSTAT.Services.Repository
{
    public class BoSozialleistungstraeger
   {
        #region public

        #region sh_zustaendigkeit

        public static bool InsertShZustaendigkeit(CDbObjectFactory dbObjectFactory, int sozialleistungstraeger_id, int nJahr)
        {
            var sql = SqlStatements.GetInsertShZustaendigkeitForEP(sozialleistungstraeger_id, nJahr);
            return CDbHelper.ExecuteNonQuery(dbObjectFactory, sql);

        }

        public static bool DeleteShZustaendigkeit(CDbObjectFactory dbObjectFactory, int sozialleistungstraeger_id)
        {
            var sql = SqlStatements.GetDeleteShZustaendigkeit(sozialleistungstraeger_id);
            return CDbHelper.ExecuteNonQuery(dbObjectFactory, sql);
        }

        public static bool ShZustaendigkeitExists(CDbObjectFactory dbObjectFactory, int sozialleistungstraeger_id, int gemeinde_id)
        {
            var sql = SqlStatements.GetShZustaendigkeitCount(sozialleistungstraeger_id, gemeinde_id);
            // The count starts at 0, so if ExecuteScalar leaves it unchanged the result is false.
            // A null count also fails the "> 0" test, because lifted comparisons with null are
            // false.
            int? nCount = 0;
            CDbHelper.ExecuteScalar(dbObjectFactory, sql, ref nCount);
            if (nCount > 0)
                return true;

            return false;
        }

        public static bool HasAktiveZustaendigkeiten(CDbObjectFactory dbObjectFactory, int sozialleistungstraeger_id, int nActiveYear)
        {
            var sql = SqlStatements.GetAktiveGemeindeCount(sozialleistungstraeger_id, nActiveYear);
            int? nCount = 0;
            CDbHelper.ExecuteScalar(dbObjectFactory, sql, ref nCount);
            // Same pattern as ShZustaendigkeitExists: a count above zero gives true, and zero or
            // null gives false.
            if (nCount > 0)
                return true;

            return false;
        }
        #endregion

        public static Int32 GetMaxSozialleistungstraegerId(CDbObjectFactory dbObjectFactory)
        {
            String sql = SqlStatementsImpex.GetMaxSozialleistungstraegerSQL(0, -1);
            Int32? nCount = 0;
            CDbHelper.ExecuteScalar(dbObjectFactory, sql, ref nCount);
            // A null scalar result is mapped to 0, so nCount.Value below cannot throw and the
            // caller gets 0.
            if (nCount == null)
            {
                nCount = 0;
            }
            return nCount.Value;
        }
        #endregion
    }
}
