/*
 * Parameterizes an inverter in fixed steps. Unless recovering, it backs up the old EEPROM dataset,
 * then reads the device EEPROM and rejects a dataset whose EOL part differs. It then logs into the
 * controllers and quiets the display and Ia4 link, writes and activates the new dataset in a retry
 * loop, and finally restores the display and link and logs out. Services come from the container
 * and share the wizard logic's Data and Recovery flag. False means no write was attempted; true
 * covers success and also giving up, in which case Recovery is set.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using JalleRel.IO.Spf;
using LANRONIX.Device;
using LANRONIX.Device.Swr1;
using LANRONIX.Tools;
using LANRONIX.Wizard;
using Evravan.Industrie.LightCore;

namespace LANRONIX
{
  /// <summary>
  /// DoWork implements parameterization functionality.
  /// </summary>
  internal class DoWork
  {
    /// <summary>
    /// Parameterizes inverter via new eeprom dataset
    /// </summary>
    /// <param name="eepromNew"></param>
    public bool Parameterize(AvrEepromX eepromNew)
    {
      var inverter = ContainerProvider.Get().Resolve<Inverter>();
      var mmi = ContainerProvider.Get().Resolve<Mmi>();
      var avr = ContainerProvider.Get().Resolve<Avr>();
      var ia4 = ContainerProvider.Get().Resolve<Ia4>();

      var logic = ContainerProvider.Get().Resolve<WizardLogic>();

      // Don't use spf component base automatic offline mode to prevent the inverter from starting
      // after we have recovered last eeprom after a failed parameterisation.
      using (var spfAutoOffline = new SpfAutoOffline(ContainerProvider.Get().Resolve<Spf>()))
      using (var working = new WorkingHelper())
      {
        // Step 1 == Make backup of old parameterization, but not if we have recovered some parameterization

        if (!logic.Recovery)
        {
          working.SetWorkingInfo(DoWorkLocalization.DoWorkMakeBackup);
          working.SetWorkingProgress(0);
          // The backup is taken before any device access, so it exists even if a later step fails.
          logic.Data.AvrEepromOld.Save(Program.AppDataPath);
          working.SetWorkingProgress(100);
        }

        // Step 2 == Check if new parameterization is suitable for this inverter

        working.SetWorkingInfo(DoWorkLocalization.DoWorkCheckParamset);
        working.SetWorkingProgress(0);

        // Don't parameterize if new paramset is not compatible with this inverter
        working.SetWorkingProgress(50);
        // The device is read fresh here rather than taken from logic.Data, so the compatibility
        // check runs against what the inverter holds now.
        var eepromPreCheck = avr.ReadEeprom();
        working.SetWorkingProgress(100);

        // Only the EOL part is compared at this point. A mismatch returns false before any login,
        // so the device is left untouched.
        if (!eepromNew.EqualsEol(eepromPreCheck))
        {
          MessageBoxEx.Show(Program.MainForm, DoWorkLocalization.DoWorkParamsetIsNotForInverter,
                            Localization.GlobalError,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return false;
        }

        // Step 3 == bring the inverter into a defined state

        try
        {
          working.SetWorkingInfo(DoWorkLocalization.DoWorkPrepareTransfer);
          working.SetWorkingProgress(0);

          //
          // Do not send any error checking commands etc. to the inverter in this state.
          // i.e. disable error storage in error memory (turns off some special LEDs)
          //

          // Mmi
          if (!inverter.Login(SpfController.Kb))
            throw new SpfCommunicationException("mmi: no login possible");
          // Each login comes before the command that needs it: Kb before disabling the display,
          // Strg before disconnecting Ia4. A failed login throws and is handled by the catch
          // below.
          working.SetWorkingProgress(25);
          mmi.DisableDisplayStatus();
          working.SetWorkingProgress(50);

          // Ia4
          if (!inverter.Login(SpfController.Strg))
            throw new SpfCommunicationException("ia4: no login possible");
          working.SetWorkingProgress(75);
          ia4.Disconnect();
          working.SetWorkingProgress(100);
        }
        catch (SpfCommunicationException ioe)
        {
          // Communication errors during preparation return false, so the caller treats the run as
          // not started and Recovery stays unchanged.
          Program.WriteErrorLog(ioe);
          MessageBoxEx.Show(Program.MainForm, DoWorkLocalization.DoWorkCommErrorBeforeTransfer, Localization.GlobalError,
                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return false;
        }

        // Steps 4 and 5 repeat each time the user answers Yes. The loop ends with break only after
        // the read-back matches and the EEPROM is valid; every other exit returns true with
        // Recovery set.
        while (true)
        {
          // Step 4 == transfer new su parameters to inverter

          try
          {
            working.SetWorkingInfo(DoWorkLocalization.DoWorkTransferParamset);
            working.SetWorkingProgress(0);

            // The Ens login is repeated on every attempt, so a retry after a communication error
            // logs in again before writing.
            if (!inverter.Login(SpfController.Ens))
              throw new SpfCommunicationException("avr: no login possible");
            working.SetWorkingProgress(50);
            eepromNew.WriteParameter();
            working.SetWorkingProgress(100);

            // Step 5 == activate new su parameters

            working.SetWorkingInfo(DoWorkLocalization.DoWorkActivateParamset);
            working.SetWorkingProgress(0);

            // The watchdog reset is followed by a fixed 4000 ms wait in four 1000 ms slices.
            // Progress shows 20, 40, 60 and 80 before jumping to 100.
            avr.ResetWatchdog();

            const int resetSleepMs = 4 * 1000;
            for (int i = 1; i <= 4; ++i)
            {
              working.SetWorkingProgress(20 * i);
              Thread.Sleep(resetSleepMs / 4);
            }
            working.SetWorkingProgress(100);

            working.SetWorkingInfo(DoWorkLocalization.DoWorkCheckParamset);
            working.SetWorkingProgress(0);

            // The read-back is stored in logic.Data, so the wizard can see what the device
            // actually holds even when verification fails.
            logic.Data.AvrEepromCurrent = avr.ReadEeprom();
            working.SetWorkingProgress(50);

            // Unlike the EOL check in step 2, this is a full comparison of the read-back with the
            // dataset that was written.
            if (!logic.Data.AvrEepromCurrent.Equals(eepromNew))
            {
              if (MessageBoxEx.Show(Program.MainForm, DoWorkLocalization.DoWorkTransferFailedRetry, Localization.GlobalError,
                                  MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
              {
                continue;
              }

              MessageBoxEx.Show(Program.MainForm, DoWorkLocalization.DoWorkTransferFailedRestore, Localization.GlobalError,
                              MessageBoxButtons.OK, MessageBoxIcon.Warning);
              // Recovery marks that the device holds an unverified dataset. On the next call, step
              // 1 skips the backup so the saved old dataset is not replaced.
              logic.Recovery = true;
              return true;
            }

            if (!avr.IsEepromValid())
            {
              if (MessageBoxEx.Show(Program.MainForm, DoWorkLocalization.DoWorkTransferInvalidRetry, Localization.GlobalError,
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
              {
                continue;
              }

              MessageBoxEx.Show(Program.MainForm, DoWorkLocalization.DoWorkTransferInvalidRestore, Localization.GlobalError,
                              MessageBoxButtons.OK, MessageBoxIcon.Warning);
              logic.Recovery = true;
              return true;
            }

            working.SetWorkingProgress(100);
            break; // out of while loop
          }
          catch (SpfCommunicationException ioe)
          {
            // Errors from the write, reset or read-back all land here and get the same
            // retry-or-restore choice as a failed verification.
            Program.WriteErrorLog(ioe);
            if (MessageBoxEx.Show(Program.MainForm, DoWorkLocalization.DoWorkCommErrorWhileTransfer, Localization.GlobalError,
                                          MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
              continue;
            }

            MessageBoxEx.Show(Program.MainForm, DoWorkLocalization.DoWorkTransferFailedRestore, Localization.GlobalError,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
            logic.Recovery = true;
            return true;
          }
        } // while

        // Step 6 == clean up

        try
        {
          // Clean-up runs in the reverse order of step 3: Ia4 error state, display, Kb logout, Ia4
          // reconnect, Strg logout.
          working.SetWorkingInfo(DoWorkLocalization.DoWorkFinishTransfer);
          working.SetWorkingProgress(0);

          working.SetWorkingProgress(12);
          // Ia4
          ia4.ResetErrorState();

          working.SetWorkingProgress(24);
          working.SetWorkingProgress(36);
          // Mmi
          mmi.EnableDisplayStatus();
          working.SetWorkingProgress(48);
          inverter.Logout(SpfController.Kb);
          working.SetWorkingProgress(60);

          // Ia4
          working.SetWorkingProgress(72);
          ia4.Connect();
          working.SetWorkingProgress(84);
          inverter.Logout(SpfController.Strg);
          working.SetWorkingProgress(96);
        }
        catch (SpfCommunicationException ioe)
        {
          Program.WriteErrorLog(ioe);
          MessageBoxEx.Show(Program.MainForm, DoWorkLocalization.DoWorkCommErrorAfterValidTransfer, Localization.GlobalError,
                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
          // The new dataset is already verified at this point, so a failure during clean-up still
          // returns true and leaves Recovery unchanged.
          return true;
        }
      } // using

      // Leaving the using blocks disposes the WorkingHelper and SpfAutoOffline on every return
      // path, including the early false returns.
      return true;
    }
  }
}
