/*
 * Maps web-service code items into SQL insert and update scripts for a code table. Both scripts
 * set the same columns: the active flag, sort order, validity start and three scope-derived flags,
 * with additional data appended by AdditionalDataHelper. The insert also starts from the primary
 * key values, while the update passes item.value to identify the row.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOSTAT.Services.Stammdaten.WebService.Strategies
{
    internal class WohnsituationMapping : WebServiceMappingBase
    {
        #region Constructors
        public WohnsituationMapping(Dictionary<string, string> codeTableMap) 
        {
            this.m_CodeTableMap = codeTableMap;
        }
        #endregion

        #region Overrides
        protected override string GetInsertCodeQuery(Item item)
        {
            // Copying m_primaryKeyNameValues puts the key columns into the insert. Dictionary.Add
            // then throws if a key column shares a name with a column added below.
            Dictionary<string, string> sKeyValueText = new Dictionary<string, string>(this.m_primaryKeyNameValues);

            sKeyValueText.Add("b_aktiv", GetAktiveFlag(item)); 
            sKeyValueText.Add("sort_reihenfolge", this.m_nSortOrder.ToString()); 

            sKeyValueText.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));

            sKeyValueText.Add("b_aktiv_wbsl", ScopeMapper.GetAktiveWBSLFlag(item.validity));
            sKeyValueText.Add("b_aktiv_flustat_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ant"));
            sKeyValueText.Add("b_aktiv_asyl_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ant"));
            // Additional data is added last, into the same dictionary passed by ref.
            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref sKeyValueText, null, false);

            return CreateInsertScript(sKeyValueText);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            Dictionary<string, string> sKeyValueText = new Dictionary<string, string>();

            sKeyValueText.Add("b_aktiv", GetAktiveFlag(item));
            sKeyValueText.Add("sort_reihenfolge", this.m_nSortOrder.ToString());

            sKeyValueText.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));

            sKeyValueText.Add("b_aktiv_wbsl", ScopeMapper.GetAktiveWBSLFlag(item.validity)); 
            sKeyValueText.Add("b_aktiv_flustat_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ant")); 
            sKeyValueText.Add("b_aktiv_asyl_ant", ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ant")); 

            // Unlike the insert, the update passes m_CustomFieldMap and the whole item to the
            // helper.
            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref sKeyValueText, this.m_CustomFieldMap, null, false);

            return CreateUpdateScript(sKeyValueText, item.value, "");
        }

        /// <summary>
        /// Returns "1" only when the item, its validity and a non-empty scope list all exist and
        /// ScopeMapper.HasValue finds requester for 1. Every null or empty case gives "0".
        /// </summary>
        protected override string GetAktiveFlag(Item item)
        {
            string sFlag = "0";
            if (item != null)
            {
                if (item.validity != null)
                {
                    if ((item.validity.scope != null) && (item.validity.scope.Count > 0))
                    {
                        if (ScopeMapper.HasValue(item.validity, 1, "requester"))
                        {
                            sFlag = "1";
                        }
                    }
                }
            }
            return sFlag;
        }
        #endregion
    }
}
