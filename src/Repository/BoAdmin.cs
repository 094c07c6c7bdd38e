/*
 * Static read helpers for user administration: groups, users, rights, and checks for whether a
 * group or user name exists. Each list method gets SQL text from SqlStatementsAdmin, creates a
 * command through the passed CDbObjectFactory, and opens that command's connection. It maps each
 * reader row by column position into Benutzergruppe, Benutzer or Recht objects in an untyped
 * ArrayList, then closes the connection in finally. Errors are traced through CTrace and
 * swallowed, so the caller gets whatever rows were read before the failure, possibly none. The two
 * existence checks instead run a scalar count through CDbHelper.ExecuteScalar.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using SOSTAT.Entities.Model;

namespace SOSTAT.Services.Repository
{
    /// <summary>
    /// Has only static methods and keeps no state; every list method opens and closes the
    /// connection of the command it creates itself.
    /// </summary>
    public class BoAdmin
    {
        // --- Get benutzergruppe --------------------------------------------------------------------
        public static ArrayList GetGroups(CDbObjectFactory dbObjectFactory)
        {
            // Starts as null so the catch blocks and finally can tell whether the command was ever
            // created.
            DbCommand dbCommand = null;
            var al = new ArrayList();

            try
            {
                string sSql = SqlStatementsAdmin.GetGroups();
                dbCommand = dbObjectFactory.CreateCommand(sSql);

                // The connection comes with the factory-made command and must be open before
                // ExecuteReader; the finally block closes it again.
                dbCommand.Connection.Open();
                DbDataReader dataReader = dbCommand.ExecuteReader();

                while (dataReader.Read())
                {
                    Benutzergruppe gruppe = new Benutzergruppe();
                    // Column 0 must be an integer and column 1 a non-NULL string. A NULL name
                    // throws, and the catch below stops the loop with the rows read so far kept.
                    gruppe.GruppenNr = dataReader.GetInt32(0);
                    gruppe.GruppenBez = dataReader.GetString(1);

                    al.Add(gruppe);
                }
            }
            catch (DbException dbEx)
            {
                // The SQL text is logged only if the command exists; if CreateCommand itself
                // threw, an empty string is passed instead.
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, (dbCommand == null ? "" : dbCommand.CommandText));
            }
            catch (Exception ex)
            {
                // Errors that are not database errors, such as a failed cast while mapping a row,
                // are logged without the SQL text.
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                // Skips closing when command creation failed. Otherwise it closes after success
                // and after a caught error alike.
                if ((dbCommand != null) && (dbCommand.Connection != null))
                {
                    dbCommand.Connection.Close();
                }
            }
            // Returned even after an error, so an empty list can mean either no rows or a failed
            // query.
            return al;
        }

        // --- Get Benutzer --------------------------------------------------------------------
        public static ArrayList GetBenutzer(CDbObjectFactory dbObjectFactory)
        {
            DbCommand dbCommand = null;
            var al = new ArrayList();

            try
            {
                string sSql = SqlStatementsAdmin.GetUser();
                dbCommand = dbObjectFactory.CreateCommand(sSql);

                dbCommand.Connection.Open();
                DbDataReader dataReader = dbCommand.ExecuteReader();

                while (dataReader.Read())
                {
                    Benutzer user = new Benutzer();
                    // The unboxing cast succeeds only when the provider returns an Int32. A long
                    // or decimal id throws InvalidCastException, which the general catch handles.
                    user.BenutzerNr = (int)dataReader.GetValue(0);
                    // Columns 1 to 6 are login name, password, last name, first name, phone and
                    // e-mail in that order. A NULL becomes "", so every string property is
                    // non-null.
                    user.BenutzerBez = dataReader.IsDBNull(1) ? "" : dataReader.GetString(1);
                    user.Pwd = dataReader.IsDBNull(2) ? "" : dataReader.GetString(2);
                    user.Nachname = dataReader.IsDBNull(3) ? "" : dataReader.GetString(3);
                    user.Vorname = dataReader.IsDBNull(4) ? "" : dataReader.GetString(4);
                    user.Tel = dataReader.IsDBNull(5) ? "" : dataReader.GetString(5);
                    user.Email = dataReader.IsDBNull(6) ? "" : dataReader.GetString(6);

                    al.Add(user);
                }
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, (dbCommand == null ? "" : dbCommand.CommandText));
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if ((dbCommand != null) && (dbCommand.Connection != null))
                {
                    dbCommand.Connection.Close();
                }
            }
            return al;
        }

        // --- Get BenutzerGruppe --------------------------------------------------------------------
        public static ArrayList GetUsersByGroup(int gruppe_id, CDbObjectFactory dbObjectFactory)
        {
            DbCommand dbCommand = null;
            var al = new ArrayList();

            try
            {
                // The group id is handed to the statement builder. Rows are mapped exactly as in
                // GetBenutzer, so the query must return the same seven-column layout.
                string sSql = SqlStatementsAdmin.GetUsersByGroup(gruppe_id);
                dbCommand = dbObjectFactory.CreateCommand(sSql);

                dbCommand.Connection.Open();

                DbDataReader dataReader = dbCommand.ExecuteReader();

                while (dataReader.Read())
                {
                    Benutzer user = new Benutzer();
                    user.BenutzerNr = (int)dataReader.GetValue(0);
                    user.BenutzerBez = dataReader.IsDBNull(1) ? "" : dataReader.GetString(1);
                    user.Pwd = dataReader.IsDBNull(2) ? "" : dataReader.GetString(2);
                    user.Nachname = dataReader.IsDBNull(3) ? "" : dataReader.GetString(3);
                    user.Vorname = dataReader.IsDBNull(4) ? "" : dataReader.GetString(4);
                    user.Tel = dataReader.IsDBNull(5) ? "" : dataReader.GetString(5);
                    user.Email = dataReader.IsDBNull(6) ? "" : dataReader.GetString(6);

                    al.Add(user);
                }
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, (dbCommand == null ? "" : dbCommand.CommandText));
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if ((dbCommand != null) && (dbCommand.Connection != null))
                {
                    dbCommand.Connection.Close();
                }
            }
            return al;
        }

        // --- Get Gruppe Of User --------------------------------------------------------------------
        public static ArrayList GetGroupsByUser(int user_id, CDbObjectFactory dbObjectFactory)
        {
            DbCommand dbCommand = null;
            var al = new ArrayList();

            try
            {
                // Rows are mapped like GetGroups, except the id is read with an unboxing cast
                // instead of GetInt32, so it must arrive as an Int32.
                string sSql = SqlStatementsAdmin.GetGroupsByUser(user_id);
                dbCommand = dbObjectFactory.CreateCommand(sSql);

                dbCommand.Connection.Open();

                DbDataReader dataReader = dbCommand.ExecuteReader();

                while (dataReader.Read())
                {

                    Benutzergruppe gruppe = new Benutzergruppe();
                    gruppe.GruppenNr = (int)dataReader.GetValue(0);
                    gruppe.GruppenBez = dataReader.GetString(1);

                    al.Add(gruppe);
                }
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, (dbCommand == null ? "" : dbCommand.CommandText));
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if ((dbCommand != null) && (dbCommand.Connection != null))
                {
                    dbCommand.Connection.Close();
                }
            }
            return al;
        }

        // --- Get Rechte nach Gruppe  --------------------------------------------------------------------
        public static ArrayList GetRightsByGroup(int gruppe_id, int sprache_id, CDbObjectFactory dbObjectFactory)
        {
            DbCommand dbCommand = null;
            var al = new ArrayList();

            try
            {
                // Both ids are handed to the statement builder. Each row yields a Recht from
                // column 0 (id, unboxed as Int32) and column 1 (a non-NULL string).
                string sSql = SqlStatementsAdmin.GetRightsByGroup(gruppe_id, sprache_id);
                dbCommand = dbObjectFactory.CreateCommand(sSql);

                dbCommand.Connection.Open();

                DbDataReader dataReader = dbCommand.ExecuteReader();

                while (dataReader.Read())
                {
                    Recht recht = new Recht();

                    recht.RechtId = (int)dataReader.GetValue(0);
                    recht.Bezeichnung = dataReader.GetString(1);

                    al.Add(recht);
                }
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, (dbCommand == null ? "" : dbCommand.CommandText));
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if ((dbCommand != null) && (dbCommand.Connection != null))
                {
                    dbCommand.Connection.Close();
                }
            }
            return al;
        }


        // --- Get Rechte  --------------------------------------------------------------------
        public static ArrayList GetRights(int sprache_id, bool bIsJuraVersion, CDbObjectFactory dbObjectFactory)
        {
            DbCommand dbCommand = null;
            var al = new ArrayList();

            try
            {
                // The flag is only passed on to the statement builder, which decides how it
                // changes the query. The row mapping is the same as GetRightsByGroup.
                string sSql = SqlStatementsAdmin.GetRights(sprache_id, bIsJuraVersion);
                dbCommand = dbObjectFactory.CreateCommand(sSql);

                dbCommand.Connection.Open();
                DbDataReader dataReader = dbCommand.ExecuteReader();

                while (dataReader.Read())
                {
                    Recht recht = new Recht();
                    recht.RechtId = (int)dataReader.GetValue(0);
                    recht.Bezeichnung = dataReader.GetString(1);

                    al.Add(recht);
                }
                
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, (dbCommand == null ? "" : dbCommand.CommandText));
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if ((dbCommand != null) && (dbCommand.Connection != null))
                {
                    dbCommand.Connection.Close();
                }
            }
            return al;
        }

        // --- Get Berechtigungen nach Benutzer --------------------------------------------------------------------
        public static ArrayList GetUserPermissions(int user_id, CDbObjectFactory dbObjectFactory)
        {
            DbCommand dbCommand = null;
            var al = new ArrayList();

            try
            {
                // The list is built by SqlStatementsAdmin.GetUserRights and mapped to Recht
                // objects the same way as the other rights queries.
                string sSql = SqlStatementsAdmin.GetUserRights(user_id);
                dbCommand = dbObjectFactory.CreateCommand(sSql);

                dbCommand.Connection.Open();
                DbDataReader dataReader = dbCommand.ExecuteReader();

                while (dataReader.Read())
                {
                    Recht recht = new Recht();
                    recht.RechtId = (int)dataReader.GetValue(0);
                    recht.Bezeichnung = dataReader.GetString(1);
                    al.Add(recht);
                }
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, (dbCommand == null ? "" : dbCommand.CommandText));
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if ((dbCommand != null) && (dbCommand.Connection != null))
                {
                    dbCommand.Connection.Close();
                }
            }
            return al;
        }

        // --- Prüfung ob Benutzergruppe bereits vorhanden  -------------------------------
        public static bool GroupNameExists(string sGruppenname, CDbObjectFactory dbObjectFactory)
        {
            // Stays null if ExecuteScalar sets no value. In C# a lifted comparison null > 0 is
            // false, so a missing count means "does not exist".
            int? nValue = null;
            string sSQL = SqlStatementsAdmin.GetGroupCount(sGruppenname, dbObjectFactory);
            CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nValue);

            // Worked case: a count of 0 or null returns false; a count of 1 or 3 returns true.
            if ((nValue > 0))
            {
                return true;
            }
            return false;

        }

        // --- Prüfung ob Benutzer bereits vorhanden  -------------------------------
        public static bool UserNameExists(string sUsername, CDbObjectFactory dbObjectFactory)
        {
            int? nValue = null;
            string sSQL = SqlStatementsAdmin.GetUserCount(sUsername, dbObjectFactory);
            CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nValue);

            if ((nValue > 0))
            {
                return true;
            }
            return false;
        }

        // --- Get Benutzer in Gruppen --------------------------------------------------------------------
        public static ArrayList GetUserInGroups(string sInPhrase, CDbObjectFactory dbObjectFactory)
        {
            DbCommand dbCommand = null;
            var al = new ArrayList();

            try
            {
                // The phrase is handed, together with the factory, to the statement builder. Rows
                // use the same seven-column user layout as GetBenutzer.
                string sSql = SqlStatementsAdmin.GetUserInGroups(sInPhrase, dbObjectFactory);
                dbCommand = dbObjectFactory.CreateCommand(sSql);

                dbCommand.Connection.Open();

                DbDataReader dataReader = dbCommand.ExecuteReader();

                while (dataReader.Read())
                {
                    Benutzer user = new Benutzer();
                    user.BenutzerNr = (int)dataReader.GetValue(0);
                    user.BenutzerBez = dataReader.IsDBNull(1) ? "" : dataReader.GetString(1);
                    user.Pwd = dataReader.IsDBNull(2) ? "" : dataReader.GetString(2);
                    user.Nachname = dataReader.IsDBNull(3) ? "" : dataReader.GetString(3);
                    user.Vorname = dataReader.IsDBNull(4) ? "" : dataReader.GetString(4);
                    user.Tel = dataReader.IsDBNull(5) ? "" : dataReader.GetString(5);
                    user.Email = dataReader.IsDBNull(6) ? "" : dataReader.GetString(6);

                    al.Add(user);

                }
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, (dbCommand == null ? "" : dbCommand.CommandText));
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if ((dbCommand != null) && (dbCommand.Connection != null))
                {
                    dbCommand.Connection.Close();
                }
            }
            return al;
        }
    }
}
