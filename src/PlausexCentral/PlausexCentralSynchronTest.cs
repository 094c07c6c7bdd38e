/*
 * Checks that the synchronous web service can be reached. It first resolves proxy settings, then
 * reads the adapter version through the monitoring URL, and chooses a probe from that version.
 * Below version 6 it posts a SOAP 1.2 echo envelope; from version 6 on it sends a GET for the WSDL
 * of a check service. TestRequest catches all exceptions and reports each failure only through
 * ErrorMessage. ErrorMessage is assigned only on failure paths, so callers read it after awaiting
 * the call.
 */
using SOSTAT.Services.Extensions;
using SOSTAT.Services.Infrastructure.Helpers;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SOSTAT.Services.PlausexCentral
{
    /// <summary>
    /// Prüft bei Plausex Central die Verbindung
    /// </summary>
    public class PlausexCentralSynchronTest : IPlausexCentralSynchronTest
    {
        /// <summary>
        /// Set in the constructor. The URL, timeout, home path and monitoring URL of every probe
        /// are read from these settings.
        /// </summary>
        private readonly SedexSettings m_sedexSettings;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="settings">Einstellungen</param>
        public PlausexCentralSynchronTest(SedexSettings settings)
        {
            m_sedexSettings = settings;
        }

        /// <summary>
        /// Fehlermeldung
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Prüft verschiedene BenutzterEinrichtungen
        /// </summary>
        /// <param name="sBaseUrl">Url</param>
        /// <returns></returns>
        public async Task TestRequest(string sBaseUrl)
        {
            try
            {
                var statusCode = HttpStatusCode.OK;

                var sUrl = m_sedexSettings.Sync.UrlBase.ToString();
                // A trailing slash is added when missing, so that a base ending in "ws" becomes
                // "ws/". The endpoint names appended later then form their own path segment.
                sUrl = sUrl.EndsWith("/") ? sUrl : sUrl + "/";

                IWebProxy proxy = null;

                var sProxyMessage = string.Empty;
                // GetProxySettings fills proxy and message by ref. When it returns false, the
                // message becomes ErrorMessage and no request is sent.
                if (ProxyHelper.GetProxySettings(ref proxy, ref sProxyMessage))
                {
                    var adapterVersion = await SedexSettingsTester.GetAdapterVersion(m_sedexSettings.Async.Home,
                        m_sedexSettings.Common.MonitoringUrl.ToString(), proxy, m_sedexSettings.Sync.ResponseTimeoutTest);
                    
                    // The version text is reduced to the number FindFirstNumber returns. For
                    // example, 5 leads to DoRequest and 6 leads to DoRequest2. If no number
                    // parses, the exception thrown below lands in the fallback handler, which
                    // reports its message.
                    if (int.TryParse(adapterVersion.FindFirstNumber(), out var nAdapterVersion))
                    {
                        if(nAdapterVersion < 6)
                        {
                            statusCode = await DoRequest(sUrl, proxy);
                        }
                        else
                        {
                            statusCode = await DoRequest2(sUrl, proxy);
                        }
                    }
                    else
                    {
                        throw new Exception("Adapter-Version nicht gefunden");
                    }


                    // Any status other than OK is formatted into the resource text. Because
                    // DoRequest2 turns request failures into NotFound, an unreachable service
                    // shows up here as a 404 status.
                    if (statusCode != HttpStatusCode.OK)
                    {
                        ErrorMessage = string.Format(Properties.Resources.IDS_SEDEX_TEST_WEBSERVICE_PROXY_STATUS_FMT,
                            statusCode);
                        return;
                    }
                }
                else
                {
                    ErrorMessage = sProxyMessage;
                    return;
                }
            }
            catch (WebException ex)
            {
                ErrorMessage = ex.Message;

                // A connection failure replaces the raw exception text with the resource message.
                if (ex.Status == WebExceptionStatus.ConnectFailure)
                {
                    ErrorMessage = Properties.Resources.IDS_SEDEX_TEST_URL_ERROR;
                }
            }
            catch (TimeoutException)
            {
                // Only the probe methods raise this exception, after converting an HttpClient
                // cancellation.
                ErrorMessage = Properties.Resources.IDS_CHECK_SYNC_UT_TIMEOUT;
            }
            catch (Exception exFallback)
            {
                // Combines the message and the inner message on two lines. Without an inner
                // exception, only the message and a trailing newline remain.
                ErrorMessage = exFallback.Message + Environment.NewLine + exFallback.InnerException?.Message;
            }
        }

        /// <summary>
        /// Sends a GET for the WSDL. EnsureSuccessStatusCode throws for any non-2xx code, and the
        /// catch below maps that to NotFound. So a 500 response is reported as 404, while other 2xx
        /// codes pass through unchanged.
        /// </summary>
        private async Task<HttpStatusCode> DoRequest2(string sBaseUrl, IWebProxy proxy)
        {
            var statusCode = HttpStatusCode.OK;
            var httpClientHandler = new HttpClientHandler
            {
                Proxy = proxy
            };

            string destinationUrl = sBaseUrl + "CheckSedexWebService?wsdl";

            // ... Use HttpClient.
            using (var http = new HttpClient(httpClientHandler))
            {
                try
                {
                    // The timeout is given in seconds in the settings.
                    http.Timeout = TimeSpan.FromSeconds(m_sedexSettings.Sync.ResponseTimeoutTest);
                    var response = await http.GetAsync(destinationUrl);

                    statusCode = response.StatusCode;

                    response.EnsureSuccessStatusCode();
                    return statusCode;
                }
                catch (OperationCanceledException)
                {
                    // An HttpClient timeout arrives as a cancellation. Rethrowing it as
                    // TimeoutException lets TestRequest show the timeout message.
                    throw new TimeoutException();
                }

                catch (HttpRequestException)
                {
                    statusCode = HttpStatusCode.NotFound;
                    return statusCode;
                }
            }
        }

        /// <summary>
        /// Posts the SOAP 1.2 echo envelope and returns whatever status code comes back, without a
        /// success check. Connection errors propagate as HttpRequestException, not WebException, so
        /// they reach the fallback handler in TestRequest.
        /// </summary>
        private async Task<HttpStatusCode> DoRequest(string sBaseUrl, IWebProxy proxy)
        {
            var sEnvelope = @"<soap:Envelope xmlns:soap=""http://www.w3.org/2003/05/soap-envelope"" xmlns:ech=""http://echows.wsproxy.sedex.bit.admin.ch"">
										<soap:Header/>
										<soap:Body>
										<ech:echo>
										<ech:echoString>Loopback test to check wsproxy health</ech:echoString>
										</ech:echo>
										</soap:Body>
										</soap:Envelope>";

            var httpClientHandler = new HttpClientHandler
            {
                Proxy = proxy
            };

            string destinationUrl = sBaseUrl + "echows.echowsHttpSoap12Endpoint";

            // ... Use HttpClient.
            using (var http = new HttpClient(httpClientHandler))
            {
                var httpRequestMessage = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(destinationUrl),
                };

                // The SOAPAction header is set to the endpoint URL itself.
                httpRequestMessage.Headers.Add("SOAPAction", destinationUrl);
                // application/soap+xml is the content type used by SOAP 1.2. The envelope is sent
                // as UTF-8.
                httpRequestMessage.Content = new StringContent(sEnvelope, Encoding.UTF8, "application/soap+xml");

                // The timeout must be set before SendAsync, because HttpClient does not allow
                // changing it once a request has started.
                http.Timeout = TimeSpan.FromSeconds(m_sedexSettings.Sync.ResponseTimeoutTest);
                try
                {
                    // ... Send HTTP request.
                    var response = await http.SendAsync(httpRequestMessage);

                    return response.StatusCode;
                }
                catch (OperationCanceledException)
                {
                    throw new TimeoutException();
                }
            }
        }
    }
}
