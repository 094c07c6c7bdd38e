/*
 * Reads the labels of one language into a dictionary keyed by label number. GetLabelList gets its
 * select text from SqlStatements and opens the command's connection. It copies each row into the
 * dictionary and closes the connection in finally. Errors are traced through CTrace and not
 * rethrown, so the caller gets the rows read before the failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Concevis.Data.Common;
using Concevis.Diagnostics;

namespace SOSTAT.Services.Repository
{
    public static class BoLabel
    {
        #region public methods

        /// <summary>
        /// Loads the label list from the database.
        /// </summary>
        /// <param name="dbObjectFactory">The db object factory.</param>
        /// <param name="nSpracheId">The n sprache id.</param>
        /// <returns></returns>
        public static Dictionary<string, string> GetLabelList(CDbObjectFactory dbObjectFactory, int nSpracheId)
        {
            DbCommand command = null;
            Dictionary<string, string> labelList = new Dictionary<string, string>();

            try
            {
                string commandText = SqlStatements.GetLabelSelectCommand(nSpracheId);
                command = dbObjectFactory.CreateCommand(commandText);
                command.Connection.Open();

                DbDataReader rdr = command.ExecuteReader();

                while (rdr.Read())
                {
                    string sLabelNr = rdr.GetString(0);
                    // A NULL text is stored as an empty string, so no value added here is null.
                    string sBezeichnung = rdr.IsDBNull(1) ? "" : rdr.GetString(1);

                    // Add throws on a repeated label number. The general catch below traces it,
                    // and the labels read before it are still returned.
                    labelList.Add(sLabelNr, sBezeichnung);
                }
            }
            catch (DbException dbEx)
            {
                // For database errors the command text is traced too, or an empty string if
                // CreateCommand never returned.
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, command == null ? "" : command.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if (command != null && command.Connection != null)
                    command.Connection.Close();
            }

            return labelList;
        }

        #endregion public methods
    }
}
