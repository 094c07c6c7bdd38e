/*
 * Builds the SELECT text for sh_wbsl_einkommen rows of one dossier version, restricted to the
 * given Einkommensart IDs.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit der Einkommensart
	/// </summary>
	public class ShWbslEinkommenRepository
	{
		/// <summary>
		/// GetIdList's string fills the IN clause on sh_einkommensart_id; the key columns are
		/// aliased with the table prefix, e.g. 'sh_wbsl_einkommen.sh_einkommensart_id', and the
		/// flag columns are not.
		/// </summary>
		public static string GetSQLStatementAllShWbslEinkommen( int shDossierId, int version, IEnumerable<int> listWbslEinkommenIds )
		{
			return
				string.Format(
					@"SELECT 
						sh_wbsl_einkommen.sh_dossier_id as 'sh_wbsl_einkommen.sh_dossier_id', 
						sh_wbsl_einkommen.version as 'sh_wbsl_einkommen.version', 
						sh_wbsl_einkommen.sh_einkommensart_id as 'sh_wbsl_einkommen.sh_einkommensart_id', 
						b_plausiproblem, 
						ins_dat,
                        b_in_abklaerung
                     	FROM sh_wbsl_einkommen 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND sh_einkommensart_id IN ({2})", shDossierId, version, listWbslEinkommenIds.GetIdList() );
		}
	}
}
