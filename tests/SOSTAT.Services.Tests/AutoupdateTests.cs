/*
 * Runs AutoupdateService.CheckInfrastrukturDataAsync against the local web service at Service and
 * checks both its answer and the login rows it writes. The proxy settings stored under the
 * registry key User decide whether the service can be reached. Each test builds a fresh
 * environment with a new Guid as SedexAsyncHome, so the login rows it counts are its own.
 * ProxyHelper is also called directly for the failure path and for password decryption.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Concevis.Data.Common;
using SOSTAT.Services.Autoupdate;
using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.Infrastructure.Helpers;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// The settings live in the run's registry and these tests change them: the classes that write or
	// depend on them share one collection, so they run one after the other.
	// Process=own: .ci/run runs this class in a process of its own (Mono's SOAP client spoils the app settings).
	[Collection("Settings")]
	[Trait("Process", "own")]
	public class AutoupdateTests
	{
		/// <summary>
		/// The registry key under which the proxy values below are written.
		/// </summary>
		static readonly string User = SOSTATRegistryService.ConfigKeyBase + "\\user";
		static readonly Uri Service = new Uri("http://127.0.0.1:18080/AutoupdateWebService/AutoupdateWebService.asmx");

		static SOSTAT.Entities.Model.Infrastructure NewEnvironment()
		{
			// The new Guid keeps the rows of this environment apart from those of every other test
			// and run.
			return new SOSTAT.Entities.Model.Infrastructure { BenutzerId = 1, SozialleistungstraegerId = 7, ProgramVersion = "3.0", DatabaseVersion = "3.00.00", SedexAsyncHome = Guid.NewGuid().ToString() };
		}

		static int LoginRows(string sedexHome, string condition = "")
		{
			// The condition is appended unchanged, so it must begin with " AND"; the home value is
			// quoted by ToSqlString.
			int? count = 0;
			CDbHelper.ExecuteScalar(Db.Factory(), "SELECT COUNT(*) FROM login WHERE sedex_async_home = " + CDbHelper.ToSqlString(Db.Factory(), sedexHome) + condition, ref count);
			return count.Value;
		}

		static void SetProxy(string url, int port, string user, string password)
		{
			SOSTATRegistryService.SetValue(User, "ProxyUrl", url);
			SOSTATRegistryService.SetValue(User, "ProxyPort", port);
			SOSTATRegistryService.SetValue(User, "ProxyBenutzer", user);
			SOSTATRegistryService.SetValue(User, "ProxyPasswort", password);
		}

		[Fact]
		public void InstallationDataIsRecordedOnceAndSentOnce()
		{
			// With an empty proxy URL the service is reached, as the "OK " answer below requires.
			SetProxy("", 8080, "", "");
			var environment = NewEnvironment();
			string answer = new AutoupdateService(Service).CheckInfrastrukturDataAsync(environment, Db.Factory()).Result;

			Assert.StartsWith("OK ", answer);
			// The first check writes exactly one login row with server_os filled and sets
			// SqlServerVersion on the environment object.
			Assert.Equal(1, LoginRows(environment.SedexAsyncHome, " AND server_os <> ''"));
			Assert.False(string.IsNullOrEmpty(environment.SqlServerVersion));

			var again = NewEnvironment();
			again.SedexAsyncHome = environment.SedexAsyncHome;
			// A second check with the same home answers "" and adds no row, so the count stays at
			// 1.
			Assert.Equal("", new AutoupdateService(Service).CheckInfrastrukturDataAsync(again, Db.Factory()).Result);
			Assert.Equal(1, LoginRows(environment.SedexAsyncHome));
		}

		[Fact]
		public void NothingIsSentWhenTheCheckUrlCannotBeReached()
		{
			// a proxy on a closed port: the check URL is out of reach
			SetProxy("127.0.0.1", 9, "", "");
			try
			{
				var environment = NewEnvironment();
				Assert.Equal("", new AutoupdateService(Service).CheckInfrastrukturDataAsync(environment, Db.Factory()).Result);
				// Even when the service is out of reach, one login row is written; only the
				// sending fails.
				Assert.Equal(1, LoginRows(environment.SedexAsyncHome));

				IWebProxy proxy = null;
				string error = "";
				// On failure GetProxySettings returns false, leaves proxy null and puts a message
				// in error.
				Assert.False(ProxyHelper.GetProxySettings(ref proxy, ref error));
				Assert.Null(proxy);
				Assert.NotEqual("", error);
			}
			finally
			{
				// The empty proxy is restored so that the later tests in the "Settings" collection
				// reach the service.
				SetProxy("", 8080, "", "");
			}
		}

		[Fact]
		public void AProxyWithUserAndPasswordGetsTheDecryptedPassword()
		{
			// The stored password is the Base64 text of the UTF-8 bytes protected for the current
			// user, the form SetProxyCredentials turns back into "geheim".
			string stored = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes("geheim"), null, DataProtectionScope.CurrentUser));
			IWebProxy proxy = new WebProxy("127.0.0.1", 3128);
			ProxyHelper.SetProxyCredentials("meier", stored, 0, ref proxy);
			NetworkCredential credential = proxy.Credentials.GetCredential(new Uri("http://127.0.0.1:3128"), "Basic");
			Assert.Equal("meier", credential.UserName);
			Assert.Equal("geheim", credential.Password);

			ProxyHelper.SetProxyCredentials("meier", "", 0, ref proxy);
			// An empty stored password makes the proxy use CredentialCache.DefaultCredentials
			// instead of a user credential.
			Assert.Same(CredentialCache.DefaultCredentials, proxy.Credentials);
		}
	}
}
