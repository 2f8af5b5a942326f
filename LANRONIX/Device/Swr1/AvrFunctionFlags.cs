using System;

namespace LANRONIX.Device.Swr1
{
	/// <summary>
	/// Bitmaske die angibt über welche Funktionen das WR-EEPROM bereitsstellt.
	/// </summary>
	[Flags]
	public enum AvrFunctionFlags : ushort
	{
		/// <summary>
		/// Kann keiner Funktion zugeordnet werden.
		/// </summary>
		None = 0,

		/// <summary>
		/// Phasensprung ist grundsätzlich einsetzbar.
		/// </summary>
		UsePhaseAngle = 0x0001,

		/// <summary>
		/// Die Spannungen können an die aktuellen Landesanforderungen angepasst werden.
		/// </summary>
		UseVariableVoltage = 0x0002,

		/// <summary>
		/// Die Frequenzen können an die aktuellen Landesanforderungen angepasst werden.
		/// </summary>
		UseVariableFrequency = 0x0004,

		/// <summary>
		/// Neue Frequenzkriterien stehen bereit.
		/// Die Gerätefirmware wertet EeprommAvrEnidx_FrequencyEvaluation aus.
		/// </summary>
		UseNewFrequencyEvaluation = 0x0008,

		/// <summary>
		/// Wiedereinschaltautomatik ist grundsätzlich einsetzbar.
		/// Die Gerätefirmware wertet EeprommAvrEnidx_EnableReConnection aus.
		/// </summary>
		UseReconnection = 0x0010,

		/// <summary>
		/// Zyklischer RAM-Test ist grundsätzlich einsetzbar.
		/// Die Gerätefirmware wertet EeprommAvrEnidx_DisableCyclicRamCheck aus.
		/// </summary>
		UseCyclicRamCheck = 0x0020,

		/// <summary>
		/// Ein Länder-Passwort ist im Gerät hinterlegt.
		/// </summary>
		UsePassword = 0x0040,

		/// <summary>
		/// Sicherheitsschutz ist grundsätzlich einsetzbar.
		/// Die Gerätefirmware wertet EeprommAvrEnidx_ProtectStateMachine aus.
		/// </summary>
		UseProtectWorkflow = 0x0080,

		/// <summary>
		/// Spannungsänderung (dV/dt) ist grundsätzlich einsetzbar.
		/// </summary>
		UseRocof = 0x0100,

		/// <summary>
		/// Neue Einschaltbedinungen bei Neustart stehen bereit.
		/// Die Gerätefirmware wertet EeprommAvrEnidx_CheckReconnectionOnStartup aus.
		/// </summary>
		UseCheckReconnectionOnStartup = 0x0200,

		/// <summary>
		/// Die ReConnection Funktion ist grundsätzlich einsetzbar.
		/// Es werden die Einstellungen EeprommAvrEnidx_Reconnection_... ausgewertet.
		/// </summary>
		UseReconnectionFilter = 0x0400,

		/// <summary>
		/// Die ReConnection Funktion ist einsetzbar, wobei ein neuer Parameter in Verwendung ist.
		/// Die dV/dt-Fehler ab Firmware 4.12.0 (UseRocof) legen einen Wert (EeprommAvrEnidx_RestartTimeAfterError) fest wie lange das Gerät nach dem dV/dt-Fehler warten muss um wieder einzuschalten.
		/// </summary>
		UseReconnectionTimeAfterError = 0x0800
	}
}
