/*
 * Parse outcomes numbered from Pending 0 to Cancelled 5, with Unknown set apart at -1.
 */
namespace NativeInterop
{
    internal enum ParseStatus
    {
        
        Pending = 0,
        
        Found = 1,
        
        Partial = 2,
        
        Ambiguous = 3,
        
        Failed = 4,
        
        Cancelled = 5,
        
        Unknown = -1,
    }
}
