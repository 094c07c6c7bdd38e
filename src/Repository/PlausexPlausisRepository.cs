using Concevis.Data.Common;
using Concevis.Diagnostics;
using SOSTAT.Services.Properties;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.PlausexCentral;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Services.Protocols;

namespace SOSTAT.Services.Repository
{
	/// <summary>
	/// Repository für die SOSTAT Datenbankabfragen im Zusammenhang mit Plausis
	/// </summary>
	public class PlausexPlausisRepository : IPlausexPlausisRepository
	{
		private CDbObjectFactory m_dbObjectFactory;

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="dbObjectFactory">Factory</param>
		public PlausexPlausisRepository(CDbObjectFactory dbObjectFactory)
		{
			m_dbObjectFactory = dbObjectFactory;
		}

		/// <summary>
		/// Speichert die Plausis in die Datenbank.
		/// </summary>
		/// <param name="dbTransaction">Die zu nutzende Datenbanktransaktion.</param>
		/// <param name="plausis">Die zu verwendenden Plausis.</param>
		/// <param name="boardArt">Typ des Boards aus dem die Plausis kommen. Für Export wird die Standardplausi aktualisiert.</param>
		/// <param name="nBoardId">ID des Boards.</param>
		/// <returns>true, wenn Operation erfolgreich, sonst false.</returns>
		public bool SavePlausis(IDbTransaction dbTransaction, ResponsePlausis plausis, BoardRepository.BoardArt boardArt, int nBoardId)
		{
			// Starts false, so it holds the result of the last delete that ran; if every group was
			// filtered out it is never read, and the method still bulk-inserts and returns true.
			bool bRtn = false;
			int nDossierId = int.MinValue;
			int nVersionId = int.MinValue;

			// These stay null when the dossier row is missing, and a null year never counts as a
			// match, so no standard rows are touched then.
			int? nDossierJahrStichtag = null;
			int? nDossierJahrAktuell = null;

			// erstmal gibts nichts zu plausen
			if (plausis == null || plausis.Plausis == null)
			{
				// keine Plausis vorhanden
				return true;
			}

			// es kann sein, dass Plausis für verschiedene Dossiers/Versionen zu uns sollen
			// deshalb die Plausis separat nach Dossier-Id und -version gruppieren
			IEnumerable<IGrouping<string, Plausi>> plausisGrouped = from p in plausis.Plausis
																	where p.PlausiNr != "100000" && !string.IsNullOrEmpty(p.ShFremdId)
																	group p by p.ShFremdId;
			// Deletes run once per distinct ShFremdId before any insert, so a response carrying
			// several dossier versions replaces each version's old rows exactly once.
			foreach (IGrouping<string, Plausi> plausiGroup in plausisGrouped)
			{
				// die ShFremdId splitten
				if (!plausiGroup.Key.SplitShFremdId(out nDossierId, out nVersionId))
				{
					// Fehler beim Splitten der ShFremdId, irgendwas stimmt hier nicht
					throw new FormatException(string.Format(Resources.IDS_SEDEX_SH_FREMD_ID_FORMAT_EXCEPTION_FMT, plausis.ExportId, plausiGroup));
				}

				// die alten Plausis für dossier / version löschen
				bRtn = DeletePlausis(dbTransaction, nDossierId, nVersionId);

				// For exports only, version 0 (the current dossier) shares the new results when
				// its year equals the exported version's year, so its old rows must go too.
				if (boardArt == BoardRepository.BoardArt.Export)
				{
					// Dossierjahr der Version und der aktuellen Version (0) lesen
					nDossierJahrStichtag = GetDossierjahr(dbTransaction, nDossierId, nVersionId);
					nDossierJahrAktuell = GetDossierjahr(dbTransaction, nDossierId, 0);

					// gleiches Jahr? -> lösche Standardplausis 
					if (nDossierJahrStichtag.HasValue && nDossierJahrStichtag == nDossierJahrAktuell)
					{
						// When the exported version is itself 0 this deletes the same rows a
						// second time, which only matters for the returned flag.
						bRtn = DeletePlausis(dbTransaction, nDossierId, 0);
					}
				}

				// Fehler, sofort Ergebnis zurück geben
				if (!bRtn)
				{
					// Returning here leaves earlier groups already deleted; the caller's
					// transaction decides whether that is rolled back.
					return false;
				}
			}

			// Table für Bulk-Insert der Plausis
			DataTable dtTable = new DataTable("sh_dossier_plausi_plausex");
			// Only the schema is read, so column names and types in the DataTable match the table
			// exactly and the bulk copy mapping below needs no hand-kept list.
			using (SqlCommand tableCommand = new SqlCommand())
			{
				tableCommand.Connection = (SqlConnection)dbTransaction.Connection;
				tableCommand.Transaction = (SqlTransaction)dbTransaction;
				tableCommand.CommandText = "SELECT * FROM sh_dossier_plausi_plausex";
				using (SqlDataAdapter da = new SqlDataAdapter(tableCommand.CommandText, tableCommand.Connection))
				{
					// The adapter opens its own command on the same connection; without the
					// transaction it would fail while the transaction is pending.
					da.SelectCommand.Transaction = tableCommand.Transaction;
					da.FillSchema(dtTable, SchemaType.Source);
				}

			}

			// Distinct uses PlausiComparer, so duplicate results in one response produce one row
			// each, not several; the filter repeats the exclusion of plausi 100000 used for the
			// deletes.
			plausis.Plausis.Distinct(new PlausiComparer())
							.Where(p => p.PlausiNr != "100000" && !string.IsNullOrEmpty(p.ShFremdId))
							.Select(p =>
			{
				// Neue Zeile für Datatable
				DataRow dr = dtTable.NewRow();

				// die ShFremdId splitten
				if (!p.ShFremdId.SplitShFremdId(out nDossierId, out nVersionId))
				{
					// Fehler beim Splitten der ShFremdId, irgendwas stimmt hier nicht
					throw new FormatException(string.Format(Resources.IDS_SEDEX_SH_FREMD_ID_FORMAT_EXCEPTION_FMT, plausis.ExportId, p.ShFremdId));
				}

				// SetRow throws FormatException if PlausiNr or a filled phase, stage or help id is
				// not an integer, which aborts the whole batch before anything is written.
				SetRow(nBoardId, nDossierId, nVersionId, p, dr);
				// Adding the ItemArray adds a copy, so the row object from NewRow is not itself
				// attached to the table.
				dtTable.Rows.Add(dr.ItemArray);

				// Dossierjahr der Version und der aktuellen Version (0) lesen
				nDossierJahrStichtag = GetDossierjahr(dbTransaction, nDossierId, nVersionId);
				// Two lookups run per plausi, not per dossier, so a large response costs two
				// queries for every row.
				nDossierJahrAktuell = GetDossierjahr(dbTransaction, nDossierId, 0);

				// gleiches Jahr? -> auch Standardplausis schreiben 
				if (nDossierJahrStichtag.HasValue && nVersionId != 0 && nDossierJahrStichtag == nDossierJahrAktuell && boardArt == BoardRepository.BoardArt.Export)
				{
					// The copy for version 0 must match the delete done above under the same year
					// rule, otherwise version 0 would get duplicate or stale rows.
					DataRow plausisRowNew = dtTable.NewRow();
					SetRow(nBoardId, nDossierId, 0, p, plausisRowNew);
					dtTable.Rows.Add(plausisRowNew.ItemArray);
				}

				// The Select is used only for its side effects; ToList forces the lazy query to
				// run before the bulk copy.
				return p;
			}).ToList();

			// flush bulk insert
			using (SqlBulkCopy blkCopy = new SqlBulkCopy((SqlConnection)dbTransaction.Connection, SqlBulkCopyOptions.KeepIdentity, (SqlTransaction)dbTransaction))
			{
				// A timeout of 0 means no limit, so a large batch is never cut off by the bulk
				// copy.
				blkCopy.BulkCopyTimeout = 0;
				foreach (DataColumn column in dtTable.Columns)
				{
					// Mapping by name makes the insert independent of column order in the table.
					blkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
				}
				blkCopy.DestinationTableName = dtTable.TableName;
				blkCopy.WriteToServer(dtTable);
				blkCopy.Close();
			}

			return true;
		}

