using Concevis.Data.Common;

namespace SOSTAT.Services.Tests
{
	// The database as the program reaches it: SQL Server (the stand-in that .ci/run starts).
	public static class Db
	{
		public const string ConnectionString = "Data Source=127.0.0.1,14330;Initial Catalog=sostat;User ID=sostat;Password=sostat;Encrypt=false";
		public const string JuraConnectionString = "Data Source=127.0.0.1,14330;Initial Catalog=sostat_ju;User ID=sostat;Password=sostat;Encrypt=false";

		public static CDbObjectFactory Factory()
		{
			return new CDbObjectFactory(ConnectionString);
		}

		public static CDbObjectFactory JuraFactory()
		{
			return new CDbObjectFactory(JuraConnectionString);
		}
	}
}
