using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Concevis.Data.Common;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// The database as the program reaches it: SQL Server (the stand-in that .ci/run starts).
	public static class Db
	{
		public const string ConnectionString = "Data Source=127.0.0.1,14330;Initial Catalog=sostat;User ID=sostat;Password=sostat;Encrypt=false";
		public const string JuraConnectionString = "Data Source=127.0.0.1,14330;Initial Catalog=sostat_ju;User ID=sostat;Password=sostat;Encrypt=false";

		public static CDbObjectFactory Factory()
		{
			return new CDbObjectFactory(ConnectionString);
		}

		// Runs the work in one transaction and commits it when it succeeded, as the program does.
		public static void InTransaction(CDbObjectFactory f, Func<DbTransaction, bool> work)
		{
			using (DbConnection c = f.CreateConnection())
			{
				c.Open();
				DbTransaction tx = c.BeginTransaction();
				Assert.True(work(tx));
				tx.Commit();
			}
		}

		// The rows of a query with the parameters @p0, @p1, ...
		public static List<object[]> Rows(string sql, params object[] values)
		{
			List<object[]> rows = new List<object[]>();
			using (var c = new SqlConnection(ConnectionString))
			using (var cmd = new SqlCommand(sql, c))
			{
				for (int i = 0; i < values.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, values[i]);
				c.Open();
				using (var r = cmd.ExecuteReader())
					while (r.Read())
					{
						object[] row = new object[r.FieldCount];
						r.GetValues(row);
						rows.Add(row);
					}
			}
			return rows;
		}

		public static CDbObjectFactory JuraFactory()
		{
			return new CDbObjectFactory(JuraConnectionString);
		}
	}
}
