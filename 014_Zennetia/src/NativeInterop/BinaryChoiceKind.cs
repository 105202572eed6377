namespace NativeInterop
{
    /// <summary>
    /// First is 0, so an unset value selects the first choice.
    /// </summary>
    internal enum BinaryChoiceKind
    {
        First = 0,
        Second = 1,
    }
}
