/*
 * Treats two Plausi records as equal when both ShFremdId and PlausiNr match, so hashed sets keep
 * one record per pair.
 */
using System.Collections.Generic;

namespace SOSTAT.Services.PlausexCentral
{
    public class PlausiComparer : IEqualityComparer<Plausi>
    {
        public bool Equals(Plausi x, Plausi y)
        {
            return x.ShFremdId == y.ShFremdId && x.PlausiNr == y.PlausiNr;
        }

        public int GetHashCode(Plausi obj)
        {
            return (obj.ShFremdId + obj.PlausiNr).GetHashCode();
        }
    }
}
