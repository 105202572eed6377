namespace NativeInterop
{
    /// <summary>
    /// None is 0, which means no layer.
    /// </summary>
    internal enum LayerKind
    {
        
        None = 0,
        
        Landuse = 1,
        
        Water = 2,
        
        Border = 3,
        
        Streets = 4,
        
        Buildings = 5,
        
        Labels = 6,
    }
}
