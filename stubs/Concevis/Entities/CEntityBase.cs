// Stands in for the Concevis entity base (Concevis.Data.Common.Entities.CEntityBase): a plain active record over CDbRow.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Concevis.Diagnostics;

namespace Concevis.Data.Common.Entities
{
	/// <summary>
	/// Base of the entity classes: a table, its key columns and the row's values. New (inserted on save)
	/// while column ins_dat is null.
	/// </summary>
	public abstract class CEntityBase
	{
		private static readonly Dictionary<Type, List<KeyValuePair<string, Type>>> s_columns = new Dictionary<Type, List<KeyValuePair<string, Type>>>();
		private CDbKey m_dbKey = new CDbKey();
		private List<KeyValuePair<string, Type>> m_record;

		protected CEntityBase(string tableName, params string[] keyColumns)
		{
			TableName = tableName;
			KeyColumns = keyColumns;
			DbRow = new CDbRow(tableName);
			foreach (string column in keyColumns)
				m_dbKey.AddName(tableName + "." + column);
			m_dbKey.Attach(DbRow);
			DeclareColumns();
		}

		/// <summary>
		/// Gives the row a NULL value for every column the entity class declares (the columns its
		/// properties read, found once per type by reading them), so that every entity of a table has
		/// the same values.
		/// </summary>
		private void DeclareColumns()
		{
			List<KeyValuePair<string, Type>> columns;
			lock (s_columns)
			{
				if (!s_columns.TryGetValue(GetType(), out columns))
				{
					m_record = columns = new List<KeyValuePair<string, Type>>();
					Type t = GetType();
					while (t.BaseType != typeof(CEntityBase))
						t = t.BaseType;
					foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
					{
						if (p.DeclaringType.Assembly == t.Assembly && p.GetMethod != null && p.GetIndexParameters().Length == 0)
						{
							try
							{
								p.GetValue(this);
							}
							catch (Exception)
							{
							}
						}
					}
					m_record = null;
					s_columns[GetType()] = columns;
				}
			}
			foreach (KeyValuePair<string, Type> c in columns)
			{
				if (!DbRow.DbValues.ContainsKey(c.Key))
					DbRow.DbValues[c.Key] = CDbValueBase.Create(c.Key, c.Value, null);
			}
		}

		public string TableName { get; }

		internal string[] KeyColumns { get; }

		public CDbRow DbRow { get; }

		public CDbKey DbKey
		{
			get { return m_dbKey; }
			set
			{
				m_dbKey = value;
				value.Attach(DbRow);
			}
		}

		/// <summary>True while ins_dat is null; for a table without ins_dat, until the row was read or inserted.</summary>
		public bool IsNew
		{
			get { return DbRow.DbValues.ContainsKey("ins_dat") ? GetValue<DateTime?>("ins_dat") == null : !DbRow.Stored; }
		}

		public bool Deleted { get; set; }

		/// <summary>Whether any value changed since the row was loaded or saved.</summary>
		public bool Modified
		{
			get { return DbRow.DbValues.Values.Any(v => v.Modified); }
		}

		private string ValueName(string column)
		{
			return KeyColumns.Contains(column, StringComparer.OrdinalIgnoreCase) ? TableName + "." + column : column;
		}

		/// <summary>The column's value converted to T; default(T) for NULL or a column not present.</summary>
		protected T GetValue<T>(string column)
		{
			if (m_record != null)
				m_record.Add(new KeyValuePair<string, Type>(ValueName(column), typeof(T)));
			CDbValueBase v;
			if (!DbRow.DbValues.TryGetValue(ValueName(column), out v) || v.Value == null)
				return default(T);
			object o = v.Value;
			Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (t.IsInstanceOfType(o))
				return (T)o;
			if (t.IsEnum)
				return (T)Enum.ToObject(t, o);
			if (t == typeof(Guid))
				return (T)(object)Guid.Parse(o.ToString());
			return (T)Convert.ChangeType(o, t, CultureInfo.InvariantCulture);
		}

		/// <summary>Sets the column's value, creating the value object of T's type on first use.</summary>
		protected void SetValue<T>(string column, T value)
		{
			string name = ValueName(column);
			CDbValueBase v;
			if (DbRow.DbValues.TryGetValue(name, out v))
				v.Value = value;
			else
			{
				v = CDbValueBase.Create(name, typeof(T), value);
				v.Modified = value != null;
				DbRow.DbValues[name] = v;
			}
		}

		public bool SelectDb()
		{
			return DbRow.SelectDb();
		}

