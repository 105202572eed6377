/*
 * Priorities numbered 1 to 5; no member is 0, so default(PriorityLevel) has no name.
 */
namespace NativeInterop
{
    internal enum PriorityLevel
    {
        
        Level1 = 1,
        
        Level2 = 2,
        
        Level3 = 3,
        
        Level4 = 4,
        
        Level5 = 5,
    }
}
