// Entity classes of the dossier tables (one property per column the code uses; the tables of the dossier lists,
// whose rows EntityHelper.CopyValues fills column by column, declare every column of their table).
using System;

namespace SOSTAT.Entities.Model
{
	/// <summary>
	/// Marks ShDossier for .NET runtime serialization. It is the only entity class in these two
	/// files that carries this attribute.
	/// </summary>
	[Serializable]
	public class ShDossier : SostatEntityBase
	{
		/// <summary>
		/// Every other dossier table below repeats sh_dossier_id and version in its key. This ties
		/// each child row to one exact version of one ShDossier row.
		/// </summary>
		public static string StaticTableName = "sh_dossier";
		/// <summary>
		/// The key is sh_dossier_id plus version, so each version of a dossier is its own row. For
		/// example, dossier 42 in versions 1 and 2 gives two rows, (42, 1) and (42, 2), which share
		/// their dossier id.
		/// </summary>
		public ShDossier() : base(StaticTableName, "sh_dossier_id", "version") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		/// <summary>
		/// Dossiernummer and Jahr are nullable and are not key columns, so several rows may share a
		/// number or a year. Only the pair sh_dossier_id and version tells one row from another.
		/// </summary>
		public int? Dossiernummer { get { return GetValue<int?>("dossiernummer"); } set { SetValue("dossiernummer", value); } }
		public int? Jahr { get { return GetValue<int?>("jahr"); } set { SetValue("jahr", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
		public int? MutUsr { get { return GetValue<int?>("mut_usr"); } set { SetValue("mut_usr", value); } }
		/// <summary>
		/// The columns with the b_ prefix are typed int? in this class, so they carry numbers. In
		/// Antragsteller the same kind of column is mapped as bool?, so code that moves values
		/// between the two classes must convert between number and true/false.
		/// </summary>
		public int? Bearbeitet { get { return GetValue<int?>("b_bearbeitet"); } set { SetValue("b_bearbeitet", value); } }
		public int? WeitereUeEinkommen { get { return GetValue<int?>("b_weitere_ue_einkommen"); } set { SetValue("b_weitere_ue_einkommen", value); } }
		public int? Neubezuegerrecord { get { return GetValue<int?>("b_neubezuegerrecord"); } set { SetValue("b_neubezuegerrecord", value); } }
		public int? GemeindeId { get { return GetValue<int?>("gemeinde_id"); } set { SetValue("gemeinde_id", value); } }
		/// <summary>
		/// The household count and the count of persons in the support unit are separate nullable
		/// numbers. The rows in HhPerson and UePerson for the same dossier and version are stored
		/// independently of these counts.
		/// </summary>
		public int? AnzPersonenHh { get { return GetValue<int?>("anz_personen_hh"); } set { SetValue("anz_personen_hh", value); } }
		public int? AnzPersonenUe { get { return GetValue<int?>("anz_personen_ue"); } set { SetValue("anz_personen_ue", value); } }
		public int? AntragsartId { get { return GetValue<int?>("antragsart_id"); } set { SetValue("antragsart_id", value); } }
		public int? FrueherUnterstuetzt { get { return GetValue<int?>("b_frueher_unterstuetzt"); } set { SetValue("b_frueher_unterstuetzt", value); } }
		public int? DauerUnterstuetzungMt { get { return GetValue<int?>("dauer_unterstuetzung_mt"); } set { SetValue("dauer_unterstuetzung_mt", value); } }
		/// <summary>
		/// Dates of this class are DateTime? and stay null when no value is set. Code that compares
		/// DatErsteAuszahlung with DatLetzteZahlung must therefore handle null on either side.
		/// </summary>
		public DateTime? DatErsteAuszahlung { get { return GetValue<DateTime?>("dat_erste_auszahlung"); } set { SetValue("dat_erste_auszahlung", value); } }
		/// <summary>
		/// Amounts are double?, which is binary floating point. Sums of several amounts can differ
		/// in the last digits from decimal arithmetic; for example, 0.1 + 0.2 gives
		/// 0.30000000000000004. Compare totals with a tolerance, or round them, rather than with
		/// ==.
		/// </summary>
		public double? BetragTotAuszahlungen { get { return GetValue<double?>("betrag_tot_auszahlungen"); } set { SetValue("betrag_tot_auszahlungen", value); } }
		public double? BetragTotAuszKrankheit { get { return GetValue<double?>("betrag_tot_ausz_krankheit"); } set { SetValue("betrag_tot_ausz_krankheit", value); } }
		public double? BetragAusbezahltElBund { get { return GetValue<double?>("betrag_ausbezahlt_el_bund"); } set { SetValue("betrag_ausbezahlt_el_bund", value); } }
		public double? BetragAusbezBeihilfeKanton { get { return GetValue<double?>("betrag_ausbez_beihilfe_kanton"); } set { SetValue("betrag_ausbez_beihilfe_kanton", value); } }
		public double? BetragAusbezZuschussGem { get { return GetValue<double?>("betrag_ausbez_zuschuss_gem"); } set { SetValue("betrag_ausbez_zuschuss_gem", value); } }
		public int? BezugStichtag { get { return GetValue<int?>("b_bezug_stichtag"); } set { SetValue("b_bezug_stichtag", value); } }
		public DateTime? DatLetzteZahlung { get { return GetValue<DateTime?>("dat_letzte_zahlung"); } set { SetValue("dat_letzte_zahlung", value); } }
		public int? Ueberbrueckung { get { return GetValue<int?>("b_ueberbrueckung"); } set { SetValue("b_ueberbrueckung", value); } }
		public int? BeendigungsgrundId { get { return GetValue<int?>("beendigungsgrund_id"); } set { SetValue("beendigungsgrund_id", value); } }
		public DateTime? DatAbgeschlossen { get { return GetValue<DateTime?>("dat_abgeschlossen"); } set { SetValue("dat_abgeschlossen", value); } }
		/// <summary>
		/// UeMonatseinkommen and UeJahresnettoeinkommen are stored independently as two columns.
		/// Nothing in this class derives one from the other.
		/// </summary>
		public double? UeMonatseinkommen { get { return GetValue<double?>("ue_monatseinkommen"); } set { SetValue("ue_monatseinkommen", value); } }
		public double? UeJahresnettoeinkommen { get { return GetValue<double?>("ue_jahresnettoeinkommen"); } set { SetValue("ue_jahresnettoeinkommen", value); } }
		public int? BerSkos2005 { get { return GetValue<int?>("b_ber_skos_2005"); } set { SetValue("b_ber_skos_2005", value); } }
		/// <summary>
		/// This is the only property in these files whose setter does more than store the value. It
		/// also notifies listeners through LeistungsartChanged.
		/// </summary>
		public int? ShLeistungsartId
		{
			get { return GetValue<int?>("sh_leistungsart_id"); }
			set
			{
				// The setter compares the new value with the currently stored one, read through
				// the getter. Lifted int? equality treats two nulls as equal and a null against a
				// number as unequal, so setting 3 over 3, or null over null, returns here without
				// storing anything and without raising the event.
				if (value == ShLeistungsartId)
					return;
				// The value is stored before the event is raised, so handlers that read
				// ShLeistungsartId already see the new value. For example, changing 3 to 5 stores
				// 5 first and then raises LeistungsartChanged once. Swapping these two lines would
				// show handlers the old value.
				SetValue("sh_leistungsart_id", value);
				OnLeistungsartChanged(EventArgs.Empty);
			}
		}
		/// <summary>
		/// Handlers receive this ShDossier as sender and EventArgs.Empty as arguments. The setter
		/// raises the event only when the value actually differs from the stored one.
		/// </summary>
		public event EventHandler LeistungsartChanged;
		/// <summary>
		/// Because the method is public and virtual, a subclass can override it, and an override
		/// that skips the base call keeps handlers from being notified. Outside code can also call
		/// it directly, which raises the event even though nothing has changed.
		/// </summary>
		public virtual void OnLeistungsartChanged(EventArgs e)
		{
			// The null check skips the call when no handler is subscribed. Invoking an empty
			// delegate field would otherwise throw a NullReferenceException on every change made
			// while nobody listens.
			if (LeistungsartChanged != null)
				LeistungsartChanged(this, e);
		}
	}

	public class Adresse : SostatEntityBase
	{
		public static string StaticTableName = "adresse";
		/// <summary>
		/// Adresse is keyed by adresse_id alone, with no version column. Unlike the dossier tables,
		/// an address row is therefore not split into one row per dossier version.
		/// </summary>
		public Adresse() : base(StaticTableName, "adresse_id") { }
		public int AdresseId { get { return GetValue<int>("adresse_id"); } set { SetValue("adresse_id", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
		public int? MutUsr { get { return GetValue<int?>("mut_usr"); } set { SetValue("mut_usr", value); } }
		public string Nachname { get { return GetValue<string>("nachname"); } set { SetValue("nachname", value); } }
		public string Vorname { get { return GetValue<string>("vorname"); } set { SetValue("vorname", value); } }
		public string FruehererName { get { return GetValue<string>("frueherer_name"); } set { SetValue("frueherer_name", value); } }
	}

	public class Antragsteller : SostatEntityBase
	{
		public static string StaticTableName = "antragsteller";
		/// <summary>
		/// Antragsteller uses the same key as ShDossier, so there is at most one applicant row per
		/// dossier version. It is found by the same pair of values as its dossier row.
		/// </summary>
		public Antragsteller() : base(StaticTableName, "sh_dossier_id", "version") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
		public int? AufenthaltsstatusId { get { return GetValue<int?>("aufenthaltsstatus_id"); } set { SetValue("aufenthaltsstatus_id", value); } }
		public int? GeschlechtId { get { return GetValue<int?>("geschlecht_id"); } set { SetValue("geschlecht_id", value); } }
		public int? NationalitaetLandId { get { return GetValue<int?>("nationalitaet_land_id"); } set { SetValue("nationalitaet_land_id", value); } }
		public int? GeburtsortLandId { get { return GetValue<int?>("geburtsort_land_id"); } set { SetValue("geburtsort_land_id", value); } }
		public int? BrancheId { get { return GetValue<int?>("branche_id"); } set { SetValue("branche_id", value); } }
		public int? ZuzugGemLandId { get { return GetValue<int?>("zuzug_gem_land_id"); } set { SetValue("zuzug_gem_land_id", value); } }
		public int? ZuzugKantLandId { get { return GetValue<int?>("zuzug_kant_land_id"); } set { SetValue("zuzug_kant_land_id", value); } }
		public int? InChSeitJahr { get { return GetValue<int?>("in_ch_seit_jahr"); } set { SetValue("in_ch_seit_jahr", value); } }
		/// <summary>
		/// Places are stored as pairs of ids, one to a postcode row and one to a municipality row,
		/// such as buerger_gemeinde_plz_id and buerger_gemeinde_id. The two ids of a pair are
		/// separate columns, and nothing in this class keeps them in step.
		/// </summary>
		public int? BuergerGemeindePlzId { get { return GetValue<int?>("buerger_gemeinde_plz_id"); } set { SetValue("buerger_gemeinde_plz_id", value); } }
		public int? BuergerGemeindeId { get { return GetValue<int?>("buerger_gemeinde_id"); } set { SetValue("buerger_gemeinde_id", value); } }
		public int? ZuzugGemGemeindePlzId { get { return GetValue<int?>("zuzug_gem_gemeinde_plz_id"); } set { SetValue("zuzug_gem_gemeinde_plz_id", value); } }
		public int? ZuzugGemGemeindeId { get { return GetValue<int?>("zuzug_gem_gemeinde_id"); } set { SetValue("zuzug_gem_gemeinde_id", value); } }
		public int? ZvrGemeindeId { get { return GetValue<int?>("zvr_gemeinde_id"); } set { SetValue("zvr_gemeinde_id", value); } }
		public int? AufGemeindeId { get { return GetValue<int?>("auf_gemeinde_id"); } set { SetValue("auf_gemeinde_id", value); } }
		public int? UstGemeindeId { get { return GetValue<int?>("ust_gemeinde_id"); } set { SetValue("ust_gemeinde_id", value); } }
		/// <summary>
		/// Unlike the b_ columns of ShDossier, these b_ columns map to bool?, giving three states:
		/// true, false and null.
		/// </summary>
		public bool? BuergerGemeindeAusland { get { return GetValue<bool?>("b_buerger_gemeinde_ausland"); } set { SetValue("b_buerger_gemeinde_ausland", value); } }
		public bool? ZuzugGemeindeAusland { get { return GetValue<bool?>("b_zuzug_gemeinde_ausland"); } set { SetValue("b_zuzug_gemeinde_ausland", value); } }
		/// <summary>
		/// InChSeitGeburt and InChSeitJahr are separate columns. A true InChSeitGeburt does not
		/// fill InChSeitJahr here, and a year set in InChSeitJahr does not clear InChSeitGeburt.
		/// </summary>
		public bool? InChSeitGeburt { get { return GetValue<bool?>("b_in_ch_seit_geburt"); } set { SetValue("b_in_ch_seit_geburt", value); } }
		public DateTime? DatInGemeindeSeit { get { return GetValue<DateTime?>("dat_in_gemeinde_seit"); } set { SetValue("dat_in_gemeinde_seit", value); } }
		public DateTime? DatImKantonSeit { get { return GetValue<DateTime?>("dat_im_kanton_seit"); } set { SetValue("dat_im_kanton_seit", value); } }
		public DateTime? DatGeburt { get { return GetValue<DateTime?>("dat_geburt"); } set { SetValue("dat_geburt", value); } }
		/// <summary>
		/// String columns are returned as stored. This class does no trimming or format check, for
		/// example on Versichertennummer.
		/// </summary>
		public string Versichertennummer { get { return GetValue<string>("versichertennummer"); } set { SetValue("versichertennummer", value); } }
		public string Geburtsort { get { return GetValue<string>("geburtsort"); } set { SetValue("geburtsort", value); } }
	}

	public class AntragstellerAlbv : SostatEntityBase
	{
		public static string StaticTableName = "antragsteller_albv";
		/// <summary>
		/// The key is the same as ShDossier's, so there is at most one row of this table per
		/// dossier version.
		/// </summary>
		public AntragstellerAlbv() : base(StaticTableName, "sh_dossier_id", "version") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
		/// <summary>
		/// KeineLeistung has the b_ prefix but is mapped as int?, as in ShDossier, not as bool? as
		/// in Antragsteller.
		/// </summary>
		public int? KeineLeistung { get { return GetValue<int?>("b_keine_leistung"); } set { SetValue("b_keine_leistung", value); } }
		/// <summary>
		/// BetragTotAuszahlungen and BetragZugesprochen are independent double? columns. Nothing in
		/// this class checks one against the other.
		/// </summary>
		public double? BetragTotAuszahlungen { get { return GetValue<double?>("betrag_tot_auszahlungen"); } set { SetValue("betrag_tot_auszahlungen", value); } }
		public double? BetragZugesprochen { get { return GetValue<double?>("betrag_zugesprochen"); } set { SetValue("betrag_zugesprochen", value); } }
		public int? BezugStichtag { get { return GetValue<int?>("b_bezug_stichtag"); } set { SetValue("b_bezug_stichtag", value); } }
		public DateTime? DatErsteAuszahlung { get { return GetValue<DateTime?>("dat_erste_auszahlung"); } set { SetValue("dat_erste_auszahlung", value); } }
		public DateTime? DatLetzteZahlung { get { return GetValue<DateTime?>("dat_letzte_zahlung"); } set { SetValue("dat_letzte_zahlung", value); } }
		public int? AntragsartId { get { return GetValue<int?>("antragsart_id"); } set { SetValue("antragsart_id", value); } }
	}

	public class AntragstellerBedarf : SostatEntityBase
	{
		public static string StaticTableName = "antragsteller_bedarf";
		/// <summary>
		/// The key adds bedarfsart_id to the dossier version, so there is one row per type of need
		/// in each version. A second row with the same bedarfsart_id for the same dossier and
		/// version would repeat the key.
		/// </summary>
		public AntragstellerBedarf() : base(StaticTableName, "sh_dossier_id", "version", "bedarfsart_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int BedarfsartId { get { return GetValue<int>("bedarfsart_id"); } set { SetValue("bedarfsart_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? InAbklaerung { get { return GetValue<int?>("b_in_abklaerung"); } set { SetValue("b_in_abklaerung", value); } }
		public int? MassnahmeGrundId { get { return GetValue<int?>("massnahme_grund_id"); } set { SetValue("massnahme_grund_id", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class AntragstellerBedarfJura : SostatEntityBase
	{
		public static string StaticTableName = "antragsteller_bedarf_ju";
		/// <summary>
		/// This class has the same three key columns as AntragstellerBedarf, but passes them with
		/// bedarfsart_id first. Its table is antragsteller_bedarf_ju, and its properties match
		/// those of AntragstellerBedarf one for one.
		/// </summary>
		public AntragstellerBedarfJura() : base(StaticTableName, "bedarfsart_id", "sh_dossier_id", "version") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int BedarfsartId { get { return GetValue<int>("bedarfsart_id"); } set { SetValue("bedarfsart_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? InAbklaerung { get { return GetValue<int?>("b_in_abklaerung"); } set { SetValue("b_in_abklaerung", value); } }
		public int? MassnahmeGrundId { get { return GetValue<int?>("massnahme_grund_id"); } set { SetValue("massnahme_grund_id", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class AntragstellerEinkommen : SostatEntityBase
	{
		public static string StaticTableName = "antragsteller_einkommen";
		/// <summary>
		/// There is one row per type of income in each dossier version. For example, (42, 2, 5)
		/// holds the income of type 5 in version 2 of dossier 42.
		/// </summary>
		public AntragstellerEinkommen() : base(StaticTableName, "sh_dossier_id", "version", "einkommensart_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int EinkommensartId { get { return GetValue<int>("einkommensart_id"); } set { SetValue("einkommensart_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? InAbklaerung { get { return GetValue<int?>("b_in_abklaerung"); } set { SetValue("b_in_abklaerung", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class AntragstellerErwerbsit : SostatEntityBase
	{
		public static string StaticTableName = "antragsteller_erwerbsit";
		/// <summary>
		/// The key ends in indx, a running position, not in erwerbsituation_id. One version can
		/// therefore list several employment situations in order, and the same situation id may
		/// appear under two different indx values.
		/// </summary>
		public AntragstellerErwerbsit() : base(StaticTableName, "sh_dossier_id", "version", "indx") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int Indx { get { return GetValue<int>("indx"); } set { SetValue("indx", value); } }
		public int? ErwerbsituationId { get { return GetValue<int?>("erwerbsituation_id"); } set { SetValue("erwerbsituation_id", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShAusgabe : SostatEntityBase
	{
		public static string StaticTableName = "sh_ausgabe";
		/// <summary>
		/// There is one row per type of expense in each dossier version. Betrag holds that expense
		/// as a double?.
		/// </summary>
		public ShAusgabe() : base(StaticTableName, "sh_dossier_id", "version", "ausgabeart_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int AusgabeartId { get { return GetValue<int>("ausgabeart_id"); } set { SetValue("ausgabeart_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? InAbklaerung { get { return GetValue<int?>("b_in_abklaerung"); } set { SetValue("b_in_abklaerung", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShAuszahlungMonat : SostatEntityBase
	{
		public static string StaticTableName = "sh_auszahlung_monat";
		/// <summary>
		/// monat_id is part of the key, so a version holds at most one amount per month. For
		/// example, twelve monthly payments give twelve rows with the same dossier and version.
		/// </summary>
		public ShAuszahlungMonat() : base(StaticTableName, "sh_dossier_id", "version", "monat_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int MonatId { get { return GetValue<int>("monat_id"); } set { SetValue("monat_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShBedarf : SostatEntityBase
	{
		public static string StaticTableName = "sh_bedarf";
		/// <summary>
		/// There is one row per type of need in each version. This class has no InAbklaerung or
		/// MassnahmeGrundId, unlike AntragstellerBedarf.
		/// </summary>
		public ShBedarf() : base(StaticTableName, "sh_dossier_id", "version", "bedarfsart_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int BedarfsartId { get { return GetValue<int>("bedarfsart_id"); } set { SetValue("bedarfsart_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShMassnahme : SostatEntityBase
	{
		public static string StaticTableName = "sh_massnahme";
		/// <summary>
		/// There is one row per measure id in each version. Kommentar is free text that is stored
		/// as given.
		/// </summary>
		public ShMassnahme() : base(StaticTableName, "sh_dossier_id", "version", "massnahme_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int MassnahmeId { get { return GetValue<int>("massnahme_id"); } set { SetValue("massnahme_id", value); } }
		public string Kommentar { get { return GetValue<string>("kommentar"); } set { SetValue("kommentar", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShMerkmal : SostatEntityBase
	{
		public static string StaticTableName = "sh_merkmal";
		/// <summary>
		/// Apart from its key, this class holds only the Plausiproblem flag and InsDat, so the
		/// presence of a merkmal_id row for a version is itself the data.
		/// </summary>
		public ShMerkmal() : base(StaticTableName, "sh_dossier_id", "version", "merkmal_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int MerkmalId { get { return GetValue<int>("merkmal_id"); } set { SetValue("merkmal_id", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShWbslEinkommen : SostatEntityBase
	{
		public static string StaticTableName = "sh_wbsl_einkommen";
		/// <summary>
		/// This class is keyed by sh_einkommensart_id and has no Betrag property. It records per
		/// income type only the InAbklaerung and Plausiproblem flags.
		/// </summary>
		public ShWbslEinkommen() : base(StaticTableName, "sh_dossier_id", "version", "sh_einkommensart_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int ShEinkommensartId { get { return GetValue<int>("sh_einkommensart_id"); } set { SetValue("sh_einkommensart_id", value); } }
		public int? InAbklaerung { get { return GetValue<int?>("b_in_abklaerung"); } set { SetValue("b_in_abklaerung", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShZusatzeinkommen : SostatEntityBase
	{
		public static string StaticTableName = "sh_zusatzeinkommen";
		/// <summary>
		/// This class has the same key structure as ShWbslEinkommen but also stores an amount per
		/// income type.
		/// </summary>
		public ShZusatzeinkommen() : base(StaticTableName, "sh_dossier_id", "version", "sh_einkommensart_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int ShEinkommensartId { get { return GetValue<int>("sh_einkommensart_id"); } set { SetValue("sh_einkommensart_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? InAbklaerung { get { return GetValue<int?>("b_in_abklaerung"); } set { SetValue("b_in_abklaerung", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShDossierZusatzfeld : SostatEntityBase
	{
		public static string StaticTableName = "sh_dossier_zusatzfeld";
		/// <summary>
		/// There is one value per extra field in each version. Wert is a string whatever kind of
		/// field it belongs to, so any conversion to a number or date is up to the code that reads
		/// it.
		/// </summary>
		public ShDossierZusatzfeld() : base(StaticTableName, "sh_dossier_id", "version", "zusatzfeld_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int ZusatzfeldId { get { return GetValue<int>("zusatzfeld_id"); } set { SetValue("zusatzfeld_id", value); } }
		public string Wert { get { return GetValue<string>("wert"); } set { SetValue("wert", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShDossierZusatzfeldJura : SostatEntityBase
	{
		public static string StaticTableName = "sh_dossier_zusatzfeld_ju";
		/// <summary>
		/// This class matches ShDossierZusatzfeld column for column but works on the table
		/// sh_dossier_zusatzfeld_ju.
		/// </summary>
		public ShDossierZusatzfeldJura() : base(StaticTableName, "sh_dossier_id", "version", "zusatzfeld_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int ZusatzfeldId { get { return GetValue<int>("zusatzfeld_id"); } set { SetValue("zusatzfeld_id", value); } }
		public string Wert { get { return GetValue<string>("wert"); } set { SetValue("wert", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class HhPerson : SostatEntityBase
	{
		public static string StaticTableName = "hh_person";
		/// <summary>
		/// hh_person_id is combined with the dossier and version in the key, so the same person id
		/// can appear once in every version of a dossier.
		/// </summary>
		public HhPerson() : base(StaticTableName, "hh_person_id", "sh_dossier_id", "version") { }
		public int HhPersonId { get { return GetValue<int>("hh_person_id"); } set { SetValue("hh_person_id", value); } }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
		public string Nachname { get { return GetValue<string>("nachname"); } set { SetValue("nachname", value); } }
		public string Vorname { get { return GetValue<string>("vorname"); } set { SetValue("vorname", value); } }
		public string FruehererName { get { return GetValue<string>("frueherer_name"); } set { SetValue("frueherer_name", value); } }
		public string Versichertennummer { get { return GetValue<string>("versichertennummer"); } set { SetValue("versichertennummer", value); } }
		public int? GeschlechtId { get { return GetValue<int?>("geschlecht_id"); } set { SetValue("geschlecht_id", value); } }
		public int? NationalitaetLandId { get { return GetValue<int?>("nationalitaet_land_id"); } set { SetValue("nationalitaet_land_id", value); } }
		public string Geburtsort { get { return GetValue<string>("geburtsort"); } set { SetValue("geburtsort", value); } }
		public int? GeburtsortLandId { get { return GetValue<int?>("geburtsort_land_id"); } set { SetValue("geburtsort_land_id", value); } }
		/// <summary>
		/// HhPerson stores a full birth date, while UePerson stores the year and a separate
		/// tagmonat string.
		/// </summary>
		public DateTime? DatGeburt { get { return GetValue<DateTime?>("dat_geburt"); } set { SetValue("dat_geburt", value); } }
	}

	public class UePerson : SostatEntityBase
	{
		public static string StaticTableName = "ue_person";
		/// <summary>
		/// The key has the same structure as HhPerson's, with ue_person_id in front of the dossier
		/// version.
		/// </summary>
		public UePerson() : base(StaticTableName, "ue_person_id", "sh_dossier_id", "version") { }
		public int UePersonId { get { return GetValue<int>("ue_person_id"); } set { SetValue("ue_person_id", value); } }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
		public string Nachname { get { return GetValue<string>("nachname"); } set { SetValue("nachname", value); } }
		public string Vorname { get { return GetValue<string>("vorname"); } set { SetValue("vorname", value); } }
		public string FruehererName { get { return GetValue<string>("frueherer_name"); } set { SetValue("frueherer_name", value); } }
		public string Versichertennummer { get { return GetValue<string>("versichertennummer"); } set { SetValue("versichertennummer", value); } }
		public int? GeschlechtId { get { return GetValue<int?>("geschlecht_id"); } set { SetValue("geschlecht_id", value); } }
		public int? NationalitaetLandId { get { return GetValue<int?>("nationalitaet_land_id"); } set { SetValue("nationalitaet_land_id", value); } }
		public string Geburtsort { get { return GetValue<string>("geburtsort"); } set { SetValue("geburtsort", value); } }
		public int? GeburtsortLandId { get { return GetValue<int?>("geburtsort_land_id"); } set { SetValue("geburtsort_land_id", value); } }
		/// <summary>
		/// The birth year is an int?, and Tagmonat keeps the rest of the birth date as a string.
		/// This class never joins the two into a DateTime.
		/// </summary>
		public int? Geburtsjahr { get { return GetValue<int?>("geburtsjahr"); } set { SetValue("geburtsjahr", value); } }
		public string Tagmonat { get { return GetValue<string>("tagmonat"); } set { SetValue("tagmonat", value); } }
		public int? InChSeitJahr { get { return GetValue<int?>("in_ch_seit_jahr"); } set { SetValue("in_ch_seit_jahr", value); } }
		public int? AufenthaltsstatusId { get { return GetValue<int?>("aufenthaltsstatus_id"); } set { SetValue("aufenthaltsstatus_id", value); } }
		public int? AusbildungId { get { return GetValue<int?>("ausbildung_id"); } set { SetValue("ausbildung_id", value); } }
		public int? BeschaeftigungsgradId { get { return GetValue<int?>("beschaeftigungsgrad_id"); } set { SetValue("beschaeftigungsgrad_id", value); } }
	}

	public class UePersonEinkommen : SostatEntityBase
	{
		public static string StaticTableName = "ue_person_einkommen";
		/// <summary>
		/// This class uses four key columns: the dossier version, the person and the type of
		/// income. There is one amount per income type for each person in each version.
		/// </summary>
		public UePersonEinkommen() : base(StaticTableName, "sh_dossier_id", "version", "ue_person_id", "einkommensart_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int UePersonId { get { return GetValue<int>("ue_person_id"); } set { SetValue("ue_person_id", value); } }
		public int? EinkommensartId { get { return GetValue<int?>("einkommensart_id"); } set { SetValue("einkommensart_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? InAbklaerung { get { return GetValue<int?>("b_in_abklaerung"); } set { SetValue("b_in_abklaerung", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class UePersonBedarf : SostatEntityBase
	{
		public static string StaticTableName = "ue_person_bedarf";
		/// <summary>
		/// There is one row per type of need for each person in each version, keyed the same way as
		/// UePersonEinkommen.
		/// </summary>
		public UePersonBedarf() : base(StaticTableName, "sh_dossier_id", "version", "ue_person_id", "bedarfsart_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int UePersonId { get { return GetValue<int>("ue_person_id"); } set { SetValue("ue_person_id", value); } }
		public int? BedarfsartId { get { return GetValue<int?>("bedarfsart_id"); } set { SetValue("bedarfsart_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? InAbklaerung { get { return GetValue<int?>("b_in_abklaerung"); } set { SetValue("b_in_abklaerung", value); } }
		public int? MassnahmeGrundId { get { return GetValue<int?>("massnahme_grund_id"); } set { SetValue("massnahme_grund_id", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class UePersonBedarfJura : SostatEntityBase
	{
		public static string StaticTableName = "ue_person_bedarf_ju";
		/// <summary>
		/// This class has the same four key columns as UePersonBedarf, passed with ue_person_id and
		/// bedarfsart_id first. Its properties match UePersonBedarf's.
		/// </summary>
		public UePersonBedarfJura() : base(StaticTableName, "ue_person_id", "bedarfsart_id", "sh_dossier_id", "version") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int UePersonId { get { return GetValue<int>("ue_person_id"); } set { SetValue("ue_person_id", value); } }
		public int? BedarfsartId { get { return GetValue<int?>("bedarfsart_id"); } set { SetValue("bedarfsart_id", value); } }
		public double? Betrag { get { return GetValue<double?>("betrag"); } set { SetValue("betrag", value); } }
		public int? InAbklaerung { get { return GetValue<int?>("b_in_abklaerung"); } set { SetValue("b_in_abklaerung", value); } }
		public int? MassnahmeGrundId { get { return GetValue<int?>("massnahme_grund_id"); } set { SetValue("massnahme_grund_id", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class UePersonErwerbsit : SostatEntityBase
	{
		public static string StaticTableName = "ue_person_erwerbsit";
		/// <summary>
		/// This class lists a person's employment situations by running position indx, as
		/// AntragstellerErwerbsit does for the applicant. The same situation id may therefore
		/// repeat under two positions.
		/// </summary>
		public UePersonErwerbsit() : base(StaticTableName, "sh_dossier_id", "version", "ue_person_id", "indx") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int UePersonId { get { return GetValue<int>("ue_person_id"); } set { SetValue("ue_person_id", value); } }
		public int Indx { get { return GetValue<int>("indx"); } set { SetValue("indx", value); } }
		public int? ErwerbsituationId { get { return GetValue<int?>("erwerbsituation_id"); } set { SetValue("erwerbsituation_id", value); } }
		public int? Plausiproblem { get { return GetValue<int?>("b_plausiproblem"); } set { SetValue("b_plausiproblem", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class UePersonAlbv : SostatEntityBase
	{
		public static string StaticTableName = "ue_person_albv";
		/// <summary>
		/// The key has no further column after ue_person_id, so there is at most one row per person
		/// in each dossier version.
		/// </summary>
		public UePersonAlbv() : base(StaticTableName, "sh_dossier_id", "version", "ue_person_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int UePersonId { get { return GetValue<int>("ue_person_id"); } set { SetValue("ue_person_id", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
		public double? BetragTotAuszahlungen { get { return GetValue<double?>("betrag_tot_auszahlungen"); } set { SetValue("betrag_tot_auszahlungen", value); } }
	}

	public class Notiz : SostatEntityBase
	{
		public static string StaticTableName = "notiz";
		/// <summary>
		/// Notes are numbered by notiz_id within a dossier version. Besides its key, this class
		/// exposes only InsDat.
		/// </summary>
		public Notiz() : base(StaticTableName, "sh_dossier_id", "version", "notiz_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int NotizId { get { return GetValue<int>("notiz_id"); } set { SetValue("notiz_id", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShDossierPlausi : SostatEntityBase
	{
		public static string StaticTableName = "sh_dossier_plausi";
		/// <summary>
		/// Because plausimeldung_id is in the key, a given plausibility message can be recorded
		/// only once per dossier version.
		/// </summary>
		public ShDossierPlausi() : base(StaticTableName, "sh_dossier_id", "version", "plausimeldung_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int PlausimeldungId { get { return GetValue<int>("plausimeldung_id"); } set { SetValue("plausimeldung_id", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}

	public class ShDossierTermin : SostatEntityBase
	{
		public static string StaticTableName = "sh_dossier_termin";
		/// <summary>
		/// There is one row per appointment id in each dossier version. This class exposes only the
		/// key and InsDat.
		/// </summary>
		public ShDossierTermin() : base(StaticTableName, "sh_dossier_id", "version", "termin_id") { }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
		public int TerminId { get { return GetValue<int>("termin_id"); } set { SetValue("termin_id", value); } }
		public DateTime? InsDat { get { return GetValue<DateTime?>("ins_dat"); } set { SetValue("ins_dat", value); } }
	}
}
