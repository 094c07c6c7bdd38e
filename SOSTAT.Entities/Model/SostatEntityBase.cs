// Common base of the product's entity classes.
using System;
using System.Globalization;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;

namespace SOSTAT.Entities.Model
{
	public abstract class SostatEntityBase : CEntityBase
	{
		protected SostatEntityBase(string tableName, params string[] keyColumns) : base(tableName, keyColumns) { }

		/// <summary>
		/// The value stored under name in DbRow.DbValues as text ("" for NULL; dates as yyyy-MM-dd,
		/// numbers invariant); ArgumentException when the row has no such value.
		/// </summary>
		public string GetDbRowValue(string name)
		{
			CDbValueBase v;
			if (!DbRow.DbValues.TryGetValue(name, out v))
				throw new ArgumentException(name);
			object o = v.Value;
			if (o == null)
				return string.Empty;
			if (o is DateTime)
				return ((DateTime)o).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			if (o is bool)
				return (bool)o ? "1" : "0";
			return Convert.ToString(o, CultureInfo.InvariantCulture);
		}
	}
}
