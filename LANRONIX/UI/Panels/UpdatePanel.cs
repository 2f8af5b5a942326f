/*
 * Lets the user choose between low and medium grid voltage on an UpdateStep and shows the solution
 * that step reports. The three radio buttons share one handler, which writes the chosen Grid into
 * the step and then redraws. The step's Enter event also triggers a redraw, so the page reflects
 * the step whenever it is shown. UpdateControls is the one place that copies Grid, the
 * availability flags, Solution and NewFrequency from the step into the controls, so it must run
 * after every change to the step.
 */
using System;
using System.Windows.Forms;
using LANRONIX.Device;
using LANRONIX.Properties;
using LANRONIX.Tools;
using LANRONIX.Wizard;
using LANRONIX.Wizard.Steps;

namespace LANRONIX.UI.Panels
{
    /// <summary>
    /// Panel to select the grid level for the update
    /// </summary>
    internal partial class UpdatePanel : WizardPanel
    {
        #region Private Fields

        /// <summary>
        /// Backend step. The panel keeps no selection of its own, so Grid always lives here and is
        /// read back on each redraw.
        /// </summary>
        private UpdateStep _step;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new Instance of the UpdatePanel
        /// </summary>
        /// <param name="step">Backend <see cref="UpdateStep"/></param>
        public UpdatePanel(UpdateStep step)
        {
            InitializeComponent();

            _step = step;
            // Redraws on every entry of the step, so the controls show the step's current state
            // each time the page is entered.
            _step.Enter += this.StepEnter;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Step Enter Event handler
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void StepEnter(object sender, EventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Update the information text
        /// </summary>
        private void UpdateControls()
        {
            // Each button is checked exactly when Grid equals its level. The Enabled flags grey
            // out a level the step reports as unavailable, while the no-selection button stays
            // enabled.
            this.radioButtonNoSelection.Checked = _step.Grid == Grid.Undefined;

            this.radioButtonLowVoltage.Checked = _step.Grid == Grid.LowVoltage;
            this.radioButtonLowVoltage.Enabled = _step.IsLowVoltageAvailable;

            this.radioButtonMediumVoltage.Checked = _step.Grid == Grid.MediumVoltage;
            this.radioButtonMediumVoltage.Enabled = _step.IsMediumVoltageAvailable;

            // Undefined means no solution is known yet, which the else branch answers with a
            // prompt.
            if (_step.Solution != UpdateSolution.Undefined)
            {
                // Turns the enum value into its display text, which is passed into each label's
                // format string.
                DescriptionEnumConverter c = new DescriptionEnumConverter(typeof(UpdateSolution));
                switch (_step.Solution)
                {
                    // These two solutions leave both labels unchanged, so they keep the text from
                    // the previous redraw.
                    case UpdateSolution.L3aNewF010Ns:
                    case UpdateSolution.L7aNewF010MS:
                        break;
                    case UpdateSolution.L1Vde4105Ns:
                        this.labelSolution.Text = string.Format(Localization.UpdateSolutionLabelL1, c.ConvertToString(_step.Solution));
                        this.labelSolution2.Text = Localization.UpdateSolutionTextL1Pre;                 
                        break;
                    case UpdateSolution.L2CurveBdewNs:
                        this.labelSolution.Text = string.Format(Localization.UpdateSolutionLabelL2, c.ConvertToString(_step.Solution));
                        this.labelSolution2.Text = Localization.UpdateSolutionTextL2Pre;
                        break;
                    // The new-frequency variants build a two-line label: the solution label, a
                    // CRLF, then NewFrequency formatted into UpdateSolutionNewF.
                    case UpdateSolution.L3bNewF005Ns:
                        this.labelSolution.Text = string.Format(Localization.UpdateSolutionLabelL3b, c.ConvertToString(_step.Solution));
                        this.labelSolution.Text += "\r\n";
                        this.labelSolution.Text += string.Format(Localization.UpdateSolutionNewF, _step.NewFrequency);
                        this.labelSolution2.Text = Localization.UpdateSolutionTextL3bPre;
                        break;
                    case UpdateSolution.L4NoUpdateNs:
                        this.labelSolution.Text = string.Format(Localization.UpdateSolutionLabelL4, c.ConvertToString(_step.Solution));
                        this.labelSolution2.Text = Localization.UpdateSolutionTextL4Pre;
                        break;
                    case UpdateSolution.L5InterimSolutionNs:
                        this.labelSolution.Text = string.Format(Localization.UpdateSolutionLabelL5, c.ConvertToString(_step.Solution));
                        this.labelSolution2.Text = Localization.UpdateSolutionTextL5Pre;
                        break;
                    case UpdateSolution.L6Bdew2008Ms:
                        this.labelSolution.Text = string.Format(Localization.UpdateSolutionLabelL6, c.ConvertToString(_step.Solution));
                        this.labelSolution2.Text = Localization.UpdateSolutionTextL6Pre;
                        break;
                    case UpdateSolution.L7bNewF005MS:
                        this.labelSolution.Text = string.Format(Localization.UpdateSolutionLabelL7b, c.ConvertToString(_step.Solution));
                        this.labelSolution.Text += "\r\n";
                        this.labelSolution.Text += string.Format(Localization.UpdateSolutionNewF, _step.NewFrequency);
                        this.labelSolution2.Text = Localization.UpdateSolutionTextL7bPre;
                        break;
                    case UpdateSolution.L8NoUpdateMs:
                        this.labelSolution.Text = string.Format(Localization.UpdateSolutionLabelL8, c.ConvertToString(_step.Solution));
                        this.labelSolution2.Text = Localization.UpdateSolutionTextL8Pre;
                        break;
                }
            }
            else
            {
                // Shown while Solution is Undefined, asking for a voltage level. The second label
                // is cleared so no earlier solution text stays behind.
                this.labelSolution.Text = "Bitte wählen Sie die Spannungsebene!";
                this.labelSolution2.Text = "";
            }
        }
        #endregion


        /// <summary>
        /// actions for changing the grid level
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButtonGridCheckedChanged(object sender, EventArgs e)
        {
            // The sender is ignored because all three buttons share this handler. The grid is
            // taken from whichever button is checked, testing low voltage first, then medium, and
            // falling back to Undefined when neither is.
            if (radioButtonLowVoltage.Checked)
            {
                _step.Grid = Grid.LowVoltage;
            }
            else if (radioButtonMediumVoltage.Checked)
            {
                _step.Grid = Grid.MediumVoltage;
            }
            else
            {
                _step.Grid = Grid.Undefined;
            }

            // Redraws after Grid is written, so the labels show the Solution the step now reports.
            UpdateControls();
        }
    }
}
