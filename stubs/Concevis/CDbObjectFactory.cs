// Stands in for the Concevis ADO.NET object factory (Concevis.Data.Common.CDbObjectFactory), here for SQL Server through System.Data.SqlClient.
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Concevis.Data.Common
{
	/// <summary>Creates SqlClient connections, commands, parameters and adapters for one database.</summary>
	public class CDbObjectFactory
	{
		public CDbObjectFactory(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; }

		public CDbDatabaseType Database
		{
			get { return CDbDatabaseType.SqlServer; }
		}

		/// <summary>A new, closed connection.</summary>
		public DbConnection CreateConnection()
		{
			return new SqlConnection(ConnectionString);
		}

		/// <summary>A command with this text on a new, closed connection of its own.</summary>
		public DbCommand CreateCommand(string sql)
		{
			return new SqlCommand(sql, new SqlConnection(ConnectionString));
		}

		public DbCommand CreateCommand(DbConnection connection)
		{
			return new SqlCommand { Connection = (SqlConnection)connection };
		}

		public DbCommand CreateCommand(DbConnection connection, string sql)
		{
			return new SqlCommand(sql, (SqlConnection)connection);
		}

		public DbParameter CreateParameter(string name, DbType type, ParameterDirection direction)
		{
			return new SqlParameter { ParameterName = name, DbType = type, Direction = direction };
		}

		public DbDataAdapter CreateDataAdapter(DbCommand selectCommand)
		{
			return new SqlDataAdapter((SqlCommand)selectCommand);
		}

		internal static void AddParameter(DbCommand cmd, string name, CDbValueBase value)
		{
			DbParameter p = cmd.CreateParameter();
			p.ParameterName = name;
			if (!(value is CDbValueObject))
				p.DbType = value.DbType;
			p.Value = value.ParameterValue;
			cmd.Parameters.Add(p);
		}
	}
}
