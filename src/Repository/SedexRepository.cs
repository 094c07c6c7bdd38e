/*
 * Reads and writes Sedex data through a CDbObjectFactory: language-dependent labels for endpoints
 * and transport steps, transport history rows, transport error texts and the file name of the
 * latest outbox export. The label and history methods each open their own connection for one
 * statement, so nothing they do shares a transaction. Error texts go through a static dictionary
 * shared by every instance. GetAllTransportErrorTexts fills it once. GetTransportErrorText looks
 * there first and queries the database only when the key is missing or its text is blank, so
 * calling the loader first saves one query per lookup.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using SOSTAT.AESCodec;
using SOSTAT.Entities.Model.Sedex;
using SOSTAT.Services.Extensions;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.PlausexCentral;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net.Http;
using System.Text;
namespace SOSTAT.Services.Repository
{
    /// <summary>
    /// Repository für die SOSTAT Datenbankabfragen in Bezug auf Sedex
    /// </summary>
    public class SedexRepository : ISedexRepository
    {
        /// <summary>
        /// Numbered explicitly from 1 to 8; no member has the value 0, so
        /// default(TransportStepDescription) maps to no name.
        /// </summary>
        public enum TransportStepDescription
        {
            WaitingForNextTry = 1,
            PrepareData = 2,
            SendDataAndWaitingForResponse = 3,
            WaitingForResponse = 4,
            ProcessResponse = 5,
            ProcessSucceeded = 6,
            ProcessCriticalError = 7,
            ExportTransmitted = 8
        }

        /// <summary>
        /// Static cache of error texts keyed as "errorId_languageId", e.g. error 3 in language 1 is
        /// "3_1"; it stays null until GetAllTransportErrorTexts runs, and the shown code never
        /// clears or reloads it once set.
        /// </summary>
        private static Dictionary<string, string> m_dErrors;
        /// <summary>
        /// The same field the DbObjectFactory property reads and writes; it is set once in the
        /// constructor.
        /// </summary>
        public CDbObjectFactory m_dbObjectFactory;

        /// <summary>
        /// Konstruktor mit <see cref="CDbObjectFactory"/>
        /// </summary>
        /// <param name="dbObjectFactory">Datenbankobjektfactory</param>
        public SedexRepository(CDbObjectFactory dbObjectFactory)
        {
            m_dbObjectFactory = dbObjectFactory;
        }

        /// <summary>
        /// Verwendete Datenbankobjektfactory
        /// </summary>
        public CDbObjectFactory DbObjectFactory
        {
            get { return m_dbObjectFactory; }
            private set { m_dbObjectFactory = value; }
        }

        /// <summary>
        /// Holt die Bezeichnungen für die Sedex-Endpoints.
        /// </summary>
        /// <param name="nLanguageId">ID der verwendeten Sprache</param>
        /// <returns>Dictionary der Ergebnisse mit der ID als Key und der Beschreibung als Inhalt</returns>
        public Dictionary<int, string> GetSedexOptionBez(int nLanguageId)
        {
            // SqlStatements builds the statement from the language ID; each result row is expected
            // to hold the ID as an int in column 0 and the label as a string in column 1.
            string strSql = SqlStatements.GetSedexOptionBezString(nLanguageId);

            Dictionary<int, string> sedexSenderEmpfaengerBez = new Dictionary<int, string>();

            using (DbConnection connection = m_dbObjectFactory.CreateConnection())
            {
                connection.Open();
                using (DbCommand cmdGetBezeichnung = m_dbObjectFactory.CreateCommand(connection, strSql))
                {
                    using (DbDataReader reader = cmdGetBezeichnung.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Dictionary.Add throws on a repeated ID, so the query must return
                            // each ID once; an empty result gives an empty dictionary rather than
                            // null.
                            sedexSenderEmpfaengerBez.Add(reader.GetInt32(0), reader.GetString(1));
                        }
                    }
                }
            }

            return sedexSenderEmpfaengerBez;
        }

        /// <summary>
        /// Holt die Bezeichnungen für die Sedex-Steps.
        /// </summary>
        /// <param name="nLanguageId">ID der verwendeten Sprache</param>
        /// <param name="sedexStepTyp">Schritttyp für Request- oder Response-Step</param>
        /// <returns>Dictionary der Ergebnisse mit der ID als Key und der Beschreibung als Inhalt</returns>
        public Dictionary<int, string> GetSedexStepsLabels(int nLanguageId, SedexStepTyp sedexStepTyp)
        {
            // The step type enum is passed as its int value, so the query filters on the enum's
            // number rather than its name.
            string strSql = SqlStatements.GetSedexStepsBezString(nLanguageId, (int)sedexStepTyp);

            Dictionary<int, string> sedexSenderEmpfaengerBez = new Dictionary<int, string>();

            using (DbConnection connection = m_dbObjectFactory.CreateConnection())
            {
                connection.Open();
                using (DbCommand cmdGetBezeichnung = m_dbObjectFactory.CreateCommand(connection, strSql))
                {
                    using (DbDataReader reader = cmdGetBezeichnung.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Same reading rules as GetSedexOptionBez: an int key in column 0, a
                            // string label in column 1, and one row per ID, or Add throws.
                            sedexSenderEmpfaengerBez.Add(reader.GetInt32(0), reader.GetString(1));
                        }
                    }
                }
            }

            return sedexSenderEmpfaengerBez;
        }

        /// <summary>
        /// Speichert einen Transportprotokoll-Eintrag in der Datenbank.
        /// </summary>
        /// <param name="entry">SedexTransportHistory</param>
        /// <returns>true, wenn speichern erfolgreich, sonst false.</returns>
        public bool SaveTransportHistoryEntry(SedexTransportHistory entry)
        {
            bool bExecuteSuccessful = false;
            // Named parameters carry the values outside the SQL text; all nine columns are written
            // on each call, giving one row per entry.
            string strSql = @" INSERT INTO sedex_transport_history (event_date, message_date, status_code, status_info, process_id, message_id, message_type, sender_id, recipient_id)
                   VALUES (@event_date, @message_date, @status_code, @status_info, @process_id, @message_id, @message_type, @sender_id, @recipient_id)";

            using (DbConnection connection = m_dbObjectFactory.CreateConnection())
            {
                connection.Open();
                using (DbCommand command = m_dbObjectFactory.CreateCommand(connection, strSql))
                {
                    // Parameter-Liste

                    DbParameter historyEventDateParameter = command.CreateParameter();
                    historyEventDateParameter.ParameterName = "@event_date";
                    // The date is declared as DbType.String, so the provider sends it as text and
                    // the column's conversion decides how it is stored.
                    historyEventDateParameter.DbType = DbType.String;
                    historyEventDateParameter.Value = entry.EventDate;
                    command.Parameters.Add(historyEventDateParameter);

                    DbParameter historyMessageDateParameter = command.CreateParameter();
                    historyMessageDateParameter.ParameterName = "@message_date";
                    historyMessageDateParameter.DbType = DbType.String;
                    historyMessageDateParameter.Value = entry.MessageDate;
                    command.Parameters.Add(historyMessageDateParameter);

                    DbParameter historyStatusParameter = command.CreateParameter();
                    historyStatusParameter.ParameterName = "@status_code";
                    historyStatusParameter.DbType = DbType.Int32;
                    historyStatusParameter.Value = entry.StatusCode;
                    command.Parameters.Add(historyStatusParameter);

                    DbParameter historyStatusInfoParameter = command.CreateParameter();
                    historyStatusInfoParameter.ParameterName = "@status_info";
                    historyStatusInfoParameter.DbType = DbType.String;
                    // Only StatusInfo is normalized: null or empty becomes an empty string, and
                    // the other values are passed as they are.
                    historyStatusInfoParameter.Value = (string.IsNullOrEmpty(entry.StatusInfo) ? string.Empty : entry.StatusInfo);
                    command.Parameters.Add(historyStatusInfoParameter);

                    DbParameter historyProcessIdParameter = command.CreateParameter();
                    historyProcessIdParameter.ParameterName = "@process_id";
                    historyProcessIdParameter.DbType = DbType.String;
                    historyProcessIdParameter.Value = entry.ProcessId;
                    command.Parameters.Add(historyProcessIdParameter);

                    DbParameter historyMessageIdParameter = command.CreateParameter();
                    historyMessageIdParameter.ParameterName = "@message_id";
                    historyMessageIdParameter.DbType = DbType.String;
                    historyMessageIdParameter.Value = entry.MessageId;
                    command.Parameters.Add(historyMessageIdParameter);

                    DbParameter historyMessageTypeParameter = command.CreateParameter();
                    historyMessageTypeParameter.ParameterName = "@message_type";
                    historyMessageTypeParameter.DbType = DbType.String;
                    historyMessageTypeParameter.Value = entry.MessageType;
                    command.Parameters.Add(historyMessageTypeParameter);

                    DbParameter senderId = command.CreateParameter();
                    senderId.ParameterName = "@sender_id";
                    senderId.DbType = DbType.String;
                    senderId.Value = entry.SenderId;
                    command.Parameters.Add(senderId);

                    DbParameter receiverId = command.CreateParameter();
                    receiverId.ParameterName = "@recipient_id";
                    receiverId.DbType = DbType.String;
                    receiverId.Value = entry.RecpientId;
                    command.Parameters.Add(receiverId);

                    // ausführen
                    try
                    {
                        // Failures are caught and traced instead of rethrown, so callers learn of
                        // them only through the false return value.
                        command.ExecuteNonQuery();
                        bExecuteSuccessful = true;
                    }
                    catch (DbException ex)
                    {
                        // Database errors are traced with the SQL text, while any other exception
                        // is traced with an empty context string below.
                        CTrace.TraceException(ex.StackTrace, ex.Message, strSql);
                        bExecuteSuccessful = false;
                    }
                    catch (Exception ex)
                    {
                        CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
                        bExecuteSuccessful = false;
                    }
                }

                // Closes the connection explicitly before the using block disposes it; disposal
                // would close it as well.
                connection.Close();
            }

            return bExecuteSuccessful;
        }

        /// <summary>
        /// Holt den Fehlertext für Transportfehler zu dem übergebenen Fehlertyp.
        /// </summary>
        /// <param name="nErrorId">ID des Fehler-Typs</param>
        /// <param name="nLanguage">ID der Sprache</param>
        /// <param name="dbObjectFactory">database object factory</param>
        /// <returns>Der Text zu dem Fehler.</returns>
        public static string GetTransportErrorText(int nErrorId, int nLanguage, CDbObjectFactory dbObjectFactory)
        {
            // Looks the text up in the static cache first; with error 4 and language 2 the key is
            // "4_2".
            string strErrorText = string.Empty;
            if (m_dErrors != null)
            {
                string strErrorKey = string.Format("{0}_{1}", nErrorId, nLanguage);
                if (m_dErrors.ContainsKey(strErrorKey))
                {
                    strErrorText = m_dErrors[strErrorKey];
                }
            }

            // Runs when the cache is null, lacks the key, or holds only whitespace for it. The
            // text read here is not added to the cache, so a repeat call queries again.
            if (string.IsNullOrWhiteSpace(strErrorText))
            {
                string strSql = SqlStatements.GetSedexTransportErrorBezString(nErrorId, nLanguage);

                // prüfen und ausführen
                if (!CDbHelper.ExecuteScalar(dbObjectFactory, strSql, ref strErrorText) || string.IsNullOrWhiteSpace(strErrorText))
                {
                    strErrorText = string.Empty;
                }
            }

            return strErrorText;
        }

        /// <summary>
        /// Loads all transport error texts into the static cache on the first call and returns that
        /// same dictionary on every later call, even when a different factory is passed.
        /// </summary>
        public static Dictionary<string, string> GetAllTransportErrorTexts(CDbObjectFactory dbObjectFactory)
        {
            if (m_dErrors == null)
            {
                string strSql = SqlStatements.GetSedexTransportErrorBezStrings();

                using (DbConnection con = dbObjectFactory.CreateConnection())
                {
                    con.Open();
                    using (DbCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandText = strSql;
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            // The dictionary is assigned before the rows are read, so once
                            // execution reaches this line, later calls take the cached branch and
                            // do not read again.
                            m_dErrors = new Dictionary<string, string>();

                            while (reader.Read())
                            {
                                // The columns are error ID, language ID and text. The key uses the
                                // same "{0}_{1}" format as GetTransportErrorText, and a repeated
                                // pair makes Add throw.
                                m_dErrors.Add(string.Format("{0}_{1}", reader.GetInt32(0), reader.GetInt32(1)), reader.GetString(2));
                            }
                        }
                    }
                }
            }

            return m_dErrors;
        }

        /// <summary>
        /// Gibt den letzten Dateinamen in der Outbox zurück.
        /// </summary>
        /// <returns>Dateinamen String. </returns>
        public string GetLastOutboxFile()
        {
            // Starts as an empty string; the method returns whatever CDbHelper.ExecuteScalar
            // leaves in it.
            string strLastOutboxFile = string.Empty;
            // Takes a single file name from board rows with board_art_id 2 whose export_id matches
            // the LIKE pattern, newest export_date_time first.
            string strLastOutboxFileSql =
                @" select TOP(1) dateiname FROM board where board_art_id = 2 AND export_id LIKE '25xx%' ORDER BY export_date_time DESC";

            // Hole den letzten Dateinamen in der Datenbank
            CDbHelper.ExecuteScalar(m_dbObjectFactory, strLastOutboxFileSql, ref strLastOutboxFile);

            return strLastOutboxFile;
        }
    }
}
