/*
 * Byte codes for the device's country settings. The values have gaps, so they cannot be walked as
 * a contiguous range, and Unknown (255) is what WizardData.Reset sets.
 */
namespace LANRONIX.Device.Swr1
{
	/// <summary>
	/// AVR Ländercodeliste
	/// </summary>
	public enum AvrCountryCode : byte
	{
		Germany = 0,
		SpainRd1663 = 1,
		Italy = 2,
		France = 3,
		GreeceContinent = 4,
		GreeceIsland = 5,
		Netherlands = 6,
		Portugal = 7,
		CzechRepublic = 8,
		Belgium = 9,
		Switzerland = 16,
		Luxembourg = 17,
		Austria = 18,
		GermanyMediumVoltage = 19,
		Usa = 20,
		UkCypresG831 = 21,
		Slovenia = 22,
		UkG59 = 23,
		Danmark = 24,
		Sweden = 25,
		SpainRd661 = 33,
		SpainRd1699 = 34,
		ItalyCei021 = 35,
		Vde012611 = 153,
		Unknown = 255
	}
}
