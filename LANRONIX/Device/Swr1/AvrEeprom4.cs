using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using JalleRel.IO.Spf;

using System.Globalization;

using Evravan.Industrie.LightCore;

namespace LANRONIX.Device.Swr1
{
	/// <summary>
	/// Wraps the AVR eeprom (serial device class SWR1)
	/// </summary>
	[Serializable()]
	class AvrEeprom4 : AvrEepromX
	{
		#region members

		/// <summary>
		/// AVR eeprom structure
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		[Serializable()]
		private struct InternalEeprom
		{
			// 64 byte production data

			private readonly ulong _prod00;
			private readonly ulong _prod01;
			private readonly ulong _prod02;
			private readonly ulong _prod03;

			// 32 byte eol data

			private readonly ushort EolHwIndex;
			private readonly ushort EolSwIndex;

			public readonly byte EolSerialYear;
			public readonly ushort EolSerialDayTour;
			public readonly ushort EolSerialNo;

			public readonly uint EolArticleNo;

			public readonly byte EolOk;

			private readonly ushort _eol00;

			// 16 byte calibration data

			private readonly ulong _cal00;
			private readonly ulong _cal01;

			// 32 byte system data

			private readonly ushort SysCheckByte;
			public ushort SysReloadEnable;
			private readonly uint SysLifetime;
			private readonly uint SysWorktime;
			private readonly ushort SysWorkflow;
			private readonly ushort SysMemLayout;
			private readonly ushort SysCapFlags;
			private readonly byte CountryParCount;
			private readonly byte SysParCount;
			private readonly ulong _sys00;
			private readonly uint _sys01;

			// 32 byte parameter data

			public ushort ParamChecksum;
			private readonly ushort ParamVersion;
			public ushort ParamRestartTime;
			private readonly ulong _par00;
			private readonly ushort _par01;
			private readonly byte _par02;

			public byte ParamVoltageLower;
			public ushort ParamVoltageUpper;
			public ushort ParamVoltageAverage;
			public ushort ParamPeriodicTimeMax;
			public ushort ParamPeriodicTimeMin;

			private readonly ulong _par10;
			private readonly ulong _par11;
			private readonly ulong _par12;
			private readonly ulong _par13;
			private readonly uint _par14;
			private readonly ushort _par15;

			// 64 byte reserved for additional parameters
			// corrected by ChangeReportData getReportData()
			// firmware uses these bytes as function values

			private readonly ulong _syspar10;
			private readonly ulong _syspar11;
			private readonly ulong _syspar12;
			private readonly ulong _syspar13;
			private readonly ulong _syspar14;
			private readonly ulong _syspar15;
			private readonly ulong _syspar16;
			private readonly ulong _syspar17;

			// 192 byte reserved (zeroed in eeprom)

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
		};

		private InternalEeprom eeprom;
		#endregion

		#region constructor

		/// <summary>
		/// Default constructor.
		/// For serialization purpose only.
		/// </summary>
		private AvrEeprom4() : base(DateTime.Now)
		{
			// A zeroed struct would fail CheckEeprom, since EolOk is 0. It must be filled by
			// deserialization.
			this.eeprom = new InternalEeprom();
		}

		/// <summary>
		/// Standard constructor
		/// </summary>
		private AvrEeprom4(AvrEeprom4.InternalEeprom eeprom) : base(DateTime.Now)
		{
			this.eeprom = eeprom;
		}

		private AvrEeprom4(AvrEeprom4.InternalEeprom eeprom, DateTime readTime) : base(readTime)
		{
			this.eeprom = eeprom;
		}

		/// <summary>
		/// Standard constructor
		/// </summary>
		public AvrEeprom4(byte[] bytes) : this(SpfTools.ConvertByteArrayToStruct<InternalEeprom>(bytes)) { }

		#endregion

		#region clone

