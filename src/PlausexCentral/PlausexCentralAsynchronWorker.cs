/*
 * Runs one asynchronous plausibility transfer on a background thread, with retries. Each attempt
 * derives a message id, has the strategy write the outgoing files, records a transport history
 * entry and a Plausi board row, then lets the strategy process the response. Progress steps 1 to 6
 * go to the hosting dialog through ReportProgress, and the dialog reads MessageId, ErrorMessage
 * and InfoMessage from the worker on progress and on completion. A timeout raised while sending or
 * waiting starts another attempt; any other failure ends the run with Result false.
 */
using SOSTAT.Entities.Model;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using static SOSTAT.Services.Repository.BoardRepository;

namespace SOSTAT.Services.PlausexCentral
{
	#region PlausexCentralAsynchronWorker
	public class PlausexCentralAsynchronWorker : BaseBackgroundWorker
	{
		private IPlausexCentralAsynchronStrategy m_serviceStrategy;
		private List<ShDossierEx> m_dossiers;
		private Concevis.Data.Common.CDbObjectFactory m_dbObjectFactory;
		private string m_sSostatVersion;
		private int m_nSpracheId;
		private SedexSettings m_sedexSettings;


		public PlausexCentralAsynchronWorker(int nSpracheId, Concevis.Data.Common.CDbObjectFactory dbObjectFactory, string sSostatVersion, SedexSettings sedexSettings,
			IPlausexCentralAsynchronStrategy serviceStrategy, Dictionary<int, string> dicStepDescription, List<ShDossierEx> dossiers)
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
		}

		public IPlausexCentralAsynchronStrategy Strategy
		{
			get
			{
				return m_serviceStrategy;
			}
		}

		public override int Steps
		{
			get
			{
				return m_serviceStrategy.Steps;
			}
		}

		protected override void OnDoWork(DoWorkEventArgs e)
		{
			int i = 0;
			string sStepReport(string sDescription, int nStep)
			{
				return sDescription + string.Format($" ({nStep}/{m_serviceStrategy.Steps}).");
			}

			string sExportId = string.Empty;
			string sMessageId = string.Empty;
			try
			{
				// The loop allows RetryLimit + 1 attempts. With RetryLimit 2, i runs 0, 1, 2: the
				// first attempt starts at once, the second after 30 seconds and the third after
				// RetryDelay minutes.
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

					// The previous id is passed in, so each retry gets an id derived from the last
					// one. sExportId stays fixed to the first id, which ties every attempt's
					// history entry together.
					sMessageId = Extensions.ComputeMessageIdForAsynchronTransfer(sMessageId, m_sedexSettings.Common.MessageIdPrefix.ToString(), false);
					MessageId = sMessageId;
					if (string.IsNullOrEmpty(sExportId))
					{
						sExportId = sMessageId;
					}

					// Preparation failures are not retried: the strategy's error text is copied to
					// ErrorMessage and the run ends at once.
					if (!m_serviceStrategy.PrepareData(m_dossiers, sMessageId, false, false))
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
							statusCode = 0,
						};
						m_serviceStrategy.SaveTransportHistoryEntry(posting.statusCode, posting.statusInfo, sExportId, sMessageId);

						// Save Board Data
						BoardRepository boardRepository = new BoardRepository(m_dbObjectFactory);
						DateTime now = DateTime.Now;
						// With an empty dossier list FirstOrDefault yields null and this access
						// throws. The outer catch then ends the run with Result false and the
						// exception's message.
						int nJahr = m_dossiers.FirstOrDefault().Jahr.Value;
						// Today's month and day are moved into the survey year, with the day
						// clamped to that month's length. For example, a run on 29 February for a
						// non-leap survey year gives day 28.
						DateTime dtErhbasis = new DateTime(nJahr, now.Month, Math.Min(now.Day, DateTime.DaysInMonth(nJahr, now.Month)));

						SOSTAT.Entities.Model.Board board = new SOSTAT.Entities.Model.Board()
						{
							ExportId = sMessageId,
							Dateiname = string.Format(Properties.Resources.IDS_SEDEX_TEST_DATA_FILE_FMT, sMessageId),
							Erhebungsperiode = dtErhbasis,
							ExportDateTime = now,
							PlausiVersion = DateTime.Now.Year.ToString(),
							BoardArtId = (int)BoardArt.Plausi,
							BoardStatusId = (int)BoardStatus.Uebermittelt,
						};
						((IBoardRepository)boardRepository).InsertBoard(board);

						ReportProgress(4, sStepReport(StepDescription[4], 4));

						// Handle response
						if (!m_serviceStrategy.ProcessResponse(sMessageId, () =>
						{
							ReportProgress(5, sStepReport(StepDescription[5], 5));

						}, true, 1000, BoardArt.Plausi, out BoardStatus boardStatus))
						{
							string sStrategyError = m_serviceStrategy.LastErrorMessage;
							e.Result = false;
							ErrorMessage = sStrategyError;
							return;
						}

						// Copied so the dialog can show it once the run has succeeded.
						InfoMessage = m_serviceStrategy.InfoMessage;

						ReportProgress(6, sStepReport(StepDescription[6], 6));
						Task.Delay(1000).Wait();

						e.Result = true;
						return;
					}
					catch (SedexReceiptTimeoutException)
					{
						// With retries disabled, a missing receipt fails at once with its own
						// message instead of the retry-limit message.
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
						// Other timeouts always count as a spent attempt, even when RetryLimit is
						// 0; in that case i becomes 1, the loop ends and the retry-limit message
						// follows.
						i++;
					}
				}
				// After the last timeout, i is RetryLimit + 1, so this holds.
				if (i >= m_sedexSettings.Common.RetryLimit)
				{
					ErrorMessage = Properties.Resources.IDS_SEDEX_RETRY_LIMIT_REACHED;
					e.Result = false;
					return;
				}
			}
			catch (Exception ex)
			{
				e.Result = false;
				ErrorMessage = ex.Message;
				return;
			}
			finally
			{
				// Stop the timers
				m_serviceStrategy.StopTimers();
			}

			base.OnDoWork(e);
		}
	}
	#endregion
}
