/*
 * Loads the sections of one language into a dictionary keyed by section id, using a command built
 * from SqlStatements. The connection is opened before the read and closed in the finally block.
 * Errors are traced and swallowed, so a failed load returns an empty or partial dictionary instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Concevis.Data.Common;
using SOSTAT.Entities;
using Concevis.Diagnostics;

namespace SOSTAT.Services.Repository
{
    public static class BoSektion
    {
        #region public methods

        /// <summary>
        /// Retrieves all section from table "Sektion" and stores them into a dictionary
        /// </summary>
        /// <param name="dbObjectFactory"></param>
        /// <param name="nSpracheId"></param>
        /// <returns></returns>
        public static Dictionary<int, Sektion> GetSektionList(CDbObjectFactory dbObjectFactory, int nSpracheId)
        {
            DbCommand command = null;
            Dictionary<int, Sektion> sektionList = new Dictionary<int, Sektion>();

            try
            {
                string commandText = SqlStatements.GetSektionSelectCommand(nSpracheId);
                command = dbObjectFactory.CreateCommand(commandText);
                command.Connection.Open();

                DbDataReader rdr = command.ExecuteReader();

                while (rdr.Read())
                {
                    Sektion sektion = new Sektion();
                    sektion.SektionId = rdr.GetInt32(0);
                    sektion.Bezeichnung = rdr.IsDBNull(1) ? "" : rdr.GetString(1);
                    // A NULL help id is kept as null, not turned into a number, so HelpId has no
                    // value for such sections.
                    sektion.HelpId = rdr.IsDBNull(2) ? null : (int?)rdr.GetInt32(2);

                    // A duplicate section id makes Add throw, which ends the loop through the
                    // general catch and keeps the sections read before it.
                    sektionList.Add(sektion.SektionId, sektion);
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
                // This runs after success and after failure. The null check covers CreateCommand
                // throwing before command was assigned.
                if (command != null && command.Connection != null)
                    command.Connection.Close();
            }

            return sektionList;
        }

        #endregion public methods
    }
}
