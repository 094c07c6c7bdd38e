// Stands in for the central plausibility service (SOAP checkData behind the sedex web-service proxy) and the proxy's check URLs and the adapter's monitoring page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Hosts
{
	public static class PlausexService
	{
		public static readonly XNamespace Dossiers = "http://xmlns.sasta.ch/dossiers/15";
		public static readonly XNamespace Plausis = "http://xmlns.sasta.ch/plausis/15";
		private static readonly XNamespace CheckData = "http://xmlns.sasta.ch/checkdata/16";
		private static readonly XNamespace Commons = "http://xmlns.sasta.ch/commons/16";
		private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private static readonly XNamespace Soap12 = "http://www.w3.org/2003/05/soap-envelope";
		// The version the adapter's monitoring page reports (6 and above: the proxy is checked by GET of its WSDL).
		private const string AdapterVersion = "6.1.0";

		public static bool Handle(HttpListenerContext ctx)
		{
			string sPath = ctx.Request.Url.AbsolutePath;
			if (sPath.EndsWith("/SHSWebService") && ctx.Request.HttpMethod == "POST")
			{
				CheckDataCall(ctx);
			}
			else if (sPath.EndsWith("/CheckSedexWebService") && ctx.Request.Url.Query == "?wsdl")
			{
				// Answers with only an empty wsdl:definitions root named CheckSedexWebService,
				// unlike a real service's WSDL, which describes its types, messages, port types,
				// bindings and service endpoint.
				Program.Reply(ctx, 200, "text/xml", new XElement(XName.Get("definitions", "http://schemas.xmlsoap.org/wsdl/"), new XAttribute("name", "CheckSedexWebService")).ToString());
			}
			else if (sPath.EndsWith("/echows.echowsHttpSoap12Endpoint") && ctx.Request.HttpMethod == "POST")
			{
				XNamespace echo = "http://echows.wsproxy.sedex.bit.admin.ch";
				string sText = XDocument.Load(ctx.Request.InputStream).Descendants(echo + "echoString").First().Value;
				Program.Reply(ctx, 200, "application/soap+xml", new XElement(Soap12 + "Envelope", new XElement(Soap12 + "Body",
					new XElement(echo + "echoResponse", new XElement(echo + "return", sText)))).ToString());
			}
			else if (sPath == "/sedex-monitor")
			{
				Program.Reply(ctx, 200, "text/plain", "sedex client " + AdapterVersion);
			}
			else
			{
				return false;
			}
			return true;
		}

		private static void CheckDataCall(HttpListenerContext ctx)
		{
			XElement request = XDocument.Load(ctx.Request.InputStream).Root.Element(Soap + "Body")?.Element(CheckData + "checkDataRequest");
			XElement infos = request?.Element(Dossiers + "infos");
			string sSedexId = (string)infos?.Element(Dossiers + "expInfos")?.Element(Dossiers + "sedexId") ?? string.Empty;
			object body;
			if (infos == null)
			{
				body = Fault("soap:Client", "checkDataRequest with infos expected");
			}
			else if (!Regex.IsMatch(sSedexId, @"^T?\d+-[0-9A-Za-z]+-[0-9A-Za-z]+$"))
			{
				body = Fault("soap:Client", $"Unbekannte sedex-ID '{sSedexId}'");
			}
			else
			{
				body = new XElement(CheckData + "checkDataResponse",
					new XElement(CheckData + "status", new XElement(Commons + "success", "true"), new XElement(Commons + "statusCode", 1000), new XElement(Commons + "statusText", "OK")),
					Check(infos, request.Elements(Dossiers + "dossier"), CheckData + "plausis"));
			}
			// The sedex web-service proxy answers faults with HTTP 200 as well.
			XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
			Program.Reply(ctx, 200, "text/xml", envelope.ToString(SaveOptions.DisableFormatting));
		}

		private static XElement Fault(string sCode, string sText)
		{
			return new XElement(Soap + "Fault", new XElement("faultcode", sCode), new XElement("faultstring", sText));
		}

		/// <summary>
		/// The checks of a delivery (infos and dossier elements of namespace dossiers/15): the element
		/// rootName with the board (phase 1, stage 1 the delivery, stage 2 the contents) and the findings.
		/// 3000-3999 refuse the delivery; 100000 concerns the delivery, not one dossier.
		/// </summary>
		public static XElement Check(XElement infos, IEnumerable<XElement> dossiers, XName rootName)
		{
			XElement expInfos = infos.Element(Dossiers + "expInfos");
			XElement totals = infos.Element(Dossiers + "dossiersInfos");
			string sJahr = (string)expInfos.Element(Dossiers + "erhebungsjahr");
			List<(int nNr, int nEtappe, string sVariable, string sText, XElement dossier)> findings = new List<(int, int, string, string, XElement)>();
			int nUnassigned = (int)totals.Element(Dossiers + "totDossiers") - (int)totals.Element(Dossiers + "totAnfangszustaende") - (int)totals.Element(Dossiers + "totStichtagszustaende");
			if (nUnassigned != 0)
			{
				findings.Add((100000, 1, "b_neubezuegerrecord", $"{nUnassigned} Dossiers sind weder Anfangs- noch Stichtagszustand", null));
			}
			foreach (XElement d in dossiers)
			{
				Func<string, string> value = sName => (string)d.Descendants(Dossiers + sName).FirstOrDefault() ?? string.Empty;
				XElement antragsteller = d.Element(Dossiers + "antragsteller");
				if (value("jahr") != sJahr)
				{
					findings.Add((3001, 1, "jahr", $"Das Erhebungsjahr des Dossiers ({value("jahr")}) ist nicht das der Lieferung ({sJahr})", d));
				}
				if (string.IsNullOrEmpty((string)antragsteller.Element(Dossiers + "geschlecht_id")))
				{
					findings.Add((101, 2, "geschlecht_id", "Das Geschlecht der antragstellenden Person fehlt", d));
				}
				if (string.IsNullOrEmpty((string)antragsteller.Element(Dossiers + "dat_geburt")))
				{
					findings.Add((102, 2, "dat_geburt", "Das Geburtsdatum der antragstellenden Person fehlt", d));
				}
				if (int.TryParse(value("anz_personen_ue"), out int nUe) && int.TryParse(value("anz_personen_hh"), out int nHh) && nUe > nHh)
				{
					findings.Add((201, 2, "anz_personen_ue", $"Die Unterstützungseinheit ({nUe}) ist grösser als der Haushalt ({nHh})", d));
				}
			}
			Func<int, int> status = nEtappe => findings.Any(f => f.nEtappe == nEtappe) ? 2 : 1;
			return new XElement(rootName,
				new XAttribute("exportId", (string)expInfos.Element(Dossiers + "exportId")), new XAttribute("plausiVersion", sJahr), new XAttribute("datum", DateTime.Now.ToString("s")),
				new XElement(Plausis + "board", new XElement(Plausis + "phasen", new XElement(Plausis + "phaseNr", 1), new XElement(Plausis + "phaseStatus", Math.Max(status(1), status(2))),
					new[] { 1, 2 }.Select(n => new XElement(Plausis + "etappen", new XElement(Plausis + "etappeNr", n), new XElement(Plausis + "etappeStatus", status(n)))))),
				findings.Select(f => new XElement(Plausis + "plausi",
					f.dossier == null ? null : new XElement(Plausis + "shFremdId", (string)f.dossier.Element(Dossiers + "sh_fremd_id")),
					f.dossier == null ? null : new XElement(Plausis + "neubezug", (string)f.dossier.Attribute("b_neubezuegerrecord")),
					new XElement(Plausis + "plausiNr", f.nNr), new XElement(Plausis + "variabelNr", f.sVariable), new XElement(Plausis + "meldung", f.sText),
					new XElement(Plausis + "phaseNr", 1), new XElement(Plausis + "etappeNr", f.nEtappe), new XElement(Plausis + "hilfe_id", f.nNr < 100000 ? f.nNr.ToString() : null))));
		}
	}
}
