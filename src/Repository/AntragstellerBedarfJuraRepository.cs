using System.Collections.Generic;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Builds SQL for an applicant's needs for one dossier version.
	/// </summary>
	public class AntragstellerBedarfJuraRepository
	{
		/// <summary>
		/// Get all Antragsteller Bedarf Jura attributes for an SH dossier and a specified version
		/// Set also the list of Bedarfsarten (Articles to get Im/Export) to get helped
		/// </summary>
		/// <param name="shDossierId">SH Dossier Id</param>
		/// <param name="version">version</param>
		/// <param name="listBedarfIds">list of Bedarfsarten (articles)</param>
		/// <returns>The SQL Statement</returns>
		public static string GetSQLStatementAllAntragstellerBedarfJura(int shDossierId, int version, IEnumerable<int> listBedarfIds)
		{
			// The values are put straight into the SQL text. The IN list comes from GetIdList, so
			// an empty id list may not give valid SQL.
			string sql = string.Format(
					@"SELECT 
						antragsteller_bedarf_ju.bedarfsart_id as 'antragsteller_bedarf_ju.bedarfsart_id', 
						antragsteller_bedarf_ju.sh_dossier_id as 'antragsteller_bedarf_ju.sh_dossier_id', 
						antragsteller_bedarf_ju.version as 'antragsteller_bedarf_ju.version', 
						massnahme_grund_id, 
						b_plausiproblem, 
						ins_dat,
                        b_in_abklaerung,
                        betrag
						FROM antragsteller_bedarf_ju 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND bedarfsart_id IN ({2})", shDossierId, version, listBedarfIds.GetIdList());

			return sql;
		}
	}
}
