/*
 * Produces the column values for the upsert of one code row of this table: an active flag from the
 * requester scope, the current sort order, the start of validity, and the b_aktiv_wbsl flag from
 * ScopeMapper. Insert and update write identical columns. Only the insert seeds its dictionary
 * with m_primaryKeyNameValues; the update identifies the row by item.value.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOSTAT.Services.Stammdaten.WebService.Strategies
{
    internal class BeschaeftigungsgradMapping : WebServiceMappingBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BeschaeftigungsgradMapping"/> class.
        /// </summary>
        /// <param name="codeTableMap">The code table map.</param>
        public BeschaeftigungsgradMapping(Dictionary<string, string> codeTableMap)
        {
            m_CodeTableMap = codeTableMap;
        }

        /// <summary>
        /// returns the insert sql statement for the given Item object.
        /// </summary>
        /// <param name="item">The item source.</param>
        /// <returns>insert sql statement</returns>
        protected override string GetInsertCodeQuery(Item item)
        {
            var newValues = new Dictionary<string, string>(m_primaryKeyNameValues);

            newValues.Add("b_aktiv", GetAktiveFlag(item));
            newValues.Add("sort_reihenfolge", m_nSortOrder.ToString());
            newValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("b_aktiv_wbsl", ScopeMapper.GetAktiveWBSLFlag(item.validity));

            return CreateInsertScript(newValues);
        }

        /// <summary>
        /// Starts from an empty dictionary because the row is identified by item.value, which is
        /// passed to CreateUpdateScript with an empty string as the extra condition.
        /// </summary>
        protected override string GetUpdateCodeQuery(Item item)
        {
            var newValues = new Dictionary<string, string>();

            newValues.Add("b_aktiv", GetAktiveFlag(item));
            newValues.Add("sort_reihenfolge", m_nSortOrder.ToString());
            newValues.Add("gueltig_ab_datum", ValueConverter.GetValueString(item.validity.from));
            newValues.Add("b_aktiv_wbsl", ScopeMapper.GetAktiveWBSLFlag(item.validity));

            return CreateUpdateScript(newValues, item.value, "");
        }

        /// <summary>
        /// Returns "1" only for a non-empty scope list in which ScopeMapper.HasValue finds 1 for
        /// "requester". A null or empty scope list yields "0".
        /// </summary>
        protected override string GetAktiveFlag(Item item)
        {
            string sBActiv = "0";

            if (item != null && item.validity != null && item.validity.scope != null && item.validity.scope.Count > 0)
            {
                sBActiv = ScopeMapper.HasValue(item.validity, 1, "requester") ? "1" : "0";
            }

            return sBActiv;
        }
    }
}
