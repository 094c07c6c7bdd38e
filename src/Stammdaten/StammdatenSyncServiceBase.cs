/*
 * Guards the master-data synchronisation with a lock flag kept in the stammdatenupdate table;
 * derived classes supply the actual SynchronizeStammdaten. CanSynchronizeStammdaten only reads the
 * flag and its start time. GetSynchronizationLock sets the flag through a conditional UPDATE, and
 * CleanUp clears it again. m_cdbObjectFactory and m_nUserId are not set by this base constructor,
 * so they must be assigned before any of these methods run.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using Concevis.Diagnostics;
using SOSTAT.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Properties;

namespace SOSTAT.Services.Stammdaten
{
	/// <summary>
	/// Stammdaten Synchronisation Worker Base
	/// </summary>
	public abstract class StammdatenSyncServiceBase : IStammdatenSyncService
	{
		#region Members
		/// <summary>
		/// indicates maximum timespan for a running update process
		/// </summary>
		protected TimeSpan maxUpdateSpan = new TimeSpan(6, 0, 0);
		/// <summary>
		/// constructor
		/// </summary>
		protected StammdatenSyncServiceBase()
		{
		}

		/// <summary>
		/// user id
		/// </summary>
		protected Int32 m_nUserId;
		/// <summary>
		/// db object factory
		/// </summary>
		protected CDbObjectFactory m_cdbObjectFactory;
		#endregion
		#region Public Methods


		/// <summary>
		/// Synchronize the stammdata
		/// </summary>
		/// <param name="sErrorText"></param>
		/// <returns></returns>
		public abstract bool SynchronizeStammdaten(ref string sErrorText);

		/// <summary>
		/// Can Synchronize the stammdaten
		/// </summary>
		/// <param name="sErrorText"></param>
		/// <returns>eStammdatenSyncServiceCanUpdateResult</returns>
		public virtual eStammdatenSyncServiceCanUpdateResult CanSynchronizeStammdaten(ref string sErrorText)
		{
			// If the table returns no row, bIsLocked stays false and the result is eCanUpdate.
			bool bIsLocked = false;
			DateTime dtUpdateBegin = DateTime.Now;
			eStammdatenSyncServiceCanUpdateResult eCanUpdate = eStammdatenSyncServiceCanUpdateResult.eCanUpdate;

			string sqlCommand = SqlStatementsStammdaten.GetCanDoStammdatenSelectSqlCommand();
			try
			{
				using (DbConnection con = m_cdbObjectFactory.CreateConnection())
				{
					con.Open();
					using (DbCommand cmd = m_cdbObjectFactory.CreateCommand(con, sqlCommand))
					{
						using (DbDataReader reader = cmd.ExecuteReader())
						{
							if (reader.Read())
							{
								// Only the first row is read. Column 0 is the lock flag and column
								// 1 is the time the lock was taken.
								bIsLocked = reader.GetBoolean(0);
								dtUpdateBegin = reader.GetDateTime(1);
							}
						}
					}
				}

				if (bIsLocked)
				{
					// A lock older than maxUpdateSpan (6 hours) is reported as a question instead
					// of a hard block. For example, a lock taken at 08:00 and checked at 15:00 is
					// 7 hours old, giving eUpdateInProgressQuestion. Checked at 10:00, it gives
					// eUpdateInProgress.
					if (DateTime.Now - dtUpdateBegin > maxUpdateSpan)
					{
						sErrorText = string.Format(SOSTAT.Services.Properties.Resources.IDS_STAMMDATENUPDATE_START_FMT, dtUpdateBegin);
						eCanUpdate = eStammdatenSyncServiceCanUpdateResult.eUpdateInProgressQuestion;
						
					}
					else
					{
						sErrorText = Resources.IDS_STAMMDATENUPDATE_IN_PROGRESS;
						eCanUpdate = eStammdatenSyncServiceCanUpdateResult.eUpdateInProgress;
					}
				}
			}
			catch(Exception)
			{
				// Any read error is treated as a running update, and sErrorText is left unchanged.
				eCanUpdate = eStammdatenSyncServiceCanUpdateResult.eUpdateInProgress;
			}

			return eCanUpdate;
		}

		/// <summary>
		/// Get the synchronization lock
		/// </summary>
		/// <param name="sErrorText"></param>
		/// <returns></returns>
		public eStammdatenSyncServiceCanUpdateResult GetSynchronizationLock(ref string sErrorText)
		{
			int enteriesAffectedCount = 0;
			eStammdatenSyncServiceCanUpdateResult eCanUpdate = eStammdatenSyncServiceCanUpdateResult.eCanUpdate;
			
			string sqlCommand = SqlStatementsStammdaten.GetCanDoStammdatenUpdateLockSqlCommand(m_nUserId);
			// The UPDATE only matches while update_in_progress is 0, so checking and setting
			// happen in one statement. A second caller affects no rows and gets eUpdateInProgress.
			CDbHelper.ExecuteNonQuery(m_cdbObjectFactory, sqlCommand, ref enteriesAffectedCount);
			
			if (enteriesAffectedCount == 0)
			{
				sErrorText = Resources.IDS_STAMMDATENUPDATE_IN_PROGRESS;
				eCanUpdate = eStammdatenSyncServiceCanUpdateResult.eUpdateInProgress;
			}
		
			return eCanUpdate;
		}

		/// <summary>
		/// Cleanup
		/// </summary>
		/// <param name="sErrorText"></param>
		/// <returns></returns>
		public virtual bool CleanUp(ref string sErrorText)
		{
			int enteriesAffectedCount = 0;

			string sqlCommand = SqlStatementsStammdaten.ResetStammdatenUpdateSqlCommand();
			CDbHelper.ExecuteNonQuery(m_cdbObjectFactory, sqlCommand, ref enteriesAffectedCount);

			if (enteriesAffectedCount == 0)
			{
				sErrorText = Resources.IDS_STAMMDATENUPDATE_RESET_ERROR;
			}
			// Every row is reset, but only exactly one affected row counts as success. Zero rows
			// also sets the error text, while more than one row returns false without any text.
			return enteriesAffectedCount == 1;
		}

		/// <summary>
		/// Can cancel Update -> only if last synchronisation is not older than 7 days
		/// </summary>
		/// <returns></returns>
		public bool CanCancelSynchronization()
		{
			int? nResult = 0;

			string sqlCommand = SqlStatementsStammdaten.GetCanCancelUpdateProcessSqlCommand();
			CDbHelper.ExecuteScalar(m_cdbObjectFactory, sqlCommand, ref nResult);

			// The query yields 1 while the newest last_update is at most 7 days old, and 0
			// otherwise.
			return nResult.Value == 1;
		}
		#endregion
		#region Protected Methods

		/// <summary>
		/// query MdsSynchronisations
		/// </summary>
		/// <returns></returns>
		protected List<MdsSynchronisation> GetAllMdsSynchronisationList()
		{
			string sqlCommand = SqlStatementsStammdaten.GetAllMdsSynchronisationListSelectCommand();
			// Each row of mds_synchronisation is mapped to a MdsSynchronisation entity.
			return CEntityHelpers.ReadTypedEntityList<MdsSynchronisation>(m_cdbObjectFactory, sqlCommand);
		}
		#endregion
	}
}
