using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Concevis.Windows.Controls.Db;

namespace SOSTAT.Services.DbControls
{
	/// <summary>
	/// Which form sections are active for the dossier's Leistungsart, and whether a control value is being
	/// changed by the colouring rather than by the user.
	/// </summary>
	public class SectionService
	{
		private readonly HashSet<int> m_inactiveSections;

		/// <param name="sInactiveSections">The Leistungsfilter's sektionen_nicht_aktiv: section ids separated by commas.</param>
		public SectionService(string sInactiveSections)
		{
			m_inactiveSections = new HashSet<int>((sInactiveSections ?? "").Split(',', ';').Where(s => s.Trim() != "").Select(s => int.Parse(s.Trim())));
		}

		public bool IsControlValueChangedFromBackColor { get; set; }

		public bool IsActive(int sectionId)
		{
			return !m_inactiveSections.Contains(sectionId);
		}
	}

	/// <summary>A form control of a field variable and the section it sits in.</summary>
	public class SectionDbControl
	{
		public SectionDbControl(IDbControl dbControl, int sectionId)
		{
			DbControl = dbControl;
			SectionID = sectionId;
		}

		public IDbControl DbControl { get; }

		public int SectionID { get; }
	}

	/// <summary>Check box of the SKOS fields: filtered like other fields, but its back colour is left alone.</summary>
	public class CDbSkosCheckBox : CheckBox, IDbControl
	{
		public string CurrentValueAsString
		{
			get { return CheckState == CheckState.Indeterminate ? "" : Checked ? "1" : "0"; }
		}

		public bool NoUserInput { get; set; }

		public bool ErrorState { get; set; }
	}
}
