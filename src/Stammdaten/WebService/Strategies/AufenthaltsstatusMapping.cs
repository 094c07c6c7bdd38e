/*
 * Builds the column values for inserting or updating one code row of this table from an incoming
 * item: active flag, sort order, start of validity, and six scope-derived flags, each read from
 * ScopeMapper.GetQueryValue under its own column name. The insert copies m_primaryKeyNameValues as
 * its key columns. The update starts empty and names the row through item.value, which it passes
 * to CreateUpdateScript together with an empty extra condition.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOSTAT.Services.Stammdaten.WebService.Strategies
{
    internal class AufenthaltsstatusMapping : WebServiceMappingBase
    {
        public AufenthaltsstatusMapping(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            // Copying into a new dictionary leaves the shared m_primaryKeyNameValues unchanged
            // when the columns below are added, so the next item again starts from the key columns
            // alone.
            var newValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            newValues.Add("b_aktiv", GetAktiveFlag(item));
            newValues.Add("sort_reihenfolge", m_nSortOrder.ToString());
            newValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("b_aktiv_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_ant"));
            newValues.Add("b_aktiv_ue", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_ue"));
            newValues.Add("b_aktiv_flustat_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ant"));
            newValues.Add("b_aktiv_flustat_ue", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ue"));
            newValues.Add("b_aktiv_asyl_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ant"));
            newValues.Add("b_aktiv_asyl_ue", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ue"));

            return CreateInsertScript(newValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            var newValues = new Dictionary<string, string>();

            newValues.Add("b_aktiv", GetAktiveFlag(item)); 

            newValues.Add("sort_reihenfolge", m_nSortOrder.ToString());
            newValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("b_aktiv_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_ant"));
            newValues.Add("b_aktiv_ue", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_ue"));
            newValues.Add("b_aktiv_flustat_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ant"));
            newValues.Add("b_aktiv_flustat_ue", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ue"));
            newValues.Add("b_aktiv_asyl_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ant"));
            newValues.Add("b_aktiv_asyl_ue", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ue"));

            // Only the update merges additional item data through m_CustomFieldMap; the insert
            // writes no such columns. This runs after the fixed columns are added, so those
            // columns are already in newValues when the helper receives it.
            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref newValues, m_CustomFieldMap);

            return CreateUpdateScript(newValues, item.value, "");
        }

        /// <summary>
        /// Uses the same rule as the other scope-based mappings but checks 22 for "requester". The
        /// result is "1" only when the scope list is non-empty and ScopeMapper.HasValue matches;
        /// otherwise it is "0".
        /// </summary>
        protected override string GetAktiveFlag(Item item)
        {
            string sBActiv = "0";

            if (item != null && item.validity != null && item.validity.scope != null && item.validity.scope.Count > 0)
            {
                sBActiv = ScopeMapper.HasValue(item.validity, 22, "requester") ? "1" : "0";
            }

            return sBActiv;
        }
    }
}
