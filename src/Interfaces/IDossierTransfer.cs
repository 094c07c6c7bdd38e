using System.Data.Common;

namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Transfer of a dossier into the next survey year.
	/// </summary>
	public interface IDossierTransfer
	{
		bool Transfer(ShDossierEx shDossierEx, int nExportjahr, bool bDeleteAuszahlungen, DbTransaction dbTransaction);
	}
}
