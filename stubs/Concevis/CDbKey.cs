// Stands in for the Concevis primary key (Concevis.Data.Common.CDbKey).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Concevis.Data.Common
{
	/// <summary>Primary key: named elements in key order. Attached to a row, its elements are that row's values.</summary>
	public class CDbKey
	{
		private static readonly Dictionary<string, int> s_lastKeys = new Dictionary<string, int>();
		private readonly Dictionary<string, CDbValueBase> m_values = new Dictionary<string, CDbValueBase>(StringComparer.OrdinalIgnoreCase);
		private readonly List<CDbValueBase> m_unnamed = new List<CDbValueBase>();
		private CDbRow m_row;

		public CDbKey()
		{
		}

		public CDbKey(params CDbValueBase[] elements)
		{
			foreach (CDbValueBase element in elements)
				AddKeyElement(element);
		}

		internal List<string> Names { get; } = new List<string>();

		internal void AddName(string name)
		{
			if (!Names.Contains(name, StringComparer.OrdinalIgnoreCase))
				Names.Add(name);
		}

		public void AddKeyElement(CDbValueBase value)
		{
			if (value.Name == null)
			{
				m_unnamed.Add(value);
				return;
			}
			AddName(value.Name);
			if (m_row != null)
				m_row.DbValues[value.Name] = value;
			else
				m_values[value.Name] = value;
		}

		/// <summary>Makes the row's values the key's elements (the key's own values go into the row).</summary>
		internal void Attach(CDbRow row)
		{
			foreach (KeyValuePair<string, CDbValueBase> pair in m_values)
				row.DbValues[pair.Key] = pair.Value;
			m_values.Clear();
			m_row = row;
			row.Key = this;
		}

		/// <summary>Element by its qualified name ("table.column"); null when absent.</summary>
		public CDbValueBase GetDbValue(string name)
		{
			CDbValueBase v;
			if (m_row != null)
				m_row.DbValues.TryGetValue(name, out v);
			else
				m_values.TryGetValue(name, out v);
			return v;
		}

		public CDbValueBase GetDbValue(int index)
		{
			return GetDbValuesAsList()[index];
		}

		/// <summary>Elements in key order; an element without a value yet comes as a NULL value.</summary>
		public List<CDbValueBase> GetDbValuesAsList()
		{
			return Names.Select(n => GetDbValue(n) ?? new CDbValueObject(n, null)).Concat(m_unnamed).ToList();
		}

		/// <summary>
		/// Sets the first element to a new unique id for table keyName (column keyName_id): one above both
		/// the table's highest id and the last id this process handed out for it.
		/// </summary>
		public bool QueryNewKey(string keyName, CDbObjectFactory dbObjectFactory)
		{
			int? id = NewKey(dbObjectFactory, null, keyName, keyName + "_id");
			if (id != null)
				GetDbValue(0).Value = id;
			return id != null;
		}

		/// <summary>New id for table.column (inside transaction when given); null on a DB error.</summary>
		internal static int? NewKey(CDbObjectFactory dbObjectFactory, DbTransaction transaction, string table, string column)
		{
			int? max = 0;
			string sql = "SELECT MAX(" + column + ") FROM " + table;
			if (!(transaction == null ? CDbHelper.ExecuteScalar(dbObjectFactory, sql, ref max) : CDbHelper.ExecuteScalar(transaction, sql, ref max)))
				return null;
			lock (s_lastKeys)
			{
				string id = dbObjectFactory.ConnectionString + "|" + table + "." + column;
				int last;
				s_lastKeys.TryGetValue(id, out last);
				int next = Math.Max(last, max ?? 0) + 1;
				s_lastKeys[id] = next;
				return next;
			}
		}

		internal static string Column(string name)
		{
			return name.Substring(name.LastIndexOf('.') + 1);
		}

		/// <summary>"col = @k0 AND ..." over the key elements.</summary>
		internal static string Where(List<CDbValueBase> key)
		{
			return string.Join(" AND ", key.Select((k, i) => Column(k.Name) + " = @k" + i));
		}

		internal static void AddParameters(DbCommand cmd, List<CDbValueBase> key)
		{
			for (int i = 0; i < key.Count; i++)
				CDbObjectFactory.AddParameter(cmd, "@k" + i, key[i]);
		}
	}
}
