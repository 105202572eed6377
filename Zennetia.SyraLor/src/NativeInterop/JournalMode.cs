namespace NativeInterop
{
    /// <summary>
    /// Default is 0, so it applies when no mode is set: no journal is read or written.
    /// </summary>
    internal enum JournalMode
    {
        
        Default = 0,
        
        Replay = 1,
        
        Record = 2,
    }
}
