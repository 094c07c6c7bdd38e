using System.Data.Common;
using Concevis.Data.Common;

namespace SOSTAT.Services.Repository
{
    /// <summary>
    /// Lookups and inserts around addresses of case files.
    /// </summary>
    public class BoAdresse
    {
        /// <summary>
        /// Gib Adressgruppe als Text zurück.
        /// </summary>
        /// <param name="nAdressgruppeId"></param>
        /// <param name="nSpracheId"></param>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        public static string GetAdressgruppeBez(int nAdressgruppeId, int nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            string sBezeichnung = string.Empty;

            // Holen der Bezeichnung von Adressgruppe per Sprachid und adressgruppe_id.
            string sSQL = SqlStatements.GetAdressgruppeBezSelectCommand(nAdressgruppeId, nSpracheId);
            // If no row matches, the result depends on what ExecuteScalar leaves in the ref value.
            // It starts as an empty string, so a missing name is expected to come back as "".
            CDbHelper.ExecuteScalar(dbObjectFactory, sSQL, ref sBezeichnung);

            return sBezeichnung;
        }

        /// <summary>
        /// insert sh_dossier_adresse
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <param name="nShDossierId"></param>
        /// <param name="nVersion"></param>
        /// <param name="nAdresseId"></param>
        public static bool InsertShDossierAdresse(DbTransaction dbTransaction, int nShDossierId, int nVersion, int nAdresseId)
        {
            bool bResult = false;
            string sSQL = SqlStatements.GetShDossierAdresseInsertCommand(nShDossierId, nVersion, nAdresseId);

            int nCount = default(int);
            if (CDbHelper.ExecuteNonQuery(dbTransaction, sSQL, ref nCount))
            {
                bResult = true;
            }

            return bResult;
        }
    }
}
