/*
 * Builds the SELECT text for monthly payout rows of one dossier version, limited to the given
 * month IDs.
 */
using System.Collections.Generic;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit den monatlichen Auszahlungen
	/// </summary>
	public class ShAuszahlungMonatRepository
	{
		/// <summary>
		/// string.Format places the ID, the version and GetIdList's string into the text; the three
		/// key columns are returned under table-qualified aliases such as
		/// 'sh_auszahlung_monat.monat_id'.
		/// </summary>
		public static string GetSQLStatementAllShAuszahlungenMonat( int shDossierId, int version, IEnumerable<int> listMonatIds )
		{
			return
				string.Format(
					@"SELECT 
						sh_auszahlung_monat.sh_dossier_id as 'sh_auszahlung_monat.sh_dossier_id', 
						sh_auszahlung_monat.version as 'sh_auszahlung_monat.version', 
						sh_auszahlung_monat.monat_id as 'sh_auszahlung_monat.monat_id', 
						b_plausiproblem, 
						ins_dat,
                        betrag
						FROM sh_auszahlung_monat 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND monat_id IN ({2})", shDossierId, version, listMonatIds.GetIdList() );
		}
	}
}
