/*
 * Uploads a list of dossiers to a central plausibility service on a background thread and retries
 * when a request times out. OnDoWork asks the injected strategy to build the request and send it,
 * then records the transport status, adds a board entry and lets the strategy process the reply.
 * e.Result ends true only after all of these steps succeed. The strategy also supplies the step
 * count and the last error and info texts, and SedexSettings supplies the retry limit, retry delay
 * and message id prefix. Progress texts come from the step description dictionary: keys 2, 3, 5
 * and 6 are read on every attempt and key 1 on retries.
 */
using System;
using System.Collections.Generic;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using Concevis.Diagnostics;
using SOSTAT.Services.Repository;
using System.Threading.Tasks;
using SOSTAT.Services.Interfaces;
using System.ComponentModel;
using System.Xml.Schema;
using System.Net;

namespace SOSTAT.Services.PlausexCentral
{
    public class PlausexCentralSynchronWorker : BaseBackgroundWorker
    {
        private IPlausexCentralSynchronStrategy m_serviceStrategy;
        private List<ShDossierEx> m_dossiers;
        private CDbObjectFactory m_dbObjectFactory;
        private string m_sSostatVersion;
        private int m_nSpracheId;
        private SedexSettings m_sedexSettings;

        /// <summary>
        /// Only stores its arguments; no request is built until the worker runs.
        /// </summary>
        public PlausexCentralSynchronWorker(int nSpracheId, CDbObjectFactory dbObjectFactory, string sSostatVersion,
            SedexSettings sedexSettings, IPlausexCentralSynchronStrategy serviceStrategy,
            Dictionary<int, string> dicStepDescription, List<ShDossierEx> dossiers)
        {
            // Progress and cancellation are switched on because OnDoWork reports each step and
            // checks CancellationPending at the start of every attempt.
            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;
            this.m_serviceStrategy = serviceStrategy;
            this.m_dossiers = dossiers;
            this.m_sSostatVersion = sSostatVersion;
            this.m_sedexSettings = sedexSettings;
            this.m_dbObjectFactory = dbObjectFactory;
            this.StepDescription = dicStepDescription;
            this.m_nSpracheId = nSpracheId;
        }

        public IPlausexCentralSynchronStrategy Strategy
        {
            get { return this.m_serviceStrategy; }
        }

        /// <summary>
        /// The step total comes from the strategy and is the denominator in every progress text, so
        /// step 3 of 5 shows "(3/5).".
        /// </summary>
        public override int Steps
        {
            get { return this.m_serviceStrategy.Steps; }
        }

        #region Methods

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Counts timed-out attempts; only a WebException with Timeout status raises it, and
            // every other outcome ends the method.
            int nAttempts = 0;
            // Takes the export id of the first attempt and keeps it across retries, so each
            // history entry links back to that id while sExportId changes per attempt.
            string sExportIdStatus = string.Empty;
            string sExportId = string.Empty;

            // Appends the step position to a description: "Sending" at step 3 with 5 steps gives
            // "Sending (3/5).".
            Func<string, int, string> progressDescription = (sDescription, nStep) =>
            {
                return sDescription + String.Format(" ({0}/{1}).", nStep, this.m_serviceStrategy.Steps);
            };

            Func<int, string, string> getStatusErrorMessage = (nStatusCode, sStatusText) =>
            {
                var sErrorText = SedexRepository.GetTransportErrorText(nStatusCode, this.m_nSpracheId, this.m_dbObjectFactory);
                // Falls back to the service's own status text when no stored text exists for the
                // code in the chosen language; code 500 with no stored text and status text
                // "Error" gives "500: Error".
                sErrorText = String.Format("{0}: {1}", nStatusCode.ToString(), sErrorText.Equals(string.Empty) ? sStatusText : sErrorText);
                return sErrorText;
            };

