/*
 * Builds the INSERT and UPDATE statements for one code-table entry from a web service Item. The
 * validity start date and the WBSL flag come from item.validity. The active flag is derived from
 * the item's scope.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SOSTAT.Services.Stammdaten.WebService
{
	/// <summary>
	/// AntragsartMappingStrategy
	/// </summary>
	internal class AntragsartMappingStrategy : WebServiceMappingStrategyBase
	{
		#region Constructor
		public AntragsartMappingStrategy(Dictionary<string, string> codeTableMap)
		{
			m_CodeTableMap = codeTableMap;
		}
		#endregion

		#region Overrides
		protected override string GetInsertCodeQuery(Item item)
		{
			return $@"INSERT INTO {m_sTableName} ({m_sPrimaryKeyName}, b_aktiv, sort_reihenfolge, gueltig_ab_datum, b_aktiv_wbsl) VALUES({m_sIdVariableName}, {GetAktiveFlag(item)}, {m_nSortOrder}, {ValueConverter.GetValueString(item.validity.from)}, { ScopeMapper.GetAktiveWBSLFlag(item.validity) })";
		}

		protected override string GetUpdateCodeQuery(Item item)
		{
			return $@"UPDATE {m_sTableName} SET gueltig_ab_datum = {ValueConverter.GetValueString(item.validity.from)}, b_aktiv = {GetAktiveFlag(item)}, sort_reihenfolge = {m_nSortOrder}, b_aktiv_wbsl = {ScopeMapper.GetAktiveWBSLFlag(item.validity)} WHERE {m_sPrimaryKeyName} = {m_sIdVariableName}";
		}

		protected override string GetAktiveFlag(Item item)
		{
			var sResult = "0";
			if (item != null && item.validity != null && item.validity.scope != null && item.validity.scope.Count > 0)
			{
				// The entry is active only if the scope holds value 1 under "requester". A missing
				// or empty scope gives "0".
				sResult = ScopeMapper.HasValue(item.validity, 1, "requester") ? "1" : "0";
			}
			return sResult;
		}
		#endregion
	}
}
