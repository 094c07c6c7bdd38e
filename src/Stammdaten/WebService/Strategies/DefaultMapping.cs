/*
 * Uses every inherited query unchanged; it sets only the table map and the active-flag switch,
 * which is on by default.
 */
using System.Collections.Generic;

namespace SOSTAT.Services.Stammdaten.WebService.Strategies
{
    internal class DefaultMapping : WebServiceMappingBase
    {
        public DefaultMapping(Dictionary<string, string> codeTableMap, bool bHasActiveFlag = true)
        {
            m_CodeTableMap = codeTableMap;
            m_bHasActiveFlag = bHasActiveFlag;
        }
    }
}
