using System.Collections.Generic;
using SOSTAT.Entities.Model.Sedex;
using SOSTAT.Services.PlausexCentral;

namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Sedex options, step labels and transport history (implemented by SedexRepository).
	/// </summary>
	public interface ISedexRepository
	{
		Dictionary<int, string> GetSedexOptionBez(int nLanguageId);
		Dictionary<int, string> GetSedexStepsLabels(int nLanguageId, SedexStepTyp sedexStepTyp);
		bool SaveTransportHistoryEntry(SedexTransportHistory entry);
		string GetLastOutboxFile();
	}
}
