namespace NativeInterop
{
    /// <summary>
    /// None is 0, which means no turn.
    /// </summary>
    internal enum TurnType
    {
        
        None = 0,
        
        SlightLeft = 1,
        
        SlightRight = 2,
        
        Left = 3,
        
        Right = 4,
        
        SharpLeft = 5,
        
        SharpRight = 6,
    }
}
