/*
 * Sends dossiers for a central plausibility check and stores the plausis and board status that
 * come back. The synchronous path posts a SOAP request to a web service. The asynchronous path
 * works through sedex outbox, receipt and inbox folders. Both paths build a CheckDataRequestModel
 * from the dossiers, fill its info block and validate the dossier XML against a schema in the
 * PlausexCentral subfolder of the application base directory. ExecutePlausis and Export check
 * required dossier fields first, then pass this service to a worker shown in a progress dialog.
 * The asynchronous steps block on threading timers that poll for a receipt or a matching inbox
 * envelope, sharing message id, start time and found file through instance fields, and every
 * response ends in SavePlausis, which updates the board and its plausis in one transaction.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using Concevis.Windows.Forms.Db;
using Ionic.Zip;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.Repository;
using SOSTAT.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Entities.Model.Sedex;
using SOSTAT.Services.Extensions;
using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SOSTAT.Services.PlausexCentral
{
    /// <summary>
    /// Implements both strategy interfaces. Steps, ExecutePlausis and SaveTransportHistoryEntry are
    /// implemented explicitly per interface, while the public step methods serve both. The polling
    /// state lives in instance fields that each SendData or ProcessResponse call overwrites.
    /// </summary>
    public class PlausexCentralService : IPlausexCentralSynchronStrategy, IPlausexCentralAsynchronStrategy
    {
        /// <summary>
        /// XML namespaces for the SOAP service, the checkData request and response, the dossier
        /// export and the eCH-0090 sedex envelope. Elements are located through them.
        /// </summary>
        private XNamespace m_nsSHSWS = "http://xmlns.sasta.ch/shsws";
        private XNamespace m_nsCheckData = "http://xmlns.sasta.ch/checkdata/16";
        private XNamespace m_nsDossiers = "http://xmlns.sasta.ch/dossiers/15";
        private XNamespace m_nsSedexEnvelope = "http://www.ech.ch/xmlns/eCH-0090/1";
        /// <summary>
        /// SOAP 1.1 envelope template with an empty header and an empty checkDataRequest element in
        /// the checkData namespace. PrepareSoapRequest parses it and fills that element.
        /// </summary>
        private const string c_sSoapCall = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n                            <s:Header>\r\n" +
                                           "                            </s:Header>\r\n                            <s:Body>\r\n                                    <checkDataRequest" +
                                           " xmlns = \"http://xmlns.sasta.ch/checkdata/16\"/>\r\n                            </s:Body>\r\n                            </s:Envelope>";
        /// <summary>
        /// Schema file names, resolved under the PlausexCentral subfolder of the base directory.
        /// The dossier schema checks outgoing dossier XML, and the envelope schema checks inbox
        /// envelopes in ProcessResponse.
        /// </summary>
        private const string m_sSchemaUriDossier = "dossiers-15-7-16.xsd";
        private const string m_sSchemUriSedexEnvelope = "eCH-0090-1-0.xsd";
        
        private int m_nSpracheId;
        private CDbObjectFactory m_dbObjectFactory;
        private string m_sSostatVersion;

        //Timer properties for Receipt and Inbox polling
        private System.Timers.Timer m_timerReceipt;
        /// <summary>
        /// Full path of the receipt file that SendData expects for the current message id. SendData
        /// reads and deletes it after polling ends.
        /// </summary>
        private string m_sReceiptMessageFile;
        /// <summary>
        /// Set by CheckReceipt on the timer thread when the limit passes. Read by SendData once the
        /// wait returns.
        /// </summary>
        private bool m_bReceiptTimeOut;

        /// <summary>
        /// Path of the inbox envelope that CheckInbox matched to the current message id.
        /// ProcessResponse validates, reads and deletes it.
        /// </summary>
        private string m_sInboxEnvelopeMessageFile;
        /// <summary>
        /// Message id the timer callbacks look for. PrepareData, SendData and ProcessResponse each
        /// overwrite it.
        /// </summary>
        private string m_sMessageId;
        /// <summary>
        /// When true, CheckInbox enforces the async response timeout. ProcessResponse copies its
        /// bSendTimeOut argument into it.
        /// </summary>
        private bool m_bStopTimer = true;

        private System.Timers.Timer m_timerInbox;
        /// <summary>
        /// Polling start time, set by SendData and ProcessResponse. CheckReceipt and CheckInbox
        /// both measure elapsed seconds from it.
        /// </summary>
        private DateTime m_dtInboxPollingStartAt;
        /// <summary>
        /// Set by CheckInbox when the timeout passes, but only while m_bStopTimer is true.
        /// </summary>
        private bool m_bInboxResponseTimeOut;

        /// <summary>
        /// Values returned by the Steps property of the synchronous and the asynchronous interface,
        /// respectively.
        /// </summary>
        private int m_stepsSynchron = 5;
        private int m_stepsAsynchron = 6;

        /// <summary>
        /// Makes CheckReceipt use ResponseTimeoutTest instead of ResponseTimeout as its limit.
        /// </summary>
        private bool m_bTest;

        private SedexSettings m_sedexSettings;

        /// <summary>
        /// Stores the language id, which feeds the request model and the feedback language. Also
        /// stores the database factory, the version string written into FFSVersion, and the sedex
        /// settings that supply URLs, folders, ids and timeouts.
        /// </summary>
        public PlausexCentralService(int nSpracheId, CDbObjectFactory dbObjectFactory, string sSostatVersion, SedexSettings sedexSettings, bool bTest = false)
        {
            m_nSpracheId = nSpracheId;
            m_dbObjectFactory = dbObjectFactory;
            m_sSostatVersion = sSostatVersion;
            m_sedexSettings = sedexSettings;
            m_bTest = bTest;
        }

        /// <summary>
        /// Set by failing steps and by CanTransfer. Callers show it after a false return or a
        /// caught exception.
        /// </summary>
        public string LastErrorMessage { get; set; }

        /// <summary>
        /// Set by SavePlausis only when plausis numbered 3000 to 3999 come back. It holds two
        /// resource header lines, a blank line and one detail line per such plausi.
        /// </summary>
        public string InfoMessage { get; set; }

        //*************************************************************************************************************
        //*** SYNCHRON
        //*************************************************************************************************************
        #region Synchron

        int IPlausexCentralSynchronStrategy.Steps
        {
            get { return m_stepsSynchron; }
        }

        


        /// <summary>
        /// Builds the synchronous SOAP body. From the dossier XML, the infos element goes first
        /// inside checkDataRequest and every dossier element is appended after it. Validation runs
        /// on the dossier document, not on the SOAP envelope. Schema errors go into
        /// LastErrorMessage and raise XmlSchemaValidationException, and an empty list raises an
        /// Exception with a resource text.
        /// </summary>
        public string PrepareSoapRequest(List<ShDossierEx> dossiers, string sMessageId)
        {
            if (dossiers.Count() > 0)
            {
                CheckDataRequestModel requestModel = CreateDataRequestModel(dossiers);
                // Synchronous requests always go out with IstProd and VollLieferung set to
                // "false".
                SetRequestModelInfo(requestModel, sMessageId, dossiers, false, false);
                XDocument xmlDocument = XDocument.Parse(requestModel.CreateDossierXml());
                XDocument soapRequest = XDocument.Parse(c_sSoapCall);
                // LINQ to XML attaches a copy when the added element already has a parent, so
                // xmlDocument stays whole for the validation below.
                soapRequest.Root.Descendants(m_nsCheckData + "checkDataRequest").FirstOrDefault().AddFirst((xmlDocument.Root.Element(m_nsDossiers + "infos")));
                soapRequest.Root.Descendants(m_nsCheckData + "checkDataRequest").FirstOrDefault().Add(xmlDocument.Root.Descendants(m_nsDossiers + "dossier"));

                StringBuilder errors = new StringBuilder();
                // The schema path appends the subfolder to BaseDirectory by string concatenation
                // and then combines the file name with that folder.
                if (!xmlDocument.ValidateWithErrors(m_nsDossiers.ToString(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "\\PlausexCentral", m_sSchemaUriDossier), errors))
                {
                    LastErrorMessage = errors.ToString();
                    throw new System.Xml.Schema.XmlSchemaValidationException();
                }


                return soapRequest.ToString();
            }
            else
            {
                // An empty list never reaches SetRequestModelInfo, which reads the first dossier.
                throw new Exception(Resources.IDS_DOSSIER_COUNT_ZERO);
            }
        }


        /// <summary>
        /// Converts the dossiers into a request model through the model's own transfer method,
        /// using the language id and database factory.
        /// </summary>
        private CheckDataRequestModel CreateDataRequestModel (List<ShDossierEx> dossiers)
        {
            CheckDataRequestModel requestModel = new CheckDataRequestModel();
            requestModel.TransferToRequestModel(dossiers, m_nSpracheId, m_dbObjectFactory);

            return requestModel;
        }



        /// <summary>
        /// Fills the info block that precedes the dossiers. Callers must pass a non-empty list,
        /// because the survey year is taken from the first dossier.
        /// </summary>
        private void SetRequestModelInfo(CheckDataRequestModel requestModel, string sMessageId, List<ShDossierEx> dossiers, bool bIsProd, bool bVollLieferung)
        {
            // FFSId is a fixed value. FFSVersion carries the version string passed to the
            // constructor.
            requestModel.Infos.FFSInfos.FFSId = "25";
            requestModel.Infos.FFSInfos.FFSVersion = m_sSostatVersion;

            requestModel.Infos.ExpInfos.ExportId = sMessageId;
            requestModel.Infos.ExpInfos.SedexId = m_sedexSettings.Common.SenderId;
            // Only the first dossier decides the year. When its Jahr is null, the current year is
            // used.
            requestModel.Infos.ExpInfos.Erhebungsjahr = dossiers.FirstOrDefault().Jahr.HasValue ? dossiers.FirstOrDefault().Jahr.Value : DateTime.Now.Year;
            requestModel.Infos.ExpInfos.FeedbackSprache = m_nSpracheId.ToString();
            requestModel.Infos.ExpInfos.ExportDatum = DateTime.Now;
            // bool.ToString yields "True" or "False", which is lowered here to the "true" or
            // "false" form the XML expects.
            requestModel.Infos.ExpInfos.IstProd = bIsProd.ToString().ToLower();
            requestModel.Infos.ExpInfos.VollLieferung = bVollLieferung.ToString().ToLower();

            // Counts by Neubezuegerrecord, with 0 counted in TotalAnfangszustaende and 1 in
            // TotalStichtagzustaende. Five dossiers with three zeros and two ones give "3", "5"
            // and "2". Any other value is counted only in the total.
            requestModel.Infos.DossierInfos.TotalAnfangszustaende = dossiers.Where(d => d.Neubezuegerrecord == 0).Count().ToString();
            requestModel.Infos.DossierInfos.TotalDossiers = dossiers.Count().ToString();
            requestModel.Infos.DossierInfos.TotalStichtagzustaende = dossiers.Where(d => d.Neubezuegerrecord == 1).Count().ToString();
        }

        /// <summary>
        /// Posts the SOAP request and turns the answer into a CheckDataResponseModel. A malformed
        /// base URL, a response without checkDataResponse or a non-200 response comes back as a
        /// status with Success "false" instead of an exception. Transport errors and timeouts from
        /// HttpWebRequest propagate to the caller.
        /// </summary>
        public CheckDataResponseModel SendSoapRequest(string sSoapRequest)
        {
            CheckDataResponseModel responseModel = new CheckDataResponseModel();

            // A base URL that is not a well-formed URI yields status code 9000 and a formatted
            // resource text, and no request is made.
            if (!Uri.IsWellFormedUriString(m_sedexSettings.Sync.UrlBase.ToString(), UriKind.RelativeOrAbsolute))
            {
                responseModel.Status = new WebServiceStatus();
                responseModel.Status.StatusCode = 9000;
                responseModel.Status.StatusText = string.Format(Properties.Resources.IDS_INVALID_SEDEX_SYNC_URLBASE, m_sedexSettings.Sync.UrlBase.ToString());
                responseModel.Status.Success = "false";

                return responseModel;
            }

            // The endpoint is the base URL with "/SHSWebService" appended.
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(m_sedexSettings.Sync.UrlBase?.ToString() + "/SHSWebService");
            webRequest.Method = "POST";
            webRequest.Headers.Add("SOAPAction", "http://xmlns.sasta.ch/shsws/checkData");
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";
            // ResponseTimeout is in seconds and HttpWebRequest.Timeout takes milliseconds, so 30
            // becomes 30000.
            webRequest.Timeout = m_sedexSettings.Sync.ResponseTimeout * 1000;
            webRequest.KeepAlive = true;
            // Disposing the writer and the request stream completes the body before GetResponse
            // sends the request.
            using (Stream requestStream = webRequest.GetRequestStream())
                using (StreamWriter sw = new StreamWriter(requestStream))
                    sw.Write(sSoapRequest);
            // GetResponse raises a WebException for error status codes. The else branch therefore
            // sees only other non-200 answers, whose code and description are copied into the
            // status.
            using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                if (response.StatusCode == HttpStatusCode.OK)
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        // The root override lets XmlSerializer accept a checkDataResponse element
                        // in the checkData namespace as the root of CheckDataResponseModel.
                        XmlRootAttribute responseRoot = new XmlRootAttribute("checkDataResponse");
                        responseRoot.ElementName = "checkDataResponse";
                        responseRoot.Namespace = m_nsCheckData.ToString(); 
                        string result = sr.ReadToEnd();
                        
                        // The raw response text goes through the SOAP fault check before it is
                        // parsed as XML.
                        SoapFaultHandler.ThrowIfSoapFault(result);

                        XDocument xResult = XDocument.Parse(result);

                        // The element is searched at any depth under the SOAP root, so it is found
                        // inside the Body. When it is missing, the same 9000 status is returned
                        // with the unexpected-response text.
                        XElement xElement = xResult.Root.Descendants(m_nsCheckData + "checkDataResponse").FirstOrDefault();
                        if (xElement == null)
                        {
                            responseModel.Status = new WebServiceStatus();
                            responseModel.Status.StatusCode = 9000;
                            responseModel.Status.StatusText = Properties.Resources.IDS_PLAUSEX_CENTRAL_SYNCHRON_UNEXPECTED_RESPONSE;
                            responseModel.Status.Success = "false";

                            return responseModel;
                        }

                        XmlSerializer deserialize = new XmlSerializer(typeof(CheckDataResponseModel), responseRoot);
                        using (StringReader reader = new StringReader(xElement.ToString()))
                            responseModel = (CheckDataResponseModel)deserialize.Deserialize(reader);
                    }

                else
                {
                    responseModel.Status = new WebServiceStatus();
                    responseModel.Status.StatusCode = (int)response.StatusCode;
                    responseModel.Status.StatusText = response.StatusDescription;
                    responseModel.Status.Success = "false";
                }

            return responseModel;
        }


        /// <summary>
        /// Only status code 1000 leads to saving the returned plausis with BoardArt.Plausi. Any
        /// other code copies the status text into LastErrorMessage and returns false. A failed save
        /// also returns false, with a resource error text.
        /// </summary>
        public bool ProcessSoapResponse(CheckDataResponseModel responseModel)
        {
            if (responseModel.Status.StatusCode == 1000)
            {
                BoardRepository.BoardStatus boardStatus;
                if (!SavePlausis(responseModel.Plausis, 

                        BoardRepository.BoardArt.Plausi, out boardStatus))
                {
                    LastErrorMessage = Resources.IDS_PLAUSEX_PLAUSI_SPEICHERN_FEHLER;
                    return false;
                }
            }
            else
            {
                LastErrorMessage = responseModel.Status.StatusText;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Synchronous entry point. Dossiers missing a required field are rejected with a message
        /// box and FAILED. Otherwise their old plausis are cleared, the synchronous worker runs
        /// inside the progress dialog, and the dialog's result is returned. An exception is traced
        /// and turned into FAILED.
        /// </summary>
        async Task<eResult> IPlausexCentralSynchronStrategy.ExecutePlausis(List<ShDossierEx> dossiers)
        {

            eResult result = eResult.FAILED;

            if (CanTransfer(dossiers))
            {
                try
                {
                    // Earlier plausis of these dossiers are removed before the new check runs.
                    DeletePlausis(dossiers);

                    // The worker receives this service, the settings and the step labels for
                    // SedexStepTyp.SYNCHRON in the current language.
                    PlausexCentralSynchronWorker worker = new PlausexCentralSynchronWorker(m_nSpracheId,
                                                                             m_dbObjectFactory, m_sSostatVersion, m_sedexSettings,
                                                                             this, new SedexRepository(m_dbObjectFactory).GetSedexStepsLabels(m_nSpracheId, SedexStepTyp.SYNCHRON), dossiers);
                    PlausexCentralProgressDialog plausiDlg = new PlausexCentralProgressDialog(worker);
                    await plausiDlg.ShowDialogAsync();
                    result = plausiDlg.Result;
                }
                catch (System.Exception e)
                {
                    CTrace.TraceException(e.StackTrace, e.Message, string.Empty);
                    return eResult.FAILED;
                }
            }
            else
            {
                // LastErrorMessage holds the combined text that CanTransfer built.
                MessageBox.Show(LastErrorMessage,
                    Resources.IDS_PLAUSEX_CENTRAL_PLAUSIBLISIEREN, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            return result;
        }

        /// <summary>
        /// Deletes the stored plausis of each dossier by id and version inside one transaction. An
        /// empty list returns true without opening a connection. The first failing delete returns
        /// false before Commit, so disposing the transaction rolls back the deletes already made.
        /// </summary>
        public bool DeletePlausis(List<ShDossierEx> dossiers)
        {
            bool b = true;

            if (dossiers.Count == 0)
            {
                return b;
            }

            using (IDbConnection con = new SqlConnection(m_dbObjectFactory.ConnectionString))
            {
                con.Open();
                using (IDbTransaction sqlTransaction = con.BeginTransaction())
                {

                    IPlausexPlausisRepository repository = new PlausexPlausisRepository(m_dbObjectFactory);
                    foreach (var item in dossiers)
                    {
                        b = repository.DeletePlausis(sqlTransaction, item.ShDossierId, item.Version);
                        if (!b)
                        {
                            return b;
                        }
                    }


                    // Reaching this point means the loop finished, since a false result has
                    // already returned.
                    if (b)
                        sqlTransaction.Commit();

                }
            }

            return b;
        }



        /// <summary>
        /// Synchronous variant, which records the sync message type and an empty recipient id.
        /// </summary>
        void IPlausexCentralSynchronStrategy.SaveTransportHistoryEntry(int nStatusCode, string sStatusInfo, string sProcessId, string sMessageId)
        {
            SaveTransportHistoryEntry(nStatusCode, sStatusInfo, sProcessId, sMessageId, true);
        }

        #endregion // Synchron


        #region Asynchron

        int IPlausexCentralAsynchronStrategy.Steps
        {
            get { return m_stepsAsynchron; }
        }

        /// <summary>
        /// Prepares the dossiers XML data and writes it with its envelope to the outbox folder
        /// </summary>
        /// <param name="dossiers">Dossiers to be transfereed</param>
        /// <returns></returns>
        public bool PrepareData(List<ShDossierEx> dossiers, string sMessageId, bool bIsProd, bool bIsVollLieferung)
        {
            // Stores the shared message id and builds the request model with the given production
            // and full-delivery flags. It then validates the dossier XML, checks the outbox
            // folder, and writes the data file followed by the envelope file. Validation, folder
            // and write failures return false with LastErrorMessage set. An empty list returns
            // false without a message.
            bool bResult = true;
            m_sMessageId = sMessageId;

            if (dossiers.Count() == 0)
                return false;

            // Create the dossier model
            CheckDataRequestModel requestModel = CreateDataRequestModel(dossiers);
            SetRequestModelInfo(requestModel, sMessageId, dossiers, bIsProd, bIsVollLieferung);
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.Add(m_nsDossiers.ToString(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "\\PlausexCentral", m_sSchemaUriDossier));

            // Validate it
            XDocument xmlDocument = XDocument.Parse(requestModel.CreateDossierXml());
            // The saved data file declares UTF-8 and standalone "yes".
            xmlDocument.Declaration = new XDeclaration("1.0", "utf-8", "yes");
            
            StringBuilder errors = new StringBuilder();
            // Schema errors do not throw here. The callback runs once per error, sets bResult to
            // false and copies all text gathered so far into LastErrorMessage, so every error is
            // reported together. The final true argument adds schema info to the document.
            xmlDocument.Validate(schemaSet, (object o, ValidationEventArgs e) =>
            {
                XObject source = o as XObject;
                bool bFound = false;
                XElement parent = source?.Parent;
                var attributes = parent?.AllAttributes();
                XAttribute xdossiernummer = null;
                XAttribute xvergleichszustand = null;
                // Walks up from the failing node's parent through its ancestors until one has an
                // attribute whose local name contains "dossiernummer". The "b_neubezuegerrecord"
                // attribute is then read from that same element. If no ancestor has it, the loop
                // ends when parent becomes null and both values stay null.
                while (!bFound && attributes != null)
                {
                    xdossiernummer = attributes.Where(a => a.Name.LocalName.Contains("dossiernummer")).FirstOrDefault();
                    if (xdossiernummer != null)
                    {
                        bFound = true;
                        xvergleichszustand = attributes.Where(a => a.Name.LocalName.Contains("b_neubezuegerrecord")).FirstOrDefault();
                        continue;
                    }
                    else
                    {
                        parent = parent?.Parent;
                        attributes = parent?.AllAttributes();
                    }
                    
                }
                // Each error line holds the dossier number, the b_neubezuegerrecord value, the
                // grandparent->parent element names of the failing node, and the schema message.
                errors.AppendLine("Dossiernummer: " + xdossiernummer?.Value + " \tAnfangs-/Stichtagszustand: " + xvergleichszustand?.Value + " Ebene: " + source?.Parent?.Parent?.Name.LocalName + "->" + source?.Parent?.Name.LocalName + Environment.NewLine + e.Exception.Message + " " + Environment.NewLine);
                bResult = false;
                LastErrorMessage = errors.ToString();
            }, true);

            if (!bResult)
            {
                return bResult;
            }

           
            // An unset or non-existent outbox fails before any file is written.
            if (string.IsNullOrEmpty(m_sedexSettings.Async.Outbox))
            {
                LastErrorMessage = Resources.IDS_SEDEX_ASYNC_OUTBOX_DIR_EMPTY;
                bResult = false;
            }
            else
            {
                if (!Directory.Exists(m_sedexSettings.Async.Outbox))
                {
                    LastErrorMessage = Resources.IDS_SEDEX_ASYNC_OUTBOX_DIR_NOT_EXISTS;
                    bResult = false;
                }
            }

            if (!bResult)
            {
                return bResult;
            }

            string sFile = string.Empty;
            try
            {
                Extensions.EncodeDossierXml(xmlDocument);
                // Both file names come from resource format strings with the message id inserted.
                // The data file is saved before the envelope, so a failure while writing the
                // envelope leaves the data file in the outbox.
                sFile = Path.Combine(m_sedexSettings.Async.Outbox, string.Format(SOSTAT.Services.Properties.Resources.IDS_SEDEX_TEST_DATA_FILE_FMT, sMessageId));
                xmlDocument.Save(sFile);

                XmlSerializer serializer = new XmlSerializer(typeof(envelopeType));
                // The envelope carries the async message type, the common sender id and the async
                // recipient id.
                envelopeType envelope = CreateEnvelope(sMessageId, m_sedexSettings.Async.MessageType, m_sedexSettings.Common.SenderId, m_sedexSettings.Async.RecipientId);
                using (Stream stream = File.Create(Path.Combine(m_sedexSettings.Async.Outbox, string.Format(SOSTAT.Services.Properties.Resources.IDS_SEDEX_TEST_ENVELOPE_FILE_FMT, sMessageId))))
                {
                    serializer.Serialize(stream, envelope);
                }
            }
            catch (UnauthorizedAccessException)
            // You don't have permission to create (write) a file in that directory.
            {
                // The permission message names the directory part of the data file path.
                LastErrorMessage = string.Format(Resources.IDS_SEDEX_DIRECTORY_PERMISSION_DENIED_FMT, Resources.IDS_SEDEX_DIRECTORY_OUTPUT, Path.GetDirectoryName(sFile));
                bResult = false;
            }
            catch (Exception e)
            {
                LastErrorMessage = e.Message;
                bResult = false;
            }

            return bResult;
        }



        /// <summary>
        /// Waits for the sedex receipt of the given message and reads it
        /// </summary>
        /// <param name="sMessageId"></param>
        /// <returns></returns>
        public receiptType SendData(string sMessageId)
        {
            // Blocks the calling thread until CheckReceipt sees a receipt for the message id or
            // the limit passes. It then deserializes the expected receipt file and deletes it. A
            // timeout sets LastErrorMessage and throws SedexReceiptTimeoutException.
            receiptType receipt = null;

            m_sMessageId = sMessageId;

            m_bReceiptTimeOut = false;
            try
            {
                // Listing the receipt folder once makes a missing or inaccessible folder raise an
                // exception before polling starts.
                string[] sFiles = Directory.GetFiles(m_sedexSettings.Async.Receipt);
            }

            catch (Exception e)
            {
                throw e;
            }

            m_sReceiptMessageFile = Path.Combine(m_sedexSettings.Async.Receipt, string.Format(Resources.IDS_SEDEX_TEST_RECEIPT_FILE_FMT, sMessageId));
            // CheckReceipt measures elapsed time from this shared start field.
            m_dtInboxPollingStartAt = DateTime.Now;
            AutoResetEvent autoEvent = new AutoResetEvent(false);

            // The first check runs after 5 s and the next ones every 5 s on a pool thread. With a
            // 60 s limit, the timeout is signalled at about the twelfth check.
            System.Threading.Timer timer = new System.Threading.Timer(new TimerCallback(CheckReceipt), autoEvent, 5000, 5000);
            autoEvent.WaitOne();
            timer.Dispose();


            if (m_bReceiptTimeOut)
            {
                LastErrorMessage = Resources.IDS_SEDEX_RECEIPT_TIMEOUT;
                throw new SedexReceiptTimeoutException();
            }

            XmlSerializer serializer = new XmlSerializer(typeof(receiptType));
            using (FileStream stream = File.OpenRead(m_sReceiptMessageFile))
            {
                receipt = (receiptType)serializer.Deserialize(stream);
            }
            // The receipt is deleted once it has been read.
            File.Delete(Path.Combine(m_sedexSettings.Async.Receipt, m_sReceiptMessageFile));

            return receipt;
        }



        /// <summary>
        /// Waits for the inbox envelope that belongs to sMessageId, then validates it against the
        /// envelope schema and compares its referenceMessageId. After that it imports the matching
        /// data_ file as plausis for boardArt. Schema errors, a different reference id, a missing
        /// data file and a failed save each return false with LastErrorMessage set. boardStatus
        /// stays None unless SavePlausis sets it.
        /// </summary>
        public bool ProcessResponse(string sMessageId, Action Received, bool bSendTimeOut, int nPollingInterval, BoardRepository.BoardArt boardArt, out BoardRepository.BoardStatus boardStatus)
        {
            m_sMessageId = sMessageId;

            m_bInboxResponseTimeOut = false;
            // With bSendTimeOut false, CheckInbox never times out, so the wait lasts until an
            // envelope matches.
            m_bStopTimer = bSendTimeOut;
            m_dtInboxPollingStartAt = DateTime.Now;

            boardStatus = BoardRepository.BoardStatus.None;

            try
            {
                // Listing the inbox once makes a missing or inaccessible folder raise an exception
                // before polling starts.
                string[] sFiles = Directory.GetFiles(m_sedexSettings.Async.Inbox, "envl_*");
            }
            catch (Exception e)
            {
                throw e;
            }

            AutoResetEvent autoEvent = new AutoResetEvent(false);
            // nPollingInterval is in milliseconds and serves as both the first delay and the
            // period.
            System.Threading.Timer timer = new System.Threading.Timer(new TimerCallback(CheckInbox), autoEvent, nPollingInterval, nPollingInterval);
            autoEvent.WaitOne();
            timer.Dispose();

            // The timeout flag can only be true when bSendTimeOut was true, since CheckInbox
            // checks the limit only then.
            if (m_bInboxResponseTimeOut & bSendTimeOut)
            {
                LastErrorMessage = Resources.IDS_SEDEX_ENVELOPE_TIMEOUT;
                throw new SedexReceiptTimeoutException();
            }

            //Set thread terminationevent
            Received();

            StringBuilder errors = new StringBuilder();
            // The envelope file itself is validated through the ValidateWithErrors overload that
            // takes a file path. The empty XDocument only supplies the receiver.
            if (!new XDocument().ValidateWithErrors(m_sInboxEnvelopeMessageFile, m_nsSedexEnvelope.ToString(),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "\\PlausexCentral", m_sSchemUriSedexEnvelope), errors))
            {
                LastErrorMessage = errors.ToString();
                boardStatus = BoardRepository.BoardStatus.None;
                return false;
            }

            envelopeType eEnvelope;
            XmlSerializer serializer = new XmlSerializer(typeof(envelopeType));
            using (FileStream  stream = File.OpenRead(m_sInboxEnvelopeMessageFile))
            {
                eEnvelope = (envelopeType)serializer.Deserialize(stream);
            }

            // Equals throws a NullReferenceException when the envelope has no referenceMessageId.
            if (eEnvelope.referenceMessageId.Equals(sMessageId))
            {
                string[] sFiles = Directory.GetFiles(m_sedexSettings.Async.Inbox);
                // The data file path is derived by replacing "envl_" with "data_" anywhere in the
                // full path, so inbox\envl_x.xml becomes inbox\data_x.xml.
                string sXmlResponseFile = m_sInboxEnvelopeMessageFile.Replace("envl_", "data_");
                if (sFiles.Any(x => Path.GetFileName(x) == Path.GetFileName(sXmlResponseFile)))
                {
                    // The root override lets ResponsePlausis deserialize from a plausis element in
                    // the plausis namespace.
                    XmlRootAttribute xmlFileRoot = new XmlRootAttribute("plausis");
                    xmlFileRoot.Namespace = "http://xmlns.sasta.ch/plausis/15";
                    xmlFileRoot.ElementName = "plausis";
                    serializer = new XmlSerializer(typeof(ResponsePlausis), xmlFileRoot);
                    ResponsePlausis result;
                    using (FileStream stream = File.OpenRead(sXmlResponseFile))
                    {
                        result = (ResponsePlausis)serializer.Deserialize(stream);
                    }
                    if (result!=null)
                    {
                        // The data file name is stored on the board before the board is saved.
                        result.Board.DataFilename = Path.GetFileName(sXmlResponseFile);
                        if (!SavePlausis(result, boardArt, out boardStatus))
                        {
                            LastErrorMessage = Resources.IDS_PLAUSEX_PLAUSI_SPEICHERN_FEHLER;
                            return false;
                        }
                        
                    }

                    //Clean up inner envelope and response file
                    File.Delete(Path.Combine(m_sedexSettings.Async.Inbox, m_sInboxEnvelopeMessageFile));
                    // Both files are also deleted when deserialization returned null. The error
                    // returns above leave them in the inbox.
                    File.Delete(Path.Combine(m_sedexSettings.Async.Inbox, sXmlResponseFile));
                }
                else
                {
                    LastErrorMessage = string.Format(Resources.IDS_SEDEX_ASYNC_INBOX_DATA_FILE_NOT_FOUND, Path.GetFileName(sXmlResponseFile));
                    return false;
                }
            }
            else
            {
                LastErrorMessage = string.Format(Resources.IDS_SEDEX_INVALID_REFERENCE_MESSAGE_ID, sMessageId);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Asynchronous counterpart of the synchronous ExecutePlausis. It performs the same field
        /// check and plausi cleanup, but runs the asynchronous worker with the
        /// SedexStepTyp.ASYNCHRON labels.
        /// </summary>
        async Task<eResult> IPlausexCentralAsynchronStrategy.ExecutePlausis(List<ShDossierEx> dossiers)
        {

            eResult result = eResult.FAILED;

            if (CanTransfer(dossiers))
            {
                try
                {
                    DeletePlausis(dossiers);

                    PlausexCentralAsynchronWorker worker = new PlausexCentralAsynchronWorker(m_nSpracheId,
                                                                             m_dbObjectFactory, m_sSostatVersion, m_sedexSettings,
                                                                             this, new SedexRepository(m_dbObjectFactory).GetSedexStepsLabels(m_nSpracheId, SedexStepTyp.ASYNCHRON), dossiers);
                    PlausexCentralProgressDialog plausiDlg = new PlausexCentralProgressDialog(worker);
                    await plausiDlg.ShowDialogAsync();
                    result = plausiDlg.Result;
                }
                catch (System.Exception e)
                {
                    CTrace.TraceException(e.StackTrace, e.Message, string.Empty);
                    return eResult.FAILED;
                }
            }
            else
            {
                MessageBox.Show(LastErrorMessage,
                    Resources.IDS_PLAUSEX_CENTRAL_PLAUSIBLISIEREN, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            return result;
        }


        /// <summary>
        /// Collects the dossiers from GetAnfangszustandDossiersForExport and
        /// GetStichtagDossiersForExport for the year and institution, then runs the export worker
        /// in a progress dialog captioned for the export. No dossiers, a CanTransfer rejection or a
        /// traced exception return FAILED with an empty MessageId. Otherwise the result is the
        /// dialog's result and the worker's message id.
        /// </summary>
        public async Task<OpResult> Export(int nErhebungsjahr, int nInstitutionId)
        {

            OpResult opResult = new OpResult();
            opResult.Result = eResult.FAILED;
            opResult.MessageId = string.Empty;

            List<ShDossierEx> dossiers = BoDossier.GetAnfangszustandDossiersForExport(nErhebungsjahr, nInstitutionId, m_dbObjectFactory);
            dossiers.AddRange(BoDossier.GetStichtagDossiersForExport(nErhebungsjahr, nInstitutionId, m_dbObjectFactory));

            if (dossiers.Count() == 0)
            {
                opResult.Result = eResult.FAILED;
                MessageBox.Show(Resources.IDS_SEDEX_EXPORT_ERROR_NO_DOSSIERS_FOUND,
                        Resources.IDS_SEDEX_EXPORT_DOSSIERS, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return opResult;
            }

            if (CanTransfer(dossiers))
            {
                try
                {
                    PlausexCentralExportAsynchronWorker worker = new PlausexCentralExportAsynchronWorker(m_nSpracheId, m_dbObjectFactory, m_sSostatVersion, m_sedexSettings, this, new SedexRepository(m_dbObjectFactory).GetSedexStepsLabels(m_nSpracheId, SedexStepTyp.EXPORT), dossiers, nErhebungsjahr, false);
                    PlausexCentralProgressDialog plausiDlg = new PlausexCentralProgressDialog(worker);
                    plausiDlg.Caption = Resources.IDS_SEDEX_EXPORT_DOSSIERS;
                    await plausiDlg.ShowDialogAsync();
                    opResult.Result = plausiDlg.Result;
                    opResult.MessageId = worker.MessageId;
                }
                catch (Exception e)
                {
                    CTrace.TraceException(e.StackTrace, e.Message, string.Empty);
                    opResult.Result = eResult.FAILED;
                    return opResult;
                }
            }
            else
            {
                MessageBox.Show(LastErrorMessage,
                    Resources.IDS_SEDEX_EXPORT_DOSSIERS, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            return opResult;

        }

        /// <summary>
        /// Starts a thread that waits without timeout for the inbox response of an export, saves it
        /// with BoardArt.Export and reports the outcome in message boxes. The method itself returns
        /// at once. As a background thread, it does not keep the process alive on exit.
        /// </summary>
        public void WaitingForResponse(string sMessageId, int nPollingInterval, bool bTimeout)
        {
            BoardRepository.BoardStatus boardStatus;

            // ProcessResponse requires a callback, and nothing needs to happen here when the
            // envelope arrives.
            Action actionReceived = () => {  };
            Thread responseThread = new Thread(() =>
            {
                if (!ProcessResponse(sMessageId, actionReceived, false, nPollingInterval, BoardRepository.BoardArt.Export, out boardStatus))
                {
                    MessageBox.Show(LastErrorMessage,
                                    Resources.IDS_SEDEX_EXPORT_DOSSIERS, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    // Only Erfolgreich and Abgelehnt produce a message. Other statuses end without
                    // one.
                    if (boardStatus == BoardRepository.BoardStatus.Erfolgreich)
                    {
                        MessageBox.Show(string.Format(SOSTAT.Services.Properties.Resources.IDS_PLAUSEX_CENTRAL_EXPORT_RESPONSE_SUCCEED, sMessageId),
                                    Resources.IDS_SEDEX_EXPORT_DOSSIERS, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else if (boardStatus == BoardRepository.BoardStatus.Abgelehnt)
                    {
                        MessageBox.Show(string.Format(SOSTAT.Services.Properties.Resources.IDS_PLAUSEX_CENTRAL_EXPORT_RESPONSE_REFUSED, sMessageId),
                                    Resources.IDS_SEDEX_EXPORT_DOSSIERS, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            });
            responseThread.IsBackground = true;
            responseThread.Start();
        }


        /// <summary>
        /// Stops whichever of the two System.Timers fields is set, and skips a null field.
        /// </summary>
        public void StopTimers()
        {
            if (m_timerInbox != null)
            {
                m_timerInbox.Stop();
            }

            if (m_timerReceipt != null)
            {
                m_timerReceipt.Stop();
            }
        }


        /// <summary>
        /// Asynchronous variant, which records the async message type and the async recipient id.
        /// </summary>
        void IPlausexCentralAsynchronStrategy.SaveTransportHistoryEntry(int nStatusCode, string sStatusInfo, string sProcessId, string sMessageId)
        {
            SaveTransportHistoryEntry(nStatusCode, sStatusInfo, sProcessId, sMessageId, false);
        }
        #endregion //Asynchron

        //*************************************************************************************************************
        //*** CHECKING METHODS
        //*************************************************************************************************************
        #region CheckingMethods

        private void CheckReceipt(Object stateInfo)
        {
            // Timer callback for SendData. Once the elapsed seconds reach the test or normal async
            // limit, it sets the timeout flag, sets LastErrorMessage and signals. Otherwise it
            // signals as soon as any receipt file name contains the message id. The cast
            // truncates, so 59.9 s counts as 59. With neither condition met, it returns and the
            // timer fires again.
            int nTestTimePassed = (int)(DateTime.Now - m_dtInboxPollingStartAt).TotalSeconds;
            AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;

            if (nTestTimePassed >= (m_bTest ? m_sedexSettings.Async.ResponseTimeoutTest : m_sedexSettings.Async.ResponseTimeout))
            {
                //Stop
                m_bReceiptTimeOut = true;
                LastErrorMessage = Resources.IDS_SEDEX_NO_RECEIPT_FOUND;
                autoEvent.Set();
                return;
            }

            if (Directory.GetFiles(m_sedexSettings.Async.Receipt).Any(x => Path.GetFileName(x).Contains(m_sMessageId)))
            {
                autoEvent.Set();
            }
            
        }

        /// <summary>
        /// Timer callback for ProcessResponse. When m_bStopTimer is set and ResponseTimeout seconds
        /// have passed, it sets the timeout flag and signals. Otherwise it scans the envl_* files,
        /// stores the first one that FindEnvelope matches to the message id, and signals. The test
        /// limit is not used here.
        /// </summary>
        private void CheckInbox(Object stateInfo)
        {
            AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;

            if (m_bStopTimer) 
            {
                if ((int)(DateTime.Now - m_dtInboxPollingStartAt).TotalSeconds >= m_sedexSettings.Async.ResponseTimeout)
                {
                    //Stop
                    m_bInboxResponseTimeOut = true;
                    autoEvent.Set();
                    return;
                }
            }

            string[] files = Directory.GetFiles(m_sedexSettings.Async.Inbox, "envl_*");

            foreach (var item in files)
            {
                if (Extensions.FindEnvelope(item, item, m_sMessageId))
                {
                    m_sInboxEnvelopeMessageFile = item;
                    autoEvent.Set();
                    return;
                }
            }


            return;
        }
        #endregion //Checking methods

        #region Helpers
        /// <summary>
        /// - Create plausis and save in datbase
        /// </summary>
        /// <param name="plausis"></param>
        /// <returns></returns>
        private bool SavePlausis(ResponsePlausis plausis, BoardRepository.BoardArt boardArt, out BoardRepository.BoardStatus boardStatus)
        {
            // Applies a response in one transaction. UpdateBoard stores the board and yields its
            // id and status, then old plausis of that board are deleted and the filtered new ones
            // saved, depending on that status. b carries the latest repository result. The
            // transaction commits only when b is true, and otherwise disposing it rolls back.
            bool b = false;
            Nullable<int> nBoardId = 0;
            List<Plausi> auftragsdatenFehlerhaf = null;
            using (IDbConnection con = new SqlConnection(m_dbObjectFactory.ConnectionString))
            {
                con.Open();
                using (IDbTransaction sqlTransaction = con.BeginTransaction())
                {
                    b = ((IBoardRepository)new BoardRepository(m_dbObjectFactory)).UpdateBoard(sqlTransaction, plausis, boardArt, out nBoardId, out boardStatus);
                    if (b)
                    {
                        if (plausis.Plausis?.Count() > 0)
                        {
                            // Plausis numbered 3000 to 3999 are set aside first, so "3120" is kept
                            // while "2999" and "4000" are not. int.Parse throws on a non-numeric
                            // PlausiNr.
                            auftragsdatenFehlerhaf = plausis.Plausis.Select(p => p).Where(p => int.Parse(p.PlausiNr) >= 3000 && int.Parse(p.PlausiNr) <= 3999).ToList<Plausi>();
                            // Only plausis with a non-blank ShFremdId are kept for saving. The
                            // set-aside list was built from the unfiltered array.
                            plausis.Plausis = plausis.Plausis.Where(p => !string.IsNullOrWhiteSpace(p.ShFremdId)).ToArray();
                        }
                        // Old plausis are cleared when the status is Erfolgreich or Abgelehnt, or
                        // when any 3000–3999 plausi came back. Because && binds tighter than ||,
                        // this reads A || B || (C && D).
                        if (boardStatus == BoardRepository.BoardStatus.Erfolgreich || boardStatus == BoardRepository.BoardStatus.Abgelehnt || auftragsdatenFehlerhaf!=null && auftragsdatenFehlerhaf.Count() > 0)
                        {
                            b = ((IPlausexPlausisRepository)new PlausexPlausisRepository(m_dbObjectFactory)).DeletePlausis(sqlTransaction, nBoardId.Value);
                        }

                        if (plausis != null)
                        { 
                            if (plausis.Plausis?.Count() > 0)
                            {
                                // An Abgelehnt board saves its plausis only when 3000–3999 plausis
                                // are present. Every other status saves them.
                                if (boardStatus != BoardRepository.BoardStatus.Abgelehnt || (auftragsdatenFehlerhaf != null && auftragsdatenFehlerhaf.Count() > 0)) //if status is not 'abgelehnt' save plausis
                                {
                                    b = ((IPlausexPlausisRepository)new PlausexPlausisRepository(m_dbObjectFactory)).SavePlausis(sqlTransaction, plausis, boardArt, nBoardId.Value);
                                }
                            }
                        }
                    }

                    if (b)
                        sqlTransaction.Commit();
                }

                con.Close();
            };

            // Built after the connection closes, and only when set-aside plausis exist. Otherwise
            // InfoMessage keeps its previous value.
            if (auftragsdatenFehlerhaf?.Count > 0)
            {
                InfoMessage = Resources.IDS_SEDEX_STATUS_MELDUNG_TECHNISCHE_FEHLER_1 + Environment.NewLine + Resources.IDS_SEDEX_STATUS_MELDUNG_TECHNISCHE_FEHLER_2 + Environment.NewLine +
                               Environment.NewLine + string.Join(Environment.NewLine, auftragsdatenFehlerhaf.GetPlausiDetailList());
            }

            return b;
        }

        /// <summary>
        /// Writes one transport history row stamped with the current time in both date fields. The
        /// time part of this format has no separators, unlike the envelope dates. bIsSychnron
        /// selects the sync or async message type and leaves the recipient empty for sync.
        /// </summary>
        public void SaveTransportHistoryEntry(int nStatusCode, string sStatusInfo, string sProcessId, string sMessageId, bool bIsSychnron)
        {
            string sNow = DateTime.Now.ToString("yyyy-MM-ddTHHmmss");
            ISedexRepository sedexRepository = new SedexRepository(m_dbObjectFactory);
            SedexTransportHistory sedexTransport = new SedexTransportHistory
            {
                MessageDate = sNow,
                EventDate = sNow,
                StatusCode = nStatusCode,
                StatusInfo = sStatusInfo,
                ProcessId = sProcessId,
                MessageId = sMessageId,
                MessageType = bIsSychnron?m_sedexSettings.Sync.MessageType:m_sedexSettings.Async.MessageType,
                SenderId = m_sedexSettings.Common.SenderId,
                RecpientId = bIsSychnron? string.Empty : m_sedexSettings.Async.RecipientId
            };

            sedexRepository.SaveTransportHistoryEntry(sedexTransport);
        }

        /// <summary>
        /// Builds an eCH-0090 envelope whose message and event date are both the current time with
        /// colon-separated time. messageClass is 0, version is "1.0" and loopback is empty.
        /// </summary>
        public envelopeType CreateEnvelope(string sMessageId, int nMessageType, string sSenderId, string sRecpipientId)
        {
            return new envelopeType { messageId = sMessageId, messageType = nMessageType, messageClass = 0, senderId = sSenderId,  recipientId = sRecpipientId, eventDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), messageDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), version = "1.0", loopback = null };
        }

        /// <summary>
        /// Handles every envl_* file left in the inbox. For an envelope with a reference id and an
        /// existing data_ counterpart, it looks up the board kind and status by that id. Only
        /// Export boards whose status is known and not Erfolgreich are imported. Each envelope and
        /// its data file are then deleted, whether imported, skipped or failed. An unset or missing
        /// inbox returns at once.
        /// </summary>
        public void ImportInboxFiles()
        {
            string sResponseFile = string.Empty;
            envelopeType responseEnvelope;
            BoardRepository.BoardStatus boardStatus = BoardRepository.BoardStatus.None;
            if (string.IsNullOrEmpty(m_sedexSettings.Async.Inbox) || !Directory.Exists(m_sedexSettings.Async.Inbox))
            {
                return;
            }
            string[] innerMsgbFiles = Directory.GetFiles(m_sedexSettings.Async.Inbox, "envl_*");
            // Snapshot taken before the loop, used to check that each data_ counterpart exists.
            string[] allFiles = Directory.GetFiles(m_sedexSettings.Async.Inbox);
            XmlSerializer serializer = new XmlSerializer(typeof(envelopeType));
            foreach (var item in innerMsgbFiles)
            {
                sResponseFile = item.Replace("envl_", "data_");
                // The stream is opened outside the try block, so an error while opening ends the
                // whole method with an exception.
                Stream stream = File.OpenRead(item);
                try
                {
                    responseEnvelope = (envelopeType)serializer.Deserialize(stream);
                    stream.Close();


                    if (!string.IsNullOrWhiteSpace(responseEnvelope.referenceMessageId))
                    {

                        if (allFiles.Any(x => Path.GetFileName(x) == Path.GetFileName(sResponseFile)))
                        {
                            IBoardRepository boardRepository  = new BoardRepository(m_dbObjectFactory);
                            Nullable<int> boardArt = boardRepository.GetBoardArt(responseEnvelope.referenceMessageId);
                            Nullable<int> boardStatusVal = boardRepository.GetBoardStatus(responseEnvelope.referenceMessageId);
                            if (boardArt.HasValue)
                            {
                                // Only export boards whose status is known and not Erfolgreich are
                                // imported.
                                if (boardArt == (int)BoardRepository.BoardArt.Export && boardStatusVal.HasValue)
                                {
                                    if (boardStatusVal != (int)BoardRepository.BoardStatus.Erfolgreich)
                                        ImportResponseFile(sResponseFile, responseEnvelope.referenceMessageId, (BoardRepository.BoardArt)boardArt.Value, ref boardStatus);
                                }
                            }

                        }
                    }

                }
                catch (Exception e)
                {
                    // Any failure while reading or importing is traced, and the loop still goes on
                    // to delete the files.
                    CTrace.TraceException(e);
                }
                finally
                {
                    if (stream != null)
                        stream.Dispose();
                }


                // Runs for every envelope, including skipped ones. File.Delete does not throw when
                // the data file is absent.
                File.Delete(Path.Combine(m_sedexSettings.Async.Inbox, item));
                File.Delete(Path.Combine(m_sedexSettings.Async.Inbox, sResponseFile));
            }

        }

        /// <summary>
        /// Reads the last outbox file name recorded in the database. If files matching it still lie
        /// in the outbox, it shows a dialog with a German and a French text. In each text, the
        /// placeholders for date, time, envelope path, data file name, sender id and outbox path
        /// are replaced. The name works as a search pattern, and the newest match by last write
        /// time is reported.
        /// </summary>
        public void CheckOutbox()
        {
            string lastOutboxFile = ((ISedexRepository)new SedexRepository(m_dbObjectFactory)).GetLastOutboxFile();
            if (!string.IsNullOrEmpty(lastOutboxFile) && Directory.GetFiles(m_sedexSettings.Async.Outbox, lastOutboxFile).Count() > 0)
            {
                FileInfo file = new DirectoryInfo(m_sedexSettings.Async.Outbox).GetFiles(lastOutboxFile).OrderByDescending(o =>
                              o.LastWriteTime).FirstOrDefault();
                ErrorDialog errorDlg = new ErrorDialog(true) { Caption = "Sedex Outbox Überprüfung", InfoLabel1 = "Statusmeldung", InfoLabel2 = " " };
                // The envelope path is derived by replacing "data_" with "envl_" in the data
                // file's full path.
                errorDlg.ErrorMessage = Resources.IDS_SEDEX_OUTBOX_CHECK_DE.Replace("[Datum]", file.LastWriteTime.ToShortDateString())
                                                                          .Replace("[Zeit]", file.LastWriteTime.ToShortTimeString())
                                                                          .Replace("[envelope]", file.FullName.Replace("data_", "envl_"))
                                                                          .Replace("[data]", file.Name)
                                                                          .Replace("[sedex-ID]", m_sedexSettings.Common.SenderId)
                                                                          .Replace("[Pfad zur Outbox]", m_sedexSettings.Async.Outbox) + Environment.NewLine + Environment.NewLine +
                                        Resources.IDS_SEDEX_OUTBOX_CHECK_FR.Replace("[Datum]", file.LastWriteTime.ToShortDateString())
                                                                          .Replace("[Zeit]", file.LastWriteTime.ToShortTimeString())
                                                                          .Replace("[envelope]", file.FullName.Replace("data_", "envl_"))
                                                                          .Replace("[data]", file.Name)
                                                                          .Replace("[sedex-ID]", m_sedexSettings.Common.SenderId)
                                                                          .Replace("[Pfad zur Outbox]", m_sedexSettings.Async.Outbox);

                errorDlg.ShowDialog();
            }
        }
        /// <summary>
        /// CanTransfer: Prüft, ob die Dossiers gesendet werden können 
        /// </summary>
        /// <param name="dossiers"></param>
        /// <returns></returns>
        private bool CanTransfer(List<ShDossierEx> dossiers)
        {
            // Requires ShLeistungsartId, GemeindeId and Jahr on every dossier. The first check
            // assigns LastErrorMessage and the other two append to it, so all failing checks
            // appear in one message on separate lines. An empty list passes.
            bool b = true;
            if (dossiers.Any(x => !x.ShLeistungsartId.HasValue))
            {
                LastErrorMessage = Resources.IDS_SEDEX_REQUIRED_LEISTUNGSART_ERROR + Environment.NewLine;
                b = false; ;
            }

            if (dossiers.Any(x => !x.GemeindeId.HasValue))
            {
                LastErrorMessage += Resources.IDS_SEDEX_REQUIRED_GEMEINDE_ID_ERROR + Environment.NewLine ;
                b = false;
            }

            if (dossiers.Any(x => !x.Jahr.HasValue))
            {
                LastErrorMessage += Resources.IDS_SEDEX_REQUIRED_ERHEBUNGSJAHR_ERROR;
                b = false;
            }

            return b;
        }

        /// <summary>
        /// Inserts a board row for the message id and file name. Erhebungsperiode and
        /// ExportDateTime get the same instant, and PlausiVersion is the current year as text.
        /// </summary>
        private bool InsertBoardEntry(string sMessageId, string sExportFile, BoardRepository.BoardArt boardArtId)
        {
            IBoardRepository boardRepository = new BoardRepository(m_dbObjectFactory);
            DateTime dtNow = DateTime.Now;
            SOSTAT.Entities.Model.Board board = new SOSTAT.Entities.Model.Board
            {
                ExportId = sMessageId,
                Dateiname = sExportFile,
                Erhebungsperiode = dtNow,
                ExportDateTime = dtNow,
                BoardArtId = (int)boardArtId,
                PlausiVersion = DateTime.Now.Year.ToString()
            };

            return boardRepository.InsertBoard(board);
        }

        /// <summary>
        /// Deserializes a data_ plausis file, stamps its file name on the board and saves it
        /// through SavePlausis. It then shows a success or refusal message for the resulting
        /// status. A failed save only sets LastErrorMessage, and the message still follows the
        /// status that SavePlausis returned.
        /// </summary>
        private void ImportResponseFile(string sFile, string sMessageId, BoardRepository.BoardArt boardArt, ref BoardRepository.BoardStatus boardStatus)
        {
            XmlRootAttribute xmlFileRoot = new XmlRootAttribute("plausis");
            xmlFileRoot.Namespace = "http://xmlns.sasta.ch/plausis/15";
            xmlFileRoot.ElementName = "plausis";
            XmlSerializer serializer = new XmlSerializer(typeof(ResponsePlausis), xmlFileRoot);
            ResponsePlausis result;
            using (FileStream stream = File.OpenRead(sFile))
            {
                result = (ResponsePlausis)serializer.Deserialize(stream);
            }

            if (result != null)
            {
                result.Board.DataFilename = Path.GetFileName(sFile);
                if (!SavePlausis(result, boardArt, out boardStatus))
                {
                    LastErrorMessage = Resources.IDS_PLAUSEX_PLAUSI_SPEICHERN_FEHLER;
                }

                if (boardStatus == BoardRepository.BoardStatus.Erfolgreich)
                {
                    MessageBox.Show(string.Format(Resources.IDS_PLAUSEX_CENTRAL_EXPORT_RESPONSE_SUCCEED, sMessageId),
                                    Resources.IDS_SEDEX_EXPORT_DOSSIERS, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else if (boardStatus == BoardRepository.BoardStatus.Abgelehnt)
                {
                    MessageBox.Show(string.Format(Resources.IDS_PLAUSEX_CENTRAL_EXPORT_RESPONSE_REFUSED, sMessageId),
                                    Resources.IDS_SEDEX_EXPORT_DOSSIERS, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        #endregion //HELPERS
    }
}
