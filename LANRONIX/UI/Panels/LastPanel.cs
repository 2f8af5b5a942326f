/*
 * Final wizard page whose only input, a restart check box, writes straight into the LastStep's
 * Restart flag each time the box is toggled.
 */
using System;
using System.Windows.Forms;
using LANRONIX.Properties;
using LANRONIX.Wizard;
using LANRONIX.Wizard.Steps;

namespace LANRONIX.UI.Panels
{
    internal partial class LastPanel : WizardPanel
    {
        #region Private Fields

        private readonly LastStep _step;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="LastPanel"/> class.
        /// </summary>
        public LastPanel(LastStep step)
        {
            this.InitializeComponent();

            _step = step;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Event handler to set whether the application should restart after finished wizard
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void CheckBoxRestartCheckedChanged(object sender, EventArgs e)
        {
            // Copies the state on every toggle, so Restart follows the box. The panel never reads
            // Restart back, so the box starts unchecked whatever the step holds.
            _step.Restart = checkBoxRestart.Checked;
        }
        #endregion



       
    }
}
