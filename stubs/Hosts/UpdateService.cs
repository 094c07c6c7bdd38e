// Stands in for the update service's SOAP endpoint AutoupdateWebService.asmx: records the installation data each call sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Xml.Linq;

namespace Hosts
{
	public static class UpdateService
	{
		private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private static readonly XNamespace Tns = "http://tempuri.org/";
		private static readonly string LogFile = Path.Combine(Program.DataDir, "infrastructure.jsonl");
		private static readonly object s_lock = new object();

		public static bool Handle(HttpListenerContext ctx)
		{
			if (!ctx.Request.Url.AbsolutePath.Equals("/AutoupdateWebService/AutoupdateWebService.asmx", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			// Any GET, including a request for the WSDL, gets a SOAP fault here, whereas an
			// ASP.NET .asmx endpoint answers a GET with its help page or, for ?wsdl, its service
			// description.
			XElement call = ctx.Request.HttpMethod == "POST" ? XDocument.Load(ctx.Request.InputStream).Root.Element(Soap + "Body")?.Element(Tns + "SendInfrastrukturDataWithAdapterVersion") : null;
			if (call == null)
			{
				Reply(ctx, 500, new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Expected a POST of SendInfrastrukturDataWithAdapterVersion"));
				return true;
			}

			// One JSON line per call: when it came and each parameter element by name (omitted ones are null).
			Dictionary<string, string> record = new Dictionary<string, string> { ["received"] = DateTime.Now.ToString("s") };
			foreach (XElement parameter in call.Elements())
			{
				record[parameter.Name.LocalName] = parameter.Value;
			}
			int nStored;
			lock (s_lock)
			{
				File.AppendAllText(LogFile, JsonSerializer.Serialize(record) + "\n");
				nStored = File.ReadLines(LogFile).Count();
			}
			Reply(ctx, 200, new XElement(Tns + "SendInfrastrukturDataWithAdapterVersionResponse",
				new XElement(Tns + "SendInfrastrukturDataWithAdapterVersionResult", $"OK {nStored}")));
			return true;
		}

		private static void Reply(HttpListenerContext ctx, int nStatus, params XElement[] content)
		{
			XElement body = new XElement(Soap + "Body", nStatus == 200 ? content : new object[] { new XElement(Soap + "Fault", content) });
			XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), body);
			Program.Reply(ctx, nStatus, "text/xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
		}
	}
}
