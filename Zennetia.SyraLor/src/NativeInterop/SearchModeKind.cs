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
        /// <summary>
        /// The names the street search gives the points it finds: intersections (graded as exact
        /// matches) and the ends of connectors and ramps (street-level points).
        /// </summary>
        Junction = Exact,
        MajorJunction = Prefix,
        RampJunction = Suffix,
        ConnectorStart = Phonetic,
        ConnectorEnd = Wildcard,
        RampOnStart = Fuzzy,
        RampOnEnd = Fuzzy,
        RampOffStart = Soundex,
        RampOffEnd = Ranked,
    }
}
