/*
 * Derives SQL flag and status values from an item's validity. Scope entries are JSON objects with
 * servicetype and persontype, and a flag is "1" when some entry matches a required pair.
 * GetGmfStatusId looks at the validity dates instead. All results are strings that the strategies
 * place directly into their SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Concevis.Diagnostics;

namespace SOSTAT.Services.Stammdaten.WebService
{
    internal static class ScopeMapper
    {
        /// <summary>
        /// Maps each scope flag column to the (servicetype, persontype) pairs that activate it; a
        /// column counts as active if any of its pairs matches.
        /// </summary>
        private static Dictionary<string, Tuple<string, string>[]> m_sScopeMapping = new Dictionary<string, Tuple<string, string>[]>()
            {
                {"b_aktiv_ant", new Tuple<string, string>[]{new Tuple<string, string>("1", "requester")}},
                {"b_aktiv_ue", new Tuple<string, string>[]{new Tuple<string, string>("1", "supportunit")}},
                {"b_aktiv_flustat_ant", new Tuple<string, string>[]{new Tuple<string, string>("40", "requester")}},
                {"b_aktiv_flustat_ue", new Tuple<string, string>[]{new Tuple<string, string>("40", "supportunit")}},
                {"b_aktiv_asyl_ant", new Tuple<string, string>[]{new Tuple<string, string>("50", "requester")}},
                {"b_aktiv_asyl_ue", new Tuple<string, string>[]{new Tuple<string, string>("50", "supportunit")}}
            };

        /// <summary>
        /// Returns "0" for a column that is not in the map, or for a null or empty scope. Every
        /// non-empty JObject in scope must carry both servicetype and persontype, because GetValue
        /// returns null for a missing property and ToString on it throws. Example: for
        /// b_aktiv_asyl_ue, an entry with servicetype 50 and persontype supportunit gives "1".
        /// </summary>
        public static string GetQueryValue(Validity validity, string sDbFieldName)
        {
            string sValue = "0";
            if(m_sScopeMapping.ContainsKey(sDbFieldName) &&
                validity != null &&
                validity.scope != null &&
                validity.scope.Count > 0
                )
            {
                sValue = "0";
                if(validity.scope.Any(x=> x is JObject &&
                    ((JObject)x).HasValues && 
                    m_sScopeMapping[sDbFieldName].Any(scope=>scope.Item1 == ((JObject)x).GetValue("servicetype").ToString() && 
                        scope.Item2 == ((JObject)x).GetValue("persontype").ToString())))
                {
                   sValue = "1";
                }
            }

            return sValue;
        }

        /// <summary>
        /// "1" only for a scope entry with servicetype 22 and persontype requester; otherwise "0".
        /// </summary>
        public static string GetAktiveWBSLFlag(Validity validity)
        {
            if(!HasValue(validity, 22, "requester"))
            {
                return "0";
            }
            
            return "1";
        }

        /// <summary>
        /// Starts at "I" and becomes "A" only when both dates parse, from is on or after 1970-01-01
        /// and through is after 1970-01-01. For example, from 1975-03-01 with through 1970-01-01
        /// stays "I".
        /// </summary>
        public static string GetGmfStatusId(Validity validity)
        {
            string sGmfStatusId = "I";
            if (validity != null)
            {
                DateTime? dt = ValueConverter.GetDateTime(validity.from);
                DateTime? dtTo = ValueConverter.GetDateTime(validity.through);
                if (dt != null && dtTo != null)
                {
                    if (dt.Value.Date >= new DateTime(1970, 1, 1).Date)
                    {
                        if(dtTo.Value.Date > new DateTime(1970, 1, 1).Date)
                        {
                            sGmfStatusId = "A";
                        }
                    }
                }
            }

            return ValueConverter.GetValueString(sGmfStatusId);
        }

        /// <summary>
        /// The service type is compared as text after ToString, so it matches servicetype values
        /// whose string form equals that number.
        /// </summary>
        public static bool HasValue(Validity validity, int sServiceType, string sPersonType)
        {
            bool bScopeValue = false;

            if (validity != null && validity.scope != null && validity.scope.Any(x=> x is JObject &&
                ((JObject)x).HasValues && 
                ((JObject)x).GetValue("servicetype").ToString() == sServiceType.ToString() &&
                ((JObject)x).GetValue("persontype").ToString() == sPersonType))
            {
                bScopeValue = true;
            }

            return bScopeValue;
        }
    }
}
