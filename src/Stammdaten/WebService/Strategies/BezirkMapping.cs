/*
 * Emits one update-else-insert statement per item for this table, with no label rows and no sort
 * order. The first label becomes the name column, and cantonId from the additional data narrows
 * the update. BuildInsertUpdateQuery resolves the table through SetMembers, then calls
 * SetValuesToKeys for each item before GetUpdateInsertQuery, so the key values are in place when
 * the queries read them. It splits the output into scripts by size alone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SOSTAT.Services.Stammdaten.WebService.Strategies
{
    internal class BezirkMapping : NoBezNoSortMapping
    {
        public BezirkMapping(Dictionary<string, string> codeTableMap)
            : base(codeTableMap, false)
        {
            m_CodeTableMap = codeTableMap;

            m_CustomFieldMap = new Dictionary<string, string>();
            m_CustomFieldMap.Add("cantonId", string.Empty);
            m_CustomFieldMap.Add("districtId", string.Empty);
        }

        protected override string GetInsertCodeQuery(Item item)
        {
            // Falls back to the SQL literal null when the item has no labels; otherwise the first
            // label's text goes through ValueConverter.
            var sValue = "null";

            if(item.labels.FirstOrDefault() != null)
            {
                sValue = ValueConverter.GetValueString(item.labels.FirstOrDefault().label);
            }

            var newValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            newValues.Add("name", sValue);
            newValues.Add("gmf_status_id", ScopeMapper.GetGmfStatusId(item.validity));

            AdditionalDataHelper.GetAdditionalDataInsert(item.additionaldata, ref newValues);

            return CreateInsertScript(newValues);
        }

        protected override string GetUpdateCodeQuery(Item item)
        {
            var newValues = new Dictionary<string, string>();

            var sValue = "null";

            if (item.labels.FirstOrDefault() != null)
            {
                sValue = ValueConverter.GetValueString(item.labels.FirstOrDefault().label);
            }

            newValues.Add("name", sValue);
            newValues.Add("gmf_status_id", ScopeMapper.GetGmfStatusId(item.validity));
            AdditionalDataHelper.GetAdditionalDataUpdate(item, ref newValues, m_CustomFieldMap);

            // The extra condition compares kanton_id with the converted cantonId value. A numeric
            // id such as "7" stays bare (kanton_id = 7), while non-numeric text is quoted.
            return CreateUpdateScript(newValues, item.value, string.Format("kanton_id = {0}", ValueConverter.GetValueString(AdditionalDataHelper.GetValue(item.additionaldata, "cantonId"))));
        }

        public override List<string> BuildInsertUpdateQuery(object itemSource)
        {
            var scripts = new List<string>();
            var sb = new StringBuilder();

            var getTableResponse = itemSource as GetTableResponse;

            // A source that is not a GetTableResponse, or one whose code is unmapped, skips the
            // loop, and the result is then an empty list.
            if (getTableResponse != null && m_CodeTableMap.ContainsKey(getTableResponse.metadata.code))
            {
                SetMembers(getTableResponse);

                foreach (var item in getTableResponse.items)
                {
                    SetValuesToKeys(item);

                    var sBuffer = GetUpdateInsertQuery(item);

                    // Closes the current script before the statement that would push it to
                    // MAX_SQL_SIZE, so each statement stays whole within one script. There is no
                    // limit on the number of items per script here.
                    if ((sb.Length + sBuffer.Length) >= MAX_SQL_SIZE)
                    {
                        scripts.Add(sb.ToString());
                        sb.Clear();
                    }

                    sb.AppendLine(sBuffer);
                }
            }

            // Because the final add is guarded, no empty script is returned.
            if (sb.Length > 0)
            {
                scripts.Add(sb.ToString());
            }

            return scripts;
        }
    }
}
