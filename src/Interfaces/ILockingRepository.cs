/*
 * Contract for the lock rows: rows are keyed by table and an id list, with the Guid passed as a
 * string, and the two Unlock overloads differ only in that Guid.
 */
using SOSTAT.Entities.Locking;

namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Rows of table record_locking (implemented by Repository.LockingRepository).
	/// </summary>
	public interface ILockingRepository
	{
		void Lock(string sUsername, string sDbUsername, string sTable, string sGuid, params int[] iIds);
		void Unlock(string sUsername, string sTable, params int[] iIds);
		void Unlock(string sUsername, string sTable, string sGuid, params int[] iIds);
		RecordLocking GetLockInfo(string sTable, params int[] iIds);
		void UnlockTable(string sUsername, string sTable);
		void UnlockAll(string sUsername);
	}
}