		/// <summary>
		/// Löscht die alten Plausis zum Board.
		/// </summary>
		/// <param name="dbTransaction">Die zu nutzende Datenbanktransaktion.</param>
		/// <param name="nBoardId">Die ID des Boards.</param>
		/// <returns>true, wenn  Operation erfolgreich, sonst false.</returns>
		public bool DeletePlausis(IDbTransaction dbTransaction, int nBoardId)
		{
			// The affected row count is not evaluated; zero deleted rows still counts as success.
			int nRowsAffected = 0;
			string strSql = SqlStatements.GetDeleteShDossierPlausiByBoardId(nBoardId);

			return CDbHelper.ExecuteNonQuery((DbTransaction)dbTransaction, strSql, ref nRowsAffected);
		}

		/// <summary>
		/// Löscht die alten Plausis für die Dossier-ID und Version.
		/// </summary>
		/// <param name="dbTransaction">Die zu nutzende Datenbanktransaktion.</param>
		/// <param name="nDossierId">Die Dossier-ID.</param>
		/// <param name="nVersion">Die Version.</param>
		/// <returns>true, wenn  Operation erfolgreich, sonst false.</returns>
		public bool DeletePlausis(IDbTransaction dbTransaction, int nDossierId, int nVersion)
		{
			int nRowsAffected = 0;
			string strSql = SqlStatements.GetDeleteShDossierPlausiPlausexStatement(nDossierId, nVersion);

			return CDbHelper.ExecuteNonQuery((DbTransaction)dbTransaction, strSql, ref nRowsAffected);
		}

