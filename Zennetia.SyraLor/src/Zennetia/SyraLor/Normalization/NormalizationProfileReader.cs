/*
 * Parses a binary normalization profile from a stream into the address-format flags, regexes, unit
 * substitutions, substitute sets and exclusion patterns that the reader exposes as internal
 * fields. The constructor reads everything at once through ReadProfile, which consumes sections
 * strictly in file order: two version bytes, a 4-byte revision, a ushort of address flags, two
 * null-terminated regex strings, then three counted sections. Each section reader pulls values
 * from the shared stream through ReadUShort, ReadUInt and ReadNullTerminatedString. Every byte
 * must be consumed, including the skipped ushorts, or later sections lose alignment. Raw bit
 * values from the file are translated through the nested constant classes into the profile's own
 * enum types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Normalization
{
    [Unobfuscated]
    internal class NormalizationProfileReader
    {
        /// <summary>
        /// High-nibble values of a substitute set's position byte; ReadPositionMask maps 0 to 3 to
        /// their positions and sends anything else, AnyPosition included, to Trailing.
        /// </summary>
        internal static class ComponentPositions
        {
            public const int AnyPosition = 4;
            public const int Trailing = 0;
            public const int First = 1;
            public const int Second = 2;
            public const int Third = 3;
        }

        /// <summary>
        /// Low-nibble values of the same position byte; Mask equals the 0x0F that ReadPositionMask
        /// applies.
        /// </summary>
        internal static class WordPositions
        {
            public const byte Mask = 15;
            public const int WholeWord = 0;
            public const int Prefix = 1;
            public const int Suffix = 2;
            public const int Any = 3;
        }

        [Unobfuscated]
        internal static class AddressFlags
        {
            /// <summary>
            /// Bits of the address-format ushort read right after the revision number;
            /// ReadAddressFormatFlags copies each set bit to the matching AddressFormatFlags member
            /// and ignores any other bits.
            /// </summary>
            public const ushort StreetNumFirst = 1;
            public const ushort StreetNumLast = 2;
            public const ushort AllowStreetNumberComma = 4;
            public const ushort AllowPostcodeBeforeRegions = 8;
            public const ushort ReversedFormat = 0x10;
        }

        internal static class SubstituteFlags
        {
            /// <summary>
            /// Bits of a substitute set's first ushort: 0x1 to 0x100 become SubstituteTypes members
            /// and 0x8000 marks the set unidirectional.
            /// </summary>
            public const ushort Option1 = 1;
            public const ushort Option2 = 2;
            public const ushort Option4 = 4;
            public const ushort Option8 = 8;
            public const ushort Option16 = 0x10;
            public const ushort Option32 = 0x20;
            public const ushort Option64 = 0x40;
            public const ushort Option128 = 0x80;
            public const ushort Option256 = 0x100;
            public const ushort Unidirectional = 0x8000;
        }

        internal static class HasDisplayName
        {
            /// <summary>
            /// Bit 0 of the info byte that follows each substitute value.
            /// </summary>
            public const byte Yes = 1;
        }

        internal static class ExclusionFlagBits
        {
            /// <summary>
            /// Bits of an exclusion pattern's info byte; Partial is checked first and also implies
            /// Exact2.
            /// </summary>
            public const byte Exact = 1;
            public const byte Partial = 2;
        }

        private Stream _stream;
        private byte _majorVersion;
        private byte _minorVersion;
        internal AddressFormatFlags AddressFormatFlags;
        /// <summary>
        /// Left shift applied to each substitute set's region level byte, set to 8 minus the
        /// subregion count given to the constructor.
        /// </summary>
        internal int RegionLevelsBitShiftAmount;
        internal Regex PostCodeRegex;
        internal Regex CrossStreetRegex;
        internal Dictionary<UnitType, List<NormalizationProfile.ProfileEntry>> UnitSubstitutions;
        internal List<NormalizationProfile.SubstituteSet> SubstituteSets;
        internal List<NormalizationProfile.ExclusionPattern> ExclusionRegexes;
        /// <summary>
        /// When true, every substitute value is passed through
        /// AutocompleteGeocoder.NormalizeQueryString as it is read.
        /// </summary>
        private bool _normaliseSubstitutes;

        internal NormalizationProfileReader(Stream stream, int numberOfSubregions, bool normaliseSubstitutes = true)
        {
            _stream = stream;
            _normaliseSubstitutes = normaliseSubstitutes;
            RegionLevelsBitShiftAmount = 8 - numberOfSubregions;
            // Parsing starts at the stream's current position and advances it past the whole
            // profile, so the stream must already sit on the profile's first byte.
            ReadProfile();
        }

        internal string Version
        {
            get
            {
                // For example, major byte 1 and minor byte 2 give "1.2".
                return _majorVersion + "." + _minorVersion;
            }
        }

        internal static bool IsUsableVersion(Stream stream)
        {
            // Peeks at the two version bytes and seeks back, so the stream must allow setting
            // Position. Anything above 1.0 is accepted: 1.0 is rejected while 1.1 and 2.0 pass. On
            // an empty stream ReadByte returns -1 and the check fails.
            var currentPos = stream.Position;
            var majorVersion = stream.ReadByte();
            var minorVersion = stream.ReadByte();
            stream.Position = currentPos;
            return majorVersion > 1 ||
                    (majorVersion == 1 && minorVersion > 0);
        }

        private void ReadProfile()
        {
            _majorVersion = (byte)_stream.ReadByte();
            _minorVersion = (byte)_stream.ReadByte();

            ReadUInt(); // Revision Number, not used anywhere:
            AddressFormatFlags = ReadAddressFormatFlags();
            var postCodeRegex = ReadNullTerminatedString();
            // A non-empty postcode pattern is anchored so that the whole input must match; an
            // empty pattern is left as it is.
            if (postCodeRegex != string.Empty)
            {
                postCodeRegex = "^" + postCodeRegex + "$";
            }
            PostCodeRegex = new Regex(postCodeRegex, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // The cross-street pattern is used exactly as stored, without anchors.
            CrossStreetRegex = new Regex(ReadNullTerminatedString(), RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // These three calls must stay in this order because each section begins where the
            // previous one ended.
            UnitSubstitutions = ReadUnitSubstitutes();
            SubstituteSets = ReadSubstituteSets();
            ExclusionRegexes = ReadExclusionRegexes();
        }

        private AddressFormatFlags ReadAddressFormatFlags()
        {
            var addressFormatFlags = AddressFormatFlags.Unknown;
            var flags = ReadUShort();
            if ((flags & AddressFlags.StreetNumFirst) > 0)
            {
                addressFormatFlags |= AddressFormatFlags.StreetNumFirst;
            }
            if ((flags & AddressFlags.StreetNumLast) > 0)
            {
                addressFormatFlags |= AddressFormatFlags.StreetNumLast;
            }
            if ((flags & AddressFlags.AllowStreetNumberComma) > 0)
            {
                addressFormatFlags |= AddressFormatFlags.AllowStreetNumberComma;
            }
            if ((flags & AddressFlags.AllowPostcodeBeforeRegions) > 0)
            {
                addressFormatFlags |= AddressFormatFlags.AllowPostcodeBeforeRegions;
            }
            if ((flags & AddressFlags.ReversedFormat) > 0)
            {
                addressFormatFlags |= AddressFormatFlags.ReversedFormat;
            }
            return addressFormatFlags;
        }

        private string ReadNullTerminatedString()
        {
            // Reads bytes up to the terminating zero, consumes that zero without keeping it, and
            // decodes the rest as UTF-8; an immediate zero gives an empty string.
            byte data = (byte)_stream.ReadByte();
            var bytes = new List<byte>();
            while (data != 0)
            {
                bytes.Add(data);
                data = (byte)_stream.ReadByte();
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private Dictionary<UnitType, List<NormalizationProfile.ProfileEntry>> ReadUnitSubstitutes()
        {
            var substitutes = new Dictionary<UnitType, List<NormalizationProfile.ProfileEntry>>();
            // Every UnitType starts with an empty list, so lookups for types the file omits find
            // an empty list instead of a missing key.
            foreach (UnitType unitType in Enum.GetValues(typeof(UnitType)))
            {
                substitutes[unitType] = new List<NormalizationProfile.ProfileEntry>();
            }
            var numberOfLines = ReadUShort();
            for (int i = 0; i < numberOfLines; i++)
            {
                // Each line is a type byte, a value-count byte, the values, then a ushort that is
                // skipped; a later line for the same type replaces the earlier list.
                var type = (UnitType)_stream.ReadByte();
                var numberOfValues = _stream.ReadByte();
                substitutes[type] = ReadSubstituteValues(numberOfValues);
                ReadUShort();
            }
            return substitutes;
        }

        private List<NormalizationProfile.ProfileEntry> ReadSubstituteValues(int numberOfValues)
        {
            var words = new List<NormalizationProfile.ProfileEntry>();
            for (var valueIndex = 0; valueIndex < numberOfValues; valueIndex++)
            {
                words.Add(ReadSubstituteValue());
            }
            return words;
        }

        private NormalizationProfile.ProfileEntry ReadSubstituteValue()
        {
            // Each entry takes up a null-terminated string, an info byte and a skipped ushort, and
            // all three must be read to stay aligned.
            var value = ReadNullTerminatedString();
            if (_normaliseSubstitutes)
            {
                value = AutocompleteGeocoder.NormalizeQueryString(
                    value, AutocompleteGeocoder.NormalizationLevel.NormalizationProfileReading);
            }
            var info = (byte)_stream.ReadByte();
            var hasDisplayName = (info & HasDisplayName.Yes) > 0;
            ReadUShort();
            return new NormalizationProfile.ProfileEntry(value, hasDisplayName);
        }

        private List<NormalizationProfile.SubstituteSet> ReadSubstituteSets()
        {
            var substituteSets = new List<NormalizationProfile.SubstituteSet>();
            var numberOfSubstituteSets = ReadUShort();
            for (var setIndex = 0; setIndex < numberOfSubstituteSets; setIndex++)
            {
                // This ushort holds the component mask and flag bits for the set.
                var componentMaskAndFlags = ReadUShort();
                NormalizationProfile.SubstituteTypes substituteTypes;
                bool isUnidirectional;
                // Example: 0x8011 yields Option1 | Option16 with isUnidirectional set to true.
                ReadComponentMaskAndFlags(componentMaskAndFlags, out substituteTypes, out isUnidirectional);

                // The region level byte precedes the position byte, and each is a single byte.
                var regionLevelMask = ReadRegionLevelMask((byte) _stream.ReadByte());
                var positionByte = (byte)_stream.ReadByte();

                NormalizationProfile.WordPosition wordPosition;
                NormalizationProfile.ComponentPosition componentPosition;
                ReadPositionMask(positionByte, out wordPosition, out componentPosition);

                // A set flagged Option128 is stored as Option16 pinned to the Trailing component,
                // overriding the position byte, so returned sets never carry Option128.
                if ((substituteTypes & NormalizationProfile.SubstituteTypes.Option128) > 0)
                {
                    substituteTypes &= ~NormalizationProfile.SubstituteTypes.Option128;
                    substituteTypes |= NormalizationProfile.SubstituteTypes.Option16;
                    componentPosition = NormalizationProfile.ComponentPosition.Trailing;
                }

                // Here the value count is a ushort, unlike the single count byte used by unit
                // substitution lines.
                var numberOfValuesInSubstituteSet = ReadUShort();
                var values = ReadSubstituteValues(numberOfValuesInSubstituteSet);

                string displayValue = null;
                // For unidirectional sets the first value is moved into FirstValue, so Values
                // keeps only the remaining entries; other sets get a null FirstValue.
                if (isUnidirectional)
                {
                    displayValue = values[0].Value;
                    values.RemoveAt(0);
                }
                substituteSets.Add(new NormalizationProfile.SubstituteSet
                {
                    SubstituteTypes = substituteTypes,
                    IsUnidirectional = isUnidirectional,
                    RegionLevelMask = regionLevelMask,
                    FirstValue = displayValue,
                    Values = values,
                    WordPosition = wordPosition,
                    ComponentPosition = componentPosition
                });

                ReadUShort(); // Group, not currently used.
            }

            return substituteSets;
        }

        private void ReadComponentMaskAndFlags(ushort componentMaskAndFlags,
            out NormalizationProfile.SubstituteTypes substituteTypes, out bool isUnidirectional)
        {
            // Bits 0x200 through 0x4000 have no mapping and are dropped.
            substituteTypes = NormalizationProfile.SubstituteTypes.None2;
            isUnidirectional = false;
            if ((componentMaskAndFlags & SubstituteFlags.Option1) > 0)
            {
                substituteTypes |= NormalizationProfile.SubstituteTypes.Option1;
            }
            if ((componentMaskAndFlags & SubstituteFlags.Option2) > 0)
            {
                substituteTypes |= NormalizationProfile.SubstituteTypes.Option2;
            }
            if ((componentMaskAndFlags & SubstituteFlags.Option4) > 0)
            {
                substituteTypes |= NormalizationProfile.SubstituteTypes.Option4;
            }
            if ((componentMaskAndFlags & SubstituteFlags.Option8) > 0)
            {
                substituteTypes |= NormalizationProfile.SubstituteTypes.Option8;
            }
            if ((componentMaskAndFlags & SubstituteFlags.Option16) > 0)
            {
                substituteTypes |= NormalizationProfile.SubstituteTypes.Option16;
            }
            if ((componentMaskAndFlags & SubstituteFlags.Option32) > 0)
            {
                substituteTypes |= NormalizationProfile.SubstituteTypes.Option32;
            }
            if ((componentMaskAndFlags & SubstituteFlags.Option64) > 0)
            {
                substituteTypes |= NormalizationProfile.SubstituteTypes.Option64;
            }
            if ((componentMaskAndFlags & SubstituteFlags.Option256) > 0)
            {
                substituteTypes |= NormalizationProfile.SubstituteTypes.Option256;
            }
            if ((componentMaskAndFlags & SubstituteFlags.Option128) > 0)
            {
                substituteTypes |= NormalizationProfile.SubstituteTypes.Option128;
            }
            if ((componentMaskAndFlags & SubstituteFlags.Unidirectional) > 0)
            {
                isUnidirectional = true;
            }
        }

        private void ReadPositionMask(byte mask, out NormalizationProfile.WordPosition wordPosition,
            out NormalizationProfile.ComponentPosition componentPosition)
        {
            // The low nibble selects the word position and the high nibble the component position.
            // For example, 0x21 gives Prefix and Second, while 0x43 gives Any and, because 4 has
            // no case, Trailing.
            var wordPositionMask = mask & 0x0F;
            switch (wordPositionMask)
            {
                case 0:
                    wordPosition = NormalizationProfile.WordPosition.WholeWord;
                    break;
                case 1:
                    wordPosition = NormalizationProfile.WordPosition.Prefix;
                    break;
                case 2:
                    wordPosition = NormalizationProfile.WordPosition.Suffix;
                    break;
                case 3:
                    wordPosition = NormalizationProfile.WordPosition.Any;
                    break;
                default:
                    wordPosition = NormalizationProfile.WordPosition.WholeWord;
                    break;
            }

            var componentPositionMask = mask >> 4;
            switch (componentPositionMask)
            {
                case ComponentPositions.Trailing:
                    componentPosition = NormalizationProfile.ComponentPosition.Trailing;
                    break;
                case ComponentPositions.First:
                    componentPosition = NormalizationProfile.ComponentPosition.First;
                    break;
                case ComponentPositions.Second:
                    componentPosition = NormalizationProfile.ComponentPosition.Second;
                    break;
                case ComponentPositions.Third:
                    componentPosition = NormalizationProfile.ComponentPosition.Third;
                    break;
                default:
                    componentPosition = NormalizationProfile.ComponentPosition.Trailing;
                    break;
            }
        }

        /// <summary>
        /// Example: with 3 subregions the shift is 5, so mask byte 7 becomes 7 &lt;&lt; 5 = 224
        /// (0xE0). The shifted value is cast to ushort, so bits beyond 16 are dropped.
        /// </summary>
        private ushort ReadRegionLevelMask(byte mask)
        {
            //Bit-shift mask as it's being read by byte instead of bit so actual subregion level
            //is lost.
            var regionLevelMask = (ushort) (mask << RegionLevelsBitShiftAmount);
            //If the mask is zero, assume it's "Any Region Level"
            if (regionLevelMask == 0)
            {
                regionLevelMask = 0xFFFF;
            }
            return regionLevelMask;
        }

        private List<NormalizationProfile.ExclusionPattern> ReadExclusionRegexes()
        {
            var numberOfRegexes = ReadUShort();
            // Assigns the field directly and returns that same list, which ReadProfile then
            // assigns to the field again.
            ExclusionRegexes = new List<NormalizationProfile.ExclusionPattern>();
            for (var i = 0; i < numberOfRegexes; i++)
            {
                ExclusionRegexes.Add(ReadExclusionRegex());
            }
            return ExclusionRegexes;
        }

        private NormalizationProfile.ExclusionPattern ReadExclusionRegex()
        {
            // Each pattern is a null-terminated string, an info byte and a skipped ushort.
            // Patterns are case-insensitive and, unlike the postcode pattern, not anchored.
            var regex = ReadNullTerminatedString();
            var info = (byte)_stream.ReadByte();
            var exclusionFlags = ReadExclusionFlags(info);
            ReadUShort();

            return new NormalizationProfile.ExclusionPattern(new Regex(regex,
                RegexOptions.IgnoreCase | RegexOptions.Compiled), exclusionFlags);
        }

        private NormalizationProfile.ExclusionPattern.ExclusionFlags ReadExclusionFlags(byte flags)
        {
            // Example: info 2 or 3 gives Exact2 | Partial, 1 gives Exact2, and 0 gives None2.
            if ((flags & ExclusionFlagBits.Partial) > 0 )
            {
                return NormalizationProfile.ExclusionPattern.ExclusionFlags.Exact2
                    | NormalizationProfile.ExclusionPattern.ExclusionFlags.Partial;
            }
            if ((flags & ExclusionFlagBits.Exact) > 0)
            {
                return NormalizationProfile.ExclusionPattern.ExclusionFlags.Exact2;
            }
            return NormalizationProfile.ExclusionPattern.ExclusionFlags.None2;
        }

        private uint ReadUInt()
        {
            // Fixed-width values are decoded in the platform's byte order through BitConverter;
            // this reads four bytes.
            var data = new byte[4];
            _stream.Read(data, 0, 4);
            return BitConverter.ToUInt32(data, 0);
        }

        private ushort ReadUShort()
        {
            // Two bytes, used alike for counts, flag words and skipped fields.
            var data = new byte[2];
            _stream.Read(data, 0, 2);
            return BitConverter.ToUInt16(data, 0);
        }
    }
}
