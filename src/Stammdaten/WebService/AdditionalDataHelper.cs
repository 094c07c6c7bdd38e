using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SOSTAT.Services.Stammdaten.WebService
{
	/// <summary>
	/// Add and remove String Tokens from item before mapping database fields
	/// </summary>
	internal static class AdditionalDataHelper
	{
		#region Members

		/// <summary>
		/// Key is the web service field name; value is the database column. A custom mapping to an
		/// empty name suppresses that column.
		/// </summary>
		private static Dictionary<string, string> m_ResponseField_dbField = new Dictionary<string, string>()
		{
			{"alphaCode", "alpha_code"},
			{"alphaCode2008", "alpha_code_2008"},
			{"abbreviation", "autokennzeichen"},
			{"from", "dat_von"},
			{"through", "dat_bis"},
			{"municipalityId", "gemeinde_id"},
			{"institutionId", "sozialleistungstraeger_id"},
			{"serviceId", "sh_leistungstyp_id"},
			{"bfsCode", "bfs_nr"},
			{"cantonId", "kanton_id"},
			{"districtId", "bezirk_id"},
			{"serviceGroupId", "leistungsartengruppe_id"},
			{"name", "name1"},
			{"languageId", "sprache_id"},
			{"measureGroupId", "massnahme_gruppe_id"},
			{"gender", "geschlecht_id"},
			{"notBeforeVersion", "gueltig_ab_version"},
			{"plz_neu_id", "ID"},
			{"plzId", "Plz_id"},
			{"municipalityName", "name_politiche_gem"},
			{"cantonAbbreviation", "KANTON"},
			{"localityZip", "plz"},
			{"localityName", "name_ort"},
			{"postOrderingNumber", "ordnungsnummer_post"},
			{"postAdditionalDigit", "zusatzziffer_post"},
			{"serviceFilterId", "sh_leistungsfilter_id"},
			{"serviceClassId", "sh_leistungsklasse_id"},

		};
		#endregion
		#region Methods
		/// <summary>
		/// Insert: Reads the addional data and map the customer response fields to the database fields
		/// </summary>
		/// <param name="additionalData"></param>
		/// <param name="columnKeyValues"></param>
		/// <param name="customFieldNameMapping"></param>
		/// <returns></returns>
		public static bool GetAdditionalDataInsert(List<JObject> additionalData, ref Dictionary<string, string> columnKeyValues, Dictionary<string, string> customFieldNameMapping = null, bool bStrTable = false)
		{
			// True once any entry was mapped or, with bStrTable, taken over. This holds even when
			// a custom mapping dropped the column.
			bool bRetVal = false;
			if (additionalData != null && additionalData.Count > 0)
			{
				////handle additional columns 
				foreach (var itemData in additionalData)
				{
					// Every entry needs a "name"; a null name makes ContainsKey throw.
					var sCodeValueName = (string)itemData["name"];

					//check for column name
					if (m_ResponseField_dbField.ContainsKey(sCodeValueName))
					{
						string sValue = ValueConverter.GetValueString(itemData);
						string sColumnName = m_ResponseField_dbField[sCodeValueName];

						//check for custom column mapping
						if (customFieldNameMapping != null && customFieldNameMapping.ContainsKey(sCodeValueName))
						{
							// use costum name from reader
							sColumnName = customFieldNameMapping[sCodeValueName];
						}

						// An empty custom column name drops the field, yet it still counts toward
						// the true result.
						if (!string.IsNullOrWhiteSpace(sColumnName))
						{
							string sQueryColumnName = sColumnName;
							// Later entries overwrite earlier values and defaults already placed
							// by the caller.
							if (!columnKeyValues.ContainsKey(sQueryColumnName))
							{
								columnKeyValues.Add(sQueryColumnName, sValue);
							}
							else
							{
								///override default value with additonal data value!!
								columnKeyValues[sQueryColumnName] = sValue;
							}
						}

						bRetVal = true;
					}
					else if (bStrTable)
					{
						// With bStrTable, unmapped names are used as column names verbatim.
						var sValue = ValueConverter.GetValueString(itemData);
						var sColumn = sCodeValueName;
						if (!columnKeyValues.ContainsKey(sColumn))
						{
							columnKeyValues.Add(sColumn, sValue);
						}
						else
						{
							///override default value with additonal data value!!
							columnKeyValues[sColumn] = sValue;
						}
						bRetVal = true;

					}
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// Update: Reads the addional data and map the customer response fields to the database fields
		/// </summary>
		/// <param name="item"></param>
		/// <param name="columnKeyValues"></param>
		/// <param name="customFieldNameMapping"></param>
		/// <param name="primaryKeyValues"></param>
		/// <returns></returns>
		public static bool GetAdditionalDataUpdate(Item item, ref Dictionary<string, string> columnKeyValues, Dictionary<string, string> customFieldNameMapping = null, Dictionary<string, string> primaryKeyValues = null, bool bStrTable = false)
		{
			bool bRetVal = false;

			if (item != null && item.additionaldata != null && item.additionaldata.Count > 0)
			{
				////handle additional columns 
				foreach (var itemData in item.additionaldata)
				{
					var sCodeValueName = (string)itemData["name"];

					//check for column name
					if (m_ResponseField_dbField.ContainsKey(sCodeValueName))
					{
						var sColumnName = m_ResponseField_dbField[sCodeValueName];

						//check for custom column mapping
						if (customFieldNameMapping != null && customFieldNameMapping.ContainsKey(sCodeValueName))
						{
							// use costum name from reader
							sColumnName = customFieldNameMapping[sCodeValueName];
						}

						if (!string.IsNullOrWhiteSpace(sColumnName))
						{
							if (!string.IsNullOrWhiteSpace(sColumnName))
							{
								if (!columnKeyValues.ContainsKey(sColumnName))
								{
									columnKeyValues.Add(sColumnName, ValueConverter.GetValueString(itemData));
								}
								else
								{
									///override default value with additonal data value!!
									columnKeyValues[sColumnName] = ValueConverter.GetValueString(itemData);
								}

							}
						}
					}
					else if (bStrTable)
                    {
						if (!columnKeyValues.ContainsKey(sCodeValueName))
						{
							columnKeyValues.Add(sCodeValueName, ValueConverter.GetValueString(itemData));
						}
						else
						{
							///override default value with additonal data value!!
							columnKeyValues[sCodeValueName] = ValueConverter.GetValueString(itemData);
						}
					}
				}
			}

			//PrimaryKeys aus ColumnKeyValues löschen, da das Feld mit ID_ nicht geupdatet wird!!
			if (primaryKeyValues != null)
			{
				// Removed after merging, so additional data can never put a key column into the
				// SET list.
				foreach (KeyValuePair<string, string> kvp in primaryKeyValues)
				{
					if(columnKeyValues.ContainsKey(kvp.Key))
						columnKeyValues.Remove(kvp.Key);
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// Appends ",column" to sFieldNames and ",value" to sValues in matching order, so both
		/// attach directly after the caller's fixed columns. For example, alphaCode adds
		/// ",alpha_code" and ",&lt;converted value&gt;". Unmapped names are ignored.
		/// </summary>
		public static bool GetAdditionalDataInsertQuery(List<JObject> additionalData, ref string sFieldNames, ref string sValues, Dictionary<string, string> customFieldNameMapping = null)
		{
			bool bRetVal = false;
			if (additionalData != null && additionalData.Count > 0)
			{
				////handle additional columns 
				foreach (var itemData in additionalData)
				{
					if (itemData is JObject && m_ResponseField_dbField.ContainsKey(((JObject)itemData).GetValue("name").ToString()))
					{
						string sFieldNameFragment = ",{0}";
						string sValueFragment = ValueConverter.GetValueString(itemData as JObject);

						string sColumnName = m_ResponseField_dbField[((JObject)itemData).GetValue("name").ToString()];
						if (customFieldNameMapping != null && customFieldNameMapping.ContainsKey(((JObject)itemData).GetValue("name").ToString()))
						{
							sColumnName = customFieldNameMapping[((JObject)itemData).GetValue("name").ToString()];
						}

						if (!string.IsNullOrWhiteSpace(sColumnName))
						{
							sFieldNames += string.Format(sFieldNameFragment, sColumnName);
							sValues += string.Format(sFieldNameFragment, sValueFragment);
						}

						bRetVal = true;
					}
				}
			}

			return bRetVal;
		}

		/// <summary>
		/// Appends ",column = value " for each mapped entry, to follow the caller's existing SET
		/// assignments.
		/// </summary>
		public static bool GetAdditionalDataUpdateQuery(List<JObject> additionalData, ref string sUpdateQuery, Dictionary<string, string> customFieldNameMapping = null)
		{
			bool bRetVal = false;
			if (additionalData != null && additionalData.Count > 0)
			{
				////handle additional columns 
				foreach (var itemData in additionalData)
				{
					if (itemData is JObject && m_ResponseField_dbField.ContainsKey(((JObject)itemData).GetValue("name").ToString()))
					{
						string sFieldFragment = ",{0} = {1} ";
						string sValueFragment = ValueConverter.GetValueString(itemData as JObject);

						string sColumnName = m_ResponseField_dbField[((JObject)itemData).GetValue("name").ToString()];
						if (customFieldNameMapping != null && customFieldNameMapping.ContainsKey(((JObject)itemData).GetValue("name").ToString()))
						{
							sColumnName = customFieldNameMapping[((JObject)itemData).GetValue("name").ToString()];
						}

						if (!string.IsNullOrWhiteSpace(sColumnName))
						{
							sUpdateQuery += string.Format(sFieldFragment, sColumnName, sValueFragment);
						}
						bRetVal = true;
					}

				}
			}
			return bRetVal;
		}

		/// <summary>
		/// sources the value on the base of additional data, costume item code
		/// </summary>
		/// <param name="additionalData"></param>
		/// <param name="sCode"></param>
		/// <returns></returns>
		public static string GetValue(List<JObject> additionalData, string sCode)
		{
			var result = string.Empty;
			// Returns an empty string when the list is empty, when its first element is null, or
			// when no entry has the name sCode.
			if (additionalData != null && additionalData.Count > 0 && additionalData.FirstOrDefault() != null)
			{
				var item = additionalData.Where(x => x != null && ((string)x.GetValue("name")) == sCode).FirstOrDefault();
				if (item != null)
				{
					result = ValueConverter.GetValueString(item);
				}
			}
			return result;
		}

		/// <summary>
		/// gets an database column name base on the name of the web service item
		/// </summary>
		/// <param name="sCodeValue"></param>
		/// <returns></returns>
		public static string GetReverseMapping(string sCodeValue)
		{
			// Returns null when no field maps to this column; returns the first match otherwise.
			return m_ResponseField_dbField.Where(x => x.Value == sCodeValue).Select(x => x.Key).FirstOrDefault();
		}
		#endregion
	}
}
