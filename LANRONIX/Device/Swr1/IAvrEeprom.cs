/*
 * Two property sets of EEPROM parameters. IAvrEeprom408 holds lower and upper voltage and
 * frequency limits with their times, and IAvrEeprom414 holds the conditions for restarting after
 * an error. Each value has its own type (byte, ushort or float), and no units are given.
 */
namespace LANRONIX.Device.Swr1
{
	interface IAvrEeprom408
	{

		ushort VoltageLowerTime { get; set; }


		byte VoltageLowerStage2 { get; set; }


		ushort VoltageLowerStage2Time { get; set; }


		ushort VoltageUpperTime { get; set; }


		ushort VoltageUpperStage2 { get; set; }


		ushort VoltageUpperStage2Time { get; set; }


		ushort FrequencyLowerTime { get; set; }


		float FrequencyLowerStage2 { get; set; }


		ushort FrequencyLowerStage2Time { get; set; }


		ushort FrequencyUpperTime { get; set; }
	}

	// z.B. VDE_4105
	interface IAvrEeprom414
	{

		ushort RestartTimeAfterError { get; set; }


		byte RestartVoltageLower { get; set; }


		ushort RestartVoltageUpper { get; set; }


		float RestartFrequencyLower { get; set; }


		float RestartFrequencyUpper { get; set; }
	}
}
