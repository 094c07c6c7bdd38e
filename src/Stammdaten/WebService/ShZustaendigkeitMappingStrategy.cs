/*
 * Generates SQL for a responsibility table whose rows are identified by three additionaldata
 * values: municipalityId, institutionId and serviceId. These are written to gemeinde_id,
 * sozialleistungstraeger_id and sh_leistungstyp_id. Label statements and the single primary key
 * are switched off. Inserts write the key triple with the validity dates, and updates rewrite the
 * dates for the row matching all three. BuildInsertUpdateQuery batches statements by text length
 * only.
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
    class ShZustaendigkeitMappingStrategy : WebServiceMappingStrategyBase
    {
        /// <summary>
        /// The three identifying fields are listed in m_CustomFieldMap for AdditionalDataHelper.
        /// </summary>
        public ShZustaendigkeitMappingStrategy(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
            m_CustomFieldMap = new Dictionary<string, string>();
            m_CustomFieldMap.Add("municipalityId", string.Empty);
            m_CustomFieldMap.Add("institutionId", string.Empty);
            m_CustomFieldMap.Add("serviceId", string.Empty);
        }

        protected override string GetInsertBezQuery(Label label, Item item)
        {
           return string.Empty;
        }

        protected override string GetUpdateBezQuery(Label label, Item item)
        {
            return string.Empty;
        }

        /// <summary>
        /// Empty because rows are located by the three-column WHERE clause instead of a single key.
        /// </summary>
        protected override string GetPrimaryKey(Item item)
        {
            return string.Empty;
        }
        /// <summary>
        /// Values {2} to {4} read the key triple from additionaldata in the same order as their
        /// columns. {5} is reused, so validity.from fills both dat_von and gueltig_ab_datum.
        /// </summary>
        protected override string GetInsertCodeQuery(Item item)
        {
            string query = " INSERT INTO {0} (gemeinde_id,sozialleistungstraeger_id, sh_leistungstyp_id, dat_von, dat_bis, gueltig_ab_datum {1}) VALUES({2}, {3}, {4}, {5}, {6}, {5} {7})";

            string sCustomColumns = string.Empty;
            string sCustomValues = string.Empty;

            AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sCustomColumns, ref sCustomValues, m_CustomFieldMap);
            
            return string.Format(
                 query,
                 m_sTableName,
                sCustomColumns,
                AdditionalDataHelper.GetValue(item.additionaldata, "municipalityId"),
                AdditionalDataHelper.GetValue(item.additionaldata, "institutionId"),
                AdditionalDataHelper.GetValue(item.additionaldata, "serviceId"),
                ValueConverter.GetValueString(item.validity.from),
                ValueConverter.GetValueString(item.validity.through),
                sCustomValues);
        }

        /// <summary>
        /// When GetAdditionalDataUpdateQuery returns false, no UPDATE is built and sCustomValues is
        /// returned as the helper left it.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {

            string sCustomValues = string.Empty;

            if(AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sCustomValues, m_CustomFieldMap))
            {
                sCustomValues = string.Format(
                    "UPDATE {0} SET dat_von = {1}, dat_bis = {2}, gueltig_ab_datum = {1} {3} WHERE gemeinde_id = {4} AND sozialleistungstraeger_id = {5} AND sh_leistungstyp_id = {6} ",
                    m_sTableName,
                    ValueConverter.GetValueString(item.validity.from),
                    ValueConverter.GetValueString(item.validity.through),
                    sCustomValues,
                    AdditionalDataHelper.GetValue(item.additionaldata, "municipalityId"),
                    AdditionalDataHelper.GetValue(item.additionaldata,"institutionId"),
                    AdditionalDataHelper.GetValue(item.additionaldata,"serviceId")
                    );
            }
           

            return sCustomValues;
        }

        /// <summary>
        /// There is no statement count limit, and m_sIdVariableName is not set per item because
        /// these queries never read it. A batch is flushed when appending would bring its length to
        /// MAX_SQL_SIZE or more. A final batch is always added, even when empty.
        /// </summary>
        public override List<string> BuildInsertUpdateQuery(object itemSource)
        {
            List<string> all = new List<string>();
            StringBuilder sbInsertUpdate = new StringBuilder();

            if (itemSource is GetTableResponse)
            {
                GetTableResponse data = itemSource as GetTableResponse;
                SetMembers(itemSource);
                foreach (Item item in data.items)
                {
                    string sQuery = GetUpdateInsertQuery(item);

                    if (sbInsertUpdate.Length + sQuery.Length >= MAX_SQL_SIZE)
                    {
                        all.Add(sbInsertUpdate.ToString());
                        sbInsertUpdate.Clear();
                    }
                    sbInsertUpdate.AppendLine(sQuery);
                }

                all.Add(sbInsertUpdate.ToString());
            }

            return all;
        }
    }

}