            try
            {
                // With RetryLimit 2, the first timeout sets nAttempts to 1 and the worker waits 30
                // seconds before the next attempt; the second timeout sets it to 2, which meets
                // the limit check below and ends with the retry limit message. RetryLimit
                // therefore counts total attempts, and a limit of 0 still allows one.
                while (nAttempts <= this.m_sedexSettings.Common.RetryLimit)
                {
                    // Check to if cancel signal has been sent.
                    if (this.CancellationPending)
                    {
                        // Cancel signal has been sent, so set Cancel property of e to true and return.
                        e.Cancel = true;
                        // Cancellation is seen only here, between attempts; a running request or
                        // delay is not interrupted.
                        return;
                    }

                    // Output polling status until time is elapsed.
                    if (nAttempts == 1)
                    {
                        // First retry.
                        this.ReportProgress(1, this.StepDescription[1] + " (" + DateTime.Now.AddSeconds(30).ToShortTimeString() + ")");
                        // The first retry always waits a fixed 30 seconds, and the progress text
                        // shows the time that wait ends.
                        Task.Delay(30000).Wait();   // in milliseconds
                    }
                    else if (nAttempts > 1)
                    {
                        // Second retry.
                        this.ReportProgress(1, this.StepDescription[1] + " (" + DateTime.Now.AddMinutes(this.m_sedexSettings.Common.RetryDelay).ToShortTimeString() + ")");
                        // Later retries wait RetryDelay minutes; RetryDelay 2 blocks the thread
                        // for 120000 ms.
                        Task.Delay(this.m_sedexSettings.Common.RetryDelay * 60000).Wait();   // in milliseconds
                    }

                    this.ReportProgress(2, progressDescription(this.StepDescription[2], 2));

                    // Create SEDEX exportId to be used throughout the process.
                    sExportId = this.m_sedexSettings.Common.MessageIdPrefix + "x" + DateTime.Now.ToString("ddMMyyyyHHmmss");
                    // Each attempt gets a new id built from the prefix, an "x" and the current
                    // time to the second, and the caller can read it through MessageId.
                    this.MessageId = sExportId;

                    // set if nothing is already retrieved
                    if (string.IsNullOrEmpty(sExportIdStatus))
                    {
                        sExportIdStatus = sExportId;
                    }


                    try
                    {
                        // Convert dossiers to XML string (Plausex request).
                        var xmlSoapContent = this.m_serviceStrategy.PrepareSoapRequest(this.m_dossiers, sExportId);

                        // Send the dossiers to Plausex Central.
                        this.ReportProgress(3, progressDescription(this.StepDescription[3], 3));
                        // A timeout here is the only failure that leads to another attempt; see
                        // the catch clauses below.
                        var responseModel = this.m_serviceStrategy.SendSoapRequest(xmlSoapContent);
                        Task.Delay(500);

                        // Save SEDEX transport status into SOSTAT database.
                        this.ReportProgress(4, progressDescription(this.StepDescription[5], 4));
                        // The history entry is written before the status is checked, so failed
                        // transports are recorded too, under both the first and the current export
                        // id.
                        this.m_serviceStrategy.SaveTransportHistoryEntry(responseModel.Status.StatusCode, responseModel.Status.StatusText, sExportIdStatus, sExportId);

                        // Codes 200 and 1000 are the only accepted statuses, and the error text
                        // for any other code is built by getStatusErrorMessage.
                        if (responseModel.Status.StatusCode != 200 && responseModel.Status.StatusCode != 1000)
                        {
                            // The transport may be successful. But Plausex reports a logical error.
                            // There is no need to retry for all these cases, because such errors are not transient.
                            this.ErrorMessage = getStatusErrorMessage(responseModel.Status.StatusCode, responseModel.Status.StatusText);
                            e.Result = false;
                            // we should return (no need for more steps):
                            return;
                        }

                        // Overall Status info.
                        if (responseModel.Status.Success == "false")
                        {
                            // Even an accepted code fails here when the Success flag is the string
                            // "false"; the comparison is case-sensitive, so any other text passes.
                            this.ErrorMessage = getStatusErrorMessage(responseModel.Status.StatusCode, responseModel.Status.StatusText);
                            e.Result = false;
                            // we should return (no need for more steps):
                            return;
                        }

                        // Add Board entry for SEDEX exportId.
                        var boardRepository = new BoardRepository(m_dbObjectFactory);

                        // One timestamp serves as both the survey period and the export time, so
                        // the two fields of the board entry match.
                        var erhebungsdatum = DateTime.Now;

                        // The board entry is inserted before the reply is processed, so it remains
                        // even when ProcessSoapResponse fails below.
                        boardRepository.InsertBoard(new SOSTAT.Entities.Model.Board()
                        {
                            ExportId = sExportId,
                            Dateiname = String.Empty,
                            Erhebungsperiode = erhebungsdatum,
                            ExportDateTime = erhebungsdatum,
                            PlausiVersion = DateTime.Now.Year.ToString(),
                            BoardArtId = 1
                        });

                        // The strategy reports failure through its return value and puts the
                        // reason in LastErrorMessage, which becomes this worker's error text.
                        if (!this.m_serviceStrategy.ProcessSoapResponse(responseModel))
                        {
                            var sError = this.m_serviceStrategy.LastErrorMessage;

                            e.Result = false;
                            this.ErrorMessage = sError;
                            return;
                        }

                        // Feedback plausibility check for the applied dossiers. (BoardItem)
                        this.InfoMessage = this.m_serviceStrategy.InfoMessage;

                        this.ReportProgress(5, progressDescription(this.StepDescription[6], 5));
                        Task.Delay(1000);   // in milliseconds

                        // Successfully uploaded to the Plausex Central.
                        e.Result = true;
                        // Returning here skips the retry-limit check and base.OnDoWork.
                        return;
                    }
                    catch (WebException ex)
                        when (ex.Status == WebExceptionStatus.Timeout)
                    {
                        // This WebException was caused by hitting the timeout limit.
                        nAttempts++;
                    }
                    catch (WebException ex)
                        when (ex.Status != WebExceptionStatus.Timeout)
                    {
                        // Some other WebException than a timeout occured. So quit this process and return to main application.
                        e.Result = false;
                        // Web errors other than a timeout end the work without a retry, and the
                        // exception text becomes the error.
                        this.ErrorMessage = ex.Message;
                        return;
                    }
                    catch (SoapFaultHandler.SedexWebProxyFaultException ex)
                    {
                        // A fault reported by the proxy also ends the work without a retry.
                        e.Result = false;
                        this.ErrorMessage = ex.Message;
                        return;
                    }
                    catch (XmlSchemaValidationException)
                    {
                        e.Result = false;
                        // Validation failures take their text from the strategy's LastErrorMessage
                        // and not from the exception, which is discarded.
                        this.ErrorMessage = this.m_serviceStrategy.LastErrorMessage;
                        return;
                    }

                    // Generate the error messages for the retry limit...
                    if (nAttempts >= this.m_sedexSettings.Common.RetryLimit)
                    {
                        // Reached only after a timeout has raised nAttempts to the limit.
                        this.ErrorMessage = this.ErrorMessage = SOSTAT.Services.Properties.Resources.IDS_SEDEX_RETRY_LIMIT_REACHED;
                        e.Result = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception, including a missing step description key, ends with false
                // and is traced; ErrorMessage is not set here, so it keeps whatever it held
                // before.
                e.Result = false;
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
                return;
            }

            // Runs only if the loop ends without one of the returns above.
            base.OnDoWork(e);
        }

        #endregion
    }
}
