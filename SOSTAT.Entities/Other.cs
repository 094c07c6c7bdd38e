// The classes of the smaller SOSTAT.Entities namespaces.
using System;

namespace SOSTAT.Entities
{
	public class Sektion
	{
		public int SektionId { get; set; }
		public string Bezeichnung { get; set; }
		public int? HelpId { get; set; }
	}
}

namespace SOSTAT.Entities.Locking
{
	public class RecordLocking
	{
		public string Username { get; set; }
		public string DbUsername { get; set; }
		public string TableName { get; set; }
		public string Guid { get; set; }
		public DateTime InsDat { get; set; }
	}
}

namespace SOSTAT.Entities.SektionMutation
{
	/// <summary>One row of sektion_mutation; the order of the first six properties is the bulk-copy column order.</summary>
	public class SektionMutation
	{
		public int ShDossierId { get; set; }
		public int Version { get; set; }
		public int Dossiernummer { get; set; }
		public string Sektion { get; set; }
		public int UserId { get; set; }
		public int? SozialleistungstraegerId { get; set; }
		public DateTime MutDat { get; set; }
		public string Username { get; set; }
	}
}

namespace SOSTAT.Entities.Export
{
	public static class SektionMutation
	{
		/// <summary>eApprouvedForDeletion is passed as the age in years after which mutations are deleted.</summary>
		public enum eStatus
		{
			eApprouvedForDeletion = 2
		}
	}
}

namespace SOSTAT.Entities.Administration
{
	public enum SOSTATDatabaseType
	{
		Standard = 0,
		Jura = 1
	}
}

namespace SOSTAT.Entities.Model.Sedex
{
	public class SedexTransportHistory
	{
		public string EventDate { get; set; }
		public string MessageDate { get; set; }
		public int StatusCode { get; set; }
		public string StatusInfo { get; set; }
		public string ProcessId { get; set; }
		public string MessageId { get; set; }
		public int MessageType { get; set; }
		public string SenderId { get; set; }
		public string RecpientId { get; set; }
	}
}
