namespace SOSTAT.Services.PlausexCentral
{
	partial class PlausexCentralProgressDialog
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlausexCentralProgressDialog));
			this.labelStatus = new System.Windows.Forms.Label();
			this.progressBarStep = new System.Windows.Forms.ProgressBar();
			this.labelStatusProcessReport = new System.Windows.Forms.Label();
			this.labelErrorDescription = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelUET = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.labelMessageID = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelStatus
			// 
			resources.ApplyResources(this.labelStatus, "labelStatus");
			this.labelStatus.Name = "labelStatus";
			// 
			// progressBarStep
			// 
			resources.ApplyResources(this.progressBarStep, "progressBarStep");
			this.progressBarStep.Maximum = 6;
			this.progressBarStep.Minimum = 1;
			this.progressBarStep.Name = "progressBarStep";
			this.progressBarStep.Step = 1;
			this.progressBarStep.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progressBarStep.Value = 1;
			// 
			// labelStatusProcessReport
			// 
			resources.ApplyResources(this.labelStatusProcessReport, "labelStatusProcessReport");
			this.labelStatusProcessReport.Name = "labelStatusProcessReport";
			// 
			// labelErrorDescription
			// 
			resources.ApplyResources(this.labelErrorDescription, "labelErrorDescription");
			this.labelErrorDescription.Name = "labelErrorDescription";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// labelUET
			// 
			resources.ApplyResources(this.labelUET, "labelUET");
			this.labelUET.Name = "labelUET";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// labelMessageID
			// 
			resources.ApplyResources(this.labelMessageID, "labelMessageID");
			this.labelMessageID.Name = "labelMessageID";
			// 
			// PlausexCentralProgressDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.labelMessageID);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.labelUET);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelErrorDescription);
			this.Controls.Add(this.labelStatusProcessReport);
			this.Controls.Add(this.progressBarStep);
			this.Controls.Add(this.labelStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "PlausexCentralProgressDialog";
			this.ShowIcon = false;
			this.Load += new System.EventHandler(this.PlausexCentralProgressDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.ProgressBar progressBarStep;
		private System.Windows.Forms.Label labelStatusProcessReport;
		private System.Windows.Forms.Label labelErrorDescription;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelUET;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelMessageID;
	}
}
