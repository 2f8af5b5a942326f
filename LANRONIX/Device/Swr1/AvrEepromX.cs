/*
 * Base type for EEPROM images: subclasses supply the typed parameters, checksum, comparison and
 * device write. This class keeps the read time, orders images by it, and saves an image with
 * BinaryFormatter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Evravan.Industrie.LightCore;
using JalleRel.IO.Spf;

namespace LANRONIX.Device.Swr1
{
	[Serializable]
    abstract class AvrEepromX : ICloneable
	{
		private DateTime eepromReadTime;

		public abstract object Clone();

		public abstract SerialNo SerialNo { get; }
        public abstract uint ArticleNo { get; }

        public abstract byte VoltageLower { get; set; }
        public abstract ushort VoltageUpper { get; set; }
        public abstract ushort VoltageAverage { get; set; }

        public abstract float FrequencyLower { get; set; }
        public abstract float FrequencyUpper  { get; set; }

        public abstract ushort RestartTime { get; set; }

        public abstract ushort ReloadEnable { set; }

        public abstract bool CheckEeprom();
        public abstract void UpdateChecksum();
        public abstract void Save(string appPath);
        public abstract bool Equals(AvrEepromX ee);
        public abstract bool EqualsEol(AvrEepromX ee);

        public abstract void WriteParameter();
        public abstract void RecoverEeprom(AvrEepromX ee);

		public class ReadTimeComparer : IComparer<AvrEepromX>
		{
			/// <summary>
			/// Sorts by read time, oldest first; a null image throws.
			/// </summary>
			public int Compare(AvrEepromX x, AvrEepromX y)
			{
				return x.eepromReadTime.CompareTo(y.eepromReadTime);
			}
		}

		private AvrEepromX()
		{
			eepromReadTime = DateTime.Now;
		}

		protected AvrEepromX(DateTime readTime)
		{
			eepromReadTime = readTime;
		}

		public DateTime EepromReadTime
		{
			get { return eepromReadTime; }
		}

		protected void SaveAs ( string path ) {
            if ( path == null ) {
                throw new ArgumentNullException ( "path" );
            }
            var formatter = new BinaryFormatter {
                AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple
            };
            // FileMode.Create replaces an existing file, and Avr.LoadEepromFromFile reads this
            // format back using the same Simple assembly style.
            using ( var fs = File.Open ( path, FileMode.Create ) ) {
                formatter.Serialize ( fs, this );
            }
        }

		public override string ToString()
		{
			// Shows only the date part of the read time, in the current culture's long format, so
			// two images read on the same day print the same.
			return eepromReadTime.ToLongDateString();
		}
	}
}
