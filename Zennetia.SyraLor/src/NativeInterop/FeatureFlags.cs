/*
 * Flags enum with three single bits, 1, 2 and 4, so any combination fits in 0 to 7.
 */
using System;

namespace NativeInterop
{
    [Flags]
    internal enum FeatureFlags
    {
        None = 0,
        Flag1 = 1,
        Flag2 = 2,
        Flag4 = 4,
    }
}
