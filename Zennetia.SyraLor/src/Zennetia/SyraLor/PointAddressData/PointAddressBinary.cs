/*
 * Enums and a packed struct that describe a point-address binary layout, each marked for native
 * generation into PointAddressBinary_gen.h.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.PointAddressData
{
    [Unobfuscated]
    [Flags]
    [MakeNativeEnum("PointAddressBinary_gen.h", "PointAddressParity", "PointAddress_")]
    internal enum Parity
    {
        Unknown = 0,
        Even = 1,
        Odd = 2,
        /// <summary>
        /// Mixed equals Even | Odd (1 | 2 = 3), so a value with both parity bits set reads as
        /// Mixed.
        /// </summary>
        Mixed = 3,
    }

    [Unobfuscated]
    [MakeNativeEnum("PointAddressBinary_gen.h", "PointAddress", "PointAddress_")]
    internal enum PointAddressConstants
    {
        MajorVersion = 0,
        MinorVersion = 0,
    }

    [Unobfuscated]
    [MakeNativeEnum("PointAddressBinary_gen.h", "PointAddressFile", "PointAddressFile_")]
    internal enum PointAddressFileFlags
    {
        SizeUnder2Gb = 1,
    }

    [Unobfuscated]
    [MakeNativeEnum("PointAddressBinary_gen.h", "PointAddressRecord", "PointAddressRecord_")]
    internal enum PointAddressRecordFlags
    {
        /// <summary>
        /// AddressByte is 0, so it is the case where neither AddressUshort nor AddressUtf8 is set.
        /// </summary>
        AddressByte        = 0,
        AddressUshort     = 1,
        AddressUtf8       = 2,
        ArrivalLinkSame   = 4,
        DispPointDelta    = 8,
        LastPoint         = 16,
        RightSide         = 32,
        ArrivalRightSide  = 64,
    }

    /// <summary>
    /// Pack = 1 removes padding, so the 32-bit offset follows the byte label directly. Each child
    /// takes 5 bytes instead of 8.
    /// </summary>
    [Unobfuscated]
    [MakeNativeStruct("PointAddressBinary_gen.h", "AddressTrieChild", pack = 1)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct PointAddressBinaryAddressTrieChild
    {
        public byte label;
        public UInt32 offset;
    };
}