		/// <summary>
		/// Holt das Dossierjahr.
		/// </summary>
		/// <param name="dbTransaction">Die zu nutzende Datenbanktransaktion.</param>
		/// <param name="nDossierId">Die Dossier-ID.</param>
		/// <param name="nVersionId">Die Versions-ID.</param>
		/// <returns>das Dossierjahr.</returns>
		public int? GetDossierjahr(IDbTransaction dbTransaction, int nDossierId, int nVersionId)
		{
			int? nDossierJahr = null;
			// Both ids are ints, so formatting them into the SQL cannot inject text; a missing row
			// leaves the result null.
			string strSql = string.Format(" SELECT sh_dossier.jahr FROM sh_dossier WHERE sh_dossier_id = {0} AND version = {1}", nDossierId, nVersionId);
			CDbHelper.ExecuteScalar((DbTransaction)dbTransaction, strSql, ref nDossierJahr);

			return nDossierJahr;
		}

		/// <summary>
		/// Clean up Local Plausi Result table to prevent bloating.
		/// </summary>
		public void CleanLocalPlausis()
		{
			// Query to get Dossier-Id with plausis in boards but not in sh_dossier_plausi (has plausi results) or multiple exports
			const string leftOver = @"SELECT DISTINCT t.sh_dossier_id, t.version
				FROM
				(
					SELECT source, sh_dossier_id, version FROM
					(
					SELECT ins_dat, sh_dossier_id, version, 1 AS source FROM sh_dossier_plausi
					UNION
					SELECT export_date_time, board_sh_dossier.sh_dossier_id, board_sh_dossier.version, 2 AS source FROM board
						JOIN board_sh_dossier ON board.board_id = board_sh_dossier.board_id
					UNION
					SELECT ins_dat, sh_dossier_id, version, 2 AS source FROM sh_dossier_plausi_plausex
					)
					AS x
				)t
				WHERE t.source = 2";

			// The select returns every dossier and version seen in boards or local results,
			// duplicates removed; the delete below then removes only version 0 results of those
			// dossiers.
			DataTable tableLeftOver = new DataTable();
			DbCommand cmdLeftOver = m_dbObjectFactory.CreateCommand(leftOver);
			DbDataAdapter da = m_dbObjectFactory.CreateDataAdapter(cmdLeftOver);
			DbConnection conLeftOver = cmdLeftOver.Connection;
			// Disposing the connection here also closes it if the fill or delete throws.
			using (conLeftOver)
			{
				conLeftOver.Open();
				// fill dossier table
				da.Fill(tableLeftOver);

				const string deletePlausis = "DELETE FROM sh_dossier_plausi WHERE sh_dossier_id IN (SELECT sh_dossier_id FROM @DossierIdTableType) and version=0";
				DbCommand cmdDeletePlausis = m_dbObjectFactory.CreateCommand(conLeftOver, deletePlausis);

				// set parameter
				SqlParameter para = ((SqlCommand)cmdDeletePlausis).Parameters.AddWithValue("@DossierIdTableType", tableLeftOver);
				// A structured parameter passes the whole table in one call; the column names of
				// the DataTable must match the server type dbo.DossierIdTableType.
				para.SqlDbType = SqlDbType.Structured;
				para.TypeName = "dbo.DossierIdTableType";

				// execute cleanup
				cmdDeletePlausis.ExecuteNonQuery();
			}
		}

		#region Private funktions

		/// <summary>
		/// Füllt die Zeile mit den Daten.
		/// </summary>
		/// <param name="nBoardId">Die ID des Boards</param>
		/// <param name="nDossierId">Die Dossier-ID</param>
		/// <param name="nVersionId">Die Versions-ID</param>
		/// <param name="plausi">Die Plausi</param>
		/// <param name="row">Die zu befüllende Zeile.</param>
		private void SetRow(int nBoardId, int nDossierId, int nVersionId, Plausi plausi, DataRow row)
		{
			row["board_id"] = nBoardId;
			row["sh_dossier_id"] = nDossierId;
			row["version"] = nVersionId;
			// The plausi number is required; an empty or non-numeric value throws here instead of
			// writing DBNull.
			row["plausi_nr"] = int.Parse(plausi.PlausiNr);
			row["variabel_nr"] = plausi.VariableNr;
			row["meldung"] = plausi.Meldung;
			// Empty optional ids become DBNull so the column stays NULL rather than failing to
			// parse.
			row["phase_nr"] = string.IsNullOrEmpty(plausi.PhaseNr) ? DBNull.Value : (object)int.Parse(plausi.PhaseNr);
			row["etappe_nr"] = string.IsNullOrEmpty(plausi.EtappeNr) ? DBNull.Value : (object)int.Parse(plausi.EtappeNr);
			row["hilfe_id"] = string.IsNullOrEmpty(plausi.HilfeId) ? DBNull.Value : (object)int.Parse(plausi.HilfeId);
			// Local time of the server running this code, not of the database.
			row["ins_dat"] = DateTime.Now;
		}

		#endregion
	}
}
