using Concevis.Data.Common;
using Concevis.Diagnostics;
using System.Data.Common;

namespace SOSTAT.Services.Repository
{
    public static class BoFachstelle
    {
        /// <summary>
        /// Liest die E-Mail-Adresse der Fachstelle aus der Datenbank
        /// </summary>
        public static string GetEmailFachstelle(CDbObjectFactory dbObjectFactory)
        {
            string sResult = string.Empty;
            string sCmd = SqlStatements.GetEmailFachstelleSelectCommand();
            CDbHelper.ExecuteScalar(dbObjectFactory, sCmd, ref sResult);
            // Default-Wert für den Fall, dass die E-Mail-Adresse noch nicht erfasst ist
            if (sResult == string.Empty)
            {
                // Fallback address used while none is stored.
                sResult = "fachstelle@office.example";
            }
            return sResult;
        }
    }
}
