/*
 * Stores and reads section change records in the sektion_mutation table. SaveMutations
 * bulk-inserts a batch, and GetLastMutation returns the newest record for one dossier version and
 * section together with the user's name. DeleteAll removes records older than a number of years.
 * The copy and declassify methods move records between versions, inside the caller's transaction
 * when one is passed. Numbers are formatted into the SQL text and the section name is
 * quote-escaped.
 */
using Concevis.Data.Common;
using SOSTAT.Entities.SektionMutation;
using SOSTAT.Services.Interfaces;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using System.Linq;
using System;

namespace SOSTAT.Services.Repository
{
	public class SektionMutationRepository : ISektionMutationRepository
	{
		private CDbObjectFactory m_dbObjectFactory;

		public SektionMutationRepository(CDbObjectFactory dbObjectFactory)
		{
			m_dbObjectFactory = dbObjectFactory;
		}

		public bool SaveMutations(IEnumerable<SektionMutation> mutations)
		{
			var table = new DataTable();
			// MutDat gets no column, so the bulk copy writes no mut_dat value.
			foreach (PropertyInfo prop in typeof(SektionMutation).GetProperties().Where(x => x.Name != "MutDat"))
			{
				// DataTable columns cannot use Nullable<T>, so such properties get their
				// underlying type, and null values end up as DBNull in the rows.
				if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
				{
					// Nullable hack
					table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType));
				}
				else
				{
					table.Columns.Add(prop.Name, prop.PropertyType);
				}
			}
			foreach (var mutation in mutations)
			{
				// Rows.Add fills columns by position, so this value order must match the order in
				// which GetProperties returned the properties.
				table.Rows.Add(mutation.ShDossierId, mutation.Version, mutation.Dossiernummer, mutation.Sektion, mutation.UserId, mutation.SozialleistungstraegerId);
			}

			// SqlBulkCopy opens its own connection from the connection string, separate from any
			// transaction the caller holds.
			using (var bulkCopy = new SqlBulkCopy(m_dbObjectFactory.ConnectionString))
			{
				bulkCopy.DestinationTableName = "sektion_mutation";
				// Once mappings are added, only mapped columns are copied and any other DataTable
				// column is ignored.
				bulkCopy.ColumnMappings.Add(table.Columns["ShDossierId"].ColumnName, "sh_dossier_id");
				bulkCopy.ColumnMappings.Add(table.Columns["Version"].ColumnName, "version");
				bulkCopy.ColumnMappings.Add(table.Columns["Dossiernummer"].ColumnName, "dossiernummer");
				bulkCopy.ColumnMappings.Add(table.Columns["Sektion"].ColumnName, "sektion");
				bulkCopy.ColumnMappings.Add(table.Columns["UserId"].ColumnName, "user_id");
				// DataColumnCollection looks names up case-insensitively when no exact match
				// exists, so "SozialleistungstraegerID" finds the SozialleistungstraegerId column.
				bulkCopy.ColumnMappings.Add(table.Columns["SozialleistungstraegerID"].ColumnName, "sozialleistungstraeger_id");

				bulkCopy.WriteToServer(table);
			}

