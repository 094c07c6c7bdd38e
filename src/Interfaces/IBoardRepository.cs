/*
 * Contract for board storage: InsertBoard adds a board, UpdateBoard applies a plausibility
 * response inside the caller's transaction and reports the board id and status through out
 * parameters, and the lookups take a message id or a board id.
 */
using System.Collections.Generic;
using System.Data;
using SOSTAT.Services.PlausexCentral;
using SOSTAT.Services.Repository;
using Board = SOSTAT.Entities.Model.Board;
using Phase = SOSTAT.Entities.Model.Phase;
using Etappe = SOSTAT.Entities.Model.Etappe;

namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Boards of EDE/Plausex runs with their phases and stages (implemented by BoardRepository).
	/// </summary>
	public interface IBoardRepository
	{
		bool InsertBoard(Board board);
		bool UpdateBoard(IDbTransaction dbTransaction, ResponsePlausis plausiResponse, BoardRepository.BoardArt boardArt, out int? nBoardId, out BoardRepository.BoardStatus boardStatus);
		int? GetBoardArt(string sMessageId);
		int? GetBoardStatus(string sMessageId);
		List<Phase> GetPhasen(int nBoardId);
		List<Etappe> GetEtappen(int nBoardId);
	}
}
