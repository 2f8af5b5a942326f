/*
 * Texts for the inverter's article number and model, and the new upper frequency limit of the
 * retrofit.
 */
using System.Globalization;
using System.Linq;

namespace LANRONIX.Device
{
	static class Const
	{
		/// <summary>
		/// The article number is BCD, so its hex digits are the digits the user reads.
		/// </summary>
		public static string GetArticleNoText(uint articleNo)
		{
			return articleNo.ToString("X8", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The model's name, its parts separated by " - ", for the article numbers whose power
		/// class Ia4.ReadPowerId knows.
		/// </summary>
		public static string GetProductName(uint articleNo)
		{
			switch (articleNo)
			{
				case 0x10007266u: case 0x10007267u: case 0x10007268u: case 0x10007269u:
				case 0x10017250u: case 0x10017251u: case 0x10018093u: case 0x10018094u:
				case 0x10020709u: case 0x10020710u: case 0x10020929u: case 0x10020930u:
					return "Evravan Solar Electric - Piko 10.1";
				case 0x10006901u: case 0x10006903u: case 0x10006911u: case 0x10006913u:
				case 0x10017252u: case 0x10017253u: case 0x10018095u: case 0x10018096u:
				case 0x10020711u: case 0x10020712u: case 0x10020931u: case 0x10020932u:
					return "Evravan Solar Electric - Piko 8.3";
			}
			return "Evravan Solar Electric - Wechselrichter";
		}

		/// <summary>
		/// Spreads the inverters over 13 limits in 0.05 Hz steps, by the sum of the characters of
		/// the serial number, so that the inverters of one grid do not all disconnect at the same
		/// frequency. Low voltage uses 50.25 Hz to 50.85 Hz, medium voltage 50.9 Hz to 51.5 Hz.
		/// </summary>
		public static decimal CalculateFrequency(SerialNo serialNo, Grid grid)
		{
			int sum = serialNo.ToString().Sum(c => (int)c);
			return (grid == Grid.MediumVoltage ? 50.9m : 50.25m) + 0.05m * (sum % 13);
		}
	}
}
