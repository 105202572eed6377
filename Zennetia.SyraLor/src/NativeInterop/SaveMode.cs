/*
 * Three save choices; Overwrite is 0 and so is the default.
 */
namespace NativeInterop
{
    internal enum SaveMode
    {
        
        Overwrite = 0,
        
        Append = 1,
        
        Skip = 2,
    }
}
