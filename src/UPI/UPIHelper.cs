using System;
using Concevis.Data.Common;
using SOSTAT.Services.Core;
using SOSTAT.Services.Repository;
using UPIQuery.Model;

namespace SOSTAT.Services.UPI
{
	/// <summary>Turns UPI register values into the texts and ids SOSTAT shows and stores.</summary>
	public static class UPIHelper
	{
		private static readonly UpiMapper s_upiMapper = new UpiMapper();

		/// <summary>The SOSTAT gender text of an eCH-0044 sex code, as GetGeschlechtBez gives it.</summary>
		public static string ExtractGeschlecht(CDbObjectFactory dbObjectFactory, CDbValueInt32 dbSpracheId, string sex)
		{
			return BoStammdaten.GetGeschlechtBez(s_upiMapper.GetGeschlechtId(sex), dbSpracheId, dbObjectFactory);
		}

		/// <summary>A full date of birth as short date text; "" for a partly known (year or year and month) or missing date.</summary>
		public static string ExtractGeburtsDatum(datePartiallyKnownType dateOfBirth)
		{
			return dateOfBirth?.Item is DateTime ? ((DateTime)dateOfBirth.Item).ToShortDateString() : string.Empty;
		}

		/// <summary>The SOSTAT name of the nationality's country in the year; "" without a country or year.</summary>
		public static string ExtractCountry(CDbObjectFactory dbObjectFactory, int nSpracheId, personInformationTypeNationality nationality, int? nJahr)
		{
			return GetLandBezeichnung(nationality?.countryId, nSpracheId, nJahr, dbObjectFactory);
		}

		/// <summary>The place of birth (Swiss municipality or foreign town) and, through sGeburtsland, its country's SOSTAT name.</summary>
		public static string ExtractGeburtsort(object placeOfBirthItem, CDbObjectFactory dbObjectFactory, int nSpracheId, int? nJahr, out string sGeburtsland)
		{
			string sGeburtsort = string.Empty;
			sGeburtsland = string.Empty;
			if (placeOfBirthItem is birthplaceTypeSwissTown swissTown)
			{
				sGeburtsort = swissTown.municipality?.municipalityName ?? string.Empty;
				sGeburtsland = GetLandBezeichnung(UpiMapper.BFS_NR_SCHWEIZ.ToString(), nSpracheId, nJahr, dbObjectFactory);
			}
			else if (placeOfBirthItem is birthplaceTypeForeignCountry foreignCountry)
			{
				sGeburtsort = foreignCountry.foreignBirthTown ?? string.Empty;
				sGeburtsland = GetLandBezeichnung(foreignCountry.country?.countryId, nSpracheId, nJahr, dbObjectFactory);
			}
			return sGeburtsort;
		}

		/// <summary>The land_id of the place of birth's country in the year; null when unknown.</summary>
		public static int? ExtractGeburtsLandId(object placeOfBirthItem, int? nJahr, CDbObjectFactory dbObjectFactory)
		{
			string sCountryId = placeOfBirthItem is birthplaceTypeSwissTown ? UpiMapper.BFS_NR_SCHWEIZ.ToString() : (placeOfBirthItem as birthplaceTypeForeignCountry)?.country?.countryId;
			int nBfsNr;
			return int.TryParse(sCountryId, out nBfsNr) ? s_upiMapper.GetLandId(nBfsNr, nJahr, dbObjectFactory) : null;
		}

		private static string GetLandBezeichnung(string sCountryId, int nSpracheId, int? nJahr, CDbObjectFactory dbObjectFactory)
		{
			int nBfsNr;
			return int.TryParse(sCountryId, out nBfsNr) ? BoStammdaten.GetLandFromBfsNrBezeichnung(nBfsNr, nSpracheId, nJahr, dbObjectFactory) ?? string.Empty : string.Empty;
		}
	}
}
