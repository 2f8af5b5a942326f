/*
 * Names the grid level and the update solution chosen in the wizard. UpdateSolution's Description
 * texts can be turned into display labels and back by DescriptionEnumConverter.
 */
using LANRONIX.Tools;

namespace LANRONIX.Device
{
	/// <summary>
	/// Gibt an welcher Netzbetreiber gewählt wurde.
	/// </summary>
	enum Grid
	{
		/// <summary>
		/// Zero means no grid has been chosen yet, and it is the value WizardData.Reset restores.
		/// </summary>
		Undefined = 0,
		LowVoltage = 1,
		MediumVoltage = 2
	}

	/// <summary>
	/// Gibt an welche Aktualisierungslösung bereitgestellt werden soll.
	/// </summary>
	enum UpdateSolution
	{
		/// <summary>
		/// Undefined is the reset value in WizardData.Reset. Values 1 to 6 are labelled NS and
		/// values 7 to 10 MS.
		/// </summary>
		[System.ComponentModel.Description("keine Auswahl")]
		Undefined = 0,
		/// <summary>
		/// Descriptions must stay unique, because converting text back returns the first member
		/// whose description matches.
		/// </summary>
		[System.ComponentModel.Description("L 1 NS / VDE 4105 NS")]
		L1Vde4105Ns = 1,
		[System.ComponentModel.Description("L 2 NS / Kennlinie BDEW NS")]
		L2CurveBdewNs = 2,
		[System.ComponentModel.Description("L 3a NS / neue f; 0,1 Hz NS")]
		L3aNewF010Ns = 3,
		[System.ComponentModel.Description("L 3b NS / neue f; 0,05 Hz NS")]
		L3bNewF005Ns = 4,
		[System.ComponentModel.Description("L 4 NS / keine Änderung möglich NS")]
		L4NoUpdateNs = 5,
		[System.ComponentModel.Description("L 5 NS / Übergangsregelung NS")]
		L5InterimSolutionNs = 6,
		[System.ComponentModel.Description("L 6 MS / BDEW 2008 MS")]
		L6Bdew2008Ms = 7,
		[System.ComponentModel.Description("L 7a MS / neue f; 0,1 Hz MS")]
		L7aNewF010MS = 8,
		[System.ComponentModel.Description("L 7b MS / neue f; 0,05 Hz MS")]
		L7bNewF005MS = 9,
		[System.ComponentModel.Description("L 8 MS / keine Änderung möglich MS")]
		L8NoUpdateMs = 10
	}
}
