/*
 * Writes the validity window of each code row: the start into gueltig_ab_datum and dat_von, the
 * end into dat_bis, plus b_aktiv from GetAktiveFlag, which this class does not override, and any
 * additional data via m_CustomFieldMap. Insert and update share these columns. Only the insert
 * copies m_primaryKeyNameValues; the update keys on item.value.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOSTAT.Services.Stammdaten.WebService.Strategies
{
    internal class KantonLandMapping : WebServiceMappingBase
    {
        public KantonLandMapping(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            var newValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            newValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            newValues.Add("b_aktiv", GetAktiveFlag(item));
            
            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref newValues, m_CustomFieldMap);

            return CreateInsertScript(newValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            // There are no key columns here; CreateUpdateScript receives item.value and an empty
            // extra condition instead.
            var newValues = new Dictionary<string, string>();
            
            newValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("dat_von", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("dat_bis", ValueConverter.GetValueString(item.validity.through));
            newValues.Add("b_aktiv", GetAktiveFlag(item));
            
            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref newValues, m_CustomFieldMap);

            return CreateUpdateScript(newValues, item.value, "");
        }

    }
}
