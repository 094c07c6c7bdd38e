/*
 * Turns raw values into SQL literals for the generated scripts and parses date strings. The
 * JObject overload decides by the "type" field; the string overload decides by what the text
 * parses as. Both double the single quotes inside quoted text and render parsed dates as
 * CONVERT(DATETIME, '...', 120) in yyyy-MM-dd HH:mm:ss form.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Linq;

namespace SOSTAT.Services.Stammdaten.WebService
{
    internal static class ValueConverter
    {
        /// <summary>
        /// Checks run in order. Char types are quoted, and blank numbers become null. Anything that
        /// is not a date and fails to parse as an invariant decimal is quoted. Dates become CONVERT
        /// expressions, or null when blank. Values that parse as decimals fall through unchanged.
        /// For example, type number with value 3.5 gives 3.5, and varchar it's gives 'it''s'.
        /// </summary>
        public static string GetValueString(JObject value)
        {
            // Quotes are doubled before any branch runs, so every quoted result below is already
            // escaped.
            string sValue = value.GetValue("value").ToString().Replace("'", "''");
            decimal nNumber = 0;
            if (value.GetValue("type").ToString().Contains("char"))
            {
                sValue = String.Format("'{0}'", sValue);
            }
            else if (value.GetValue("type").ToString().Contains("number") && String.IsNullOrWhiteSpace(sValue))
            {
                sValue = "null";
            }
            else if (!value.GetValue("type").ToString().Contains("date") && !decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out nNumber))
            {
                sValue = String.Format("'{0}'", sValue);
            }
            else if (value.GetValue("type").ToString().Contains("date"))
            {
                if (String.IsNullOrWhiteSpace(sValue))
                {
                    sValue = "null";
                }
                else
                {
                    DateTime dResult = DateTime.MinValue;

                    // Tries the current-culture parse first, then the exact yy-MM-ddThh:mm:ss
                    // pattern.
                    if(DateTime.TryParse(sValue, out dResult))
                    {
                        sValue = String.Format("CONVERT(DATETIME, '{0}', 120)", DateTime.Parse(sValue).ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    else if (DateTime.TryParseExact(sValue, "yy-MM-ddThh:mm:ss", null, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out dResult))
                    {
                        sValue = String.Format("CONVERT(DATETIME, '{0}', 120)", DateTime.ParseExact(sValue, "yy-MM-ddThh:mm:ss", null).ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
                
            }

            return sValue;
        }

        /// <summary>
        /// Integers and invariant-culture numbers, with thousands separators allowed, are returned
        /// unchanged, so "12" stays 12. Otherwise, text that DateTime.TryParse accepts becomes a
        /// CONVERT expression, and anything else is quoted with doubled quotes, so an empty string
        /// becomes ''.
        /// </summary>
        public static string GetValueString(string sValue)
        {
            int nResult = 0;
            double dResult = 0;
            DateTime dtResult = DateTime.Now;

            if (!int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nResult) && !double.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dResult))
            {
                if (DateTime.TryParse(sValue, out dtResult))
                {
                    sValue = String.Format("CONVERT(DATETIME, '{0}', 120)", DateTime.Parse(sValue).ToString("yyyy-MM-dd HH:mm:ss"));
                }
                else
                {
                    sValue = String.Format("'{0}'", sValue.Replace("'", "''"));
                }
            }

            return sValue;
        }

        /// <summary>
        /// Tries the current-culture parse, then dd.MM.yyyyTHH:mm:ss, then yy-MM-ddThh:mm:ss, and
        /// returns null when none of them succeeds.
        /// </summary>
        public static DateTime? GetDateTime(string sValue)
        {
            DateTime? dtResult = null;
            DateTime dtValue = DateTime.MinValue;

            if (DateTime.TryParse(sValue, out dtValue))
            {
                dtResult = dtValue;
            }
            else if (DateTime.TryParseExact(sValue, "dd.MM.yyyyTHH:mm:ss", null, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out dtValue))
            {
                dtResult = dtValue;
            }
            else if (DateTime.TryParseExact(sValue, "yy-MM-ddThh:mm:ss", null, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out dtValue))
            {
                dtResult = dtValue;
            }

            return dtResult;
        }
    }
}
