using System;
using System.Linq;
using System.Xml.Linq;

namespace SOSTAT.Services.PlausexCentral
{
	/// <summary>
	/// Turns a SOAP fault (SOAP 1.1 or 1.2) in a response body into an exception.
	/// </summary>
	public static class SoapFaultHandler
	{
		/// <summary>
		/// The fault text of the sedex web proxy's answer is the message.
		/// </summary>
		public class SedexWebProxyFaultException : Exception
		{
			public SedexWebProxyFaultException(string sMessage) : base(sMessage)
			{
			}
		}

		public static void ThrowIfSoapFault(string sResponseXml)
		{
			XElement fault = XDocument.Parse(sResponseXml).Descendants()
				.FirstOrDefault(x => x.Name.LocalName == "Fault" && x.Parent != null && x.Parent.Name.LocalName == "Body");
			if (fault != null)
			{
				// SOAP 1.1 carries the text in faultstring, SOAP 1.2 in Reason/Text.
				XElement text = fault.Descendants().FirstOrDefault(x => x.Name.LocalName == "faultstring" || x.Name.LocalName == "Text");
				throw new SedexWebProxyFaultException((text ?? fault).Value);
			}
		}
	}
}
