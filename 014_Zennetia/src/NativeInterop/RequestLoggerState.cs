namespace NativeInterop
{
    /// <summary>
    /// Forward is 0 and is therefore the default.
    /// </summary>
    internal enum Direction2
    {
        
        Forward = 0,
        
        Backward = 1,
    }
}
