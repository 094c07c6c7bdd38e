namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Result of an import (ImportService.ImportStatus); NONE until the import has run.
	/// </summary>
	public enum ImportStatus
	{
		NONE,
		SUCCEEDED,
		FAILED,
		ALL_DOSSIERS_EQUAL,
		WRONG_VERSION,
		WRONG_EXPORTTYPE
	}
}
