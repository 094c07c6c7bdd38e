/*
 * Declares two ways of running the central plausibility checks, with enums for step type, step
 * state, result and special check numbers. The asynchronous strategy keys each stage by a message
 * id: CreateEnvelope, PrepareData, SendData, which returns a receipt, then WaitingForResponse and
 * ProcessResponse. The synchronous strategy chains through its signatures: PrepareSoapRequest
 * returns the string that SendSoapRequest takes, and its response model goes to
 * ProcessSoapResponse. Each strategy exposes ExecutePlausis, LastErrorMessage, InfoMessage and
 * Steps.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Services.Description;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services.PlausexCentral
{
    public enum SedexStepTyp
    {
        SYNCHRON = 1,
        ASYNCHRON = 2,
        EXPORT = 3
    }

    /// <summary>
    /// TECHNISCHER_FEHLER_MIN and TECHNISCHER_FEHLER_MAX bound a range of numbers (3000 to 3999)
    /// rather than naming single checks.
    /// </summary>
    public enum SpecialPlausiNr {
        LIEFERUNG_ABGELEHNT = 2000,
        TECHNISCHER_FEHLER_MIN = 3000,
        TECHNISCHER_FEHLER_MAX = 3999,
        DOSSIERS_VERMISST = 100000,
    }

    /// <summary>
    /// The values run from 1 to 7 with no zero member, so default(ProcessSteps) matches no named
    /// step.
    /// </summary>
    public enum ProcessSteps
    {
        WAITING_FOR_NEXT = 1,
        PREPARE_DATA = 2,
        SEND_DATA = 3,
        WAITING_FOR_REPLY = 4,
        PROCESS_RESPONSE = 5,
        PROCESS_SUCCEEDED = 6,
        PROCESS_FAILED = 7
    }

    /// <summary>
    /// NONE is 0 and therefore the default of an unset eResult.
    /// </summary>
    public enum eResult
    {
        NONE = 0,
        SUCCESS = 1,
        FAILED = 2,
        DIALOG_CANCELLED = 3
    }

    public interface IPlausexCentralAsynchronStrategy
    {
        envelopeType CreateEnvelope(string sMessageId, int nMessageType, string sSenderId, string sRecpipientId);
        bool PrepareData(List<ShDossierEx> dossiers, string sMessageId, bool bIsProd, bool bIsVollLieferung);
        receiptType SendData(string sMessageId);
        /// <summary>
        /// boardStatus is an out parameter, so it is always assigned for the caller alongside the
        /// bool result.
        /// </summary>
        bool ProcessResponse(string sMessageId, System.Action received, bool bSendTimeOut, int nPollingInterval, BoardRepository.BoardArt boardArt, out BoardRepository.BoardStatus boardStatus);
        Task<eResult> ExecutePlausis(List<ShDossierEx> dossiers);
        Task<OpResult> Export(int nErhebungsjahr, int nInstitutionId);
        void WaitingForResponse(string sMessageId, int nPollingInterval, bool bTimeout);
        void ImportInboxFiles();
        void SaveTransportHistoryEntry(int nStatusCode, string sStatusInfo, string sProcessId, string sMessageId);
        string LastErrorMessage { get; set; }
        string InfoMessage { get; set; }
        int Steps { get; }
        void StopTimers();
    }

    public interface IPlausexCentralSynchronStrategy
    {
        string PrepareSoapRequest(List<ShDossierEx> dossiers, string sMessageId);
        CheckDataResponseModel SendSoapRequest(string sSoapRequest);
        bool ProcessSoapResponse(CheckDataResponseModel response);
        bool DeletePlausis(List<ShDossierEx> dossiers);
        Task<eResult> ExecutePlausis(List<ShDossierEx> dossiers);
        void SaveTransportHistoryEntry(int nStatusCode, string sStatusInfo, string sProcessId, string sMessageId);
        string LastErrorMessage { get; set; }
        string InfoMessage { get; set; }
        int Steps { get; }
    }

    public interface IPlausexCentralSynchronTest
    {
        string ErrorMessage { get; set; }
        Task TestRequest(string sBaseUrl);
    }
}
