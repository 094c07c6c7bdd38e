using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace SOSTAT.Services.PlausexCentral
{
	/// <summary>
	/// Asks the sedex adapter about itself through its monitoring URL.
	/// </summary>
	public static class SedexSettingsTester
	{
		/// <summary>
		/// The monitoring page of the adapter, whose first number is the adapter's major version;
		/// TimeoutException when it does not answer within nTimeoutSeconds.
		/// </summary>
		public static async Task<string> GetAdapterVersion(string sSedexHome, string sMonitoringUrl, IWebProxy proxy, int nTimeoutSeconds)
		{
			using (HttpClient http = new HttpClient(new HttpClientHandler { Proxy = proxy }) { Timeout = TimeSpan.FromSeconds(nTimeoutSeconds) })
			{
				try
				{
					return await http.GetStringAsync(sMonitoringUrl);
				}
				catch (OperationCanceledException)
				{
					throw new TimeoutException();
				}
			}
		}
	}
}
