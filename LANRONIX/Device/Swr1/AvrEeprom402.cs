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
	class AvrEeprom402: AvrEepromX
	{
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

			private readonly ushort _eol00;
			private readonly ushort _eol01;
			private readonly byte _eol02;
			private readonly ushort _eol03;
			private readonly ushort _eol04;
			private readonly uint _eol05;
			private readonly byte _eol06;
			private readonly ushort _eol07;
			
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
		/// <summary>
		/// EOL data is held separately here. Serial number, article number and EolOk come from it,
		/// not from the raw EOL bytes.
		/// </summary>
		private EolData eol;

		/// <summary>
		/// Default constructor.
		/// For serialization purpose only.
		/// </summary>
		private AvrEeprom402()
			: base(DateTime.Now)
		{
			this.eeprom = new InternalEeprom();
		}

		/// <summary>
		/// Standard constructor
		/// </summary>
		private AvrEeprom402(AvrEeprom402.InternalEeprom eeprom, EolData eol)
			: base(DateTime.Now)
		{
			this.eeprom = eeprom;
			this.eol = eol;
		}

		private AvrEeprom402(AvrEeprom402.InternalEeprom eeprom, EolData eol, DateTime readTime)
			: base(readTime)
		{
			this.eeprom = eeprom;
			this.eol = eol;
		}

		/// <summary>
		/// Standard constructor
		/// </summary>
		public AvrEeprom402(byte[] bytes, EolData eol)
			: this(SpfTools.ConvertByteArrayToStruct<InternalEeprom>(bytes), eol)
		{ }

		/// <summary>
		/// Clones this object.
		/// </summary>
		/// <returns>Clone of this object</returns>
		public override object Clone()
		{
			return new AvrEeprom402(eeprom, eol, EepromReadTime);
		}

		/// <summary>
		/// Gets the serial number
		/// </summary>
		public override SerialNo SerialNo
		{
			get
			{
				return eol.GetSerialNo();
			}
		}

		/// <summary>
		/// Gets the article number as an 8 digit nr.
		/// </summary>
		public override uint ArticleNo
		{
			get
			{
				return eol.GetArticleNo();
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
				eeprom.ParamVoltageUpper = value; UpdateChecksum();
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
				eeprom.ParamVoltageAverage = value; UpdateChecksum();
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

				if (eeprom.ParamPeriodicTimeMax > 0)
					frequency = 1 / (eeprom.ParamPeriodicTimeMax / 2000000f);

				return frequency;
			}
			set
			{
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
				eeprom.SysReloadEnable = value; UpdateChecksum();
			}
		}

		/// <summary>
		/// Check if eeprom is valid
		/// </summary>
		public override bool CheckEeprom()
		{
			// Only the EOL marker and the parameter checksum are checked. There are no
			// serial-number range checks in this variant.
			if ((eol.Ok != 0x55) && (eol.Ok != 0x77)) return false;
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

			// The range matches AvrEeprom4: 0x62..0x9F, excluding the checksum word at 0x60.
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

			AvrEeprom402 cmpEe = (AvrEeprom402)ee;

			// test EOL
			if (cmpEe.eol.GetArticleNo() != this.eol.GetArticleNo()) return false;
			if (cmpEe.eol.GetSerialNo() != this.eol.GetSerialNo()) return false;

			byte[] cmpBytes = cmpEe.ToByteArray();
			byte[] thisBytes = this.ToByteArray();

			// test system
			for (int i = 0x40; i <= 0x43; i++)
			{
				if (thisBytes[i] != cmpBytes[i])
					return false;
			}

			for (int i = 0x4E; i <= 0x4F; i++)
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

			AvrEeprom402 cmpEe = (AvrEeprom402)ee;

			// test EOL
			if (cmpEe.eol.GetArticleNo() != this.eol.GetArticleNo()) return false;
			if (cmpEe.eol.GetSerialNo() != this.eol.GetSerialNo()) return false;
			return true;
		}

		/// <summary>
		/// Saves the actual Eeprom instance to the specified file
		/// </summary>
		/// <param name="appPath">application path</param>
		public override void Save(string appPath)
		{
			// The serial text may contain characters that are not allowed in a file name. Each one
			// is replaced by '_' so that Path.Combine and SaveAs accept it.
			string serialNo = this.SerialNo.ToString();
			char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
			foreach (char ch in invalidFileNameChars)
				serialNo = serialNo.Replace(ch,'_');

			// neue Eol-Version, wo die Seriennummer direkt im Klartext herausgelesen wird
			string path = Path.Combine(appPath,
				"ENS_" + serialNo + "_" + DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".dat");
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

			// The sequence matches AvrEeprom4: 0x42 first, then 0x60..0x7F and 0x80..0x9F, each
			// read back. A failed verify or a timeout throws from the fifth attempt on.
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
							Array.Copy(bytes, 0x60 + (i - 1) * 32, parameter, 0, 32);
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
							if (retry >= 4)
							{
								throw new SpfCommunicationException("unable to write parameters to eeprom");
							}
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
			AvrEeprom402 backup = ee as AvrEeprom402;

			if (backup == null)
				return;

			byte[] bytesActual = this.ToByteArray();
			byte[] bytesBackup = backup.ToByteArray();

			// Only the parameter block, checksum included, comes from the backup. SysReloadEnable
			// is outside the checksum range and is copied directly afterwards.
			for (int i = 0x60; i <= 0x9F; i++)
			{
				bytesActual[i] = bytesBackup[i];
			}

			eeprom = SpfTools.ConvertByteArrayToStruct<InternalEeprom>(bytesActual);
			eeprom.SysReloadEnable = backup.eeprom.SysReloadEnable;
		}
	}
}
