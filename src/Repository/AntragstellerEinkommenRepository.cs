/*
 * Builds, but does not run, a SELECT for one dossier version's income rows whose einkommensart_id
 * is in the given list. The three key columns are aliased with their table prefix.
 */
using SOSTAT.Services.Extensions;
using System.Collections.Generic;

namespace SOSTAT.Services.Repository
{
	public class AntragstellerEinkommenRepository
	{
		public static string GetSQLStatementAllAntragstellerEinkommen(int shDossierId, int version, IEnumerable<int> listEinkommenIds)
		{
			// Dossier id, version and the GetIdList text go straight into the SQL string. Unlike
			// the need query, there is no massnahme_grund_id column.
			return string.Format(@"SELECT 
						antragsteller_einkommen.sh_dossier_id as 'antragsteller_einkommen.sh_dossier_id', 
						antragsteller_einkommen.version as 'antragsteller_einkommen.version', 
						antragsteller_einkommen.einkommensart_id as 'antragsteller_einkommen.einkommensart_id', 
						b_plausiproblem, 
						ins_dat,
                        b_in_abklaerung,
                        betrag
						FROM antragsteller_einkommen 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND einkommensart_id IN ({2})"
						, shDossierId, version, listEinkommenIds.GetIdList());
		}
	}
}
