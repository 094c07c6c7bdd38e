/*
 * Keeps record locks in the record_locking table. A lock is one row holding user, database user,
 * table name, guid and up to four id columns named id1 to id4. Lock inserts such a row, the Unlock
 * overloads delete rows by table, ids and optionally guid, and GetLockInfo reads one matching row.
 * UnlockTable and UnlockAll delete by user through a parameterised command. Ids are matched by
 * position, so callers must pass them in the same order when locking, unlocking and looking up.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using Concevis.Data.Common;
using SOSTAT.Entities.Locking;
using SOSTAT.Services.Interfaces;

namespace SOSTAT.Services.Repository
{
	public class LockingRepository : ILockingRepository
	{
		#region public methods and constructor

		public LockingRepository(CDbObjectFactory dbObjectFactory)
		{
			m_dbObjectFactory = dbObjectFactory;
		}

		public void Lock(string sUsername, string sDbUsername, string sTable, string sGuid, params int[] iIds)
		{
			// More than four ids throw here, before any SQL is built.
			ParamsCheck(iIds);

			string sCommandText = "INSERT INTO record_locking (username, db_username, tablename, guid, ";
			string sCommandVALUES = string.Format(" VALUES ( '{0}', '{1}', '{2}', '{3}', ", EscapeSql(sUsername), EscapeSql(sDbUsername), EscapeSql(sTable), EscapeSql(sGuid));
			string sIdList = string.Empty;
			string sValues = string.Empty;

			// For ids 12 and 34 this gives sIdList "id1,id2" and sValues "12,34". The statement
			// becomes "INSERT INTO record_locking (username, db_username, tablename, guid,
			// id1,id2) VALUES ( 'u', 'd', 't', 'g', 12,34)".
			BuildIdAndValueList(ref sIdList, ref sValues, iIds);

			StringBuilder sb = new StringBuilder();
			sb.Append(sCommandText);
			sb.Append(sIdList);
			sb.Append(")");
			sb.Append(sCommandVALUES);
			sb.Append(sValues);
			sb.Append(")");

			CDbHelper.ExecuteNonQuery(m_dbObjectFactory, sb.ToString());
		}

		/// <summary>
		/// sUsername does not appear in the statement, so this removes the matching lock whichever
		/// user holds it.
		/// </summary>
		public void Unlock(string sUsername, string sTable, params int[] iIds)
		{
			ParamsCheck(iIds);

			string sDelete = string.Format("DELETE record_locking WHERE tablename = '{0}' AND ", EscapeSql(sTable));
			sDelete += GetIdWhereClause(iIds);

			CDbHelper.ExecuteNonQuery(m_dbObjectFactory, sDelete.ToString());
		}

		public void Unlock(string sUsername, string sTable, string sGuid, params int[] iIds)
		{
			ParamsCheck(iIds);

			string sDelete = string.Format("DELETE record_locking WHERE tablename = '{0}' AND guid = '{1}' AND ", EscapeSql(sTable), EscapeSql(sGuid));
			sDelete += GetIdWhereClause(iIds);

			CDbHelper.ExecuteNonQuery(m_dbObjectFactory, sDelete.ToString());
		}

		public RecordLocking GetLockInfo(string sTable, params int[] iIds)
		{
			// GetLockInfo calls no ParamsCheck; its ids are numbered from id1 in the same way as
			// for the other methods.
			string sqlStmt = string.Format(" SELECT username, db_username, tablename, guid, ins_dat FROM record_locking WHERE tablename = '{0}' AND {1} ", EscapeSql(sTable), GetIdWhereClause(iIds));

			RecordLocking recLocking = null;

			using (var command = m_dbObjectFactory.CreateCommand(sqlStmt))
			{
				command.Connection.Open();
				var rdr = command.ExecuteReader();

				// Only the first matching row is read, and null is returned when no lock matches.
				if (rdr.Read())
				{
					recLocking = new RecordLocking();
					recLocking.Username = rdr.GetString(0);
					// A NULL db_username becomes an empty string, while the other columns are read
					// without a null check.
					recLocking.DbUsername = rdr.GetValue(1) == System.DBNull.Value ? string.Empty : rdr.GetString(1);
					recLocking.TableName = rdr.GetString(2);
					recLocking.Guid = rdr.GetString(3);
					recLocking.InsDat = rdr.GetDateTime(4);
				}

				command.Connection.Close();
			}

			return recLocking;
		}

		/// <summary>
		/// Removes the user's locks in the table.
		/// </summary>
		public void UnlockTable(string sUsername, string sTable)
		{
			Delete("DELETE FROM record_locking WHERE username = @username AND tablename = @tablename", sUsername, sTable);
		}

		public void UnlockAll(string sUsername)
		{
			// Passing null as the table skips the @tablename parameter, which this statement does
			// not use.
			Delete("DELETE FROM record_locking WHERE username = @username", sUsername, null);
		}

		#endregion public methods and constructor

		#region internal methods and members

		void BuildIdAndValueList(ref string sIdList, ref string sValues, params int[] iIds)
		{
			for (int idx = 0; idx < iIds.Length; idx++)
			{
				sIdList += "id" + (idx + 1).ToString() + ",";
				sValues += iIds[idx].ToString() + ",";
			}

			sIdList = sIdList.TrimEnd(',');
			sValues = sValues.TrimEnd(',');
		}

		string GetIdWhereClause(params int[] iIds)
		{
			string whereClause = string.Empty;

			for (int idx = 0; idx < iIds.Length; idx++)
			{
				whereClause += "id" + (idx + 1).ToString() + "=";
				whereClause += iIds[idx].ToString();
				whereClause += " AND ";
			}

			// This cuts the trailing " AND " (five characters), so ids 5 and 9 give "id1=5 AND
			// id2=9". With no ids the string is empty and Substring throws
			// ArgumentOutOfRangeException.
			whereClause = whereClause.Substring(0, whereClause.Length - 5);

			return whereClause;
		}

		void Delete(string sql, string sUsername, string sTable)
		{
			// The cast to SqlCommand is needed for Parameters.AddWithValue, so this path requires
			// the factory to create SqlClient commands.
			using (var command = (SqlCommand)m_dbObjectFactory.CreateCommand(sql))
			{
				command.Parameters.AddWithValue("@username", sUsername);
				if (sTable != null)
					command.Parameters.AddWithValue("@tablename", sTable);
				command.Connection.Open();
				command.ExecuteNonQuery();
				command.Connection.Close();
			}
		}

		void ParamsCheck(params int[] iIds)
		{
			if (iIds.Length > 4)
				throw new Exception("Too many parameters. Maximum four id parameter are allowed");
		}

		static string EscapeSql(string sValue)
		{
			// This doubles single quotes, so a'b becomes a''b inside the quoted literal. A null
			// comes back as null, and string.Format inserts nothing for it.
			return sValue == null ? null : sValue.Replace("'", "''");
		}

		CDbObjectFactory m_dbObjectFactory;

		#endregion internal methods and members
	}
}
