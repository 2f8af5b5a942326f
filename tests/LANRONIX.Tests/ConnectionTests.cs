/*
 * Checks ConnectionStep.Validate on a wizard started through the Wizard test helper, which can
 * alter the simulated device's description. Connect moves from the disclaimer to the connection
 * step and fills in TCP settings. Each test then checks what Validate returns and leaves in
 * WizardData, or which messages the helper recorded as shown. One test reads the full identity and
 * AVR state and then validates again over a serial port. The other two expect false, with a
 * communication error or with a refusal of a non-German country code.
 */
using System.Windows.Forms;
using LANRONIX.Device;
using LANRONIX.Device.Swr1;
using LANRONIX.Wizard;
using LANRONIX.Wizard.Steps;
using Xunit;

namespace LANRONIX.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Calls GotoNext once, so it assumes the cursor is still at step 1. The cast holds because
        /// ConnectionStep is second in WizardLogic's list. GotoNext checks nothing, so the
        /// disclaimer never has to be accepted.
        /// </summary>
        static ConnectionStep Connect(WizardLogic logic, string host, byte busAddress)
        {
            logic.GotoNext();
            var step = (ConnectionStep)logic.CurrentStep;
            step.Connection = ConnectionType.Tcp;
            step.TcpHostName = host;
            step.TcpBusAddress = busAddress;
            return step;
        }

        [Fact]
        public void ValidateReadsTheInverter() => Wizard.OnNewThread(() =>
        {
            WizardLogic logic = Wizard.Start();
            Assert.True(Connect(logic, "localhost", 7).Validate());

            WizardData data = logic.Data;
            Assert.Equal("90411KC200417", data.SerialNo.ToString());
            Assert.Equal(0x10007266u, data.ArticleNo);
            Assert.Equal(0x0311, data.Ia4Version);
            Assert.Equal(10100, data.Ia4PowerId);
            Assert.False(data.Ia4IsPfEnabled);
            Assert.True(data.IsAvrAvailable);
            Assert.Equal(AvrCountryCode.Germany, data.AvrCountryCode);
            Assert.Equal(0x30, data.AvrCountryVersion);
            Assert.Equal(AvrMemoryLayout.Layout6, data.AvrMemLayout);
            Assert.IsType<AvrEeprom414>(data.AvrEepromCurrent);
            Assert.True(data.AvrEepromCurrent.CheckEeprom());
            Assert.NotSame(data.AvrEepromCurrent, data.AvrEepromOld);
            Assert.Equal(50.2f, data.AvrEepromCurrent.FrequencyUpper, 2);
            Assert.Equal("localhost", data.InverterName);

            var step = (ConnectionStep)logic.CurrentStep;
            step.Connection = ConnectionType.Serial;
            step.SerialPort = 3;
            step.SerialBusAddress = 7;
            Assert.True(step.Validate());
            // A second successful Validate rewrites InverterName: the host name for TCP, "COM"
            // plus the port number for serial, for example port 3 gives COM3.
            Assert.Equal("COM3", data.InverterName);
        });

        [Fact]
        public void ValidateKeepsTheUserOnThePageWhenNothingAnswers() => Wizard.OnNewThread(() =>
        {
            WizardLogic logic = Wizard.Start();
            var shown = Wizard.Answer(DialogResult.OK);
            // Bus address 8 gets no answer, so Validate fails at this address.
            ConnectionStep step = Connect(logic, "localhost", 8);
            Assert.False(step.Validate());
            step.TcpHostName = "";
            step.TcpBusAddress = 7;
            Assert.False(step.Validate());
            // One GlobalCommunicationError for each failed Validate. An empty host name with the
            // working bus address 7 fails the same way as the silent address.
            Assert.Equal(new[] { Localization.GlobalCommunicationError, Localization.GlobalCommunicationError }, shown);
        });

        [Fact]
        public void ValidateRefusesAForeignInverter() => Wizard.OnNewThread(() =>
        {
            // The AVR's country code (EEPROM byte 0x63) set to Italy.
            WizardLogic logic = Wizard.Start(device => device.Replace("memory 0x00 0x0060 69 05 30 00", "memory 0x00 0x0060 69 05 30 02"));
            var shown = Wizard.Answer(DialogResult.OK);
            Assert.False(Connect(logic, "localhost", 255).Validate());
            Assert.Equal(new[] { Localization.ConnectionStepOnlyGermanDevices }, shown);
        });
    }
}
