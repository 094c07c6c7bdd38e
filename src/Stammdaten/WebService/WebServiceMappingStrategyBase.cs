/*
 * Base for strategies that turn a GetTableResponse into T-SQL scripts that upsert each item's code
 * row and its per-language label rows in the table named by m_CodeTableMap. BuildInsertUpdateQuery
 * drives the process. SetMembers fixes the table and key names; then, for each item, it sets
 * m_sIdVariableName, emits a DECLARE for it, writes the code-row upsert and one label upsert per
 * label, and cuts the text into scripts. Every query builder reads m_sTableName,
 * m_sPrimaryKeyName, m_sIdVariableName and m_nSortOrder, so they depend on that loop having set
 * these for the current item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOSTAT.Services.Stammdaten.WebService
{
    internal abstract class WebServiceMappingStrategyBase : IStammdatenSyncServiceMappingStrategy
    {
        protected string m_sTableName = string.Empty;
        protected string m_sPrimaryKeyName = string.Empty;
        protected bool m_bHasActiveFlag = true;
        /// <summary>
        /// Name of the T-SQL variable that holds the current item's key. It is set per item and
        /// used by every query built for that item.
        /// </summary>
        protected string m_sIdVariableName = string.Empty;
        /// <summary>
        /// This limit is compared against StringBuilder.Length, so it counts characters, not bytes.
        /// </summary>
        protected readonly long MAX_SQL_SIZE = 2097152; //2MB
        /// <summary>
        /// Maximum number of items per script, each of which declares its own variable.
        /// </summary>
        protected readonly int MAX_SQL_VARIABLE_COUNT = 10000;

        protected Dictionary<string, string> m_CodeTableMap;

        protected Dictionary<string, string> m_CustomFieldMap;

        #region IStammdatenSyncServiceMappingStrategy Members

        /// <summary>
        /// Sort order written to the code row. It is reset to 0 on each call and advanced once per
        /// label, not once per item.
        /// </summary>
        protected int m_nSortOrder;

        public virtual List<string> BuildInsertUpdateQuery(object itemSource)
        {
            var scripts = new List<string>();
            var sb = new StringBuilder();
            
            // When SetMembers returns false for an unmapped code, the result is an empty list.
            if (itemSource is GetTableResponse && SetMembers(itemSource))
            {
                var source = itemSource as GetTableResponse;

                var nSortOrderCount = 0;

                m_nSortOrder = 0;

                foreach (var item in source.items)
                {
                    // Must be set before any query is built, because every builder below reads it.
                    m_sIdVariableName = GetIdVariableName(item);

                    var sBuffer = GetPrimaryKey(item);

                    // The DECLARE comes first in the buffer so the update, the insert and the
                    // label statements can all use the variable.
                    sBuffer += Environment.NewLine + GetUpdateInsertQuery(item);

                    foreach (var label in item.labels)
                    {                        
                        sBuffer += Environment.NewLine + GetUpdateInsertBezQuery(label, item);
                        // Because the counter advances per label, two items with three labels each
                        // give their code rows sort orders 0 and 3.
                        m_nSortOrder++;
                    }

                    nSortOrderCount++;

                    // The check runs before the current buffer is appended, so a closed script
                    // never splits an item: the item's DECLARE and the statements using it always
                    // land in the same script.
                    if (nSortOrderCount == MAX_SQL_VARIABLE_COUNT || (sb.Length + sBuffer.Length) >= MAX_SQL_SIZE)
                    {
                        scripts.Add(sb.ToString());
                        sb.Clear();
                        nSortOrderCount = 0;
                    }

                    sb.AppendLine(sBuffer);
                }

                // This add is unconditional, so a mapped response with no items still returns one
                // empty script.
                scripts.Add(sb.ToString());
            }

            return scripts;
        }

        /// <summary>
        /// The additional-data columns and values come back in sColumns and sValues and are placed
        /// right after the fixed ones. m_bHasActiveFlag decides whether b_aktiv is written.
        /// </summary>
        protected virtual string GetInsertCodeQuery(Item item)
        {
            string sQuery = string.Empty;

            string sColumns = string.Empty;
            string sValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sColumns, ref sValues, m_CustomFieldMap);

            if (m_bHasActiveFlag)
            {
                sQuery = string.Format(" INSERT INTO {0} ({1}, b_aktiv, sort_reihenfolge, gueltig_ab_datum {2}) VALUES({3}, {4}, {5}, {6} {7})",
                                      m_sTableName, m_sPrimaryKeyName, sColumns, m_sIdVariableName, GetAktiveFlag(item), m_nSortOrder, ValueConverter.GetValueString(item.validity.from), sValues);
            }
            else
            {
                sQuery = string.Format(" INSERT INTO {0} ({1}, sort_reihenfolge, gueltig_ab_datum {2}) VALUES({3}, {4}, {5} {6})",
                                      m_sTableName, m_sPrimaryKeyName, sColumns, m_sIdVariableName, m_nSortOrder, ValueConverter.GetValueString(item.validity.from), sValues);
            }

            return sQuery;
        }

        /// <summary>
        /// Label rows link to the code row by setting the primary key column to the declared id
        /// variable.
        /// </summary>
        protected virtual string GetInsertBezQuery(Label label, Item item)
        {
            return String.Format(" INSERT INTO {0}_bez (bezeichnung, sprache_id, {3}) VALUES({1}, {2}, {4})", m_sTableName,
                ValueConverter.GetValueString(label.label),
                GetSpracheId(label.language), m_sPrimaryKeyName, m_sIdVariableName);
        }
        
        /// <summary>
        /// Updates the row whose primary key equals the item's declared variable. Without the
        /// active flag, only gueltig_ab_datum, the sort order and the additional data are set.
        /// </summary>
        protected virtual string GetUpdateCodeQuery(Item item)
        {
            string sQuery = string.Empty;

            string sAdditionalData = string.Empty;

            AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sAdditionalData, m_CustomFieldMap);

            if (m_bHasActiveFlag)
            {
                sQuery = string.Format("UPDATE {0} SET b_aktiv = {1}, gueltig_ab_datum = {2}, sort_reihenfolge = {3} {4} WHERE {5} = {6}", m_sTableName,
                                       GetAktiveFlag(item), ValueConverter.GetValueString(item.validity.from), m_nSortOrder, sAdditionalData, m_sPrimaryKeyName, m_sIdVariableName);
            }
            else
            {
                sQuery = string.Format("UPDATE {0} SET gueltig_ab_datum = {1}, sort_reihenfolge = {2} {3} WHERE {4} = {5}", m_sTableName,
                                      ValueConverter.GetValueString(item.validity.from), m_nSortOrder, sAdditionalData, m_sPrimaryKeyName, m_sIdVariableName);
            }

            return sQuery;
        }

        protected virtual string GetUpdateBezQuery(Label label, Item item)
        {
            return String.Format("UPDATE {0}_bez SET bezeichnung = {1} WHERE {2} = {3} AND sprache_id = {4}", m_sTableName,
                ValueConverter.GetValueString(label.label), m_sPrimaryKeyName, m_sIdVariableName, GetSpracheId(label.language));
        }
        
        protected virtual string GetUpdateInsertQuery(Item item)
        {
            return string.Format("{0}\r\n" +
                                        "IF @@ROWCOUNT = 0\r\n" +
                                        "BEGIN    \t\r\n" +
                                            "{1}\t\t\r\n" +
                                         "END\r\n", GetUpdateCodeQuery(item), GetInsertCodeQuery(item));
        }

        protected virtual string GetUpdateInsertBezQuery(Label label, Item item)
        {
            return string.Format("{0}\r\n" +
                                     "IF @@ROWCOUNT = 0\r\n" +
                                     "BEGIN    \t\t\r\n" +
                                        "{1}\t\t\r\n" +
                                     "END\r\n", GetUpdateBezQuery(label, item), GetInsertBezQuery(label, item));
        }

        /// <summary>
        /// Example: a mapped name v_beruf gives table v_beruf and key beruf_id, while kanton keeps
        /// its full name and gives kanton_id. Returns false, leaving the fields unchanged, when the
        /// source is not a GetTableResponse or its code is unmapped.
        /// </summary>
        protected bool SetMembers(object itemSource)
        {
            
            if (itemSource is GetTableResponse)
            {
                var source = itemSource as GetTableResponse;

                if (m_CodeTableMap.ContainsKey(source.metadata.code))
                {
                    m_sTableName = m_CodeTableMap[source.metadata.code];
                    m_sPrimaryKeyName = m_CodeTableMap[source.metadata.code];

                    if(m_CodeTableMap[source.metadata.code].StartsWith("v_"))
                    {
                        m_sPrimaryKeyName = m_CodeTableMap[source.metadata.code].Substring(2);
                    }

                    m_sPrimaryKeyName = String.Format("{0}_id", m_sPrimaryKeyName);
                    return true;
                }

            }

            return false;
        }
        protected virtual string GetPrimaryKey(Item item)
        {
            return String.Format("DECLARE {1} INT = {0};", ValueConverter.GetValueString(item.value.ToString()), m_sIdVariableName);
        }

        protected virtual string GetIdVariableName(Item item)
        {
            return String.Format("@id_{0}", new string(item.value.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray()));
        }
        
        /// <summary>
        /// Returns "1" when both validity dates parse and at least one of them differs from the
        /// fixed comparison date in the code. Missing or unparsable dates, or both dates equal to
        /// that value, give "0".
        /// </summary>
        protected virtual string GetAktiveFlag(Item item)
        {
            string sBActiv = "0";            

            if(item != null && item.validity != null)
            {
                DateTime? from = ValueConverter.GetDateTime(item.validity.from);
                DateTime? through = ValueConverter.GetDateTime(item.validity.through);

                if(from != null && through != null && (from.Value != new DateTime(1970, 1, 1) || through.Value != new DateTime(1970, 1, 1)))
                {
                    sBActiv = "1";
                }
            }

            return sBActiv;
        }

        /// <summary>
        /// A numeric code is returned as is, so "4" gives 4. The codes de, fr and it give 1, 2 and
        /// 3 in any letter case. Any other code throws, which ends BuildInsertUpdateQuery for the
        /// response.
        /// </summary>
        public int GetSpracheId(string sLanguage)
        {
            int nLanguageId = 0;
            if (int.TryParse(sLanguage, out nLanguageId))
            {
                return nLanguageId;
            }
            else
            {
                if(sLanguage.ToLower() == "de")
                {
                    return 1;
                }
                else if (sLanguage.ToLower() == "fr")
                {
                    return 2;
                }
                else if (sLanguage.ToLower() == "it")
                {
                    return 3;
                }
                else 
                {
                   throw new Exception(string.Format("Unbekannter Sprachcode {0} die Stammdatenübernahme wird abgebrochen.", sLanguage));
                }
            }
        }

        #endregion
    }
}