		/// <summary>
		/// INSERT of every non-null value when new (or bInsertOnly; ins_dat set to now when null), else UPDATE of the
		/// non-key values by key; inside transaction when given, else on a new connection of the factory.
		/// A new row whose first key column is an empty int gets the next free id (CDbKey.QueryNewKey).
		/// With onlyCreateSqlCommands the statement is built but not run.
		/// </summary>
		public bool Save(CDbObjectFactory dbObjectFactory, DbTransaction transaction, bool onlyCreateSqlCommands, bool bInsertOnly = false)
		{
			bool insert = IsNew || bInsertOnly;
			bool setInsDat = insert && DbRow.DbValues.ContainsKey("ins_dat") && IsNew;
			if (setInsDat)
			{
				SetValue<DateTime?>("ins_dat", DateTime.Now);
				if (DbRow.DbValues["ins_dat"] is CDbValueDateTime insDat)
					insDat.DateTimeFormat = CDbValueDateTime.DtFormat.DateTime;
			}
			List<CDbValueBase> key = DbKey.GetDbValuesAsList();
			List<CDbValueBase> values;
			string sql;
			CDbValueBase newKey = insert && key.Count > 0 && key[0].Value == null && key[0] is CDbValueInt32 ? key[0] : null;
			if (newKey != null)
			{
				// A new row without its first key column gets the next free id.
				int? id = CDbKey.NewKey(dbObjectFactory ?? DbRow.DbObjectFactory, transaction, TableName, CDbKey.Column(newKey.Name));
				if (id == null)
					return false;
				newKey.Value = id;
			}
			if (insert)
			{
				values = DbRow.DbValues.Values.Where(v => v.Value != null).ToList();
				sql = "INSERT INTO " + TableName + " (" + string.Join(", ", values.Select(v => CDbKey.Column(v.Name)))
					+ ") VALUES (" + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")";
			}
			else
			{
				values = DbRow.DbValues.Values.Where(v => !DbKey.Names.Contains(v.Name, StringComparer.OrdinalIgnoreCase)).ToList();
				if (values.Count == 0)
					return true;
				sql = "UPDATE " + TableName + " SET " + string.Join(", ", values.Select((v, i) => CDbKey.Column(v.Name) + " = @p" + i))
					+ " WHERE " + CDbKey.Where(key);
			}
			if (onlyCreateSqlCommands)
				return true;
			bool ok = Execute(dbObjectFactory, transaction, sql, values, insert ? null : key) > 0;
			if (ok)
			{
				DbRow.ResetModified();
				DbRow.Stored = true;
			}
			else
			{
				if (setInsDat)
					DbRow.DbValues["ins_dat"].Value = null;
				if (newKey != null)
					newKey.Value = null;
			}
			return ok;
		}

		/// <summary>DELETE of the row by key; false only on a DB error.</summary>
		public bool Delete(CDbObjectFactory dbObjectFactory, DbTransaction transaction)
		{
			List<CDbValueBase> key = DbKey.GetDbValuesAsList();
			return Execute(dbObjectFactory, transaction, "DELETE FROM " + TableName + " WHERE " + CDbKey.Where(key), new List<CDbValueBase>(), key) >= 0;
		}

		/// <summary>Runs sql with values as @p0.. and key as @k0..; affected rows, -1 on a DB error.</summary>
		private int Execute(CDbObjectFactory dbObjectFactory, DbTransaction transaction, string sql, List<CDbValueBase> values, List<CDbValueBase> key)
		{
			dbObjectFactory = dbObjectFactory ?? DbRow.DbObjectFactory;
			if (DbRow.DbObjectFactory == null)
				DbRow.DbObjectFactory = dbObjectFactory;
			DbConnection connection = transaction != null ? transaction.Connection : dbObjectFactory.CreateConnection();
			try
			{
				using (DbCommand cmd = dbObjectFactory.CreateCommand(connection, sql))
				{
					cmd.Transaction = transaction;
					for (int i = 0; i < values.Count; i++)
						CDbObjectFactory.AddParameter(cmd, "@p" + i, values[i]);
					if (key != null)
						CDbKey.AddParameters(cmd, key);
					if (transaction == null)
						connection.Open();
					return cmd.ExecuteNonQuery();
				}
			}
			catch (DbException e)
			{
				CTrace.TraceException(e.StackTrace, e.Message, sql);
				return -1;
			}
			finally
			{
				if (transaction == null)
					connection.Dispose();
			}
		}
	}
}
