using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SOSTAT.Services.PlausexCentral;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace SOSTAT.Services.Tests
{
	// One UI thread for the whole run, as in the program. Mono's WinForms marshals every
	// synchronisation context to the thread that first touched it, so it is started when the
	// test assembly loads. A timer on it closes the dialogs the jobs open besides the progress
	// dialog, as a user would, and keeps what they showed (error texts; message boxes by caption).
	static class Ui
	{
		static SynchronizationContext s_ui;
		public static readonly List<string> Shown = new List<string>();

		[ModuleInitializer]
		internal static void Start()
		{
			if (s_ui != null)
			{
				return;
			}
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread t = new Thread(() =>
			{
				s_ui = new WindowsFormsSynchronizationContext();
				SynchronizationContext.SetSynchronizationContext(s_ui);
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (o, e) =>
				{
					foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !(x is PlausexCentralProgressDialog) && x.Visible).ToList())
					{
						if (form is ErrorDialog)
						{
							Shown.Add(form.Controls.Find("textBoxErrorDescription", true)[0].Text);
							((Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
						}
						else
						{
							Shown.Add(form.Text);
							form.Close();
						}
					}
				};
				timer.Start();
				ready.Set();
				Application.Run();
			}) { IsBackground = true };
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			ready.WaitOne();
		}

		// Runs the job on the UI thread and waits for its end.
		public static T Run<T>(Func<Task<T>> job)
		{
			Start();
			Task<T> task = null;
			s_ui.Send(_ => task = job(), null);
			return task.Result;
		}
	}
}
