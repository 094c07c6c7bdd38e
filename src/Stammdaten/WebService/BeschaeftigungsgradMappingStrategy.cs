/*
 * Builds per-item SQL INSERT and UPDATE statements for a code table with activity flags, taking
 * column values from each web service Item's validity. b_aktiv comes from GetAktiveFlag,
 * b_aktiv_wbsl from ScopeMapper and gueltig_ab_datum from validity.from. The key value and sort
 * order come from the inherited m_sIdVariableName and m_nSortOrder fields.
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
    class BeschaeftigungsgradMappingStrategy : WebServiceMappingStrategyBase
    {
        public BeschaeftigungsgradMappingStrategy(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        /// <summary>
        /// validity.from is read without a null check, so each item must have a non-null validity.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            return string.Format(
               "\tINSERT INTO {0} ({1}, b_aktiv, sort_reihenfolge, gueltig_ab_datum, b_aktiv_wbsl) VALUES({2}, {3}, {4}, {5}, {6})",
               m_sTableName,
               m_sPrimaryKeyName,
               m_sIdVariableName,
               GetAktiveFlag(item),
               m_nSortOrder,
               ValueConverter.GetValueString(item.validity.from),
               ScopeMapper.GetAktiveWBSLFlag(item.validity));
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            return string.Format(
               "UPDATE {0} SET gueltig_ab_datum = {1}, b_aktiv = {2}, sort_reihenfolge = {3}, b_aktiv_wbsl = {4} WHERE {5} = {6}",
               m_sTableName,
               ValueConverter.GetValueString(item.validity.from),
               GetAktiveFlag(item),
               m_nSortOrder,
               ScopeMapper.GetAktiveWBSLFlag(item.validity),
               m_sPrimaryKeyName,
               m_sIdVariableName);

        }

        /// <summary>
        /// Returns "1" only when the scope list holds an entry with servicetype 1 and persontype
        /// requester. A null item, a null validity, or a null or empty scope gives "0" without
        /// calling ScopeMapper.
        /// </summary>
        protected override string GetAktiveFlag(Item item)
        {
            string sAktiveFlag = "0";
            if (item != null &&
                item.validity != null &&
                item.validity.scope != null &&
                item.validity.scope.Count > 0)
            {
                sAktiveFlag = ScopeMapper.HasValue(item.validity, 1, "requester") ? "1" : "0";
            }

            return sAktiveFlag;
        }
    }
}
