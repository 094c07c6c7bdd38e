/*
 * Builds the label statements for a code table whose labels are kept per language and per gender.
 * The gender is read from the item's additional data and turned into a numeric id. That id goes
 * into the label row and into the id variable name.
 */
using System;
using System.Collections.Generic;

namespace SOSTAT.Services.Stammdaten.WebService
{
	/// <summary>
	/// BerufMappingStrategy
	/// </summary>
	internal class BerufMappingStrategy : WebServiceMappingStrategyBase
	{
		#region Constructor
		public BerufMappingStrategy(Dictionary<string, string> codeTableMap)
		{
			m_CodeTableMap = codeTableMap;
			m_CustomFieldMap = new Dictionary<string, string>();
			// An empty column name makes AdditionalDataHelper skip "gender", so it is stored only
			// through geschlecht_id in the label table.
			m_CustomFieldMap.Add("gender", string.Empty);
		}
		#endregion

		#region Overrides
		protected override string GetInsertBezQuery(Label label, Item item)
		{
			return $@" INSERT INTO {m_sTableName}_bez (bezeichnung, sprache_id, geschlecht_id, {m_sPrimaryKeyName}) VALUES({ValueConverter.GetValueString(label.label)}, {GetSpracheId(label.language)}, {GetGeschlechtId(AdditionalDataHelper.GetValue(item.additionaldata, "gender"))}, {m_sIdVariableName})";
		}
		protected override string GetUpdateBezQuery(Label label, Item item)
		{
			return $@"UPDATE {m_sTableName}_bez SET bezeichnung = {ValueConverter.GetValueString(label.label)} WHERE {m_sPrimaryKeyName} = {m_sIdVariableName} AND sprache_id = {GetSpracheId(label.language)} AND geschlecht_id = {GetGeschlechtId(AdditionalDataHelper.GetValue(item.additionaldata, "gender"))} ";
		}

		protected override string GetIdVariableName(Item item)
		{
			// Appending the gender id gives each gender its own variable. For example, the base
			// name followed by "_2" for a value containing "f".
			return base.GetIdVariableName(item) + "_" + GetGeschlechtId(AdditionalDataHelper.GetValue(item.additionaldata, "gender"));
		}

		/// <summary>
		/// pk = berufsbezeichnungId (0 or 1) + key (gender)
		/// </summary>
		/// <param name="sValue"></param>
		/// <returns></returns>
		private int GetGeschlechtId(string sValue)
		{
			int nResult = 0;
			// "f" is tested after "m", so a value containing both letters yields 2. A value
			// containing neither letter, including the empty string GetValue returns when no
			// gender entry exists, yields 0.
			if (sValue.Contains("m"))
			{
				nResult = 1;
			}
			if (sValue.Contains("f"))
			{
				nResult = 2;
			}
			return nResult;
		}
		#endregion
	}
}
