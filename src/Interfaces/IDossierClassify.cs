namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Classify (freeze), declassify and delete dossier versions.
	/// </summary>
	public interface IDossierClassify
	{
		bool Classify(ShDossierEx source, int nVersion, bool bAskForOverwrite = true);
		bool Declassify(ShDossierEx shDossierEx);
		bool Delete(ShDossierEx shDossierEx);
	}
}
