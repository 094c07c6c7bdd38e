using System.Threading.Tasks;
using System.Windows.Forms;

namespace SOSTAT.Services.Infrastructure
{
	/// <summary>
	/// Shows a form modally from async code; the task completes when the form is closed.
	/// </summary>
	public static class DialogExt
	{
		public static async Task<DialogResult> ShowDialogAsync(this Form form)
		{
			await Task.Yield();
			return form.ShowDialog();
		}
	}
}
