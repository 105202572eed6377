/*
 * Two directions: Forward is 0 and the default, Backward is 1.
 */
namespace NativeInterop
{
    internal enum RequestLoggerState
    {
        
        Forward = 0,
        
        Backward = 1,
    }
}
