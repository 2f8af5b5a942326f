/*
 * Holds one controller's 512-byte EEPROM image in the layout-408 format as a packed struct, along
 * with EOL data read on its own, and exposes the protection parameters as typed properties. Each
 * setter changes a struct field and then recomputes the 16-bit checksum at offset 0x60. This works
 * because CalculateChecksum serializes the current struct and sums the parameter bytes after the
 * checksum. CheckEeprom, Equals and RecoverEeprom work on that serialized image by byte offset, so
 * they depend on the field order and Pack = 1. WriteParameter sends the reload word and the
 * 64-byte parameter block back to the device, reading each write back to check it. Serial and
 * article numbers come from the EOL object, not from the struct.
 */
using System;
using System.Linq;
using JalleRel.IO.Spf;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Device.Swr1
{
    /// <summary>
    /// Marked [Serializable] together with its nested struct, so the whole object, raw image
    /// included, can go through .NET serialization.
    /// </summary>
    [Serializable]
    class AvrEeprom408 : AvrEepromX, IAvrEeprom408
    {
        /// <summary>
        /// Sequential layout with Pack = 1 leaves no padding, so each field's offset is the running
        /// sum of the sizes before it. The fields add up to 512 bytes (0x000–0x1FF), the size
        /// ReadEeprom408 reads. Reordering, resizing or adding a field shifts every offset used by
        /// CalculateChecksum, Equals, WriteParameter and RecoverEeprom.
        /// </summary>
        [Serializable, System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        private struct InternalEeprom
        {
            #region Produkt2

            /// <summary>
            /// Bytes 0x00–0x1F.
            /// </summary>
            readonly ulong _prod00;
            readonly ulong _prod01;
            readonly ulong _prod02;
            readonly ulong _prod03;

            #endregion

            #region EOL

            /// <summary>
            /// EOL area, 0x20–0x2F; no member of this class reads these bytes by name or offset,
            /// and serial and article numbers come from the separate eol field instead.
            /// </summary>
            readonly UInt16 _eol00; // Instance
            readonly UInt16 _eol01; // Location
            readonly byte _eol02; // Line
            readonly UInt16 _eol03; // HwVersion
            readonly UInt16 _eol04; // MaterialNo
            readonly UInt32 _eol05; // SerialNr
            readonly byte _eol06; // Ok
            readonly UInt16 _eol07; // PackageNo

            #endregion

            #region Calibration

            /// <summary>
            /// Calibration area, 0x30–0x3F.
            /// </summary>
            readonly UInt64 _cal00;
            readonly UInt64 _cal01;
            #endregion

            #region System

            /// <summary>
            /// The system area starts at 0x40; Equals compares 0x40–0x43, which are SysCheckByte
            /// and SysReloadEnable.
            /// </summary>
            readonly UInt16 SysCheckByte;
            /// <summary>
            /// Offset 0x42: WriteParameter writes this word on its own in its first pass and checks
            /// it by reading it back.
            /// </summary>
            public UInt16 SysReloadEnable;
            readonly UInt32 SysLifetime;
            readonly UInt32 SysWorktime;
            readonly UInt16 SysWorkflow;
            /// <summary>
            /// Offset 0x4E, the other system word that Equals compares.
            /// </summary>
            readonly UInt16 SysMemLayout;
            /// <summary>
            /// Offset 0x50, the same address ReadCapFlags4 reads.
            /// </summary>
            readonly UInt16 SysCapFlags;
            readonly byte CountryParCount;
            readonly byte SysParCount;

            /// <summary>
            /// 0x54–0x5F; the system area ends just before the parameter block at 0x60.
            /// </summary>
            readonly UInt64 _sys00;

            readonly UInt32 _sys01;

            #endregion

            #region Parameter1

            /// <summary>
            /// Offsets 0x60–0x61, the start of the 64-byte parameter block; this word holds the sum
            /// of bytes 0x62–0x9F and is itself left out of that sum.
            /// </summary>
            public UInt16 ParamChecksum;
            /// <summary>
            /// Offset 0x62, the first byte counted by CalculateChecksum.
            /// </summary>
            readonly byte ParamVersion;
            readonly byte ParamCountryCode;
            public UInt16 ParamRestartTime;
            readonly byte _startUpShortFail;
            readonly byte _startUpTimeFast;
            readonly UInt16 _diDtVal1;
            readonly UInt16 _diDtVal2;
            readonly UInt16 _diDtVal3;
            readonly byte _maxCurrent;
            readonly byte _maxCurrentTime;
            readonly byte _counterLn;

            /// <summary>
            /// Offset 0x71; the public fields from here to 0x79 back the stage-1 voltage and period
            /// properties.
            /// </summary>
            public byte
                ParamVoltageLowerStage1;
            public UInt16
                ParamVoltageUpperStage1;
            public UInt16
                ParamVoltageAverage10Min;
            /// <summary>
            /// Offsets 0x76 and 0x78 hold periods scaled so that frequency = 2,000,000 / value; the
            /// longer period bounds the lower frequency, which is why FrequencyLower reads the Max
            /// field.
            /// </summary>
            public UInt16
                ParamPeriodicTimeMaxStage1;
            public UInt16
                ParamPeriodicTimeMinStage1;

            readonly byte _periodeCounterMax;
            readonly byte _phaseCounterMax;
            readonly byte _phaseAngleMin;
            readonly byte _phaseAngleMax;
            readonly byte _lnTimeOutTime;
            readonly UInt16 _minResistance;

            #endregion

            #region Parameter2

            /// <summary>
            /// Parameter2 starts at 0x81, an odd offset because _minResistance ends there; each
            /// …Time field holds one tenth of what its property reports.
            /// </summary>
            public byte
                ParamVoltageLowerStage1Time;
            public byte
                ParamVoltageLowerStage2;
            public byte
                ParamVoltageLowerStage2Time;
            public byte
                ParamVoltageUpperStage1Time;

            public UInt16
                ParamVoltageUpperStage2;
            public byte
                ParamVoltageUpperStage2Time;

            public byte
                ParamPeriodicTimeMaxStage1Time;
            public UInt16
                ParamPeriodicTimeMaxStage2;
            /// <summary>
            /// The only UInt16 time field, at 0x8B; its property setter casts to UInt16 where the
            /// others cast to byte.
            /// </summary>
            public UInt16
                ParamPeriodicTimeMaxStage2Time;

            public byte
                ParamPeriodicTimeMinStage1Time;
            readonly byte _rocofValDf;
            readonly byte _rocofValDt;
            readonly UInt16 _par12;
            readonly UInt64 _par13;
            readonly UInt32 _par14;
            /// <summary>
            /// Offsets 0x9E–0x9F, the last bytes of the parameter block and of the checksummed
            /// range.
            /// </summary>
            readonly UInt16 _par15;

            #endregion

            /// <summary>
            /// 0xA0–0xDF, outside every offset range this class compares, sums or writes.
            /// </summary>
            readonly UInt64 _syspar10;
            readonly UInt64 _syspar11;
            readonly UInt64 _syspar12;
            readonly UInt64 _syspar13;
            readonly UInt64 _syspar14;
            readonly UInt64 _syspar15;
            readonly UInt64 _syspar16;
            readonly UInt64 _syspar17;


            /// <summary>
            /// Thirty-six 8-byte words, 0xE0–0x1FF, filling the image out to 512 bytes.
            /// </summary>
            readonly ulong _err00;
            readonly ulong _err01;
            readonly ulong _err02;
            readonly ulong _err03;
            readonly ulong _err04;
            readonly ulong _err05;
            readonly ulong _err06;
            readonly ulong _err07;
            readonly ulong _err08;
            readonly ulong _err09;
            readonly ulong _err0A;
            readonly ulong _err0B;
            readonly ulong _err0C;
            readonly ulong _err0D;
            readonly ulong _err0E;
            readonly ulong _err0F;
            readonly ulong _err10;
            readonly ulong _err11;
            readonly ulong _err12;
            readonly ulong _err13;
            readonly ulong _err14;
            readonly ulong _err15;
            readonly ulong _err16;
            readonly ulong _err17;
            readonly ulong _err18;
            readonly ulong _err19;
            readonly ulong _err1A;
            readonly ulong _err1B;
            readonly ulong _err1C;
            readonly ulong _err1D;
            readonly ulong _err1E;
            readonly ulong _err1F;
            readonly ulong _err20;
            readonly ulong _err21;
            readonly ulong _err22;
            readonly ulong _err23;
        }

        /// <summary>
        /// Working image; because it is a struct of value-type fields, assignment copies it whole,
        /// so Clone and the constructors each get their own copy of the bytes.
        /// </summary>
        private InternalEeprom eeprom;
        /// <summary>
        /// EOL data read apart from the image; it supplies SerialNo, ArticleNo and the Ok marker
        /// that CheckEeprom tests. The parameterless constructor leaves it unset.
        /// </summary>
        private EolData eol;

        /// <summary>
        /// Every struct field starts at its default, and the current time is stamped as the read
        /// time.
        /// </summary>
        internal AvrEeprom408()
            : base(DateTime.Now)
        {
            eeprom = new InternalEeprom();
        }

        private AvrEeprom408(InternalEeprom eeprom, EolData eol)
            : base(DateTime.Now)
        {
            this.eeprom = eeprom;
            this.eol = eol;
        }

        /// <summary>
        /// Used by Clone to keep the original read time instead of stamping a new one.
        /// </summary>
        private AvrEeprom408(InternalEeprom eeprom, EolData eol, DateTime readTime)
            : base(readTime)
        {
            this.eeprom = eeprom;
            this.eol = eol;
        }

        /// <summary>
        /// Builds the image from raw device bytes, such as the 512-byte buffer ReadEeprom408 fills,
        /// and stamps the current time; the stored checksum is kept as read, not recomputed.
        /// </summary>
        public AvrEeprom408(byte[] bytes, EolData eol)
            : this(SpfTools.ConvertByteArrayToStruct<InternalEeprom>(bytes), eol)
        {
        }

        public override object Clone()
        {
            // Copies the struct by value and reuses eol and the read time.
            return new AvrEeprom408(eeprom, eol, EepromReadTime);
        }


        public override SerialNo SerialNo
        {
            get { return eol.GetSerialNo(); }
        }

        public override UInt32 ArticleNo
        {
            get { return eol.GetArticleNo(); }
        }

        /// <summary>
        /// The setters below all follow one pattern: assign the field, then call UpdateChecksum,
        /// which must run after the assignment because it sums the serialized struct.
        /// </summary>
        public override byte VoltageLower
        {
            get { return eeprom.ParamVoltageLowerStage1; }
            set { eeprom.ParamVoltageLowerStage1 = value; UpdateChecksum(); }
        }

        public override UInt16 VoltageUpper
        {
            get { return eeprom.ParamVoltageUpperStage1; }
            set { eeprom.ParamVoltageUpperStage1 = value; UpdateChecksum(); }
        }

        public override UInt16 VoltageAverage
        {
            get { return eeprom.ParamVoltageAverage10Min; }
            set { eeprom.ParamVoltageAverage10Min = value; UpdateChecksum(); }
        }

        public override float FrequencyLower
        {
            get
            {
                float result = float.NaN;

                if (eeprom.ParamPeriodicTimeMaxStage1 > 0)
                {
                    // Frequency is 2,000,000 divided by the stored period: a stored 40000 gives 50
                    // Hz. A zero period returns NaN instead of dividing by zero.
                    result = 1 / (eeprom.ParamPeriodicTimeMaxStage1 / 2000000.0f);
                }

                return result;
            }
            set
            {
                // Inverse of the getter, rounded to a whole count: 47.5 Hz gives 2,000,000 / 47.5
                // = 42105.26, stored as 42105, which reads back as about 47.5003 Hz. The UInt16
                // caps the count at 65535, about 30.5 Hz.
                var max = (UInt16)Math.Round(2000000 / value, 0);
                eeprom.ParamPeriodicTimeMaxStage1 = max;
                UpdateChecksum();
            }
        }

        public override float FrequencyUpper
        {
            get
            {
                float result = float.NaN;

                if (eeprom.ParamPeriodicTimeMinStage1 > 0)
                {
                    // Uses the shorter period limit, so a higher frequency means a smaller count:
                    // 51.5 Hz gives 38834.95, stored as 38835.
                    result = 1 / (eeprom.ParamPeriodicTimeMinStage1 / 2000000.0f);
                }

                return result;
            }

            set
            {
                var min = (UInt16)Math.Round(2000000 / value, 0);
                eeprom.ParamPeriodicTimeMinStage1 = min;
                UpdateChecksum();
            }
        }

        public override UInt16 RestartTime
        {
            get { return eeprom.ParamRestartTime; }
            set { eeprom.ParamRestartTime = value; UpdateChecksum(); }
        }

        #region IAvrEeprom408 Members

        public virtual UInt16 VoltageLowerTime
        {
            // Stored as a byte of tenths: a stored 25 reads as 250, and writing 257 stores 25 by
            // integer division. Values round down to multiples of 10, and the range is 0–2550.
            get { return (UInt16)(eeprom.ParamVoltageLowerStage1Time * 10); }
            set { eeprom.ParamVoltageLowerStage1Time = (byte)(value / 10); UpdateChecksum(); }
        }

        public virtual byte VoltageLowerStage2
        {
            get { return eeprom.ParamVoltageLowerStage2; }
            set { eeprom.ParamVoltageLowerStage2 = value; UpdateChecksum(); }
        }

        public virtual UInt16 VoltageLowerStage2Time
        {
            get { return (UInt16)(eeprom.ParamVoltageLowerStage2Time * 10); }
            set { eeprom.ParamVoltageLowerStage2Time = (byte)(value / 10); UpdateChecksum(); }
        }

        public virtual UInt16 VoltageUpperTime
        {
            get { return (UInt16)(eeprom.ParamVoltageUpperStage1Time * 10); }
            set { eeprom.ParamVoltageUpperStage1Time = (byte)(value / 10); UpdateChecksum(); }
        }

        public virtual UInt16 VoltageUpperStage2
        {
            get { return eeprom.ParamVoltageUpperStage2; }
            set { eeprom.ParamVoltageUpperStage2 = value; UpdateChecksum(); }
        }

        public virtual UInt16 VoltageUpperStage2Time
        {
            get { return (UInt16)(eeprom.ParamVoltageUpperStage2Time * 10); }
            set { eeprom.ParamVoltageUpperStage2Time = (byte)(value / 10); UpdateChecksum(); }
        }

        public virtual UInt16 FrequencyLowerTime
        {
            get { return (UInt16)(eeprom.ParamPeriodicTimeMaxStage1Time * 10); }
            set { eeprom.ParamPeriodicTimeMaxStage1Time = (byte)(value / 10); UpdateChecksum(); }
        }

        public virtual float FrequencyLowerStage2
        {
            get
            {
                float result = float.NaN;

                if (eeprom.ParamPeriodicTimeMaxStage2 > 0)
                {
                    // Same 2,000,000 / period conversion as FrequencyLower, applied to the stage-2
                    // period at 0x89.
                    result = 1 / (eeprom.ParamPeriodicTimeMaxStage2 / 2000000.0f);
                }

                return result;
            }
            set
            {
                UInt16 max = (UInt16)Math.Round(2000000 / value, 0);
                eeprom.ParamPeriodicTimeMaxStage2 = max;
                UpdateChecksum();
            }
        }

        public virtual UInt16 FrequencyLowerStage2Time
        {
            get { return (UInt16)(eeprom.ParamPeriodicTimeMaxStage2Time * 10); }
            // Backed by a UInt16 field, so the stored count can reach 6553 (65535 / 10) and the
            // getter returns at most 65530.
            set { eeprom.ParamPeriodicTimeMaxStage2Time = (UInt16)(value / 10); UpdateChecksum(); }
        }

        public virtual UInt16 FrequencyUpperTime
        {
            get { return (UInt16)(eeprom.ParamPeriodicTimeMinStage1Time * 10); }
            set { eeprom.ParamPeriodicTimeMinStage1Time = (byte)(value / 10); UpdateChecksum(); }
        }

        #endregion

        /// <summary>
        /// Write-only; the value goes to offset 0x42, outside the summed range, and reaches the
        /// device in the first pass of WriteParameter.
        /// </summary>
        public override UInt16 ReloadEnable
        {
            set
            {
                eeprom.SysReloadEnable = value;
                UpdateChecksum();
            }
        }

        public override bool CheckEeprom()
        {
            // Only the two marker values 0x55 and 0x77 in the EOL data count as a valid device;
            // otherwise the checksum is not checked.
            if (eol.Ok != 0x55 && eol.Ok != 0x77)
                return false;

            // Compares the stored word at 0x60 with a fresh sum over the current struct, so any
            // parameter byte changed without a later UpdateChecksum shows up as a mismatch.
            return eeprom.ParamChecksum == CalculateChecksum();
        }

        public override void UpdateChecksum()
        {
            // The checksum word lies outside the range it sums, so storing it does not change the
            // next sum.
            eeprom.ParamChecksum = CalculateChecksum();
        }

        protected virtual UInt16 CalculateChecksum()
        {
            // Serializes the current struct and adds bytes 0x62 through 0x9F, 62 bytes in all. The
            // largest possible sum is 62 × 255 = 15810, so the UInt16 never wraps.
            var data = ToByteArray();
            UInt16 chksum = 0;
            for (int i = 0x62; i <= 0x9F; i++)
            {
                chksum += data[i];
            }
            return chksum;
        }

        private byte[] ToByteArray()
        {
            // Returns the image as bytes in field order; every offset-based member works on this.
            return SpfTools.ConvertStructToByteArray(eeprom);
        }

        public override bool Equals(AvrEepromX ee)
        {
            // The exact runtime types must match, so a subclass never equals a plain AvrEeprom408;
            // ee must not be null, since calling GetType on null throws.
            if (ee.GetType() != GetType())
                return false;

            var other = (AvrEeprom408)ee;

            // Checks for the same device first, using article and serial numbers from the EOL
            // data.
            if (other.eol.GetArticleNo() != eol.GetArticleNo())
                return false;

            if (other.eol.GetSerialNo() != eol.GetSerialNo())
                return false;

            var od = ToByteArray();
            var td = other.ToByteArray();

            // Then compares raw bytes: 0x40–0x43 (SysCheckByte and SysReloadEnable), 0x4E–0x4F
            // (SysMemLayout) and the whole parameter block 0x60–0x9F, checksum included. Lifetime,
            // worktime and the other areas are not compared.
            for (int i = 0x40; i <= 0x43; i++)
                if (od[i] != td[i])
                    return false;

            for (int i = 0x4e; i <= 0x4f; i++)
                if (od[i] != td[i])
                    return false;

            for (int i = 0x60; i <= 0x9f; i++)
                if (od[i] != td[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Device identity only: same runtime type, article number and serial number, with no image
        /// bytes compared.
        /// </summary>
        public override bool EqualsEol(AvrEepromX ee)
        {
            if (ee.GetType() != GetType())
                return false;

            var other = (AvrEeprom408)ee;

            if (other.eol.GetArticleNo() != eol.GetArticleNo())
                return false;

            if (other.eol.GetSerialNo() != eol.GetSerialNo())
                return false;

            return true;
        }

        public override void Save(string appPath)
        {
            // The file name is built from the serial number, with each character not allowed in
            // file names replaced by an underscore, plus a 14-digit UTC stamp to the second:
            // ENS_<serial>_yyyyMMddHHmmss.dat under appPath.
            var sn = SerialNo.ToString();
            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();

            foreach (char c in invalidChars)
            {
                sn = sn.Replace(c, '_');
            }

            var path = System.IO.Path.Combine(appPath, "ENS_" + sn + "_" + DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".dat");
            SaveAs(path);
        }

        public override void WriteParameter()
        {
            // Resolves the link and the controller from the container on every call.
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();

            // The image is serialized once before the passes; passes 1 and 2 copy from this
            // snapshot, while pass 0 reads SysReloadEnable from the struct directly.
            byte[] bytes = ToByteArray();

            // Three passes. Pass 0 writes the reload word at 0x42; passes 1 and 2 write 32 bytes
            // each at 0x60 and 0x80, covering the whole parameter block 0x60–0x9F. Each pass has
            // up to eight attempts and stops at the first write that reads back correctly.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    try
                    {
                        bool validate = true;

                        if (i == 0)
                        {
                            spf.WriteMemory(SpfMemoryPage.Eeprom, 0x0042, eeprom.SysReloadEnable);

                            // Reads the word back; a mismatch marks the attempt as failed instead
                            // of throwing.
                            var tmp = spf.ReadMemory<UInt16>(SpfMemoryPage.Eeprom, 0x0042);
                            if (tmp != eeprom.SysReloadEnable)
                            {
                                validate = false;
                            }
                        }
                        else
                        {
                            var data = new Byte[32];
                            // Offset 0x60 + (i − 1) × 32: pass 1 takes bytes 0x60–0x7F and pass 2
                            // bytes 0x80–0x9F.
                            Array.Copy(bytes, 0x60 + ((i - 1) * 32), data, 0, 32);

                            spf.WriteMemory(SpfMemoryPage.Eeprom, (UInt16)(0x60 + ((i - 1) * 32)), data);

                            var tmp = spf.ReadMemory(SpfMemoryPage.Eeprom, (UInt16)(0x60 + ((i - 1) * 32)), 32);
                            // Every byte of the read-back block must match; the loop goes on after
                            // a mismatch, but the attempt still counts as failed.
                            for (int n = 0; n < 32; n++)
                            {
                                if (data[n] != tmp[n])
                                {
                                    validate = false;
                                }
                            }
                        }

                        if (!validate)
                        {
                            System.Threading.Thread.Sleep(100);
                            // A failed check or a busy link throws from the fifth try on (j >= 4), so
                            // the three attempts left serve only a reselect or login.
                            if (j >= 4)
                            {
                                throw new SpfCommunicationException("unable to write parameters to eeprom");
                            }
                            continue;
                        }
                    }
                    catch (SpfDllException ex)
                    {
                        // Any result code not listed here, NoAnswer included, throws at once;
                        // unlike the read loops, NoAnswer is not retried.
                        switch (ex.ResultCode)
                        {
                            case SpfResultCode.SpfServiceIsBusy:
                                System.Threading.Thread.Sleep(100);
                                if (j >= 4)
                                {
                                    throw new SpfCommunicationException(ex);
                                }
                                break;
                            // Reselect or log in and then try again; these attempts count toward
                            // the eight and do not wait, and the eighth throws.
                            case SpfResultCode.ComPortNotOnline:
                                inverter.Select(SpfController.Ens);
                                break;
                            case SpfResultCode.SpfLoginRequired:
                                if (!inverter.Login(SpfController.Ens))
                                    throw new SpfCommunicationException("avr: no login possible");
                                break;
                            default:
                                throw new SpfCommunicationException(ex);
                        }
                        if (j == 7)
                            throw new SpfCommunicationException(ex);
                        continue;
                    }

                    // Reached only after a successful check, which ends the attempts for this
                    // pass.
                    break;
                }
            }
        }

        public override void RecoverEeprom(AvrEepromX ee)
        {
            // Only an AvrEeprom408 source is used; for null or any other type the call returns and
            // changes nothing.
            var other = ee as AvrEeprom408;
            if (other == null)
                return;
            var thisArray = ToByteArray();
            var otherArray = other.ToByteArray();
            // Copies the whole parameter block, checksum word included, so the recovered block
            // matches its own checksum whenever the source's did; the other areas keep this
            // object's bytes.
            for (int i = 0x60; i <= 0x9f; i++)
            {
                thisArray[i] = otherArray[i];
            }

            // Rebuilds the struct from the patched bytes, then also takes the reload word at 0x42
            // from the source.
            eeprom = SpfTools.ConvertByteArrayToStruct<InternalEeprom>(thisArray);
            eeprom.SysReloadEnable = other.eeprom.SysReloadEnable;
        }

    }
}
