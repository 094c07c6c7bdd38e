/*
 * Hosts a background worker in a modal window. It sizes the progress bar from the worker's Steps,
 * starts the worker when the form loads and copies each progress report into the labels. On
 * completion it maps cancellation, error or a false result to Result, shows any error or info text
 * in an ErrorDialog, sets DialogResult and closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SOSTAT.Services.PlausexCentral
{
	public partial class PlausexCentralProgressDialog : Form
	{
		private BaseBackgroundWorker m_worker;

		public eResult Result { get; set; }
		public string Caption { get; set; }

		public PlausexCentralProgressDialog(BaseBackgroundWorker worker)
		{
			InitializeComponent();
			m_worker = worker;
			// Overrides the designer's range of 1 to 6. Reported progress values are step numbers,
			// so they must stay between 0 and Steps.
			progressBarStep.Minimum = 0;
			progressBarStep.Maximum = worker.Steps;
			progressBarStep.Value = 0;
			progressBarStep.Step = 1;

			m_worker.WorkerReportsProgress = true;
			m_worker.WorkerSupportsCancellation = true;
			m_worker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
			m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

			if (worker is PlausexCentralSynchronWorker)
			{
				labelUET.Text = Properties.Resources.IDS_UET_1;
			}
			else
			{
				labelUET.Text = Properties.Resources.IDS_UET_2;
			}
		}

		private void PlausexCentralProgressDialog_Load(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(Caption))
			{
				Text = Caption;
			}

			// Starting here rather than in the constructor ties the run to the dialog being shown.
			m_worker.RunWorkerAsync();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// CancelAsync only sets CancellationPending. The worker checks it at the top of each
			// attempt, so a running attempt finishes or waits out its delay first.
			m_worker.CancelAsync();
			Result = eResult.DIALOG_CANCELLED;
		}

		private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// ProgressPercentage carries the step number, not a percentage.
			progressBarStep.Value = e.ProgressPercentage;
			labelMessageID.Text = m_worker.MessageId;
			labelStatusProcessReport.Text = e.UserState.ToString();
			labelStatusProcessReport.Refresh();
			labelErrorDescription.Text = m_worker.ErrorMessage;
			labelStatusProcessReport.Refresh();
		}

		private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// By returning a boolean value the following bool cast will fail if in the derived class the result is normally collected with a type different from boolean e.g.(PlausexCentralSynchronWorker.OnDoWork) 
			if (e.Cancelled)
			{
				// Cancelled is checked first and Error before the cast, because
				// RunWorkerCompletedEventArgs.Result throws when the run was cancelled or failed.
				Result = eResult.DIALOG_CANCELLED;
			}
			else if (e.Error != null || (!(bool)e.Result) )
			{
				Result = eResult.FAILED;
				if (!string.IsNullOrEmpty(m_worker.ErrorMessage))
				{
					ShowErrorMessage(m_worker.ErrorMessage);
				}
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(m_worker.InfoMessage))
				{
					ShowInfoMessage(m_worker.InfoMessage, false);
				}
				Result = eResult.SUCCESS;
			}

			if (e.Cancelled)
			{
				DialogResult = DialogResult.Cancel;
			}
			else
			{
				System.Threading.Tasks.Task.Delay(3000);
				DialogResult = DialogResult.OK;
			}
			Close();
		}

		private void ShowErrorMessage(string sMessage)
		{
			ErrorDialog errorDialog = new ErrorDialog(true)
			{
				ErrorMessage = sMessage,
			};
			errorDialog.ShowDialog();
		}

		private void ShowInfoMessage(string sMessage, bool bWordWrap)
		{
			ErrorDialog errorDialog = new ErrorDialog(bWordWrap)
			{
				ErrorMessage = sMessage,
			};
			errorDialog.ShowDialog();
		}
	}
}
