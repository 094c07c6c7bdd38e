/*
 * Writes the label rows of this table keyed by language and by a gender id taken from the item's
 * "gender" additional data, so one item can hold a label for each language and gender pair. Code
 * rows are not overridden here and use the base class queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOSTAT.Services.Stammdaten.WebService.Strategies
{
    internal class BerufMapping : WebServiceMappingBase
    {
        public BerufMapping(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;

            m_CustomFieldMap = new Dictionary<string, string>();
            m_CustomFieldMap.Add("gender", string.Empty);
        }

        protected override string GetInsertBezQuery(Label label, Item item)
        {
            var newValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            newValues.Add("bezeichnung", ValueConverter.GetValueString(label.label));
            newValues.Add("sprache_id", GetSpracheId(label.language).ToString());
            newValues.Add("geschlecht_id", GetGeschlechtId(AdditionalDataHelper.GetValue(item.additionaldata, "gender")).ToString());

            return String.Format(" INSERT INTO {0}_bez ( {1}) VALUES({2})", m_sTableName, String.Join(",", newValues.Keys.ToArray()), String.Join(",", newValues.Values.ToArray()));
        }

        protected override string GetUpdateBezQuery(Label label, Item item)
        {
            // GetWhereClause receives the item's value together with this language-and-gender
            // condition, which matches the three identifying columns the insert writes.
            var sWherePart = string.Format("sprache_id = {0} AND geschlecht_id = {1}", GetSpracheId(label.language), GetGeschlechtId(AdditionalDataHelper.GetValue(item.additionaldata, "gender")));

            return String.Format("UPDATE {0}_bez SET bezeichnung = {1} WHERE {2}", m_sTableName, 
                ValueConverter.GetValueString(label.label), GetWhereClause(item.value, sWherePart));
        }

        /// <summary>
        /// Matches by substring and is case-sensitive: "m" gives 1, "f" gives 2, anything else
        /// gives 0. Because the "f" test runs last, "female", which contains both letters, gives 2,
        /// while "male" gives 1 and "M" gives 0.
        /// </summary>
        private int GetGeschlechtId(string sValue)
        {
            int nId = 0;

            if(sValue.Contains("m"))
            {
                nId = 1;
            }
            
            if (sValue.Contains("f"))
            {
                nId = 2;
            }

            return nId;
        }

    }
}
