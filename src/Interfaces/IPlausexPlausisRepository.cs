/*
 * Contract for local plausibility results: saving and deleting run inside a caller-supplied
 * transaction, deletion goes by board or by dossier and version, GetDossierjahr may return no
 * value, and CleanLocalPlausis takes no transaction.
 */
using System.Data;
using SOSTAT.Services.PlausexCentral;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Plausibility results of the central service (implemented by PlausexPlausisRepository).
	/// </summary>
	public interface IPlausexPlausisRepository
	{
		bool SavePlausis(IDbTransaction dbTransaction, ResponsePlausis plausis, BoardRepository.BoardArt boardArt, int nBoardId);
		bool DeletePlausis(IDbTransaction dbTransaction, int nBoardId);
		bool DeletePlausis(IDbTransaction dbTransaction, int nDossierId, int nVersion);
		int? GetDossierjahr(IDbTransaction dbTransaction, int nDossierId, int nVersionId);
		void CleanLocalPlausis();
	}
}
