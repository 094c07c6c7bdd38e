/*
 * Builds the SELECT text for sh_zusatzeinkommen rows of one dossier version, restricted to the
 * given Einkommensart IDs.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit der Einkommensart
	/// </summary>
	public class ShZusatzEinkommenRepository
	{
		/// <summary>
		/// The dossier ID, version and GetIdList's string fill placeholders {0}, {1} and {2}; the
		/// key columns carry 'sh_zusatzeinkommen.' aliases, while the flags and betrag keep plain
		/// names.
		/// </summary>
		public static string GetSQLStatementAllShZusatzeinkommen( int shDossierId, int version, IEnumerable<int> listShEinkommensartIds )
		{
			return
				string.Format(
					@"SELECT 
						sh_zusatzeinkommen.sh_dossier_id as 'sh_zusatzeinkommen.sh_dossier_id', 
						sh_zusatzeinkommen.version as 'sh_zusatzeinkommen.version', 
						sh_zusatzeinkommen.sh_einkommensart_id as 'sh_zusatzeinkommen.sh_einkommensart_id', 
						b_plausiproblem, 
						ins_dat,
                        b_in_abklaerung,
                        betrag
                     	FROM sh_zusatzeinkommen 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND sh_einkommensart_id IN ({2})", shDossierId, version, listShEinkommensartIds.GetIdList() );
		}
	}
}
