/*
 * Two service states: Stopped is 0 and the default, Running is 1.
 */
namespace NativeInterop
{
    internal enum ServiceStateKind
    {
        Stopped = 0,
        Running = 1,
    }
}
