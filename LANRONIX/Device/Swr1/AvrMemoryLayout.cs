/*
 * Version numbers of the EEPROM parameter layout, stored as ushort. Layout0 is the fallback and
 * the value WizardData.Reset restores.
 */
namespace LANRONIX.Device.Swr1
{
	/// <summary>
	/// Eeprom Versionen berücksichtigen die EeprommAvrEnidx-Memorylayout (im Zweifelsfall Layout0).
	/// </summary>
	public enum AvrMemoryLayout : ushort
	{
		/// <summary>
		/// Standardlayout.
		/// </summary>
		Layout0 = 0,

		/// <summary>
		/// Common MMI-Version welche eine Konfiguration von SWR100 unterstützt.
		/// </summary>
		Layout1 = 1,

		/// <summary>
		/// Layout2 to Layout4 carry no description here.
		/// </summary>
		Layout2 = 2,

		Layout3 = 3,

		Layout4 = 4, 

		/// <summary>
		/// Kritische/Datensicherungs Parameter werden doppelt gepflegt.
		/// </summary>
		Layout5 = 5,

		/// <summary>
		/// Parameter in Firmware 4.12.0
		/// </summary>
		Layout6 = 6
	}
}
