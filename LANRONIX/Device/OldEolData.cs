/*
 * Overlays an older packed end-of-line record and turns its fields into a SerialNoOld and a
 * checked article number.
 */
using System;
using System.Runtime.InteropServices;

namespace LANRONIX.Device
{
	[Serializable]
	[StructLayout ( LayoutKind.Sequential, Pack = 1 )]
	struct OldEolData
	{
		#pragma warning disable 169

		readonly ushort _hwIndex;
		readonly ushort _swIndex;
		public readonly byte SerialYear;
		public readonly ushort SerialDayTour;
		public readonly ushort SerialNo;
		public readonly uint ArticleNo;
		public readonly byte Ok;
		readonly ushort _reserve;

		public SerialNo GetSerialNo()
		{
			// Packs the year first, then day/tour and number, each low byte first: SerialDayTour
			// 0x1234 and SerialNo 0xABCD give year, 0x34, 0x12, 0xCD, 0xAB.
			return new SerialNoOld(new byte[] { SerialYear, (byte)(SerialDayTour & 0xff), (byte)((SerialDayTour >> 8) & 0xff), (byte)(SerialNo & 0xff), (byte)((SerialNo >> 8) & 0xff) } );
		}

		/// <summary>
		/// Requires all eight 4-bit digits to be 0 to 9. For example, 0x12345678 is returned
		/// unchanged, while 0x1234567A throws on its lowest digit.
		/// </summary>
		public uint GetArticleNo()
		{
			// wenn eine zahl mehr ist als 0x9 dan werfen wir eine exception
			if ( ( ArticleNo & 0xf ) > 0x9 )
				throw new InvalidArticleNoException();

			if ( ( ArticleNo >> 4 & 0xf ) > 0x9 )
				throw new InvalidArticleNoException();

			if ( ( ArticleNo >> 8 & 0xf ) > 0x9 )
				throw new InvalidArticleNoException();

			if ( ( ArticleNo >> 12 & 0xf ) > 0x9 )
				throw new InvalidArticleNoException();

			if ( ( ArticleNo >> 16 & 0xf ) > 0x9 )
				throw new InvalidArticleNoException();

			if ( ( ArticleNo >> 20 & 0xf ) > 0x9 )
				throw new InvalidArticleNoException();

			if ( ( ArticleNo >> 24 & 0xf ) > 0x9 )
				throw new InvalidArticleNoException();

			if ( ( ArticleNo >> 28 & 0xf ) > 0x9 )
				throw new InvalidArticleNoException();

			return ArticleNo;
		}
	}
}
