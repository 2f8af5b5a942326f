/*
 * A wizard step that shows the protocol through ProtocolPanel and exposes the device, address and
 * parameter data gathered in WizardLogic.Data as read-only pass-through properties. The step
 * starts with all navigation locked. Only PrintedOrSaved unlocks Next and Cancel, so the protocol
 * must be printed or saved before the wizard can move on.
 */
using LANRONIX.Device;
using LANRONIX.Device.Swr1;
using LANRONIX.UI.Panels;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Wizard.Steps
{
    class ProtocolStep : WizardLogicStep
    {
        public ProtocolStep(WizardLogic logic)
            : base(logic)
        {
            // The panel receives this step; AllowPrevious is never set back to true here, so going
            // back from this step is not possible.
            Panel = new ProtocolPanel(this);
            AllowPrevious = false;
            AllowNext = false;
            AllowCancel = false;
        }

        /// <summary>
        /// Validation always passes; leaving the step is gated only by AllowNext.
        /// </summary>
        public override bool Validate()
        {
            return true;
        }

        public void PrintedOrSaved()
        {
            // Next and Cancel are unlocked, while Previous stays disabled.
            AllowNext = true;
            AllowCancel = true;
        }

        public SerialNo SerialNo
        {
            get { return WizardLogic.Data.SerialNo; }
        }

        public uint ArticleNo
        {
            get { return WizardLogic.Data.ArticleNo; }
        }

        public string InverterName
        {
            get { return WizardLogic.Data.InverterName; }
        }

        public UtilityAddress AddressUtility
        {
            get { return WizardLogic.Data.AddressUtility; }
        }

        public FitterAddress AddressFitter
        {
            get { return WizardLogic.Data.AddressFitter; }
        }

        public StationAddress AddressStation
        {
            get { return WizardLogic.Data.AddressStation; }
        }

        public AvrEepromX EepromCurrent
        {
            get { return WizardLogic.Data.AvrEepromCurrent; }
        }

        public Grid Grid        
        {
            get { return WizardLogic.Data.Grid; }
        }

        public UpdateSolution Solution
        {
            get { return WizardLogic.Data.Solution; }
        }

        public string ProtocolPath
        {
            get
            {
                // The path is read from the Settings singleton on each access, not from the wizard
                // data, so a changed setting is seen at once.
                var settings = ContainerProvider.Get().Resolve<Settings>();
                return settings.ProtocolPath;
            }
        }

        public decimal NewFrequency
        {
            get { return WizardLogic.Data.NewFrequency; }
        }
    }
}
