namespace NativeInterop
{
    /// <summary>
    /// Selects whether matching is exact or fuzzy; Exact is the default value of the type.
    /// </summary>
    internal enum MatchMode
    {
        
        Exact = 0,
        
        Fuzzy = 1,

        // The cost calculators name the mode the route optimiser passes (Fuzzy) Time.
        Time = Fuzzy,
    }
}
