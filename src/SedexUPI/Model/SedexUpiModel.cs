/*
 * XML-serializable request models for the UPI person queries. getInfoPersonRequest carries only
 * ahvvn, while searchPersonRequest carries names, sex, birth date, nationality and place of birth.
 * XmlSerializer maps the public properties to elements. The root types take the eCH-0085 namespace
 * that UpiXmlFactory supplies, and attributes move the nested date and birthplace elements into
 * the eCH-0044 and eCH-0084 namespaces.
 */
using System;
using System.Xml.Serialization;

namespace SOSTAT.Services.SedexUPI.Model
{
	[Serializable]
	[XmlRoot("getInfoPersonRequest", IsNullable = false)]
	public class GetInfoPersonRequestType
	{
		/// <summary>
		/// This is a public field, so XmlSerializer writes it as an attribute. Its value pairs the
		/// eCH-0085 namespace with its schema file, and UpiXmlFactory later rewrites the attribute
		/// text to xsi:schemaLocation.
		/// </summary>
		[XmlAttribute("xsi:schemaLocation", AttributeName = "schemaLocation", Namespace = "http://www.ech.ch/xmlns/eCH-0085/1")]
		public string SchemaLocation = @"http://www.ech.ch/xmlns/eCH-0085/1 http://www.ech.ch/xmlns/eCH-0085/1/eCH-0085-1-4.xsd";
		public string ahvvn { get; set; }
	}

	[Serializable]
	public class Header
	{
		public string sedexId { get; set; }
		public string declarationNumber { get; set; }
		/// <summary>
		/// With IsNullable true, a null value is still written as an element marked xsi:nil instead
		/// of being left out.
		/// </summary>
		[XmlElement(IsNullable = true)]
		public string declarationLocalReference { get; set; }
		[XmlElement(IsNullable = false)]
		public DateTime orderingTimestamp { get; set; }
	}

	[Serializable]
	[XmlRoot("searchPersonRequest", IsNullable = false)]
	public class SearchPersonRequestType
	{
		public string firstNames { get; set; }
		public string officialName { get; set; }
		public string originalName { get; set; }
		public string sex { get; set; }
		public DateOfBirth dateOfBirth { get; set; }
		public Nationality nationality { get; set; }
		public PlaceOfBirth placeOfBirth { get; set; }
		 
		[XmlAttribute("xsi:schemaLocation", AttributeName = "schemaLocation", Namespace = "http://www.ech.ch/xmlns/eCH-0085/1")]
		public string SchemaLocation = @"http://www.ech.ch/xmlns/eCH-0085/1 http://www.ech.ch/xmlns/eCH-0085/1/eCH-0085-1-4.xsd";
	}

	[Serializable]
	public class DateOfBirth
	{
		[XmlElement(Namespace = "http://www.ech.ch/xmlns/eCH-0044/1")]
		public string yearMonthDay { get; set; }
	}

	[XmlType(Namespace = "http://www.ech.ch/xmlns/eCH-0044/1")]
	public class YearMonthDay
	{
		public string yearMonthDay { get; set; }
	}

	[Serializable]
	public class Nationality
	{
		public string nationalityStatus { get; set; }
		public string countryId { get; set; }
	}

	[Serializable]
	public class PlaceOfBirth
	{
		/// <summary>
		/// The element name follows the runtime type of Item: ForeignCountry gives foreignCountry
		/// and SwissTown gives swissTown, both in eCH-0084, and a plain object gives unknown.
		/// </summary>
		[XmlElement("foreignCountry", typeof(ForeignCountry), Namespace = "http://www.ech.ch/xmlns/eCH-0084/1")]
		[XmlElement("swissTown", typeof(SwissTown), Namespace = "http://www.ech.ch/xmlns/eCH-0084/1")]
		[XmlElement("unknown", typeof(object))]
		public object Item { get; set; }
	}

	public class ForeignCountry
	{
		public string country { get; set; }
		[XmlElement(Namespace = "http://www.ech.ch/xmlns/eCH-0084/1")]
		public string foreignBirthTown { get; set; }
	}

	public class SwissTown
	{
		public string municipalityName { get; set; }
	}

}
