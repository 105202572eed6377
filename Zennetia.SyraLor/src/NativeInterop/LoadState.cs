/*
 * Three load states; Idle is 0 and so is the default value.
 */
namespace NativeInterop
{
    internal enum LoadState
    {
        
        Idle = 0,
        
        Loading = 1,
        
        Loaded = 2,
    }
}
