using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using Ionic.Zip;
using SOSTAT.CORE.Dossier.AnnualData.Csv;
using SOSTAT.CORE.Dossier.Jura.Cockpit;
using SOSTAT.CORE.Dossier.Jura.GZD;
#if DEBUG 
#else
using SOSTAT.Diagnostics;
#endif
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
        eCanUpdate = 0,
        eUpdateInProgress = 1,
        eUpdateInProgressQuestion = 2,
        NoUpdatePossible = 3
    }
}
