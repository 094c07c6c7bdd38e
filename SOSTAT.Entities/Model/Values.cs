// Code values and plain data classes of SOSTAT.Entities.Model.
using System.Text;

namespace SOSTAT.Entities.Model
{
	/// <summary>Income kinds: the main income has the lowest code, additional incomes the codes above it.</summary>
	public enum COD_EINKOMMENSART
	{
		/// <summary>
		/// Income lists treat codes above this one as additional incomes, so with their id table 1
		/// to 5, ids 2 to 5 count as additional.
		/// </summary>
		HAUPTEINKOMMEN = 1
	}

	/// <summary>
	/// The codes match the fixed id table 1, 2, 3 of the need lists, which filter their amounts by
	/// these values.
	/// </summary>
	public enum COD_BEDARFSART
	{
		EXISTENZBEDARF = 1,
		MIETZINS = 2,
		IZU = 3
	}

	public class Benutzer
	{
		public int BenutzerNr { get; set; }
		public string BenutzerBez { get; set; }
		public string Pwd { get; set; }
		public string Nachname { get; set; }
		public string Vorname { get; set; }
		public string Tel { get; set; }
		public string Email { get; set; }
	}

	public class Benutzergruppe
	{
		public int GruppenNr { get; set; }
		public string GruppenBez { get; set; }
	}

	public class Recht
	{
		public int RechtId { get; set; }
		public string Bezeichnung { get; set; }
	}

	/// <summary>Installation data of a login (table login).</summary>
	public class Infrastructure
	{
		public int BenutzerId { get; set; }
		public int SozialleistungstraegerId { get; set; }
		public string ComputerName { get; set; }
		public string WindowsUser { get; set; }
		public string SqlServerName { get; set; }
		public string ClientOS { get; set; }
		public string ServerOS { get; set; }
		public string SqlServerVersion { get; set; }
		public string FFSVersion { get; set; }
		public string ProgramVersion { get; set; }
		public string DatabaseVersion { get; set; }
		public string SedexAsyncHome { get; set; }
		public string SedexAsyncInbox { get; set; }
		public string SedexAsyncOutbox { get; set; }
		public string SedexAsyncReceipt { get; set; }
		public string SedexSyncBaseUrl { get; set; }
		public string SedexAdapterVersion { get; set; }

		/// <summary>The same on every run for the same data (column login.hashcode).</summary>
		public override int GetHashCode()
		{
			// The control-character separator keeps field borders apart, so "ab" then "c" and "a"
			// then "bc" give different text; null strings join as empty.
			string s = string.Join("\u0001", BenutzerId, SozialleistungstraegerId, ComputerName, WindowsUser, SqlServerName, ClientOS, ServerOS, SqlServerVersion,
				FFSVersion, ProgramVersion, DatabaseVersion, SedexAsyncHome, SedexAsyncInbox, SedexAsyncOutbox, SedexAsyncReceipt, SedexSyncBaseUrl, SedexAdapterVersion);
			// A fixed hash of the UTF-8 bytes gives the same value in every process, unlike
			// string.GetHashCode, and unchecked lets overflow wrap. Example: a single byte 65
			// gives 17 * 31 + 65 = 592.
			int h = 17;
			foreach (byte b in Encoding.UTF8.GetBytes(s))
				h = unchecked(h * 31 + b);
			return h;
		}
	}
}
