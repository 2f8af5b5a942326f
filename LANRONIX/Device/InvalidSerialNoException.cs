using System;

namespace LANRONIX.Device
{
	/// <summary>
	/// The inverter's serial number has none of the accepted forms.
	/// </summary>
	[Serializable]
	class InvalidSerialNoException : Exception
	{
	}
}