		/// <summary>
		/// Clones this object.
		/// </summary>
		/// <returns>Clone of this object</returns>
		public override object Clone()
		{
			// The struct is copied by value, so the clone and the original do not share eeprom
			// data. The read time is kept instead of taking the current time.
			return new AvrEeprom4(eeprom, EepromReadTime);
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets the serial number
		/// </summary>
		public override SerialNo SerialNo
		{
			get
			{
				// Each 16-bit field is passed low byte first, then high byte.
				return new SerialNoOld(new byte[]
					{
						eeprom.EolSerialYear,
						(byte)(eeprom.EolSerialDayTour % 256),
						(byte)(eeprom.EolSerialDayTour / 256),
						(byte)(eeprom.EolSerialNo % 256),
						(byte)(eeprom.EolSerialNo / 256)
					});
			}
		}

		/// <summary>
		/// Gets the article number as an 8 digit nr.
		/// </summary>
		public override uint ArticleNo
		{
			get
			{
				if ((eeprom.EolArticleNo & 15u) > 9) throw new InvalidArticleNoException();
				if ((eeprom.EolArticleNo >> 4 & 15u) > 9) throw new InvalidArticleNoException();
				if ((eeprom.EolArticleNo >> 8 & 15u) > 9) throw new InvalidArticleNoException();
				if ((eeprom.EolArticleNo >> 12 & 15u) > 9) throw new InvalidArticleNoException();
				if ((eeprom.EolArticleNo >> 16 & 15u) > 9) throw new InvalidArticleNoException();
				if ((eeprom.EolArticleNo >> 20 & 15u) > 9) throw new InvalidArticleNoException();
				if ((eeprom.EolArticleNo >> 24 & 15u) > 9) throw new InvalidArticleNoException();
				if ((eeprom.EolArticleNo >> 28 & 15u) > 9) throw new InvalidArticleNoException();

				return eeprom.EolArticleNo;
			}
		}

		/// <summary>
		/// Gets or sets lower voltage limit in percent
		/// </summary>
		public override byte VoltageLower
		{
			get
			{
				return eeprom.ParamVoltageLower;
			}
			set
			{
				// Every parameter setter recalculates the checksum right away, so the in-memory
				// image always passes CheckEeprom's checksum test before WriteParameter.
				eeprom.ParamVoltageLower = value; UpdateChecksum();
			}
		}

		/// <summary>
		/// Gets or sets upper voltage limit in percent
		/// </summary>
		public override ushort VoltageUpper
		{
			get
			{
				return eeprom.ParamVoltageUpper;
			}
			set
			{
				eeprom.ParamVoltageUpper = value;  UpdateChecksum();
			}
		}

		/// <summary>
		/// Gets or sets average voltage limit in percent
		/// </summary>
		public override ushort VoltageAverage
		{
			get
			{
				return eeprom.ParamVoltageAverage;
			}
			set
			{
				eeprom.ParamVoltageAverage = value;  UpdateChecksum();
			}
		}

		/// <summary>
		/// Gets or sets lower frequency limit in Herz
		/// </summary>
		public override float FrequencyLower
		{
			get
			{
				float frequency = float.NaN;

				// A zero period would divide by zero, so it is reported as NaN.
				if (eeprom.ParamPeriodicTimeMax > 0)
					frequency = 1 / (eeprom.ParamPeriodicTimeMax / 2000000f);

				return frequency;
			}
			set
			{
				// The limit is stored as a period in 2 MHz ticks. 47.5 Hz gives 2000000 / 47.5 =
				// 42105.26, rounded to 42105, which reads back as about 47.5006 Hz. Below about
				// 30.52 Hz the result exceeds ushort.MaxValue.
				ushort freqVal = (ushort)Math.Round(2000000f / value, 0);
				eeprom.ParamPeriodicTimeMax = freqVal; UpdateChecksum();
			}
		}

		/// <summary>
		/// Gets or sets upper frequency limit in Herz
		/// </summary>
		public override float FrequencyUpper
		{
			get
			{
				float frequency = float.NaN;

				if (eeprom.ParamPeriodicTimeMin > 0)
					frequency = 1 / (eeprom.ParamPeriodicTimeMin / 2000000f);

				return frequency;
			}
			set
			{
				// With the same 2 MHz tick, the upper frequency is the shorter period. 50 Hz gives
				// 40000 ticks.
				ushort freqVal = (ushort)Math.Round(2000000f / value, 0);
				eeprom.ParamPeriodicTimeMin = freqVal; UpdateChecksum();
			}
		}

		/// <summary>
		/// Gets or sets power up delay in seconds
		/// </summary>
		public override ushort RestartTime
		{
			get
			{
				return eeprom.ParamRestartTime;
			}
			set
			{
				eeprom.ParamRestartTime = value; UpdateChecksum();
			}
		}

		/// <summary>
		/// Sets the member variable 'SysReloadEnable' to the specified level
		/// </summary>
		public override ushort ReloadEnable
		{
			set
			{
				// 0x42 is outside the checksummed range, so the checksum does not change here. The
				// call keeps all setters alike.
				eeprom.SysReloadEnable = value; UpdateChecksum();
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Check if eeprom is valid
		/// </summary>
		public override bool CheckEeprom()
		{
			int value;
            #region article number test
            try
            {
                // The hex text of a BCD field, parsed as decimal, gives its value: year byte 0x15
                // becomes "15" and then 15. A nibble from A to F makes the text non-decimal, so
                // Parse throws and the catch below returns false.
                value = Int32.Parse(eeprom.EolSerialYear.ToString("X", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				if ((value < 5) || (value > 99)) return false;

                // Only the low 12 bits, three BCD digits, hold the day, which must be 1 to 366.
                // The top nibble is not part of it.
                value = Int32.Parse((eeprom.EolSerialDayTour & 0xFFF).ToString("X", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				if ((value < 1) || (value > 366)) return false;

                value = Int32.Parse(eeprom.EolSerialNo.ToString("X", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				if ((value < 1) || (value > 9999)) return false;

                // The result is not range-checked. This parse only rejects an article number with
                // a non-BCD nibble; eight decimal digits always fit in an int.
                value = Int32.Parse(eeprom.EolArticleNo.ToString("X", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return false;
            }
			#endregion

			// EolOk must hold one of the two marker values, or the EOL block is treated as not
			// written.
			if ((eeprom.EolOk != 0x55) && (eeprom.EolOk != 0x77)) return false;
			// A mismatch means the parameter block was changed without UpdateChecksum, or the
			// memory is corrupt.
			return (eeprom.ParamChecksum == CalculateChecksum());
		}

		/// <summary>
		/// Calculate new checksum an write it to the eeprom
		/// </summary>
		public override void UpdateChecksum()
		{
			eeprom.ParamChecksum = CalculateChecksum();
		}

		/// <summary>
		/// Calculate the checksum over all the parameters of eeprom
		/// </summary>
		protected virtual ushort CalculateChecksum()
		{
			byte[] bytes = ToByteArray();
			ushort checksum = 0;

			// The sum runs over 0x62..0x9F, the parameter block without its own checksum word at
			// 0x60..0x61. At most 62 * 255 = 15810, so the ushort never wraps.
			for (int i = 0x62; i <= 0x9F; i++)
				checksum += bytes[i];
			return checksum;
		}

		/// <summary>
		/// Copies the eeprom to a byte array.
		/// </summary>
		/// <returns>eeprom as byte array</returns>
		private byte[] ToByteArray()
		{
			return SpfTools.ConvertStructToByteArray(eeprom);
		}

		/// <summary>
		/// Checks if two AvrEeprom objects are equal except:
		/// - checksum (could be different because of a wrong formula in old FW version) 
		/// - system parameter offset 0x07 (ENS Situation 2)
		/// </summary>
		/// <param name="ee">AvrEeprom to compare with</param>
		/// <returns>True, if the objects are equal; False otherwise</returns>
		public override bool Equals(AvrEepromX ee)
		{
			if (ee.GetType() != this.GetType()) return false;

			AvrEeprom4 cmpEe = (AvrEeprom4)ee;

			// test EOL
			if (cmpEe.eeprom.EolArticleNo != this.eeprom.EolArticleNo) return false;
			if (cmpEe.eeprom.EolSerialYear != this.eeprom.EolSerialYear) return false;
			if (cmpEe.eeprom.EolSerialDayTour != this.eeprom.EolSerialDayTour) return false;
			if (cmpEe.eeprom.EolSerialNo != this.eeprom.EolSerialNo) return false;


			// test calibration
			byte[] cmpBytes = cmpEe.ToByteArray();
			byte[] thisBytes = this.ToByteArray();
			// Bytes 0x30..0x3F hold the calibration data.
			for (int i = 0x30; i <= 0x3F; i++)
			{
				if (thisBytes[i] != cmpBytes[i])
					return false;
			}

			// test system
			for (int i = 0x40; i <= 0x43; i++)
			{
				if (thisBytes[i] != cmpBytes[i])
					return false;
			}

			// test system (without system checksum at kUNI-index 0x07, see ENS situation 2a)
			for (int i = 0x4e; i <= 0x4F; i++)
			{
				if (thisBytes[i] != cmpBytes[i])
					return false;
			}

			// test parameters (without their checksum at 0x60..0x61)
			for (int i = 0x62; i <= 0x9F; i++)  
			{
				if (thisBytes[i] != cmpBytes[i]) 
					return false;
			}

			return true;
		}

		/// <summary>
		/// Checks if two AvrEeprom objects EOL data are equal
		/// </summary>
		/// <param name="ee">AvrEeprom to compare with</param>
		/// <returns>True, if the objects are equal; False otherwise</returns>
		public override bool EqualsEol(AvrEepromX ee)
		{
			if (ee.GetType() != this.GetType()) return false;

			AvrEeprom4 cmpEe = (AvrEeprom4)ee;

			// test EOL
			if (cmpEe.eeprom.EolArticleNo != this.eeprom.EolArticleNo) return false;
			if (cmpEe.eeprom.EolSerialYear != this.eeprom.EolSerialYear) return false;
			if (cmpEe.eeprom.EolSerialDayTour != this.eeprom.EolSerialDayTour) return false;
			if (cmpEe.eeprom.EolSerialNo != this.eeprom.EolSerialNo) return false;
			return true;
		}

		/// <summary>
		/// Saves the actual Eeprom instance to the specified file
		/// </summary>
		/// <param name="appPath">application path</param>
		public override void Save(string appPath)
		{
			// The file name is article number, then year (2 hex digits), day (3) and serial (4),
			// then a UTC timestamp, so backups of one unit sort by time. Second resolution means
			// two saves within one second get the same name.
			string path = Path.Combine(appPath,
				"ENS_"
					+ Const.GetArticleNoText(eeprom.EolArticleNo)
					+ eeprom.EolSerialYear.ToString("X2", CultureInfo.InvariantCulture)
					+ (eeprom.EolSerialDayTour & 0xFFF).ToString("X3", CultureInfo.InvariantCulture)
					+ eeprom.EolSerialNo.ToString("X4", CultureInfo.InvariantCulture)
					+ "_"
					+ DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)
					+ ".dat");

			SaveAs(path);
		}

		/// <summary>
		/// Writes the eeprom parameters to ENS
		/// </summary>
		public override void WriteParameter()
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();

			byte[] bytes = ToByteArray();

			// Pass 0 writes only SysReloadEnable at 0x42. Passes 1 and 2 write the two 32-byte
			// halves of the parameter block, 0x60..0x7F and 0x80..0x9F. Every pass is read back
			// and compared.
			for (int i = 0; i < 3; i++)
			{
				for (int retry = 0; retry < 8; retry++)
				{
					try
					{
						bool success = true;

						if (i == 0)
						{
							// Page 0, address 0 is eeprom address 0x42
							spf.WriteMemory(SpfMemoryPage.Eeprom, 0x42, eeprom.SysReloadEnable);
							ushort value = spf.ReadMemory<ushort>(SpfMemoryPage.Eeprom, 0x42);
							if (value != eeprom.SysReloadEnable)
							{
								success = false;
							}
						}
						else
						{
							// Page 0, address 0 is eeprom address 0x60
							byte[] parameter = new byte[32];
							// The data comes from the snapshot taken above, so changes made after
							// this method starts are not written.
							Array.Copy(bytes, 0x60 + (i - 1) * 32, parameter, 0, 32);
							// The address is cast to a byte. 0x60 and 0x80 both fit, but this
							// addressing cannot reach past 0xFF.
							spf.WriteMemory(SpfMemoryPage.Eeprom, (byte)(0x60 + (i - 1) * 32), parameter);

							byte[] readBack = spf.ReadMemory(SpfMemoryPage.Eeprom, (byte)(0x60 + (i - 1) * 32), 32);
							for (int j = 0; j < 32; j++)
							{
								if (parameter[j] != readBack[j])
								{
									success = false;
								}
							}
						}

						if (!success)
						{
							Thread.Sleep(100);
							// A failed verify or a timeout throws from the fifth attempt on
							// (retry 4), after a 100 ms pause each time.
							if (retry >= 4)
							{
								throw new SpfCommunicationException("unable to write parameters to eeprom");
							}
							// Retries the same pass. The break at the end of the try is reached
							// only after a verified write.
							continue;
						}
					}
					catch (SpfDllException e)
					{
						switch (e.ResultCode)
						{
							case SpfResultCode.NoAnswer:
								Thread.Sleep(100);
								if (retry >= 4)
								{
									throw new SpfCommunicationException(e);
								}
								break;
							// Selecting or logging in to the AVR retries the same pass, which
							// also uses up one of the eight attempts; the eighth throws.
							case SpfResultCode.ComPortNotOnline:
								inverter.Select(SpfController.Ens);
								break;
							case SpfResultCode.SpfLoginRequired:
								if (!inverter.Login(SpfController.Ens))
								{
									throw new SpfCommunicationException("avr: no login possible");
								}
								break;
							default:
								throw new SpfCommunicationException(e);
						}
						if (retry == 7)
							throw new SpfCommunicationException(e);
						continue;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Recovers the eeprom with the the serial number, country code, calibration and system data from
		/// the backup eeprom
		/// </summary>
		/// <param name="ee">backup eeprom</param>
		public override void RecoverEeprom(AvrEepromX ee)
		{
			AvrEeprom4 backup = ee as AvrEeprom4;

			if (backup == null)
				return;

			byte[] bytesActual = this.ToByteArray();
			byte[] bytesBackup = backup.ToByteArray();

			// Only the parameter block 0x60..0x9F is taken from the backup, its checksum word
			// included. The backup's checksum therefore stays in step with the copied parameters.
			// EOL, calibration and system data stay as read.
			for (int i = 0x60; i <= 0x9F; i++)
			{
				bytesActual[i] = bytesBackup[i]; 
			}

			eeprom = SpfTools.ConvertByteArrayToStruct<InternalEeprom>(bytesActual);
			// SysReloadEnable at 0x42 lies outside the checksummed range, so it can be copied
			// without recalculating the checksum.
			eeprom.SysReloadEnable = backup.eeprom.SysReloadEnable;
		}
		#endregion
	}
}
