/*
 * A flags enum whose only defined bit is Enabled, 1; None is 0.
 */
using System;

namespace NativeInterop
{
    [Flags]
    internal enum ExtraOptions
    {
        None = 0,
        Enabled = 1,
    }
}
