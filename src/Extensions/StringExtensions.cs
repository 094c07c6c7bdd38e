using SOSTAT.Services.PlausexCentral;
using System.Collections.Generic;
using System.Linq;

namespace SOSTAT.Services.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Adds the "V" prefix to a number that lacks it. Examples: "3.12" gives "V03.12", "12.5"
        /// gives "V12.5". Values starting with "V" and all other forms are returned unchanged.
        /// </summary>
        public static string Varno2Feldnr(this string sVarno)
        {
            string result = sVarno;

            // A null input throws here.
            if (!result.StartsWith("V") && !result.Equals(string.Empty) && result.Length >= 2)
            {
                if (result.Substring(1, 1) == ".")	// x.x...
                    result = "V0" + result;
                else if (result.Length >= 3 && result.Substring(2, 1) == ".")	// xx.x...
                    result = "V" + result;
            }

            return result;
        }


        /// <summary>
        /// Fall 1:	Bei einer Plausibilität (z.B. P201502281238190c212b3) ist in der Spalte VarNo immer kommasepariert mindestens
        /// eine Variable hinterlegt, welcher, bei mehreren Variablen, der erste Person bedeutet. In diesem Beispiel ist es 
        /// V.33.46075793.2015027 und die PersonNr wäre 33.
        /// </summary>
        /// <param name="sVarnos"></param>
        /// <returns></returns>
        public static int GetPersonNumberFromVarNo(this string sVarnos)
        {
            // Only the first comma-separated entry is read, and it must have at least three
            // dot-separated parts. Example: "V.33.46075793" gives 33. Anything else gives 0.
            if (sVarnos.Split(',')[0].Split('.').Length >= 3)
            {
                if (int.TryParse(sVarnos.Split(',')[0].Split('.')[1], out int personNr))
                    return personNr;
            }

            return 0;
        }

        public static string GetIdList(this IEnumerable<int> ids)
        {
            return string.Join(",", ids);
        }

        /// <summary>
        /// Returns the first run of digits. Example: "ab12c34" gives "12". Input without digits
        /// gives an empty string.
        /// </summary>
        public static string FindFirstNumber(this string input)
        {
            return new string(input
                .SkipWhile(c => !char.IsDigit(c))
                .TakeWhile(char.IsDigit)
                .ToArray());
        }
    }
}
