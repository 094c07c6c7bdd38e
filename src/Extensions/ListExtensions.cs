/*
 * Formats plausibility results as text lines: a header, then one line per entry. Each of the four
 * fields is left-aligned to at least 15 characters and separated by tabs, and longer values are
 * not cut. An empty list gives the header alone.
 */
using System.Collections.Generic;
using System.Linq;
using SOSTAT.Services.PlausexCentral;

namespace SOSTAT.Services.Extensions
{
    public static class ListExtensions
    {
        public static List<string> GetPlausiDetailList(this List<Plausi> plausis)
        {
            List<string> details = new List<string>();
            details.Add($"{"PlausiNr",-15}\t{"ShFremdId",-15}\t{"VariableNr",-15}\t{"Meldung",-15}"); //headline
            details.AddRange(plausis.Select(p => $"{p.PlausiNr,-15}\t{p.ShFremdId,-15}\t{p.VariableNr,-15}\t{p.Meldung,-15}").ToList());
            return details;
        }
    }
}
