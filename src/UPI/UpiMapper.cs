using Concevis.Data.Common;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services.Core
{
	/// <summary>Maps UPI register codes onto SOSTAT code ids.</summary>
	public class UpiMapper
	{
		/// <summary>Switzerland's BFS country number.</summary>
		public const int BFS_NR_SCHWEIZ = 8100;

		/// <summary>eCH-0044 sex "1" (male) and "2" (female) are geschlecht_id 1 and 2; anything else has no id.</summary>
		public int? GetGeschlechtId(string sex)
		{
			return sex == "1" ? 1 : sex == "2" ? 2 : (int?)null;
		}

		/// <summary>The land_id of a BFS country number valid in the year; null without a year or match.</summary>
		public int? GetLandId(int countryId, int? nJahr, CDbObjectFactory dbObjectFactory)
		{
			return BoStammdaten.GetLandIdFromBfsNr(countryId, nJahr, dbObjectFactory);
		}
	}
}
