/*
 * Two-state cache switch; Disabled is 0, so an unset field means disabled.
 */
namespace NativeInterop
{
    internal enum CacheMode
    {
        
        Disabled = 0,
        
        Enabled = 1,
    }
}
