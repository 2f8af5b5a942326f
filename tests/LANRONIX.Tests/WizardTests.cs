using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LANRONIX.Device;
using LANRONIX.Device.Swr1;
using LANRONIX.UI.Panels;
using LANRONIX.Wizard;
using LANRONIX.Wizard.Steps;
using Evravan.Industrie.LightCore;
using Xunit;

namespace LANRONIX.Tests
{
    /// <summary>
    /// One test a job of the wizard, each through the steps and panels as the wizard joins them.
    /// </summary>
    public class WizardTests
    {
        static WizardLogic Connected(Func<string, string> changeDevice = null)
        {
            WizardLogic logic = Wizard.Start(changeDevice);
            logic.GotoNext();
            var step = (ConnectionStep)logic.CurrentStep;
            step.Connection = ConnectionType.Tcp;
            step.TcpHostName = "localhost";
            step.TcpBusAddress = 7;
            Assert.True(step.Validate());
            return logic;
        }

        [Fact]
        public void TypingTheAcceptanceWordAllowsNext() => Wizard.OnNewThread(() =>
        {
            WizardLogic logic = Wizard.Start();
            var step = (DisclaimerStep)logic.CurrentStep;
            TextBox box = Wizard.Field<TextBox>(step.Panel, "textBoxAccept");
            Assert.False(step.AllowNext);
            box.Text = "AKZEPTIEREN";
            Assert.True(step.AllowNext);
            box.Text = "AKZEPT";
            Assert.False(step.AllowNext);
            Assert.False(step.AllowPrevious);

            // Cancel on this page only closes the program.
            typeof(MainForm).GetMethod("ButtonCancelClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Program.MainForm, new object[] { null, EventArgs.Empty });
            Assert.Same(step, logic.CurrentStep);
        });

        [Fact]
        public void AddressesTypedOnTheDataPageAreKeptForTheNextStart() => Wizard.OnNewThread(() =>
        {
            WizardLogic logic = Connected();
            logic.GotoNext();
            var step = (DataStep)logic.CurrentStep;
            step.OnEnter();
            Assert.Equal("90411KC200417", Wizard.Field<TextBox>(step.Panel, "textBoxInverterSerialNo").Text);
            Assert.Equal("10007266", Wizard.Field<TextBox>(step.Panel, "textBoxInverterArticleNo").Text);
            Assert.Equal("Evravan Solar Electric\r\nPiko 10.1", Wizard.Field<TextBox>(step.Panel, "textBoxInverterModel").Text);
            Assert.Equal("localhost", Wizard.Field<TextBox>(step.Panel, "textBoxInverterName").Text);
            Wizard.Field<TextBox>(step.Panel, "textBoxFitterName").Text = " Elektro Muster ";
            Wizard.Field<TextBox>(step.Panel, "textBoxFitterPhone").Text = "0711 1";
            Wizard.Field<TextBox>(step.Panel, "textBoxUtilityName").Text = "Stadtwerke";
            Assert.True(step.Validate());

            var settings = ContainerProvider.Get().Resolve<Settings>();
            settings.Save();
            Settings loaded = Settings.Load();
            Assert.Equal("Elektro Muster", loaded.FitterAddress.Company);
            Assert.Equal("0711 1", loaded.FitterAddress.Phone);
            Assert.Equal("Stadtwerke", loaded.UtilityAddress.Company);
            Assert.Equal("", loaded.StationAddress.Company);
        });

        [Fact]
        public void LowVoltageWritesTheNewUpperFrequencyIntoTheAvr() => Wizard.OnNewThread(() =>
        {
            WizardLogic logic = Connected();
            logic.GotoNext();
            logic.GotoNext();
            var step = (UpdateStep)logic.CurrentStep;
            step.Grid = Grid.LowVoltage;
            Assert.Equal(UpdateSolution.L3bNewF005Ns, step.Solution);
            Assert.True(step.AllowNext);
            var shown = Wizard.Answer(DialogResult.Yes);
            Assert.True(step.Validate());

            Assert.Equal(new[] { Localization.ParameterizationStepWriteParam }, shown);
            Assert.Equal(UpdateSolution.L3bNewF005Ns, logic.Data.Solution);
            byte[] limits = Wizard.Memory(2, 0x00, 96, 64);
            Assert.Equal(Math.Round(2000000 / 47.5), BitConverter.ToUInt16(limits, 118 - 96));
            Assert.Equal(Math.Round(2000000 / (double)step.NewFrequency), BitConverter.ToUInt16(limits, 120 - 96));
            Assert.Equal(30, BitConverter.ToUInt16(limits, 100 - 96));
            Assert.Equal(limits.Skip(2).Take(62).Sum(b => b), BitConverter.ToUInt16(limits, 0));
            Assert.False(logic.Data.Ia4IsPfEnabled);

            string backup = Directory.GetFiles(Program.AppDataPath, "ENS_90411KC200417_*.dat").OrderBy(f => f).Last();
            AvrEepromX old = new Avr().LoadEepromFromFile(backup);
            Assert.Equal(50.2f, old.FrequencyUpper, 2);
        });

        [Fact]
        public void NewerIa4SoftwareEnablesPfBeforeTheLimits() => Wizard.OnNewThread(() =>
        {
            WizardLogic logic = Connected(device => device.Replace("table 7/1 11 03", "table 7/1 15 03"));
            logic.GotoNext();
            logic.GotoNext();
            var step = (UpdateStep)logic.CurrentStep;
            step.Grid = Grid.MediumVoltage;
            Assert.Equal(UpdateSolution.L6Bdew2008Ms, step.Solution);
            Wizard.Answer(DialogResult.Yes);
            Assert.True(step.Validate());

            Assert.Equal(1, Wizard.Memory(1, 0x00, 765, 1)[0]);
            Assert.Equal(Math.Round(2000000 / 51.5), BitConverter.ToUInt16(Wizard.Memory(2, 0x00, 120, 2), 0));
        });

        [Fact]
        public void TheSavedProtocolHoldsAddressesInverterAndSolution() => Wizard.OnNewThread(() =>
        {
            WizardLogic logic = Wizard.Start();
            logic.Data.SerialNo = new SerialNoNew(System.Text.Encoding.ASCII.GetBytes("90411KC200417"));
            logic.Data.ArticleNo = 0x10007266;
            logic.Data.AddressFitter = new FitterAddress { Company = "Elektro Muster", Contact = "", Address = "", Phone = "0711 1", Fax = "0711 2" };
            logic.Data.AddressUtility = new UtilityAddress { Company = "Stadtwerke", Contact = "", Address = "", Phone = "", Fax = "" };
            logic.Data.AddressStation = new StationAddress { Company = "", Contact = "", Address = "", Phone = "" };
            logic.Data.Solution = UpdateSolution.L7bNewF005MS;
            logic.Data.NewFrequency = 50.45m;
            logic.GotoLast();
            logic.GotoPrevious();
            var step = (ProtocolStep)logic.CurrentStep;

            string pdf = Path.GetTempFileName();
            typeof(ProtocolPanel).GetMethod("ExportReportPdf", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(step.Panel, new object[] { pdf });
            string text = string.Join("\n", Regex.Matches(File.ReadAllText(pdf, System.Text.Encoding.GetEncoding("ISO-8859-1")), @"\((.*)\) Tj").Cast<Match>().Select(m => m.Groups[1].Value));

            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            Assert.Contains("Elektro Muster\n\nTel.: 0711 1, Fax: 0711 2", text);
            Assert.Contains("Stadtwerke", text);
            Assert.Contains("Evravan Solar Electric - Piko 10.1\nArtikelnummer: 10007266\nSeriennummer: 90411KC200417", text);
            Assert.Contains(DateTime.Now.ToShortDateString(), text);
            Assert.Contains("Lösung L 7b MS / neue f; 0,05 Hz MS\nNeue obere Frequenzgrenze: 50,45 Hz", text);
            Assert.Contains(Localization.UpdateSolutionTextL7b, text);

            // Addresses that no settings file and no typing filled in count as empty.
            logic.Data.AddressStation = new StationAddress();
            logic.Data.AddressUtility = new UtilityAddress();
            typeof(ProtocolPanel).GetMethod("ExportReportPdf", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(step.Panel, new object[] { pdf });
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
        });

        [Fact]
        public void RestartOnTheLastPageStartsANewRunWithTheAddresses() => Wizard.OnNewThread(() =>
        {
            WizardLogic logic = Wizard.Start();
            logic.Data.AddressFitter = new FitterAddress { Company = "Elektro Muster" };
            logic.Data.Solution = UpdateSolution.L1Vde4105Ns;
            logic.Recovery = true;
            logic.GotoLast();
            var step = (LastStep)logic.CurrentStep;
            step.OnEnter();
            Assert.False(logic.Recovery);
            Assert.Equal(Localization.LastStepButtonDone, step.TitleNext);
            Wizard.Field<CheckBox>(step.Panel, "checkBoxRestart").Checked = true;
            Assert.Equal(Localization.LastStepButtonNext, step.TitleNext);
            Assert.True(step.Validate());

            Assert.IsType<DisclaimerStep>(logic.CurrentStep);
            Assert.Equal(UpdateSolution.Undefined, logic.Data.Solution);
            Assert.Equal("Elektro Muster", logic.Data.AddressFitter.Company);
        });
    }
}
