/*
 * Attaches filter colours to variables by reading the Filterfarben select row by row. For each row
 * whose Feldnr in column 0 is a key of variableList, the id from column 1 and the
 * Variable.FilterValue parsed from column 2 are added to that variable's FilterValues. Rows for
 * other Feldnr values are skipped, and the passed dictionary is changed and returned. Any error is
 * traced, stops reading, and keeps the entries added so far.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace SOSTAT.Services.Repository
{
    public static class BoFilter
    {
        /// <summary>
        /// Holt die Farbfilter Liste
        /// </summary>
        public static Dictionary<string, Variable> GetFilterfarben(Dictionary<string, Variable> variableList, CDbObjectFactory dbObjectFactory)
        {
            DbCommand cmd = null;
            try
            {
                string sCmd = SqlStatements.GetFilterfarbenSelectCommand();
                cmd = dbObjectFactory.CreateCommand(sCmd);
                cmd.Connection.Open();
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    Filterfarbe farbe = new Filterfarbe();
                    string sFeldnr = dr.GetString(0);
                    if (variableList.ContainsKey(sFeldnr))
                    {
                        int nFilterfarbeId = dr.GetInt32(1);
                        // Enum.Parse needs the stored text to match a FilterValue member name
                        // exactly, including case. An unknown name throws and ends the loop in the
                        // general catch.
                        var eFarbe = (Variable.FilterValue)Enum.Parse(typeof(Variable.FilterValue), dr.GetString(2));
                        variableList[sFeldnr].FilterValues.Add(nFilterfarbeId, eFarbe);
                    }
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
            return variableList;
        }
    }
}
