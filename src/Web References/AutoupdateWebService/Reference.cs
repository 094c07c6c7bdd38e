// Web reference proxy of the update service (doc/literal SOAP, namespace http://tempuri.org/).
namespace SOSTAT.Services.AutoupdateWebService
{
	using System.Web.Services;
	using System.Web.Services.Description;
	using System.Web.Services.Protocols;

	[WebServiceBinding(Name = "AutoupdateWebServiceSoap", Namespace = "http://tempuri.org/")]
	public partial class AutoupdateWebService : SoapHttpClientProtocol
	{
		public AutoupdateWebService()
		{
			// The endpoint is read from the project settings each time a proxy is created; setting
			// Url afterwards points only this instance elsewhere.
			this.Url = global::SOSTAT.Services.Properties.Settings.Default.SOSTAT_Services_AutoupdateWebService_AutoupdateWebService;
		}

		/// <summary>
		/// Document/literal, wrapped: the arguments travel as child elements of one
		/// SendInfrastrukturDataWithAdapterVersion element in the tempuri namespace, and the first
		/// string is sent as the SOAPAction header.
		/// </summary>
		[SoapDocumentMethod("http://tempuri.org/SendInfrastrukturDataWithAdapterVersion", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string SendInfrastrukturDataWithAdapterVersion(string sqlServerName, string clientOS, string serverOS, string sqlServerVersion, string ffsVersion, string programVersion, string databaseVersion, int sozialleistungstraegerId, string sedexAsyncHome, string sedexAsyncInbox, string sedexAsyncOutbox, string sedexAsyncReceipt, string sedexSyncBaseUrl, string sedexAdapterVersion)
		{
			// Invoke matches this array to the method's parameters by position, so its order must
			// follow the parameter list; a SOAP fault comes back as a SoapException.
			object[] results = this.Invoke("SendInfrastrukturDataWithAdapterVersion", new object[] { sqlServerName, clientOS, serverOS, sqlServerVersion, ffsVersion, programVersion, databaseVersion, sozialleistungstraegerId, sedexAsyncHome, sedexAsyncInbox, sedexAsyncOutbox, sedexAsyncReceipt, sedexSyncBaseUrl, sedexAdapterVersion });
			// The return value comes first in results, ahead of any out parameters (none here).
			return (string)results[0];
		}
	}
}
