/*
 * Exercises the row lock service, which keys locks by user, table name, a Guid and row ids.
 * GetLockState tells the asking user and Guid whether they own the lock on those rows, are locked
 * out, or find no lock. Fresh table names and Guids from the instance fields keep locks of one
 * test out of every other, so no cleanup is needed.
 */
using System;
using SOSTAT.Entities.Locking;
using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.Interfaces;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// Each test locks rows of a table name of its own (and a user of its own), so tests and runs don't meet.
	public class LockingTests
	{
		readonly LockingService locking = new LockingService(Db.Factory());
		readonly Guid guid = Guid.NewGuid();
		readonly string table = "lk" + Guid.NewGuid().ToString("N");
		/// <summary>
		/// Filled by each State call with the found lock, or null when none is found.
		/// </summary>
		RecordLocking info;

		LockingState State(string user, string t, Guid g, params int[] ids)
		{
			return locking.GetLockState(out info, user, t, g, ids);
		}

		[Fact]
		public void ALockBelongsToItsOwnerAndLocksOutOthers()
		{
			// Locks rows 5 and 1 for anna under the database user sostat.
			locking.Lock("anna", "sostat", table, guid, 5, 1);
			Assert.Equal(LockingState.LockOwner, State("anna", table, guid, 5, 1));
			Assert.Equal(new[] { "anna", "sostat", table, guid.ToString() }, new[] { info.Username, info.DbUsername, info.TableName, info.Guid });
			Assert.Equal(LockingState.Locked, State("ben", table, Guid.NewGuid(), 5, 1));
			// The same user with another Guid is locked out as well, so ownership needs both the
			// user and the Guid.
			Assert.Equal(LockingState.Locked, State("anna", table, Guid.NewGuid(), 5, 1));
			// The ids 5 and 2 do not match the lock taken on 5 and 1, so no lock is found even
			// though row 5 is among them.
			Assert.Equal(LockingState.NoLock, State("ben", table, guid, 5, 2));
			Assert.Null(info);
		}

		[Fact]
		public void AnExistingLockIsNotTakenOver()
		{
			locking.Lock("anna", "sostat", table, guid, 7);
			// Ben's lock on row 7 does not replace anna's, and she still owns it afterwards.
			locking.Lock("ben", "sostat", table, Guid.NewGuid(), 7);
			Assert.Equal(LockingState.LockOwner, State("anna", table, guid, 7));
		}

		[Fact]
		public void UnlockByIdsFreesTheRowsWhoeverHoldsThem()
		{
			locking.Lock("anna", "sostat", table, guid, 1, 2, 3, 4);
			// Unlocking by ids without a Guid frees anna's rows even when ben asks.
			locking.Unlock("ben", table, 1, 2, 3, 4);
			Assert.Equal(LockingState.NoLock, State("ben", table, guid, 1, 2, 3, 4));
		}

		[Fact]
		public void UnlockByGuidFreesOnlyTheLockWithThatGuid()
		{
			locking.Lock("anna", "sostat", table, guid, 8);
			// A Guid that does not match leaves the lock in place.
			locking.Unlock("anna", table, Guid.NewGuid(), 8);
			Assert.Equal(LockingState.LockOwner, State("anna", table, guid, 8));
			locking.Unlock("anna", table, guid, 8);
			Assert.Equal(LockingState.NoLock, State("anna", table, guid, 8));
		}

		[Fact]
		public void UnlockTableAndUnlockAllFreeOnlyTheUsersLocks()
		{
			string user = "u" + guid.ToString("N");
			locking.Lock(user, "sostat", table, guid, 1);
			locking.Lock("ben", "sostat", table, guid, 2);
			// A lock on a second table name shows that UnlockTable acts on one table only.
			locking.Lock(user, "sostat", table + "b", guid, 1);
			locking.UnlockTable(user, table);
			Assert.Equal(LockingState.NoLock, State(user, table, guid, 1));
			Assert.Equal(LockingState.LockOwner, State(user, table + "b", guid, 1));
			// Ben's lock on row 2 in the same table survives the user's UnlockTable.
			Assert.Equal(LockingState.Locked, State(user, table, guid, 2));
			locking.UnlockAll(user);
			Assert.Equal(LockingState.NoLock, State(user, table + "b", guid, 1));
		}

		[Fact]
		public void AnEmptyUserNameThrows()
		{
			// An empty user name makes GetLockState throw a plain Exception, the exact type Throws
			// checks.
			Assert.Throws<Exception>(() => State("", table, guid, 5, 1));
		}
	}
}
