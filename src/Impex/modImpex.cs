/*
 * Read helpers that run the queries from SqlStatementsImpex and reduce each result to a plain
 * value, plus HTML entity encoding and decoding. Most readers go through CDbHelper.ExecuteScalar
 * and fall back to 0 or 0.0 when the query fails. GetBranche instead fills a DataSet through a
 * parameterized SqlCommand and returns null on any error. GetKantLandID first fetches an alpha
 * code and, depending on its length, forwards to GetKantonID or GetLandID. The HTML helpers walk
 * the text with the StringExtensions methods.
 */
using System;
using Concevis.Data.Common;
using System.Data;
using SOSTAT.Services.Infrastructure;
using System.Data.SqlClient;

namespace SOSTAT.Services.Impex
{
    public static class modImpex
    {
        internal enum AdressEnum
        {
            eAdressUnknown = 0,    //Unknown type of address
            eAntragsteller = 1,    //Adresstyp Antragsteller
            eKrankenkassen = 2,    //Adresstyp Krankenkassen
            eBanken = 3            //Adresstyp Banken
        }

        internal static DataSet GetBranche(CDbObjectFactory dbObjectFactory, String sSearch)
        {
            DataSet ds = null;
            try
            {
                // The registry language selects which v_branche_bez description row is returned.
                int nLanguage = SOSTATRegistryService.ReadLanguage();

                string sSQL = string.Empty;
                DataSet dataSet = null;
                dataSet = new DataSet();
                // Only the placeholder name goes into the SQL text; the search value is bound as a
                // parameter below, so sSearch never becomes part of the statement.
                sSQL = SqlStatementsImpex.GetBrancheSQL(nLanguage, "@search");
                var cmd = new SqlCommand();
                cmd.Connection = new SqlConnection(dbObjectFactory.ConnectionString);
                cmd.CommandText = sSQL;
                cmd.Parameters.AddWithValue("@search", sSearch);
                var adapter = new SqlDataAdapter(cmd);
                dataSet = new DataSet("dsl");
                // Fill opens the connection itself when it is closed and closes it again
                // afterwards, so no explicit Open is needed.
                adapter.Fill(dataSet);
                ds = dataSet;
            }
            catch
            {
                // Any failure, including a connection or SQL error, yields null, so callers must
                // check the result before reading tables.
                ds = null;
            }
            return ds;
        }
        //////////////////////////////////////////////////////////
        internal static int ReadGemID(CDbObjectFactory dbObjectFactory, String sPlzID)
        {
            int? nGGDERecNr = 0;
            String sSql = SqlStatementsImpex.GetGemIDSQL(sPlzID);
            // A failed query and a null value both give 0, so 0 also means no gemeinde_id was
            // found.
            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSql, ref nGGDERecNr) == false)
            {
                nGGDERecNr = 0;
            }
            else
            {
                if (nGGDERecNr == null) nGGDERecNr = 0;
            }
            return (int)nGGDERecNr;
        }

        //////////////////////////////////////////////////////////
        internal static int ReadGemIDEx(CDbObjectFactory dbObjectFactory, String sName_Politname_Kant)
        {
            int? nGGDERecNr = 0;
            // Same as ReadGemID, but matches on name_politname_kant.
            String sSql = SqlStatementsImpex.GetGemIDExSQL(sName_Politname_Kant);
            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSql, ref nGGDERecNr) == false)
            {
                nGGDERecNr = 0;
            }
            else
            {
                if (nGGDERecNr == null) nGGDERecNr = 0;
            }
            return (int)nGGDERecNr;
        }

        //////////////////////////////////////////////////////////
        internal static double ReadAddBetrag(CDbObjectFactory dbObjectFactory, int nDossierID, int nVersion, int nZusatzFeldID)
        {
            double? nAddBetrag = 0.0;
            string sSql = SqlStatementsImpex.GetAddBetragSQL(nDossierID, nVersion, nZusatzFeldID);
            // Falls back to 0.0 when the query fails or returns null.
            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSql, ref nAddBetrag) == false)
            {
                nAddBetrag = 0.0;
            }
            else
            {
                if (nAddBetrag == null) nAddBetrag = 0.0;
            }
            return (double)nAddBetrag;
        }

        //////////////////////////////////////////////////////////
        internal static bool IsKanton(CDbObjectFactory dbObjectFactory, int nKantonLandID)
        {
            String sAlphaCode = string.Empty;
            String sSql = SqlStatementsImpex.GetKantonAlphaCodeSQL(nKantonLandID);
            // True only when the query succeeds and the alpha code has exactly two characters.
            return CDbHelper.ExecuteScalar(dbObjectFactory, sSql, ref sAlphaCode) && (sAlphaCode.Length == 2);
        }

        //////////////////////////////////////////////////////////
        internal static int GetKantLandID(CDbObjectFactory dbObjectFactory, int nKantonLandID)
        {
            int nID = 0;
            String sAlphaCode = string.Empty;
            String sSql = SqlStatementsImpex.GetKantonAlphaCodeSQL(nKantonLandID);
            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSql, ref sAlphaCode))
            {
                // Two-character codes are looked up in v_kanton by autokennzeichen and
                // three-character codes in v_land by alpha_code; any other length, or a failed
                // query, leaves 0.
                if (sAlphaCode.Length == 2)
                {
                    nID = GetKantonID(dbObjectFactory, sAlphaCode);
                }
                else if (sAlphaCode.Length == 3)
                {
                    nID = GetLandID(dbObjectFactory, sAlphaCode);
                }
            }
            return nID;
        }

        //////////////////////////////////////////////////////////
        internal static int GetKantonID(CDbObjectFactory dbObjectFactory, String sAlphaCode)
        {
            int? nID = 0;
            String sSql = SqlStatementsImpex.GetKantonIdSQL(sAlphaCode);
            // Returns 0 when the query reports failure.
            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSql, ref nID) == false)
            {
                nID = 0;
            }
            return (int)nID;
        }

        //////////////////////////////////////////////////////////
        internal static int GetLandID(CDbObjectFactory dbObjectFactory, String sAlphaCode)
        {
            int? nID = 0;
            String sSql = SqlStatementsImpex.GetLandIdSQL(sAlphaCode);
            // Same fallback as GetKantonID, for v_land.
            if (CDbHelper.ExecuteScalar(dbObjectFactory, sSql, ref nID) == false)
            {
                nID = 0;
            }
            return (int)nID;
        }

        //////////////////////////////////////////////////////////
        public static string HTMLEncode(string Text)
        {
            string sResult = string.Empty;
            int lChar;

            sResult = Text;
            // & is replaced first; doing it later would turn the ampersands of &quot;, &lt; and
            // &gt; into &amp;.
            sResult = sResult.Replace("&", "&amp;");
            sResult = sResult.Replace("\"", "&quot;");
            sResult = sResult.Replace("<", "&lt;");
            sResult = sResult.Replace(">", "&gt;");

            // Convert unicode to HTML code
            for (int lCounter = sResult.Length - 1; lCounter >= 0; lCounter--)
            {
                // The loop runs from the end, so inserting an entity only shifts characters
                // already handled, and lCounter stays valid for the rest of the loop.
                lChar = StringExtensions.Mid(sResult, lCounter, 1)[0];
                // Control characters below 32 and code points from 160 up become decimal entities,
                // e.g. 'é' (233) becomes "&#233;".
                if (lChar < 32 || lChar >= 160) sResult = StringExtensions.Left(sResult, lCounter) + "&#" + lChar.ToString() + ";" + StringExtensions.Mid(sResult, lCounter + 1, sResult.Length - lCounter - 1);
            }
            return sResult;
        }

        //////////////////////////////////////////////////////////
        internal static string HTMLDecode(string Text)
        {
            string sResult = string.Empty;
            int i;

            sResult = Text;
            // i points just past "&#"; when none is found, IndexOf gives -1 and i becomes 1, which
            // ends the loop, and the same holds at the bottom of the loop.
            i = Text.IndexOf("&#") + 2;
            while (i > 1)
            {
                int? x = 0;
                x = sResult.InStr(";", i);
                // An "&#" with no later ";" stops numeric decoding; the named entities below are
                // still replaced.
                if (x == -1) break;

                int nNext = (int)x;
                // Only one to three digits are decoded, so "&#233;" converts but "&#8364;" stays
                // as it is.
                if ((x - i) >= 1 && (x - i) <= 3)
                {
                    // For "a&#233;b", i is 3 and x is 6, so "233" becomes 'é' and the text becomes
                    // "aéb". Text that is not digits, such as "&#x41;", makes Convert.ToInt32
                    // throw.
                    sResult = StringExtensions.Left(sResult, i - 2) + Convert.ToChar(Convert.ToInt32(StringExtensions.Mid(sResult, i, (int)x - i))).ToString() + StringExtensions.Mid(sResult, (int)x + 1);
                    // The search resumes just after the decoded character at i - 2; when nothing
                    // was decoded, it resumes from the ';' at x.
                    nNext = i - 1;
                }

                i = sResult.InStr("&#", nNext) + 2;
            }

            // &amp; is replaced last, so "&amp;lt;" becomes "&lt;" rather than "<".
            sResult = sResult.Replace("&gt;", ">");
            sResult = sResult.Replace("&lt;", "<");
            sResult = sResult.Replace("&quot;", "\"");
            sResult = sResult.Replace("&amp;", "&");

            return sResult;
        }
    }
}
