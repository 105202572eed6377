using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
    /// <summary>
    /// Finds the words of a country's normalization profile (street types, abbreviations and
    /// their substitutes) in a query, allowing a few typing errors. Used to detect street types
    /// standing before the name.
    /// </summary>
    internal class NameIndex
    {
        private const NormalizationProfile.SubstituteTypes AllTypes = (NormalizationProfile.SubstituteTypes)0x1FF;

        private readonly NormalizationProfile profile;
        private readonly NormalizationProfile.WordPosition position;

        public NameIndex(uint fileNo, Country country)
            : this(fileNo, country, NormalizationProfile.WordPosition.WholeWord)
        {
        }

        protected NameIndex(uint fileNo, Country country, NormalizationProfile.WordPosition position)
        {
            profile = SimpleRepository.GetById(fileNo).GetNormalizationProfile(country);
            this.position = position;
        }

        private IFuzzyMatcher<NormalizationProfile.SubstituteSet> Matcher
        {
            get { return profile.GetIndexedSubstituteSetsOfTypeAndWordPosition(AllTypes, position); }
        }

        /// <summary>
        /// The profile words found in the words of text, each as a candidate positioned at
        /// startIndex plus its word's position. With prefix, a word may be the start of a profile
        /// word.
        /// </summary>
        public List<AddressCandidate> FindMatches(string text, bool prefix, int errorLimit, int startIndex)
        {
            List<AddressCandidate> result = new List<AddressCandidate>();
            if (string.IsNullOrEmpty(text))
                return result;

            int wordStart = 0;
            while (wordStart < text.Length)
            {
                int wordEnd = text.IndexOfAny(AddressCandidate.SeparatorChars, wordStart);
                if (wordEnd < 0)
                    wordEnd = text.Length;
                if (wordEnd > wordStart)
                {
                    string word = text.Substring(wordStart, wordEnd - wordStart);
                    foreach (FuzzyMatch<NormalizationProfile.SubstituteSet> match in Matcher.FindMatches(word, errorLimit,
                        MathUtil.EditDistanceOptions.AllowTranspositions | MathUtil.EditDistanceOptions.RequireFirstCharacterMatch,
                        MathUtil.EditDistanceFlags.None, prefix, false))
                    {
                        AddressCandidate candidate = new AddressCandidate
                        {
                            Start = startIndex + wordStart,
                            Length = word.Length,
                            Text = match.Matched,
                            IsPartial = match.PrefixDistance > 0,
                            IsComplete = match.PrefixDistance == 0,
                        };
                        candidate.Options.Mode = match.Item.Mode;
                        candidate.Options.Source = match.Item;
                        if (match.FuzzyDistance > 0)
                            candidate.Options.Results.Add(new MatchScore(word.Length, Rank.Rank2, match.FuzzyDistance));
                        if (!result.Contains(candidate))
                            result.Add(candidate);
                    }
                }
                wordStart = wordEnd + 1;
            }
            return result;
        }

        /// <summary>
        /// The text and every text made from it by replacing a word with another word of the
        /// same substitute set ("St" and "Street").
        /// </summary>
        public Set<string> ExpandAbbreviatedStreetRootsInSearchText(string text)
        {
            Set<string> result = new Set<string>();
            result.Add(text);
            string[] words = text.Split(AddressCandidate.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                foreach (string substitute in GetSubstitutes(words[i]))
                {
                    string[] expanded = (string[])words.Clone();
                    expanded[i] = substitute;
                    result.Add(string.Join(" ", expanded));
                }
            }
            return result;
        }

        /// <summary>
        /// The other words of the substitute sets that hold the word, compared ignoring case.
        /// </summary>
        protected List<string> GetSubstitutes(string word)
        {
            List<string> result = new List<string>();
            foreach (NormalizationProfile.SubstituteSet set in profile.SubstituteSets)
            {
                bool found = false;
                foreach (string setWord in set.Words)
                {
                    if (string.Equals(setWord, word, StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    continue;
                foreach (string setWord in set.Words)
                {
                    if (!string.Equals(setWord, word, StringComparison.OrdinalIgnoreCase) && !result.Contains(setWord))
                        result.Add(setWord);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Finds the profile words that end a street name (street types after the name) and the
    /// alternate spellings of a street name.
    /// </summary>
    internal class NameLookup : NameIndex
    {
        /// <summary>
        /// A spelling a street name may have.
        /// </summary>
        internal class NamePossibility
        {
            public NamePossibility(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public override bool Equals(object obj)
            {
                NamePossibility other = obj as NamePossibility;
                return other != null && other.Name == Name;
            }

            public override int GetHashCode()
            {
                return Name == null ? 0 : Name.GetHashCode();
            }
        }

        public NameLookup(uint fileNo, Country country)
            : base(fileNo, country, NormalizationProfile.WordPosition.WholeWord)
        {
        }

        /// <summary>
        /// The profile words found in text. With partial, a word may be the start of a profile
        /// word. Positions are relative to text.
        /// </summary>
        public List<AddressCandidate> FindMatches(string text, bool partial, int errorLimit, bool fromStart)
        {
            List<AddressCandidate> result = FindMatches(text, partial, errorLimit, 0);
            if (fromStart)
                result.RemoveAll(candidate => candidate.Start != 0);
            return result;
        }

        /// <summary>
        /// The spellings of a street name: the name with each word replaced by its substitutes,
        /// and the name itself when includeRoot is set.
        /// </summary>
        public IEnumerable<NamePossibility> GetAlternateSpellingsForStreetRoot(string root, bool includeRoot)
        {
            List<NamePossibility> result = new List<NamePossibility>();
            foreach (string spelling in ExpandAbbreviatedStreetRootsInSearchText(root))
            {
                if (!includeRoot && spelling == root)
                    continue;
                result.Add(new NamePossibility(spelling));
            }
            return result;
        }
    }
}
