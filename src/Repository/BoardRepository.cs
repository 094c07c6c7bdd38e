/*
 * Stores and reads board records that track export results. UpdateBoard takes a plausibility
 * response, finds the board by its export id, replaces its phases and stages, adds dossier links
 * and sets the status from the fatal plausibility numbers. The private Create helpers build every
 * entity before the phase DELETE runs, so a malformed phase number, stage number, export date or
 * ShFremdId throws a FormatException before any row is deleted or written. UpdateBoard writes on
 * the caller's transaction, while InsertBoard and the Get methods use the factory directly. Status
 * and kind are stored as the int values of the two nested enums.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using SOSTAT.Entities.Model;
using Concevis.Data.Common;
using SOSTAT.Services.PlausexCentral;
using System.Linq;
using SOSTAT.Services.Interfaces;
using System.Globalization;
using SOSTAT.Services.Properties;
using Board = SOSTAT.Entities.Model.Board;
using Phase = SOSTAT.Entities.Model.Phase;
using Etappe = SOSTAT.Entities.Model.Etappe;

namespace SOSTAT.Services.Repository
{
	public class BoardRepository : IBoardRepository
	{
		#region Enums

		/// <summary>
		/// Written as board_status_id. UpdateBoard sets only Abgelehnt or Erfolgreich; its out
		/// value stays None when the lookup or the phase delete fails.
		/// </summary>
		public enum BoardStatus
		{
			None = 0,
			Uebermittelt = 1,
			Abgelehnt = 2,
			Erfolgreich = 3
		}

		/// <summary>
		/// Stored as board_art_id and read back by GetBoardArt.
		/// </summary>
		public enum BoardArt
		{
			Plausi = 1,
			Export = 2
		}

		#endregion

		#region Attributes

		private CDbObjectFactory m_dbObjectFactory;
		public CDbObjectFactory DbObjectFactory
		{
			get { return m_dbObjectFactory; }
			private set { m_dbObjectFactory = value; }
		}
		#endregion

		#region Constructors

		public BoardRepository(CDbObjectFactory dbObjectFactory)
		{
			m_dbObjectFactory = dbObjectFactory;
		}

		#endregion

		#region Interface public methods - EDE-Board

		/// <summary>
		/// Inserts only, with no transaction. The export_date_time value is switched to the
		/// date-and-time format before the save.
		/// </summary>
		public bool InsertBoard(Board board)
		{
			((CDbValueDateTime)board.DbRow.GetDbValue("export_date_time")).DateTimeFormat = CDbValueDateTime.DtFormat.DateTime;
			return board.Save(m_dbObjectFactory, null, false, bInsertOnly: true);
		}

		/// <summary>
		/// Update/Save board from a EDE-Plausi response.
		/// </summary>
		public bool UpdateBoard(IDbTransaction dbTransaction, ResponsePlausis plausiResponse, BoardArt boardArt, out int? nBoardId, out BoardStatus boardStatus)
		{
			bool result = false;
			boardStatus = BoardStatus.None;

			// Single quotes in the export id are doubled before it is embedded in the SQL literal.
			string sSql = string.Format("SELECT board_id FROM board WHERE export_id = '{0}' ", plausiResponse.ExportId.Replace("'", "''"));
			// nBoardId starts at -1. If ExecuteScalar reports failure, nothing else runs and false
			// is returned.
			nBoardId = -1;
			if (CDbHelper.ExecuteScalar(dbTransaction as DbTransaction, sSql, ref nBoardId))
			{
				// When the scalar has no value, nothing is deleted or saved and false is returned.
				if (nBoardId.HasValue)
				{
					// Building all entities before the DELETE below means format errors surface
					// while the stored phases are still intact.
					Board boardRecord = this.CreateBoardRecord(plausiResponse, nBoardId.Value, boardArt);
					List<BoardShDossier> listBoardShDossiers = this.CreateBoardShDossiers(plausiResponse);
					List<Phase> listPhasen = this.CreatePhasen(plausiResponse.Board, plausiResponse.ExportId);
					List<Etappe> listEtappen = new List<Etappe>();
					foreach (PlausexCentral.Phase olPhase in plausiResponse.Board.Phasen)
					{
						listEtappen.AddRange(this.CreateEtappen(olPhase, plausiResponse.ExportId));
					}
					
					// Alle Phasen zu dieser board_id löschen...
					// Ich glaube, es kommt immer nur eine, mit phase_nr=1, rein.
					// Die SQL 'DELETE' bewirkt auch ein Löschen der Etappe-, und der board_shd_blatt-Records, wg. FK
					string sSql2 = string.Format("DELETE FROM phase WHERE board_id = '{0}' ", boardRecord.BoardId);
					int nNoOfRowsAffected = 0;
					// nNoOfRowsAffected is not checked, so a board that had no phases still
					// continues.
					result = CDbHelper.ExecuteNonQuery(dbTransaction as DbTransaction, sSql2, ref nNoOfRowsAffected);

					if (result)
					{
						if (plausiResponse.Plausis != null && plausiResponse.Plausis.Count() > 0)
						{
							// Fatal means PlausiNr exactly "2000" or a number from 3000 to 3999;
							// for example "3150" is fatal and "4000" is not. The "2000" test runs
							// first, and any other PlausiNr goes through int.Parse, which throws
							// if the text is not numeric.
							var lismShFatalePlausis = plausiResponse.Plausis.Select(p => p).Where(p => p.PlausiNr == 2000.ToString() || (int.Parse(p.PlausiNr) >= 3000 && int.Parse(p.PlausiNr) <= 3999)).ToList();
							if (lismShFatalePlausis.Count() > 0)
							{
								// Mindestens eine Antragdossier-bezogene, fatale Plausi wurde gefunden.
								// => Board hat den Status 'Abgelehnt':
								boardRecord.BoardStatusId = (int)BoardStatus.Abgelehnt;
								boardStatus = BoardStatus.Abgelehnt;
								// The fatal messages, one per line, are cut to the first 2048
								// characters. On the Erfolgreich paths Rueckmeldung is not
								// touched, so the value loaded by SelectDb stays.
								string sRueckmeldung = string.Join(Environment.NewLine, lismShFatalePlausis.Select(p => p.Meldung).ToList());
								boardRecord.Rueckmeldung = sRueckmeldung.Length > 2048 ? sRueckmeldung.Substring(0, 2048) : sRueckmeldung;
							}
							else
							{
								// Es sind nur übergreifende (also keine Antragdossier-bezogene) Plausis oder 'normale' Plausis vorhanden:
								// => Board hat den Status 'Erfolgreich':
								boardRecord.BoardStatusId = (int)BoardStatus.Erfolgreich;
								boardStatus = BoardStatus.Erfolgreich;
							}
						}
						else
						{
							// Keine Plausis vorhanden:
							// => Board hat den Status 'Erfolgreich':
							boardRecord.BoardStatusId = (int)BoardStatus.Erfolgreich;
							boardStatus = BoardStatus.Erfolgreich;
						}

						// This save updates the existing row loaded by CreateBoardRecord; it is
						// not insert-only.
						result = boardRecord.Save(m_dbObjectFactory, transaction: dbTransaction as DbTransaction, onlyCreateSqlCommands: false, bInsertOnly: false);
						if (result)
						{
							result = true;
							// Because of result &=, the remaining records are still saved after
							// one fails, but the final result is false if any save failed.
							foreach (BoardShDossier olBoardShDossier in listBoardShDossiers)
							{
								olBoardShDossier.BoardId = boardRecord.BoardId;
								result &= olBoardShDossier.Save(m_dbObjectFactory, dbTransaction as DbTransaction, false, bInsertOnly: true);
							}
							// Phases and stages are inserted only when every dossier link was
							// saved. Their BoardId is set here because CreatePhase and
							// CreateEtappe leave it unset.
							if (result)
							{
								foreach (Phase olPhase in listPhasen)
								{
									olPhase.BoardId = boardRecord.BoardId;
									result &= olPhase.Save(m_dbObjectFactory, dbTransaction as DbTransaction, false, bInsertOnly: true);
								}
								foreach (Etappe olEtappe in listEtappen)
								{
									olEtappe.BoardId = boardRecord.BoardId;
									result &= olEtappe.Save(m_dbObjectFactory, dbTransaction as DbTransaction, false, bInsertOnly: true);
								}
							}
						}
					}
				}
				else
				{
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Gibt die board_art_id des EDE-Board mit der übergebenen MessageId zurück.
		/// </summary>
		public int? GetBoardArt(string sMessageId)
		{
			// Starts at 0, and the success flag from ExecuteScalar is ignored, so the caller gets
			// whatever value the call leaves.
			int? nAktuelleBoardArt = 0;
			string sSql = string.Format("SELECT board_art_id FROM board WHERE export_id = '{0}' ", sMessageId.Replace("'", "''"));
			CDbHelper.ExecuteScalar(m_dbObjectFactory, sSql, ref nAktuelleBoardArt);

			return nAktuelleBoardArt;
		}

		/// <summary>
		/// Gibt den Status der angegebenen Werteliste:ede_board zurück.
		/// </summary>
		public int? GetBoardStatus(string sMessageId)
		{
			// Same pattern as GetBoardArt: it starts at 0 and the ExecuteScalar result is not
			// checked.
			int? nAktuelleBoardStatus = 0;
			string sSql = string.Format("SELECT board_status_id FROM board WHERE export_id = '{0}' ", sMessageId.Replace("'", "''"));
			CDbHelper.ExecuteScalar(m_dbObjectFactory, sSql, ref nAktuelleBoardStatus);

			return nAktuelleBoardStatus;
		}

		/// <summary>
		/// Gibt eine Sammlung von allen ede_Phasen dieses EDE-Boards zurück.
		/// </summary>
		public List<Phase> GetPhasen(int nBoardId)
		{
			List<Phase> listPhasen = new List<Phase>();

			// Reads on a new connection from the factory, not on any caller transaction. GetInt32
			// expects both columns to hold non-null integers.
			string sSql = string.Format("SELECT phase_nr, phase_status FROM phase WHERE board_id = {0} ORDER BY phase_nr", nBoardId);

			using (DbConnection connection = m_dbObjectFactory.CreateConnection())
			{
				connection.Open();
				using (DbCommand command = connection.CreateCommand())
				{
					command.CommandText = sSql;
					command.Connection = connection;
					using (DbDataReader dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							listPhasen.Add(new Phase() { BoardId = nBoardId, PhaseNr = dr.GetInt32(0), PhaseStatus = dr.GetInt32(1) });
						}
					}
				}
			}
			return listPhasen;
		}

		public List<Etappe> GetEtappen(int nBoardId)
		{
			List<Etappe> listEtappen = new List<Etappe>();

			// Rows come sorted by phase and then stage number. Like GetPhasen, it uses its own
			// connection and expects non-null integer columns.
			string sSql = string.Format("SELECT phase_nr, etappe_nr, etappe_status FROM etappe WHERE board_id = {0} ORDER BY phase_nr, etappe_nr", nBoardId);

			using (DbConnection connection = m_dbObjectFactory.CreateConnection())
			{
				connection.Open();
				using (DbCommand command = connection.CreateCommand())
				{
					command.CommandText = sSql;
					command.Connection = connection;
					using (DbDataReader dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							listEtappen.Add(new Etappe() { BoardId = nBoardId, PhaseNr = dr.GetInt32(0), EtappeNr = dr.GetInt32(1), EtappeStatus = dr.GetInt32(2) });
						}
					}
				}
			}
			return listEtappen;
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Create a Board record DB entity.
		/// </summary>
		private Board CreateBoardRecord(ResponsePlausis plausiResponse, int nBoardId, BoardArt boardArt)
		{
			string sExportDateTime = string.Empty;
			// IndexOf finds the first 'x' in the id. When the id contains "xx" the start moves two
			// characters past that 'x', otherwise one.
			if (plausiResponse.ExportId.Contains("xx"))
			{
				sExportDateTime = plausiResponse.ExportId.Substring(plausiResponse.ExportId.IndexOf('x') + 2);   // 'PlausiId-SH-ddMMyyyyHHmmss-GUID' / 'EDE[_HZD-]-{SHD(HZD)ID}-nnn-999-EXPORTx{SHD(HZD)ID}[-ddMMyyyyHHmmss-requestId]'
			}
			else
			{
				sExportDateTime = plausiResponse.ExportId.Substring(plausiResponse.ExportId.IndexOf('x') + 1);   // 'PlausiId-SH-ddMMyyyyHHmmss-GUID' / 'EDE-{SHD(HZD)ID}-nnn-999-EXPORTx{SHD(HZD)ID}-ddMMyyyyHHmmss-{boards-request-guid}'
			}
			DateTime exportDateTime = DateTime.Now;
			// The remaining text must match ddMMyyyyHHmmss exactly; otherwise a FormatException
			// carrying the full export id is thrown.
			if (!DateTime.TryParseExact(sExportDateTime, "ddMMyyyyHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out exportDateTime))
			{
				throw new FormatException(string.Format(Resources.IDS_SEDEX_BOARD_EXPORT_ID_FORMAT_EXCEPTION_FMT, plausiResponse.ExportId));
			}

			Board ore_board = new Board();
			ore_board.DbRow.DbObjectFactory = m_dbObjectFactory;
			ore_board.BoardId = nBoardId;
			// SelectDb loads the stored row first, so fields not assigned below keep their
			// database values.
			ore_board.SelectDb();
			ore_board.ExportId = plausiResponse.ExportId;
			ore_board.Dateiname = plausiResponse.Board.DataFilename;
			// An empty PlausiVersion keeps the stored version. A null one is not equal to
			// string.Empty, so it overwrites the stored value.
			ore_board.PlausiVersion = plausiResponse.PlausiVersion == string.Empty ? ore_board.PlausiVersion : plausiResponse.PlausiVersion;
			ore_board.BoardArtId = (int)boardArt;
			((CDbValueDateTime)ore_board.DbRow.GetDbValue("export_date_time")).DateTimeFormat = CDbValueDateTime.DtFormat.DateTime;
			return ore_board;
		}

		/// <summary>
		/// Create Phase DB entities.
		/// </summary>
		private List<Phase> CreatePhasen(PlausexCentral.Board board, string sExportId)
		{
			List<Phase> listPhasen = new List<Phase>();
			foreach (var phase in board.Phasen)
			{
				listPhasen.Add(this.CreatePhase(phase, sExportId));
			}
			return listPhasen;
		}

		/// <summary>
		/// Create a Phase DB record entity.
		/// </summary>
		private Phase CreatePhase(PlausexCentral.Phase phase, string sExportId)
		{
			int nPhaseNr = 0;
			int nPhaseStatus = 0;
			// The phase number must parse as an int, or a FormatException with the export id and
			// the raw value is thrown. An unparsable status silently becomes 0.
			if (!int.TryParse(phase.PhaseNr, out nPhaseNr))
			{
				throw new FormatException(string.Format(Resources.IDS_SEDEX_PHASE_NR_FORMAT_EXCEPTION_FMT, sExportId, phase.PhaseNr));
			}
			int.TryParse(phase.PhaseStatus, out nPhaseStatus);
			return new Phase() { DbRow = { DbObjectFactory = m_dbObjectFactory }, PhaseNr = nPhaseNr, PhaseStatus = nPhaseStatus };
		}

		/// <summary>
		/// Create Etappe DB entities.
		/// </summary>
		private List<Etappe> CreateEtappen(PlausexCentral.Phase phase, string sExportId)
		{
			List<Etappe> listEtappen = new List<Etappe>();
			foreach (var etappe in phase.Etappen)
			{
				// From UpdateBoard, int.Parse never sees a non-numeric PhaseNr, because
				// CreatePhasen runs first there and throws its own FormatException.
				listEtappen.Add(this.CreateEtappe(etappe, sExportId, int.Parse(phase.PhaseNr)));
			}
			return listEtappen;
		}

		/// <summary>
		/// Create a Etappe DB record entity.
		/// </summary>
		private Etappe CreateEtappe(PlausexCentral.Etappe etappe, string sExportId, int nPhaseNr)
		{
			int nEtappeNr = 0;
			int nEtappeStatus = 0;
			// Same rule as CreatePhase: the stage number must parse as an int, while a bad status
			// falls back to 0.
			if (!int.TryParse(etappe.EtappeNr, out nEtappeNr))
			{
				throw new FormatException(string.Format(Resources.IDS_SEDEX_ETAPPE_NR_FORMAT_EXCEPTION_FMT, sExportId, etappe.EtappeNr));
			}
			int.TryParse(etappe.EtappeStatus, out nEtappeStatus);
			return new Etappe() { DbRow = { DbObjectFactory = m_dbObjectFactory }, PhaseNr = nPhaseNr, EtappeNr = nEtappeNr, EtappeStatus = nEtappeStatus };
		}

		/// <summary>
		/// Create the BoardShDossier DB record entities.
		/// </summary>
		/// <exception cref="FormatException"></exception>
		private List<BoardShDossier> CreateBoardShDossiers(ResponsePlausis plausiResponse)
		{
			List<BoardShDossier> listBoardDossierJoinRecords = new List<BoardShDossier>();
			if (plausiResponse.Plausis != null)
			{
				// Plausis numbered 100000 or 2000 and plausis without a ShFremdId produce no
				// dossier link.
				foreach (Plausi plausi in plausiResponse.Plausis.Where(p => p.PlausiNr != 100000.ToString() && p.PlausiNr != 2000.ToString() && !string.IsNullOrEmpty(p.ShFremdId)))
				{
					listBoardDossierJoinRecords.Add(this.CreateBoardDossierJoinRecord(plausi, plausiResponse.ExportId));
				}
			}
			// Records with the same dossier id and Version collapse to the first one; for example,
			// three plausis for one dossier version give a single link. The key member named
			// antragsstellerId holds Version.
			return listBoardDossierJoinRecords
				.GroupBy(x => new { shdossierId = x.ShDossierId, antragsstellerId = x.Version })
				.Select(d => d.First())
				.ToList();
		}

		/// <summary>
		/// Create a BoardShDossier DB record entity.
		/// </summary>
		/// <exception cref="FormatException"></exception>
		private BoardShDossier CreateBoardDossierJoinRecord(Plausi plausi, string sExportId)
		{
			int shDossierId = -1;
			int antragsstellerId = -1;
			// If SplitShFremdId returns false, a FormatException naming the export id and the raw
			// ShFremdId is thrown. The second value it yields is stored as Version.
			if (!plausi.ShFremdId.SplitShFremdId(out shDossierId, out antragsstellerId))
			{
				throw new FormatException(string.Format(Resources.IDS_SEDEX_SH_FREMD_ID_FORMAT_EXCEPTION_FMT, sExportId, plausi.ShFremdId));
			}
			return new BoardShDossier() { DbRow = { DbObjectFactory = m_dbObjectFactory }, ShDossierId = shDossierId, Version = antragsstellerId };
		}

		#endregion
	}
}
