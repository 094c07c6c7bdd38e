/*
 * Loads a table of tab jumps into a dictionary. The key is a filter id, a source variable number
 * and an optional source section, and the value is the target variable and optional target
 * section. The bForward flag only chooses which query SqlStatements builds. TabsprungKey defines
 * value equality and a matching hash, so that a new key made from the current position finds the
 * stored jump.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace SOSTAT.Services.Repository
{
    public static class BoTabsprung
    {
        public class TabsprungKey : IEquatable<TabsprungKey>
        {
            public int Leistungsfilter { get; set; }
            public string VonVariableNr { get; set; }
            public int? VonSektionId { get; set; }

            public TabsprungKey(int nLeistungsfilter, string sVonVariableNr, int? nVonSektionId)
            {
                this.Leistungsfilter = nLeistungsfilter;
                this.VonVariableNr = sVonVariableNr;
                this.VonSektionId = nVonSektionId;
            }

            public bool Equals(TabsprungKey tabsprungKey)
            {
                // The variable number is compared with String.Equals, which is ordinal and
                // case-sensitive. The sections match when both are null or both have the same
                // value.
                return tabsprungKey.Leistungsfilter.Equals(this.Leistungsfilter) &&
                    tabsprungKey.VonVariableNr.Equals(this.VonVariableNr) &&
                    tabsprungKey.VonSektionId == this.VonSektionId;
            }

            public override bool Equals(object o)
            {
                return this.Equals(o as TabsprungKey);
            }

            public override int GetHashCode()
            {
                // XOR of the parts' hashes. A null section adds nothing, which fits Equals, since
                // two null sections are equal. Int32 hashes to its own value, so for example
                // filter 3 and section 5 give 3 ^ hash(var) ^ 5.
                int nHashCode = this.Leistungsfilter.GetHashCode() ^ this.VonVariableNr.GetHashCode();

                if (this.VonSektionId.HasValue)
                {
                    nHashCode = nHashCode ^ this.VonSektionId.GetHashCode();
                }
                return nHashCode;
            }

        }

        public class TabsprungValue
        {
            public string NachVariableNr { get; set; }
            public int? NachSektionId { get; set; }

            public TabsprungValue(string sNachVariableNr, int? nNachSektionId)
            {
                this.NachVariableNr = sNachVariableNr;
                this.NachSektionId = nNachSektionId;
            }
        }


        /// <summary>
        /// Returns a new dictionary on each call, with no cache. On failure it returns the entries
        /// read before the error.
        /// </summary>
        public static Dictionary<TabsprungKey, TabsprungValue> GetTabsprungList(CDbObjectFactory dbObjectFactory, bool bForward)
        {
            DbCommand dbCommand = null;

            Dictionary<TabsprungKey, TabsprungValue> dictTabsprung = new Dictionary<TabsprungKey, TabsprungValue>();

            try
            {
                string sSelect = SqlStatements.GetTabsprungSelectCommand(bForward);
                dbCommand = dbObjectFactory.CreateCommand(sSelect);
                dbCommand.Connection.Open();
                DbDataReader dbDataReader = dbCommand.ExecuteReader();

                while (dbDataReader.Read())
                {
                    int nLeistungsfilter = dbDataReader.GetInt32(0);
                    string sVonVariableNr = dbDataReader.GetString(1);
                    // Columns 2 and 4 may be NULL and become null sections. Columns 1 and 3 must
                    // be non-null, or GetString throws.
                    int? nVonSektionId = dbDataReader.IsDBNull(2) ? null : (int?)dbDataReader.GetInt32(2);
                    string sNachVariableNr = dbDataReader.GetString(3);
                    int? nNachSektionId = dbDataReader.IsDBNull(4) ? null : (int?)dbDataReader.GetInt32(4);

                    TabsprungKey tabsprungKey = new TabsprungKey(nLeistungsfilter, sVonVariableNr, nVonSektionId);
                    TabsprungValue tabsprungValue = new TabsprungValue(sNachVariableNr, nNachSektionId);

                    // A second row with the same filter, variable and section throws here. The
                    // loop stops, and only the earlier rows are returned.
                    dictTabsprung.Add(tabsprungKey, tabsprungValue);
                }
            }

            catch (DbException ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            finally
            {
                // close the connection
                if (dbCommand != null && dbCommand.Connection != null)
                {
                    dbCommand.Connection.Close();
                }
            }

            return dictTabsprung;
        }
    }
}
