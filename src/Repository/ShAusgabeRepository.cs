/*
 * Builds the SELECT text that reads sh_ausgabe rows of one dossier version for a set of Ausgabeart
 * IDs.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit der Ausgabeart
	/// </summary>
	public class ShAusgabeRepository
	{
        /// <summary>
        /// The dossier ID and version are formatted into the text, and GetIdList's string fills the
        /// IN clause; key columns come back under table-prefixed aliases such as
        /// 'sh_ausgabe.ausgabeart_id'.
        /// </summary>
        public static string GetSQLStatementAllShAusgaben(int shDossierId, int version, IEnumerable<int> listShAusgabeId)
		{
			return
			   string.Format(
			   @"SELECT 
						sh_ausgabe.sh_dossier_id as 'sh_ausgabe.sh_dossier_id', 
						sh_ausgabe.version as 'sh_ausgabe.version', 
						sh_ausgabe.ausgabeart_id as 'sh_ausgabe.ausgabeart_id',
                        betrag,
                        b_in_abklaerung, 
                        b_plausiproblem,
						ins_dat
                        FROM sh_ausgabe 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND sh_ausgabe.ausgabeart_id IN ({2})", shDossierId, version, listShAusgabeId.GetIdList());
		}
	}
}
