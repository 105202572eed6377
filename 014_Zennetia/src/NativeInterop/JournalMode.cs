namespace NativeInterop
{
    /// <summary>
    /// Default is 0, so it applies when no scope is set.
    /// </summary>
    internal enum SearchScope2
    {
        
        Default = 0,
        
        Local = 1,
        
        Remote = 2,
    }
}
