/*
 * Builds the web proxy for outgoing service calls from per-user configuration values, then tests
 * it by opening a URL named in the application settings. A configured proxy URL gives a WebProxy
 * with the stored port (8080 by default) and credentials; otherwise the system proxy with default
 * credentials is used. Any build or connection failure leaves the proxy null and the result false.
 */
using Concevis.Diagnostics;
using SOSTAT.Services.Properties;
using SOSTAT.Services.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace SOSTAT.Services.Infrastructure.Helpers
{
	public static class ProxyHelper
	{
		public static bool GetProxySettings(ref IWebProxy proxy, ref string sMessageError)
		{
			proxy = null;
			bool bIsProxyValid = true;

			// Aus den Registry-Keys den Benutzer und das Passwort für den Proxy auslesen und den Proxy setzen
			string sProxyBenutzer = SOSTATRegistryService.GetValue(SOSTATRegistryService.ConfigKeyBase + "\\user", "ProxyBenutzer", string.Empty);
			string sProxyPasswort = SOSTATRegistryService.GetValue(SOSTATRegistryService.ConfigKeyBase + "\\user", "ProxyPasswort", string.Empty);
			string sProxyUrl = SOSTATRegistryService.GetValue(SOSTATRegistryService.ConfigKeyBase + "\\user", "ProxyUrl", string.Empty);
			int proxyPort = SOSTATRegistryService.GetValue(SOSTATRegistryService.ConfigKeyBase + "\\user", "ProxyPort", 8080);

			int nProxySmartCard = SOSTATRegistryService.GetValue(SOSTATRegistryService.ConfigKeyBase + "\\user", "ProxySmartCard", 0);

			if (!String.IsNullOrWhiteSpace(sProxyUrl))
			{
				try
				{
					proxy = new WebProxy(sProxyUrl, proxyPort);
					SetProxyCredentials(sProxyBenutzer, sProxyPasswort, nProxySmartCard, ref proxy);
				}
				catch (Exception ex) when (ex is UriFormatException || ex is WebException)
				{
					proxy = null;
					bIsProxyValid = false;
					// On this path the caller gets a modal dialog as well as the error text.
					MessageBox.Show(Resources.IDS_PROXY_URI_ERROR, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
					sMessageError = Resources.IDS_PROXY_URI_ERROR;
				}
				catch (Exception ex)
				{
					proxy = null;
					bIsProxyValid = false;
					CTrace.TraceException(ex);
				}
			}
			else
			{
				// This changes the process-wide ServicePointManager setting, so it affects every
				// later request in the process, not just this proxy.
				ServicePointManager.Expect100Continue = false;
				proxy = WebRequest.GetSystemWebProxy();
				proxy.Credentials = CredentialCache.DefaultCredentials;
			}

			// The check also runs after a failed build, with proxy null. If it fails, its
			// exception message replaces any error text set above.
			if (!CheckInternetConnection(proxy, ref sMessageError))
			{
				proxy = null;
				bIsProxyValid = false;
			}

			return bIsProxyValid;
		}

		public static void SetProxyCredentials(string sProxyUser, string sProxyPasswort, int nProxySmartCard, ref IWebProxy proxy)
		{
			if (proxy != null)
			{
				// With flag value 1, default credentials are set if any current-user certificate
				// has an RSA private key on a hardware device. If none does, the credentials are
				// left as they were.
				if (nProxySmartCard == 1)
				{

					List<X509Certificate2> valid = new List<X509Certificate2>();
					X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
					store.Open(OpenFlags.ReadOnly);
					valid.AddRange(store.Certificates.OfType<X509Certificate2>());
					foreach (var certificate in valid)
					{
						if (certificate.HasPrivateKey)
						{
							RSACryptoServiceProvider privateKey = certificate.PrivateKey as RSACryptoServiceProvider;
							if (privateKey != null)
							{
								if (privateKey.CspKeyContainerInfo.HardwareDevice)
								{
									proxy.Credentials = CredentialCache.DefaultCredentials;
								}
							}
						}

					}
				}
				else
				{
					if (!String.IsNullOrWhiteSpace(sProxyUser) && !String.IsNullOrWhiteSpace(sProxyPasswort))
					{
						// Both name and password must be non-blank, and the stored password goes
						// through AESHelper.DecryptString first. Otherwise default credentials are
						// used.
						proxy.Credentials = new NetworkCredential(sProxyUser, AESHelper.DecryptString(sProxyPasswort));
					}
					else
					{
						proxy.Credentials = CredentialCache.DefaultCredentials;
					}
				}
			}
		}

		private static bool CheckInternetConnection(IWebProxy proxy, ref string sErrorMsg)
		{
			bool bInternetCheck = false;
			try
			{
				// Any exception, including a missing or malformed URL setting, counts as no
				// connection, and only its message is kept.
				using (WebClient client = new WebClient())
				{
					client.Proxy = proxy;
					using (client.OpenRead(System.Configuration.ConfigurationManager.AppSettings["CheckInternetConnection"]))
					{
						bInternetCheck = true;
					}
				}
			}
			catch (Exception ex)
			{
				sErrorMsg = ex.Message;
			}
			return bInternetCheck;
		}
	}
}
