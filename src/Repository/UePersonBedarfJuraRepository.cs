/*
 * Builds the SELECT text for ue_person_bedarf_ju rows of one person in one dossier version,
 * restricted to the given Bedarfsart IDs.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;
namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit der Bedarfsart
	/// </summary>
	public class UePersonBedarfJuraRepository
	{
		/// <summary>
		/// Four placeholders are filled in order: dossier ID {0}, version {1}, person ID {2}, and
		/// GetIdList's string {3} inside IN (...). The four key columns come back under
		/// 'ue_person_bedarf_ju.' aliases.
		/// </summary>
		public static string GetSQLStatementAllUePersonBedarfJura(int shDossierId, int version, int uePersonId, IEnumerable<int> listBedarfIds )
		{
			return
				string.Format(
					@"SELECT 
						ue_person_bedarf_ju.ue_person_id as 'ue_person_bedarf_ju.ue_person_id', 
                        ue_person_bedarf_ju.bedarfsart_id as 'ue_person_bedarf_ju.bedarfsart_id', 
                        ue_person_bedarf_ju.sh_dossier_id as 'ue_person_bedarf_ju.sh_dossier_id', 
						ue_person_bedarf_ju.version as 'ue_person_bedarf_ju.version', 
						massnahme_grund_id, 
						b_plausiproblem, 
						ins_dat,
                        b_in_abklaerung,
                        betrag
						FROM ue_person_bedarf_ju 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
                        AND ue_person_id = {2}
						AND bedarfsart_id IN ({3})",shDossierId, version, uePersonId, listBedarfIds.GetIdList() );
		}
	}
}
