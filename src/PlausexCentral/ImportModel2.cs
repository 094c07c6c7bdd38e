/*
 * XmlSerializer classes for one dossier of the central plausibility XML: dossiersDossier holds the
 * dossier's own values, the applicant in antragsteller, and the repeating parts as arrays. Each
 * array is written as a wrapper element named after the property, with one item element per entry.
 * Almost every value is a string, so dates, ids and amounts are carried as the raw XML text. The
 * shared shapes albv, bedarf, einkommen and erwerbsituation are declared once and reused through
 * empty subclasses for the applicant and for ue_person.
 */
using System.Xml.Serialization;

// The dossier XML of the central plausibility check (schema PlausexCentral/dossiers-15-7-16.xsd).
// Property names are the DB column names: Extensions.CopyProperties copies the entities' values by name.
namespace SOSTAT.Services.SHSDossierImportServices.ImportModel2
{
	/// <summary>
	/// AnonymousType marks this type as having no named type in the schema; every class here uses
	/// the same XML namespace.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossier
	{
		/// <summary>
		/// These two are read from attributes of the dossier element rather than from child
		/// elements.
		/// </summary>
		[XmlAttribute] public string dossiernummer { get; set; }
		[XmlAttribute] public string b_neubezuegerrecord { get; set; }
		/// <summary>
		/// A missing element leaves a string null, and XmlSerializer skips null strings when
		/// writing, so absent values stay absent in both directions.
		/// </summary>
		public string sh_fremd_id { get; set; }
		public string jahr { get; set; }
		public string gemeinde_id { get; set; }
		public string sozialleistungstraeger_id { get; set; }
		public string sh_leistungstyp_id { get; set; }
		public string antragsart_id { get; set; }
		public string dat_erste_auszahlung { get; set; }
		public string betrag_tot_auszahlungen { get; set; }
		public string b_bezug_stichtag { get; set; }
		public string dat_letzte_zahlung { get; set; }
		public string beendigungsgrund_id { get; set; }
		public string anz_personen_hh { get; set; }
		/// <summary>
		/// This is the only int: it is always written, reads as 0 when the element is absent, and
		/// text that is not an integer makes deserialization throw.
		/// </summary>
		public int anz_personen_ue { get; set; }
		public string wohnkosten_inkl_nk { get; set; }
		/// <summary>
		/// Because it is initialized here, antragsteller is never null: it is always written, and
		/// it stays an empty instance when the XML has no such element.
		/// </summary>
		public dossiersDossierAntragsteller antragsteller { get; set; } = new dossiersDossierAntragsteller();
		/// <summary>
		/// Example: an sh_auszahlung element holding one monat element with monat_id 1 and betrag
		/// 100 yields an array of one entry; a null array omits the wrapper.
		/// </summary>
		[XmlArrayItem("monat")] public dossiersDossierMonat[] sh_auszahlung { get; set; }
		[XmlArrayItem("ausgabe")] public dossiersDossierAusgabe[] sh_ausgabe { get; set; }
		[XmlArrayItem("bedarf")] public dossiersDossierBedarf[] sh_bedarf { get; set; }
		/// <summary>
		/// Both einkommen lists use the item name sh_einkommen; only the wrapper element tells them
		/// apart, and their items map to different classes.
		/// </summary>
		[XmlArrayItem("sh_einkommen")] public dossiersDossierSh_einkommen[] sh_zusatzeinkommen { get; set; }
		[XmlArrayItem("massnahme")] public dossiersDossierMassnahme[] sh_massnahme { get; set; }
		/// <summary>
		/// This item class has no betrag, so an amount inside an sh_wbsl_einkommen item is not
		/// read.
		/// </summary>
		[XmlArrayItem("sh_einkommen")] public dossiersDossierSh_einkommen1[] sh_wbsl_einkommen { get; set; }
		[XmlArrayItem("ue_person")] public dossiersDossierUe_person[] ue { get; set; }
		[XmlArrayItem("hh_person")] public dossiersDossierHh_person[] hh { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossierAntragsteller
	{
		public string person_fremd_id { get; set; }
		public string geschlecht_id { get; set; }
		public string dat_geburt { get; set; }
		public string nationalitaet_land_id { get; set; }
		public string zivilstand_id { get; set; }
		public string aufenthaltsstatus_id { get; set; }
		public string in_ch_seit_jahr { get; set; }
		public string ausbildung_id { get; set; }
		public string beschaeftigungsgrad_id { get; set; }
		public string branche_alpha_code_2008 { get; set; }
		public string buerger_gemeinde_id { get; set; }
		public string zuzug_gem_gemeinde_id { get; set; }
		public string zuzug_gem_land_id { get; set; }
		public string zuzug_kant_land_id { get; set; }
		public string dat_in_gemeinde_seit_tag_monat { get; set; }
		public string dat_in_gemeinde_seit_jahr { get; set; }
		public string dat_im_kanton_seit_tag_monat { get; set; }
		public string dat_im_kanton_seit_jahr { get; set; }
		public string zvr_gemeinde_id { get; set; }
		public string ust_gemeinde_id { get; set; }
		public string auf_gemeinde_id { get; set; }
		/// <summary>
		/// Unlike ue_person_albv, this one is initialized, so the applicant always has an albv
		/// object even when the XML has none.
		/// </summary>
		public dossiersDossierAntragstellerAntragsteller_albv antragsteller_albv { get; set; } = new dossiersDossierAntragstellerAntragsteller_albv();
		[XmlArrayItem("bedarf")] public dossiersDossierAntragstellerBedarf[] antragsteller_bedarf { get; set; }
		[XmlArrayItem("einkommen")] public dossiersDossierAntragstellerEinkommen[] antragsteller_einkommen { get; set; }
		[XmlArrayItem("erwerbsituation")] public dossiersDossierAntragstellerErwerbsituation[] antragsteller_erwerbsituation { get; set; }
	}

	/// <summary>
	/// This is the base for the albv elements of the applicant and of ue_person; with no TypeName
	/// given, each class's XML type name is its class name.
	/// </summary>
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class albv
	{
		public string b_keine_leistung { get; set; }
		public string antragsart_id { get; set; }
		public string betrag_tot_auszahlungen { get; set; }
		public string betrag_zugesprochen { get; set; }
		public string b_bezug_stichtag { get; set; }
		public string dat_erste_auszahlung { get; set; }
		public string dat_letzte_zahlung { get; set; }
	}

	/// <summary>
	/// This bedarf also has massnahme_grund_id and b_in_abklaerung, unlike the dossier-level
	/// dossiersDossierBedarf, which has only bedarfsart_id and betrag.
	/// </summary>
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class bedarf
	{
		public string bedarfsart_id { get; set; }
		public string massnahme_grund_id { get; set; }
		public string b_in_abklaerung { get; set; }
		public string betrag { get; set; }
	}

	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class einkommen
	{
		public string einkommensart_id { get; set; }
		public string b_in_abklaerung { get; set; }
		public string betrag { get; set; }
	}

	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class erwerbsituation
	{
		public string erwerbsituation_id { get; set; }
	}

	/// <summary>
	/// These subclasses add no members: each gives one context its own class and XML type while the
	/// base holds the fields, so a change to a base changes both the applicant form and the
	/// ue_person form.
	/// </summary>
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")] public class dossiersDossierAntragstellerAntragsteller_albv : albv { }
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")] public class dossiersDossierAntragstellerBedarf : bedarf { }
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")] public class dossiersDossierAntragstellerEinkommen : einkommen { }
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")] public class dossiersDossierAntragstellerErwerbsituation : erwerbsituation { }
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")] public class dossiersDossierUe_personUe_person_albv : albv { }
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")] public class dossiersDossierUe_personBedarf : bedarf { }
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")] public class dossiersDossierUe_personEinkommen : einkommen { }
	[XmlType(Namespace = "http://xmlns.sasta.ch/dossiers/15")] public class dossiersDossierUe_personErwerbsituation : erwerbsituation { }

	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossierMonat
	{
		/// <summary>
		/// monat_id comes as text, and the entries keep the order of the XML rather than being
		/// sorted by month.
		/// </summary>
		public string monat_id { get; set; }
		public string betrag { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossierAusgabe
	{
		public string ausgabeart_id { get; set; }
		public string b_in_abklaerung { get; set; }
		public string betrag { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossierBedarf
	{
		public string bedarfsart_id { get; set; }
		public string betrag { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossierSh_einkommen
	{
		public string sh_einkommensart_id { get; set; }
		public string b_in_abklaerung { get; set; }
		public string betrag { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossierMassnahme
	{
		public string massnahme_id { get; set; }
		public string wert { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossierSh_einkommen1
	{
		public string sh_einkommensart_id { get; set; }
		public string b_in_abklaerung { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossierUe_person
	{
		public string person_fremd_id { get; set; }
		public string geschlecht_id { get; set; }
		public string dat_geburtsjahr { get; set; }
		public string zivilstand_id { get; set; }
		public string verwandtschaftsgrad_id { get; set; }
		public string nationalitaet_land_id { get; set; }
		public string aufenthaltsstatus_id { get; set; }
		public string in_ch_seit_jahr { get; set; }
		public string ausbildung_id { get; set; }
		public string beschaeftigungsgrad_id { get; set; }
		/// <summary>
		/// This one is not initialized, so it is null when the ue_person element has no
		/// ue_person_albv; readers must check it before use.
		/// </summary>
		public dossiersDossierUe_personUe_person_albv ue_person_albv { get; set; }
		[XmlArrayItem("erwerbsituation")] public dossiersDossierUe_personErwerbsituation[] ue_person_erwerbsituation { get; set; }
		[XmlArrayItem("bedarf")] public dossiersDossierUe_personBedarf[] ue_person_bedarf { get; set; }
		[XmlArrayItem("einkommen")] public dossiersDossierUe_personEinkommen[] ue_person_einkommen { get; set; }
	}

	/// <summary>
	/// hh_person entries carry no id of their own, so they are told apart only by their position in
	/// the array.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = "http://xmlns.sasta.ch/dossiers/15")]
	public class dossiersDossierHh_person
	{
		public string geschlecht_id { get; set; }
		public string dat_geburt { get; set; }
		public string verwandtschaftsgrad_id { get; set; }
		public string nationalitaet_land_id { get; set; }
		public string b_separate_unterstuetzung { get; set; }
	}
}
