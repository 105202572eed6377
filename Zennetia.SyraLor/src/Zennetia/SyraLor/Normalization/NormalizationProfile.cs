using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using NativeInterop;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Normalization
{
    /// <summary>
    /// How the addresses of one country are written and normalised: the postcode and cross street
    /// patterns, the address format, the substitutes (abbreviations and other spellings of street
    /// types, prefixes, suffixes, region names, ...), the unit names and the exclusion patterns.
    /// It is read from the repository's normalization_profile.gbd.
    /// </summary>
    [Unobfuscated]
    internal class NormalizationProfile : IDisposable
    {
        internal const string FileName = "normalization_profile.gbd";

        /// <summary>
        /// The kinds of word a substitute set applies to, one bit each as the profile file stores
        /// them: Option1 prefixes, Option2 types before the name, Option4 types after the name,
        /// Option8 suffixes; the higher bits are the other name and region kinds.
        /// </summary>
        [Flags]
        internal enum SubstituteTypes
        {
            None2 = 0,
            Option1 = 0x1,
            Option2 = 0x2,
            Option4 = 0x4,
            Option8 = 0x8,
            Option16 = 0x10,
            Option32 = 0x20,
            Option64 = 0x40,
            Option128 = 0x80,
            Option256 = 0x100,
            /// <summary>
            /// Region and place names.
            /// </summary>
            Subregion = Option32,
        }

        /// <summary>
        /// Where in a word a substitute may stand (the low nibble of the profile's position byte).
        /// </summary>
        internal enum WordPosition
        {
            WholeWord = 0,
            Whole = WholeWord,
            Prefix = 1,
            Suffix = 2,
            Any = 3,
        }

        /// <summary>
        /// Which component of a name a substitute may stand in (the high nibble of the profile's
        /// position byte).
        /// </summary>
        internal enum ComponentPosition
        {
            Trailing = 0,
            First = 1,
            Second = 2,
            Third = 3,
        }

        /// <summary>
        /// One word of a substitute set or unit list.
        /// </summary>
        internal class ProfileEntry
        {
            public readonly string Value;
            /// <summary>
            /// True when this word is the form shown to users.
            /// </summary>
            public readonly bool OriginalReplacement;

            public ProfileEntry(string value, bool originalReplacement)
            {
                Value = value;
                OriginalReplacement = originalReplacement;
            }

            public string SuffixTo
            {
                get { return Value; }
            }

            public string longName
            {
                get { return Value; }
            }

            public override string ToString()
            {
                return Value;
            }
        }

        /// <summary>
        /// A group of words that stand for one another. In a unidirectional set the words of
        /// Values all map to FirstValue and not the other way round.
        /// </summary>
        internal class SubstituteSet
        {
            public SubstituteTypes SubstituteTypes;
            public bool IsUnidirectional;
            public ushort RegionLevelMask = 0xFFFF;
            public string FirstValue;
            public List<ProfileEntry> Values = new List<ProfileEntry>();
            public WordPosition WordPosition;
            public ComponentPosition ComponentPosition;

            public string UnidirectionalSource
            {
                get { return FirstValue; }
            }

            /// <summary>
            /// The kinds of the set as the address matcher's substitute flags (the same bits).
            /// </summary>
            public AddressMatcher.SubstituteKind Mode
            {
                get { return (AddressMatcher.SubstituteKind)(int)SubstituteTypes; }
            }

            /// <summary>
            /// Every word of the set: the unidirectional target first, then the values.
            /// </summary>
            internal IEnumerable<string> Words
            {
                get
                {
                    if (FirstValue != null)
                        yield return FirstValue;
                    foreach (var value in Values)
                        yield return value.Value;
                }
            }
        }

        /// <summary>
        /// A pattern of text that is not part of the address search (for example rural delivery
        /// numbers).
        /// </summary>
        internal class ExclusionPattern
        {
            [Flags]
            internal enum ExclusionFlags
            {
                None2 = 0,
                Exact2 = 1,
                Partial = 2,
            }

            public readonly Regex regex;
            public readonly ExclusionFlags Flags;

            public ExclusionPattern(Regex regex, ExclusionFlags flags)
            {
                this.regex = regex;
                Flags = flags;
            }

            /// <summary>
            /// The kind of the excluded span: a partial pattern may be only part of a word group.
            /// </summary>
            public ExclusionFlags Category
            {
                get { return Flags; }
            }

            /// <summary>
            /// The cost of leaving a match of this pattern out of the search: an exact pattern is
            /// always left out, a partial one costs one edit.
            /// </summary>
            public int Weight
            {
                get { return (Flags & ExclusionFlags.Partial) != 0 ? 1 : 0; }
            }
        }

        private readonly int regionLevelsBitShiftAmount;
        private readonly Dictionary<SubstituteTypes, NormalizationIndex> normIndexes = new Dictionary<SubstituteTypes, NormalizationIndex>();
        private readonly Dictionary<KeyValuePair<SubstituteTypes, WordPosition>, IFuzzyMatcher<SubstituteSet>> indexedSets = new Dictionary<KeyValuePair<SubstituteTypes, WordPosition>, IFuzzyMatcher<SubstituteSet>>();
        private readonly object indexLock = new object();
        private AddressUnitDetector addressUnitDetector;
        private SubstituteMatcher substituteDetector;

        internal AddressFormatFlags AddressFormatFlags;
        internal Regex PostcodeRegex;
        internal Regex CrossStreetRegex;
        internal Regex[] PostcodePrefixRegexes = new Regex[0];
        internal Dictionary<UnitType, List<ProfileEntry>> UnitSubstitutes;
        internal List<SubstituteSet> SubstituteSets;
        internal List<ExclusionPattern> ExclusionRegexes;
        internal string Version;

        /// <summary>
        /// Reads the profile of <paramref name="country"/> from <paramref name="repository"/> and
        /// applies the fixes registered for that data version.
        /// </summary>
        internal NormalizationProfile(Country country, SimpleRepository repository)
        {
            using (Stream stream = repository.GetFileStream(FileName))
            {
                var reader = new NormalizationProfileReader(stream, 0);
                regionLevelsBitShiftAmount = reader.RegionLevelsBitShiftAmount;
                AddressFormatFlags = reader.AddressFormatFlags;
                PostcodeRegex = reader.PostCodeRegex;
                CrossStreetRegex = reader.CrossStreetRegex;
                UnitSubstitutes = reader.UnitSubstitutions;
                SubstituteSets = reader.SubstituteSets;
                ExclusionRegexes = reader.ExclusionRegexes;
                Version = reader.Version;
            }
            ProfileRegistry.Instance.ApplyProfile(this, repository.VendorVersion, country);
        }

        /// <summary>
        /// An empty profile: no substitutes, any postcode, no cross streets.
        /// </summary>
        private NormalizationProfile()
        {
            regionLevelsBitShiftAmount = 8;
            AddressFormatFlags = AddressFormatFlags.Unknown;
            PostcodeRegex = new Regex(string.Empty);
            CrossStreetRegex = new Regex("(?!)");
            UnitSubstitutes = new Dictionary<UnitType, List<ProfileEntry>>();
            foreach (UnitType unitType in Enum.GetValues(typeof(UnitType)))
                UnitSubstitutes[unitType] = new List<ProfileEntry>();
            SubstituteSets = new List<SubstituteSet>();
            ExclusionRegexes = new List<ExclusionPattern>();
            Version = "0.0";
        }

        internal static NormalizationProfile GetDefaultNormalizationProfile()
        {
            return new NormalizationProfile();
        }

        /// <summary>
        /// The mask bit of a region level; region masks of substitute sets hold one bit per level.
        /// </summary>
        internal static ushort GetRegionLevelMask(int level)
        {
            if (level < 0 || level > 15)
                return 0xFFFF;
            return (ushort)(1 << level);
        }

        /// <summary>
        /// The level of the country itself, just above the levels of its regions.
        /// </summary>
        internal int CountryRegionLevel
        {
            get { return regionLevelsBitShiftAmount - 1; }
        }

        internal AddressUnitDetector AddressUnitDetector
        {
            get
            {
                return addressUnitDetector ?? (addressUnitDetector = new AddressUnitDetector(UnitSubstitutes,
                    new LexiconTables { LeadingWords = new string[0], TrailingWords = new string[0] }));
            }
        }

        internal SubstituteMatcher SubstituteDetector
        {
            get { return substituteDetector ?? (substituteDetector = new SubstituteMatcher(this)); }
        }

        /// <summary>
        /// Every substitute set of one of the <paramref name="types"/> as normalisations: each set
        /// maps its words to its first word.
        /// </summary>
        internal NormalizationIndex GetNormIndexOfType(SubstituteTypes types)
        {
            lock (indexLock)
            {
                NormalizationIndex index;
                if (normIndexes.TryGetValue(types, out index))
                    return index;
                index = new NormalizationIndex();
                foreach (var set in SubstituteSets)
                {
                    if ((set.SubstituteTypes & types) == 0)
                        continue;
                    var words = new List<string>(set.Words);
                    if (words.Count == 0)
                        continue;
                    index.Add(new NormalizationSet(words[0], words.GetRange(1, words.Count - 1)));
                }
                normIndexes[types] = index;
                return index;
            }
        }

        /// <summary>
        /// The substitute sets of one of the <paramref name="types"/> at <paramref name="position"/>,
        /// indexed by each of their words for fuzzy lookup.
        /// </summary>
        internal IFuzzyMatcher<SubstituteSet> GetIndexedSubstituteSetsOfTypeAndWordPosition(SubstituteTypes types, WordPosition position)
        {
            var key = new KeyValuePair<SubstituteTypes, WordPosition>(types, position);
            lock (indexLock)
            {
                IFuzzyMatcher<SubstituteSet> matcher;
                if (indexedSets.TryGetValue(key, out matcher))
                    return matcher;
                var tree = new PrefixTree<SubstituteSet>();
                foreach (var set in SubstituteSets)
                {
                    if ((set.SubstituteTypes & types) == 0 || !MatchesPosition(set.WordPosition, position))
                        continue;
                    foreach (var word in set.Words)
                        tree.AddEntry(word, set);
                }
                indexedSets[key] = tree;
                return tree;
            }
        }

        private static bool MatchesPosition(WordPosition setPosition, WordPosition wanted)
        {
            return setPosition == wanted || setPosition == WordPosition.Any || wanted == WordPosition.Any;
        }

        /// <summary>
        /// The largest number of words of any substitute of one of the <paramref name="types"/>.
        /// </summary>
        internal int GetMaxWordCountOfType(SubstituteTypes types)
        {
            int max = 0;
            foreach (var set in SubstituteSets)
            {
                if ((set.SubstituteTypes & types) == 0)
                    continue;
                foreach (var word in set.Words)
                    max = Math.Max(max, word.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length);
            }
            return max;
        }

        /// <summary>
        /// The words of the substitutes of one of the <paramref name="types"/> at
        /// <paramref name="position"/> that have at most <paramref name="maxWords"/> words.
        /// </summary>
        internal List<string> GetTokensOfType(SubstituteTypes types, WordPosition position, int maxWords)
        {
            var tokens = new List<string>();
            foreach (var set in SubstituteSets)
            {
                if ((set.SubstituteTypes & types) == 0 || !MatchesPosition(set.WordPosition, position))
                    continue;
                foreach (var word in set.Words)
                {
                    if (word.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length <= maxWords && !tokens.Contains(word))
                        tokens.Add(word);
                }
            }
            return tokens;
        }

        public void Dispose()
        {
            lock (indexLock)
            {
                normIndexes.Clear();
                indexedSets.Clear();
            }
        }
    }
}
