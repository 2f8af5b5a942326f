using LANRONIX.UI.Panels;

namespace LANRONIX.Wizard.Steps
{
  /// <summary>
  /// This step signals the end of wizard 
  /// </summary>
  internal class LastStep : WizardLogicStep
  {
    /// <summary>
    /// Restart wizard
    /// </summary>
    private bool _restart;

    /// <summary>
    /// Initializes a new instance of the <see cref="LastStep"/> class.
    /// </summary>
    public LastStep(WizardLogic logic)
      : base(logic)
    {
      Panel = new LastPanel(this);
      AllowPrevious = false;
      AllowNext = true;
      AllowCancel = false;
      TitleNext = Localization.LastStepButtonDone;
    }

    public override bool Validate()
    {
      // Restart is applied when the user leaves the final page, not when the option is toggled.
      if (Restart)
      {
        WizardLogic.Restart();
      }

      return true;
    }

    public override void OnEnter()
    {
      // Entering the last step ends any recovery, so a restarted wizard makes a fresh backup
      // again.
      WizardLogic.Recovery = false;
      base.OnEnter();
    }

    public bool Restart
    {
      get { return _restart; }
      set
      {
        _restart = value;
        // The button caption follows the restart choice, so the user sees whether pressing it
        // finishes or starts over.
        TitleNext = _restart ? Localization.LastStepButtonNext : Localization.LastStepButtonDone;
      }
    }
  }
}
