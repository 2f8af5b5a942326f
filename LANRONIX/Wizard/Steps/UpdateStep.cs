/*
 * Final wizard step that picks an update path from the chosen grid voltage level, the IA4 firmware
 * version and power ID, and the AVR country data, and then carries out that path on the device.
 * The panel sets Grid, which is written into the shared wizard data and re-evaluates whether Next
 * may be pressed. Solution, NewFrequency and the availability flags are computed again from that
 * data on every read. Validate asks for confirmation, writes new limits on a clone of the current
 * AVR EEPROM, enables PF on the IA4 for some paths, and finally records the chosen solution.
 */
using System;
using LANRONIX.Device;
using LANRONIX.Device.Swr1;
using JalleRel.IO.Spf;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Wizard.Steps
{
    /// <summary>
    /// Durchführung des Updates
    /// </summary>
    class UpdateStep : WizardLogicStep
    {
        /// <summary>
        /// Konstruktor des <see cref="UpdateStep"/>
        /// </summary>
        public UpdateStep(WizardLogic logic)
            : base(logic)
        {
            Panel = new UI.Panels.UpdatePanel(this);

            AllowPrevious = true;
            // Next stays disabled until a grid is chosen, and CheckAllowNext enables it later.
            AllowNext = false;
            AllowCancel = true;
            TitleNext = "Durchführen";
        }

        public void CheckAllowNext()
        {
            // Solution returns Undefined only when Grid is Undefined, so this outcome depends on
            // the grid choice alone.
            if (Grid == Grid.Undefined || Solution == UpdateSolution.Undefined)
            {
                AllowNext = false;
            }
            else
            {
                AllowNext = true;
            }
        }

        /// <summary>
        /// Liefert den generierten aktuellen Eeprom inkl. Änderungen.
        /// </summary>
        public AvrEepromX EepromCurrent
        {
            get
            {
                // This is read from the shared wizard data on every access and is not cached in
                // the step.
                return WizardLogic.Data.AvrEepromCurrent;
            }
        }

        /// <summary>
        /// Liefert oder setzt den Spannungstypen.
        /// </summary>
        public Grid Grid
        {
            get
            {
                return WizardLogic.Data.Grid;
            }
            set
            {
                // The value must be stored in the shared data before CheckAllowNext runs, because
                // CheckAllowNext reads Grid and Solution back from that data.
                WizardLogic.Data.Grid = value;
                CheckAllowNext();
            }
        }

        /// <summary>
        /// Liefert oder setzt die berechnete Lösung.
        /// </summary>
        public UpdateSolution Solution
        {
            get
            {
                // The solution is recomputed from the shared data on every read, so Validate,
                // which reads it several times, sees the same path only while that data stays
                // unchanged.
                Int32 ia4power = WizardLogic.Data.Ia4PowerId;
                UInt16 ia4version = WizardLogic.Data.Ia4Version;

                // Keeps the low 12 bits when they are below 0xA00, otherwise only the low 8 bits.
                // For example, 0x0317 stays 0x317, while 0x1A42 gives 0xA42, which is at least
                // 0xA00, and so becomes 0x42.
                if ((ia4version & 0xFFF) < 0xA00)
                    ia4version &= 0xFFF;
                else
                    ia4version &= 0xFF;

                // Undefined
                if (Grid == Grid.Undefined)
                    return UpdateSolution.Undefined;
                // MS with Inverter at and below 36 kW, MS/NS does not matter
                if (Grid == Grid.MediumVoltage && ia4power <= 3600)
                    return UpdateSolution.L8NoUpdateMs;
                // No AVR at all available
                if (WizardLogic.Data.IsAvrAvailable == false)
                {
                    // Standard NS
                    if (Grid == Grid.LowVoltage)
                        return UpdateSolution.L4NoUpdateNs;

                    // Every grid other than LowVoltage without an AVR ends here, including medium
                    // voltage above the power limit.
                    return UpdateSolution.L8NoUpdateMs;
                }

                // Check for wrong installed IA4 Software
                if (ia4version < 0x312)
                {
                    // This check comes before the power-dependent limits below, so a masked
                    // version such as 0x311 takes this path at any power ID.
                    if (Grid == Grid.LowVoltage)
                        return UpdateSolution.L3bNewF005Ns;

                    return UpdateSolution.L7bNewF005MS;
                }
                // Check if a compatible Solution exists for the current installed IA4 Software
                // All Inverters with 55 kW and above supports V 8.34 (new tools in grid for support)
                else if ((ia4power < 5500 && ia4version < 0x317) || (ia4power >= 5500 && ia4version < 0x342))
                {

                    // Below power ID 5500 the limit is 0x317, and from 5500 on it is 0x342. For
                    // example, power 5500 with version 0x320 lands here, while power 5000 with
                    // 0x320 goes to the final branch.
                    if (Grid == Grid.LowVoltage)
                    {
                        // An AVR country version of exactly 0x31 overrides the low-voltage choice,
                        // both here and in the final branch.
                        if (WizardLogic.Data.AvrCountryVersion == 0x31)
                        {
                            return UpdateSolution.L5InterimSolutionNs;
                        }
                        else
                        {
                            return UpdateSolution.L2CurveBdewNs;
                        }
                    }
                    // IA4 is not compatible, but it is MS, install MS version
                    else
                        return UpdateSolution.L6Bdew2008Ms;
                }
                // Everything is fine, just install the correct AVR
                else
                {
                    // Reached when the masked version is at least 0x317 at power IDs below 5500,
                    // or at least 0x342 from 5500 on.
                    if (Grid == Grid.LowVoltage)
                    {
                        if (WizardLogic.Data.AvrCountryVersion == 0x31)
                        {
                            return UpdateSolution.L5InterimSolutionNs;
                        }
                        else
                        {
                            return UpdateSolution.L1Vde4105Ns;
                        }
                    }
                    else
                        return UpdateSolution.L6Bdew2008Ms;
                }
            }
        }

        /// <summary>
        /// Liefert den neuen Wert der sich auf Grund des configurierten Netztyps berechnet.
        /// </summary>
        public decimal NewFrequency
        {
            get
            {
                // The value depends on the serial number as well as the grid, so it changes when
                // Grid is changed on the panel.
                return Const.CalculateFrequency(WizardLogic.Data.SerialNo, Grid);
            }
        }

        /// <summary>
        /// Gibt an ob die Auswahl dern Netzspannung Niederspannung zugelässig ist.
        /// </summary>
        public bool IsLowVoltageAvailable
        {
            get
            {
                // Without an AVR, both voltage levels are offered, because there is no country
                // data to restrict the choice.
                if (WizardLogic.Data.IsAvrAvailable == false)
                    return true;

                if (WizardLogic.Data.AvrCountryCode == AvrCountryCode.Germany)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gibt an ob die Auswahl dern Netzspannung Mittelspannung zugelässig ist.
        /// </summary>
        public bool IsMediumVoltageAvailable
        {
            get
            {
                if (WizardLogic.Data.IsAvrAvailable == false)
                    return true;

                // A default country code is accepted for medium voltage only when the country
                // version is below 0x31. From 0x31 upward, only GermanyMediumVoltage qualifies.
                if (WizardLogic.Data.AvrCountryCode == default(AvrCountryCode))
                {
                    if (WizardLogic.Data.AvrCountryVersion < 0x31)
                    {
                        return true;
                    }
                }

                if (WizardLogic.Data.AvrCountryCode == AvrCountryCode.GermanyMediumVoltage)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn Step dargestellt wird.
        /// </summary>
        public override void OnEnter()
        {
            // The base raises Enter and the caption event before the grid is reset, so handlers
            // still see the grid left from an earlier visit.
            base.OnEnter();

            // Set Grid to default value
            Grid = Grid.Undefined;
            CheckAllowNext();
        }

        /// <summary>
        /// Führt das eigentliche Update durch
        /// </summary>
        public override bool Validate()
        {
            // Inverter and Mmi
            ContainerProvider.Get().Resolve<Inverter>();
            ContainerProvider.Get().Resolve<Mmi>();

            // The using block spans every path of the method, so the wrapper is disposed on the
            // early returns after a declined confirmation and after a caught exception.
            using (SpfAutoOffline communicate = new SpfAutoOffline(ContainerProvider.Get().Resolve<Spf>()))
            {
                try
                {
                    // Check current Solution
                    if (Solution == UpdateSolution.L7bNewF005MS
                        || Solution == UpdateSolution.L3bNewF005Ns)
                    {

                        // Neue Konfiguration einschreiben
                        if (Tools.MessageBoxEx.Show(Program.MainForm,
                                                Localization.ParameterizationStepWriteParam,
                                                Localization.ParameterizationStepWriteParamTitle,
                                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                            return false;

                        // Reached only after the user confirms. Declining above returns false with
                        // nothing written and Data.Solution left untouched.
                        using (var helper = new WorkingHelper())
                        {
                            // Write configuration
                            helper.SetWorkingInfo(Localization.TaskStepWritingConfiguration);
                            helper.SetWorkingProgress(0);

                            DoWork doWork = ContainerProvider.Get().Resolve<DoWork>();

                            // The limits are set on the object returned by Clone, not on the
                            // EEPROM object held in the wizard data.
                            AvrEepromX newEeprom = (AvrEepromX)WizardLogic.Data.AvrEepromCurrent.Clone();
                            newEeprom.FrequencyLower = 47.5f;
                            // NewFrequency is a decimal and the EEPROM field is a float, hence the
                            // cast. The same computed value is stored in the wizard data once the
                            // write is done.
                            newEeprom.FrequencyUpper = (float)NewFrequency;
                            newEeprom.RestartTime = 30;

                            doWork.Parameterize(newEeprom);
                        }

                        // Runs only after Parameterize has returned and the working helper has
                        // been disposed, so an exception during the write leaves the previous
                        // value in place.
                        WizardLogic.Data.NewFrequency = NewFrequency;
                    }
                    else if (Solution == UpdateSolution.L2CurveBdewNs)
                    {
                        // Neue Konfiguration einschreiben
                        if (Tools.MessageBoxEx.Show(Program.MainForm,
                                                Localization.ParameterizationStepWriteParam,
                                                Localization.ParameterizationStepWriteParamTitle,
                                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                            return false;

                        using (var helper = new WorkingHelper())
                        {
                            // Write configuration
                            helper.SetWorkingInfo(Localization.TaskStepWritingConfiguration);
                            helper.SetWorkingProgress(0);                           

                            var ia4 = ContainerProvider.Get().Resolve<Ia4>();
                            // PF is enabled on the IA4 before the EEPROM is written, so if this
                            // call throws, Parameterize is never reached.
                            ia4.EnablePf(true);

                            DoWork doWork = ContainerProvider.Get().Resolve<DoWork>();

                            AvrEepromX newEeprom = (AvrEepromX)WizardLogic.Data.AvrEepromCurrent.Clone();
                            newEeprom.FrequencyLower = 47.5f;
                            // This path uses a fixed upper limit of 51.5 instead of NewFrequency
                            // and records no new frequency in the wizard data.
                            newEeprom.FrequencyUpper = 51.5f;
                            newEeprom.RestartTime = 30;

                            doWork.Parameterize(newEeprom);
                        }
                    }
                    else if (Solution == UpdateSolution.L6Bdew2008Ms)
                    {
                        // When PF is already enabled on the IA4, nothing is written and no
                        // confirmation is asked, yet the step still succeeds and records the
                        // solution.
                        if (WizardLogic.Data.Ia4IsPfEnabled == false)
                        {
                            if (Tools.MessageBoxEx.Show(Program.MainForm,
                                Localization.ParameterizationStepWriteParam,
                                Localization.ParameterizationStepWriteParamTitle,
                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                                return false;

                            using (var helper = new WorkingHelper())
                            {
                                // Write configuration
                                helper.SetWorkingInfo(Localization.TaskStepWritingConfiguration);
                                helper.SetWorkingProgress(0);

                                var ia4 = ContainerProvider.Get().Resolve<Ia4>();
                                ia4.EnablePf(true);

                                DoWork doWork = ContainerProvider.Get().Resolve<DoWork>();

                                AvrEepromX newEeprom = (AvrEepromX)WizardLogic.Data.AvrEepromCurrent.Clone();
                                newEeprom.FrequencyLower = 47.5f;
                                newEeprom.FrequencyUpper = 51.5f;
                                newEeprom.RestartTime = 30;

                                doWork.Parameterize(newEeprom);
                            }
                        }
                    }

                    // Also reached for the paths without a device write (L1, L4, L5, L8), so every
                    // successful run leaves the chosen solution in the wizard data.
                    WizardLogic.Data.Solution = Solution;
                }
                catch (NotSupportedException ex)
                {
                    // The error is logged and reported as a failed activation, and the method
                    // returns false with Data.Solution keeping its earlier value.
                    Program.WriteErrorLog(ex);
                    
                    Tools.MessageBoxEx.Show(Program.MainForm,
                        Localization.TaskStepActivationFailed,
                        Localization.GlobalError,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);

                    return false;
                }
                catch(SpfCommunicationException ex)
                {
                    // Communication failures are handled the same way but with a communication
                    // error text. Exceptions of any other type are not caught here.
                    Program.WriteErrorLog(ex);

                    Tools.MessageBoxEx.Show(Program.MainForm,
                        Localization.GlobalCommunicationError,
                        Localization.GlobalError,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);

                    return false;
                }
            }

            return true;
        }
    }
}
