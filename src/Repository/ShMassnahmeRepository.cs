/*
 * Builds the SELECT text for sh_massnahme rows of one dossier version and the given Massnahme IDs.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit den Massnahmen
	/// </summary>
	public class ShMassnahmeRepository
	{
		/// <summary>
		/// Dossier ID, version and GetIdList's string fill placeholders {0} to {2}; the three key
		/// columns carry table-prefixed aliases, and kommentar is returned under its plain name.
		/// </summary>
		public static string GetSQLStatementAllShMassnahmen( int shDossierId, int version, IEnumerable<int> listShMassnahmeId )
		{
			return
				string.Format(
					@"SELECT 
						sh_massnahme.sh_dossier_id as 'sh_massnahme.sh_dossier_id', 
						sh_massnahme.version as 'sh_massnahme.version', 
						sh_massnahme.massnahme_id as 'sh_massnahme.massnahme_id',
                        kommentar,
                        b_plausiproblem,
						ins_dat
                        FROM sh_massnahme 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND sh_massnahme.massnahme_id IN ({2})", shDossierId, version, listShMassnahmeId.GetIdList() );
		}
	}
}
