using System.Windows.Forms;

namespace SOSTAT.Services.PlausexCentral
{
    public class ErrorDialog : Form
    {
        /// <summary>
        /// Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Gets or sets the text to be show by the form.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the caption of the form.
        /// </summary>
        /// <value>
        /// The caption.
        /// </value>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the information label 1.
        /// </summary>
        /// <value>
        /// The information label one.
        /// </value>
        public string InfoLabel1 { get; set; }

        /// <summary>
        /// Gets or sets the information label 2.
        /// </summary>
        /// <value>
        /// The information label two.
        /// </value>
        public string InfoLabel2 { get; set; }

        public ErrorDialog(bool bWordWrap = true)
        {
            InitializeComponent();

            textBoxErrorDescription.WordWrap = bWordWrap;
        }

        private void ErrorDialog_Load(object sender, System.EventArgs e)
        {
            if (!string.IsNullOrEmpty(Caption))
            {
                Text = Caption;
            }

            if (!string.IsNullOrEmpty(InfoLabel1))
            {
                labelInfo.Text = InfoLabel1;
            }

            if (!string.IsNullOrEmpty(InfoLabel2))
            {
                labelInfo2.Text = InfoLabel2;
            }

            textBoxErrorDescription.Text = ErrorMessage;
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDialog));
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelInfo2 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.textBoxErrorDescription = new System.Windows.Forms.TextBox();
            this.labelInfo = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // panel1
            //
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.labelInfo2);
            this.panel1.Controls.Add(this.buttonOK);
            this.panel1.Controls.Add(this.textBoxErrorDescription);
            this.panel1.Name = "panel1";
            //
            // labelInfo2
            //
            resources.ApplyResources(this.labelInfo2, "labelInfo2");
            this.labelInfo2.Name = "labelInfo2";
            //
            // buttonOK
            //
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            //
            // textBoxErrorDescription
            //
            resources.ApplyResources(this.textBoxErrorDescription, "textBoxErrorDescription");
            this.textBoxErrorDescription.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxErrorDescription.Name = "textBoxErrorDescription";
            this.textBoxErrorDescription.ReadOnly = true;
            //
            // labelInfo
            //
            resources.ApplyResources(this.labelInfo, "labelInfo");
            this.labelInfo.Name = "labelInfo";
            //
            // ErrorDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.labelInfo);
            this.MinimizeBox = false;
            this.Name = "ErrorDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ErrorDialog_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Panel panel1;
        private TextBox textBoxErrorDescription;
        private Label labelInfo;
        private Label labelInfo2;
        private Button buttonOK;
    }
}
