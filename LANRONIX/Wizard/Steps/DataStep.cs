/*
 * Lets the wizard's data step show and edit the inverter details kept in the WizardData of its
 * WizardLogic. The three address properties read and write that shared WizardData directly, so
 * edits in the panel are what later steps and the report see. Serial number, article number and
 * inverter name are read-only views of values filled in earlier. Validate copies the current
 * addresses into the Settings resolved from the LightCore container and always returns true, so it
 * never blocks Next.
 */
using LANRONIX.Device;
using LANRONIX.UI.Panels;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Wizard.Steps
{
    /// <summary>
    /// Shows the inverter's identity and lets the user edit the three addresses.
    /// </summary>
    internal class DataStep : WizardLogicStep
    {
        public DataStep(WizardLogic logic)
            : base(logic)
        {
            Panel = new DataPanel(this);
            // DataStep is third in WizardLogic's list, so Previous leads back to the connection
            // step. The addresses stay in WizardData, and an edit made here is not lost by going
            // back.
            AllowPrevious = true;
            AllowNext = true;
            AllowCancel = true;
        }

        /// <summary>
        /// Keeps the addresses in the settings, so the next start offers them again.
        /// </summary>
        public override bool Validate()
        {
            var settings = ContainerProvider.Get().Resolve<Settings>();
            settings.FitterAddress = AddressFitter;
            settings.UtilityAddress = AddressUtility;
            settings.StationAddress = AddressStation;
            return true;
        }

        public FitterAddress AddressFitter
        {
            get { return WizardLogic.Data.AddressFitter; }
            set { WizardLogic.Data.AddressFitter = value; }
        }

        public UtilityAddress AddressUtility
        {
            get { return WizardLogic.Data.AddressUtility; }
            set { WizardLogic.Data.AddressUtility = value; }
        }

        public StationAddress AddressStation
        {
            get { return WizardLogic.Data.AddressStation; }
            set { WizardLogic.Data.AddressStation = value; }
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
    }
}
