using System;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// The edit distance part of MathUtil, used by the address matching and the name lookups.
    /// </summary>
    public static partial class MathUtil
    {
        /// <summary>
        /// Options of an edit distance calculation.
        /// </summary>
        [Flags]
        public enum EditDistanceOptions
        {
            None = 0,
            IgnorePunctuation = 0x1,
            AllowTranspositions = 0x2,
            RequireFirstCharacterMatch = 0x4,
            /// <summary>
            /// Switches on the strict-digit mode (digits are only matched exactly).
            /// </summary>
            IgnoreCase = 0x8,
            RequireDigitMatches = IgnoreCase,
        }

        /// <summary>
        /// Flags of an incremental edit distance calculation.
        /// </summary>
        [Flags]
        public enum EditDistanceFlags
        {
            None = 0,
            String1MustMatchFull = 0x1,
            NoPrefixSearch = 0x2,
        }

        /// <summary>
        /// The edit (Levenshtein) distance of two strings.
        /// </summary>
        public static int EditDistance(string string1, string string2)
        {
            return NativeInterop.EditDistance.Compute(string1, string2, EditDistanceOptions.None);
        }
    }
}
