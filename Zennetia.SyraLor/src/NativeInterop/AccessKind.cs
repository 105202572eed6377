/*
 * Three access levels numbered 0 to 2, rising from Allowed through Restricted to Forbidden.
 */
namespace NativeInterop
{
    internal enum AccessKind
    {
        Allowed = 0,
        Restricted = 1,
        Forbidden = 2,
    }
}
