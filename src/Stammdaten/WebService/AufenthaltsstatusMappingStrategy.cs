/*
 * Builds the INSERT and UPDATE statements for one code-table entry. Six scope-dependent flag
 * columns are filled through ScopeMapper, and any mapped additional-data columns are appended to
 * the same statement.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SOSTAT.Services.Stammdaten.WebService
{
	/// <summary>
	/// AufenthaltsstatusMappingStrategy
	/// </summary>
	internal class AufenthaltsstatusMappingStrategy : WebServiceMappingStrategyBase
	{
		#region Constructor
		public AufenthaltsstatusMappingStrategy(Dictionary<string, string> codeTableMap)
		{
			m_CodeTableMap = codeTableMap;
		}
		#endregion

		#region Overrides
		protected override string GetInsertCodeQuery(Item item)
		{
			string sFieldNames = string.Empty;
			string sValues = string.Empty;
			// Each mapped additional-data entry adds a ",column" to sFieldNames and a ",value" to
			// sValues. Because each fragment carries its own leading comma, they are placed
			// directly after b_aktiv_asyl_ue and its value. For example, an entry named bfsCode
			// adds ",bfs_nr".
			AdditionalDataHelper.GetAdditionalDataInsertQuery(item.additionaldata, ref sFieldNames, ref sValues, m_CustomFieldMap);
			return $@" INSERT INTO {m_sTableName} ({m_sPrimaryKeyName}, b_aktiv, sort_reihenfolge, gueltig_ab_datum, b_aktiv_ant, b_aktiv_ue, b_aktiv_flustat_ant, b_aktiv_flustat_ue, b_aktiv_asyl_ant, b_aktiv_asyl_ue {sFieldNames}) VALUES({m_sIdVariableName}, {GetAktiveFlag(item)}, {m_nSortOrder}, {ValueConverter.GetValueString(item.validity.from)}, {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_ant")}, {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_ue")}, {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ant")}, {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ue")}, {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ant")}, {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ue")} {sValues})";
		}

		protected override string GetUpdateCodeQuery(Item item)
		{
			string sResult = string.Empty;
			// sResult first collects ",column = value " fragments and is then reassigned to the
			// full statement that embeds them. Swapping these two steps would discard the
			// additional columns.
			AdditionalDataHelper.GetAdditionalDataUpdateQuery(item.additionaldata, ref sResult, m_CustomFieldMap);
			sResult = $@"UPDATE {m_sTableName} SET gueltig_ab_datum = {ValueConverter.GetValueString(item.validity.from)}, b_aktiv = {GetAktiveFlag(item)}, sort_reihenfolge = {m_nSortOrder}, b_aktiv_ant = {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_ant")}, b_aktiv_ue = {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_ue")},b_aktiv_flustat_ant = {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ant")}, b_aktiv_flustat_ue = {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_flustat_ue")}, b_aktiv_asyl_ant = {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ant")}, b_aktiv_asyl_ue = {ScopeMapper.GetQueryValue(item.validity, "b_aktiv_asyl_ue")} {sResult} WHERE {m_sPrimaryKeyName} = {m_sIdVariableName}";
			return sResult;
		}

		protected override string GetAktiveFlag(Item item)
		{
			var sResult = "0";
			if (item != null && item.validity != null && item.validity.scope != null && item.validity.scope.Count > 0)
			{
				// Here the scope value checked under "requester" is 22, not 1.
				sResult = ScopeMapper.HasValue(item.validity, 22, "requester") ? "1" : "0";
			}
			return sResult;
		}
		#endregion
	}
}
