// Stands in for the Concevis DB-aware WinForms controls (Concevis.Windows.Controls.Db) and the dialog operation enum (Concevis.Windows.Forms.Db).
using System.Drawing;
using System.Windows.Forms;

namespace Concevis.Windows.Controls.Db
{
	/// <summary>A form control bound to a column.</summary>
	public interface IDbControl
	{
		/// <summary>The current value as text (empty when none).</summary>
		string CurrentValueAsString { get; }

		/// <summary>True for controls that take no user input (labels).</summary>
		bool NoUserInput { get; }

		/// <summary>True while the value failed validation.</summary>
		bool ErrorState { get; }
	}

	public class CDbCheckBox : CheckBox, IDbControl
	{
		public string CurrentValueAsString
		{
			get { return CheckState == CheckState.Indeterminate ? "" : Checked ? "1" : "0"; }
		}

		public bool NoUserInput { get; set; }

		public bool ErrorState { get; set; }
	}

	/// <summary>Combo box of (key, text) items; the current value is the selected key.</summary>
	public class CDbComboBox : ComboBox, IDbControl
	{
		/// <summary>Back colour the control shows outside its own states.</summary>
		public Color NormalBackColor { get; set; }

		public string CurrentValueAsString
		{
			get { return SelectedIndex < 0 ? "" : (SelectedValue ?? SelectedItem)?.ToString() ?? ""; }
		}

		public bool NoUserInput { get; set; }

		public bool ErrorState { get; set; }
	}

	public class CDbTextBox : TextBox, IDbControl
	{
		public Color NormalBackColor { get; set; }

		public string CurrentValueAsString
		{
			get { return Text; }
		}

		public bool NoUserInput { get; set; }

		public bool ErrorState { get; set; }
	}

	/// <summary>Date entry as text.</summary>
	public class CDbDateControl : TextBox, IDbControl
	{
		public Color NormalBackColor { get; set; }

		public string CurrentValueAsString
		{
			get { return Text; }
		}

		public bool NoUserInput { get; set; }

		public bool ErrorState { get; set; }
	}
}

namespace Concevis.Windows.Forms.Db
{
	public class CDbDialog
	{
		/// <summary>What a data form is doing with its record.</summary>
		public enum DbOperation
		{
			DbSelect,
			DbInsert,
			DbUpdate,
			DbDelete
		}
	}
}
