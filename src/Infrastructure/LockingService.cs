/*
 * Manages database record locks through LockingRepository. Each lock is keyed by table and record
 * ids and tagged with a user name and a GUID. Lock calls GetLockState first and writes only when
 * no lock exists, so any existing lock, own or foreign, is left as it is. Lock returns no result,
 * so callers use GetLockState to learn the outcome.
 */
using Concevis.Data.Common;
using SOSTAT.Entities.Locking;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.Repository;
using System;

namespace SOSTAT.Services.Infrastructure
{
    public class LockingService : ILocking
    {
        private LockingRepository m_repository;

        public LockingService(CDbObjectFactory dbObjectFactory)
        {
            m_repository = new LockingRepository(dbObjectFactory);
        }

        public void Lock(string sUsername, string sDbUsername, string sTable, Guid guid, params int[] ids)
        {
            RecordLocking outRecord;
            if (GetLockState(out outRecord, sUsername, sTable, guid, ids) == LockingState.NoLock)
            {
                // The database user name is passed only to the repository; it plays no part in the
                // lock-state check.
                m_repository.Lock(sUsername, sDbUsername, sTable, guid.ToString(), ids);
            }
        }

        public bool Unlock(string sUsername, string sTable, params int[] ids)
        {
            bool bRet = false;

            m_repository.Unlock(sUsername, sTable, ids);

            return bRet;
        }

        public bool Unlock(string sUsername, string sTable, Guid guid, params int[] ids)
        {
            bool bRet = false;

            m_repository.Unlock(sUsername, sTable, guid.ToString(), ids);

            return bRet;
        }

        public LockingState GetLockState(out RecordLocking recordLockInfo, string sUsername, string sTable, Guid guid, params int[] ids)
        {
            // An empty user name throws, and a null one fails on the Equals call.
            if (sUsername.Equals(string.Empty))
            {
                throw new Exception("Username parameter must not be empty");
            }

            // Ownership needs both the exact, case-sensitive user name and the same GUID as the
            // stored lock. The same user with another GUID counts as Locked, and a stored GUID
            // that cannot be parsed makes Guid.Parse throw.
            recordLockInfo = m_repository.GetLockInfo(sTable, ids);
            if (recordLockInfo == null)
            {
                return LockingState.NoLock;
            }
            else if (recordLockInfo.Username.Equals(sUsername) && guid.Equals(Guid.Parse(recordLockInfo.Guid)))
            {
                return LockingState.LockOwner;
            }

            return LockingState.Locked;
        }

        public bool UnlockTable(string sUsername, string sTable)
        {
            bool bRet = false;

            m_repository.UnlockTable(sUsername, sTable);

            return bRet;
        }

        public bool UnlockAll(string sUsername)
        {
            bool bRet = false;

            m_repository.UnlockAll(sUsername);

            return bRet;
        }
    }
}
