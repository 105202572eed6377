/*
 * Finds substitutions for a word, or for part of one, in the substitute sets indexed by a
 * NormalizationProfile, and turns them into scored AddressCandidate entries. FindSubstitutions
 * picks a search by word position. Whole-word and prefix searches match the name itself. Suffix
 * and any-position searches also try each proper ending of the name, which comes from a locked,
 * size-bounded memo. FindSubstituteSets runs the fuzzy lookup and expands each accepted match into
 * one private Candidate per possible source length. CreateResult then converts each Candidate into
 * an offset, a length, replacement text and a list of rank scores.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Normalization;
using static Zennetia.SyraLor.MathUtil;

namespace NativeInterop
{
    /// <summary>
    /// The only mutable state is the endings memo, which is read and written only while holding
    /// EndsMemoLock.
    /// </summary>
    internal class SubstituteMatcher
    {
        /// <summary>
        /// Supplies the indexed substitute sets, queried on each call by substitute type and word
        /// position.
        /// </summary>
        private readonly NormalizationProfile normalization;

        /// <summary>
        /// Capacity given to the endings memo.
        /// </summary>
        private const int CacheSize = 1000;

        /// <summary>
        /// So we only need to compute the smaller parts once.
        /// </summary>
        private readonly BoundedCache<string, List<string>> EndsMemo = new BoundedCache<string, List<string>>(CacheSize);
        /// <summary>
        /// Guards every read and write of EndsMemo in GetProperEndings.
        /// </summary>
        private readonly object EndsMemoLock = new object();

        public SubstituteMatcher(NormalizationProfile normalization)
        {
            this.normalization = normalization;
        }

        /// <summary>
        /// Gets all possible substitutions for the name in the specified word position.
        /// </summary>
        public List<AddressCandidate> FindSubstitutions(
            string name,
            int startOffset,
            int wordLength,
            bool allowPartialReplacement,
            bool allowUnidirectional,
            NormalizationProfile.SubstituteTypes substituteTypes,
            NormalizationProfile.WordPosition wordPosition,
            int initialWordOffset,
            bool direction = true)
        {
            var results = new List<AddressCandidate>();

            // Results count as complete only for whole-word or suffix positions, and only when
            // direction is true; prefix and any-position results never do.
            var markComplete = (wordPosition == NormalizationProfile.WordPosition.WholeWord || wordPosition == NormalizationProfile.WordPosition.Suffix) && direction;
            
            // One rule can appear here several times, once per matched source length, and each
            // entry becomes its own result.
            var substituteSets = GetApplicableSubstituteSetsOrdered(
                name,
                wordPosition,
                substituteTypes,
                allowPartialReplacement,
                allowUnidirectional,
                initialWordOffset);

            foreach (var substituteSet in substituteSets)
            {
                var uniSubstituteSet = substituteSet.Substitute;
                var replacement = substituteSet.Substitution;

                // For a unidirectional set the result text is its UnidirectionalSource, carrying
                // the originality flag that FindSubstituteSets computed. Otherwise every value of
                // the set yields a result, and that result counts as an original replacement if
                // either the candidate or the value says so.
                if (uniSubstituteSet.IsUnidirectional)
                {
                    if (IsContradictoryReplacement(uniSubstituteSet.UnidirectionalSource, substituteSet, name, wordLength, allowPartialReplacement))
                        continue;

                    var result = CreateResult(
                        startOffset,
                        wordLength,
                        substituteSet,
                        uniSubstituteSet.UnidirectionalSource,
                        replacement.OriginalReplacement,
                        markComplete,
                        uniSubstituteSet);

                    // If the result is Empty, that's not going to help
                    if (result != null)
                        results.Add(result);
                }
                else
                {
                    foreach (var value in uniSubstituteSet.Values)
                    {
                        // Values are rejected one at a time, so a single set can contribute some
                        // of its values and not others.
                        if (IsContradictoryReplacement(value.SuffixTo, substituteSet, name, wordLength, allowPartialReplacement))
                            continue;

                        var result = CreateResult(
                            startOffset,
                            wordLength,
                            substituteSet,
                            value.SuffixTo,
                            replacement.OriginalReplacement || value.OriginalReplacement,
                            markComplete,
                            uniSubstituteSet);

                        // If the result is Empty, that's not going to help.
                        if (result != null)
                            results.Add(result);
                    }
                }
            }
            
            return results;
        }

        /// <summary>
        /// Rejects a candidate only under partial replacement, and only when the source text begins
        /// with the full name while the chosen substitution is something other than that name. For
        /// example, name "st" with source "street" is rejected unless the chosen text is exactly
        /// "st".
        /// </summary>
        private bool IsContradictoryReplacement(string source, Candidate substituteSet, string name, int wordLength, bool allowPartialReplacement)
        {
            if (allowPartialReplacement && source.StartsWith(name, StringComparison.Ordinal) && substituteSet.Substitution.SuffixTo != name)
                return true;
            return false;
        }

        /// <summary>
        /// Builds the result span from the candidate's offset and length, and the score list from
        /// its originality, fuzzy weight and prefix penalty. It returns null only for a fuzzy match
        /// over fewer than two characters.
        /// </summary>
        private AddressCandidate CreateResult(
            int startOffset,
            int wordLength,
            Candidate substituteSet,
            string suffixTo,
            bool isOriginalReplacement,
            bool markComplete,
            NormalizationProfile.SubstituteSet normalCorrection)
        {
            // A split character in a replacement for the First component is signalled by adding Flag9 to the mode.
            var hasSplitChar = normalCorrection.ComponentPosition == NormalizationProfile.ComponentPosition.First && suffixTo.IndexOfAny(DrillDownGeoCoder.SplitChars) >= 0;
            // Scores accumulate by rank: Rank6 marks an original replacement, Rank2 carries the
            // fuzzy distance and Rank1 the prefix distance. An exact, non-prefix, non-original
            // match leaves the list empty.
            var suffixRules = new List<MatchScore>();

            if (isOriginalReplacement)
                suffixRules.Add(new MatchScore(Rank.Rank6, 1));

            if (substituteSet.Weight > 0)
            {
                // The cost is the shorter of the matched source length and the replacement length.
                // Only candidates with a Weight above zero can be dropped by this check.
                var totalSuffixCost = Math.Min(substituteSet.Length, substituteSet.Substitution.SuffixTo.Length);

                if (totalSuffixCost < 2)
                    return null;

                // Costs below 2 have already returned, so a cost of exactly 2 doubles the weight
                // and any longer cost keeps it: weight 1 scores 2 at cost 2 and 1 at cost 5.
                var weightNeededBySuffix = totalSuffixCost <= 2 ? 2 : 1;
                suffixRules.Add(new MatchScore(Rank.Rank2, substituteSet.Weight * weightNeededBySuffix));
            }

            if (substituteSet.Penalty > 0)
            {
                suffixRules.Add(new MatchScore(Rank.Rank1,
                    substituteSet.Penalty));
            }

            // Start shifts the caller's word offset by the ending's offset inside the word. A
            // candidate that reaches the end of its searched text spans the rest of the word, so
            // wordLength 8 with Offset 3 gives length 5. Any other candidate keeps its own matched
            // length.
            return new AddressCandidate
            {
                Start = startOffset + substituteSet.Offset, 
                Length = substituteSet.EndsAtWordEnd ? 
                            wordLength - substituteSet.Offset 
                            : substituteSet.Length,
                Text = suffixTo,
                IsComplete = markComplete,
                Options = new AddressMatcher.MatchInfo
                {
                    BestScore = normalCorrection.RegionLevelMask,
                    Profile = normalCorrection.ComponentPosition,
                    Mode = hasSplitChar ? normalCorrection.Mode | AddressMatcher.SubstituteKind.Flag9 : normalCorrection.Mode,
                    Results = suffixRules
                }
            };
        }

        /// <summary>
        /// Dispatches on word position; any position other than WholeWord, Prefix and Suffix falls
        /// through to the any-position search. Ending-based searches return the shortest ending
        /// first, with the full name last where it is included.
        /// </summary>
        private List<Candidate> GetApplicableSubstituteSetsOrdered(
            string name,
            NormalizationProfile.WordPosition wordPosition,
            NormalizationProfile.SubstituteTypes substituteTypes,
            bool allowPartialReplacement,
            bool allowUnidirectional,
            int initialWordOffset)
        {
            if (wordPosition == NormalizationProfile.WordPosition.WholeWord)
                return GetApplicableWholeWordSubstituteSets(name, substituteTypes, allowPartialReplacement, allowUnidirectional, initialWordOffset);

            if (wordPosition == NormalizationProfile.WordPosition.Prefix)
                return GetApplicablePrefixSubstituteSets(name, substituteTypes, allowPartialReplacement, allowUnidirectional, initialWordOffset);

            if (wordPosition == NormalizationProfile.WordPosition.Suffix)
                return GetApplicableSuffixSubstituteSets(name, substituteTypes, allowPartialReplacement, allowUnidirectional, initialWordOffset);

            return GetApplicableAnyPosSubstituteSets(name, substituteTypes, allowPartialReplacement, allowUnidirectional, initialWordOffset);
        }

        private List<Candidate> GetApplicableWholeWordSubstituteSets(
            string name,
            NormalizationProfile.SubstituteTypes substituteTypes,
            bool allowPartialReplacement,
            bool allowUnidirectional,
            int initialWordOffset)
        {
            // A whole word is looked up as it stands, with prefix matching off.
            return GetApplicableSubstituteSets(name, substituteTypes, NormalizationProfile.WordPosition.WholeWord, allowPartialReplacement, false, allowUnidirectional, initialWordOffset);
        }

        private List<Candidate> GetApplicablePrefixSubstituteSets(
            string name,
            NormalizationProfile.SubstituteTypes substituteTypes,
            bool allowPartialReplacement,
            bool allowUnidirectional,
            int initialWordOffset)
        {
            // The prefix search is the only name-only search that enables prefix matching on the
            // lookup.
            return GetApplicableSubstituteSets(name, substituteTypes, NormalizationProfile.WordPosition.Prefix, allowPartialReplacement, true, allowUnidirectional, initialWordOffset);
        }

        private List<Candidate> GetApplicableSubstituteSets(
            string name,
            NormalizationProfile.SubstituteTypes substituteTypes,
            NormalizationProfile.WordPosition wordPosition,
            bool allowPartialReplacement,
            bool prefixAllowed,
            bool allowUnidirectional,
            int initialWordOffset)
        {
            var ret = new List<Candidate>();

            var substituteSets = normalization.GetIndexedSubstituteSetsOfTypeAndWordPosition(substituteTypes, wordPosition);
            // Without partial replacement, a prefix search discards matches whose Matched text
            // equals the whole name.
            var skipWholeMatches = !allowPartialReplacement && wordPosition == NormalizationProfile.WordPosition.Prefix;

            // The name is searched at offset 0, so FindSubstituteSets keeps the digit-match
            // requirement.
            ret.AddRange(FindSubstituteSets(
                name,
                substituteSets,
                allowPartialReplacement,
                prefixAllowed,
                0,
                allowUnidirectional,
                skipWholeMatches,
                initialWordOffset
            ));

            return ret;
        }

        private List<Candidate> GetApplicableSuffixSubstituteSets(
            string name,
            NormalizationProfile.SubstituteTypes substituteTypes,
            bool allowPartialReplacement,
            bool allowUnidirectional,
            int initialWordOffset)
        {
            // The suffix search tries only proper endings: the full name is not added and prefix
            // matching is off.
            return GetApplicableAnyPosSubstituteSets(name, substituteTypes, allowPartialReplacement, allowUnidirectional, NormalizationProfile.WordPosition.Suffix, false, false, initialWordOffset);
        }

        private List<Candidate> GetApplicableAnyPosSubstituteSets(
            string name,
            NormalizationProfile.SubstituteTypes substituteTypes,
            bool allowPartialReplacement,
            bool allowUnidirectional,
            int initialWordOffset)
        {
            // The any-position search also tries the full name and allows prefix matching.
            return GetApplicableAnyPosSubstituteSets(name, substituteTypes, allowPartialReplacement, allowUnidirectional, NormalizationProfile.WordPosition.Any, true, true, initialWordOffset);
        }

        private List<Candidate> GetApplicableAnyPosSubstituteSets(
            string name,
            NormalizationProfile.SubstituteTypes substituteTypes,
            bool allowPartialReplacement,
            bool allowUnidirectional,
            NormalizationProfile.WordPosition wordPosition,
            bool prefixAllowed,
            bool majorSuffixAllowed,
            int initialWordOffset)
        {
            var ret = new List<Candidate>();
            var substituteSets = normalization.GetIndexedSubstituteSetsOfTypeAndWordPosition(substituteTypes, wordPosition);
            // GetProperEndings hands back a copy, so appending the full name here leaves the
            // memoized list unchanged.
            var endings = GetProperEndings(name);

            if (majorSuffixAllowed)
                endings.Add(name);

            foreach (var ending in endings)
            {
                // Each ending is searched with its offset inside the name. For "abcd" the endings
                // "d", "cd" and "bcd" get offsets 3, 2 and 1, and the full name, when added, gets
                // offset 0.
                ret.AddRange(FindSubstituteSets
                (
                    ending,
                    substituteSets,
                    allowPartialReplacement,
                    prefixAllowed,
                    name.Length - ending.Length,
                    allowUnidirectional,
                    false,
                    initialWordOffset
                ));
            }

            return ret;
        }

        /// <summary>
        /// Queries the fuzzy index for one searched text and keeps each match that has a usable
        /// replacement, emitting one Candidate per matched source length.
        /// </summary>
        private List<Candidate>  FindSubstituteSets(
            string name,
            IFuzzyMatcher<NormalizationProfile.SubstituteSet> substituteSets,
            bool allowPartialReplacement,
            bool prefixAllowed,
            int nameOffset,
            bool allowUnidirectional,
            bool skipWholeMatches,
            int wordOffset)
        {
            var ret = new List<Candidate>();
            var options = EditDistanceOptions.AllowTranspositions |
                            EditDistanceOptions.RequireFirstCharacterMatch |
                            EditDistanceOptions.RequireDigitMatches;
            
            // Endings that start inside the word drop the digit requirement, so only searches from
            // the word's first character demand matching digits.
            if (nameOffset > 0)
                options &= (~EditDistanceOptions.RequireDigitMatches);


            var matches = substituteSets.FindMatches(name, wordOffset, options,
                EditDistanceFlags.None, allowPartialReplacement, prefixAllowed);

            // comp decides which values of a matched rule fit the matched text. Under partial
            // replacement a value's SuffixTo must start with that text; otherwise the two must be
            // equal.
            Func<string, string, bool> comp;
            if (allowPartialReplacement)
                comp = (cand, srch) => cand.StartsWith(srch, StringComparison.Ordinal);
            else
                comp = (cand, srch) => cand == srch;
            

            foreach (var match in matches)
            {
                var rule = match.Item;

                // Only prefix searches without partial replacement set skipWholeMatches.
                if (skipWholeMatches && match.Matched == name)
                    continue;
                
                var isOriginalReplacement = true;
                string matchSubsRule = null;
                // A unidirectional rule matched on its source is accepted only when
                // allowUnidirectional is set, and it is never an original replacement.
                if (rule.IsUnidirectional && rule.UnidirectionalSource == match.Matched)
                {
                    if (!allowUnidirectional)
                        continue;
                    
                    isOriginalReplacement = false;
                    matchSubsRule = rule.UnidirectionalSource;
                }
                else
                {
                    foreach (var substitute in rule.Values)
                    {
                        if (!comp.Invoke(substitute.SuffixTo, match.Matched))
                            continue;
                        
                        // The first fitting value is chosen, but the last fitting value that is
                        // not an original replacement takes over. The candidate counts as original
                        // only if every fitting value is. If no value fits, matchSubsRule stays
                        // null and the match adds nothing.
                        if (matchSubsRule == null || substitute.OriginalReplacement == false)
                            matchSubsRule = substitute.SuffixTo;
                        
                        isOriginalReplacement = substitute.OriginalReplacement && isOriginalReplacement;
                    }
                }

                if (matchSubsRule != null)
                {
                    // One candidate is emitted per source length in the match's range, so
                    // MinMatchedLength 3 and MaxMatchedLength 5 give three candidates.
                    // EndsAtWordEnd is set only where the length covers the whole searched text.
                    for (var actualSourceLength = match.MinMatchedLength;
                        actualSourceLength <= match.MaxMatchedLength;
                        actualSourceLength++)
                    {
                        // Weight takes the fuzzy distance and Penalty the prefix distance;
                        // CreateResult turns them into Rank2 and Rank1 scores.
                        ret.Add(new Candidate
                        {
                            Offset = nameOffset,
                            Length = actualSourceLength,
                            EndsAtWordEnd = actualSourceLength == name.Length,
                            Substitute = rule,
                            Substitution = new NormalizationProfile.ProfileEntry(matchSubsRule, isOriginalReplacement),
                            Weight = match.FuzzyDistance,
                            Penalty = match.PrefixDistance,
                        });
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets all proper endings of the given string.
        /// </summary>
        private List<string> GetProperEndings(string text)
        {
            // Holding the lock across the check, the fill and the copy keeps other callers from
            // seeing the memo part-way through an update.
            lock (EndsMemoLock)
            {
                if (!EndsMemo.ContainsKey(text))
                {
                    // Start from 1 so that we don't get duplicate strings.
                    var endMatches = new List<string>();
                    // Endings are built shortest first, with lengths from 1 to text.Length - 1, so
                    // an empty or one-character text gives an empty list.
                    for (int i = 1; i < text.Length; i++)
                    {
                        endMatches.Add(text.Substring(text.Length - i));
                    }
                    EndsMemo[text] = endMatches;
                }
                // Callers receive a new list each time, so they can add to it without changing the
                // memo.
                return new List<string>(EndsMemo[text]);
            }
            
        }

        /// <summary>
        /// One accepted match at one source length. Offset is where the searched text starts within
        /// the name, Length is the matched source length, and Substitution holds the chosen
        /// replacement text with its originality flag.
        /// </summary>
        private class Candidate
        {
            public int Offset;
            public int Length;
            public NormalizationProfile.SubstituteSet Substitute;
            public NormalizationProfile.ProfileEntry Substitution;
            public bool EndsAtWordEnd;
            public int Weight;
            public int Penalty;
        }
    }
}
