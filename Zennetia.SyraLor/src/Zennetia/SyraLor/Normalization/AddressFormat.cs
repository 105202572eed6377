using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Normalization
{
    /// <summary>
    /// These are flags, so values can be combined. StreetNumFirst and StreetNumLast are separate
    /// bits, so check each bit on its own.
    /// </summary>
    [Flags]
    [Unobfuscated]
    internal enum AddressFormatFlags
    {
        Unknown = 0,

        StreetNumFirst = 1,
        StreetNumLast = 2,

        AllowStreetNumberComma = 4,
        AllowPostcodeBeforeRegions = 8,

        ReversedFormat = 16,
    }

    /// <summary>
    /// Each normalized token in an address has one of these 4 types.
    /// </summary>
    [Unobfuscated]
    internal enum NormToken
    {
        /// <summary>
        /// Each value matches one PosLenPair field in MoreNameInformation: prefix, typBef, typAft
        /// and suffix.
        /// </summary>
        Prefix = 0,
        TypeBefore = 1,
        TypeAfter = 2,
        Suffix = 3
    };
}
