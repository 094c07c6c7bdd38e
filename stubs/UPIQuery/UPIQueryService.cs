// Stands in for the UPIQuery library's eCH-0085 answer types (getInfoPersonResponse, searchPersonResponse) and the eCH-0084/0044/0011 person parts they carry (Model).
using System;
using System.Xml.Serialization;
using UPIQuery.Model;

namespace UPIQuery.UPIQueryService
{
	internal static class Ns
	{
		public const string E85 = "http://www.ech.ch/xmlns/eCH-0085/1", E84 = "http://www.ech.ch/xmlns/eCH-0084/1", E44 = "http://www.ech.ch/xmlns/eCH-0044/1",
			E11 = "http://www.ech.ch/xmlns/eCH-0011/3", E07 = "http://www.ech.ch/xmlns/eCH-0007/3", E08 = "http://www.ech.ch/xmlns/eCH-0008/2";
	}

	[XmlType(Namespace = Ns.E85)]
	[XmlRoot("getInfoPersonResponse", Namespace = Ns.E85)]
	public class getInfoPersonResponseType
	{
		public getInfoPersonResponseTypeAccepted accepted;
		public refusedType refused;
	}

	[XmlType(Namespace = Ns.E85)]
	public class getInfoPersonResponseTypeAccepted
	{
		public ulong latestAhvvn;
		public valuesStoredUnderAhvvnType valuesStoredUnderAhvvn;
	}

	[XmlType(Namespace = Ns.E85)]
	public class refusedType
	{
		public short reason;
		public string detailedReason;
	}

	[XmlType(Namespace = Ns.E85)]
	[XmlRoot("searchPersonResponse", Namespace = Ns.E85)]
	public class searchPersonResponseType
	{
		public searchPersonResponseTypeAccepted accepted;
		public refusedType refused;
	}

	/// <summary>One of found, maybeFound (candidates) or notFound.</summary>
	[XmlType(Namespace = Ns.E85)]
	public class searchPersonResponseTypeAccepted
	{
		public candidateType found;
		[XmlArrayItem("candidate")]
		public candidateType[] maybeFound;
		public object notFound;
	}

	[XmlType(Namespace = Ns.E85)]
	public class candidateType
	{
		public ulong ahvvn;
		public valuesStoredUnderAhvvnType valuesStoredUnderAhvvn;
	}
}

namespace UPIQuery.Model
{
	using UPIQuery.UPIQueryService;

	[XmlType("valuesStoredUnderAhvvn_Type", Namespace = Ns.E84)]
	public class valuesStoredUnderAhvvnType
	{
		public personInformationType person;
		public birthplaceType placeOfBirth;
	}

	[XmlType(Namespace = Ns.E84)]
	public class personInformationType
	{
		public string firstNames;
		public string officialName;
		public string originalName;
		/// <summary>eCH-0044 sexType: 1 male, 2 female, 3 unknown.</summary>
		public string sex;
		public datePartiallyKnownType dateOfBirth;
		public personInformationTypeNationality nationality;
	}

	[XmlType(Namespace = Ns.E84)]
	public class personInformationTypeNationality
	{
		/// <summary>BFS country number (eCH-0072).</summary>
		public string countryId;
	}

	/// <summary>Item is a DateTime (yearMonthDay) or the text of yearMonth or year.</summary>
	[XmlType(Namespace = Ns.E44)]
	public class datePartiallyKnownType
	{
		[XmlElement("yearMonthDay", typeof(DateTime), DataType = "date")]
		[XmlElement("yearMonth", typeof(string), DataType = "gYearMonth")]
		[XmlElement("year", typeof(string), DataType = "gYear")]
		[XmlChoiceIdentifier("ItemElementName")]
		public object Item;
		[XmlIgnore]
		public datePartiallyKnownChoice ItemElementName;
	}

	[XmlType(Namespace = Ns.E44, IncludeInSchema = false)]
	public enum datePartiallyKnownChoice
	{
		yearMonthDay, yearMonth, year
	}

	/// <summary>Item is a string (unknown), birthplaceTypeSwissTown or birthplaceTypeForeignCountry.</summary>
	[XmlType(Namespace = Ns.E11)]
	public class birthplaceType
	{
		[XmlElement("unknown", typeof(string))]
		[XmlElement("swissTown", typeof(birthplaceTypeSwissTown))]
		[XmlElement("foreignCountry", typeof(birthplaceTypeForeignCountry))]
		public object Item;
	}

	[XmlType(Namespace = Ns.E11)]
	public class birthplaceTypeSwissTown
	{
		public swissMunicipalityType municipality;
	}

	[XmlType(Namespace = Ns.E07)]
	public class swissMunicipalityType
	{
		public string municipalityName;
	}

	[XmlType(Namespace = Ns.E11)]
	public class birthplaceTypeForeignCountry
	{
		public countryType country;
		public string foreignBirthTown;
	}

	[XmlType(Namespace = Ns.E08)]
	public class countryType
	{
		public string countryId;
	}
}
