/*
 * Byte bit flags for the utility functions a device offers, kept in
 * WizardData.Ia4EvuFunctionFlags. Several flags may be set at once, and they are combined with
 * bitwise OR.
 */
using System;

namespace LANRONIX.Device.Swr1
{
	/// <summary>
	/// Bedeutung des Flags EvuFunctionFlags.
	/// Für die Spezifikation der Ziffer werden kaufmännische Rundungsregeln angewandt.
	/// Drehstromgeräte an der 100kW-Marke besitzen nicht notwendig die gleichen Flags, hier existieren Funktionen lediglich für eine Rundung der Ziffer ab Leistungsklasse 99kVA. Bei WRs kleinerer Leistung ist die Entscheidung entsprechend bei dieser.
	/// </summary>
	[Flags]
	public enum Ia4EvuFunctionFlags : byte
	{
		/// <summary>
		/// HasFlag(None) is always true, so a value with no flags set must be detected by comparing
		/// with == None.
		/// </summary>
		None = 0,
		/// <summary>
		/// Normalbetrieb ermöglicht die Einspeisung mit reduzierter Leistung entsprechend EvuFunction_PfValue (bei Drehstromgeräten auch für P/Q-Vorgaben ab Leistungsklasse 100kVA)
		/// </summary>
		MvPf = 0x01,
		/// <summary>
		/// Ermöglicht PfEvuPower_P_Max = 60% (BulkRating)
		/// </summary>
		MvQ = 0x02,
		/// <summary>
		/// QU-Mode ist für TF-Geräte verfügbar
		/// </summary>
		MvPfR = 0x04,
		/// <summary>
		/// EvuError_IEC801 Fehlermeldung ist aktiv
		/// </summary>
		MvFrt = 0x08
	}
}
