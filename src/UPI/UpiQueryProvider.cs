/*
 * Lists the three ways a UPI query can be sent.
 */
using System.Data.Common;
using System.Xml.Serialization;
using UPIQuery;
using UPIQuery.Model;
using UPIQuery.Entities;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.UPI;

namespace SOSTAT.Services.UPI
{
    public enum UpiQueryProvider
    {
        /// <summary>
        /// Values start at 1, so default(UpiQueryProvider), which is 0, matches none of them.
        /// </summary>
        ZAS = 1,
        SEDEX_SYNCHRON = 2,
        SEDEX_ASYNCHRON = 3
    }
}
