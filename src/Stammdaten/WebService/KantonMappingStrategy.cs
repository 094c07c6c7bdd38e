/*
 * Generates SQL for canton rows keyed by item.value, storing validity.from, a gmf_status_id from
 * ScopeMapper and the first label as name. The base constructor call disables the active flag.
 * NoBezNoSortMappingStrategy supplies the batching and the empty label queries. m_CustomFieldMap
 * is not replaced here, so the inherited map is passed to AdditionalDataHelper.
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
    class KantonMappingStrategy : NoBezNoSortMappingStrategy
    {
        public KantonMappingStrategy(Dictionary<string, string> codeTableMap)
            : base(codeTableMap, false)
        {
        }
        /// <summary>
        /// With no label, the empty string is passed to ValueConverter, not the literal null used
        /// by the district and municipality strategies. item.labels itself must not be null,
        /// because FirstOrDefault throws on a null source.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            string sCustomColumns = string.Empty;
            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sCustomColumns, ref sCustomValues, m_CustomFieldMap);
            return string.Format(
                " INSERT INTO {0} ({1}, gueltig_ab_datum, gmf_status_id, name {2}) VALUES({3}, {4}, {5}, {6} {7})",
                m_sTableName,
                m_sPrimaryKeyName,
                sCustomColumns,
                ValueConverter.GetValueString(item.value),
                ValueConverter.GetValueString(item.validity.from),
                ScopeMapper.GetGmfStatusId(item.validity),
                ValueConverter.GetValueString(item.labels.FirstOrDefault()?.label ?? string.Empty),
                sCustomValues);
        }

        /// <summary>
        /// The UPDATE is built whether or not GetAdditionalDataUpdateQuery reports a change, with
        /// the custom fragment placed after the name column.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {

            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sCustomValues, m_CustomFieldMap);
            sCustomValues = string.Format(
                "UPDATE {0} SET gueltig_ab_datum = {1}, gmf_status_id = {2}, name = {3} {4} WHERE {5} = {6}",
                m_sTableName,
                ValueConverter.GetValueString(item.validity.from),
                ScopeMapper.GetGmfStatusId(item.validity),
                ValueConverter.GetValueString(item.labels.FirstOrDefault()?.label ?? string.Empty),
                sCustomValues,
                m_sPrimaryKeyName,
                ValueConverter.GetValueString(item.value));
            return sCustomValues;
        }
    }
}
