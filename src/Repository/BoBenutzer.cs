/*
 * Looks up single facts about one user: name by number, number by name, password, admin status,
 * and a detail row. The scalar helpers get SQL text from SqlStatements or SqlStatementsAdmin and
 * pass a preset default by ref to CDbHelper.ExecuteScalar. That default is returned whenever the
 * call leaves it unchanged. GetBenutzer instead reads one row through its own command and
 * connection.
 */
using System.Data.Common;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;

namespace SOSTAT.Services.Repository
{
    public class BoBenutzer
    {
        /// <summary>
        /// Gibt den Bezeichner des Benutzers zurück.
        /// </summary>
        /// <param name="nBenutzerNr"></param>
        /// <param name="dbObjectFactory"></param>
        /// <returns>Benutzerbezeichner</returns>
        public static string GetBenutzerBez(int nBenutzerNr, CDbObjectFactory dbObjectFactory)
        {
            string sBenutzerBez = string.Empty;

            string sSQL = SqlStatements.GetBenutzerBezSelectCommand(nBenutzerNr);
            CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref sBenutzerBez);

            return sBenutzerBez;
        }

        /// <summary>
        /// Beutzernummer per Benutzerbezeichnung holen
        /// </summary>
        /// <param name="sBenutzerBez"></param>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        public static int? GetBenutzerNr(string sBenutzerBez, CDbObjectFactory dbObjectFactory)
        {
            // A null result means ExecuteScalar supplied no number for this name.
            int? nBenutzerNr = null;
            string sSQL = SqlStatements.GetBenutzerNrSelectCommand(sBenutzerBez, dbObjectFactory);
            CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nBenutzerNr);

            return nBenutzerNr;
        }

        /// <summary>
        /// Gibt das Passwort des Benutzers zurück.
        /// </summary>
        /// <param name="sBenutzerBez"></param>
        /// <param name="dbObjectFactory"></param>
        /// <returns>Passwort</returns>
        public static string GetBenutzerPwd(string sBenutzerBez, CDbObjectFactory dbObjectFactory)
        {
            string sBenutzerPwdBez = string.Empty;

            string sSQL = SqlStatements.GetBenutzerPwdSelectCommand(sBenutzerBez, dbObjectFactory);
            CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref sBenutzerPwdBez);

            return sBenutzerPwdBez;
        }

        /// <summary>
        /// Returns true only when the scalar equals exactly 1. Null, 0 or 2 all give false, because
        /// a lifted == with null is false.
        /// </summary>
        public static bool IsAdmin(int nBenutzerNr, CDbObjectFactory dbObjectFactory)
        {
            int? nResult = null;

            string sSQL = SqlStatementsAdmin.IsAdmin(nBenutzerNr);
            CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref nResult);

            if((nResult == 1))
                return true;

            return false;
        }

        /// <summary>
        /// Holt die Details des Benutzers per Benutzername.
        /// </summary>
        /// <param name="sBenutzername"></param>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        public static Benutzer GetBenutzer(string sBenutzername, CDbObjectFactory dbObjectFactory)
        {
            // Stays null when the query returns no row, so callers must check for null.
            Benutzer benutzer = null;
            string sSQL = SqlStatements.GetBenutzerDetailsCommand(sBenutzername, dbObjectFactory);
            DbCommand dbCommand = dbObjectFactory.CreateCommand(sSQL);
            dbCommand.Connection.Open();
            DbDataReader dbReader = dbCommand.ExecuteReader();
            if (dbReader.Read())
            {
                benutzer = new Benutzer();
                // Unlike the user rows in BoAdmin, this query has no password column. Columns 1 to
                // 5 are login name, last name, first name, phone and e-mail, and Pwd is left
                // unset.
                benutzer.BenutzerNr = dbReader.GetInt32(0);
                benutzer.BenutzerBez = !dbReader.IsDBNull(1) ? dbReader.GetString(1) : System.String.Empty;
                benutzer.Nachname = !dbReader.IsDBNull(2) ? dbReader.GetString(2) : System.String.Empty;
                benutzer.Vorname = !dbReader.IsDBNull(3) ? dbReader.GetString(3) : System.String.Empty;
                benutzer.Tel = !dbReader.IsDBNull(4) ? dbReader.GetString(4) : System.String.Empty;
                benutzer.Email = !dbReader.IsDBNull(5) ? dbReader.GetString(5) : System.String.Empty;
            }

            // The reader is closed before its connection. Only the first row is used; any further
            // rows are ignored.
            dbReader.Close();
            dbCommand.Connection.Close();

            return benutzer;
        }
    }
}
