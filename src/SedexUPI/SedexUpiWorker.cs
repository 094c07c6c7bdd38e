/*
 * Background worker that drives one UPI query through ISedexUpiService: it writes the request,
 * waits for the sedex receipt, then waits for and stores the response. It reports progress with
 * labels from StepDescription keyed 2 to 6. The outcome goes into e.Result as true or false, with
 * ErrorMessage set on failure, and the service timers are stopped however the work ends.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.PlausexCentral;
using System.Threading.Tasks;
using System.IO.Pipes;
using System.Xml.Serialization;
using Concevis.Data.Common;
using SOSTAT.Services.Infrastructure.Helpers;
using SOSTAT.Services.Repository;
using SOSTAT.Services.Properties;
using System.Collections.Generic;
using SOSTAT.Services.Interfaces;

namespace SOSTAT.Services.SedexUPI
{
	public class SedexUpiWorker : BaseBackgroundWorker
	{
		private readonly CDbObjectFactory m_dbObjectFactory;
		private readonly int m_nSpracheId;
		private readonly SedexSettings m_sedexSettings;
		private readonly ISedexUpiService m_sedexUpiService;
		private readonly string m_sVersichertennummer = string.Empty;
		private readonly UPIQuery.IUpiSearchPersonParameter m_upiSearchPersonParameter;

		public SedexUpiWorker(int nSpracheId, CDbObjectFactory dbObjectFactory, SedexSettings sedexSettings, ISedexUpiService sedexUpiService, string sVersichertennummer, Dictionary<int, string> dicStepDescription)
		{
			m_nSpracheId = nSpracheId;
			m_dbObjectFactory = dbObjectFactory;
			m_sedexSettings = sedexSettings;
			m_sedexUpiService = sedexUpiService;
			m_sVersichertennummer = sVersichertennummer;
			StepDescription = dicStepDescription;
		}

		public SedexUpiWorker(int nSpracheId, CDbObjectFactory dbObjectFactory, SedexSettings sedexSettings, ISedexUpiService sedexUpiService, UPIQuery.IUpiSearchPersonParameter upiSearchPersonParameter, Dictionary<int, string> dicStepDescription)
		{
			m_nSpracheId = nSpracheId;
			m_dbObjectFactory = dbObjectFactory;
			m_sedexSettings = sedexSettings;
			m_sedexUpiService = sedexUpiService;
			m_upiSearchPersonParameter = upiSearchPersonParameter;
			StepDescription = dicStepDescription;
		}

		public object Response { get; private set; }

		public override int Steps
		{
			get
			{
				return m_sedexUpiService.TransferSteps;
			}
		}

		protected override void OnDoWork(DoWorkEventArgs e)
		{
			Func<string, int, string> stepReport = (sDescription, nStep) =>
			{
				// Appends the step counter to a label. With TransferSteps 5, the label "Send" and
				// step 3 give "Send (3/5).".
				return sDescription + string.Format(" ({0}/{1}).", nStep, m_sedexUpiService.TransferSteps);
			};

			Func<int, string, string> statusErrorMessage = (nStatusCode, sStatusText) =>
			{
				// Uses the stored transport error text for the code and falls back to the
				// receipt's statusInfo when that text is empty, giving for example "301: "
				// followed by statusInfo.
				string sErrorText = SedexRepository.GetTransportErrorText(nStatusCode, m_nSpracheId, m_dbObjectFactory);
				sErrorText = $"{nStatusCode.ToString()}: {(sErrorText.Equals(string.Empty) ? sStatusText : sErrorText)}";
				return sErrorText;
			};
			try
			{
				if (CancellationPending)
				{
					e.Cancel = true;
					return;
				}
				ReportProgress(1, stepReport(StepDescription[2], 2));
				// The id is 26x plus the local time to the second in ddMMyyyyHHmmss form, so two
				// queries started within the same second get the same id.
				MessageId = $"26x{DateTime.Now.ToString("ddMMyyyyHHmmss")}";

				// An empty or whitespace-only m_sVersichertennummer selects the search request
				// built from m_upiSearchPersonParameter.
				if (string.IsNullOrWhiteSpace(m_sVersichertennummer))
				{
					m_sedexUpiService.PrepareData(MessageId, m_upiSearchPersonParameter);
				}
				else
				{
					m_sedexUpiService.PrepareData(MessageId, m_sVersichertennummer);
				}
				ReportProgress(2, stepReport(StepDescription[3], 3));

				receiptType receipt = m_sedexUpiService.WaitingForReceipt(MessageId);
				// Only status 100 continues. Codes 200 to 399 and 400 to 599 fail with the status
				// text, and the 400 to 599 range also moves progress to 3. Any other code fails as
				// unknown.
				if (receipt.statusCode >= 200 && receipt.statusCode <= 399)
				{
					e.Result = false;
					ErrorMessage = statusErrorMessage(receipt.statusCode, receipt.statusInfo);
					return;
				}
				else if (receipt.statusCode >= 400 && receipt.statusCode <= 599)
				{
					e.Result = false;
					ErrorMessage = statusErrorMessage(receipt.statusCode, receipt.statusInfo);
					ReportProgress(3, stepReport(StepDescription[3], 3));
					return;
				}
				else if (receipt.statusCode != 100)
				{
					e.Result = false;
					ErrorMessage = Resources.IDS_SEDEX_RECEIPT_UNKOWN_STATUS_CODE;
					return;
				}
				else
				{
					ReportProgress(3, stepReport(StepDescription[4], 4));
					// ProcessResponse calls this once the matching envelope is found, before the
					// data file is parsed.
					Action Received = () =>
					{
						ReportProgress(4, stepReport(StepDescription[5], 5));
						return;
					};
					// Polls the inbox every 1000 ms.
					Response = m_sedexUpiService.ProcessResponse<object>(MessageId, Received, 1000);
					ReportProgress(5, stepReport(StepDescription[6], 6));
					Task.Delay(1000).Wait();
					e.Result = true;
				}
			}
			catch (Exception excp)
			{
				e.Result = false;
				ErrorMessage = excp.Message;
				return;
			}
			finally
			{
				m_sedexUpiService.StopTimers();
			}

			// This is reached only on the status 100 path, because every other branch returns
			// first.
			base.OnDoWork(e);
		}
	}
}
