/*
 * Produces INSERT and UPDATE statements for a code table keyed by the inherited m_sIdVariableName
 * rather than item.value. It writes m_nSortOrder, the validity dates and the b_aktiv value from
 * GetAktiveFlag. Batching and label statements come from WebServiceMappingStrategyBase.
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
    class LandMappingStrategy : WebServiceMappingStrategyBase
    {
        public LandMappingStrategy(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        /// <summary>
        /// {5} is used twice, putting validity.from into gueltig_ab_datum and dat_von. The custom
        /// column list follows b_aktiv, so the custom values come after the active flag to keep
        /// positions aligned.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            string sCustomColumns = string.Empty;
            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sCustomColumns, ref sCustomValues,m_CustomFieldMap);

            return string.Format(
                " INSERT INTO {0} ({1}, sort_reihenfolge, gueltig_ab_datum, dat_von, dat_bis, b_aktiv {2}) VALUES({3}, {4}, {5}, {5} ,{6}, {7} {8})",
                m_sTableName,
                m_sPrimaryKeyName,
                sCustomColumns,
                m_sIdVariableName,
                m_nSortOrder,
                ValueConverter.GetValueString(item.validity.from),
                ValueConverter.GetValueString(item.validity.through),
                GetAktiveFlag(item),
                sCustomValues);

        }

        /// <summary>
        /// The UPDATE is always built, even when GetAdditionalDataUpdateQuery returns false. Its
        /// WHERE clause compares the primary key column with m_sIdVariableName.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {

            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sCustomValues, m_CustomFieldMap);

            sCustomValues = string.Format(
                "UPDATE {0} SET gueltig_ab_datum = {1}, dat_von = {1}, dat_bis = {2}, sort_reihenfolge = {3}, b_aktiv = {4} {5} WHERE {6} = {7}",
                m_sTableName,
                ValueConverter.GetValueString(item.validity.from),
                ValueConverter.GetValueString(item.validity.through),
                m_nSortOrder,
                GetAktiveFlag(item),
                sCustomValues,
                m_sPrimaryKeyName,
                m_sIdVariableName);
            return sCustomValues;

        }



    }
}
