/*
 * Builds, but does not run, a SELECT for one dossier version's employment-situation rows, filtered
 * by their indx values rather than by a type id. The key columns, including indx, are aliased with
 * their table prefix.
 */
using SOSTAT.Services.Extensions;
using System.Collections.Generic;

namespace SOSTAT.Services.Repository
{
	public class AntragstellerErwerbsituationRepository
	{
		public static string GetSQLStatementAllAntragstellerErwerbsituationen(int shDossierId, int version, IEnumerable<int> listErwerbsitIndex)
		{
			// Values are embedded with string.Format rather than passed as parameters. This query
			// returns erwerbsituation_id but has no betrag or b_in_abklaerung column.
			return string.Format(@"SELECT 
						antragsteller_erwerbsit.sh_dossier_id as 'antragsteller_erwerbsit.sh_dossier_id', 
						antragsteller_erwerbsit.version as 'antragsteller_erwerbsit.version', 
						antragsteller_erwerbsit.indx as 'antragsteller_erwerbsit.indx',
                        erwerbsituation_id,
                        b_plausiproblem, 
						ins_dat
                        FROM antragsteller_erwerbsit 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND indx IN ({2})"
						, shDossierId, version, listErwerbsitIndex.GetIdList());
		}
	}
}
