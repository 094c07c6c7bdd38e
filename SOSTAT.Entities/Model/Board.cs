// Entity classes of the plausibility board and the other non-dossier tables.
using System;

namespace SOSTAT.Entities.Model
{
	/// <summary>
	/// Maps one row of the board table, keyed by board_id alone. Each property reads or writes its
	/// column through GetValue and SetValue by the column's string name, so renaming a column means
	/// changing the string in both the getter and the setter of that property.
	/// </summary>
	public class Board : SostatEntityBase
	{
		/// <summary>
		/// This field is public and static but not readonly. The constructor reads it each time an
		/// instance is made, so the table name handed to the base is whatever the field holds at
		/// that moment.
		/// </summary>
		public static string StaticTableName = "board";
		/// <summary>
		/// The second argument is the key column. Board has a single key column, while Phase and
		/// Etappe below build on board_id with further key columns.
		/// </summary>
		public Board() : base(StaticTableName, "board_id") { }
		public int BoardId { get { return GetValue<int>("board_id"); } set { SetValue("board_id", value); } }
		public string ExportId { get { return GetValue<string>("export_id"); } set { SetValue("export_id", value); } }
		public string Dateiname { get { return GetValue<string>("dateiname"); } set { SetValue("dateiname", value); } }
		public string PlausiVersion { get { return GetValue<string>("plausi_version"); } set { SetValue("plausi_version", value); } }
		public string Rueckmeldung { get { return GetValue<string>("rueckmeldung"); } set { SetValue("rueckmeldung", value); } }
		public int BoardArtId { get { return GetValue<int>("board_art_id"); } set { SetValue("board_art_id", value); } }
		public int BoardStatusId { get { return GetValue<int>("board_status_id"); } set { SetValue("board_status_id", value); } }
		/// <summary>
		/// The getter asks for a non-nullable DateTime, but the setter goes through
		/// SetValue&lt;DateTime?&gt;, so the plain DateTime is widened to DateTime? before it is
		/// stored. Erhebungsperiode below follows the same pattern.
		/// </summary>
		public DateTime ExportDateTime { get { return GetValue<DateTime>("export_date_time"); } set { SetValue<DateTime?>("export_date_time", value); } }
		public DateTime Erhebungsperiode { get { return GetValue<DateTime>("erhebungsperiode"); } set { SetValue<DateTime?>("erhebungsperiode", value); } }
	}

	public class Phase : SostatEntityBase
	{
		public static string StaticTableName = "phase";
		/// <summary>
		/// Phase has a composite key of board_id and phase_nr, so a board can hold several phases,
		/// each told apart by its number. For example, board 7 can have phases (7, 1) and (7, 2).
		/// </summary>
		public Phase() : base(StaticTableName, "board_id", "phase_nr") { }
		public int BoardId { get { return GetValue<int>("board_id"); } set { SetValue("board_id", value); } }
		public int PhaseNr { get { return GetValue<int>("phase_nr"); } set { SetValue("phase_nr", value); } }
		public int PhaseStatus { get { return GetValue<int>("phase_status"); } set { SetValue("phase_status", value); } }
	}

	public class Etappe : SostatEntityBase
	{
		public static string StaticTableName = "etappe";
		/// <summary>
		/// The key extends Phase's key by etappe_nr, so an etappe row is found by its board, its
		/// phase number and its own number. For example, (7, 2, 1) is the first etappe of phase 2
		/// on board 7.
		/// </summary>
		public Etappe() : base(StaticTableName, "board_id", "phase_nr", "etappe_nr") { }
		public int BoardId { get { return GetValue<int>("board_id"); } set { SetValue("board_id", value); } }
		public int PhaseNr { get { return GetValue<int>("phase_nr"); } set { SetValue("phase_nr", value); } }
		public int EtappeNr { get { return GetValue<int>("etappe_nr"); } set { SetValue("etappe_nr", value); } }
		public int EtappeStatus { get { return GetValue<int>("etappe_status"); } set { SetValue("etappe_status", value); } }
	}

	public class BoardShDossier : SostatEntityBase
	{
		public static string StaticTableName = "board_sh_dossier";
		/// <summary>
		/// Links a board to one exact version of a dossier. Because all three columns form the key,
		/// the same sh_dossier_id can appear on one board in several versions, but each pair of
		/// dossier and version only once.
		/// </summary>
		public BoardShDossier() : base(StaticTableName, "board_id", "sh_dossier_id", "version") { }
		public int BoardId { get { return GetValue<int>("board_id"); } set { SetValue("board_id", value); } }
		public int ShDossierId { get { return GetValue<int>("sh_dossier_id"); } set { SetValue("sh_dossier_id", value); } }
		public int Version { get { return GetValue<int>("version"); } set { SetValue("version", value); } }
	}

	public class Zusatzfeld : SostatEntityBase
	{
		public static string StaticTableName = "zusatzfeld";
		public Zusatzfeld() : base(StaticTableName, "zusatzfeld_id") { }
		public int ZusatzfeldId { get { return GetValue<int>("zusatzfeld_id"); } set { SetValue("zusatzfeld_id", value); } }
	}

	public class MdsSynchronisation : SostatEntityBase
	{
		public static string StaticTableName = "mds_synchronisation";
		public MdsSynchronisation() : base(StaticTableName, "mds_synchronisation_id") { }
		public int MdsSynchronisationId { get { return GetValue<int>("mds_synchronisation_id"); } set { SetValue("mds_synchronisation_id", value); } }
		public string CollectionCode { get { return GetValue<string>("collection_code"); } set { SetValue("collection_code", value); } }
		public string CollectionName { get { return GetValue<string>("collection_name"); } set { SetValue("collection_name", value); } }
		/// <summary>
		/// LastUpdate is read and written as a string, not as a DateTime, so any date format it
		/// holds is left to the code that fills and reads it.
		/// </summary>
		public string LastUpdate { get { return GetValue<string>("last_update"); } set { SetValue("last_update", value); } }
		public int EstimatedSize { get { return GetValue<int>("estimated_size"); } set { SetValue("estimated_size", value); } }
	}
}
