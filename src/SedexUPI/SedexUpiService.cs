/*
 * Runs one asynchronous UPI exchange through sedex folders. PrepareData writes the request data
 * file and its envelope into the outbox, WaitingForReceipt blocks until a receipt naming the
 * message id appears, and ProcessResponse blocks until a matching inbox envelope appears and then
 * returns the parsed response. Each wait uses a System.Threading.Timer whose callback sets an
 * AutoResetEvent on a find or a timeout, and results travel back through instance fields such as
 * m_sMessageId, the timeout flags and the found file paths. Because this state is shared, one
 * instance runs one exchange at a time. WaitingForReceipt must come first, because it sets the
 * polling start time that both waits measure their timeout from.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SOSTAT.Services.Infrastructure;
using System.Xml.Linq;
using System.IO;
using Concevis.Data.Common;
using SOSTAT.Services.Infrastructure.Helpers;
using SOSTAT.Services.PlausexCentral;
using SOSTAT.Services.Repository;
using SOSTAT.Services.Properties;
using SOSTAT.Services.Interfaces;

namespace SOSTAT.Services.SedexUPI
{
	public class SedexUpiService : ISedexUpiService
	{
		private System.Timers.Timer m_timerReceipt;
		private string m_sReceiptMessageFile;
		private bool m_bReceiptTimeOut;
		private string m_sInboxEnvelopeMessageFile;
		private bool m_bStopTimer = true;
		private string m_sMessageId;
		private System.Timers.Timer m_timerInbox;
		private DateTime m_dtInboxPollingStartAt;
		private bool m_bInboxResponseTimeOut;
		private readonly SedexSettings m_sedexSettings;
		private int m_nSpracheId;
		private CDbObjectFactory m_dbObjectFactory;

		/// <summary>
		/// Number of progress steps; the worker uses it as the denominator in its step labels.
		/// </summary>
		public int TransferSteps { get; } = 5;

		#region Constructors
		public SedexUpiService(SedexSettings sedexSettings, int nSpracheId, CDbObjectFactory dbObjectFactory)
		{
			m_sedexSettings = sedexSettings;
			m_nSpracheId = nSpracheId;
			m_dbObjectFactory = dbObjectFactory;
		}
		#endregion

		#region ISedexUpiService Members

		public XDocument CreateGetInfoPersonRequestXml(string sVersichertennummer)
		{
			return UpiXmlFactory.CreateGetInfoPersonRequestXml(sVersichertennummer);
		}

		public XDocument CreateSearchPersonRequestXml(UPIQuery.IUpiSearchPersonParameter searchParams)
		{
			return UpiXmlFactory.CreateSearchPersonRequestXml(searchParams);
		}

		public T CreateResponseTypeFromXml<T>(string sXml, XNamespace ns, string sRootElement)
		{
			return XmlHelper.Deserialize<T>(sXml, ns, sRootElement);
		}

		public void PrepareData(string sMessageId, string sVersichertnummer)
		{
			PrepareData(sMessageId, CreateGetInfoPersonRequestXml(sVersichertnummer));
		}

		public void PrepareData(string sMessageId, UPIQuery.IUpiSearchPersonParameter upiSearchPersonParameter)
		{
			PrepareData(sMessageId, CreateSearchPersonRequestXml(upiSearchPersonParameter));
		}

		public receiptType WaitingForReceipt(string sMessageId)
		{
			receiptType receipt = null;
			m_sMessageId = sMessageId;
			m_bReceiptTimeOut = false;
			try
			{
				// Listing the receipt folder once makes a missing or unreadable folder throw here,
				// before any waiting starts.
				Directory.GetFiles(m_sedexSettings.Async.Receipt);
			}
			catch (Exception excp)
			{
				throw excp;
			}
			m_sReceiptMessageFile = Path.Combine(m_sedexSettings.Async.Receipt, string.Format(Resources.IDS_SEDEX_TEST_RECEIPT_FILE_FMT, sMessageId));
			m_dtInboxPollingStartAt = DateTime.Now;
			var autoResetEvent = new AutoResetEvent(false);
			// The first check runs after 5 seconds and then every 5 seconds. WaitOne blocks the
			// calling thread until CheckReceipt sets the event for a found file or a timeout.
			var timer = new Timer(CheckReceipt, autoResetEvent, 5000, 5000);
			autoResetEvent.WaitOne();
			timer.Dispose();
			if (m_bReceiptTimeOut)
			{
				throw new SedexReceiptTimeoutException();
			}
			var serializer = new XmlSerializer(typeof(receiptType));
			using (Stream stream = File.OpenRead(m_sReceiptMessageFile))
			{
				receipt = (receiptType)serializer.Deserialize(stream);
			}

			// m_sReceiptMessageFile already includes the receipt folder, so when that path is
			// rooted Path.Combine returns it unchanged and the file just read is deleted.
			File.Delete(Path.Combine(m_sedexSettings.Async.Receipt, m_sReceiptMessageFile));
			return receipt;
		}

		/// <summary>
		/// Polls the inbox every nPollingInterval milliseconds for an envelope referencing
		/// sMessageId and calls Received once it is found. GetResponseType then reads and deletes
		/// the files. A timeout raises the same SedexReceiptTimeoutException as the receipt wait.
		/// </summary>
		public T ProcessResponse<T>(string sMessageId, Action Received, int nPollingInterval)
		{
			m_sMessageId = sMessageId;
			m_bInboxResponseTimeOut = false;
			try
			{
				Directory.GetFiles(m_sedexSettings.Async.Inbox, "envl_*");
			}
			catch (Exception excp)
			{
				throw excp;
			}
			var autoResetEvent = new AutoResetEvent(false);
			var timer = new Timer(CheckInbox, autoResetEvent, nPollingInterval, nPollingInterval);
			autoResetEvent.WaitOne();
			timer.Dispose();
			if (m_bInboxResponseTimeOut)
			{
				throw new SedexReceiptTimeoutException();
			}

			Received();
			return GetResponseType<T>(sMessageId);
		}

		#endregion

		#region Timer Methods

		public void StopTimers()
		{
			if (m_timerInbox != null)
				m_timerInbox.Stop();
			if (m_timerReceipt != null)
				m_timerReceipt.Stop();
		}

		#endregion

		#region UPI Queries

		/// <summary>
		/// The worker runs the whole exchange while the progress dialog is shown. Response is read
		/// after the dialog closes and stays null if the worker failed before setting it.
		/// </summary>
		public async Task<object> ExecuteUpiQueryGetInfoPerson(string sVersichertennummer)
		{
			var worker = new SedexUpiWorker(m_nSpracheId, m_dbObjectFactory, m_sedexSettings, this, sVersichertennummer,
				new SedexRepository(m_dbObjectFactory).GetSedexStepsLabels(m_nSpracheId, SedexStepTyp.ASYNCHRON));
			await DialogExt.ShowDialogAsync(new PlausexCentralProgressDialog(worker) { Caption = Resources.IDS_SEDEX_UPI_ASYNCHRON });
			return worker.Response;
		}

		public async Task<object> ExecuteUpiQuerySearchPerson(UPIQuery.IUpiSearchPersonParameter searchPersonParameter)
		{
			var worker = new SedexUpiWorker(m_nSpracheId, m_dbObjectFactory, m_sedexSettings, this, searchPersonParameter,
				new SedexRepository(m_dbObjectFactory).GetSedexStepsLabels(m_nSpracheId, SedexStepTyp.ASYNCHRON));
			await DialogExt.ShowDialogAsync(new PlausexCentralProgressDialog(worker) { Caption = Resources.IDS_SEDEX_UPI_ASYNCHRON });
			return worker.Response;
		}

		#endregion

		#region Timer Callbacks

		private void CheckReceipt(object stateInfo)
		{
			// Counts whole seconds since WaitingForReceipt started. With ResponseTimeout 60, the
			// wait ends on the first 5-second tick at or after 60 seconds.
			int nSeconds = (int)(DateTime.Now - m_dtInboxPollingStartAt).TotalSeconds;

			var autoResetEvent = (AutoResetEvent)stateInfo;

			if (nSeconds >= m_sedexSettings.Async.ResponseTimeout)
			{
				m_bReceiptTimeOut = true;
				autoResetEvent.Set();
				return;
			}
			string[] receiptFiles = Directory.GetFiles(m_sedexSettings.Async.Receipt);
			// A file matches when its name merely contains the message id; it need not equal the
			// receipt file name built in WaitingForReceipt.
			if (receiptFiles.Any(x => Path.GetFileName(x).Contains(m_sMessageId)))
			{
				autoResetEvent.Set();
			}
		}

		private void CheckInbox(object stateInfo)
		{
			var autoResetEvent = (AutoResetEvent)stateInfo;
			// The timeout is checked only while m_bStopTimer is true, which is its initial value.
			if (m_bStopTimer)
			{
				int nSeconds = (int)(DateTime.Now - m_dtInboxPollingStartAt).TotalSeconds;
				if (nSeconds >= m_sedexSettings.Async.ResponseTimeout)
				{
					m_bInboxResponseTimeOut = true;
					autoResetEvent.Set();
					return;
				}
			}
			string[] inboxFiles = Directory.GetFiles(m_sedexSettings.Async.Inbox, "envl_*");
			foreach (string fileX in inboxFiles)
			{
				// The first envelope for which FindEnvelope reports the message id is remembered
				// for GetResponseType and ends the wait. If none matches, the next tick scans
				// again.
				bool bFindEnvelope = PlausexCentral.Extensions.FindEnvelope(fileX, fileX, m_sMessageId);
				if (bFindEnvelope)
				{
					m_sInboxEnvelopeMessageFile = fileX;
					autoResetEvent.Set();
					return;
				}
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Writes the request XML as the data file first and the envelope second, both named from
		/// resource formats with the message id. An unset or missing outbox throws before anything
		/// is written.
		/// </summary>
		private void PrepareData(string sMessageId, XDocument xRequestXml)
		{
			string filename = string.Empty;
			if (string.IsNullOrEmpty(m_sedexSettings.Async.Outbox))
			{
				throw new Exception(Resources.IDS_SEDEX_ASYNC_OUTBOX_DIR_EMPTY);
			}
			if (!Directory.Exists(m_sedexSettings.Async.Outbox))
			{
				throw new Exception(Resources.IDS_SEDEX_ASYNC_OUTBOX_DIR_NOT_EXISTS);
			}
			try
			{
				filename = Path.Combine(m_sedexSettings.Async.Outbox, string.Format(Resources.IDS_SEDEX_TEST_DATA_FILE_FMT, sMessageId));
				xRequestXml.Save(filename);
				var serializer = new XmlSerializer(typeof(envelopeType));
				// Uses message type 85. The recipient depends on the sender id: one starting with
				// T or t, such as t1-100, gets T3-CH-24, and any other gets 3-CH-24.
				envelopeType envType = UpiXmlFactory.CreateEnvelope(sMessageId, 85, m_sedexSettings.Common.SenderId,
					m_sedexSettings.Common.SenderId.ToUpper().StartsWith("T") ? "T3-CH-24" : "3-CH-24");
				using (Stream stream = File.Create(Path.Combine(m_sedexSettings.Async.Outbox, string.Format(Resources.IDS_SEDEX_TEST_ENVELOPE_FILE_FMT, sMessageId))))
				{
					serializer.Serialize(stream, envType);
				}
			}
			catch (UnauthorizedAccessException)
			{
				// A permission failure on either write is reported with the folder of the data
				// file path.
				throw new Exception(string.Format(Resources.IDS_SEDEX_DIRECTORY_PERMISSION_DENIED_FMT, Resources.IDS_SEDEX_DIRECTORY_OUTPUT, Path.GetDirectoryName(filename)));
			}
		}

		/// <summary>
		/// Reads the remembered envelope, requires its referenceMessageId to equal sMessageId, then
		/// loads the paired data file and deserializes it by its root name. Both files are deleted
		/// after the load even if the root is neither known name. In that case response stays a
		/// boxed false, and the final cast succeeds only when T is object or bool.
		/// </summary>
		private T GetResponseType<T>(string sMessageId)
		{
			object response = false;
			envelopeType envelope;
			var serializer = new XmlSerializer(typeof(envelopeType));
			using (Stream stream = File.OpenRead(m_sInboxEnvelopeMessageFile))
			{
				envelope = (envelopeType)serializer.Deserialize(stream);
			}
			if (envelope.referenceMessageId.Equals(sMessageId))
			{
				string[] inboxFiles = Directory.GetFiles(m_sedexSettings.Async.Inbox);
				// The data path is the envelope path with envl_ replaced by data_, so envl_x.xml
				// becomes data_x.xml.
				string sXmlResponseFile = m_sInboxEnvelopeMessageFile.Replace("envl_", "data_");
				bool bResponseFile = inboxFiles.Any(x => Path.GetFileName(x) == Path.GetFileName(sXmlResponseFile));
				if (bResponseFile)
				{
					XDocument xmlFile = XDocument.Load(sXmlResponseFile);
					if (xmlFile.Root.Name.LocalName.Equals("getInfoPersonResponse"))
					{
						response = XmlHelper.Deserialize<UPIQuery.UPIQueryService.getInfoPersonResponseType>(xmlFile.ToString(), XNamespace.Get("http://www.ech.ch/xmlns/eCH-0085/1"), "getInfoPersonResponse");
					}
					else if (xmlFile.Root.Name.LocalName.Equals("searchPersonResponse"))
					{
						response = XmlHelper.Deserialize<UPIQuery.UPIQueryService.searchPersonResponseType>(xmlFile.ToString(), XNamespace.Get("http://www.ech.ch/xmlns/eCH-0085/1"), "searchPersonResponse");
					}
					File.Delete(Path.Combine(m_sedexSettings.Async.Inbox, m_sInboxEnvelopeMessageFile));
					File.Delete(Path.Combine(m_sedexSettings.Async.Inbox, sXmlResponseFile));
				}
				else
				{
					throw new Exception(string.Format(Resources.IDS_SEDEX_ASYNC_INBOX_DATA_FILE_NOT_FOUND, Path.GetFileName(sXmlResponseFile)));
				}
			}
			else
			{
				throw new Exception(string.Format(Resources.IDS_SEDEX_INVALID_REFERENCE_MESSAGE_ID, sMessageId));
			}

			return (T)response;
		}

		#endregion
	}
}
