namespace SOSTAT.Services.Common
{
	/// <summary>
	/// Type number in the header of an export file. The import accepts only eAnonymous, which is
	/// the number the backup writes (Transformation.eExportTyp.eBackup = 4).
	/// </summary>
	public enum eExportType
	{
		eAnonymous = 4
	}
}
