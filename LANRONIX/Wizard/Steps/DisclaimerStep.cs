using LANRONIX.UI.Panels;

namespace LANRONIX.Wizard.Steps
{
    /// <summary>
    /// First step: the user accepts the disclaimer by typing the acceptance word.
    /// </summary>
    internal class DisclaimerStep : WizardLogicStep
    {
        private bool _accepted;

        public DisclaimerStep(WizardLogic logic)
            : base(logic)
        {
            Panel = new DisclaimerPanel(this);
            AllowPrevious = false;
            AllowNext = false;
            AllowCancel = true;
        }

        /// <summary>
        /// Set by the panel; Next is allowed only while the disclaimer is accepted.
        /// </summary>
        public bool Accepted
        {
            get { return _accepted; }
            set
            {
                _accepted = value;
                AllowNext = value;
            }
        }

        public override bool Validate()
        {
            return Accepted;
        }
    }
}
