/*
 * Builds the variable catalogue of one language as a dictionary keyed by variable number. Each row
 * fills a Variable with a table and field name and a description. It also gets a filter rule and
 * an active rule, each with its comma-separated parameter list and date, plus an initial filter
 * colour. The connection is opened for the read and closed in finally, and errors are traced while
 * the dictionary read so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Concevis.Data.Common;
using SOSTAT.Entities;
using Concevis.Diagnostics;

namespace SOSTAT.Services.Repository
{
    public static class BoVariable
    {
        #region public methods

        /// <summary>
        /// Loads the variable list from the database.
        /// </summary>
        /// <param name="dbObjectFactory">The db object factory.</param>
        /// <param name="nSpracheId">The n sprache id.</param>
        /// <returns></returns>
        public static Dictionary<string, Variable> GetVariableList(CDbObjectFactory dbObjectFactory, int nSpracheId)
        {
            DbCommand command = null;
            Dictionary<string, Variable> variableList = new Dictionary<string, Variable>();

            try
            {
                string commandText = SqlStatements.GetVariableSelectCommand(nSpracheId);
                command = dbObjectFactory.CreateCommand(commandText);
                command.Connection.Open();

                DbDataReader rdr = command.ExecuteReader();

                while (rdr.Read())
                {
                    Variable variable = new Variable();
                    // Columns 0 and 1 are read without a null check. A NULL there throws and ends
                    // the load through the catch blocks.
                    variable.Variablenr = rdr.GetString(0);
                    variable.Feldnr = rdr.GetString(1);
                    variable.Tabelle = rdr.IsDBNull(2) ? "" : rdr.GetString(2);
                    variable.Feld = rdr.IsDBNull(3) ? "" : rdr.GetString(3);
                    variable.Bezeichnung = rdr.IsDBNull(4) ? "" : rdr.GetString(4);

                    //// Filterregel
                    variable.Filterregel = rdr.IsDBNull(5) ? "" : rdr.GetString(5);
                    string sFilterParameterList = rdr.IsDBNull(6) ? "" : rdr.GetString(6);
                    // Only a non-empty string is split. "a,b" adds "a" and "b", while "a,,b" adds
                    // an empty entry between them because Split keeps blanks. An empty column
                    // leaves the list as it was.
                    if (sFilterParameterList.Length > 0)
                    {
                        var list = sFilterParameterList.Split(new[] { ',' }).ToList();
                        variable.FilterParameterList.AddRange(list);
                    }
                    // A NULL date is stored as DateTime.MinValue.
                    variable.FilterDat = rdr.IsDBNull(7) ? DateTime.MinValue : rdr.GetDateTime(7);

                    //// Aktivregel
                    variable.Aktivregel = rdr.IsDBNull(8) ? "" : rdr.GetString(8);
                    string sAktivParameterList = rdr.IsDBNull(9) ? "" : rdr.GetString(9);
                    if (sAktivParameterList.Length > 0)
                    {
                        var list = sAktivParameterList.Split(new[] { ',' }).ToList();
                        variable.AktivParameterList.AddRange(list);
                    }
                    variable.AktivDat = rdr.IsDBNull(10) ? DateTime.MinValue : rdr.GetDateTime(10);

                    // The text must parse as a FilterValue name, or as a number, for Enum.TryParse
                    // to succeed. If it is NULL or does not parse, FilterfarbeAnfangszustand keeps
                    // its default value.
                    if (!rdr.IsDBNull(11) && Enum.TryParse(rdr.GetString(11), out Variable.FilterValue filterValue))
                        variable.FilterfarbeAnfangszustand = filterValue;

                    // A repeated variable number makes Add throw, which stops the load at that
                    // row.
                    variableList.Add(variable.Variablenr, variable);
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
                if (command != null && command.Connection != null)
                    command.Connection.Close();
            }

            return variableList;
        }

        #endregion public methods
    }
}
