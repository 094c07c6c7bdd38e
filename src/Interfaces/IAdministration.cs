namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Name checks for the administrator account, groups and rights.
	/// </summary>
	public interface IAdministration
	{
		bool IsAdminName(string sName);
		bool IsAdminGroupName(string sGroupName);
		bool IsReservedGroupName(string sGroupName);
		bool IsAdminRightName(string sName);
	}
}
