/*
 * Builds INSERT and UPDATE statements for a code table keyed by item.value. validity.from is
 * stored in both gueltig_ab_datum and dat_von, and validity.through in dat_bis. Extra columns come
 * from the item's additionaldata through AdditionalDataHelper and m_CustomFieldMap.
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
    class KantonLandMappingStrategy : WebServiceMappingStrategyBase
    {
        public KantonLandMappingStrategy(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        /// <summary>
        /// b_aktiv is written only on insert, using GetAktiveFlag. Format index {5} is reused, so
        /// both date columns get validity.from.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            string query = " INSERT INTO {0} ({1}, b_aktiv, gueltig_ab_datum, dat_von ,dat_bis {2}) VALUES({3}, {4}, {5}, {5}, {6} {7})";
            string sCustomColumns = string.Empty;
            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sCustomColumns, ref sCustomValues,m_CustomFieldMap);

            return string.Format(
                query,
                m_sTableName,
                m_sPrimaryKeyName,
                sCustomColumns,
                ValueConverter.GetValueString(item.value),
                GetAktiveFlag(item),
                ValueConverter.GetValueString(item.validity.from),
                ValueConverter.GetValueString(item.validity.through),
                sCustomValues);
        }

        /// <summary>
        /// The UPDATE is built whatever GetAdditionalDataUpdateQuery returns. The custom SET
        /// fragment is placed after dat_bis, before the WHERE clause.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {
            string sCustomValues = string.Empty;
            AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sCustomValues, m_CustomFieldMap);
            sCustomValues = string.Format(
             "UPDATE {0} SET gueltig_ab_datum = {1}, dat_von = {1}, dat_bis = {2} {3} WHERE {4} = {5}",
             m_sTableName,
             ValueConverter.GetValueString(item.validity.from),
             ValueConverter.GetValueString(item.validity.through),
             sCustomValues,
             m_sPrimaryKeyName,
                ValueConverter.GetValueString(item.value));
            return sCustomValues;
        }

    }
}
