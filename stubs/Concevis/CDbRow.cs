// Stands in for the Concevis record of an entity (Concevis.Data.Common.CDbRow).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Concevis.Data.Common
{
	/// <summary>One record: its column values keyed "table.column" for key columns, "column" otherwise.</summary>
	public class CDbRow
	{
		public CDbRow(string tableName)
		{
			TableName = tableName;
			DbValues = new Dictionary<string, CDbValueBase>(StringComparer.OrdinalIgnoreCase);
		}

		public string TableName { get; }

		public CDbObjectFactory DbObjectFactory { get; set; }

		public IDictionary<string, CDbValueBase> DbValues { get; }

		/// <summary>Whether the row was read from or inserted into the database.</summary>
		internal bool Stored { get; set; }

		/// <summary>The key whose elements select this row.</summary>
		internal CDbKey Key { get; set; }

		/// <summary>Value of a column by its plain or table-qualified name; null when the row has none.</summary>
		public CDbValueBase GetDbValue(string column)
		{
			CDbValueBase v;
			if (DbValues.TryGetValue(column, out v) || DbValues.TryGetValue(TableName + "." + column, out v))
				return v;
			return null;
		}

		public bool ContainsAttribute(string name)
		{
			return DbValues.ContainsKey(name);
		}

		/// <summary>Stores a value read from the database under name, typed after the column type.</summary>
		internal void Load(string name, Type type, object value)
		{
			CDbValueBase v;
			if (DbValues.TryGetValue(name, out v))
				v.Value = value;
			else
				DbValues[name] = CDbValueBase.Create(name, type, value);
		}

		internal void Load(DbDataReader reader, ICollection<string> keyColumns)
		{
			for (int i = 0; i < reader.FieldCount; i++)
			{
				string name = reader.GetName(i);
				if (name.IndexOf('.') < 0 && keyColumns.Contains(name, StringComparer.OrdinalIgnoreCase))
					name = TableName + "." + name;
				Load(name, reader.GetFieldType(i), reader.GetValue(i));
			}
			ResetModified();
			Stored = true;
		}

		internal void ResetModified()
		{
			foreach (CDbValueBase v in DbValues.Values)
				v.Modified = false;
		}

		/// <summary>Loads the row by the current key values; false when not found or on error.</summary>
		public bool SelectDb()
		{
			if (Key == null)
				return false;
			List<CDbValueBase> key = Key.GetDbValuesAsList();
			if (key.Count == 0 || key.Any(k => k.Value == null))
				return false;
			DbCommand cmd = DbObjectFactory.CreateCommand("SELECT * FROM " + TableName + " WHERE " + CDbKey.Where(key));
			try
			{
				CDbKey.AddParameters(cmd, key);
				cmd.Connection.Open();
				using (DbDataReader reader = cmd.ExecuteReader())
				{
					if (!reader.Read())
						return false;
					Load(reader, Key.Names.Select(CDbKey.Column).ToList());
					return true;
				}
			}
			catch (DbException e)
			{
				Diagnostics.CTrace.TraceException(e.StackTrace, e.Message, cmd.CommandText);
				return false;
			}
			finally
			{
				cmd.Connection.Close();
				cmd.Dispose();
			}
		}
	}
}
