/*
 * Gathers the bit masks, flags and shifts used to pack and unpack fields of the location trie and
 * regions file data in uint and ushort words.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geocoding
{
    [Unobfuscated]
    internal static class LocationTrieConstants
    {
        /// <summary>
        /// The low 24 bits hold an offset and the high 8 bits a length: for 0x05000010, (v &amp;
        /// LabelLengthMask) &gt;&gt; 24 gives 5 and the offset is 0x10.
        /// </summary>
        public const uint LabelOffsetMask = 0x00FFFFFFu;
        public const uint LabelLengthMask = 0xFF000000u;
        public const int LabelLengthBitshift = 24;
        /// <summary>
        /// One past the largest offset the 24-bit field can hold.
        /// </summary>
        public const uint MaxLabelOffset = 0x01000000u;
        public const uint TrieLeafHasSkipCostFlag = 0x80000000u;
        public const uint TrieLeafHasNoRegionTrieOffsetFlag = 0x40000000u;
        public const uint UintIsLocationHashFlag = 0x80000000u;
        public const uint MaxSizeForSmallUnderlyingData = 0x40000000u;
        /// <summary>
        /// Equals the two flags above combined, which are the top two bits.
        /// </summary>
        public const uint SmallUnderlyingDataHeaderBits = 0xC0000000u;
        public const uint LastOffsetWithSmallUnderlyingDataValue = 0x40000000u;
        public const uint LastLocationHashWithSmallUnderlyingDataValue = 0x80000000u;
        public const ushort NoLeavesFlag = 0x8000;
        public const ushort NoLeavesWithoutSkipCostFlag = 0x4000;
        /// <summary>
        /// The low 14 bits, so a count runs from 0 to 16383 and stays clear of the two flag bits
        /// above.
        /// </summary>
        public const ushort ChildCountBits = 0x3FFF;

        [Unobfuscated]
        public static class RegionsFileFlags
        {
            public const uint MaxNameOffset = 0x1FFFFFFFu;
            public const uint MaxOffset = 0x3FFFFFFFu;
            /// <summary>
            /// The low 3 bits give levels 0 to 7; SizeMask takes bits 4 to 6 and is read as (v
            /// &amp; SizeMask) &gt;&gt; SizeBitshift.
            /// </summary>
            public const ushort LevelMask = 7;
            public const ushort HasLocationFlag = 0x100;
            public const ushort HasChildrenFlag = 0x200;
            public const ushort HasNeighboursFlag = 0x400;
            public const ushort HeaderBits = 0xC000;
            public const ushort HasSizeFlag = 0x80;
            public const ushort SizeMask = 0x70;
            public const int SizeBitshift = 4;
            public const uint ListTerminatorMask = 0xC0000000u;
            /// <summary>
            /// A value matches when its top two bits, masked by ListTerminatorMask, equal this: top
            /// bit set and bit 30 clear.
            /// </summary>
            public const uint ListTerminator = 0x80000000u;
        }

        public static class TrieNodeFlags
        {
            public const ushort Flag1 = 1;
            public const ushort Flag2 = 2;
            public const ushort Flag4 = 4;
            public const ushort Flag8 = 8;
            public const ushort Flag16 = 16;
            public const ushort Flag32 = 32;
        }

        public static class PackedFieldMasks
        {
            public const ushort LowBitFlag = 1;
            public const ushort SecondBitFlag = 2;
            public const ushort LowNibbleMask = 12;
            public const ushort HighBitsMask = 192;
            public const int ShiftByTwo = 2;
            public const int ShiftBySix = 6;
            /// <summary>
            /// 1792 is 0x700, covering bits 8 to 10.
            /// </summary>
            public const int ElevenBitMask = 1792;
        }

        /// <summary>
        /// Each level is its number shifted left by 8.
        /// </summary>
        public enum TrieLevelKind
        {
            None = 0,
            Level1 = 256,
            Level2 = 512,
            Level3 = 768,
            Level4 = 1024,
        }
    }
}
