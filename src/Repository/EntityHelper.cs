/*
 * Copies column values from newly loaded entities into existing ones matched by primary key. For
 * each old entity the key values are joined with commas, so keys 5 and 2 give "5,2", and the first
 * new entity with the same string is used. Only columns present in both rows are overwritten. The
 * old array is changed in place and returned, and it comes back untouched if either argument is
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;

namespace SOSTAT.Services.Repository
{
	public static class EntityHelper
	{
		public static T[] CopyValues<T>(T[] oldList, List<T> newList) where T : CEntityBase
		{
			if (oldList != null && newList != null)
			{
				foreach (T oldValue in oldList)
				{
					//search the new value and save in a variable
					T newValue = newList.Where(o => string.Join(",", o.DbKey.GetDbValuesAsList().Select(t => t.Value)) == string.Join(",", oldValue.DbKey.GetDbValuesAsList().Select(t => t.Value))).FirstOrDefault();
					if (newValue != null)
					{
						foreach (KeyValuePair<string, CDbValueBase> pair in oldValue.DbRow.DbValues)
						{
							if (newValue.DbRow.DbValues.ContainsKey(pair.Key))
							{
								//set the new value in the old entity
								pair.Value.Value = newValue.DbRow.DbValues[pair.Key].Value;
							}
						}
					}
				}
			}
			return oldList;
		}
	}
}
