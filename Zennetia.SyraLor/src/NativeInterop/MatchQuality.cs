/*
 * Six match grades, from None at 0 to Rejected at 5; None is the default.
 */
namespace NativeInterop
{
    internal enum MatchQuality
    {
        
        None = 0,
        
        Exact = 1,
        
        Partial = 2,
        
        Fuzzy = 3,
        
        Weak = 4,
        
        Rejected = 5,
    }
}
