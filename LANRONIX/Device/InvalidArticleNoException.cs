using System;

namespace LANRONIX.Device
{
	/// <summary>
	/// The inverter's article number is no BCD number.
	/// </summary>
	[Serializable]
	class InvalidArticleNoException : Exception
	{
	}
}
