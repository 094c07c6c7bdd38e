using System.Collections.Generic;
using SOSTAT.Services.Core;

namespace SOSTAT.Services.UPI
{
	/// <summary>
	/// Base of the classes that set a person's values beside the UPI register's: both lists hold
	/// "label: value" entries in INDEX_ order, and ApplyValues takes the register's differing values over.
	/// </summary>
	public abstract class UPIToSostatValueComparer
	{
		protected const int INDEX_VERS_NR = 0, INDEX_NACHNAME = 1, INDEX_VORNAME = 2, INDEX_FRUEHERER_NAME = 3, INDEX_GESCHLECHT = 4,
			INDEX_DAT_GEBURT = 5, INDEX_NATIONALITAET = 6, INDEX_GEBURTSORT = 7, INDEX_GEBURTSLAND = 8;

		protected List<string> m_listDisplayFieldsSostat = new List<string>();
		protected List<string> m_listDisplayFieldsUPI = new List<string>();
		protected UpiMapper m_upiMapper = new UpiMapper();

		/// <summary>The person's values, "label: value" in INDEX_ order.</summary>
		public IReadOnlyList<string> DisplayFieldsSostat { get { return m_listDisplayFieldsSostat; } }

		/// <summary>The register's values in the same order; empty when the register refused or gave no values.</summary>
		public IReadOnlyList<string> DisplayFieldsUPI { get { return m_listDisplayFieldsUPI; } }

		/// <summary>The value of an entry "sAttribute: value"; "" when the entry has no value.</summary>
		protected string PrepareCompareString(string sAttribute, string entry)
		{
			string sPrefix = sAttribute + ": ";
			return entry != null && entry.StartsWith(sPrefix) ? entry.Substring(sPrefix.Length) : string.Empty;
		}

		public abstract void ApplyValues();
	}
}
