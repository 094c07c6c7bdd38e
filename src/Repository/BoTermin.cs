/*
 * Reads the termin ids of one dossier version into an ArrayList. The command text comes from
 * SqlStatements, and the connection is opened for the read and closed in finally. Errors are
 * traced and swallowed, so the caller receives the ids read so far, or an empty list.
 */
using System;
using System.Data;
using System.Data.Common;
using Concevis.Data.Common;
using System.Collections;
using Concevis.Diagnostics;
using SOSTAT.Services.Extensions;
using SOSTAT.Entities;

namespace SOSTAT.Services.Repository
{
    public class BoTermin
    {
        #region internal methods

        internal static ArrayList GetTerminIds(int shDossierId, int version, CDbObjectFactory dbObjectFactory)
        {
            DbCommand command = null;
            var terminIds = new ArrayList();

            try
            {
                var commandText = SqlStatements.GetTerminIdsSelectCommand(shDossierId, version);
                command = dbObjectFactory.CreateCommand(commandText);
                command.Connection.Open();

                var rdr = command.ExecuteReader();

                while (rdr.Read())
                {
                    var nTerminId = rdr.GetInt32(0);
                    // ArrayList stores each int boxed, so callers must cast the elements back to
                    // int.
                    terminIds.Add(nTerminId);
                }
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, command == null ? "" : command.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                // Closing in finally releases the connection even when the read fails partway.
                if (command != null && command.Connection != null)
                    command.Connection.Close();
            }

            return terminIds;
        }

        #endregion internal methods
    }
}
