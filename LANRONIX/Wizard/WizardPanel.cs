/*
 * Common base for the wizard's page controls, giving each a 616 by 446 layout and disposing its
 * designer components container with the control.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LANRONIX.UI.Controls;

namespace LANRONIX.Wizard
{
    /// <summary>
    /// Base panel for wizard pages.
    /// </summary>
    class WizardPanel : UserControl
    {

        IContainer components;

        /// <summary>
        /// Protected, so a page is created only through a subclass.
        /// </summary>
        protected WizardPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.SuspendLayout();
            // 
            // WizardPanel
            // 
            this.Name = "WizardPanel";
            this.Size = new System.Drawing.Size(616, 446);
            this.ResumeLayout(false);
        }
    }
}
