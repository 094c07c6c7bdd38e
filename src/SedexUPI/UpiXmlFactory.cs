/*
 * Builds the outgoing sedex XML for UPI queries. The two request documents are filled from the
 * Model types, serialized under an eCH-0085 root with the eCH-0085 and xsi prefixes, and returned
 * as XDocuments. CreateEnvelope fills the envelope that SedexUpiService writes next to the data
 * file.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using SOSTAT.Services.Infrastructure.Helpers;
using SOSTAT.Services.PlausexCentral;
using SOSTAT.Services.SedexUPI.Model;
using UPIQuery;

namespace SOSTAT.Services.SedexUPI
{
	public static class UpiXmlFactory
	{
		private static string m_sNamespacePrefix = "eCH-0085";
		private static string m_sNamespace = "http://www.ech.ch/xmlns/eCH-0085/1";

		public static XDocument CreateGetInfoPersonRequestXml(string sVersichertennummer)
		{
			string sRoot = "getInfoPersonRequest";
			var request = new GetInfoPersonRequestType
			{
				ahvvn = sVersichertennummer
			};
			// Overrides the root element name and namespace, so the serialized root lands in
			// eCH-0085 with the prefix registered below.
			var xRoot = new XmlRootAttribute(sRoot)
			{
				ElementName = sRoot,
				Namespace = m_sNamespace
			};
			var ns = new XmlSerializerNamespaces();
			ns.Add(m_sNamespacePrefix, "http://www.ech.ch/xmlns/eCH-0085/1");
			ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

			var xDocument = XDocument.Parse(XmlHelper.Serialize(request, xRoot, ns));
			xDocument.Declaration = new XDeclaration("1.0", "utf-8", "yes");
			// A plain text replacement of every schemaLocation occurrence, followed by a fresh
			// parse of the result.
			return XDocument.Parse(xDocument.ToString().Replace(@"schemaLocation", @"xsi:schemaLocation"));
		}

		public static XDocument CreateSearchPersonRequestXml(IUpiSearchPersonParameter searchParams)
		{
			string sRoot = "searchPersonRequest";
			var request = new SearchPersonRequestType
			{
				firstNames = searchParams.Firstnames,
				officialName = searchParams.OfficialName,
				originalName = string.IsNullOrEmpty(searchParams.OriginalName) ? "unknown" : searchParams.OriginalName,
				sex = searchParams.Sex
			};
            // Without a birth date the dateOfBirth element is left out; a date is written as
            // yyyy-MM-dd.
            if (searchParams.DateOfBirth != null)
            {
                request.dateOfBirth = new DateOfBirth { yearMonthDay = searchParams.DateOfBirth?.ToString("yyyy-MM-dd") };
            }
			// Nationality is always sent, with status 2 and the country from the parameter.
			request.nationality = new Model.Nationality { countryId = searchParams.Nationality, nationalityStatus = "2" };
			// PlaceOfBirth is read as city;country, so "Bern; CH" gives city Bern and country CH.
			// Only the country is trimmed, parts after a second ; are ignored, and a value without
			// ; sends no place of birth.
			if (searchParams.PlaceOfBirth?.Length > 0)
			{
				if (searchParams.PlaceOfBirth.Contains(";"))
				{
                    string sCity = searchParams.PlaceOfBirth.Split(';')[0];
					string sCountry = searchParams.PlaceOfBirth.Split(';')[1].Trim();
					CreatePlaceOfBirthType(request, sCity, sCountry);
				}
			}

		var xRoot = new XmlRootAttribute(sRoot)
			{
				ElementName = sRoot,
				Namespace = m_sNamespace
			};
			var ns = new XmlSerializerNamespaces();
			ns.Add(m_sNamespacePrefix, "http://www.ech.ch/xmlns/eCH-0085/1");
			ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

			var xDocument = XDocument.Parse(XmlHelper.Serialize(request, xRoot, ns));
			xDocument.Declaration = new XDeclaration("1.0", "utf-8", "yes");
			return XDocument.Parse(xDocument.ToString().Replace(@"schemaLocation", @"xsi:schemaLocation"));
		}

		public static void CreatePlaceOfBirthType(SearchPersonRequestType requestType, string sCity, string sCountry)
		{
			requestType.placeOfBirth = new PlaceOfBirth();
			// The match is case-sensitive, so only exactly CH gives a Swiss town; ch or any other
			// code gives a foreign country.
			if (sCountry.Equals("CH"))
			{
				requestType.placeOfBirth.Item = new SwissTown { municipalityName = sCity };
			}
			else
			{
				requestType.placeOfBirth.Item = new ForeignCountry
				{
					country = sCountry,
					foreignBirthTown = sCity
                };
			}
		}

		/// <summary>
		/// eventDate and messageDate both take the current local time, formatted without an offset.
		/// </summary>
		public static envelopeType CreateEnvelope(string sMessageId, int nMessageType, string sSenderId, string sRecpipientId)
		{
			return new envelopeType
			{
				messageId = sMessageId,               // Message identifier is a unique serial number of the message, it is supplied by the client
				messageType = nMessageType,           // Message type is according to standard SEDEX 2010-03_de
				messageClass = 0,                     // Message class type is according to standard SEDEX 2010-03_de
				senderId = sSenderId,                 // Sender sedex-Id, which is registered as online Id
				recipientId = sRecpipientId,          // Recipient sedex-Id
				eventDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),  // Datum des Eingang
				messageDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),           // Datum der Nachart
				version = @"1.0",
				loopback = null
			};
		}
	}
}
