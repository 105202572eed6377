namespace Zalnetec.Library.Extensions
{
    /// <summary>
    /// Specifies optional behaviors to include when splitting strings with <c>StringExtensions.SplitExtended()</c> extension method.
    /// </summary>
    public enum StringSplitExtendedOptions
    {
        /// <summary>
        /// Indicates the split behavior is nominal (empty strings included).
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Indicates that empty strings should be removed.
        /// </summary>
        RemoveEmptyEntries = 0x01,

        /// <summary>
        /// Indicates that leading empty strings should be removed, but interior and trailing empty strings should be preserved.
        /// </summary>
        RemoveLeadingEmptyEntries = 0x02,

        /// <summary>
        /// Indicates that trailing empty strings should be removed, but interior and leading empty strings should be preserved.
        /// </summary>
        RemoveTrailingEmptyEntries = 0x03,

        /// <summary>
        /// Indicates that every entry is trimmed and entries that are empty after trimming are removed.
        /// </summary>
        EmptyCheckTrim = 0x04
    }
}
