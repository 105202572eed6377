/*
 * Bit options. Flag2, Flag3 and Flag4 are the single bits 2, 4 and 8, and the members above them
 * are combinations of those bits.
 */
namespace NativeInterop
{
    using System;
    
    [Flags()]
    internal enum OptionFlags
    {
        
        None = 0,
        
        /// <summary>
        /// Marked obsolete with the error flag set, so any reference to Flag1 fails to compile.
        /// </summary>
        [System.Obsolete("Small values cannot be deterministically supported and result in incosistent results." +
            "", true)]
        Flag1 = 1,
        
        Flag2 = 2,
        
        Flag3 = 4,
        
        Flag4 = 8,
        
        /// <summary>
        /// 14 is 8|4|2, which is Flag2 through Flag4 together, and Flag6 has the same value, so
        /// ToString cannot tell the two apart. Flag7 (12) is 8|4 and Flag8 (10) is 8|2.
        /// </summary>
        Flag5 = 14,
        
        Flag6 = 14,
        
        Flag7 = 12,
        
        Flag8 = 10,
    }
}
