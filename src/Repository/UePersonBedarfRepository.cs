/*
 * Builds the SELECT text for ue_person_bedarf rows of one person in one dossier version,
 * restricted to the given Bedarfsart IDs.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;
namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit der Bedarfsart
	/// </summary>
	public class UePersonBedarfRepository
	{
		/// <summary>
		/// Dossier ID, version and person ID fill {0} to {2}, and GetIdList's string fills the IN
		/// clause at {3}; the four key columns are returned with 'ue_person_bedarf.' prefixed
		/// aliases.
		/// </summary>
		public static string GetSQLStatementAllUePersonBedarf(int shDossierId, int version, int uePersonId, IEnumerable<int> listBedarfIds )
		{
			return
				string.Format(
					@"SELECT 
						ue_person_bedarf.sh_dossier_id as 'ue_person_bedarf.sh_dossier_id', 
						ue_person_bedarf.version as 'ue_person_bedarf.version', 
                        ue_person_bedarf.ue_person_id as 'ue_person_bedarf.ue_person_id', 
						ue_person_bedarf.bedarfsart_id as 'ue_person_bedarf.bedarfsart_id', 
						massnahme_grund_id, 
						b_plausiproblem, 
						ins_dat,
                        b_in_abklaerung,
                        betrag
						FROM ue_person_bedarf 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
                        AND ue_person_id = {2}
						AND bedarfsart_id IN ({3})", shDossierId, version, uePersonId, listBedarfIds.GetIdList());
		}
	}
}
