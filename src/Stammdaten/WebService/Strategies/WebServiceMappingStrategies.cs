/*
 * Turns web-service table responses (GetTableResponse) into batches of T-SQL upsert scripts for
 * code tables and their "_bez" label tables. BuildInsertUpdateQuery first checks that the response
 * code is mapped to a table. SetMembers then fixes the table name and the primary-key column
 * names, SetValuesToKeys fills the key values for each item, and GetUpdateInsertQuery emits an
 * UPDATE followed by an INSERT that runs when @@ROWCOUNT is 0. Subclasses override the code and
 * label builders to add table-specific columns, or return empty strings where a table has no
 * labels. m_primaryKeyNameValues is shared mutable state that is rebuilt per response and
 * overwritten per item, so each item's queries must be built right after its SetValuesToKeys call.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOSTAT.Services.Stammdaten.WebService.Strategies
{
    /// <summary>
    /// Writes no label statements and no b_aktiv column, and adds a name column taken from the
    /// item's first label.
    /// </summary>
    internal class KantonMapping : NoBezNoSortMapping
    {
        /// <summary>
        /// The active flag is turned off, and this class's own code builders never add b_aktiv
        /// either.
        /// </summary>
        public KantonMapping(Dictionary<string, string> codeTableMap) : base(codeTableMap, bHasActiveFlag: false)
        {
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            // Copies the current key values so that per-item columns are not added to the shared
            // dictionary; the insert therefore contains the key columns.
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            // The status id is derived from the validity block by ScopeMapper rather than read
            // from additionaldata.
            keyValues.Add("gmf_status_id", ScopeMapper.GetGmfStatusId(item.validity));
            // With no labels, FirstOrDefault yields null, the ?. turns that into null and the ??
            // supplies an empty string before conversion.
            keyValues.Add("name", ValueConverter.GetValueString(item.labels.FirstOrDefault()?.label ?? string.Empty));

            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref keyValues, m_CustomFieldMap);

            return CreateInsertScript(keyValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            // Unlike most mappings here, the update also starts from the key values, so key
            // columns appear in the SET list as well as in the WHERE clause.
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("gmf_status_id", ScopeMapper.GetGmfStatusId(item.validity));
            keyValues.Add("name", ValueConverter.GetValueString(item.labels.FirstOrDefault()?.label ?? string.Empty));

            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref keyValues, m_CustomFieldMap);

            // The WHERE clause is built by GetWhereClause from the key values that SetValuesToKeys
            // stored for this item.
            return CreateUpdateScript(keyValues, item.value);
        }
    }

    /// <summary>
    /// Keeps the base label handling and the default active flag, and adds the sort order and a
    /// from/through date range to the code row.
    /// </summary>
    internal class LandMapping : WebServiceMappingBase
    {
        public LandMapping(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            // m_nSortOrder is advanced by the base loop once per label, after this item's code
            // query is built. Example: if the first item has 3 labels, it gets 0 and the second
            // item gets 3.
            keyValues.Add("sort_reihenfolge", m_nSortOrder.ToString());
            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            keyValues.Add("b_aktiv", GetAktiveFlag(item));

            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref keyValues, m_CustomFieldMap);

            return CreateInsertScript(keyValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            // Starts empty, so the key columns appear only in the WHERE clause and not in the SET
            // list.
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            keyValues.Add("sort_reihenfolge", m_nSortOrder.ToString());
            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            keyValues.Add("b_aktiv", GetAktiveFlag(item));
            
            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref keyValues, m_CustomFieldMap);

            return CreateUpdateScript(keyValues, item.value);
        }
    }

    /// <summary>
    /// Strategie für Tabellen welche unter Name und Sorter sind wie der Bezeichnung zum Code und keine Nummerierung haben.
    /// Tabellen sind z.B. INSTITUTION oder BUERGERORT
    /// </summary>
    internal class NoBezNoSortMapping : WebServiceMappingBase
    {
        /// <summary>
        /// bHasActiveFlag decides whether the default code builders write a b_aktiv column.
        /// </summary>
        public NoBezNoSortMapping(Dictionary<string, string> codeTableMap, bool bHasActiveFlag = true)
        {
            m_CodeTableMap = codeTableMap;
            m_bHasActiveFlag = bHasActiveFlag;
        }

        /// <summary>
        /// Tables handled by this strategy have no "_bez" table, so no label SQL is produced.
        /// </summary>
        protected override string GetInsertBezQuery(Label label, Item item)
        {
            return string.Empty;
        }

        protected override string GetUpdateBezQuery(Label label, Item item)
        {
            return string.Empty;
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            keyValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            if (m_bHasActiveFlag)
            {
                keyValues.Add("b_aktiv", GetAktiveFlag(item));
            }

            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref keyValues, m_CustomFieldMap);

            return CreateInsertScript(keyValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            keyValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            if (m_bHasActiveFlag)
            {
                keyValues.Add("b_aktiv", GetAktiveFlag(item));
            }

            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref keyValues, m_CustomFieldMap);

            return CreateUpdateScript(keyValues, item.value);
        }

        /// <summary>
        /// Same batching as the base method, but only code-row upserts are emitted and the
        /// sort-order counter is not touched.
        /// </summary>
        public override List<string> BuildInsertUpdateQuery(object itemSource)
        {
            List<string> strings = new List<string>();
            StringBuilder builder = new StringBuilder();

            GetTableResponse tableResponse = itemSource as GetTableResponse;

            // Input that is not a GetTableResponse, or a code that is not mapped, yields an empty
            // list.
            if (tableResponse != null && m_CodeTableMap.ContainsKey(tableResponse.metadata.code))
            {
                SetMembers(tableResponse);

                int nCnt = 0;
                foreach (Item item in tableResponse.items)
                {
                    SetValuesToKeys(item);

                    string sQuery = GetUpdateInsertQuery(item);

                    nCnt++;
                    // The chunk is flushed before appending, so the current query opens the next
                    // chunk. With a limit of 10000, the first chunk holds items 1 to 9999 and the
                    // next holds items 10000 to 19999.
                    if (builder.Length + sQuery.Length >= MAX_SQL_SIZE || nCnt == MAX_SQL_VARIABLE_COUNT)
                    {
                        strings.Add(builder.ToString());
                        builder.Clear();
                        nCnt = 0;
                    }
                    builder.AppendLine(sQuery);
                }
                if (builder.Length > 0)
                {
                    strings.Add(builder.ToString());
                }
            }

            return strings;
        }
    }

    /// <summary>
    /// Writes the key into a column named ID instead of the derived "&lt;table&gt;_id", and stores
    /// the first label as the name.
    /// </summary>
    internal class PlzMapping : NoBezNoSortMapping
    {
        public PlzMapping(Dictionary<string, string> codeTableMap) : base(codeTableMap)
        {
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            // This fallback literal already carries its SQL quotes; it is used when the item has
            // no labels.
            string sName = "'unknow'";

            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            if (item.labels.FirstOrDefault() != null)
            {
                sName = ValueConverter.GetValueString(item.labels.FirstOrDefault().label);
            }

            keyValues.Add("b_aktiv", GetAktiveFlag(item));
            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            keyValues.Add("name_politname_kant", sName);

            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref keyValues);

            return CreateInsertScript(keyValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            string sName = "'unknow'";

            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            if (item.labels.FirstOrDefault() != null)
            {
                sName = ValueConverter.GetValueString(item.labels.FirstOrDefault().label);
            }      

            keyValues.Add("b_aktiv", GetAktiveFlag(item));
            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            keyValues.Add("name_politname_kant", sName);

            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref keyValues, m_CustomFieldMap);

            return CreateUpdateScript(keyValues, item.value);
        }

        /// <summary>
        /// Unlike the other overrides, this one does not check the code beforehand, so SetMembers
        /// looks it up with the indexer and throws KeyNotFoundException for an unmapped code.
        /// </summary>
        public override List<string> BuildInsertUpdateQuery(object itemSource)
        {
            List<string> strings = new List<string>();
            StringBuilder builder = new StringBuilder();

            GetTableResponse tableResponse = itemSource as GetTableResponse;

            // Target column name that replaces the single key produced by SetMembers.
            string sPrimaryKeyGMFName = "ID";

            if (tableResponse != null)
            {
                SetMembers(tableResponse);

                int nCnt = 0;
                foreach (Item item in tableResponse.items)
                {
                    SetValuesToKeys(item);

                    // Runs once per response. For the first item the derived key (for example
                    // "plz_id" for a table "plz") is filled and then moved under ID with the same
                    // value. Later items already have ID, so SetValuesToKeys looks up "ID" or its
                    // reverse mapping, falling back to item.value.
                    if (!m_primaryKeyNameValues.ContainsKey(sPrimaryKeyGMFName) && m_primaryKeyNameValues.Count > 0)
                    {
                        KeyValuePair<string, string> pair = m_primaryKeyNameValues.FirstOrDefault();
                        m_primaryKeyNameValues.Add(sPrimaryKeyGMFName, pair.Value);
                        m_primaryKeyNameValues.Remove(pair.Key);
                    }

                    string sQuery = GetUpdateInsertQuery(item);

                    nCnt++;
                    if (builder.Length + sQuery.Length >= MAX_SQL_SIZE || nCnt == MAX_SQL_VARIABLE_COUNT)
                    {
                        strings.Add(builder.ToString());
                        builder.Clear();
                        nCnt = 0;
                    }
                    builder.AppendLine(sQuery);
                }
                // Added even when empty, so a response with no items returns one empty string.
                strings.Add(builder.ToString());
            }
            return strings;
        }
    }

    /// <summary>
    /// Code rows are filled entirely from additionaldata, while help_id is written only to the
    /// label table.
    /// </summary>
    internal class SektionMapping : WebServiceMappingBase
    {
        public SektionMapping(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            // No validity or sort columns are added here; every code column comes from
            // additionaldata through the helper.
            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref keyValues, m_CustomFieldMap, true);

            //Id von WebServices für Menuepunkt wird nicht beim Ersteller persistiert, deshalb wird es per Codeentfernt
            keyValues.Remove("help_id");

            return CreateInsertScript(keyValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            // The key dictionary is handed to the helper together with the custom map.
            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref keyValues, m_CustomFieldMap, m_primaryKeyNameValues, true);

            //Id von WebServices für Menuepunkt wird nicht beim Ersteller persistiert, deshalb wird es per Codeentfernt
            keyValues.Remove("help_id");

            return CreateUpdateScript(keyValues, item.value);
        }

        /// <summary>
        /// Sets both the label text and help_id, and restricts the update to the item's key columns
        /// plus its language id.
        /// </summary>
        protected override string GetUpdateBezQuery(Label label, Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            keyValues.Add("bezeichnung", ValueConverter.GetValueString(label.label));
            // help_id comes from the item's additionaldata, so each language row of an item gets
            // the same value.
            keyValues.Add("help_id", AdditionalDataHelper.GetValue(item.additionaldata, "help_id"));

            return string.Format(@"UPDATE {0}_bez SET {1} 
						WHERE {2}",
                          m_sTableName,
                          string.Join(",", keyValues.Select(x => x.Key + " = " + x.Value)),
                          GetWhereClause(item.value, string.Format("sprache_id = {0}", GetSpracheId(label.language))));
        }

        /// <summary>
        /// The insert carries every key column, the language id and help_id.
        /// </summary>
        protected override string GetInsertBezQuery(Label label, Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            keyValues.Add("bezeichnung", ValueConverter.GetValueString(label.label));
            keyValues.Add("sprache_id", GetSpracheId(label.language).ToString());
            keyValues.Add("help_id", AdditionalDataHelper.GetValue(item.additionaldata, "help_id"));

            return string.Format(@"INSERT INTO {0}_bez ({1})
						VALUES({2})",
                           m_sTableName,
                           string.Join(",", keyValues.Keys),
                           string.Join(",", keyValues.Values));
        }
    }

    /// <summary>
    /// Rows are identified by three foreign-key values from additionaldata rather than by a derived
    /// key column, and no labels are written.
    /// </summary>
    internal class ShZustaendigkeitMapping : WebServiceMappingBase
    {
        public ShZustaendigkeitMapping(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;

            // Lists the three additionaldata names that identify a row; this map is handed to
            // GetAdditionalDataUpdate in GetUpdateCodeQuery.
            m_CustomFieldMap = new Dictionary<string, string>();
            m_CustomFieldMap.Add("municipalityId", string.Empty);
            m_CustomFieldMap.Add("institutionId", string.Empty);
            m_CustomFieldMap.Add("serviceId", string.Empty);

        }

        protected override string GetInsertBezQuery(Label label, Item item)
        {
            return string.Empty;
        }

        protected override string GetUpdateBezQuery(Label label, Item item)
        {
            return string.Empty;
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            // m_primaryKeyNameValues has been cleared in BuildInsertUpdateQuery, so the copy is
            // empty and the columns come from additionaldata and the dates.
            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref keyValues);

            keyValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));

            return CreateInsertScript(keyValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref keyValues, m_CustomFieldMap);

            keyValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));

            // Because no key columns remain, GetWhereClause returns this condition unchanged as
            // the whole WHERE clause.
            string sWhere = @"gemeinde_id = " + AdditionalDataHelper.GetValue(item.additionaldata, "municipalityId") +
                @" AND sozialleistungstraeger_id = " + AdditionalDataHelper.GetValue(item.additionaldata, "institutionId") +
                @" AND sh_leistungstyp_id = " + AdditionalDataHelper.GetValue(item.additionaldata, "serviceId");

            // The update always has the three date columns, so GetUpdateInsertQuery takes the
            // @@ROWCOUNT branch, which does not need a key column.
            return CreateUpdateScript(keyValues, item.value, sWhere);
        }

        /// <summary>
        /// Chunks are split only by size; there is no per-chunk item count here.
        /// </summary>
        public override List<string> BuildInsertUpdateQuery(object itemSource)
        {
            List<string> strings = new List<string>();
            StringBuilder builder = new StringBuilder();

            GetTableResponse tableResponse = itemSource as GetTableResponse;

            if (tableResponse != null && m_CodeTableMap.ContainsKey(tableResponse.metadata.code))
            {
                SetMembers(tableResponse);
                // Clearing the keys after SetMembers means SetValuesToKeys does nothing and no
                // generic key column or key WHERE clause is produced.
                m_primaryKeyNameValues.Clear();
                foreach (Item item in tableResponse.items)
                {
                    SetValuesToKeys(item);

                    string sQuery = GetUpdateInsertQuery(item);

                    if (builder.Length + sQuery.Length >= MAX_SQL_SIZE)
                    {
                        strings.Add(builder.ToString());
                        builder.Clear();
                    }
                    builder.AppendLine(sQuery);
                }
                if (builder.Length > 0)
                {
                    strings.Add(builder.ToString());
                }
            }

            return strings;
        }
    }

    /// <summary>
    /// Writes every key column found by SetMembers, which can be several for "str_" tables, into
    /// both the code and the label statements.
    /// </summary>
    internal class StrTableMapping : WebServiceMappingBase
    {
        public StrTableMapping(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            // Passes no custom field map for inserts, while the update passes m_CustomFieldMap
            // together with the keys.
            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref keyValues, null, true);

            return CreateInsertScript(keyValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref keyValues, m_CustomFieldMap, m_primaryKeyNameValues, true);

            return CreateUpdateScript(keyValues, item.value);
        }

        /// <summary>
        /// Only the label text is updated; the WHERE clause combines all key columns with the
        /// language id.
        /// </summary>
        protected override string GetUpdateBezQuery(Label label, Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            keyValues.Add("bezeichnung", ValueConverter.GetValueString(label.label));

            return string.Format(@"UPDATE {0}_bez SET {1} 
						WHERE {2}",
                          m_sTableName,
                          string.Join(",", keyValues.Select(x => x.Key + " = " + x.Value)),
                          GetWhereClause(item.value, string.Format("sprache_id = {0}", GetSpracheId(label.language))));
        }

        /// <summary>
        /// The insert starts from all key columns, whereas the base version writes only the first
        /// one.
        /// </summary>
        protected override string GetInsertBezQuery(Label label, Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            keyValues.Add("bezeichnung", ValueConverter.GetValueString(label.label));
            keyValues.Add("sprache_id", GetSpracheId(label.language).ToString());

            return string.Format(@"INSERT INTO {0}_bez ({1})
						VALUES({2})",
                           m_sTableName,
                           string.Join(",", keyValues.Keys),
                           string.Join(",", keyValues.Values));
        }
    }

    /// <summary>
    /// Holds the per-response state shared by all strategies, together with the default code/label
    /// upsert builders. A strategy instance processes one response at a time, because its fields
    /// are overwritten on every call.
    /// </summary>
    internal abstract class WebServiceMappingBase : IStammdatenSyncServiceMappingStrategy
    {
        #region Members
        /// <summary>
        /// Set by SetMembers from m_CodeTableMap, including any "v_" or "str_" prefix.
        /// </summary>
        protected string m_sTableName = string.Empty;
        /// <summary>
        /// Maps the response metadata code to a table name; the name's prefix controls how
        /// SetMembers names the key columns.
        /// </summary>
        protected Dictionary<string, string> m_CodeTableMap;
        /// <summary>
        /// Optional map handed to AdditionalDataHelper; the subclasses here either leave it unset
        /// or fill it in their constructor.
        /// </summary>
        protected Dictionary<string, string> m_CustomFieldMap;
        /// <summary>
        /// Maps key column names to SQL literal values. It is recreated by SetMembers and its
        /// values are overwritten for every item by SetValuesToKeys.
        /// </summary>
        protected Dictionary<string, string> m_primaryKeyNameValues;
        protected bool m_bHasActiveFlag = true;
        /// <summary>
        /// Running count of labels processed in the current response, used as sort_reihenfolge.
        /// </summary>
        protected int m_nSortOrder = 0;
        /// <summary>
        /// Only ever set to true, in SetMembers; when true, SetValuesToKeys uses key names as they
        /// are, without reverse mapping.
        /// </summary>
        private bool m_bStrTable = false;
        /// <summary>
        /// Compared against StringBuilder.Length, which counts characters, to decide when a chunk
        /// is closed.
        /// </summary>
        protected readonly long MAX_SQL_SIZE = 2097152; //2*1024*1024 (2 MB)
        /// <summary>
        /// Maximum number of items per chunk in the strategies that count items.
        /// </summary>
        protected readonly int MAX_SQL_VARIABLE_COUNT = 10000;
        #endregion

        /// <summary>
        /// For each item it emits the code-row upsert followed by one label upsert per label, and
        /// packs these blocks into chunks limited by item count and size.
        /// </summary>
        public virtual List<string> BuildInsertUpdateQuery(object itemSource)
        {
            List<string> strings = new List<string>();
            StringBuilder builder = new StringBuilder();

            GetTableResponse tableResponse = itemSource as GetTableResponse;

            if (tableResponse != null && m_CodeTableMap.ContainsKey(tableResponse.metadata.code))
            {
                SetMembers(tableResponse);

                int nCnt = 0;
                // The sort order restarts at 0 for every response.
                m_nSortOrder = 0;
                foreach (Item item in tableResponse.items)
                {
                    SetValuesToKeys(item);

                    string sInserts = Environment.NewLine + GetUpdateInsertQuery(item);

                    foreach (Label label in item.labels)
                    {
                        // The counter is incremented after the code query is built, so an item's
                        // sort order equals the number of labels of the items before it.
                        sInserts += Environment.NewLine + GetUpdateInsertBezQuery(label, item);
                        m_nSortOrder += 1;
                    }
                    nCnt++;

                    // Flushes before appending, so the block that crosses a limit begins the next
                    // chunk.
                    if (nCnt == MAX_SQL_VARIABLE_COUNT || builder.Length + sInserts.Length >= MAX_SQL_SIZE)
                    {
                        strings.Add(builder.ToString());
                        builder.Clear();
                        nCnt = 0;
                    }
                    builder.AppendLine(sInserts);
                }
                if (builder.Length > 0)
                {
                    strings.Add(builder.ToString());
                }
            }

            return strings;
        }

        #region Insert/Update Code/Bez
        /// <summary>
        /// Default code insert: key columns, additionaldata columns, the sort order, the valid-from
        /// date and, if enabled, the active flag.
        /// </summary>
        protected virtual string GetInsertCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref keyValues, m_CustomFieldMap);

            keyValues.Add("sort_reihenfolge", m_nSortOrder.ToString());
            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));

            if (m_bHasActiveFlag)
            {
                keyValues.Add("b_aktiv", GetAktiveFlag(item));
            }
            return CreateInsertScript(keyValues);
        }

        /// <summary>
        /// Only the first key column is written; SektionMapping and StrTableMapping override this
        /// to write all of them.
        /// </summary>
        protected virtual string GetInsertBezQuery(Label label, Item item)
        {
            return string.Format(@"INSERT INTO {0}_bez (bezeichnung, sprache_id, {1})
						VALUES({2}, {3}, {4})",
                           m_sTableName,
                          m_primaryKeyNameValues.Keys.First(),
                           ValueConverter.GetValueString(label.label),
                           GetSpracheId(label.language),
                           m_primaryKeyNameValues.Values.First());
        }

        /// <summary>
        /// Key columns are not in the SET list; they reach the statement only through the WHERE
        /// clause.
        /// </summary>
        protected virtual string GetUpdateCodeQuery(Item item)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref keyValues, m_CustomFieldMap);

            keyValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            keyValues.Add("sort_reihenfolge", m_nSortOrder.ToString());

            if (m_bHasActiveFlag)
            {
                keyValues.Add("b_aktiv", GetAktiveFlag(item));
            }

            return CreateUpdateScript(keyValues, item.value);
        }

        protected virtual string GetUpdateBezQuery(Label label, Item item)
        {
            string sQuery = @"UPDATE " + m_sTableName + @"_bez SET bezeichnung = " + ValueConverter.GetValueString(label.label)
                          + @" 
					WHERE " + GetWhereClause(item.value, string.Format("sprache_id = {0}", GetSpracheId(label.language)));

            return sQuery;
        }

        /// <summary>
        /// Builds the code-row upsert. An empty update (no columns to set) falls back to a COUNT
        /// check on the first key column; otherwise the INSERT runs only when the preceding UPDATE
        /// affected no rows.
        /// </summary>
        protected virtual string GetUpdateInsertQuery(Item item)
        {
            string sUpdateQuery = GetUpdateCodeQuery(item);

            if (string.IsNullOrEmpty(sUpdateQuery))
            {
                // Example shape: "IF(SELECT COUNT(*) FROM <table> WHERE <key> = <value>) = 0",
                // followed by a newline and "BEGIN INSERT ... END". This branch requires at least
                // one key column, because First throws on an empty dictionary.
                return string.Format(@"IF(SELECT COUNT(*) FROM {0} WHERE {1} = {2}) = 0 {3}BEGIN {4} END", 
                                       m_sTableName, 
                                       m_primaryKeyNameValues.First().Key, 
                                       m_primaryKeyNameValues.First().Value, 
                                       Environment.NewLine, 
                                       GetInsertCodeQuery(item));
            }
            return string.Format(@"{0}{1}IF @@ROWCOUNT = 0{1}BEGIN {2} END", sUpdateQuery, Environment.NewLine, GetInsertCodeQuery(item));
        }

        protected virtual string GetUpdateInsertBezQuery(Label label, Item item)
        {
            return string.Format(@"{0}
IF @@ROWCOUNT = 0
BEGIN    		
{1}		
END
", GetUpdateBezQuery(label, item), GetInsertBezQuery(label, item));
        }


        #endregion Insert/Update Code/Bez

        #region Helper
        /// <summary>
        /// Derives the table name and key column names from the mapped name. "v_x" gives "x_id", a
        /// numeric "str_x" gives "x_id", and any other name "n" gives "n_id". For a non-numeric
        /// "str_" table, the first item's value is split on '-', and each additionaldata entry
        /// whose value matches one of the parts supplies a key column named after its name.
        /// Example: value "12-7" with entries a=12 and b=7 gives keys a and b.
        /// </summary>
        protected void SetMembers(GetTableResponse tableResponse)
        {
            m_primaryKeyNameValues = new Dictionary<string, string>();
            // Only the first item decides the key columns used for all items of the response.
            Item item = tableResponse.items.FirstOrDefault();

            m_sTableName = m_CodeTableMap[tableResponse.metadata.code];
            if (m_CodeTableMap[tableResponse.metadata.code].StartsWith("v_"))
            {
                m_primaryKeyNameValues.Add(m_CodeTableMap[tableResponse.metadata.code].Substring(2) + "_id", string.Empty);
            }
            else if (m_CodeTableMap[tableResponse.metadata.code].StartsWith("str_"))
            {
                m_bStrTable = true;
                if (item != null && !item.type.Contains("number"))
                {
                    string[] sKeyValues = item.value.Split('-');
                    if (sKeyValues.Length > 0 && item.additionaldata.Count > 0)
                    {
                        foreach (JObject jObj in item.additionaldata.Where(x => sKeyValues.Contains(x.Value<string>("value"))).ToArray())
                        {
                            m_primaryKeyNameValues.Add(jObj.Value<string>("name"), string.Empty);
                        }
                    }
                }
                else if (item != null && item.type.Contains("number"))
                {
                    m_primaryKeyNameValues.Add(m_CodeTableMap[tableResponse.metadata.code].Substring(4) + "_id", string.Empty);
                }
            }
            else
            {
                m_primaryKeyNameValues.Add(m_CodeTableMap[tableResponse.metadata.code] + "_id", string.Empty);
            }
        }

        /// <summary>
        /// Returns the SQL literal "1" unless both validity dates parse to 1 January 1970. It
        /// returns "0" in that case and also when either date is missing or does not parse.
        /// </summary>
        protected virtual string GetAktiveFlag(Item item)
        {
            string result = "0";
            if (item != null && item.validity != null)
            {
                DateTime? validFrom = ValueConverter.GetDateTime(item.validity.from);
                DateTime? validThrough = ValueConverter.GetDateTime(item.validity.through);

                if (validFrom != null && validThrough != null)
                {
                    if ((DateTime)validFrom != (new DateTime(1970, 1, 1))
                            || (DateTime)validThrough != (new DateTime(1970, 1, 1)))
                    {
                        result = "1";
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Joins "key = value" for every key that has a value with " AND ", then appends the custom
        /// condition. Example: keys a=12 and b=7 with "sprache_id = 1" give "a = 12 AND b = 7 AND
        /// sprache_id = 1". With no filled keys, the custom condition alone is returned.
        /// </summary>
        protected string GetWhereClause(string sItemValue, string sAdditionalCustomWhere = "")
        {
            string sWhere = string.Empty;
            List<string> keyWhereValues = new List<string>();

            foreach (KeyValuePair<string, string> pair in m_primaryKeyNameValues)
            {
                if (!string.IsNullOrEmpty(pair.Value)) { keyWhereValues.Add(pair.Key + " = " + pair.Value); }
            }
            sWhere = string.Join(" AND ", keyWhereValues) ?? "";

            if (!string.IsNullOrEmpty(sWhere) && !string.IsNullOrEmpty(sAdditionalCustomWhere))
            {
                return sWhere + " AND " + sAdditionalCustomWhere;
            }
            else if (string.IsNullOrEmpty(sWhere))
            {
                return sAdditionalCustomWhere;
            }
            return sWhere;
        }

        /// <summary>
        /// Keys and values are read from the same dictionary, so the column list and the value list
        /// line up. An empty or null dictionary gives an empty string.
        /// </summary>
        protected string CreateInsertScript(Dictionary<string, string> columnKeyValues)
        {
            if (columnKeyValues != null && columnKeyValues.Count > 0)
            {
                return string.Format(@"INSERT INTO {0} ({1}) VALUES({2})",
                                          m_sTableName,
                                          string.Join(",", columnKeyValues.Keys.ToArray()),
                                          string.Join(",", columnKeyValues.Values.ToArray()));
            }

            return string.Empty;
        }

        /// <summary>
        /// An empty string here is what makes GetUpdateInsertQuery switch to its COUNT-based
        /// existence check.
        /// </summary>
        protected string CreateUpdateScript(Dictionary<string, string> columnKeyValues, string itemValue, string sAdditionalWhere = "")
        {
            if (columnKeyValues != null && columnKeyValues.Count > 0)
            {
                return string.Format(@"UPDATE {0} SET {1} WHERE {2}",
                                       m_sTableName,
                                       string.Join(",", columnKeyValues.Select(x => x.Key + " = " + x.Value)),
                                       GetWhereClause(itemValue, sAdditionalWhere));
            }

            return string.Empty;
        }

        /// <summary>
        /// For each key column, looks for the additionaldata entry whose name matches the key
        /// (reverse-mapped through AdditionalDataHelper unless a "str_" table was seen). It stores
        /// that entry's value, or item.value when there is none, converted to an SQL literal.
        /// </summary>
        protected void SetValuesToKeys(Item item)
        {
            // ToList takes a snapshot, because the loop assigns to the same dictionary it walks.
            foreach (KeyValuePair<string, string> keyValue in m_primaryKeyNameValues.ToList())
            {
                string sMappedKey = string.Empty;
                string sValue = string.Empty;

                if (!m_bStrTable)
                {
                    sMappedKey = AdditionalDataHelper.GetReverseMapping(keyValue.Key);
                }
                sMappedKey = string.IsNullOrEmpty(sMappedKey) ? keyValue.Key : sMappedKey;

                // When several entries share the name, the first one wins.
                sValue = item.additionaldata.Where(x => x.Value<string>("name").Equals(sMappedKey)).Select(x => x.Value<string>("value")).FirstOrDefault();

                if (!string.IsNullOrEmpty(sValue))
                {
                    m_primaryKeyNameValues[keyValue.Key] = ValueConverter.GetValueString(sValue);
                }
                else
                {
                    m_primaryKeyNameValues[keyValue.Key] = ValueConverter.GetValueString(item.value);
                }
            }
        }

        /// <summary>
        /// Numeric codes pass through as they are, and "de", "fr" and "it" map to 1, 2 and 3 in any
        /// letter case. Any other code throws and aborts the master-data import, as the message
        /// states.
        /// </summary>
        public int GetSpracheId(string sLanguage)
        {
            int nSpracheId = 0;
            if (int.TryParse(sLanguage, out nSpracheId))
            {
                return nSpracheId;
            }
            else if (sLanguage.ToLower() == "de")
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
            throw new Exception(string.Format("Unbekannter Sprachcode {0} die Stammdatenübernahme wird abgebrochen.", sLanguage));
        }
        #endregion
    }
}
