namespace LANRONIX.UI.Panels
{
    partial class UpdatePanel
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdatePanel));
            this.labelTitle = new System.Windows.Forms.Label();
            this.radioButtonLowVoltage = new System.Windows.Forms.RadioButton();
            this.radioButtonMediumVoltage = new System.Windows.Forms.RadioButton();
            this.labelInfo = new System.Windows.Forms.Label();
            this.labelInfo2 = new System.Windows.Forms.Label();
            this.labelSolution = new System.Windows.Forms.Label();
            this.radioButtonNoSelection = new System.Windows.Forms.RadioButton();
            this.labelSolution2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // radioButtonLowVoltage
            // 
            resources.ApplyResources(this.radioButtonLowVoltage, "radioButtonLowVoltage");
            this.radioButtonLowVoltage.Name = "radioButtonLowVoltage";
            this.radioButtonLowVoltage.UseVisualStyleBackColor = true;
            this.radioButtonLowVoltage.CheckedChanged += new System.EventHandler(this.RadioButtonGridCheckedChanged);
            // 
            // radioButtonMediumVoltage
            // 
            resources.ApplyResources(this.radioButtonMediumVoltage, "radioButtonMediumVoltage");
            this.radioButtonMediumVoltage.Name = "radioButtonMediumVoltage";
            this.radioButtonMediumVoltage.UseVisualStyleBackColor = true;
            this.radioButtonMediumVoltage.CheckedChanged += new System.EventHandler(this.RadioButtonGridCheckedChanged);
            // 
            // labelInfo
            // 
            resources.ApplyResources(this.labelInfo, "labelInfo");
            this.labelInfo.Name = "labelInfo";
            // 
            // labelInfo2
            // 
            resources.ApplyResources(this.labelInfo2, "labelInfo2");
            this.labelInfo2.Name = "labelInfo2";
            // 
            // labelSolution
            // 
            resources.ApplyResources(this.labelSolution, "labelSolution");
            this.labelSolution.Name = "labelSolution";
            // 
            // radioButtonNoSelection
            // 
            resources.ApplyResources(this.radioButtonNoSelection, "radioButtonNoSelection");
            this.radioButtonNoSelection.Checked = true;
            this.radioButtonNoSelection.Name = "radioButtonNoSelection";
            this.radioButtonNoSelection.TabStop = true;
            this.radioButtonNoSelection.UseVisualStyleBackColor = true;
            this.radioButtonNoSelection.CheckedChanged += new System.EventHandler(this.RadioButtonGridCheckedChanged);
            // 
            // labelSolution2
            // 
            resources.ApplyResources(this.labelSolution2, "labelSolution2");
            this.labelSolution2.Name = "labelSolution2";
            // 
            // UpdatePanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelSolution2);
            this.Controls.Add(this.labelSolution);
            this.Controls.Add(this.labelInfo2);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.radioButtonMediumVoltage);
            this.Controls.Add(this.radioButtonNoSelection);
            this.Controls.Add(this.radioButtonLowVoltage);
            this.Controls.Add(this.labelTitle);
            this.Name = "UpdatePanel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.RadioButton radioButtonLowVoltage;
        private System.Windows.Forms.RadioButton radioButtonMediumVoltage;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Label labelInfo2;
        private System.Windows.Forms.Label labelSolution;
        private System.Windows.Forms.RadioButton radioButtonNoSelection;
        private System.Windows.Forms.Label labelSolution2;
    }
}
