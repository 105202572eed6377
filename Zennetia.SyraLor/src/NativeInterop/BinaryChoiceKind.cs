namespace NativeInterop
{
    /// <summary>
    /// First is 0, so an unset value selects the first choice.
    /// </summary>
    internal enum BinaryChoiceKind
    {
        First = 0,
        Second = 1,
        /// <summary>
        /// How an address format patch applies its flags: replacing the defaults, or combined
        /// with them.
        /// </summary>
        Replace = First,
        Combine = Second,
    }
}
