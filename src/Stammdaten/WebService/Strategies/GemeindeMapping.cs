/*
 * Writes one code row per item for this table. The first label becomes the name, the validity
 * start goes into both gueltig_ab_datum and dat_von, its end goes into dat_bis, and a status id
 * comes from ScopeMapper. Additional item data is merged through m_CustomFieldMap, which pairs
 * languageId with sprachcode, for both insert and update.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOSTAT.Services.Stammdaten.WebService.Strategies
{
    internal class GemeindeMapping : NoBezNoSortMapping
    {
        public GemeindeMapping(Dictionary<string, string> codeTableMap)
            : base(codeTableMap, false)
        {
            m_CodeTableMap = codeTableMap;

            m_CustomFieldMap = new Dictionary<string, string>();
            m_CustomFieldMap.Add("languageId", "sprachcode");
        }
        protected override string GetInsertCodeQuery(Item item)
        {
            var newValues = new Dictionary<string, string>(m_primaryKeyNameValues);
             
            // With no labels the empty string is converted, and ValueConverter turns it into the
            // literal '' rather than null.
            newValues.Add("name", ValueConverter.GetValueString(item.labels.FirstOrDefault()?.label ?? string.Empty));
            newValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            newValues.Add("gmf_status_id", ScopeMapper.GetGmfStatusId(item.validity));

            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref newValues, m_CustomFieldMap);

            return CreateInsertScript(newValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            // The update begins empty and names the row only through item.value given to
            // CreateUpdateScript, so the key columns are not part of the SET values.
            var newValues = new Dictionary<string, string>();

            newValues.Add("name", ValueConverter.GetValueString(item.labels.FirstOrDefault()?.label ?? string.Empty));
            newValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            newValues.Add("gmf_status_id", ScopeMapper.GetGmfStatusId(item.validity));
            

            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref newValues, m_CustomFieldMap);

            return CreateUpdateScript(newValues, item.value, "");
        }

       
    }
}
