/*
 * Mapping strategy that adds nothing to the inherited query building beyond storing the code table
 * map and an active-flag switch, which defaults to true.
 */
using Concevis.Diagnostics;
using System.Collections.Generic;
using UPIQuery;

namespace SOSTAT.Services.Stammdaten.WebService
{
    class DefaultMappingStrategy : WebServiceMappingStrategyBase
    {
        public DefaultMappingStrategy(Dictionary<string, string> codeTableMap, bool bHasActiveFlag = true) 
        {
            m_CodeTableMap = codeTableMap;
            m_bHasActiveFlag = bHasActiveFlag;
        }
    }

}
