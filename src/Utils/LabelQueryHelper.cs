using System;
using System.Data.Common;
using Concevis.Data.Common;

namespace SOSTAT.Services.Utils
{
	/// <summary>
	/// Codes of rows of the code views (v_land, v_kanton_land, v_branche, ...), keyed by the view's
	/// id column (view name without "v_" plus "_id"). The code does not depend on the language.
	/// </summary>
	public static class LabelQueryHelper
	{
		public static string GetCode(string sView, CDbValueInt32 id, CDbValueInt32 spracheId, CDbObjectFactory dbObjectFactory)
		{
			return GetCode(sView, "alpha_code", id, spracheId, dbObjectFactory);
		}

		/// <summary>
		/// Returns null when the view has no such row or the code is NULL.
		/// </summary>
		public static string GetCode(string sView, string sCodeColumn, CDbValueInt32 id, CDbValueInt32 spracheId, CDbObjectFactory dbObjectFactory)
		{
			using (DbCommand cmd = dbObjectFactory.CreateCommand($"SELECT {sCodeColumn} FROM {sView} WHERE {sView.Substring(2)}_id = @id"))
			{
				DbParameter p = cmd.CreateParameter();
				p.ParameterName = "@id";
				p.Value = id.Value;
				cmd.Parameters.Add(p);
				try
				{
					cmd.Connection.Open();
					object o = cmd.ExecuteScalar();
					return o == null || o is DBNull ? null : o.ToString();
				}
				finally
				{
					cmd.Connection.Close();
				}
			}
		}
	}
}
