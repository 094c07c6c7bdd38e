// Stands in for the Concevis SQL helper (Concevis.Data.Common.CDbHelper).
using System;
using System.Data.Common;
using System.Globalization;
using Concevis.Diagnostics;

namespace Concevis.Data.Common
{
	/// <summary>Runs SQL text; DB errors are traced and give false.</summary>
	public static class CDbHelper
	{
		/// <summary>First column of the first row, converted to T; value stays unchanged when there is no row or NULL.</summary>
		public static bool ExecuteScalar<T>(CDbObjectFactory dbObjectFactory, string sql, ref T value)
		{
			using (DbCommand cmd = dbObjectFactory.CreateCommand(sql))
			{
				try
				{
					cmd.Connection.Open();
					return Scalar(cmd, ref value);
				}
				catch (DbException e)
				{
					CTrace.TraceException(e.StackTrace, e.Message, sql);
					return false;
				}
				finally
				{
					cmd.Connection.Close();
				}
			}
		}

		public static bool ExecuteScalar<T>(CDbObjectFactory dbObjectFactory, DbTransaction transaction, string sql, ref T value)
		{
			return transaction == null ? ExecuteScalar(dbObjectFactory, sql, ref value) : ExecuteScalar(transaction, sql, ref value);
		}

		/// <summary>As above, on the transaction's connection inside the transaction.</summary>
		public static bool ExecuteScalar<T>(DbTransaction transaction, string sql, ref T value)
		{
			using (DbCommand cmd = Command(transaction, sql))
			{
				try
				{
					return Scalar(cmd, ref value);
				}
				catch (DbException e)
				{
					CTrace.TraceException(e.StackTrace, e.Message, sql);
					return false;
				}
			}
		}

		public static bool ExecuteNonQuery(CDbObjectFactory dbObjectFactory, string sql)
		{
			int rows = 0;
			return ExecuteNonQuery(dbObjectFactory, sql, ref rows);
		}

		/// <summary>Runs the statement on its own connection; rows gets the number of affected rows.</summary>
		public static bool ExecuteNonQuery(CDbObjectFactory dbObjectFactory, string sql, ref int rows)
		{
			using (DbCommand cmd = dbObjectFactory.CreateCommand(sql))
			{
				try
				{
					cmd.Connection.Open();
					rows = cmd.ExecuteNonQuery();
					return true;
				}
				catch (DbException e)
				{
					CTrace.TraceException(e.StackTrace, e.Message, sql);
					return false;
				}
				finally
				{
					cmd.Connection.Close();
				}
			}
		}

		public static bool ExecuteNonQuery(DbTransaction transaction, string sql, ref int rows)
		{
			using (DbCommand cmd = Command(transaction, sql))
			{
				try
				{
					rows = cmd.ExecuteNonQuery();
					return true;
				}
				catch (DbException e)
				{
					CTrace.TraceException(e.StackTrace, e.Message, sql);
					return false;
				}
			}
		}

		/// <summary>Quoted SQL string literal ('' for each '); NULL for null.</summary>
		public static string ToSqlString(CDbObjectFactory dbObjectFactory, string value)
		{
			return value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
		}

		private static DbCommand Command(DbTransaction transaction, string sql)
		{
			DbCommand cmd = transaction.Connection.CreateCommand();
			cmd.Transaction = transaction;
			cmd.CommandText = sql;
			return cmd;
		}

		private static bool Scalar<T>(DbCommand cmd, ref T value)
		{
			object o = cmd.ExecuteScalar();
			// no row: false (callers tell "not found" from a read by it), the value stays
			if (o == null)
			{
				return false;
			}
			if (!(o is DBNull))
			{
				Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
				value = (T)(t == typeof(Guid) ? Guid.Parse(o.ToString()) : t.IsInstanceOfType(o) ? o : Convert.ChangeType(o, t, CultureInfo.InvariantCulture));
			}
			return true;
		}
	}
}
