using System;
using SOSTAT.Entities.Locking;

namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Record locks per user, table, ids and Guid (implemented by Infrastructure.LockingService).
	/// </summary>
	public interface ILocking
	{
		void Lock(string sUsername, string sDbUsername, string sTable, Guid guid, params int[] ids);
		bool Unlock(string sUsername, string sTable, params int[] ids);
		bool Unlock(string sUsername, string sTable, Guid guid, params int[] ids);
		LockingState GetLockState(out RecordLocking recordLockInfo, string sUsername, string sTable, Guid guid, params int[] ids);
		bool UnlockTable(string sUsername, string sTable);
		bool UnlockAll(string sUsername);
	}
}