			// true is returned whenever WriteToServer returns; a failure throws out of the method
			// instead.
			return true;
		}

		public bool DeleteAll(int nYears)
		{
			// A row is deleted once mut_dat plus nYears lies before now. With nYears = 2, a row
			// from three years ago is removed and one from last month stays.
			var sqlStmt = $"DELETE FROM sektion_mutation WHERE DATEADD(year, {nYears}, mut_dat) < GETDATE()";
			return CDbHelper.ExecuteNonQuery(m_dbObjectFactory, sqlStmt);
		}

		public SektionMutation GetLastMutation(int nShDossierId, int nVersion, string sSectionName)
		{
			// The subquery finds the newest mut_dat for the dossier, version and section, and only
			// a row with that time matches. The INNER JOIN leaves out records whose user_id has no
			// benutzer row.
			var sqlStmt = $@"SELECT sh_dossier_id, version, sozialleistungstraeger_id, dossiernummer, sektion, sektion_mutation.user_id, mut_dat, benutzer.benutzer_bez " +
				$@"FROM sektion_mutation 
                    INNER JOIN benutzer ON sektion_mutation.user_id = benutzer.benutzer_nr 
                    WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion} AND sektion = '{EscapeSql(sSectionName)}' AND mut_dat = " +
				$@" ( SELECT max(mut_dat) FROM sektion_mutation WHERE sh_dossier_id = {nShDossierId} and version = {nVersion} and sektion = '{EscapeSql(sSectionName)}') ";
			
			SektionMutation mutation = null;

			using (var command = m_dbObjectFactory.CreateCommand(sqlStmt))
			{
				command.Connection.Open();
				var rdr = command.ExecuteReader();

				// null is returned when no record matches. If two rows share the newest time, only
				// the first one read is used.
				if (rdr.Read())
				{
					mutation = new SektionMutation();
					mutation.ShDossierId = rdr.GetInt32(0);
					mutation.Version = rdr.GetInt32(1);
					mutation.SozialleistungstraegerId = rdr.IsDBNull(2) ? (int?)null : rdr.GetInt32(2);
					mutation.Dossiernummer = rdr.GetInt32(3);
					mutation.Sektion = rdr.GetString(4);
					mutation.UserId = rdr.GetInt32(5);
					mutation.MutDat = rdr.GetDateTime(6);
					mutation.Username = rdr.GetString(7);
				}

				command.Connection.Close();
			}

			return mutation;
		}

		public bool CopySektionMutations(int nShDossierId, int nSourceVersion, int nTargetVersion, DbTransaction dbTransaction)
		{
			bool bSuccess = false;
			int nRowsAffected = 0;

			// The INSERT has no column list, so the SELECT order must match the table's column
			// order. mut_dat is copied unchanged, so the copies keep the original change times.
			string sqlStmt = $@"INSERT INTO sektion_mutation 
				SELECT 
					sh_dossier_id, 
					{nTargetVersion}, 
					sozialleistungstraeger_id, 
					dossiernummer, 
					sektion, 
					sektion_mutation.user_id, 
					mut_dat
				FROM 
					sektion_mutation
				WHERE 
					sh_dossier_id = {nShDossierId} 
					AND version = {nSourceVersion}";

			// With a transaction the statement runs inside it; without one the factory overload of
			// ExecuteNonQuery is used.
			if (dbTransaction != null)
				bSuccess = CDbHelper.ExecuteNonQuery(dbTransaction, sqlStmt, ref nRowsAffected);
			else
				bSuccess = CDbHelper.ExecuteNonQuery(m_dbObjectFactory, sqlStmt);

			return bSuccess;
		}
        
        public bool DeclassifySektionMutations(int nShDossierId, int nVersion, DbTransaction dbTransaction)
        {
            bool bSuccess = false;
			int nRowsAffected = 0;

            // Version 0 receives the records: existing version-0 rows are deleted first, then the
            // rows of nVersion are renumbered to 0. If both steps succeed, version 0 holds only
            // the former nVersion records.
            string sDeleteStmt = $@"DELETE FROM sektion_mutation WHERE sh_dossier_id = {nShDossierId} AND version = 0 ";
            string sUpdateStmt = $@"UPDATE sektion_mutation SET version = 0 WHERE sh_dossier_id = {nShDossierId} AND version = {nVersion}";

			if (dbTransaction != null)
			{
				bSuccess = CDbHelper.ExecuteNonQuery(dbTransaction, sDeleteStmt, ref nRowsAffected);
                // The update runs only if the delete succeeded, so a failed delete returns false
                // without renumbering.
                if (bSuccess)
                    bSuccess = CDbHelper.ExecuteNonQuery(dbTransaction, sUpdateStmt, ref nRowsAffected);
			}
            else if(CDbHelper.ExecuteNonQuery(m_dbObjectFactory, sDeleteStmt))
                bSuccess = CDbHelper.ExecuteNonQuery(m_dbObjectFactory, sUpdateStmt);

            return bSuccess;
        }

		/// <summary>
		/// Same quote doubling as in LockingRepository, applied to the section name in
		/// GetLastMutation.
		/// </summary>
		static string EscapeSql(string sValue)
		{
			return sValue == null ? null : sValue.Replace("'", "''");
		}
    }
}
