/*
 * Declares master data synchronization: callers can ask whether an update may run, take a lock for
 * it, run it, ask whether it can be cancelled and clean up. Each ref string parameter lets the
 * method hand back error text.
 */
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using Ionic.Zip;
using SOSTAT.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Interfaces;
using System.Net.Http;
using System.Xml.Serialization;

namespace SOSTAT.Services.Stammdaten
{
    public interface IStammdatenSyncService {
        bool SynchronizeStammdaten(ref string sErrorText);
        eStammdatenSyncServiceCanUpdateResult CanSynchronizeStammdaten(ref string sErrorText);
        eStammdatenSyncServiceCanUpdateResult GetSynchronizationLock(ref string sErrorText);
        bool CanCancelSynchronization();
        bool CleanUp(ref string sErrorText);
    }

    public enum eStammdatenSyncServiceCanUpdateResult
    {
        /// <summary>
        /// eCanUpdate is 0, so it is also the default value of this enum.
        /// </summary>
        eCanUpdate = 0,
        eUpdateInProgress = 1,
        eUpdateInProgressQuestion = 2,
        NoUpdatePossible = 3
    }
}
