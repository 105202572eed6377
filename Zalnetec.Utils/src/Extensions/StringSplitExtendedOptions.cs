/*
 * Choices for the extended Split: keep all entries, or drop all, leading or trailing empty ones.
 */
namespace Zalnetec.Utils.Extensions
{
    public enum StringSplitExtendedOptions
    {
        None = 0,
        RemoveEmptyEntries = 1,
        RemoveLeadingEmptyEntries = 2,
        RemoveTrailingEmptyEntries = 3
    }
}
