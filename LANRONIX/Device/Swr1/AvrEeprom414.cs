/*
 * Models one 512-byte EEPROM image together with its end-of-line record, and turns raw parameter
 * fields into frequencies and scaled times for the application. Every setter edits the packed
 * struct and then recomputes the checksum over the parameter block, so the stored checksum keeps
 * matching after edits. Equals, RecoverEeprom and WriteParameter work on byte offsets of the
 * packed image: 64-67 hold SysCheckByte and SysReloadEnable, 78-79 hold SysMemLayout, and 96-159
 * hold the parameter block, which starts with its checksum. WriteParameter sends the reload word
 * and the two 32-byte halves of that block back to the device, checking each by reading it back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using JalleRel.IO.Spf;
using Evravan.Industrie.LightCore;
using System.Threading;

namespace LANRONIX.Device.Swr1
{
    [Serializable]
    class AvrEeprom414 : AvrEepromX, IAvrEeprom408, IAvrEeprom414
    {
        /// <summary>
        /// Packed image whose byte offsets equal the EEPROM addresses used by WriteParameter and
        /// the Avr constants.
        /// </summary>
        private InternalEeprom eeprom;
        /// <summary>
        /// End-of-line record kept beside the image; only its article number, serial and Ok marker
        /// are used here.
        /// </summary>
        private EolData eol;

        /// <summary>
        /// Starts from an all-zero image, a default EOL record and the current time as the read
        /// time.
        /// </summary>
        internal AvrEeprom414 ()
            : base(DateTime.Now)
        {
            eeprom = new InternalEeprom();
        }
        
        private AvrEeprom414 ( InternalEeprom eeprom, EolData eol )
            : base(DateTime.Now)
        {
            this.eeprom = eeprom;
            this.eol = eol;
        }

        /// <summary>
        /// Used by Clone to keep the original read time. Both structs are copied by value, but the
        /// serial array inside EolData stays shared between the copies.
        /// </summary>
        private AvrEeprom414(InternalEeprom eeprom, EolData eol, DateTime readTime)
            : base(readTime)
        {
            this.eeprom = eeprom;
            this.eol = eol;
        }
        
        /// <summary>
        /// Overlays raw bytes onto the struct; the read time becomes the construction time.
        /// </summary>
        public AvrEeprom414 ( byte[] bytes, EolData eol )
            : this(SpfTools.ConvertByteArrayToStruct<InternalEeprom> ( bytes ), eol)
        {
        }

        /// <summary>
        /// Packed offsets are: _prod fields 0-31, _eol 32-47, _cal 48-63, Sys fields 64-95, Param
        /// fields 96-159, _syspar 160-223 and _err 224-511, giving 512 bytes in total.
        /// </summary>
        [Serializable]
        [StructLayout ( LayoutKind.Sequential, Pack = 1 )]
        struct InternalEeprom {
            /// <summary>
            /// Readonly fields are carried through unchanged; only the fields the properties edit
            /// are writable.
            /// </summary>
            private readonly ulong _prod00;
            private readonly ulong _prod01;
            private readonly ulong _prod02;
            private readonly ulong _prod03;

            private readonly ushort _eol00;
            private readonly ushort _eol01;
            private readonly byte   _eol02;
            private readonly ushort _eol03;
            private readonly ushort _eol04;
            private readonly uint   _eol05;
            private readonly byte   _eol06;
            private readonly ushort _eol07;

            private readonly ulong _cal00;
            private readonly ulong _cal01;

            /// <summary>
            /// SysCheckByte and SysReloadEnable (64-67) and SysMemLayout (78-79) are the system
            /// bytes that Equals compares.
            /// </summary>
            private readonly ushort SysCheckByte;
            public ushort SysReloadEnable;
            private readonly uint   SysLifetime;
            private readonly uint   SysWorktime;
            private readonly ushort SysWorkflow;
            private readonly ushort SysMemLayout;
            private readonly ushort SysCapFlags;
            private readonly byte   CountryParCount;
            private readonly byte   SysParCount;

            private readonly ulong _sys00;
            private readonly uint  _sys01;

            /// <summary>
            /// ParamChecksum sits at 96-97, just before the 62 bytes 98-159 that it covers, so it
            /// is not part of its own sum.
            /// </summary>
            public ushort ParamChecksum;
            private readonly byte   ParamVersion;
            private readonly byte   ParamCountryCode;
            public ushort ParamRestartTime;
            private readonly byte   _startUpShortFail;
            private readonly byte   _startUpTimeFast;
            private readonly ushort _diDtVal1;
            private readonly ushort _diDtVal2;
            private readonly ushort _diDtVal3;
            private readonly byte   _maxCurrent;
            private readonly byte   _maxCurrentTime;
            private readonly byte   _counterLn;
            public byte  ParamVoltageLowerStage1;
            public ushort ParamVoltageUpperStage1;
            public ushort ParamVoltageAverage10Min;
            public ushort ParamPeriodicTimeMaxStage1;
            public ushort ParamPeriodicTimeMinStage1;
            private readonly byte _periodeCounterMax;
            private readonly byte _phaseCounterMax;
            private readonly byte _phaseAngleMin;
            private readonly byte _phaseAngleMax;
            private readonly byte _lnTimeOutTime;
            private readonly ushort _minResistance;
            public byte ParamVoltageLowerStage1Time;
            public byte ParamVoltageLowerStage2;
            public byte ParamVoltageLowerStage2Time;
            public byte ParamVoltageUpperStage1Time;
            public ushort ParamVoltageUpperStage2;
            public byte ParamVoltageUpperStage2Time;
            public byte ParamPeriodicTimeMaxStage1Time;
            public ushort ParamPeriodicTimeMaxStage2;
            public ushort ParamPeriodicTimeMaxStage2Time;
            public byte ParamPeriodicTimeMinStage1Time;
            private readonly byte _rocofValDf;
            private readonly byte _rocofValDt;
            public byte ParamRestartVoltageLower;
            public ushort ParamRestartPeriodicTimeMin;
            public ushort ParamRestartPeriodicTimeMax;
            public ushort ParamRestartVoltageUpper;
            public ushort ParamRestartTimeAfterError;
            private readonly byte   _par13;
            private readonly uint _par14;
            private readonly ushort _par15;

            private readonly ulong _syspar10;
            private readonly ulong _syspar11;
            private readonly ulong _syspar12;
            private readonly ulong _syspar13;
            private readonly ulong _syspar14;
            private readonly ulong _syspar15;
            private readonly ulong _syspar16;
            private readonly ulong _syspar17;

            private readonly ulong _err00;
            private readonly ulong _err01;
            private readonly ulong _err02;
            private readonly ulong _err03;
            private readonly ulong _err04;
            private readonly ulong _err05;
            private readonly ulong _err06;
            private readonly ulong _err07;
            private readonly ulong _err08;
            private readonly ulong _err09;
            private readonly ulong _err0A;
            private readonly ulong _err0B;
            private readonly ulong _err0C;
            private readonly ulong _err0D;
            private readonly ulong _err0E;
            private readonly ulong _err0F;
            private readonly ulong _err10;
            private readonly ulong _err11;
            private readonly ulong _err12;
            private readonly ulong _err13;
            private readonly ulong _err14;
            private readonly ulong _err15;
            private readonly ulong _err16;
            private readonly ulong _err17;
            private readonly ulong _err18;
            private readonly ulong _err19;
            private readonly ulong _err1A;
            private readonly ulong _err1B;
            private readonly ulong _err1C;
            private readonly ulong _err1D;
            private readonly ulong _err1E;
            private readonly ulong _err1F;
            private readonly ulong _err20;
            private readonly ulong _err21;
            private readonly ulong _err22;
            private readonly ulong _err23;
        }

        public override object Clone()
		{
			return new AvrEeprom414(eeprom, eol, EepromReadTime);
		}

		#region IAvrEepromX Members

		/// <summary>
		/// Both identity values come from the EOL record, not from the image.
		/// </summary>
		public override SerialNo SerialNo
		{
			get 
            {
                return eol.GetSerialNo();
			}
		}

        public override uint ArticleNo
        {
            get
            {
                return eol.GetArticleNo();
            }
        }

		public override byte VoltageLower
		{
			// Voltages are stored unscaled, unlike the times and frequencies.
			get { return eeprom.ParamVoltageLowerStage1;  }
			set {
                eeprom.ParamVoltageLowerStage1 = value;
                UpdateChecksum();
            }
		}

        public override ushort VoltageUpper
		{
			get { return eeprom.ParamVoltageUpperStage1; }
			set {
                eeprom.ParamVoltageUpperStage1 = value;
                UpdateChecksum();
            }
		}

        public override ushort VoltageAverage
		{
			get { return eeprom.ParamVoltageAverage10Min; }
			set {
                eeprom.ParamVoltageAverage10Min = value;
                UpdateChecksum();
            }
		}

        /// <summary>
        /// The field stores a period count at 2,000,000 counts per second. For example, 50 Hz is
        /// stored as 40000 and reads back as exactly 50, while 47.5 Hz becomes 42105 and reads back
        /// as about 47.5. A stored 0 reads as NaN.
        /// </summary>
        public override float FrequencyLower
        {
            get
            {
                float freq = float.NaN;
                if (eeprom.ParamPeriodicTimeMaxStage1 > 0)
                {
                    freq = 1.0f / (eeprom.ParamPeriodicTimeMaxStage1 / 2_000_000.0f);
                }
                return freq;
            }
            set
            {
                // Rounds to the nearest count; for example, 51.5 Hz gives 38834.95, which is
                // stored as 38835.
                ushort time = (ushort)Math.Round(2_000_000.0f / value);
                eeprom.ParamPeriodicTimeMaxStage1 = time;
                UpdateChecksum();
            }
        }

        /// <summary>
        /// The upper frequency uses the minimum-period field, because a higher frequency gives a
        /// smaller count.
        /// </summary>
        public override float FrequencyUpper
        {
            get
            {
                float freq = float.NaN;
                if (eeprom.ParamPeriodicTimeMinStage1 > 0)
                {
                    freq = 1.0f / (eeprom.ParamPeriodicTimeMinStage1 / 2_000_000.0f);
                }
                return freq;
            }
            set
            {
                ushort time = (ushort)Math.Round(2_000_000.0f / value);
                eeprom.ParamPeriodicTimeMinStage1 = time;
                UpdateChecksum();
            }
        }

        public override ushort RestartTime
        {
            // RestartTime and RestartTimeAfterError are stored unscaled, unlike the stage times.
            get { return eeprom.ParamRestartTime; }
            set
            {
                eeprom.ParamRestartTime = value;
                UpdateChecksum();
            }
        }

        /// <summary>
        /// Stage times are stored in tenths, so setting 1234 stores 123 and reads back 1230, and
        /// any value below 10 becomes 0.
        /// </summary>
        public virtual ushort VoltageLowerTime
        {
            get { return (ushort)(eeprom.ParamVoltageLowerStage1Time * 10); }
            set
            {
                eeprom.ParamVoltageLowerStage1Time = (byte)(value / 10);
                UpdateChecksum();
            }
        }

        public virtual byte VoltageLowerStage2
        {
            get { return eeprom.ParamVoltageLowerStage2; }
            set
            {
                eeprom.ParamVoltageLowerStage2 = value;
                UpdateChecksum();
            }
        }

        public virtual ushort VoltageLowerStage2Time
        {
            get { return (ushort)(eeprom.ParamVoltageLowerStage2Time * 10); }
            set
            {
                eeprom.ParamVoltageLowerStage2Time = (byte)(value / 10);
                UpdateChecksum();
            }
        }

        public virtual ushort VoltageUpperTime
        {
            get { return (ushort)(eeprom.ParamVoltageUpperStage1Time * 10); }
            set
            {
                eeprom.ParamVoltageUpperStage1Time = (byte)(value / 10);
                UpdateChecksum();
            }
        }

        public virtual ushort VoltageUpperStage2
        {
            get { return eeprom.ParamVoltageUpperStage2; }
            set
            {
                eeprom.ParamVoltageUpperStage2 = value;
                UpdateChecksum();
            }
        }

        public virtual ushort VoltageUpperStage2Time
        {
            get { return (ushort)(eeprom.ParamVoltageUpperStage2Time * 10); }
            set
            {
                eeprom.ParamVoltageUpperStage2Time = (byte)(value / 10);
                UpdateChecksum();
            }
        }

        public virtual ushort FrequencyLowerTime
        {
            get { return (ushort)(eeprom.ParamPeriodicTimeMaxStage1Time * 10); }
            set
            {
                eeprom.ParamPeriodicTimeMaxStage1Time = (byte)(value / 10);
                UpdateChecksum();
            }
        }

        /// <summary>
        /// Uses the same 2,000,000-counts-per-second scaling as FrequencyLower, applied to the
        /// second stage.
        /// </summary>
        public virtual float FrequencyLowerStage2
        {
            get
            {
                float freq = float.NaN;
                if (eeprom.ParamPeriodicTimeMaxStage2 > 0)
                {
                    freq = 1.0f / (eeprom.ParamPeriodicTimeMaxStage2 / 2_000_000.0f);
                }
                return freq;
            }
            set
            {
                ushort time = (ushort)Math.Round(2_000_000.0f / value);
                eeprom.ParamPeriodicTimeMaxStage2 = time;
                UpdateChecksum();
            }
        }

        /// <summary>
        /// Unlike the other stage times, this one has a 16-bit field, so values far above 2550
        /// still fit after division by 10.
        /// </summary>
        public virtual ushort FrequencyLowerStage2Time
        {
            get { return (ushort)(eeprom.ParamPeriodicTimeMaxStage2Time * 10); }
            set
            {
                eeprom.ParamPeriodicTimeMaxStage2Time = (ushort)(value / 10);
                UpdateChecksum();
            }
        }

        public virtual ushort FrequencyUpperTime
        {
            get { return (ushort)(eeprom.ParamPeriodicTimeMinStage1Time * 10); }
            set
            {
                eeprom.ParamPeriodicTimeMinStage1Time = (byte)(value / 10);
                UpdateChecksum();
            }
        }

        public virtual ushort RestartTimeAfterError
        {
            get { return eeprom.ParamRestartTimeAfterError; }
            set
            {
                eeprom.ParamRestartTimeAfterError = value;
                UpdateChecksum();
            }
        }

        public virtual byte RestartVoltageLower
        {
            get { return eeprom.ParamRestartVoltageLower; }
            set
            {
                eeprom.ParamRestartVoltageLower = value;
                UpdateChecksum();
            }
        }

        public virtual ushort RestartVoltageUpper
        {
            get { return eeprom.ParamRestartVoltageUpper; }
            set
            {
                eeprom.ParamRestartVoltageUpper = value;
                UpdateChecksum();
            }
        }

        /// <summary>
        /// The restart band follows the same rule as stage 1: the maximum period gives its lower
        /// frequency and the minimum period its upper one.
        /// </summary>
        public virtual float RestartFrequencyLower
        {
            get
            {
                float freq = float.NaN;
                if (eeprom.ParamRestartPeriodicTimeMax > 0)
                {
                    freq = 1.0f / (eeprom.ParamRestartPeriodicTimeMax / 2_000_000.0f);
                }
                return freq;
            }
            set
            {
                ushort time = (ushort)Math.Round(2_000_000.0f / value);
                eeprom.ParamRestartPeriodicTimeMax = time;
                UpdateChecksum();
            }
        }

        public virtual float RestartFrequencyUpper
        {
            get
            {
                float freq = float.NaN;
                if (eeprom.ParamRestartPeriodicTimeMin > 0)
                {
                    freq = 1.0f / (eeprom.ParamRestartPeriodicTimeMin / 2_000_000.0f);
                }
                return freq;
            }
            set
            {
                ushort time = (ushort)Math.Round(2_000_000.0f / value);
                eeprom.ParamRestartPeriodicTimeMin = time;
                UpdateChecksum();
            }
        }

        /// <summary>
        /// SysReloadEnable lies at 66-67, outside the summed range, so its value never changes the
        /// checksum. WriteParameter writes it to address 0x42 in a step of its own.
        /// </summary>
        public override ushort ReloadEnable
        {
            set
            {
                eeprom.SysReloadEnable = value;
                UpdateChecksum();
            }
        }

		#endregion

		public override bool CheckEeprom()
		{
            // The EOL Ok marker must be 0x55 or 0x77. A default EolData from a failed read has 0
            // and fails here before the checksum is compared.
            if (eol.Ok != 0x55 && eol.Ok != 0x77)
                return false;

            return eeprom.ParamChecksum == CalculateChecksum();
		}

        /// <summary>
        /// Every setter calls this. An image loaded from bytes keeps its stored checksum until a
        /// setter or this method runs.
        /// </summary>
        public override void UpdateChecksum()
        {
            eeprom.ParamChecksum = CalculateChecksum();
        }

        /// <summary>
        /// Adds the 62 bytes 98-159 into a ushort; even if all of them are 0xFF the total is 15810,
        /// so the sum never wraps.
        /// </summary>
        protected virtual ushort CalculateChecksum()
        {
            byte[] block = ToByteArray();
            ushort checksum = 0;
            for (int i = 98; i <= 159; ++i)
                checksum += block[i];
            return checksum;
        }

        /// <summary>
        /// Every comparison, checksum and write works on this fresh byte copy of the struct.
        /// </summary>
        private byte[] ToByteArray()
        {
            return SpfTools.ConvertStructToByteArray(eeprom);
        }

        /// <summary>
        /// Compares type, article number and serial first, then only bytes 64-67, 78-79 and 96-159
        /// of the images. The read time, the _prod, _eol, _cal and _err fields and the other Sys
        /// fields may therefore differ. A null argument throws at GetType.
        /// </summary>
        public override bool Equals(AvrEepromX ee)
        {
            if (ee.GetType() != GetType())
                return false;

            AvrEeprom414 avr414 = (AvrEeprom414)ee;
            if (avr414.eol.GetArticleNo() != eol.GetArticleNo())
                return false;

            if (avr414.eol.GetSerialNo() != eol.GetSerialNo())
                return false;

            byte[] bytesThis = ToByteArray();
            byte[] bytesOther = avr414.ToByteArray();
            for (int i = 64; i <= 67; ++i)
            {
                if (bytesThis[i] != bytesOther[i])
                    return false;
            }
            for (int i = 78; i <= 79; ++i)
            {
                if (bytesThis[i] != bytesOther[i])
                    return false;
            }
            for (int i = 96; i <= 159; ++i)
            {
                if (bytesThis[i] != bytesOther[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Matches only type, article number and serial, and ignores the image contents.
        /// </summary>
        public override bool EqualsEol(AvrEepromX ee)
        {
            if (ee.GetType() != GetType())
                return false;

            AvrEeprom414 avr414 = (AvrEeprom414)ee;
            if (avr414.eol.GetArticleNo() != eol.GetArticleNo())
                return false;

            if (avr414.eol.GetSerialNo() != eol.GetSerialNo())
                return false;

            return true;
        }

        public override void Save(string appPath)
        {
            // Builds ENS_<serial>_<UTC time as yyyyMMddHHmmss>.dat inside appPath, replacing each
            // character not allowed in file names with '_'; for example, serial 12/34 becomes
            // 12_34.
            string nameOfFile = SerialNo.ToString();
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                nameOfFile = nameOfFile.Replace(c, '_');
            }
            string pathAndNameOfFile = Path.Combine(appPath, "ENS_" + nameOfFile + "_" + DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".dat");

            SaveAs(pathAndNameOfFile);
        }

        /// <summary>
        /// Writes in three steps, each checked by reading back. Step 0 writes the 2-byte
        /// SysReloadEnable at 0x42, and steps 1 and 2 write the 32-byte blocks 96-127 and 128-159,
        /// which hold the parameter block and its checksum.
        /// </summary>
        public override void WriteParameter()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();
            byte[] block = ToByteArray();


			for (int block_num = 0; block_num < 3; ++block_num)
            {
				// Each step gets up to 8 attempts; a successful attempt reaches the break at the
				// end and moves on to the next step.
				for (int retry_cnt = 0; retry_cnt < 8; ++retry_cnt)
                {
                    try
                    {
                        bool is_ok = true;
                        if (block_num == 0)
                        {
							spf.WriteMemory(SpfMemoryPage.Eeprom, 0x42, eeprom.SysReloadEnable);

							ushort sys_reload_enable = spf.ReadMemory<ushort>(SpfMemoryPage.Eeprom, 0x42);

                            if (sys_reload_enable != eeprom.SysReloadEnable)
                                is_ok = false;
                        }
                        else
                        {
                            byte[] write_block = new byte[32];

                            // Step 1 copies from offset 96 and step 2 from offset 128; both fit in
                            // the byte address that the write takes.
                            Array.Copy(block, 96 + ((block_num - 1) * 32), write_block, 0, 32);

							spf.WriteMemory(SpfMemoryPage.Eeprom, (byte)(96 + (block_num - 1) * 32), write_block);

							byte[] read_block = spf.ReadMemory(SpfMemoryPage.Eeprom, (byte)(96 + (block_num - 1) * 32), 32);

                            for (int byte_num = 0; byte_num < 32; ++byte_num)
                            {
                                if (write_block[byte_num] != read_block[byte_num])
                                {
                                    is_ok = false;
                                }
                            }
                        }
                        // A read-back mismatch waits 100 ms and tries again, but a mismatch on the
                        // fifth or a later attempt throws instead.
                        if (!is_ok)
                        {
                            System.Threading.Thread.Sleep(100);
							if (retry_cnt >= 4)
                                throw new SpfCommunicationException("unable to write parameters to eeprom");
                            continue;
                        }
                    }
                    catch (SpfDllException ex)
                    {
						// Undefined results are retried after 100 ms until the fifth attempt. A
						// port that is not online reselects the Ens controller, and a required
						// login logs in before retrying. Any other code, or a failed login, aborts
						// with SpfCommunicationException.
						switch ( ex.ResultCode ) {
							case SpfResultCode.Undefined: {	
								System.Threading.Thread.Sleep(100);
                                if (retry_cnt >= 4)
                                    throw new SpfCommunicationException(ex);
							}
							break;
						case SpfResultCode.ComPortNotOnline: {
								inverter.Select(SpfController.Ens);
							}
							break;
						case SpfResultCode.SpfLoginRequired: {
                                if (!inverter.Login(SpfController.Ens))
                                    throw new SpfCommunicationException("avr: no login possible");
							}
							break;
						default: {
                                throw new SpfCommunicationException(ex);
							}
						}
                        // The reselect and login cases have no limit of their own, so a failure on
                        // the eighth attempt ends the loop with an exception.
                        if (retry_cnt == 7)
                            throw new SpfCommunicationException(ex);
                        continue;
                    }
                    break;
				}
			}
        }

        /// <summary>
        /// Copies the parameter block 96-159, checksum included, and SysReloadEnable from another
        /// AvrEeprom414, keeping everything else; any other type, or null, is ignored. The checksum
        /// is copied rather than recomputed, so it matches only if it matched in the source.
        /// </summary>
        public override void RecoverEeprom(AvrEepromX ee)
        {
            AvrEeprom414 avr = ee as AvrEeprom414;
            if (avr == null)
                return;

            byte[] block1 = ToByteArray();
            byte[] block2 = avr.ToByteArray();
            for (int i = 96; i <= 159; ++i)
            {
                block1[i] = block2[i];
            }
            eeprom = SpfTools.ConvertByteArrayToStruct<InternalEeprom>(block1);
            eeprom.SysReloadEnable = avr.eeprom.SysReloadEnable;
        }
	}
}
