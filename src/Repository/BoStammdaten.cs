using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Concevis.Data.Common;
using Concevis.Diagnostics;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
    public static class BoStammdaten
    {
        #region public methods

        #region geschlecht

        public static Dictionary<int, string> GetGeschlechtList(CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            return GetIdBezList("v_geschlecht", dbValueSpracheId, dbObjectFactory);
        }

        /// <summary>
        /// Returns an empty string for a null id or an id not in the list. The list is loaded on
        /// each call for the given language.
        /// </summary>
        public static string GetGeschlechtBez(int? nGeschlechtId, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            string sBezeichnung = string.Empty;

            if (nGeschlechtId != null)
            {
                Dictionary<int, string> geschlechtList = GetGeschlechtList(dbValueSpracheId, dbObjectFactory);

                if (geschlechtList.ContainsKey(nGeschlechtId.Value))
                    sBezeichnung = geschlechtList[nGeschlechtId.Value];
            }

            return sBezeichnung;
        }

        #endregion geschlecht

        #region verwandtschaftsgrad

        public static Dictionary<int, string> GetVerwandtschaftsgradList(CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            return GetIdBezList("v_verwandtschaftsgrad", dbValueSpracheId, dbObjectFactory);
        }

        /// <summary>
        /// Returns an empty string for a null id or an id not in the list.
        /// </summary>
        public static string GetVerwandtschaftsgradBez(int? nVerwandtschaftsgradId, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            string sBezeichnung = string.Empty;

            if (nVerwandtschaftsgradId != null)
            {
                Dictionary<int, string> verwandtschaftsgradList = GetVerwandtschaftsgradList(dbValueSpracheId, dbObjectFactory);

                if (verwandtschaftsgradList.ContainsKey(nVerwandtschaftsgradId.Value))
                    sBezeichnung = verwandtschaftsgradList[nVerwandtschaftsgradId.Value];
            }

            return sBezeichnung;
        }

        #endregion verwandtschaftsgrad

        #region generischer id-bezeichnung-reader

        /// <summary>
        /// Reads id/text pairs from the given view for one language. Any exception is traced and
        /// swallowed, so the caller gets a partial or empty dictionary instead of an error. A
        /// duplicate id throws during Add and stops the reading at that row.
        /// </summary>
        static Dictionary<int, string> GetIdBezList(string sTabelle, CDbValueInt32 dbValueSpracheId, CDbObjectFactory dbObjectFactory)
        {
            DbCommand command = null;
            Dictionary<int, string> lsKeyValue = new Dictionary<int, string>();

            try
            {
                string commandText = SqlStatements.GetIDBezeichnungenSelectCommand(sTabelle, "", dbValueSpracheId, dbObjectFactory);
                command = dbObjectFactory.CreateCommand(commandText);
                command.Connection.Open();

                DbDataReader rdr = command.ExecuteReader();

                while (rdr.Read())
                {
                    int id = rdr.GetInt32(0);
                    // GetString throws on a NULL text; that exception is caught below and ends the
                    // loop.
                    string sBez = rdr.GetString(1);
                    lsKeyValue.Add(id, sBez);
                }
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, command == null ? "" : command.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            }
            finally
            {
                // Closing the connection here also ends the reader, since the reader itself is
                // never disposed.
                if (command != null && command.Connection != null)
                    command.Connection.Close();
            }

            return lsKeyValue;
        }

        #endregion generischer id-bezeichnung-reader

        #region Gemeinde

        /// <summary>
        /// Gibt die Gemeindeanzeige zu einer Gemeinde-id zurück
        /// </summary>
        /// <param name="sPlzId">Gemeinde-id im Format PLZ+BFS-Nr</param>
        /// <param name="nErhebungsjahr">Erhebungsjahr auf das sich die Gemeindeanzeige bezieht</param>
        /// <param name="dbSpracheId">SpracheId-Wertobject</param>
        /// <param name="dbObjectFactory">DbObjectFactory-Objekt</param>
        /// <returns>Gemeindeanzeige</returns>
        public static string GetGemeindeBezeichnung(string sPlzId, int? nErhebungsjahr, CDbValueInt32 dbSpracheId, CDbObjectFactory dbObjectFactory)
        {
            string sBezeichnung = string.Empty;

            // The command text is built before the try block, so an error while building it is not
            // caught here.
            string commandText = SqlStatements.GetGemeindeBezeichnungSelectCommand(sPlzId, nErhebungsjahr, dbSpracheId, dbObjectFactory);
            DbCommand command = null;

            try
            {
                command = dbObjectFactory.CreateCommand(commandText);
                command.Connection.Open();

                DbDataReader rdr = command.ExecuteReader();

                // Only the first row is used; when nothing is found, or on an error, the result is
                // an empty string.
                if (rdr.Read())
                {
                    sBezeichnung = rdr.GetString(0);
                }
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, command == null ? "" : command.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            }
            finally
            {
                if (command != null && command.Connection != null)
                    command.Connection.Close();
            }

            return sBezeichnung;
        }

        #endregion Gemeinde

        #region Land

        /// <summary>
        /// Loads the land bezeichnung from the database by passed land-id and sprache-id.
        /// </summary>
        /// <param name="nLandId">The n land id.</param>
        /// <param name="nSpracheId">The n sprache id.</param>
        /// <param name="nErhebungsJahr"></param>
        /// <returns></returns>
        public static string GetLandBezeichnung(int nLandId, int nSpracheId, int? nErhebungsJahr, CDbObjectFactory dbObjectFactory)
        {
            // Stays null when no row matches; unlike the municipality lookup, this does not fall
            // back to an empty string.
            string sBezeichnung = null;
            string commandText = SqlStatements.GetLandBezSelectCommand(nLandId, nSpracheId, nErhebungsJahr);
            CDbHelper.ExecuteScalar(dbObjectFactory, commandText, ref sBezeichnung);

            return sBezeichnung;
        }

        /// <summary>
        /// Gibt die Landbezeichnung aus einem Land zurück (Suche nach BFS Nummer)
        /// </summary>
        /// <param name="bfs_nr"></param>
        /// <param name="nSpracheId"></param>
        /// <param name="nErhebungsJahr"></param>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        public static string GetLandFromBfsNrBezeichnung(int bfs_nr, int nSpracheId, int? nErhebungsJahr, CDbObjectFactory dbObjectFactory)
        {
            string sBezeichnung = null;
            string commandText = SqlStatements.GetLandBezFromBfsNrSelectCommand(bfs_nr, nSpracheId, nErhebungsJahr);
            CDbHelper.ExecuteScalar(dbObjectFactory, commandText, ref sBezeichnung);

            return sBezeichnung;
        }

        /// <summary>
        /// Gibt die Land-Id aus einem Land zurück (BFS Nummer)
        /// </summary>
        /// <param name="nBfsNr">The bfs nr.</param>
        /// <param name="nErhebungsJahr">The n erhebungs jahr.</param>
        /// <param name="dbObjectFactory">The db object factory.</param>
        /// <returns></returns>
        public static int? GetLandIdFromBfsNr(int nBfsNr, int? nErhebungsJahr, CDbObjectFactory dbObjectFactory)
        {
            // Null when no country with this BFS number exists in the given survey year.
            int? nId = null;
            string commandText = SqlStatements.GetLandIdFromBfsNrSelectCommand(nBfsNr, nErhebungsJahr);
            CDbHelper.ExecuteScalar(dbObjectFactory, commandText, ref nId);

            return nId;
        }

        /// <summary>
        /// Gibt die BFS Nr aus einem Land zurück (Land ID)
        /// </summary>
        /// <param name="nLandId">The n land id.</param>
        /// <param name="nErhebungsJahr">The n erhebungs jahr.</param>
        /// <param name="dbObjectFactory">The db object factory.</param>
        /// <returns></returns>
        public static string GetBfsNrFromLandId(int nLandId, int? nErhebungsJahr, CDbObjectFactory dbObjectFactory)
        {
            string sBfsNr = null;
            string commandText = SqlStatements.GetBfsNrFromLandIdSelectCommand(nLandId, nErhebungsJahr);
            CDbHelper.ExecuteScalar(dbObjectFactory, commandText, ref sBfsNr);

            return sBfsNr;
        }

        /// <summary>
        /// Holt die Landbezeichnung aus der Datenbank nach dem "Suchstring" und der Spracheid ab.
        /// WICHTIG! die Nummer (BFS Nummer) muss zusätzlich noch ohne '(' und ')' im sSearch übergeben werden.
        /// </summary>
        /// <param name="sSearch">z.B. SCHWEDEN, SVERIGE, SUEDE</param>
        /// <param name="nSpracheId">The n sprache id.</param>
        /// <param name="nErhebungsjahr"></param>
        /// <returns></returns>
        public static string GetLandBezeichnung(string sSearch, int nSpracheId, int? nErhebungsjahr, CDbObjectFactory dbObjectFactory)
        {
            string sBezeichnung = null;
            string commandText = SqlStatements.GetLandBezSelectCommand(sSearch, nSpracheId, nErhebungsjahr, dbObjectFactory);
            CDbHelper.ExecuteScalar(dbObjectFactory, commandText, ref sBezeichnung);

            return sBezeichnung;
        }

        #endregion Land

        #region Kantone/Staatsangehoerigkeit

        public static string GetKantonLandBezeichnung(string sSearch, int nSpracheId, int? nErhebungsJahr, CDbObjectFactory dbObjectFactory)
        {
            string sBezeichnung = null;
            string commandText = SqlStatements.GetKantonLandBezSelectCommand(sSearch, nSpracheId, nErhebungsJahr, dbObjectFactory);
            CDbHelper.ExecuteScalar(dbObjectFactory, commandText, ref sBezeichnung);

            return sBezeichnung;
        }

        #endregion Kantone/Staatsangehoerigkeit

        #region Berufe

        /// <summary>
        /// A missing gender (null or -1) falls back to id 1, so the occupation text is always
        /// looked up in one concrete gender form.
        /// </summary>
        public static string GetBerufBezeichnung(string sSearch, int nSpracheId, int? nGeschlechtId, CDbObjectFactory dbObjectFactory)
        {
            string sBezeichnung = null;
            if (nGeschlechtId == null || nGeschlechtId == -1)
                nGeschlechtId = 1;

            string commandText = SqlStatements.GetBerufBezSelectCommand(sSearch, nSpracheId, nGeschlechtId.Value, dbObjectFactory);
            CDbHelper.ExecuteScalar(dbObjectFactory, commandText, ref sBezeichnung);

            return sBezeichnung;
        }

        #endregion Berufe

        #endregion public methods
    }
}
