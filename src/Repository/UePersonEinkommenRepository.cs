/*
 * Builds the SELECT text for ue_person_einkommen rows of one person in one dossier version,
 * restricted to the given Einkommensart IDs.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;
namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit der Einkommensart
	/// </summary>
	public class UePersonEinkommenRepository
	{
		/// <summary>
		/// Placeholders take dossier ID {0}, version {1}, person ID {2}, and GetIdList's string {3}
		/// for the IN clause; the four key columns come back under 'ue_person_einkommen.' aliases.
		/// </summary>
		public static string GetSQLStatementAllUePersonEinkommen(int shDossierId, int version, int uePersonId, IEnumerable<int> listEinkommensartIds )
		{
			return
				string.Format(
					@"SELECT 
						ue_person_einkommen.sh_dossier_id as 'ue_person_einkommen.sh_dossier_id', 
						ue_person_einkommen.version as 'ue_person_einkommen.version', 
                        ue_person_einkommen.ue_person_id as 'ue_person_einkommen.ue_person_id', 
						ue_person_einkommen.einkommensart_id as 'ue_person_einkommen.einkommensart_id', 
						b_plausiproblem, 
						ins_dat,
                        b_in_abklaerung,
                        betrag
						FROM ue_person_einkommen 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
                        AND ue_person_id = {2}
						AND einkommensart_id IN ({3})", shDossierId, version, uePersonId, listEinkommensartIds.GetIdList() );
		}
	}
}
