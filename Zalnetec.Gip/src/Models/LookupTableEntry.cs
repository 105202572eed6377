using CsvHelper.Configuration.Attributes;

namespace Zalnetec.Gip.Models
{
    /// <summary>
    /// Representing a single lookup table entry.
    /// </summary>
    public sealed record LookupTableEntry
    {
        /// <summary>
        /// The key (ID part) of the lookup table entry.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The value (translation) of the lookup table entry.
        /// </summary>
        public string Value { get; set; }
    }
}
