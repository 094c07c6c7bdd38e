using SOSTAT.Entities.Model;
using System.Linq;

namespace SOSTAT.Services.Stammdaten
{
	/// <summary>
	/// SQL Statements for Stammdaten
	/// </summary>
	internal static class SqlStatementsStammdaten
	{
		/// <summary>
		/// command to lock updateprocess in stammdatenupdate
		/// </summary>
		/// <param name="nUser"></param>
		/// <returns></returns>
		public static string GetCanDoStammdatenUpdateLockSqlCommand(int nUser)
		{
			// The WHERE makes this a test-and-set. Zero affected rows means another update already
			// holds the lock. nUser is formatted as a plain integer.
			return string.Format(@"
								UPDATE stammdatenupdate SET 
									update_in_progress = 1, 
									update_begin = GETDATE(), 
									mut_usr = {0}
								WHERE update_in_progress = 0", nUser);
		}

		/// <summary>
		/// command to reset locking process in stammdatenupdate
		/// </summary>
		/// <returns></returns>
		public static string ResetStammdatenUpdateSqlCommand()
		{
			// Has no WHERE, so the lock is cleared no matter who holds it.
			return @"UPDATE stammdatenupdate SET 
						update_in_progress = 0";
		}

		/// <summary>
		/// command to get all Mds collections
		/// </summary>
		/// <returns></returns>
		public static string GetAllMdsSynchronisationListSelectCommand()
		{
			return @"SELECT 
						mds_synchronisation_id, 
						collection_code,
						collection_name,
						last_update,
						estimated_size
					FROM
						mds_synchronisation";
		}

		/// <summary>
		/// Query to get lock state from table stammdatenupdate
		/// </summary>
		/// <returns></returns>
		public static string GetCanDoStammdatenSelectSqlCommand()
		{
			return $@"SELECT update_in_progress, update_begin FROM stammdatenupdate";
		}

		/// <summary>
		/// Check if last synchronisation is older than 7 days
		/// </summary>
		/// <returns></returns>
		public static string GetCanCancelUpdateProcessSqlCommand()
		{
			// Yields 0 when the newest last_update is more than 7 days old, otherwise 1.
			// last_update is text shaped "dd.mm.yyyyThh:mi:ss". Characters 1-10 are parsed with
			// style 104, and 8 characters from position 12 are added as the time. An empty table
			// falls back to 1900 and yields 0.
			return @"SELECT 
						CASE WHEN (
							DATEDIFF(
								dd,
								(CONVERT(DATETIME, SUBSTRING(ISNULL(MAX(last_update),'01.01.1900T00:00:00'),1,10),104) -- DATE
								+
								CONVERT(DATETIME, SUBSTRING(ISNULL(MAX(last_update),'01.01.1900T0:00:00'),12,8),104)) -- TIME 
								,GETDATE()) 
								> 7)
								THEN 0 
								ELSE 1 
								END	 
					FROM 
					mds_synchronisation";
		}
	}
}
