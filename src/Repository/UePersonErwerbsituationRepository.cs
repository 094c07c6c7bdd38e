/*
 * Builds the SELECT text for a person's employment situation rows within one dossier version. Rows
 * are limited to the given index values, and the method only returns the text without running it.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
    public class UePersonErwerbsituationRepository
    {
        /// <summary>
        /// The three ids are formatted straight into the text. The IN list text comes from the
        /// GetIdList extension. The key columns are aliased in "table.column" form.
        /// </summary>
        public static string GetSQLStatementAllUePersonErwerbsituationen(int shDossierId, int version, int uePersonId, IEnumerable<int> listErwerbsitIndex)
        {

            return
                string.Format(@"SELECT 
						ue_person_erwerbsit.sh_dossier_id as 'ue_person_erwerbsit.sh_dossier_id', 
						ue_person_erwerbsit.version as 'ue_person_erwerbsit.version', 
						ue_person_erwerbsit.ue_person_id as 'ue_person_erwerbsit.ue_person_id',
                        ue_person_erwerbsit.indx as 'ue_person_erwerbsit.indx',
                        erwerbsituation_id,
                        b_plausiproblem, 
						ins_dat
                        FROM ue_person_erwerbsit 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
                        AND ue_person_id = {2}
						AND indx IN ({3})",
                shDossierId, version, uePersonId, listErwerbsitIndex.GetIdList());
        }
    }
}
