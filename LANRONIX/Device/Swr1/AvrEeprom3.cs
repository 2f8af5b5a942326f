/*
 * Holds a 512-byte device EEPROM image as a packed struct and gives typed access to its identity
 * and parameter fields. Bytes arrive through the byte-array constructor or FromOldAvrEeprom and
 * are mapped onto InternalEeprom. ToByteArray turns the struct back into bytes, and
 * CalculateChecksum, Equals and RecoverEeprom work on offsets into that array. Every parameter
 * setter changes the image and then recomputes the checksum over the parameter area, which
 * CheckEeprom later compares. WriteParameter and WriteEepromAfterReset push parts of the image to
 * the device through the Spf service in fixed steps, each checked by read-back and retried on
 * busy, offline or login errors.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;

using JalleRel.IO.Spf;

using Evravan.Industrie.LightCore;

namespace LANRONIX.Device.Swr1
{
    /// <summary>
    /// Wraps one InternalEeprom image. The base class receives the time the image was read, which
    /// Clone and FromOldAvrEeprom pass on unchanged.
    /// </summary>
    [Serializable()]
    internal class AvrEeprom3 : AvrEepromX
    {
        /// <summary>
        /// Sequential layout with Pack = 1 places each field at exactly the offset noted beside it,
        /// with no padding, so the struct and its byte array are interchangeable. The regions are
        /// production 0-63, system 64-95, parameter 96-223 and error 224-511, 512 bytes in all.
        /// Fields marked readonly change only when the whole struct is replaced.
        /// </summary>
        [Serializable()]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct InternalEeprom
        {

            // length: 64 byte, start: 0, 4 rows
            #region production

            // length: 8 byte, start: 0
            private readonly ulong prod00;

            // length: 8 byte, start: 8
            private readonly ulong prod01;

            // length: 8 byte, start: 16
            private readonly ulong prod02;

            // length: 8 byte, start: 24
            private readonly ulong prod03;

            // length: 2 byte, start: 32
            private readonly ushort EolHwIndex;

            // length: 2 byte, start: 34
            private readonly ushort EolSwIndex;

            // length: 1 byte, start: 36
            public readonly byte EolSerialYear;

            // length: 2 byte, start: 37
            public readonly ushort EolSerialDayTour;

            // length: 2 byte, start: 39
            public readonly ushort EolSerialNo;

            // length: 4 byte, start: 41
            public readonly uint EolArticleNo;

            // length: 1 byte, start: 45
            public readonly byte EolOk;

            // length: 2 byte, start: 46
            private readonly ushort eol00;

            // length: 8 byte, start: 48
            private readonly ulong cal00;

            // length: 8 byte, start: 56
            private readonly ulong cal01;

            #endregion

            #region manufacture

            // length: 32 byte, start 64, 2 rows
            #region system

            // length: 2 byte, start: 64
            private readonly ushort SysCheckByte;

            // length: 2 byte, start: 66
            public ushort SysReloadEnable;

            // length: 4 byte, start: 68
            public readonly uint SysLifetime;

            // length: 4 byte, start: 72
            public readonly uint SysWorktime;

            // length: 2 byte, start: 76
            private readonly ushort SysWorkflow;

            // length: 2 byte, start: 78
            private readonly ushort SysMemLayout;

            // length: 8 byte, start: 80
            private readonly ulong sys00;

            // length: 8 byte, start: 88
            private readonly ulong sys01;

            #endregion

            // length: 128 byte, start: 96, 8 rows
            #region parameter
            // length: 2 byte, start: 96
            public ushort ParamChecksum;

            // length: 2 byte, start: 98
            private readonly ushort ParamVersion;

            // length: 1 byte, start: 100
            public byte ParamRestartTime;

            // length: 8 byte, start: 101
            private readonly ulong ParamParameter00;

            // length: 8 byte, start: 109
            private readonly ulong ParamParameter01;

            // length: 8 byte, start: 117
            private readonly ulong ParamParameter02;

            // length: 1 byte, start: 125
            private readonly byte ParamParameter03;

            // length: 1 byte, start: 126
            public byte ParamVoltageLower;

            // length: 2 byte, start: 127
            public ushort ParamVoltageUpper;

            // length: 2 byte, start: 129
            public ushort ParamVoltageAverage;

            // length: 2 byte, start: 131
            public ushort ParamPeriodicTimeMax;

            // length: 2 byte, start: 133
            public ushort ParamPeriodicTimeMin;

            // length: 8 byte, start: 135
            private readonly ulong ParamParameter10;

            // length: 8 byte, start: 143
            private readonly ulong ParamParameter11;

            // length: 8 byte, start: 151
            private readonly ulong ParamParameter12;

            // length: 8 byte, start: 159
            private readonly ulong ParamParameter13;

            // length: 8 byte, start: 167
            private readonly ulong ParamParameter14;

            // length: 8 byte, start: 175
            private readonly ulong ParamParameter15;

            // length: 8 byte, start: 183
            private readonly ulong ParamParameter16;

            // length: 8 byte, start: 191
            private readonly ulong ParamParameter17;

            // length: 8 byte, start: 199
            private readonly ulong ParamParameter18;

            // length: 8 byte, start: 207
            private readonly ulong ParamParameter19;

            // length: 8 byte, start: 215
            private readonly ulong ParamParameter1A;

            // length: 1 byte, start: 223
            private readonly byte ParamParameter1B;
            #endregion
            #endregion

            #region error

            // length: 288 byte, start: 224, 18 rows
            // length: 8 byte, start: 224
            private readonly ulong err00;
            // length: 8 byte, start: 232
            private readonly ulong err01;
            // length: 8 byte, start: 240
            private readonly ulong err02;
            // length: 8 byte, start: 248
            private readonly ulong err03;
            // length: 8 byte, start: 256
            private readonly ulong err04;
            // length: 8 byte, start: 264
            private readonly ulong err05;
            // length: 8 byte, start: 272
            private readonly ulong err06;
            // length: 8 byte, start: 280
            private readonly ulong err07;
            // length: 8 byte, start: 288
            private readonly ulong err08;
            // length: 8 byte, start: 296
            private readonly ulong err09;
            // length: 8 byte, start: 304
            private readonly ulong err0A;
            // length: 8 byte, start: 312
            private readonly ulong err0B;
            // length: 8 byte, start: 320
            private readonly ulong err0C;
            // length: 8 byte, start: 328
            private readonly ulong err0D;
            // length: 8 byte, start: 336
            private readonly ulong err0E;
            // length: 8 byte, start: 344
            private readonly ulong err0F;
            // length: 8 byte, start: 352
            private readonly ulong err10;
            // length: 8 byte, start: 360
            private readonly ulong err11;
            // length: 8 byte, start: 368
            private readonly ulong err12;
            // length: 8 byte, start: 376
            private readonly ulong err13;
            // length: 8 byte, start: 384
            private readonly ulong err14;
            // length: 8 byte, start: 392
            private readonly ulong err15;
            // length: 8 byte, start: 400
            private readonly ulong err16;
            // length: 8 byte, start: 408
            private readonly ulong err17;
            // length: 8 byte, start: 416
            private readonly ulong err18;
            // length: 8 byte, start: 424
            private readonly ulong err19;
            // length: 8 byte, start: 432
            private readonly ulong err1A;
            // length: 8 byte, start: 440
            private readonly ulong err1B;
            // length: 8 byte, start: 448
            private readonly ulong err1C;
            // length: 8 byte, start: 456
            private readonly ulong err1D;
            // length: 8 byte, start: 464
            private readonly ulong err1E;
            // length: 8 byte, start: 472
            private readonly ulong err1F;
            // length: 8 byte, start: 480
            private readonly ulong err20;
            // length: 8 byte, start: 488
            private readonly ulong err21;
            // length: 8 byte, start: 496
            private readonly ulong err22;
            // length: 8 byte, start: 504
            private readonly ulong err23;
            #endregion

        }

        /// <summary>
        /// The full image. Being a struct, it is copied on assignment, so no two instances share
        /// it. Setters below change fields in place and then call UpdateChecksum.
        /// </summary>
        private InternalEeprom eeprom;

        #region ctor

        private AvrEeprom3()
            : base(DateTime.Now)
        {
            // A default struct, so every byte of the image starts at zero and the read time is the
            // current time.
            this.eeprom = new InternalEeprom();
        }

        private AvrEeprom3(InternalEeprom eeprom)
            : base(DateTime.Now)
        {
            // Takes an image with the current time as its read time.
            this.eeprom = eeprom;
        }

        private AvrEeprom3(InternalEeprom eeprom, DateTime readTime)
            : base(readTime)
        {
            // Used by Clone and FromOldAvrEeprom to keep an existing read time.
            this.eeprom = eeprom;
        }

        /// <summary>
        /// Maps raw bytes onto the struct layout. The read time becomes the moment of construction.
        /// </summary>
        public AvrEeprom3(Byte[] bytes)
            : this(SpfTools.ConvertByteArrayToStruct<InternalEeprom>(bytes))
        { }

        #endregion


        #region ICloneable Members

        public override Object Clone()
        {
            // Because the image is a value type, the clone's parameters can be changed without
            // touching this instance.
            return new AvrEeprom3(this.eeprom, this.EepromReadTime);
        }

        #endregion

        public override SerialNo SerialNo
        {
            get
            {
                // Packs the identity into five bytes: year first, then day-tour and number, each
                // low byte first. For EolSerialDayTour 0x0123 and EolSerialNo 0x0042 the bytes are
                // year, 0x23, 0x01, 0x42, 0x00.
                return new SerialNoOld(
                    new Byte[] {
                        this.eeprom.EolSerialYear,
                        (Byte)(this.eeprom.EolSerialDayTour & 0xFF),
                        (Byte)((this.eeprom.EolSerialDayTour >> 8) & 0xFF),
                        (Byte)(this.eeprom.EolSerialNo & 0xFF),
                        (Byte)((this.eeprom.EolSerialNo >> 8) & 0xFF)
                        });
            }
        }

        public override UInt32 ArticleNo
        {
            get
            {
                // Each of the eight nibbles must be a decimal digit, tested from the lowest up,
                // and any nibble A-F throws. 0x12345678 is returned as is, while 0x1234567A fails
                // on the first test.
                if ((this.eeprom.EolArticleNo & 0xF) > 0x9)
                    throw new InvalidArticleNoException();
                else if (((this.eeprom.EolArticleNo >> 0x4) & 0xF) > 0x9)
                    throw new InvalidArticleNoException();
                else if (((this.eeprom.EolArticleNo >> 0x8) & 0xF) > 0x9)
                    throw new InvalidArticleNoException();
                else if (((this.eeprom.EolArticleNo >> 0xC) & 0xF) > 0x9)
                    throw new InvalidArticleNoException();
                else if (((this.eeprom.EolArticleNo >> 0x10) & 0xF) > 0x9)
                    throw new InvalidArticleNoException();
                else if (((this.eeprom.EolArticleNo >> 0x14) & 0xF) > 0x9)
                    throw new InvalidArticleNoException();
                else if (((this.eeprom.EolArticleNo >> 0x18) & 0xF) > 0x9)
                    throw new InvalidArticleNoException();
                else if (((this.eeprom.EolArticleNo >> 0x1C) & 0xF) > 0x9)
                    throw new InvalidArticleNoException();
                else
                    return this.eeprom.EolArticleNo;
            }
        }

        public override byte VoltageLower
        {
            get
            {
                return this.eeprom.ParamVoltageLower;
            }
            set
            {
                this.eeprom.ParamVoltageLower = value;
                // Every parameter setter ends by recomputing the checksum, so the image stays
                // consistent for CheckEeprom without a separate call.
                this.UpdateChecksum();
            }
        }

        public override ushort VoltageUpper
        {
            get
            {
                return this.eeprom.ParamVoltageUpper;
            }
            set
            {
                this.eeprom.ParamVoltageUpper = value;
                this.UpdateChecksum();
            }
        }

        public override ushort VoltageAverage
        {
            get
            {
                return this.eeprom.ParamVoltageAverage;
            }
            set
            {
                this.eeprom.ParamVoltageAverage = value;
                this.UpdateChecksum();
            }
        }

        public override float FrequencyLower
        {
            get
            {
                // The stored value is a period counted at 2,000,000 per second, so frequency =
                // 2,000,000 / period, and 40000 gives 50 Hz. The longest allowed period therefore
                // gives the lower frequency limit. A period of 0 yields NaN instead of a division
                // by zero.
                float f = float.NaN;
                if (this.eeprom.ParamPeriodicTimeMax > 0)
                    f = 1.0f / (this.eeprom.ParamPeriodicTimeMax / 2000000.0f);
                return f;
            }
            set
            {
                // Inverts the same relation and rounds to the nearest integer, with ties to even.
                // 50 Hz gives 40000, and 49.8 Hz gives 40160.64, stored as 40161. The result must
                // fit 16 bits, which holds for frequencies above about 30.52 Hz (2,000,000 /
                // 65535).
                ushort pt = (ushort)Math.Round(2000000.0f / value, 0);
                this.eeprom.ParamPeriodicTimeMax = pt;
                this.UpdateChecksum();
            }
        }

        public override float FrequencyUpper
        {
            get
            {
                // Mirror of FrequencyLower: the shortest allowed period gives the upper limit, and
                // a period of 38462 reads as about 52 Hz.
                float f = Single.NaN;
                if (this.eeprom.ParamPeriodicTimeMin > 0)
                    f = 1.0f / (this.eeprom.ParamPeriodicTimeMin / 2000000.0f);
                return f;
            }
            set
            {
                // 52 Hz is stored as 38462, since 2,000,000 / 52 = 38461.54 rounds up.
                ushort pt = (ushort)Math.Round(2000000.0f / value, 0);
                this.eeprom.ParamPeriodicTimeMin = pt;
                this.UpdateChecksum();
            }
        }

        public override ushort RestartTime
        {
            get
            {
                // The byte field widens to ushort, so reads always lie in 0-255.
                return eeprom.ParamRestartTime;
            }
            set
            {
                // Only the low 8 bits are kept, so writing 300 stores and reads back 44.
                this.eeprom.ParamRestartTime = (Byte)(value & 0xFF);
                this.UpdateChecksum();
            }
        }


        public override ushort ReloadEnable
        {
            set
            {
                // Write-only. The field lies at offset 66, outside the range CalculateChecksum
                // sums, so the checksum recomputed here is not changed by it. WriteParameter
                // writes this field on its own in its first step.
                this.eeprom.SysReloadEnable = value;
                this.UpdateChecksum();
            }
        }
        #region internal methods

        public override bool CheckEeprom()
        {
            try
            {
                // The serial fields are BCD. The hex text of each value is parsed as a decimal
                // number, so 0x21 becomes 21, while a nibble A-F makes Int32.Parse throw
                // FormatException, which is caught below as an invalid image. The year must be
                // 05-99.
                int result = Int32.Parse(
                    this.eeprom.EolSerialYear.ToString("X", CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture);
                if (result < 5 || result > 99)
                    return false;
                // Only the low 12 bits (three digits) hold the day, 001-366. The top nibble is
                // ignored, so 0x5123 checks as day 123.
                result = Int32.Parse(
                    (this.eeprom.EolSerialDayTour & 0xFFF).ToString("X", CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture);
                if (result < 1 || result > 366)
                    return false;
                // The serial number must be 0001-9999.
                result = Int32.Parse(
                    this.eeprom.EolSerialNo.ToString("X", CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture);
                if (result < 1 || result > 9999)
                    return false;
                // The parsed article number is not compared; the parse serves only to reject
                // non-decimal nibbles. Eight digits always fit Int32, as 99999999 is below
                // Int32.MaxValue.
                result = Int32.Parse(
                    this.eeprom.EolArticleNo.ToString("X", CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture);
                // The end-of-line marker must be one of the two accepted byte values, so any other
                // value, including 0 in a zeroed image, fails.
                if (this.eeprom.EolOk != 0x55 && this.eeprom.EolOk != 0x77)
                    return false;
                // Compared last, so a bad identity returns false without computing the checksum.
                if ((this.eeprom.ParamChecksum) != CalculateChecksum())
                    return false;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public override void UpdateChecksum()
        {
            // Must run after any change to bytes 0x62-0xDF, or CheckEeprom will reject the image.
            // The property setters do this themselves.
            this.eeprom.ParamChecksum = CalculateChecksum();
        }

        protected virtual ushort CalculateChecksum()
        {
            // Sums every byte from 0x62 to 0xDF (offsets 98-223), the parameter area after the two
            // checksum bytes at 96-97, so the checksum never covers itself. 126 bytes of at most
            // 255 sum to at most 32130, so the UInt16 sum never wraps.
            Byte[] bytes = this.ToByteArray();
            UInt16 checksum = 0;
            for (Int32 i = 0x62; i <= 0xDF; i++)
                checksum += bytes[i];
            return checksum;
        }

        #endregion

        #region eeprom 1 to eeprom 2 conversion

        public static AvrEeprom3 FromOldAvrEeprom(AvrEeprom ee)
        {
            // Reads the byte image of an older AvrEeprom with this layout as is and keeps its read
            // time. No field is moved and no checksum is recomputed, so CheckEeprom decides
            // whether the result is usable.
            return new AvrEeprom3(
                SpfTools.ConvertByteArrayToStruct<InternalEeprom>(
                    ee.ToByteArray()),
                ee.EepromReadTime);
        }

        #endregion

        private Byte[] ToByteArray()
        {
            // Serializes the struct back to its 512-byte image. The offsets used throughout this
            // class index into this array.
            return SpfTools.ConvertStructToByteArray(this.eeprom);
        }

        #region dll methods

        public override Boolean Equals(AvrEepromX ee)
        {
            // Only another AvrEeprom3 can be equal. ee must not be null, as GetType is called on
            // it.
            if (ee.GetType() != this.GetType())
                return false;
            AvrEeprom3 target = (AvrEeprom3)ee;
            // The identity fields are compared first as typed values, then selected byte ranges.
            if (target.eeprom.EolArticleNo != this.eeprom.EolArticleNo)
                return false;
            if (target.eeprom.EolSerialYear != this.eeprom.EolSerialYear)
                return false;
            if (target.eeprom.EolSerialDayTour != this.eeprom.EolSerialDayTour)
                return false;
            if (target.eeprom.EolSerialNo != this.eeprom.EolSerialNo)
                return false;
            Byte[] me = this.ToByteArray();
            Byte[] other = target.ToByteArray();
            // Bytes 0x20-0x2D cover the hardware and software indexes, the serial fields, the
            // article number and the end-of-line marker.
            for (Int32 i = 0x20; i <= 0x2D; i++)
                if (me[i] != other[i])
                    return false;
            // 0x40-0x43 holds SysCheckByte and SysReloadEnable.
            for (Int32 i = 0x40; i <= 0x43; i++)
                if (me[i] != other[i])
                    return false;
            // 0x4E-0x4F is SysMemLayout. Lifetime, worktime and workflow at 0x44-0x4D are skipped,
            // so images differing only in those values compare equal.
            for (Int32 i = 0x4e; i <= 0x4f; i++)
                if (me[i] != other[i])
                    return false;
            // The whole parameter area including its checksum. Production filler, calibration,
            // spare system and error bytes are not compared.
            for (Int32 i = 0x60; i <= 0xDF; i++)
                if (me[i] != other[i])
                    return false;
            return true;
        }

        public override Boolean EqualsEol(AvrEepromX ee)
        {
            // Compares only the identity, the article number and the three serial fields, and
            // ignores parameters.
            if (ee.GetType() != this.GetType())
                return false;
            AvrEeprom3 target = (AvrEeprom3)ee;
            if (target.eeprom.EolArticleNo != this.eeprom.EolArticleNo)
                return false;
            if (target.eeprom.EolSerialYear != this.eeprom.EolSerialYear)
                return false;
            if (target.eeprom.EolSerialDayTour != this.eeprom.EolSerialDayTour)
                return false;
            if (target.eeprom.EolSerialNo != this.eeprom.EolSerialNo)
                return false;
            return true;

        }

        public override void Save(String appPath)
        {
            // The name joins the article text, the year as two hex digits, the low 12 bits of the
            // day-tour as three and the serial number as four, then a UTC timestamp. Year 0x21,
            // day-tour 0x0123 and number 0x0042 give the digits 211230042 before the underscore.
            // Hex formatting prints the BCD values as their decimal digits.
            var absFile = Path.Combine(appPath, "ENS_" +
                Const.GetArticleNoText(this.eeprom.EolArticleNo) + this.eeprom.EolSerialYear.ToString("X2", CultureInfo.InvariantCulture) +
                (this.eeprom.EolSerialDayTour & 0xFFF).ToString("X3", CultureInfo.InvariantCulture) +
                this.eeprom.EolSerialNo.ToString("X4", CultureInfo.InvariantCulture) + "_" +
                DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".dat");

            this.SaveAs(absFile);
        }

        /// <summary>
        /// Restores the image to the device in 21 checked steps. Steps 0 and 1 rewrite the lifetime
        /// (0x44) and worktime (0x48) values, and steps 2-18 the error area from 0xE0 to 0x1EF in
        /// 16-byte blocks. Step 19 writes the 15 bytes 0x1F0-0x1FE and step 20 the last byte 0x1FF.
        /// The parameter area is not written here.
        /// </summary>
        public void WriteEepromAfterReset()
        {
            // Both services come from the shared container. The inverter is used only to restore
            // selection or login after an error.
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();

            // Taken once, so every step writes the image as it was when the method started.
            Byte[] content = ToByteArray();

            for (Int32 j = 0; j < 21; j++)
            {
                // Attempt counter for step j, up to 8 attempts. The break at its end moves on to
                // the next step after a successful write.
                for (Int32 i = 0; i < 8; i++)
                {
                    try
                    {
                        // Stays true unless the read-back differs, so a step whose check is
                        // skipped counts as written.
                        Boolean eepromIsOk = true;
                        if (j == 0)
                        {
                            spf.WriteMemory(SpfMemoryPage.Eeprom, 0x44, this.eeprom.SysLifetime);
                            UInt32 result = spf.ReadMemory<UInt32>(SpfMemoryPage.Eeprom, 0x44);
                            if (result != this.eeprom.SysLifetime)
                                eepromIsOk = false;
                        }
                        else if (j == 1)
                        {
                            spf.WriteMemory(SpfMemoryPage.Eeprom, 0x48, this.eeprom.SysWorktime);
                            UInt32 result = spf.ReadMemory<UInt32>(SpfMemoryPage.Eeprom, 0x48);
                            if (result != this.eeprom.SysWorktime)
                                eepromIsOk = false;
                        }
                        else if (j == 19)
                        {
                            // The last 16 bytes are split into 15 and then 1, unlike the 16-byte
                            // blocks before them.
                            Byte[] a = new Byte[0xF];
                            Array.Copy(content, 0x1F0, a, 0, 0xF);
                            spf.WriteMemory(SpfMemoryPage.Eeprom, 0x1F0, a);
                            Byte[] result = spf.ReadMemory(SpfMemoryPage.Eeprom, 0x1F0, 0xF);
                            for (Int32 u = 0; u < 0xF; u++)
                            {
                                if (a[u] != result[u])
                                    eepromIsOk = false;
                            }
                        }
                        else if (j == 20)
                        {
                            try
                            {
                                Byte[] a = new Byte[1];
                                Array.Copy(content, 0x1FF, a, 0, 1);
                                spf.WriteMemory(SpfMemoryPage.Eeprom, 0x1FF, a);
                                Byte[] result = spf.ReadMemory(SpfMemoryPage.Eeprom, 0x1FF, 1);
                                for (Int32 u = 0; u < 1; u++)
                                {
                                    if (a[u] != result[u])
                                        eepromIsOk = false;
                                }
                            }
                            catch (SpfDllException e)
                            {
                                // A wrong-write-data-size reply to this one-byte write is
                                // accepted: eepromIsOk stays true and the step counts as done. Any
                                // other code goes to the outer handler.
                                if (e.ResultCode != SpfResultCode.SpfWrongWriteDataSize)
                                    throw;
                            }
                        }
                        else
                        {
                            Byte[] a = new Byte[0x10];
                            // Block address is 0xE0 + (j - 2) * 16, so j = 2 writes 0xE0 and j =
                            // 18 writes 0x1E0, together covering 0xE0-0x1EF.
                            Array.Copy(content, 0xE0 + (j - 2) * 0x10, a, 0, 0x10);
                            spf.WriteMemory(SpfMemoryPage.Eeprom, (UInt16)(0xE0 + (j - 2) * 0x10), a);
                            Byte[] result = spf.ReadMemory(SpfMemoryPage.Eeprom, (UInt16)(0xE0 + (j - 2) * 0x10), 0x10);
                            for (Int32 u = 0; u < a.Length; u++)
                            {
                                if (a[u] != result[u])
                                    eepromIsOk = false;
                            }
                        }
                        // If the read-back does not match, the step waits 100 ms and repeats. A
                        // mismatch from the fifth attempt on (i >= 4) aborts the whole write.
                        if (!eepromIsOk)
                        {
                            Thread.Sleep(100);
                            if (i >= 4)
                                throw new SpfCommunicationException("unable to rewrite eeprom after reset");
                            else
                                continue;
                        }
                    }
                    catch (SpfDllException e)
                    {
                        switch (e.ResultCode)
                        {
                            // Busy waits 100 ms and retries. From the fifth attempt on, busy
                            // aborts.
                            case SpfResultCode.SpfServiceIsBusy:
                                Thread.Sleep(100);
                                if (i >= 4)
                                    throw new SpfCommunicationException(e);
                                break;
                            // Losing the selection or the login is repaired and the step is
                            // retried at once without a pause. Each such retry still uses up one
                            // of the 8 attempts; on the last one the write is aborted.
                            case SpfResultCode.ComPortNotOnline:
                                inverter.Select(SpfController.Ens);
                                break;
                            case SpfResultCode.SpfLoginRequired:
                                if (!inverter.Login(SpfController.Ens))
                                    throw new SpfCommunicationException("avr: no login possible");
                                break;
                            // Any other result code aborts at once.
                            default:
                                throw new SpfCommunicationException(e);
                        }
                        if (i == 7)
                            throw new SpfCommunicationException(e);
                        continue;
                    }
                    // Verified write: leave the attempt loop for this step.
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the parameters in five checked steps. First SysReloadEnable goes to 0x42 as a
        /// 16-bit value. Then 0x60-0xDF goes out in four 32-byte blocks at 0x60, 0x80, 0xA0 and
        /// 0xC0, which include the checksum at 0x60. A read-back mismatch or busy reply aborts from
        /// the fifth attempt, and offline or login recovery can retry up to the eighth.
        /// </summary>
        public override void WriteParameter()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();

            // Taken once, so the stored checksum must already match these bytes. The setters
            // ensure this, or UpdateChecksum can be called beforehand.
            Byte[] content = ToByteArray();

            for (Int32 j = 0; j < 5; j++)
            {
                for (Int32 i = 0; i < 8; i++)
                {
                    try
                    {
                        Boolean eepromIsOk = true;
                        if (j == 0)
                        {
                            spf.WriteMemory(SpfMemoryPage.Eeprom, 0x42, this.eeprom.SysReloadEnable);
                            UInt16 result = spf.ReadMemory<UInt16>(SpfMemoryPage.Eeprom, 0x42);
                            if (result != this.eeprom.SysReloadEnable)
                                eepromIsOk = false;
                        }
                        else
                        {
                            Byte[] a = new Byte[0x20];
                            Array.Copy(content, 0x60 + (j - 1) * 0x20, a, 0, 0x20);
                            // The address is cast to Byte, which holds because the highest block
                            // start is 0xC0.
                            spf.WriteMemory(SpfMemoryPage.Eeprom, (Byte)(0x60 + (j - 1) * 0x20), a);
                            Byte[] result = spf.ReadMemory(SpfMemoryPage.Eeprom, (Byte)(0x60 + (j - 1) * 0x20), 0x20);
                            for (Int32 u = 0; u < 0x20; u++)
                            {
                                if (a[u] != result[u])
                                    eepromIsOk = false;
                            }
                        }
                        if (!eepromIsOk)
                        {
                            Thread.Sleep(100);
                            if (i >= 4)
                                throw new SpfCommunicationException("unable to write parameters to eeprom");
                            else
                                continue;
                        }
                    }
                    catch (SpfDllException e)
                    {
                        switch (e.ResultCode)
                        {
                            case SpfResultCode.SpfServiceIsBusy:
                                Thread.Sleep(100);
                                if (i >= 4)
                                    throw new SpfCommunicationException(e);
                                break;
                            case SpfResultCode.ComPortNotOnline:
                                inverter.Select(SpfController.Ens);
                                break;
                            case SpfResultCode.SpfLoginRequired:
                                if (!inverter.Login(SpfController.Ens))
                                    throw new SpfCommunicationException("avr: no login possible");
                                break;
                            default:
                                throw new SpfCommunicationException(e);
                        }
                        if (i == 7)
                            throw new SpfCommunicationException(e);
                        continue;
                    }
                    break;
                }
            }
        }

        public override void RecoverEeprom(AvrEepromX ee)
        {
            // Anything but an AvrEeprom3, including null, leaves this image unchanged.
            AvrEeprom3 eeprom2 = ee as AvrEeprom3;
            if (eeprom2 == null)
                return;
            Byte[] ownByte = this.ToByteArray();
            Byte[] otherByte = eeprom2.ToByteArray();
            // Copies 0x60-0xDF, the checksum together with the bytes it covers, so the image stays
            // consistent without UpdateChecksum.
            for (Int32 i = 0x60; i <= 0xDF; i++)
                ownByte[i] = otherByte[i];
            // Readonly fields can change only by replacing the whole struct, hence the round trip
            // through bytes.
            this.eeprom = SpfTools.ConvertByteArrayToStruct<InternalEeprom>(ownByte);
            // SysReloadEnable lies outside the copied range and is taken over separately. Other
            // system and production fields keep their own values.
            this.eeprom.SysReloadEnable = eeprom2.eeprom.SysReloadEnable;
        }

        /// <summary>
        /// Static and independent of any image: writes the bytes 00 00 A5 5A to 0x40-0x43, which
        /// hold SysCheckByte and SysReloadEnable. Returns true as soon as they read back. There are
        /// up to five attempts, and a mismatching read-back retries at once without waiting.
        /// </summary>
        public static Boolean ResetEepromToGermanDefault()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();

            for (Int32 i = 0; i < 5; i++)
            {
                try
                {
                    spf.WriteMemory(SpfMemoryPage.Eeprom, 0x40, new Byte[4] { 0, 0, 0xA5, 0x5A });
                    Byte[] result = spf.ReadMemory(SpfMemoryPage.Eeprom, 0x40, 0x04);
                    if (result[0] == 0 && result[1] == 0 && result[2] == 0xA5 && result[3] == 0x5A)
                        return true;
                }
                catch (SpfDllException e)
                {
                    switch (e.ResultCode)
                    {
                        case SpfResultCode.SpfServiceIsBusy:
                            Thread.Sleep(100);
                            // Busy on the last attempt aborts; earlier it only waits 100 ms.
                            if (i == 4)
                                throw new SpfCommunicationException(e);
                            break;
                        case SpfResultCode.ComPortNotOnline:
                            inverter.Select(SpfController.Ens);
                            break;
                        case SpfResultCode.SpfLoginRequired:
                            if (!inverter.Login(SpfController.Ens))
                                throw new SpfCommunicationException("avr: no login possible");
                            break;
                        default:
                            throw new SpfCommunicationException(e);
                    }
                    // Offline and login recovery do not abort here. If they use up the last
                    // attempt, the loop ends and false is returned.
                    continue;
                }
            }
            // None of the five attempts read back the expected bytes.
            return false;
        }


        #endregion

    }

}
