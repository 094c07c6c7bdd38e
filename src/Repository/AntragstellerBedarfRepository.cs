/*
 * Builds, but does not run, a SELECT for one dossier version's need rows whose bedarfsart_id is in
 * the given list. The three key columns are aliased with their table prefix.
 */
using SOSTAT.Services.Extensions;
using System.Collections.Generic;

namespace SOSTAT.Services.Repository
{
	public class AntragstellerBedarfRepository
	{
		public static string GetSQLStatementAllAntragstellerBedarf(int shDossierId, int version, IEnumerable<int> listBedarfIds)
		{
			// The two ints and the text returned by GetIdList are written straight into the SQL
			// text with string.Format. No command parameters are used, so the list text fills the
			// IN clause as it is.
			return string.Format(@"SELECT 
						antragsteller_bedarf.sh_dossier_id as 'antragsteller_bedarf.sh_dossier_id', 
						antragsteller_bedarf.version as 'antragsteller_bedarf.version', 
						antragsteller_bedarf.bedarfsart_id as 'antragsteller_bedarf.bedarfsart_id', 
						massnahme_grund_id, 
						b_plausiproblem, 
						ins_dat,
                        b_in_abklaerung,
                        betrag
						FROM antragsteller_bedarf 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND bedarfsart_id IN ({2})"
						, shDossierId, version, listBedarfIds.GetIdList());
		}
	}
}
