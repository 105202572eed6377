namespace NativeInterop
{
    /// <summary>
    /// Numeric values are explicit so a stored or passed mode keeps its meaning; None is 0, the
    /// default of an unset field.
    /// </summary>
    internal enum SearchModeKind
    {
        None = 0,
        Exact = 1,
        Prefix = 2,
        Suffix = 3,
        Contains = 4,
        Phonetic = 5,
        Fuzzy = 6,
        Wildcard = 7,
        Regex = 8,
        Soundex = 9,
        Ranked = 10,
    }
}
