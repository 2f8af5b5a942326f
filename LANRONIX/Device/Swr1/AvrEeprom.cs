/*
 * Holds one AVR EEPROM image as a 512-byte packed struct, together with the time it was read, and
 * exposes its end-of-line, system and parameter fields. Images come in through FromByteArray or
 * Load and go out through ToByteArray or Save. The byte array follows the struct in Pack=1 field
 * order, and the checksum, the comparison methods and the validity check all index fixed offsets
 * in it. Each Set method writes one parameter and then recomputes ParamChecksum over bytes 98–223.
 * Files hold the whole object through BinaryFormatter, including the read time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using JalleRel.IO.Spf;
using System.Globalization;

namespace LANRONIX.Device.Swr1
{
#pragma warning disable 0414, 0169
    /// <summary>
    /// Marked serializable so BinaryFormatter can write both the image and its read time to a file.
    /// </summary>
    [Serializable]
    internal class AvrEeprom : ICloneable
    {
        /// <summary>
        /// Pack=1 removes all padding, so field order alone fixes each byte offset. With this
        /// layout the EOL fields cover 32–45, SysCheckByte and SysReloadEnable 64–67, SysCaps
        /// 78–79, ParamChecksum 96–97, the rest of the parameter block 98–223 and the error words
        /// 224–511. Reordering or resizing any field shifts the offsets that CalculateChecksum,
        /// Equals and EqualsEol rely on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
        private struct InternalEeprom
        {
            // Produktdaten
            private readonly UInt64 prod00;             // reserved
            private readonly UInt64 prod01;             // reserved -> HW-BG, 64->BG-Nr.
            private readonly UInt64 prod02;             // BG-Nr.
            private readonly UInt64 prod03;             // BG-Nr., Dummies
            public UInt16 EolHwIndex;
            public UInt16 EolSwIndex;
            public Byte EolSerialYear;                  // BCD
            /// <summary>
            /// GetSerialNo uses the low and high bytes separately, while CheckEeprom and Save use
            /// only the low 12 bits.
            /// </summary>
            public UInt16 EolSerialDayTour;             // BCD
            public UInt16 EolSerialNo;                  // BCD
            /// <summary>
            /// CheckEeprom only requires every hex digit to be 0–9; it checks no range.
            /// </summary>
            public UInt32 EolArticleNo;                 // BCD

            /// <summary>
            /// CheckEeprom accepts the image only when this byte equals 0x55.
            /// </summary>
            public Byte EolOk;                          // OK-flag
            private readonly UInt16 eol00;              // EOL-Letztes Reserve
            private readonly UInt64 cal00;              // CAL-reserve
            private readonly UInt64 cal01;              // CAL-reserve

            public UInt16 SysCheckByte;
            public UInt16 SysReloadEnable;              // SW-Master -> 0x4242-Enable, !0x4242-Disable
            public UInt32 SysLifetime;
            public UInt32 SysWorktime;
            private readonly UInt16 SysWorkflow;
            public UInt16 SysCaps;                      // all sw-based caps
            private readonly UInt64 sys00;              // sys-reserve
            private readonly UInt64 sys01;              // sys-reserve

            /// <summary>
            /// Byte sum of offsets 98–223, which is every parameter byte after this field.
            /// </summary>
            public UInt16 ParamChecksum;                // checksum
            public UInt16 ParamVersion;

            private readonly UInt64 ParamParameter00;
            private readonly UInt64 ParamParameter01;
            private readonly UInt64 ParamParameter02;
            private readonly UInt16 ParamParameter03;

            public Byte ParamVoltageLower;
            public UInt16 ParamVoltageUpper;
            public UInt16 ParamVoltageAverage;
            /// <summary>
            /// Periods are counted so that 2,000,000 counts make one second. The longest period
            /// gives the lowest frequency and the shortest period gives the highest.
            /// </summary>
            public UInt16 ParamPeriodicTimeMax;
            public UInt16 ParamPeriodicTimeMin;

            private readonly UInt64 ParamParameter10;
            private readonly UInt64 ParamParameter11;
            private readonly UInt64 ParamParameter12;
            private readonly UInt64 ParamParameter13;
            private readonly UInt64 ParamParameter14;
            private readonly UInt64 ParamParameter15;
            private readonly UInt64 ParamParameter16;
            private readonly UInt64 ParamParameter17;
            private readonly UInt64 ParamParameter18;
            private readonly UInt64 ParamParameter19;
            private readonly UInt64 ParamParameter1A;
            private readonly Byte ParamParameter1B;     // calibration frequency factor
            // Fehlerstacks (erste und letzte 2 Felder, Rest zur freien Verfügung)
            // err00 - Software-Error-Stack
            // err01 - Hardware-Error-Stack
            // err03 - Fehleraufzählung für BOD-Resets
            private readonly UInt64 err00;              // Lebeszeit Übernahme
            private readonly UInt64 err01;              // Lebeszeit Übernahme
            private readonly UInt64 err02;
            private readonly UInt64 err03;
            private readonly UInt64 err04;
            private readonly UInt64 err05;
            private readonly UInt64 err06;
            private readonly UInt64 err07;
            private readonly UInt64 err08;
            private readonly UInt64 err09;
            private readonly UInt64 err0A;
            private readonly UInt64 err0B;
            private readonly UInt64 err0C;
            private readonly UInt64 err0D;
            private readonly UInt64 err0E;
            private readonly UInt64 err0F;
            private readonly UInt64 err10;
            private readonly UInt64 err11;
            private readonly UInt64 err12;
            private readonly UInt64 err13;
            private readonly UInt64 err14;
            private readonly UInt64 err15;
            private readonly UInt64 err16;
            private readonly UInt64 err17;
            private readonly UInt64 err18;
            private readonly UInt64 err19;
            private readonly UInt64 err1A;
            private readonly UInt64 err1B;
            private readonly UInt64 err1C;
            private readonly UInt64 err1D;
            private readonly UInt64 err1E;
            private readonly UInt64 err1F;
            private readonly UInt64 err20;
            private readonly UInt64 err21;
            private readonly UInt64 err22;
            private readonly UInt64 err23;
        }
#pragma warning restore
        /// <summary>
        /// Limits Load to this class and its image struct. Only the full type name is matched and
        /// the assembly name is ignored. Any other type name in the stream raises
        /// SerializationException, which aborts deserialization.
        /// </summary>
        private sealed class EepromBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(AvrEeprom).FullName)
                    return typeof(AvrEeprom);
                if (typeName == typeof(InternalEeprom).FullName)
                    return typeof(InternalEeprom);
                throw new SerializationException("Unexpected type in eeprom file: " + typeName);
            }
        }

        /// <summary>
        /// Because this is a struct, assigning it copies every field, so Clone gets an independent
        /// image.
        /// </summary>
        private InternalEeprom eeprom;
        private DateTime eepromReadTime;

        /// <summary>
        /// This constructor and the single-argument one record the local current time as the read
        /// time.
        /// </summary>
        AvrEeprom()
        {
            eeprom = new InternalEeprom();
            eepromReadTime = DateTime.Now;
        }

        AvrEeprom(InternalEeprom eeprom)
        {
            this.eeprom = eeprom;
            this.eepromReadTime = DateTime.Now;
        }

        /// <summary>
        /// Keeps the given read time, which lets Clone preserve it.
        /// </summary>
        AvrEeprom(InternalEeprom eeprom, DateTime readTime)
        {
            this.eeprom = eeprom;
            this.eepromReadTime = readTime;
        }

        public DateTime EepromReadTime
        {
            get { return eepromReadTime; }
        }

        public object Clone()
        {
            return new AvrEeprom(eeprom, eepromReadTime);
        }

        #region Eol
        /// <summary>
        /// The EOL fields lie outside the checksummed range, so writing them never affects
        /// ParamChecksum.
        /// </summary>
        public UInt16 EolHwIndex { get { return eeprom.EolHwIndex; } set { eeprom.EolHwIndex = value; } }
        public UInt16 EolSwIndex { get { return eeprom.EolSwIndex; } set { eeprom.EolSwIndex = value; } }
        public Byte EolSerialYear { get { return eeprom.EolSerialYear; } set { eeprom.EolSerialYear = value; } }
        public UInt16 EolSerialDayTour { get { return eeprom.EolSerialDayTour; } set { eeprom.EolSerialDayTour = value; } }
        public UInt16 EolSerialNo { get { return eeprom.EolSerialNo; } set { eeprom.EolSerialNo = value; } }
        public UInt32 EolArticleNo { get { return eeprom.EolArticleNo; } set { eeprom.EolArticleNo = value; } }
        public Byte EolOk { get { return eeprom.EolOk; } set { eeprom.EolOk = value; } }
        #endregion Eol

        #region Sys
        public UInt16 SysCheckByte { get { return eeprom.SysCheckByte; } set { eeprom.SysCheckByte = value; } }
        public UInt16 SysReloadEnable { get { return eeprom.SysReloadEnable; } set { eeprom.SysReloadEnable = value; } }
        public UInt32 SysLifetime { get { return eeprom.SysLifetime; } set { eeprom.SysLifetime = value; } }
        public UInt32 SysWorktime { get { return eeprom.SysWorktime; } set { eeprom.SysWorktime = value; } }
        public UInt16 SysCaps { get { return eeprom.SysCaps; } set { eeprom.SysCaps = value; } }
        #endregion Sys

        #region Param
        /// <summary>
        /// These setters write the raw field only. Unlike the Set methods below, they leave
        /// ParamChecksum untouched, so a change made here leaves the stored checksum stale until a
        /// Set method runs.
        /// </summary>
        public UInt16 ParamChecksum { get { return eeprom.ParamChecksum; } set { eeprom.ParamChecksum = value; } }
        public UInt16 ParamVersion { get { return eeprom.ParamVersion; } set { eeprom.ParamVersion = value; } }
        public Byte ParamVoltageLower { get { return eeprom.ParamVoltageLower; } set { eeprom.ParamVoltageLower = value; } }
        public UInt16 ParamVoltageUpper { get { return eeprom.ParamVoltageUpper; } set { eeprom.ParamVoltageUpper = value; } }
        public UInt16 ParamVoltageAverage { get { return eeprom.ParamVoltageAverage; } set { eeprom.ParamVoltageAverage = value; } }
        public UInt16 ParamPeriodicTimeMax { get { return eeprom.ParamPeriodicTimeMax; } set { eeprom.ParamPeriodicTimeMax = value; } }
        public UInt16 ParamPeriodicTimeMin { get { return eeprom.ParamPeriodicTimeMin; } set { eeprom.ParamPeriodicTimeMin = value; } }
        #endregion Param

        #region Get methods (strongly types objects)
        // calculate from eeprom values
        public SerialNo GetSerialNo()
        {
            // Splits each 16-bit field into low byte then high byte. For example, EolSerialDayTour
            // 0x0123 yields 0x23 then 0x01, so the array reads year, day low, day high, number
            // low, number high.
            return new SerialNoOld(new[] 
            { 
                eeprom.EolSerialYear, 
                (Byte)(eeprom.EolSerialDayTour & 0xff),
                (Byte)(eeprom.EolSerialDayTour >> 8 & 0xff),
                (Byte)(eeprom.EolSerialNo & 0xff),
                (Byte)(eeprom.EolSerialNo >> 8 & 0xff),
            });
        }

        public UInt32 GetArticleNo()
        {
            return eeprom.EolArticleNo;
        }

        public Byte GetVoltageLower()
        {
            return eeprom.ParamVoltageLower;
        }

        public UInt16 GetVoltageUpper()
        {
            return eeprom.ParamVoltageUpper;
        }

        public UInt16 GetVoltageAverage()
        {
            return eeprom.ParamVoltageAverage;
        }

        /// <summary>
        /// Frequency is 2,000,000 divided by the longest period. For example, 40000 gives 50. A
        /// stored zero yields NaN instead of a division by zero.
        /// </summary>
        public float GetFrequencyLower()
        {
            float value = float.NaN;

            if (eeprom.ParamPeriodicTimeMax > 0)
                value = 1 / ((float)eeprom.ParamPeriodicTimeMax / 2000000);

            return value;
        }

        /// <summary>
        /// Same conversion applied to the shortest period, so it yields the highest frequency. For
        /// example, 20000 gives 100.
        /// </summary>
        public float GetFrequencyUpper()
        {
            float value = float.NaN;

            if (eeprom.ParamPeriodicTimeMin > 0)
                value = 1 / ((float)eeprom.ParamPeriodicTimeMin / 2000000);

            return value;
        }
        #endregion Get methods

        #region Set methods (setting Eeprom value by strongly typed values)
        /// <summary>
        /// The cast keeps only the low 8 bits, so 300 is stored as 44. The checksum is then
        /// refreshed.
        /// </summary>
        public void SetVoltageLower(Int32 value)
        {
            eeprom.ParamVoltageLower = (Byte)value;
            UpdateChecksum();
        }

        /// <summary>
        /// Keeps the low 16 bits of value, then refreshes the checksum.
        /// </summary>
        public void SetVoltageUpper(Int32 value)
        {
            eeprom.ParamVoltageUpper = (UInt16)value;
            UpdateChecksum();
        }

        public void SetVoltageAverage(Int32 value)
        {
            eeprom.ParamVoltageAverage = (UInt16)value;
            UpdateChecksum();
        }

        public void SetFrequencyLower(float value)
        {
            // Inverse of GetFrequencyLower: 50 becomes 40000 counts. Only frequencies above about
            // 30.52 produce a count that fits in UInt16.
            UInt16 tmp = (UInt16)(Math.Round((2000000 / value), 0));
            eeprom.ParamPeriodicTimeMax = tmp;
            UpdateChecksum();
        }

        public void SetFrequencyUpper(float value)
        {
            // For example, 100 becomes 20000 counts, stored as the shortest period.
            UInt16 tmp = (UInt16)(Math.Round((2000000 / value), 0));
            eeprom.ParamPeriodicTimeMin = tmp;
            UpdateChecksum();
        }
        #endregion Set methods

        /// <summary>
        /// Reads the serial fields as BCD by printing each value in hex and parsing those digits as
        /// decimal. Any digit A–F throws FormatException, which makes the result false. For
        /// example, EolSerialYear 0x23 reads as 23 and passes, while 0x2A fails.
        /// </summary>
        public bool CheckEeprom()
        {
            try
            {
                Int32 tmp;

                tmp = int.Parse(eeprom.EolSerialYear.ToString("X", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                if (tmp < 5 || tmp > 99)
                    return false;
                // The mask drops the top nibble, so 0x1123 is read as day 123. Allowed range is
                // 1–366.
                tmp = int.Parse((eeprom.EolSerialDayTour & 0xfff).ToString("X", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                if (tmp < 1 || tmp > 366)
                    return false;
                tmp = int.Parse(eeprom.EolSerialNo.ToString("X", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                if (tmp < 1 || tmp > 9999)
                    return false;
                // Parsed only to reject non-decimal digits; the resulting value is not checked.
                tmp = int.Parse(eeprom.EolArticleNo.ToString("X", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                if (eeprom.EolOk != 0x55)
                    return false;
            }
            catch (FormatException)
            {
                return false;
            }
            return true;
        }

        #region Serialisation / Deserialisation

        /// <summary>
        /// Every Set method calls this after its write.
        /// </summary>
        private void UpdateChecksum()
        {
            eeprom.ParamChecksum = CalculateChecksum();
        }

        /// <summary>
        /// Serialises the current struct and adds bytes 98–223 into a UInt16. The sum cannot wrap:
        /// 126 bytes of at most 255 each give at most 32130. The checksum's own bytes 96–97 are
        /// left out, so recomputing it never changes its own input.
        /// </summary>
        private UInt16 CalculateChecksum()
        {
            Byte[] bytes = ToByteArray();
            UInt16 chksum = 0;
            for (int i = 98; i <= 223; i++)
            {
                chksum += bytes[i];
            }
            return chksum;
        }

        /// <summary>
        /// Builds the name from the BCD fields printed in hex, which shows their decimal digits.
        /// For example, year 0x23, day 0x123 and number 0x42 give "230123" followed by "0042". The
        /// article part comes from Const.GetArticleNoText. A UTC timestamp to the second follows,
        /// so saves made in different seconds get different names.
        /// </summary>
        public void Save(string appPath)
        {
            var fileName =
                "ENS_" +
                Const.GetArticleNoText(eeprom.EolArticleNo) +
                eeprom.EolSerialYear.ToString("X2", CultureInfo.InvariantCulture) +
                (eeprom.EolSerialDayTour & 0xfff).ToString("X3", CultureInfo.InvariantCulture) +
                eeprom.EolSerialNo.ToString("X4", CultureInfo.InvariantCulture) +
                "_" +
                DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) +
                ".dat";
            var path = Path.Combine(appPath, fileName);
            SaveAs(path);
        }

        /// <summary>
        /// Writes the whole object, read time included. FileMode.Create replaces any existing file
        /// at path. The Simple assembly format leaves assembly version details out of the stream.
        /// </summary>
        private void SaveAs(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            var formatter = new BinaryFormatter();
            formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            using (Stream stream = File.Open(path, FileMode.Create))
            {
                formatter.Serialize(stream, this);
            }
        }

        /// <summary>
        /// Returns the object as it was saved, with its stored read time. A null path throws
        /// ArgumentNullException, and the binder restricts which types the file may contain.
        /// </summary>
        public static AvrEeprom Load(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            var formatter = new BinaryFormatter();
            formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            formatter.Binder = new EepromBinder();
            using (Stream stream = File.Open(path, FileMode.Open))
            {
                return (AvrEeprom)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Maps the bytes onto the struct in field order through SpfTools and records the current
        /// time as the read time.
        /// </summary>
        public static AvrEeprom FromByteArray(byte[] bytes)
        {
            return new AvrEeprom(SpfTools.ConvertByteArrayToStruct<InternalEeprom>(bytes));
        }

        /// <summary>
        /// The checksum and comparison methods index this array by the offsets of the packed
        /// layout.
        /// </summary>
        public byte[] ToByteArray()
        {
            return SpfTools.ConvertStructToByteArray(eeprom);
        }

        /// <summary>
        /// Shows only the date of the read time, formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            return eepromReadTime.ToLongDateString();
        }

        #endregion Serialisation / Deserialisation

        #region comparison methods

        /// <summary>
        /// Compares only these ranges: EOL bytes 32–45, SysCheckByte and SysReloadEnable at 64–67,
        /// SysCaps at 78–79, and the parameter block 96–223 including its checksum. Reserved,
        /// calibration, lifetime, worktime, workflow and error bytes are ignored, and so is the
        /// read time. ee must not be null. This overload does not override Object.Equals.
        /// </summary>
        public bool Equals(AvrEeprom ee)
        {
            Byte[] bytes1 = ToByteArray();
            Byte[] bytes2 = ee.ToByteArray();

            for (int i = 32; i <= 45; i++)
            {
                if (bytes1[i] != bytes2[i])
                    return false;
            }

            for (int i = 64; i <= 67; i++)
            {
                if (bytes1[i] != bytes2[i])
                    return false;
            }

            for (int i = 78; i <= 79; i++)
            {
                if (bytes1[i] != bytes2[i])
                    return false;
            }

            for (int i = 96; i <= 223; i++)
            {
                if (bytes1[i] != bytes2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares only EOL bytes 32–45: the hardware and software index, the serial fields, the
        /// article number and EolOk.
        /// </summary>
        public bool EqualsEol(AvrEeprom ee)
        {
            Byte[] bytes1 = ToByteArray();
            Byte[] bytes2 = ee.ToByteArray();
            for (int i = 32; i <= 45; i++)
            {
                if (bytes1[i] != bytes2[i])
                    return false;
            }
            return true;
        }
        #endregion comparison methods
    }
}
