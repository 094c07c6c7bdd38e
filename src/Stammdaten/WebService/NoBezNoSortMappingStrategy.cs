/*
 * Serves as the base for code tables whose statements write no sort_reihenfolge and no label rows:
 * both label query overrides return empty text. Each code statement writes only the key, an
 * optional b_aktiv, the validity dates and the additionaldata columns. m_bHasActiveFlag, fixed in
 * the constructor, chooses between the two column layouts. BuildInsertUpdateQuery refreshes
 * m_sIdVariableName for every item before getting that item's statement from GetUpdateInsertQuery.
 * It packs the statements into batches limited both by text length and by statement count.
 */
using Concevis.Diagnostics;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UPIQuery;
using System.Windows.Threading;
using System.Windows;

namespace SOSTAT.Services.Stammdaten.WebService
{
    class NoBezNoSortMappingStrategy : WebServiceMappingStrategyBase
    {
        public NoBezNoSortMappingStrategy(Dictionary<string, string> codeTableMap, bool bHasActiveFlag = true)
        {
            m_CodeTableMap = codeTableMap;
            m_bHasActiveFlag = bHasActiveFlag;
        }

        /// <summary>
        /// Returns empty text, so this override produces no label statement for any item.
        /// </summary>
        protected override string GetInsertBezQuery(Label label, Item item)
        {
            return string.Empty;
        }

        protected override string GetUpdateBezQuery(Label label, Item item)
        {
            return string.Empty;
        }

        /// <summary>
        /// With the active flag, the values are key, flag, from, through, from. Without it every
        /// index after the key shifts down by one, so from is {4} and is reused for
        /// gueltig_ab_datum.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            string sCustomColumns = string.Empty;
            string sCustomValues = string.Empty;
            AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sCustomColumns, ref sCustomValues, m_CustomFieldMap);
            string query = string.Empty;
            if (m_bHasActiveFlag)
            {
                query = string.Format(
                    " INSERT INTO {0} ({1}, b_aktiv, dat_von, dat_bis, gueltig_ab_datum {2}) VALUES({3}, {4}, {5}, {6}, {5} {7})",
                    m_sTableName,
                    m_sPrimaryKeyName,
                    sCustomColumns,
                    ValueConverter.GetValueString(item.value),
                    GetAktiveFlag(item),
                    ValueConverter.GetValueString(item.validity.from),
                    ValueConverter.GetValueString(item.validity.through), sCustomValues);

            }
            else
            {
                query = string.Format(
                    " INSERT INTO {0} ({1}, dat_von, dat_bis, gueltig_ab_datum {2}) VALUES({3}, {4}, {5}, {4} {6})",
                    m_sTableName,
                    m_sPrimaryKeyName,
                    sCustomColumns,
                    ValueConverter.GetValueString(item.value),
                    ValueConverter.GetValueString(item.validity.from),
                    ValueConverter.GetValueString(item.validity.through), sCustomValues);
            }
            return query;
        }

        /// <summary>
        /// The two branches find the row differently: with the active flag the WHERE clause matches
        /// item.value, without it m_sIdVariableName. Both branches build the UPDATE whatever
        /// GetAdditionalDataUpdateQuery returns.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {
            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sCustomValues, m_CustomFieldMap);


            if (m_bHasActiveFlag)
            {
                sCustomValues = string.Format(
                    "UPDATE {0} SET b_aktiv = {1}, dat_von = {2}, dat_bis = {3}, gueltig_ab_datum = {2} {4} WHERE {5} = {6}",
                    m_sTableName,
                    GetAktiveFlag(item),
                    ValueConverter.GetValueString(item.validity.from),
                    ValueConverter.GetValueString(item.validity.through),
                    sCustomValues,
                    m_sPrimaryKeyName,
                    ValueConverter.GetValueString(item.value));
            }
            else
            {

               

                sCustomValues = string.Format(
                  "UPDATE {0} SET dat_von = {1}, dat_bis = {2}, gueltig_ab_datum = {1} {3} WHERE {4} = {5}",
                  m_sTableName,
                  ValueConverter.GetValueString(item.validity.from),
                  ValueConverter.GetValueString(item.validity.through),
                  sCustomValues,
                    m_sPrimaryKeyName,
                  m_sIdVariableName);

                
            }
            return sCustomValues;
        }


        /// <summary>
        /// nIndex is raised before the check and reset to 0 after a flush, and the statement that
        /// triggers a flush starts the new batch. With a count limit of 3, the first batch holds
        /// items 1 and 2, and item 3 opens the second batch. Item 6 then triggers the next flush,
        /// so later batches hold 3 statements. An empty items list still yields one empty string,
        /// and input that is not a GetTableResponse yields an empty list.
        /// </summary>
        public override List<string> BuildInsertUpdateQuery(object itemSource)
        {
            List<string> all = new List<string>();
            StringBuilder sbInsertUpdate = new StringBuilder();

            if (itemSource is GetTableResponse)
            {
                GetTableResponse data = itemSource as GetTableResponse;
                SetMembers(itemSource);
                int nIndex = 0;
                foreach (Item item in data.items)
                {
                    // Refreshed for each item so that the key value read by the query methods
                    // belongs to the current item.
                    m_sIdVariableName = GetIdVariableName(item);
                    string sQuery = GetUpdateInsertQuery(item);

                    ++nIndex;
                    if((sbInsertUpdate.Length + sQuery.Length >= MAX_SQL_SIZE || 
                        nIndex == MAX_SQL_VARIABLE_COUNT))
                    {
                        all.Add(sbInsertUpdate.ToString());
                        sbInsertUpdate.Clear();
                        nIndex = 0;
                    }

                    sbInsertUpdate.AppendLine(sQuery);

                }

                all.Add(sbInsertUpdate.ToString());
            }

            return all;
        }


    }
}
