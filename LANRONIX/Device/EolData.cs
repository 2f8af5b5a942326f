/*
 * Overlays a packed end-of-line record read from the device and exposes three parts of it: the
 * article number with its byte order reversed, the 13-byte serial wrapped in SerialNoNew, and the
 * Ok marker.
 */
using System;
using System.Runtime.InteropServices;

namespace LANRONIX.Device
{
	[Serializable]
	[StructLayout ( LayoutKind.Sequential, Pack = 1 )]
	struct EolData
	{
		#pragma warning disable 169
		readonly ushort HwIndex;
		readonly ushort SwIndex;
		readonly ushort ParamIndex;
		readonly byte CdbIndex;
		readonly uint ArticleNo;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 13, ArraySubType = UnmanagedType.U1)]
		readonly byte[] SerialNo;
		readonly byte _reserve00;
		readonly byte _reserve01;
		readonly byte _reserve02;
		readonly byte _reserve03;
		readonly byte _reserve04;
		readonly ushort EnduranceTestMinutes;
		public readonly byte Ok;

		public uint GetArticleNo()
		{
			// Swaps all four bytes, so a stored 0x12345678 is returned as 0x78563412.
			return ( ArticleNo & 0xff000000 ) >> 24 |
				   ( ArticleNo & 0x00ff0000 ) >> 8 |
				   ( ArticleNo & 0x0000ff00 ) << 8 |
				   ( ArticleNo & 0x000000ff ) << 24;
		}

		public SerialNo GetSerialNo()
		{
			return new SerialNoNew(SerialNo);
		}
	}
}
