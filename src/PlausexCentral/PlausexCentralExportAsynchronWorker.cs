/*
 * Runs an asynchronous export transfer in the background, with the same retry loop as the
 * plausibility worker. Each attempt derives a message id (honouring the test flag) and has the
 * strategy prepare production full-delivery data. It then writes a history entry and an Export
 * board row for the given survey year, and hands over to the strategy's WaitingForResponse. The
 * run counts as successful as soon as those steps pass, and the dialog reads MessageId and
 * ErrorMessage from the worker.
 */
using SOSTAT.Entities.Model;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using static SOSTAT.Services.Repository.BoardRepository;

namespace SOSTAT.Services.PlausexCentral
{

	#region PlausexCentralExportAsynchronWorker
	public class PlausexCentralExportAsynchronWorker : BaseBackgroundWorker
	{
		private IPlausexCentralAsynchronStrategy m_serviceStrategy;
		private Concevis.Data.Common.CDbObjectFactory m_dbObjectFactory;
		private string m_sSostatVersion;
		private int m_nSpracheId;
		private int m_nErhebungsjahr;
		private List<ShDossierEx> m_dossiers;
		private readonly SedexSettings m_sedexSettings;
		private bool m_bTest;
		/// <summary>
		/// Sizes the dialog's progress bar; this worker itself reports only steps 1 to 3.
		/// </summary>
		private int m_nSteps = 4;


		public PlausexCentralExportAsynchronWorker(int nSpracheId, Concevis.Data.Common.CDbObjectFactory dbObjectFactory, string sSostatVersion, SedexSettings sedexSettings,
			IPlausexCentralAsynchronStrategy serviceStrategy, Dictionary<int, string> dicStepDescription, List<ShDossierEx> dossiers, int nErhebungsjahr, bool bTest = false)
		{
			WorkerReportsProgress = true;
			WorkerSupportsCancellation = true;

			m_nSpracheId = nSpracheId;
			m_dbObjectFactory = dbObjectFactory;
			m_sSostatVersion = sSostatVersion;
			m_sedexSettings = sedexSettings;
			m_serviceStrategy = serviceStrategy;
			StepDescription = dicStepDescription;
			m_dossiers = dossiers;
			m_nErhebungsjahr = nErhebungsjahr;
			m_bTest = bTest;
		}

		public override int Steps => m_nSteps;

		protected override void OnDoWork(DoWorkEventArgs e)
		{
			int i = 0;

			string sExportId = string.Empty;
			string sMessageId = string.Empty;
			string sStepReport(string sDescription, int nStep)
			{
				return sDescription + string.Format($" ({nStep}/{m_nSteps}).");
			}

			try
			{
				// Allows RetryLimit + 1 attempts: the second waits 30 seconds and each later one
				// waits RetryDelay minutes. With RetryLimit 3, that is up to 30 seconds plus 2 ×
				// RetryDelay of waiting.
				while (i <= m_sedexSettings.Common.RetryLimit)
				{
					// If we got a  cancellation request we must get off now
					if (CancellationPending == true)
					{
						m_serviceStrategy.StopTimers();
						e.Cancel = true;
						return;
					}

					#region sleeping
					// Wait the first time for 30 seconds and all other retries according to the settings (time is added to the step status with end time) 
					if (i == 1)
					{
						ReportProgress(1, StepDescription[1] + " (" + DateTime.Now.AddSeconds(30).ToShortTimeString() + ")");
						Task.Delay(30000).Wait();
					}
					else if (i > 1)
					{
						ReportProgress(1, StepDescription[1] + " (" + DateTime.Now.AddMinutes(m_sedexSettings.Common.RetryDelay).ToShortTimeString() + ")");
						Task.Delay(m_sedexSettings.Common.RetryDelay * 60000).Wait();
					}
					#endregion

					ErrorMessage = string.Empty;
					ReportProgress(2, sStepReport(StepDescription[2], 2));

					// m_bTest is passed to the id computation here, whereas the plausibility
					// worker always passes false.
					sMessageId = Extensions.ComputeMessageIdForAsynchronTransfer(sMessageId, m_sedexSettings.Common.MessageIdPrefix.ToString(), m_bTest);
					MessageId = sMessageId;
					if (string.IsNullOrEmpty(sExportId))
					{
						sExportId = sMessageId;
					}

					// Both flags are true. A failure here ends the run with the strategy's error
					// and no retry.
					if (!m_serviceStrategy.PrepareData(m_dossiers, sMessageId, true, true))
					{
						string sStrategyError = m_serviceStrategy.LastErrorMessage;
						e.Result = false;
						ErrorMessage = sStrategyError;
						return;
					}
					ReportProgress(3, sStepReport(StepDescription[3], 3));

					try
					{
						// Save the send data history
						receiptType posting = new receiptType()
						{
							statusCode = 0
						};
						m_serviceStrategy.SaveTransportHistoryEntry(posting.statusCode, posting.statusInfo, sExportId, sMessageId);

						// Save Board Data
						BoardRepository boardRepository = new BoardRepository(m_dbObjectFactory);
						DateTime now = DateTime.Now;
						// Uses the survey year given to the constructor rather than a dossier's
						// year. The day is clamped, so 29 February becomes 28 when the survey year
						// is not a leap year.
						DateTime dtErhbasis = new DateTime(m_nErhebungsjahr, now.Month, Math.Min(now.Day, DateTime.DaysInMonth(m_nErhebungsjahr, now.Month)));

						SOSTAT.Entities.Model.Board board = new SOSTAT.Entities.Model.Board()
						{
							ExportId = sMessageId,
							Dateiname = String.Format(Properties.Resources.IDS_SEDEX_TEST_DATA_FILE_FMT, sMessageId),
							Erhebungsperiode = dtErhbasis,
							ExportDateTime = now,
							PlausiVersion = DateTime.Now.Year.ToString(),
							BoardArtId = (int)BoardArt.Export,
							BoardStatusId = (int)BoardStatus.Uebermittelt,
						};
						((IBoardRepository)boardRepository).InsertBoard(board);

						System.Threading.Thread.Sleep(5000);

						// Result is set before WaitingForResponse. A receipt or send timeout
						// thrown there still leads to a retry, and any other exception reaches the
						// outer handler, which sets Result back to false.
						e.Result = true;

						m_serviceStrategy.WaitingForResponse(sMessageId, 10000, false);

						return;
					}
					catch (SedexReceiptTimeoutException)
					{
						if (m_sedexSettings.Common.RetryLimit == 0)
						{
							ErrorMessage = Properties.Resources.IDS_SEDEX_NO_RECEIPT_FOUND;
							e.Result = false;
							return;
						}

						i++;
					}
					catch (SedexTimeoutException)
					{
						// Counts an attempt even when RetryLimit is 0; the loop then ends and the
						// retry-limit message is reported.
						i++;
					}
				}
				// After the last timeout, i is RetryLimit + 1, so this holds whenever the loop
				// ends without returning.
				if (i >= m_sedexSettings.Common.RetryLimit)
				{
					ErrorMessage = Properties.Resources.IDS_SEDEX_RETRY_LIMIT_REACHED;
					e.Result = false;
					return;
				}
			}
			catch (Exception ex)
			{
				// There is no finally block here, unlike in the plausibility worker, so StopTimers
				// runs only on the cancellation path.
				e.Result = false;
				ErrorMessage = ex.Message;
				return;
			}
			base.OnDoWork(e);
		}
	}
	#endregion
}
