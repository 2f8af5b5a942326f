/*
 * Tests the rules the update jobs rest on, where possible without building a whole wizard.
 * UpdateStep and WizardLogic are created uninitialized through FormatterServices and wired by
 * reflection, so WizardLogic's constructor, which resolves Settings from the container, never
 * runs. Other tests parse serial and article numbers, compare AVR EEPROM images and drive AVR
 * reads and writes against an Spf whose controller drops out. The rest check address texts, enum
 * descriptions, report localization, the wizard cursor, the error log and SpfTransaction's
 * retries. UseAvr replaces the container held by ContainerProvider, so the tests that call it
 * change global state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JalleRel.IO.Spf;
using LANRONIX.Device;
using LANRONIX.Device.Swr1;
using LANRONIX.Tools;
using LANRONIX.Wizard;
using LANRONIX.Wizard.Steps;
using Xunit;

namespace LANRONIX.Tests
{
    /// <summary>
    /// The rules the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Rows mostly differ from another row in one input. Rows two and six differ only in power
        /// ID, where 3600 gives L8NoUpdateMs and 10100 gives L7bNewF005MS. Rows three and five
        /// differ in AVR presence and country version, giving L4NoUpdateNs and L3bNewF005Ns. An
        /// Undefined grid gives Undefined.
        /// </summary>
        [Theory]
        [InlineData(Grid.Undefined, true, 10100, 0x0311, 0x30, UpdateSolution.Undefined)]
        [InlineData(Grid.MediumVoltage, true, 3600, 0x0311, 0x30, UpdateSolution.L8NoUpdateMs)]
        [InlineData(Grid.LowVoltage, false, 10100, 0x0311, 0x30, UpdateSolution.L4NoUpdateNs)]
        [InlineData(Grid.MediumVoltage, false, 10100, 0x0311, 0x30, UpdateSolution.L8NoUpdateMs)]
        [InlineData(Grid.LowVoltage, true, 10100, 0x0311, 0x31, UpdateSolution.L3bNewF005Ns)]
        [InlineData(Grid.MediumVoltage, true, 10100, 0x0311, 0x30, UpdateSolution.L7bNewF005MS)]
        [InlineData(Grid.LowVoltage, true, 10100, 0x1A42, 0x30, UpdateSolution.L3bNewF005Ns)]
        [InlineData(Grid.LowVoltage, true, 5500, 0x0316, 0x30, UpdateSolution.L2CurveBdewNs)]
        [InlineData(Grid.LowVoltage, true, 5500, 0x0320, 0x30, UpdateSolution.L2CurveBdewNs)]
        [InlineData(Grid.LowVoltage, true, 6000, 0x0320, 0x31, UpdateSolution.L5InterimSolutionNs)]
        [InlineData(Grid.MediumVoltage, true, 6000, 0x0320, 0x30, UpdateSolution.L6Bdew2008Ms)]
        [InlineData(Grid.LowVoltage, true, 5000, 0x0320, 0x30, UpdateSolution.L1Vde4105Ns)]
        [InlineData(Grid.LowVoltage, true, 5000, 0x0320, 0x31, UpdateSolution.L5InterimSolutionNs)]
        [InlineData(Grid.MediumVoltage, true, 6000, 0x0342, 0x30, UpdateSolution.L6Bdew2008Ms)]
        public void SolutionFollowsGridIa4AndAvr(object grid, bool avr, int powerId, int version, int countryVersion, object expected)
        {
            // The values go into the step's WizardData only after the step exists, so the
            // assertion expects step.Solution to be derived from WizardData when it is read.
            var step = UpdateStepWith(avr, AvrCountryCode.Germany, (byte)countryVersion);
            var data = WizardData(step);
            data.Ia4PowerId = powerId;
            data.Ia4Version = (ushort)version;
            data.Grid = (Grid)grid;
            Assert.Equal((UpdateSolution)expected, step.Solution);
        }

        /// <summary>
        /// With an AVR, Germany 0x30 offers both levels, Germany 0x31 only low voltage,
        /// GermanyMediumVoltage only medium voltage, and Italy neither. Without an AVR both are
        /// offered even for Italy.
        /// </summary>
        [Theory]
        [InlineData(false, AvrCountryCode.Italy, 0x31, true, true)]
        [InlineData(true, AvrCountryCode.Germany, 0x30, true, true)]
        [InlineData(true, AvrCountryCode.Germany, 0x31, true, false)]
        [InlineData(true, AvrCountryCode.GermanyMediumVoltage, 0x31, false, true)]
        [InlineData(true, AvrCountryCode.Italy, 0x20, false, false)]
        public void VoltageLevelsOfferedFollowTheAvrCountry(bool avr, AvrCountryCode country, int version, bool low, bool medium)
        {
            var step = UpdateStepWith(avr, country, (byte)version);
            Assert.Equal(low, step.IsLowVoltageAvailable);
            Assert.Equal(medium, step.IsMediumVoltageAvailable);
        }

        /// <summary>
        /// GetUninitializedObject runs no constructor and no field initializer. Only the step's
        /// WizardLogic and the logic's _data are set, and everything else, such as the step list,
        /// stays null or zero.
        /// </summary>
        static UpdateStep UpdateStepWith(bool avr, AvrCountryCode country, byte version)
        {
            var step = (UpdateStep)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(UpdateStep));
            var logic = (WizardLogic)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(WizardLogic));
            // _data is readonly and normally set by its initializer, which did not run here.
            // Without this line Data is null and the next lines throw.
            typeof(WizardLogic).GetField("_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(logic, new WizardData());
            typeof(WizardLogicStep).GetProperty("WizardLogic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(step, logic);
            logic.Data.IsAvrAvailable = avr;
            logic.Data.AvrCountryCode = country;
            logic.Data.AvrCountryVersion = version;
            return step;
        }

        static WizardData WizardData(UpdateStep step)
        {
            return ((WizardLogic)typeof(WizardLogicStep).GetProperty("WizardLogic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(step)).Data;
        }

        /// <summary>
        /// Valid rows show trailing NULs and inner spaces being dropped, and two accepted lengths:
        /// 13 characters with letters, or 9 digits. Changed letters, a hyphen, a letter among 9
        /// digits, 10 digits or an empty input throw InvalidSerialNoException.
        /// </summary>
        [Theory]
        [InlineData("90411KC200417\0\0", "90411KC200417")]
        [InlineData("904 11KC2004 17", "90411KC200417")]
        [InlineData("123456789", "123456789")]
        [InlineData("90411ZC200417", null)]
        [InlineData("90411KM200417", null)]
        [InlineData("90411KC2004-7", null)]
        [InlineData("12345678A", null)]
        [InlineData("1234567890", null)]
        [InlineData("", null)]
        public void SerialNumbersHaveTwoForms(string raw, string expected)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(raw);
            if (expected == null)
            {
                Assert.Throws<InvalidSerialNoException>(() => new SerialNoNew(bytes));
                return;
            }
            SerialNo serialNo = new SerialNoNew(bytes);
            Assert.Equal(expected, serialNo.ToString());
            // Equality is checked through the == operator against a serial number built from the
            // clean text, so "904 11KC2004 17" equals "90411KC200417".
            Assert.True(serialNo == new SerialNoNew(Encoding.ASCII.GetBytes(expected)));
        }

        /// <summary>
        /// Each nibble must be a decimal digit. 0x1000726A fails on its lowest nibble and
        /// 0xA0007266 on its highest.
        /// </summary>
        [Theory]
        [InlineData(0x10007266u, true)]
        [InlineData(0x1000726Au, false)]
        [InlineData(0xA0007266u, false)]
        public void OldEolArticleNumbersMustBeBcd(uint articleNo, bool valid)
        {
            byte[] bytes = new byte[16];
            // Places the number at byte 9 of a 16-byte OldEolData image, in the machine's byte
            // order.
            BitConverter.GetBytes(articleNo).CopyTo(bytes, 9);
            var eol = SpfTools.ConvertByteArrayToStruct<OldEolData>(bytes);
            if (valid)
                Assert.Equal(articleNo, eol.GetArticleNo());
            else
                Assert.Throws<InvalidArticleNoException>(() => eol.GetArticleNo());
        }

        [Fact]
        public void NewFrequencyDependsOnTheGrid()
        {
            SerialNo serialNo = new SerialNoNew(Encoding.ASCII.GetBytes("90411KC200417"));
            // The same serial number must give different frequencies for the two grids. Each must
            // be a whole multiple of 0.05 and at most 51.5.
            decimal low = Const.CalculateFrequency(serialNo, Grid.LowVoltage);
            decimal medium = Const.CalculateFrequency(serialNo, Grid.MediumVoltage);
            Assert.NotEqual(low, medium);
            foreach (decimal f in new[] { low, medium })
            {
                Assert.Equal(0m, f % 0.05m);
                Assert.True(f <= 51.5m);
            }
        }

        /// <summary>
        /// A fixed 32-byte EolData image, used as it stands by the EEPROM tests that need one.
        /// </summary>
        static readonly byte[] SampleEol = { 0x02, 0x01, 0x11, 0x03, 0x01, 0x00, 0x01, 0x10, 0x00, 0x72, 0x66, 0x39, 0x30, 0x34, 0x31, 0x31,
            0x4B, 0x43, 0x32, 0x30, 0x30, 0x34, 0x31, 0x37, 0x00, 0x00, 0x00, 0x00, 0x00, 0xA0, 0x05, 0x55 };

        [Fact]
        public void ParameterComparisonSkipsTheChecksumButNotTheCalibration()
        {
            var eol = SpfTools.ConvertByteArrayToStruct<EolData>(SampleEol);
            // Each factory builds a new image from the given bytes. AvrEeprom402 also takes the
            // EolData, so one loop checks both classes.
            var images = new Func<byte[], AvrEepromX>[] { b => new AvrEeprom4(b), b => new AvrEeprom402(b, eol) };
            foreach (var image in images)
            {
                byte[] bytes = new byte[512];
                // All three arrays share this byte. Only the one byte set afterwards differs
                // between the two images being compared.
                bytes[0x62] = 0x14;
                byte[] otherChecksum = (byte[])bytes.Clone();
                otherChecksum[0x60] = 0x77;
                // A difference at 0x60 alone must still compare equal. A difference at 0x64 must
                // not.
                Assert.True(image(bytes).Equals(image(otherChecksum)));
                byte[] otherParameter = (byte[])bytes.Clone();
                otherParameter[0x64] = 0x1E;
                Assert.False(image(bytes).Equals(image(otherParameter)));
            }
            // The calibration difference at 0x34 is checked only for AvrEeprom4. Two images that
            // differ there must be unequal.
            byte[] otherCalibration = new byte[512];
            otherCalibration[0x34] = 0x01;
            Assert.False(new AvrEeprom4(new byte[512]).Equals(new AvrEeprom4(otherCalibration)));
        }

        /// <summary>
        /// An AVR that keeps no write and answers every read with zeros, and whose controller is
        /// lost (not online) whenever Lost says so for the number of the write, 0 for a read.
        /// </summary>
        class LosingSpf : Spf
        {
            /// <summary>
            /// Gets the running write count, starting at 1, for a write and 0 for a read. Returning
            /// true makes that call throw ComPortNotOnline.
            /// </summary>
            public Func<int, bool> Lost;
            int _writes;

            public override void TransmitMessage(SpfMsg inMsg, out SpfMsg outMsg)
            {
                // The lowest bit of the command marks a write. Only writes advance the counter, so
                // n == 5 means the fifth write.
                bool write = (inMsg.Command & 1) == 1;
                if (Lost(write ? ++_writes : 0))
                    throw new SpfDllException(SpfResultCode.ComPortNotOnline, "not online");
                // A write gets an SpfMsg built from 0. A read gets one built from the low six bits
                // of the request's last byte plus one, for example 0x45 gives 6.
                outMsg = new SpfMsg(write ? (byte)0 : (byte)((inMsg[(byte)(inMsg.Length - 1)] & 0x3F) + 1));
            }
        }

        /// <summary>
        /// Builds a new container each call, so every case gets a new LosingSpf whose write count
        /// starts at zero. Spf and Avr are registered as instances, Inverter and AvrEepromHelper as
        /// types.
        /// </summary>
        static void UseAvr(Func<int, bool> lost)
        {
            var builder = new LightCore.ContainerBuilder();
            builder.DefaultControlledBy<LightCore.Lifecycle.SingletonLifecycle>();
            builder.Register<Spf>(new LosingSpf { Lost = lost });
            builder.Register<Inverter>();
            builder.Register<Avr>(new Avr());
            builder.Register<AvrEepromHelper>();
            Evravan.Industrie.LightCore.ContainerProvider.Set(builder.Build());
        }

        [Fact]
        public void AvrReadsAndWritesFailWhenTheControllerStaysLost()
        {
            var helper = new AvrEepromHelper();
            var reads = new Func<AvrEepromX>[] { helper.ReadEeprom3, helper.ReadEeprom4, helper.ReadEeprom402, helper.ReadEeprom408, helper.ReadEeprom414 };
            foreach (var read in reads)
            {
                // The controller is lost on every call, so each of the five read variants must end
                // in SpfCommunicationException rather than in another exception or a result.
                UseAvr(n => true);
                Assert.Throws<SpfCommunicationException>(() => read());
            }

            // The reload enable word and the lifetime are the only bytes that do not read back.
            byte[] bytes = new byte[512];
            for (int i = 0x42; i < 0x46; i++)
                bytes[i] = 0x42;
            var eol = SpfTools.ConvertByteArrayToStruct<EolData>(SampleEol);
            var writes = new Action[] { () => new AvrEeprom3(bytes).WriteEepromAfterReset(), () => new AvrEeprom3(bytes).WriteParameter(),
                () => new AvrEeprom4(bytes).WriteParameter(), () => new AvrEeprom402(bytes, eol).WriteParameter(),
                () => new AvrEeprom408(bytes, eol).WriteParameter(), () => new AvrEeprom414(bytes, eol).WriteParameter() };
            foreach (var write in writes)
            {
                // Lost on every try, or only on the fifth, with mismatches before and after it.
                foreach (Func<int, bool> lost in new Func<int, bool>[] { n => true, n => n == 5 })
                {
                    // A new container for each combination, so the fifth write is counted from the
                    // start of that write alone.
                    UseAvr(lost);
                    Assert.Throws<SpfCommunicationException>(write);
                }
            }
        }

        [Fact]
        public void AddressTextsShowPhoneAndFaxAsGiven()
        {
            // Phone and fax get their labels only when not empty, joined by a comma when both are
            // present. Line counts differ by type: six for a full utility address, three for a
            // fitter address, four for a station address. An empty phone and fax leave an empty
            // last line, as in "Elektro\n\n".
            Assert.Equal("Netz\nHerr A\nWeg 1\n\n\nTel.: 1, Fax: 2", new UtilityAddress { Company = "Netz", Contact = "Herr A", Address = "Weg 1", Phone = "1", Fax = "2" }.ToString());
            Assert.Equal("Netz\n\n\nFax: 2", new UtilityAddress { Company = "Netz", Contact = "", Address = "", Phone = "", Fax = "2" }.ToString());
            Assert.Equal("Elektro\n\nTel.: 1", new FitterAddress { Company = "Elektro", Contact = "", Address = "", Phone = "1", Fax = "" }.ToString());
            Assert.Equal("Elektro\n\n", new FitterAddress { Company = "Elektro", Contact = "", Address = "", Phone = "", Fax = "" }.ToString());
            Assert.Equal("Anlage\nWeg 2\n\nTel.: 3", new StationAddress { Company = "Anlage", Contact = "", Address = "Weg 2", Phone = "3" }.ToString());
        }

        [Fact]
        public void SolutionsConvertToTheirDescriptionAndBack()
        {
            // ConvertFromString accepts either the description text or the enum name. Text that is
            // neither throws ArgumentException.
            var converter = new DescriptionEnumConverter(typeof(UpdateSolution));
            Assert.Equal("L 7b MS / neue f; 0,05 Hz MS", converter.ConvertToString(UpdateSolution.L7bNewF005MS));
            Assert.Equal(UpdateSolution.L3bNewF005Ns, converter.ConvertFromString("L 3b NS / neue f; 0,05 Hz NS"));
            Assert.Equal(UpdateSolution.L8NoUpdateMs, converter.ConvertFromString("L8NoUpdateMs"));
            Assert.Throws<ArgumentException>(() => converter.ConvertFromString("L 9"));
        }

        [Fact]
        public void ReportCaptionsAreLocalizedAndExpressionsKept()
        {
            string report = ReportLocalization.GetLocalizedReport("LANRONIX.UpdateReport.rdlc", "LANRONIX.UpdateReportLocalization").ReadToEnd();
            // Captions come out in German, while field expressions such as
            // =Fields!UtilityAddress.Value pass through unchanged.
            Assert.Contains(">Protokoll der Nachrüstung (50,2-Hz-Problem)</Value>", report);
            Assert.Contains(">=Fields!UtilityAddress.Value</Value>", report);
            // A resource name that names no report definition gives null rather than throwing.
            Assert.Null(ReportLocalization.GetLocalizedReport("LANRONIX.Localization.resources", "LANRONIX.UpdateReportLocalization"));
        }

        [Fact]
        public void WizardCursorMovesOverTheSixSteps()
        {
            var logic = (WizardLogic)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(WizardLogic));
            // Six null entries are enough because the test never reads CurrentStep. The cursor
            // must be set to 1 by reflection, since its initializer did not run.
            typeof(WizardLogic).GetField("_steps", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(logic, Enumerable.Repeat<WizardLogicStep>(null, 6).ToList());
            typeof(WizardLogic).GetField("_currentStepNumber", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(logic, 1);
            var cursor = typeof(WizardLogic).GetField("_currentStepNumber", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Steps 1 to 6: five calls succeed and a sixth returns false and stays at 6. Two steps
            // back reach 4, and GotoLast jumps to 6 again.
            for (int i = 2; i <= 6; i++)
            {
                Assert.True(logic.GotoNext());
                Assert.Equal(i, cursor.GetValue(logic));
            }
            Assert.False(logic.GotoNext());
            Assert.Equal(6, cursor.GetValue(logic));
            logic.GotoPrevious();
            logic.GotoPrevious();
            Assert.Equal(4, cursor.GetValue(logic));
            logic.GotoLast();
            Assert.Equal(6, cursor.GetValue(logic));
        }

        [Fact]
        public void ErrorLogWritesTheCausesFirst()
        {
            // A new folder under the temp path, so Single finds exactly the one log file this call
            // writes.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var dll = new SpfDllException(SpfResultCode.NoAnswer, "dll C");
            var error = new Exception("outer A", new SpfCommunicationException("comm B", dll));
            Program.WriteErrorLog(error, folder);

            string[] lines = File.ReadAllLines(Directory.GetFiles(folder).Single()).Where(l => l.StartsWith("[")).ToArray();
            // Causes come first and the outermost message last, with the innermost message
            // expected twice. The Substring strips everything up to the closing bracket and the
            // character after it.
            Assert.Equal(new[] { "dll C", "dll C", "comm B", "outer A" }, lines.Select(l => l.Substring(l.IndexOf(']') + 2)));
            Assert.Contains("JalleRel.IO.Spf.SpfCommunicationException: comm B", File.ReadAllText(Directory.GetFiles(folder).Single()));
        }

        [Fact]
        public void TransactionRetriesWhatCanBeRecovered()
        {
            var calls = new List<string>();
            // Arguments as used here: no object, a count of 3, then callbacks for select, no
            // answer, not online and login, each recording its call.
            var transaction = new SpfTransaction(null, 3, c => calls.Add("select " + c), () => calls.Add("no answer"), c => calls.Add("not online " + c), c => calls.Add("login " + c));

            var codes = new Queue<SpfResultCode>(new[] { SpfResultCode.SpfLoginRequired, SpfResultCode.ComPortNotOnline });
            Assert.Equal(42, transaction.WithRetry(SpfController.Ens, () =>
            {
                if (codes.Count > 0)
                    throw new SpfDllException(codes.Dequeue(), "");
                return 42;
            }));
            // Each try begins with select, and each recoverable code runs its handler before the
            // next try. A login is required on the first try, the port is not online on the
            // second, and the third returns 42.
            Assert.Equal(new[] { "select Ens", "login Ens", "select Ens", "not online Ens", "select Ens" }, calls);

            calls.Clear();
            var failed = Assert.Throws<SpfCommunicationException>(() => transaction.WithRetry(SpfController.Kb, () => { throw new SpfDllException(SpfResultCode.NoAnswer, ""); }));
            // NoAnswer every time: three exceptions are collected and the no-answer handler runs
            // three times, matching the count given to the constructor, before
            // SpfCommunicationException is thrown.
            Assert.Equal(3, failed.SpfDllExceptions.Count());
            Assert.Equal(3, calls.Count(c => c == "no answer"));

            int tries = 0;
            var stopped = Assert.Throws<SpfCommunicationException>(() => transaction.WithRetry(SpfController.Strg, () => { tries++; throw new SpfDllException(SpfResultCode.SpfInvalidRequest, ""); }));
            // SpfInvalidRequest is not retried. One try, and its exception is the only one
            // collected.
            Assert.Equal(1, tries);
            Assert.Equal(SpfResultCode.SpfInvalidRequest, stopped.SpfDllExceptions.Single().ResultCode);
        }
    }
}
