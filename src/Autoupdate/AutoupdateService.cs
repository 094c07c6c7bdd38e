/*
 * Sends the client's infrastructure description to an update web service whose URL is fixed at
 * construction. The check method first records login data and sends only when that succeeds. The
 * send method gets a proxy through ProxyHelper, runs the blocking service call on a task, and
 * turns each failure into an empty string.
 */
using SOSTAT.Entities.Model;
using SOSTAT.Services.AutoupdateWebService;
using SOSTAT.Services.Infrastructure.Helpers;
using System;
using System.Threading.Tasks;
using Concevis.Data.Common;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services.Autoupdate
{
	public class AutoupdateService
	{
		private Uri m_url;

		public AutoupdateService(Uri sUrl)
		{
			m_url = sUrl;
		}

		public async Task<string> CheckInfrastrukturDataAsync(SOSTAT.Entities.Model.Infrastructure infrastructure, CDbObjectFactory dbObjectFactory)
		{
			string sResult = string.Empty;

			// When the login data is not recorded, an empty string comes back without the service
			// being contacted.
			if (BoSystemInfo.InsertLoginData(infrastructure, dbObjectFactory))
			{
				sResult = await SendInfrastrukturDataAsync(infrastructure);
			}
			
			return sResult;
		}

		public async Task<string> SendInfrastrukturDataAsync(SOSTAT.Entities.Model.Infrastructure infrastructure)
		{
			string sResponse = string.Empty;


			System.Net.IWebProxy proxy = null;
			string sMessageError = string.Empty;

			// If no working proxy or connection is found, the service is never called and the
			// result stays empty.
			if (ProxyHelper.GetProxySettings(ref proxy, ref sMessageError))
			{
				AutoupdateWebService.AutoupdateWebService autoupdateWebService = new AutoupdateWebService.AutoupdateWebService();
				autoupdateWebService.Proxy = proxy;
				autoupdateWebService.Url = m_url.ToString();

				try
				{
					// The service call is synchronous, so it runs on a task to let callers await
					// it. Only the text the service returns reaches the caller.
					sResponse = await Task.Factory.StartNew<string>(() => { return autoupdateWebService.SendInfrastrukturDataWithAdapterVersion(
						infrastructure.SqlServerName,
						 infrastructure.ClientOS,
						 infrastructure.ServerOS,
						 infrastructure.SqlServerVersion,
						 infrastructure.FFSVersion,
						 infrastructure.ProgramVersion,
						 infrastructure.DatabaseVersion,
						 infrastructure.SozialleistungstraegerId,
						 infrastructure.SedexAsyncHome,
						 infrastructure.SedexAsyncInbox,
						 infrastructure.SedexAsyncOutbox,
						 infrastructure.SedexAsyncReceipt,
						 infrastructure.SedexSyncBaseUrl,
						 infrastructure.SedexAdapterVersion); });

				}
				catch (Exception)
				{
					// do nothing here so it's possible to continue
					// with the login process
				}
			}

			return sResponse;
		}
	}
}
