/*
 * Reads help texts in two ways: by Feldnr with a Leistungsfilter id, or by help id with an
 * optional Leistungsfilter id. Both go through SqlStatements.GetHelpTextSelectCommand with the
 * language id. Each overload opens a connection from the factory, takes the text from column 4,
 * traces a note when the text ends up empty, traces errors, and closes the connection in finally.
 * The result is never null, and an empty string stands for either a missing text or a failure.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using System;
using System.Data.Common;

namespace SOSTAT.Services.Repository
{
    public static class BoHelp
    {
        public static string GetHelpText(string sFeldnr, int nLeistungsfilterId, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            DbCommand cmd = null;
            string sTooltip = string.Empty;
            try
            {
                string sCmd = SqlStatements.GetHelpTextSelectCommand(dbValueSpracheId, dbObjectFactory, sFeldnr, nLeistungsfilterId);
                cmd = dbObjectFactory.CreateCommand(sCmd);
                cmd.Connection.Open();
                DbDataReader dr = cmd.ExecuteReader();
                // If several rows come back, the loop keeps overwriting, so the text of the last
                // row wins. A NULL in column 4 counts as empty.
                while (dr.Read())
                {
                    sTooltip = dr.IsDBNull(4) ? "" : dr.GetString(4);
                }
                // The trace only records the gap, and the caller still receives an empty string.
                if (sTooltip == string.Empty)
                {
                    CTrace.TraceInfo(string.Format("Helptext for FeldNr '{0}' and Leistungsfilter {1}' is missing\n", sFeldnr, nLeistungsfilterId));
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
            return sTooltip;
        }

        /// <summary>
        /// Liest den Helptext mithilfe der nHelpId
        /// </summary>
        public static string GetHelpText(int? nHelpId, int? nLeistungsfilterId, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            DbCommand cmd = null;
            string sTooltip = string.Empty;
            // Without a help id, nothing is queried or traced and an empty string is returned.
            if (nHelpId.HasValue)
            {
                try
                {
                    string sCmd = SqlStatements.GetHelpTextSelectCommand(dbValueSpracheId, dbObjectFactory, nHelpId.Value, nLeistungsfilterId);
                    cmd = dbObjectFactory.CreateCommand(sCmd);
                    cmd.Connection.Open();
                    DbDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        sTooltip = dr.IsDBNull(4) ? "" : dr.GetString(4);
                    }
                    if (sTooltip == string.Empty)
                    {
                        CTrace.TraceInfo(string.Format("Helptext for HelpId '{0}' and Leistungsfilter {1}' is missing\n", nHelpId, nLeistungsfilterId));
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
            }
            return sTooltip;
        }
    }
}
