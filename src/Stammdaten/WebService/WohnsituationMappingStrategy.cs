/*
 * Upserts code rows of this table through the base class's per-item loop. It adds b_aktiv_wbsl and
 * the b_aktiv_flustat_ant and b_aktiv_asyl_ant flags from ScopeMapper to both the insert and the
 * update, and it takes the active flag from the item's scope instead of its validity dates. Label
 * rows, the DECLARE line and batching stay as in WebServiceMappingStrategyBase.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOSTAT.Services.Stammdaten.WebService
{
    internal class WohnsituationMappingStrategy : WebServiceMappingStrategyBase
    {
        public WohnsituationMappingStrategy(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        /// <summary>
        /// Ignores m_bHasActiveFlag and always writes b_aktiv; the additional-data columns follow
        /// the fixed ones.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            string sColumns = string.Empty;
            string sValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sColumns, ref sValues, m_CustomFieldMap);

            return String.Format("\tINSERT INTO {0} ({1}, b_aktiv, sort_reihenfolge, gueltig_ab_datum, b_aktiv_wbsl, b_aktiv_flustat_ant, b_aktiv_asyl_ant {2}) VALUES({3}, {4}, {5}, {6}, {7}, {8}, {9} {10})", 
                                  m_sTableName, m_sPrimaryKeyName, sColumns, m_sIdVariableName, GetAktiveFlag(item), m_nSortOrder, ValueConverter.GetValueString(item.validity.from), ScopeMapper.GetAktiveWBSLFlag(item.validity), ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ant"), ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ant"), sValues);
        }

        /// <summary>
        /// The WHERE clause uses m_sIdVariableName, which the base loop has declared earlier in the
        /// same buffer.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {
            string sAdditionalData = string.Empty;

            AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sAdditionalData, m_CustomFieldMap);

            return String.Format("UPDATE {0} SET gueltig_ab_datum = {1}, b_aktiv = {2}, sort_reihenfolge = {3}, b_aktiv_wbsl = {4}, b_aktiv_flustat_ant = {5}, b_aktiv_asyl_ant = {6} {7} WHERE {8} = {9}", m_sTableName,
                                  ValueConverter.GetValueString(item.validity.from), GetAktiveFlag(item), m_nSortOrder, ScopeMapper.GetAktiveWBSLFlag(item.validity), ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ant"), ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ant"), sAdditionalData, m_sPrimaryKeyName, m_sIdVariableName);
        }

        /// <summary>
        /// Returns "1" only for a non-empty scope list in which ScopeMapper.HasValue finds 1 for
        /// "requester"; otherwise it returns "0".
        /// </summary>
        protected override string GetAktiveFlag(Item item)
        {
            string sBActiv = "0";

            if (item != null && item.validity != null && item.validity.scope != null && item.validity.scope.Count > 0)
            {
                sBActiv = ScopeMapper.HasValue(item.validity, 1, "requester") ? "1" : "0";
            }

            return sBActiv;
        }
    }
}
