/*
 * Test strategy for the asynchronous transfer that writes a loopback message into the outbox
 * instead of real data. PrepareData creates a short XML text file and a serialized envelope beside
 * it, both named from the message id. ProcessResponse reports success at once without reading
 * anything. History entries, sending and timer stops are handed to the shared
 * PlausexCentralService, while ExecutePlausis, Export, ImportInboxFiles and Steps throw
 * NotSupportedException.
 */
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using static SOSTAT.Services.Repository.BoardRepository;

namespace SOSTAT.Services.PlausexCentral
{

	#region PlausexCentralExportAsynchronTest
	public class PlausexCentralExportAsynchronTest : IPlausexCentralAsynchronStrategy
	{
		private readonly SedexSettings m_sedexSettings;
		private PlausexCentralService m_plausexCentralService;

		public PlausexCentralExportAsynchronTest(SedexSettings sedexSettings, PlausexCentralService plausexCentralService)
		{
			m_sedexSettings = sedexSettings;
			m_plausexCentralService = plausexCentralService;
		}

		public string LastErrorMessage { get; set; }
		public string InfoMessage { get; set; }
		public int Steps => throw new NotSupportedException();

		/// <summary>
		/// Builds an envelope with class 0, version 1.0 and a single loopback element whose
		/// authorise flag is set. Both date fields hold the current local time in sortable form
		/// without a zone offset.
		/// </summary>
		public envelopeType CreateEnvelope(string sMessageId, int nMessageType, string sSenderId, string sRecpipientId)
		{
			envelopeType envelope = new envelopeType()
			{
				messageId = sMessageId,
				messageType = nMessageType,
				messageClass = 0,
				senderId = sSenderId,
				recipientId = sRecpipientId,
				eventDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
				messageDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
				version = "1.0",
				loopback = new envelopeTypeLoopback[1],
			};
			envelope.loopback[0] = new envelopeTypeLoopback();
			envelope.loopback[0].authorise = true;
			return envelope;
		}

		public Task<eResult> ExecutePlausis(List<ShDossierEx> dossiers)
		{
			throw new NotSupportedException();
		}

		public Task<OpResult> Export(int nErhebungsjahr, int nInstitutionId)
		{
			throw new NotSupportedException();
		}

		public void ImportInboxFiles()
		{
			throw new NotSupportedException();
		}

		public bool PrepareData(List<ShDossierEx> dossiers, string sMessageId, bool bIsProd, bool bIsVollLieferung)
		{
			bool bResult = true;
			// Uses the same resource format the workers use for the board's Dateiname, so the
			// board row and the outbox file share a name.
			string sOutFile = Path.Combine(m_sedexSettings.Async.Outbox, string.Format(Properties.Resources.IDS_SEDEX_TEST_DATA_FILE_FMT, sMessageId));

			try
			{
				#region 1. create XML test message
				// File.Create overwrites an existing file, so a repeated message id replaces the
				// earlier test file.
				using (TextWriter outputStream = new StreamWriter(File.Create(sOutFile)))
				{
					outputStream.WriteLine("<?xml version=\"1.0\" encoding=\"UTF - 8\"?>");
					outputStream.WriteLine("<text>Loopback test to check adapter health</text>");

					outputStream.Flush();
					outputStream.Close();
				}
				#endregion

				// 2. Serialize Envelope to external file
				XmlSerializer envelopeSerializer = new XmlSerializer(typeof(envelopeType));
				envelopeType envelope = CreateEnvelope(sMessageId, m_sedexSettings.Async.MessageType, m_sedexSettings.Common.SenderId, m_sedexSettings.Async.RecipientId);
				// The envelope is written after the data file. If this step fails, the data file
				// stays in the outbox and the method returns false.
				using (Stream stream = File.Create(Path.Combine(m_sedexSettings.Async.Outbox, string.Format(Properties.Resources.IDS_SEDEX_TEST_ENVELOPE_FILE_FMT, sMessageId))))
				{
					envelopeSerializer.Serialize(stream, envelope);
				}
			}
			catch (UnauthorizedAccessException)
			{
				// Access errors name the output directory in the message; any other exception
				// passes on its own text.
				LastErrorMessage = string.Format(Properties.Resources.IDS_SEDEX_DIRECTORY_PERMISSION_DENIED_FMT, Properties.Resources.IDS_SEDEX_DIRECTORY_OUTPUT, Path.GetDirectoryName(sOutFile));
				bResult = false;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				bResult = false;
			}

			return bResult;
		}

		public bool ProcessResponse(string sMessageId, Action received, bool bSendTimeOut, int nPollingInterval, BoardArt boardArt, out BoardStatus boardStatus)
		{
			// Always succeeds without calling received, so a worker using this strategy never
			// reports its response step through that callback.
			boardStatus = BoardStatus.None;
			return true;
		}

		public void SaveTransportHistoryEntry(int nStatusCode, string sStatusInfo, string sProcessId, string sMessageId)
		{
			m_plausexCentralService.SaveTransportHistoryEntry(nStatusCode, sStatusInfo, sProcessId, sMessageId, false);
		}

		public receiptType SendData(string sMessageId)
		{
			return m_plausexCentralService.SendData(sMessageId);
		}

		public void StopTimers()
		{
			m_plausexCentralService.StopTimers();
		}

		public void WaitingForResponse(string sMessageId, int nPollingInterval, bool bTimeout)
		{
			// empty
		}
	}
	#endregion
}
