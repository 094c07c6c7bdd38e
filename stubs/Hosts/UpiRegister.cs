// Stands in for the UPI person register behind sedex: answers eCH-0085 getInfoPerson and searchPerson from data/upi-register.json.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;

namespace Hosts
{
	static class UpiRegister
	{
		private static readonly XNamespace E85 = "http://www.ech.ch/xmlns/eCH-0085/1", E84 = "http://www.ech.ch/xmlns/eCH-0084/1", E44 = "http://www.ech.ch/xmlns/eCH-0044/1",
			E11 = "http://www.ech.ch/xmlns/eCH-0011/3", E07 = "http://www.ech.ch/xmlns/eCH-0007/3", E08 = "http://www.ech.ch/xmlns/eCH-0008/2";
		private static readonly string RegisterFile = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "data", "upi-register.json");

		/// <summary>
		/// The register's answer document to a getInfoPersonRequest (the person of the number, or refused) or a
		/// searchPersonRequest (found, maybeFound or notFound).
		/// </summary>
		public static string Answer(string requestXml)
		{
			XElement request = XElement.Parse(requestXml);
			JsonElement[] persons = JsonDocument.Parse(File.ReadAllText(RegisterFile)).RootElement.EnumerateArray().ToArray();
			XElement answer;
			if (request.Name == E85 + "getInfoPersonRequest")
			{
				string sAhvvn = ((string)request.Element(E85 + "ahvvn"))?.Trim();
				JsonElement person = persons.FirstOrDefault(p => Get(p, "ahvvn") == sAhvvn);
				answer = new XElement(E85 + "getInfoPersonResponse", Namespaces(), new XElement(E85 + "InputAhvvn", sAhvvn),
					person.ValueKind == JsonValueKind.Undefined
						? new XElement(E85 + "refused", new XElement(E85 + "reason", 1), new XElement(E85 + "detailedReason", "ahvvn not found"))
						: new XElement(E85 + "accepted", new XElement(E85 + "latestAhvvn", sAhvvn), Values(person)));
			}
			else if (request.Name == E85 + "searchPersonRequest")
			{
				XElement place = request.Element(E85 + "placeOfBirth")?.Elements().FirstOrDefault();
				string sTown = (string)place?.Elements().FirstOrDefault(e => e.Name.LocalName == "municipalityName" || e.Name.LocalName == "foreignBirthTown");
				JsonElement[] found = persons.Where(p => Matches(Get(p, "officialName"), (string)request.Element(E85 + "officialName"))
					&& Matches(Get(p, "firstNames"), (string)request.Element(E85 + "firstNames"))
					&& Matches(Get(p, "originalName"), (string)request.Element(E85 + "originalName") == "unknown" ? null : (string)request.Element(E85 + "originalName"))
					&& Matches(Get(p, "sex"), (string)request.Element(E85 + "sex"))
					&& Matches(Get(p, "dateOfBirth"), (string)request.Element(E85 + "dateOfBirth")?.Element(E44 + "yearMonthDay"))
					&& Matches(Get(p, "nationality"), (string)request.Element(E85 + "nationality")?.Element(E85 + "countryId"))
					&& Matches(Get(p, "birthTown"), sTown)).ToArray();
				answer = new XElement(E85 + "searchPersonResponse", Namespaces(), new XElement(E85 + "accepted",
					found.Length == 1 ? new XElement(E85 + "found", Candidate(found[0]))
					: found.Length > 1 ? new XElement(E85 + "maybeFound", found.Select(p => new XElement(E85 + "candidate", Candidate(p))))
					: new XElement(E85 + "notFound")));
			}
			else
			{
				throw new InvalidDataException("not an eCH-0085 request: " + request.Name);
			}
			return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), answer).ToString();
		}

		// A criterion left empty restricts nothing; names compare without case.
		private static bool Matches(string sValue, string sCriterion)
		{
			return string.IsNullOrWhiteSpace(sCriterion) || string.Equals(sValue, sCriterion.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		private static string Get(JsonElement person, string sName)
		{
			return person.TryGetProperty(sName, out JsonElement value) ? value.GetString() : null;
		}

		private static object[] Namespaces()
		{
			return new object[] { new XAttribute(XNamespace.Xmlns + "eCH-0085", E85), new XAttribute(XNamespace.Xmlns + "eCH-0084", E84), new XAttribute(XNamespace.Xmlns + "eCH-0044", E44),
				new XAttribute(XNamespace.Xmlns + "eCH-0011", E11), new XAttribute(XNamespace.Xmlns + "eCH-0007", E07), new XAttribute(XNamespace.Xmlns + "eCH-0008", E08) };
		}

		private static object[] Candidate(JsonElement person)
		{
			return new object[] { new XElement(E85 + "ahvvn", Get(person, "ahvvn")), Values(person) };
		}

		// eCH-0084 valuesStoredUnderAhvvn: the person and, if known, the place of birth (a Swiss town for country 8100).
		private static XElement Values(JsonElement p)
		{
			string sTown = Get(p, "birthTown"), sCountry = Get(p, "birthCountry");
			return new XElement(E85 + "valuesStoredUnderAhvvn",
				new XElement(E84 + "person",
					new XElement(E84 + "firstNames", Get(p, "firstNames")),
					new XElement(E84 + "officialName", Get(p, "officialName")),
					Get(p, "originalName") == null ? null : new XElement(E84 + "originalName", Get(p, "originalName")),
					new XElement(E84 + "sex", Get(p, "sex")),
					new XElement(E84 + "dateOfBirth", new XElement(E44 + "yearMonthDay", Get(p, "dateOfBirth"))),
					new XElement(E84 + "nationality", new XElement(E84 + "nationalityStatus", 2), new XElement(E84 + "countryId", Get(p, "nationality")))),
				new XElement(E84 + "placeOfBirth", sTown == null ? new XElement(E11 + "unknown", 0)
					: sCountry == "8100" ? new XElement(E11 + "swissTown", new XElement(E11 + "municipality", new XElement(E07 + "municipalityName", sTown)))
					: new XElement(E11 + "foreignCountry", new XElement(E11 + "country", new XElement(E08 + "countryId", sCountry)), new XElement(E11 + "foreignBirthTown", sTown))));
		}
	}
}
