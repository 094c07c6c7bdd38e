/*
 * Builds the SELECT text for sh_bedarf rows of one dossier version and the given Bedarfsart IDs.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit der Bedarfsart
	/// </summary>
	public class ShBedarfRepository
	{
		/// <summary>
		/// Placeholder {2} receives GetIdList's string inside IN (...); key columns get a table
		/// prefix in their alias, while betrag, b_plausiproblem and ins_dat keep plain names.
		/// </summary>
		public static string GetSQLStatementAllShBedarf( int shDossierId, int version, IEnumerable<int> listShBedarfId )
		{
			return
				string.Format(
					@"SELECT 
						sh_bedarf.sh_dossier_id as 'sh_bedarf.sh_dossier_id', 
						sh_bedarf.version as 'sh_bedarf.version', 
						sh_bedarf.bedarfsart_id as 'sh_bedarf.bedarfsart_id',
                        betrag,
                        b_plausiproblem,
						ins_dat
                        FROM sh_bedarf 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND sh_bedarf.bedarfsart_id IN ({2})", shDossierId, version, listShBedarfId.GetIdList());
		}
	}
}
