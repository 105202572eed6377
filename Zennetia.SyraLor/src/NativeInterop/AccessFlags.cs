/*
 * Access levels whose nonzero values are distinct bits: Read 2, Write 4, Admin 8.
 */
namespace NativeInterop
{
    internal enum AccessFlags
    {
        
        None = 0,
        
        Read = 2,
        
        Write = 4,
        
        Admin = 8,
    }
}
