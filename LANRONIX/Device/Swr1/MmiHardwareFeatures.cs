/*
 * Bit flags for hardware features, stored as a uint. Features are combined with bitwise OR and
 * tested with &, and only the three lowest bits are defined.
 */
using System;

namespace LANRONIX.Device.Swr1
{
	/// <summary>
	/// Bitmaske welche Funktionen die vorhandenen Hardware bereitstellt.
	/// </summary>
	[Flags]
	public enum MmiHardwareFeatures : uint
	{
		None = 0,

		/// <summary>
		/// Der WR hat ein relaisloses ZWR und bietet die entsprechenden Funktionen.
		/// </summary>
		Zwr = 0x00000001,

		/// <summary>
		/// Das Endgerät bietet ein Modem.
		/// </summary>
		ModemAvailable = 0x00000002,

		/// <summary>
		/// Das Endgerät bietet die drei Tasten MMI_State_Cursor_Up, MMI_State_Cursor_Start, MMI_State_Cursor_Down an, andernfalls ist nur MMI_State_Cursor_Start vorhanden.
		/// </summary>
		ThreeKeysAvailable = 0x00000004
	}
}
