/*
 * Four single-bit report options; AllOptions is 15, which is 1|2|4|8, all four set.
 */
using System;

namespace NativeInterop
{
    [Flags]
    internal enum ReportOptions
    {
        None = 0,
        Option1 = 1,
        Option2 = 2,
        Option3 = 4,
        Option4 = 8,
        AllOptions = 15,
    }
}
