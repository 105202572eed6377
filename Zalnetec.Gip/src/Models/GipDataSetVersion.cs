using CsvHelper.Configuration.Attributes;

namespace Zalnetec.Gip.Models
{
    /// <summary>
    /// Version information of each GIP dataset.
    /// </summary>
    public sealed record GipDataSetVersion
    {
        /// <summary>
        /// e.g. "V_1_10"
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The time when the dataset has been last exported.
        /// </summary>
        public System.DateTime Timestamp { get; set; }
    }
}
