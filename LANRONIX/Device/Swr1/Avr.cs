/*
 * Reads configuration and end-of-line data from the controller behind the Spf connection and
 * chooses which EEPROM reader to use from the stored memory layout byte. Each direct device access
 * resolves Spf and Inverter from the container and runs inside the inverter transaction's
 * WithRetry for the Ens controller. ReadEeprom, ReadCapFlags and ReadFunctionFlags first call
 * ReadMemLayout, so detecting the layout costs its own retried read before the main one.
 * LoadEepromFromFile restores an image written by AvrEepromX.SaveAs and converts the legacy
 * AvrEeprom type on the way.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using JalleRel.IO.Spf;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Device.Swr1
{
    class Avr
    {
        /// <summary>
        /// These are byte addresses in the EEPROM page. In the packed AvrEeprom414 image, 0x4E,
        /// 0x62 and 0x63 fall on SysMemLayout, ParamVersion and ParamCountryCode.
        /// </summary>
        const byte _SPF_EEPROM_MEM_LAYOUT = 0x4E;
        const byte _SPF_EEPROM_COUNTRY_VERSION = 0x62;
        const byte _SPF_EEPROM_COUNTRY_CODE = 0x63;
        const byte _SPF_EEPROM_FUNCTION_FLAGS = 0x9E;

        const byte _SPF_TABLE_EOLDATA = 0x02;
        const byte _SPF_TABLE_WATCHDOG = 0x42;
        const ushort _SPF_TABLE_EEVALID = 0x043C;

        public virtual ushort ReadCapFlags()
        {
            var helper = ContainerProvider.Get().Resolve<AvrEepromHelper>();

            AvrMemoryLayout ml = ReadMemLayout();

            // Layout0 and any layout value not listed fall through to NotSupportedException;
            // layouts 1 to 6 share the same capability read.
            switch (ml) {
                case AvrMemoryLayout.Layout1:
                case AvrMemoryLayout.Layout2:
                case AvrMemoryLayout.Layout3:
                case AvrMemoryLayout.Layout4:
                case AvrMemoryLayout.Layout5:
                case AvrMemoryLayout.Layout6:
                    return helper.ReadCapFlags4();

            }

            throw new NotSupportedException();
        }

        public virtual AvrEepromX ReadEeprom()
		{
            var helper = ContainerProvider.Get().Resolve<AvrEepromHelper>();

            AvrMemoryLayout ml = ReadMemLayout();

			// Layouts 3, 4 and 5 share one reader, and any layout value not listed here throws
			// NotSupportedException.
			switch ( ml ) {
				case AvrMemoryLayout.Layout0: {
						return helper.ReadEeprom3();
					}

				case AvrMemoryLayout.Layout1: {
						return helper.ReadEeprom4();
					}

                case AvrMemoryLayout.Layout2:
                    {
                        return helper.ReadEeprom402();
                    }

                case AvrMemoryLayout.Layout3:
                case AvrMemoryLayout.Layout4:
                case AvrMemoryLayout.Layout5:
                    {
                        return helper.ReadEeprom408();
                    }

                case AvrMemoryLayout.Layout6:
                    {
                        return helper.ReadEeprom414();
                    }
            }

            throw new NotSupportedException();
		}

		public virtual AvrEepromX LoadEepromFromFile(string path)
		{
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            // Simple assembly style matches the one SaveAs writes with, and the custom binder
            // resolves the type names stored in the file.
            var formatter = new BinaryFormatter
            {
                AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
                Binder = new AvrEepromDeserializationBinder()
            };
            using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
                // A missing file throws from File.Open, and a stream holding an object that is
                // neither AvrEeprom nor AvrEepromX throws InvalidCastException at the final cast.
                object eeprom = formatter.Deserialize(fs);
				if ( eeprom is AvrEeprom ) {	//Umwandeln
					return AvrEeprom3.FromOldAvrEeprom ( (AvrEeprom)eeprom );
				}
				return (AvrEepromX)eeprom;
			}
		}

        public virtual AvrCountryCode ReadCountryCode()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();

			return inverter.Transaction.WithRetry(SpfController.Ens, () => 
            {
                byte country_code = spf.ReadMemory<byte>(SpfMemoryPage.Eeprom, _SPF_EEPROM_COUNTRY_CODE);

                // A byte that names no AvrCountryCode member maps to Unknown, so callers never
                // receive an undefined enum value.
                if (!Enum.IsDefined(typeof(AvrCountryCode), country_code))
                    return AvrCountryCode.Unknown;
                return (AvrCountryCode)country_code;
            });  
        }

        public virtual byte ReadCountryVersion()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Ens, () => 
            {
            	return spf.ReadMemory<byte>(SpfMemoryPage.Eeprom, _SPF_EEPROM_COUNTRY_VERSION);
            });  
        }

        public virtual AvrMemoryLayout ReadMemLayout()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Ens, () => 
            {
                // Casts the raw byte without checking it, so an unlisted value reaches the
                // callers' switch statements and ends in NotSupportedException or
                // AvrFunctionFlags.None.
                return (AvrMemoryLayout)spf.ReadMemory<byte>(SpfMemoryPage.Eeprom, _SPF_EEPROM_MEM_LAYOUT);
            });
        }

        public virtual AvrFunctionFlags ReadFunctionFlags()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();

            // The layout is read in its own retried transaction before the flags read. Only
            // Layout4 to Layout6 read the 16-bit flags word; all other layouts report None without
            // touching the device.
            var memLayout = ReadMemLayout();

			return inverter.Transaction.WithRetry(SpfController.Ens, () => 
            {
                switch (memLayout)
                {
                    case AvrMemoryLayout.Layout4:
                    case AvrMemoryLayout.Layout5:
                    case AvrMemoryLayout.Layout6:

                        return (AvrFunctionFlags)spf.ReadMemory<ushort>(SpfMemoryPage.Eeprom, _SPF_EEPROM_FUNCTION_FLAGS);

                    default:
                        return AvrFunctionFlags.None;
                }  
            });
        }

		public virtual bool IsEepromValid()
		{
            var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();
            // Only a stored 1 counts as valid; 0 or any other byte gives false.
            return inverter.Transaction.WithRetry(SpfController.Ens, () => spf.ReadTable<byte>( _SPF_TABLE_EEVALID ) == 1 
            );
		}

		public void ResetWatchdog()
		{
            var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();
			// Because the handler discards every error, the caller cannot tell whether the three
			// bytes were written.
			inverter.Transaction.WithRetry(SpfController.Ens, 
				() => spf.WriteTable( _SPF_TABLE_WATCHDOG, new byte[] { 0xbb, 0xfe, 0x01 } ),
                _ => { } //keine Exceptions durchreichen, sonst sieht man den Dialog nicht
			);
		}

		public virtual EolData ReadEolData()
		{
            var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();
			// On failure this returns a zeroed EolData whose Ok is 0, which
			// AvrEeprom414.CheckEeprom then rejects.
			return inverter.Transaction.WithRetry(SpfController.Ens, 
				() => spf.ReadTable<EolData>( _SPF_TABLE_EOLDATA, (byte)0x01 ),
                _ => default(EolData) //keine Exceptions durchreichen, sonst sieht man den Dialog nicht
				);
		}
	}	
}
