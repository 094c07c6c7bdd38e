/*
 * Generates SQL for district rows identified by two additionaldata values, districtId and
 * cantonId, rather than by item.value. Inserts write that pair, the first label as name and a
 * gmf_status_id from ScopeMapper. Updates rewrite name and status for the row matching both
 * values.
 */
using Concevis.Diagnostics;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UPIQuery;

namespace SOSTAT.Services.Stammdaten.WebService
{
    class BezirkMappingStrategy : NoBezNoSortMappingStrategy
    {
        /// <summary>
        /// false turns off the active flag in the base constructor. cantonId and districtId are the
        /// additionaldata fields handed to AdditionalDataHelper.
        /// </summary>
        public BezirkMappingStrategy(Dictionary<string, string> codeTableMap)
            : base(codeTableMap, false)
        {
            m_CodeTableMap = codeTableMap;
            m_CustomFieldMap = new Dictionary<string, string>();
            m_CustomFieldMap.Add("cantonId", string.Empty);
            m_CustomFieldMap.Add("districtId", string.Empty);
        }
        /// <summary>
        /// With no label, name stays the SQL literal null. The custom column and value fragments
        /// follow the last column and value, with no separator of their own in the format string.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            string query = " INSERT INTO {0} (bezirk_id, kanton_id, name, gmf_status_id {1}) VALUES({2}, {3}, {4}, {5} {6})";
            string name = "null";
            if (item.labels.FirstOrDefault() != null)
            {
                name = ValueConverter.GetValueString(item.labels.FirstOrDefault().label);
            }

            string sCustomColumns = string.Empty;
            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sCustomColumns, ref sCustomValues,m_CustomFieldMap);

            return string.Format(
                query,
                m_sTableName,
                sCustomColumns,
                AdditionalDataHelper.GetValue(item.additionaldata,"districtId"),
                AdditionalDataHelper.GetValue(item.additionaldata, "cantonId"),
                name,
                ScopeMapper.GetGmfStatusId(item.validity),
                sCustomValues);
        }

        /// <summary>
        /// A full UPDATE is built only when GetAdditionalDataUpdateQuery returns true. Otherwise
        /// the method returns sCustomValues as the helper left it, not an UPDATE statement.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {

            string sCustomValues = string.Empty;
            string name = "null";
            if (item.labels.FirstOrDefault() != null)
            {
                name = ValueConverter.GetValueString(item.labels.FirstOrDefault().label);
            }

        
            if ( AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sCustomValues, m_CustomFieldMap))
            {
                sCustomValues = string.Format(
                   "UPDATE {0} SET name = {1}, gmf_status_id = {2} {3} WHERE bezirk_id = {4} AND kanton_id = {5} ",
                   m_sTableName,
                   name,
                   ScopeMapper.GetGmfStatusId(item.validity),
                   sCustomValues,
                   AdditionalDataHelper.GetValue(item.additionaldata, "districtId"),
                   AdditionalDataHelper.GetValue(item.additionaldata, "cantonId")
                   );
            }
            return sCustomValues;
        }

        /// <summary>
        /// Returns an empty key because rows are located by the districtId and cantonId pair in the
        /// WHERE clause.
        /// </summary>
        protected override string GetPrimaryKey(Item item)
        {
            return string.Empty;
        }

        /// <summary>
        /// Appends each statement on its own line and flushes into the result list when the next
        /// one would bring the length to MAX_SQL_SIZE or more; there is no statement count limit. A
        /// final batch is always added, so an empty items list gives one empty string. Input that
        /// is not a GetTableResponse gives an empty list.
        /// </summary>
        public override List<string> BuildInsertUpdateQuery(object itemSource)
        {
            List<string> all = new List<string>();
            StringBuilder sbInsertUpdate = new StringBuilder();

            if (itemSource is GetTableResponse)
            {
                GetTableResponse data = itemSource as GetTableResponse;
                SetMembers(itemSource);
                foreach (Item item in data.items)
                {
                    string sQuery = GetUpdateInsertQuery(item);

                    if (sbInsertUpdate.Length + sQuery.Length >= MAX_SQL_SIZE)
                    {
                        all.Add(sbInsertUpdate.ToString());
                        sbInsertUpdate.Clear();
                    }
                    sbInsertUpdate.AppendLine(sQuery);
                }

                all.Add(sbInsertUpdate.ToString());
            }

            return all;
        }


    }
}
