/*
 * Carries an update report's values as settable strings with no checks; each stays null until
 * assigned.
 */
namespace LANRONIX
{
    public class UpdateReportData
    {
        public string UtilityAddress { get; set; }
        public string FitterAddress { get; set; }
        public string StationAddress { get; set; }
        public string InverterInfo { get; set; }
        /// <summary>
        /// Stored as text, so no date format is parsed or enforced.
        /// </summary>
        public string Date { get; set; }
        public string Solution { get; set; }
		public string Solution2 { get; set; }
    }
}
