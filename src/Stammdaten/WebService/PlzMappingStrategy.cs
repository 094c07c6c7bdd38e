/*
 * Builds SQL for postal code rows keyed by item.value, storing b_aktiv, the validity range and the
 * first label in name_politname_kant. Its batching repeats NoBezNoSortMappingStrategy's limits on
 * text length and statement count, but first forces the primary key column to "ID". The base
 * constructor keeps the default active flag, which is true.
 */
using System.Collections.Generic;
using Concevis.Diagnostics;
using System.Windows.Threading;
using System.Linq;
using UPIQuery;
using System.Windows;
using System.Text;
using Newtonsoft.Json;

namespace SOSTAT.Services.Stammdaten.WebService
{
    class PlzMappingStrategy : NoBezNoSortMappingStrategy
    {
        public PlzMappingStrategy(Dictionary<string, string> codeTableMap)
            : base(codeTableMap)
        {
        }

        /// <summary>
        /// When the item has no label, name is the already quoted literal 'unknow' rather than
        /// null. {5} fills both gueltig_ab_datum and dat_von.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            string query = " INSERT INTO {0} ({1}, b_aktiv, gueltig_ab_datum, dat_von ,dat_bis, name_politname_kant {2}) VALUES({3}, {4}, {5}, {5}, {6}, {7} {8})";

            string name = "'unknow'";
            if (item.labels.FirstOrDefault() != null)
            {
                name = ValueConverter.GetValueString(item.labels.FirstOrDefault().label);
            }
            string sCustomColumns = string.Empty;
            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sCustomColumns, ref sCustomValues,m_CustomFieldMap);

            return string.Format(query,
                m_sTableName,
                m_sPrimaryKeyName,
                sCustomColumns,
                ValueConverter.GetValueString(item.value),
                GetAktiveFlag(item),
                ValueConverter.GetValueString(item.validity.from),
                ValueConverter.GetValueString(item.validity.through),
                name, sCustomValues);
        }

        /// <summary>
        /// b_aktiv is not part of the UPDATE, so an existing row keeps its active flag. The
        /// statement is built whether or not GetAdditionalDataUpdateQuery reports a change.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {
            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sCustomValues, m_CustomFieldMap);

            string name = "'unknow'";
            if (item.labels.FirstOrDefault() != null)
            {
                name = ValueConverter.GetValueString(item.labels.FirstOrDefault().label);
            }

            sCustomValues = string.Format(
             "UPDATE {0} SET gueltig_ab_datum = {1}, dat_von = {1}, dat_bis = {2}, name_politname_kant = {3} {4} WHERE {5} = {6}",
             m_sTableName,
             ValueConverter.GetValueString(item.validity.from),
             ValueConverter.GetValueString(item.validity.through),
             name,
             sCustomValues,
             m_sPrimaryKeyName,
             ValueConverter.GetValueString(item.value));
            return sCustomValues;
        }

        /// <summary>
        /// nIndex counts the statements since the last flush. The batch is flushed before appending
        /// when adding the statement would reach MAX_SQL_SIZE or when the count hits
        /// MAX_SQL_VARIABLE_COUNT.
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
                 // Assigned after SetMembers and kept for every item in this call, so each insert
                 // column list and WHERE clause uses ID as the key column.
                 m_sPrimaryKeyName = "ID";
                 foreach (Item item in data.items)
                 {
                     m_sIdVariableName = GetIdVariableName(item);
                     string sQuery = GetUpdateInsertQuery(item);

                     ++nIndex;
                     if ((sbInsertUpdate.Length + sQuery.Length >= MAX_SQL_SIZE ||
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
