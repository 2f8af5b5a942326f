/*
 * Connection step: the page's values live in the Settings fields of the same names. Validate opens
 * the chosen link and reads the inverter's identity, its IA4 data and, where there is an AVR, its
 * country settings and EEPROM into the wizard data. A failure is shown and keeps the user on the
 * page.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using JalleRel.IO.Spf;
using LANRONIX.Device;
using LANRONIX.Device.Swr1;
using LANRONIX.Tools;
using LANRONIX.UI.Panels;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Wizard.Steps
{
    internal class ConnectionStep : WizardLogicStep
    {
        private readonly Settings _settings;

        public ConnectionStep(WizardLogic logic)
            : base(logic)
        {
            // Settings is resolved once here, and every property below reads and writes its field
            // directly, with no checks, so a value the page sets is kept even if Validate later
            // fails.
            _settings = ContainerProvider.Get().Resolve<Settings>();
            Panel = new ConnectionPanel(this);
            AllowPrevious = true;
            AllowNext = true;
            AllowCancel = true;
        }

        public string TcpHostName
        {
            get { return _settings.TcpHostName; }
            set { _settings.TcpHostName = value; }
        }

        public byte TcpBusAddress
        {
            get { return _settings.TcpBusAddress; }
            set { _settings.TcpBusAddress = value; }
        }

        public byte SerialPort
        {
            get { return _settings.SerialPort; }
            set { _settings.SerialPort = value; }
        }

        public byte SerialBusAddress
        {
            get { return _settings.SerialBusAddress; }
            set { _settings.SerialBusAddress = value; }
        }

        public ConnectionType Connection
        {
            get { return _settings.Connection; }
            set { _settings.Connection = value; }
        }

        public override bool Validate()
        {
            WizardData data = WizardLogic.Data;
            string error;
            try
            {
                // The using block disposes the helper even when a read throws, so the progress
                // display ends before the error message is shown.
                using (var helper = new WorkingHelper())
                {
                    helper.SetWorkingInfo(Localization.ConnectionStepReadProductData);
                    helper.SetWorkingProgress(0);

                    // Open turns an SpfDllException from port setup into
                    // SpfCommunicationException, which the last catch maps to the communication
                    // error. It then reads the MMI hardware features to set IsCentralInverter, so
                    // it must run before the Ia4 and Avr reads.
                    var inverter = ContainerProvider.Get().Resolve<Inverter>();
                    if (Connection == ConnectionType.Tcp)
                    {
                        inverter.OpenTcp(TcpHostName, TcpBusAddress);
                        // With TCP, the name is the host text as entered, including any port
                        // written into it, such as "localhost:2222".
                        data.InverterName = TcpHostName;
                    }
                    else
                    {
                        inverter.OpenSerial(SerialPort, SerialBusAddress);
                        // The serial name is built from the port number: port 3 gives "COM3".
                        data.InverterName = "COM" + SerialPort.ToString(CultureInfo.InvariantCulture);
                    }

                    var ia4 = ContainerProvider.Get().Resolve<Ia4>();
                    // The first four catches below turn a bad serial number, a bad article number,
                    // an unsupported firmware and a lost link into their own messages.
                    data.SerialNo = ia4.ReadSerialNo();
                    data.ArticleNo = ia4.ReadArticleNo();
                    data.Ia4Version = ia4.ReadSoftwareVersion();
                    data.Ia4PowerId = ia4.ReadPowerId();
                    data.Ia4EvuFunctionFlags = ia4.ReadEvuFunctionFlags();
                    data.Ia4IsPfEnabled = ia4.IsPfEnabled();
                    helper.SetWorkingProgress(50);

                    // Avr.ReadEolData passes no error on, so an inverter without an AVR answers
                    // with an empty EOL record.
                    var avr = ContainerProvider.Get().Resolve<Avr>();
                    data.IsAvrAvailable = avr.ReadEolData().Ok != 0;
                    if (data.IsAvrAvailable)
                    {
                        data.AvrCountryCode = avr.ReadCountryCode();
                        data.AvrCountryVersion = avr.ReadCountryVersion();
                        data.AvrMemLayout = avr.ReadMemLayout();
                        data.AvrFunctionFlags = avr.ReadFunctionFlags();
                        data.AvrEepromCurrent = avr.ReadEeprom();
                        // For AvrEeprom4, Clone copies the struct by value and keeps the read
                        // time. AvrEepromOld therefore stays the image as read, while later setter
                        // calls change only AvrEepromCurrent.
                        data.AvrEepromOld = (AvrEepromX)data.AvrEepromCurrent.Clone();
                    }
                    helper.SetWorkingProgress(100);
                }

                // Without an AVR there is no country code to check, so the step passes.
                if (!data.IsAvrAvailable)
                    return true;
                // Only Germany and GermanyMediumVoltage pass. Unknown gets its own message, and
                // any other country, for example one read as Austria, gets the German-only
                // message.
                if (data.AvrCountryCode == AvrCountryCode.Unknown)
                    error = Localization.ConnectionStepUnknownCountry;
                else if (data.AvrCountryCode != AvrCountryCode.Germany && data.AvrCountryCode != AvrCountryCode.GermanyMediumVoltage)
                    error = Localization.ConnectionStepOnlyGermanDevices;
                else
                    return true;
            }
            catch (InvalidSerialNoException ex)
            {
                // Each catch logs the exception and only picks the message. Exception types not
                // listed here leave Validate without the message box.
                Program.WriteErrorLog(ex);
                error = Localization.ConnectionStepInvalidSerialNo;
            }
            catch (InvalidArticleNoException ex)
            {
                Program.WriteErrorLog(ex);
                error = Localization.ConnectionStepInvalidArticleNo;
            }
            catch (NotSupportedException ex)
            {
                Program.WriteErrorLog(ex);
                error = Localization.ConnectionStepIncompatibleFirmware;
            }
            catch (SpfCommunicationException ex)
            {
                Program.WriteErrorLog(ex);
                error = Localization.GlobalCommunicationError;
            }

            // This line is reached after a caught exception or a failed country check. Each of
            // those paths assigns error, and the false return keeps the wizard on this page.
            MessageBoxEx.Show(Program.MainForm, error, Localization.GlobalError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    }
}
