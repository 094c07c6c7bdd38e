/*
 * Generates SQL for municipality rows keyed by item.value. It writes the first label as name, the
 * validity range into dat_von, dat_bis and gueltig_ab_datum, and a gmf_status_id computed by
 * ScopeMapper. Batching and empty label queries are inherited from NoBezNoSortMappingStrategy. Its
 * own queries do not read m_bHasActiveFlag.
 */
using System.Collections.Generic;
using Concevis.Diagnostics;
using System.Windows.Threading;
using System.Linq;
using UPIQuery;
using System.Windows;
using Newtonsoft.Json;

namespace SOSTAT.Services.Stammdaten.WebService
{
    class GemeindeMappingStrategy : NoBezNoSortMappingStrategy
    {
        /// <summary>
        /// languageId is the only additionaldata field mapped for AdditionalDataHelper, paired with
        /// the name sprachcode.
        /// </summary>
        public GemeindeMappingStrategy(Dictionary<string, string> codeTableMap)
            : base(codeTableMap, false)
        {
            m_CodeTableMap = codeTableMap;
            m_CustomFieldMap = new Dictionary<string, string>();
            m_CustomFieldMap.Add("languageId", "sprachcode");
        }

        /// <summary>
        /// Format index {5} appears twice, so validity.from fills both dat_von and
        /// gueltig_ab_datum. Without a label, name is the literal null.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            string query = " INSERT INTO {0} ({1},name, dat_von, dat_bis, gueltig_ab_datum, gmf_status_id {2}) VALUES({3},{4}, {5}, {6}, {5}, {7} {8})";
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
                m_sPrimaryKeyName,
                sCustomColumns,
                ValueConverter.GetValueString(item.value),
                name,
                ValueConverter.GetValueString(item.validity.from),
                ValueConverter.GetValueString(item.validity.through),
                ScopeMapper.GetGmfStatusId(item.validity),
                sCustomValues);
        }

        /// <summary>
        /// An UPDATE is produced only when GetAdditionalDataUpdateQuery returns true; otherwise
        /// sCustomValues is returned as the helper left it. The WHERE clause matches the primary
        /// key column against item.value.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {

            string sCustomValues = string.Empty;
            string name = "null";
            if (item.labels.FirstOrDefault() != null)
            {
                name = ValueConverter.GetValueString(item.labels.FirstOrDefault().label);
            }

 
            if (AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sCustomValues, m_CustomFieldMap))
            {
                sCustomValues = string.Format(
                "UPDATE {0} SET name = {1}, dat_von = {2}, dat_bis = {3}, gmf_status_id = {4}, gueltig_ab_datum = {2} {5} WHERE {6} = {7}",
                m_sTableName,
                name,
                ValueConverter.GetValueString(item.validity.from),
                ValueConverter.GetValueString(item.validity.through),
                ScopeMapper.GetGmfStatusId(item.validity),
                sCustomValues,
                m_sPrimaryKeyName,
                ValueConverter.GetValueString(item.value));
               
            }
            return sCustomValues;

        }


    }
}
