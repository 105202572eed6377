/*
 * Produces address spelling variants from one country's normalization profile. GetSubstitutions
 * splits the input at word starts and asks the profile's substitute detector for candidate
 * replacements in three passes: multi-word phrases, one word's prefixes and suffixes, and affix
 * words together with the words after them. Abstract hooks turn word counts and indexes into text
 * and character spans for these passes. GetVariants then sorts the candidates by position and
 * applies every left-to-right combination of non-overlapping ones. It returns the original phrase
 * plus each rewritten phrase.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
    internal abstract class AddressVariantGenerator
    {
        // Internal members
        protected NormalizationProfile Profile;
        /// <summary>
        /// Taken from Profile in the constructor; every detector query in this class goes through
        /// it.
        /// </summary>
        protected SubstituteMatcher Detector;

        protected abstract int ResolveIndex(int indexInBulk);
        protected abstract string ReplaceToken(string originalInput, string mappedInput);

        /// <summary>
        /// The span hooks below receive mappedPositionOf with the input length appended as its last
        /// entry, and their results are passed to the detector as the index and string length of
        /// each candidate span.
        /// </summary>
        protected abstract int GetStartOffset(
            List<int> mappedPositionOf, int indexInBulk, int wordCountInBulk);

        protected abstract string ExtractWords(
            string originalInput, List<int> mappedPositionOf, int indexInBulk, int wordCountInBulk);

        protected abstract int GetWordLength(
            List<int> mappedPositionOf, int indexInBulk, int wordCountInBulk);

        protected abstract int GetWordStart(
            List<int> mappedPositionOf, int wordCountInBulk);

        protected abstract string GetWordText(
            string originalInput, List<int> mappedPositionOf, int wordCountInBulk);

        protected abstract int GetWordEnd(
            List<int> mappedPositionOf, int wordCountInBulk, int inputLength);

        /// <summary>
        /// AffixPosition drives the ordinal pass and half of the single-word pass; PrimaryPosition
        /// drives the phrase pass, the words after an affix match and the other half of the
        /// single-word pass.
        /// </summary>
        protected abstract NormalizationProfile.SubstituteTypes AffixPosition { get; }
        protected abstract NormalizationProfile.SubstituteTypes PrimaryPosition { get; }

        public AddressVariantGenerator(SimpleRepository repo, Country country)
        {
            // Both fields are fixed here, and the profile also caps how many words each pass tries
            // per substitute type.
            Profile = repo.GetNormalizationProfile(country);
            Detector = Profile.SubstituteDetector;
        }

        // Helper methods

        protected Set<string> GetVariants(string possiblePhrase, List<AddressCandidate> substitutions)
        {
            // Sorting by Start lets the recursion keep one running offset and reject overlaps with
            // a single comparison. This sorts the caller's list in place, and because List.Sort is
            // not stable, candidates with equal Start keep no set order.
            substitutions.Sort(
                (x, y) => { return x.Start.CompareTo(y.Start); });

            var usedWords = new Set<string>();
            usedWords.Add(possiblePhrase);

            // Starting at index 0, original position 0 and offset 0 lets any candidate be the
            // first one applied.
            SubstituteRecursive(usedWords, possiblePhrase, substitutions, 0, 0, 0);

            return usedWords;
        }

        /// <summary>
        /// Each level tries every later candidate as the next replacement, so the output covers all
        /// ordered subsets of non-overlapping candidates. minStart and Start stay in original-input
        /// coordinates, while currentOffset carries the total length change so far to map Start
        /// into the rewritten phrase.
        /// </summary>
        private void SubstituteRecursive(
            Set<string> usedWords,
            string possiblePhrase,
            List<AddressCandidate> substitutions,
            int minIndex,
            int minStart,
            int currentOffset)
        {
            for (var i = minIndex; i < substitutions.Count; i++)
            {
                var substitution = substitutions[i];
                // For "N Main St" with {Start 0, Length 1, "North"} and {Start 7, Length 2,
                // "Street"}, applying the first gives offset +4. The second then lands at 11 in
                // "North Main St" and yields "North Main Street"; the second alone yields "N Main
                // Street".
                var start = substitution.Start + currentOffset;

                // The && order rejects an overlapping candidate before Substring is read. A
                // candidate whose text already matches its span adds nothing and is not followed
                // deeper.
                if (substitution.Start >= minStart &&
                    substitution.Text != possiblePhrase.Substring(start, substitution.Length))
                {
                    var newPossiblePhrase =
                        possiblePhrase.Substring(0, start) +
                        substitution.Text +
                        possiblePhrase.Substring(start + substitution.Length);

                    usedWords.Add(newPossiblePhrase);

                    var newOffset =
                        currentOffset +
                        substitution.Text.Length - substitution.Length;

                    // Passing i + 1 and the end of this candidate stops later levels from reusing
                    // it or touching any text it replaced.
                    SubstituteRecursive(usedWords, newPossiblePhrase, substitutions,
                        i + 1, substitution.Start + substitution.Length, newOffset);
                }
            }
        }

        /// <summary>
        /// Candidates come back as phrase, single-word and ordinal results concatenated in that
        /// order, with no deduplication between passes.
        /// </summary>
        public List<AddressCandidate> GetSubstitutions(
            string originalInput, bool suppressError, int maxNoOfMatches,
            bool advanced = false)
        {
            var substitutions = new List<AddressCandidate>();

            // Empty input returns before word starts are searched, and input with no word starts
            // also yields an empty list.
            if (originalInput == String.Empty)
                return substitutions;

            var mappedPositionOf = AddressCandidate.FindWordStarts(originalInput);

            if (mappedPositionOf.Count < 1)
                return new List<AddressCandidate>();

            // Appending the length gives the hooks an end boundary after the last word, and
            // InputPhraseWordCount subtracts it back out.
            mappedPositionOf.Add(originalInput.Length);

            substitutions.AddRange(SubstitutePossibilitiesPhrase(
                originalInput, mappedPositionOf, suppressError, advanced, maxNoOfMatches));
            substitutions.AddRange(SubstitutePossibilitiesWord(
                originalInput, mappedPositionOf, suppressError, advanced, maxNoOfMatches));
            substitutions.AddRange(SubstitutePossibilitiesOrdinal(
                originalInput, mappedPositionOf, suppressError, advanced, maxNoOfMatches));

            return substitutions;
        }

        private List<AddressCandidate> SubstitutePossibilitiesPhrase(
            string originalInput,
            List<int> mappedPositionOf,
            bool suppressError,
            bool advanced,
            int maxNoOfMatches)
        {
            var substitutions = new List<AddressCandidate>();

            // The limit is the smaller of the counted words and the longest Primary phrase the
            // profile knows, so a non-positive value skips the loop.
            var maxWordCount = Math.Min(InputPhraseWordCount(mappedPositionOf),
                Profile.GetMaxWordCountOfType(PrimaryPosition));

            for (var i = 1; i <= maxWordCount; i++)
            {
                var inputPhrase = GetWordText(originalInput, mappedPositionOf, i);
                var possibilities = GetSubstitutions(PrimaryPosition, originalInput,
                    mappedPositionOf, i, inputPhrase, suppressError,
                    advanced, maxNoOfMatches);

                substitutions.AddRange(possibilities);
            }

            return substitutions;
        }

        private List<AddressCandidate> SubstitutePossibilitiesWord(
            string originalInput,
            List<int> mappedPositionOf,
            bool suppressError,
            bool advanced,
            int maxNoOfMatches)
        {
            var substitutions = new List<AddressCandidate>();

            // Only a one-word span is checked here, against both substitute types, each at suffix,
            // prefix and any position.
            var index = GetWordStart(mappedPositionOf, 1);

            var inputWord = GetWordText(originalInput, mappedPositionOf, 1);
            var strLen = GetWordEnd(mappedPositionOf, 1, originalInput.Length);

            var phraseSubs = GetAffixSubstitutions(
                inputWord, index, strLen, suppressError, advanced,
                PrimaryPosition, maxNoOfMatches);

            var wordSubs = GetAffixSubstitutions(
                inputWord, index, strLen, suppressError, advanced,
                AffixPosition, maxNoOfMatches);

            substitutions.AddRange(phraseSubs);
            substitutions.AddRange(wordSubs);

            return substitutions;
        }

        private List<AddressCandidate> SubstitutePossibilitiesOrdinal(
            string originalInput,
            List<int> mappedPositionOf,
            bool suppressError,
            bool advanced,
            int maxNoOfMatches)
        {
            var substitutions = new List<AddressCandidate>();

            // Subtracting one leaves out the affix word itself, and the profile's longest Primary
            // phrase caps the following-word limit as well.
            var substituteWordCount = Math.Min(
                InputPhraseWordCount(mappedPositionOf) - 1,
                Profile.GetMaxWordCountOfType(PrimaryPosition));

            var maxWordCount = Math.Min(
                InputPhraseWordCount(mappedPositionOf),
                Profile.GetMaxWordCountOfType(AffixPosition));

            for (var i = 1; i <= maxWordCount; i++)
            {
                var inputWord = GetWordText(originalInput, mappedPositionOf, i);

                var ordinalSubs2 = GetSubstitutions(AffixPosition, originalInput,
                    mappedPositionOf, i, inputWord, suppressError,
                    advanced, maxNoOfMatches);

                substitutions.AddRange(ordinalSubs2);

                // Words after the affix are searched only when the i-word span itself matched.
                if (ordinalSubs2.Count > 0)
                {
                    // Count - 1 - i counts the entries left after the i-word span, with the
                    // appended boundary excluded. For example, Count 5 and i 1 give 3, and with 3
                    // counted words and a Primary cap of 3 the limit is min(3, 2) = 2.
                    var followingWordCount = Math.Min(
                        mappedPositionOf.Count - 1 - i, substituteWordCount);

                    for (var j = 1; j <= followingWordCount; j++)
                    {
                        var word = ExtractWords(originalInput,
                            mappedPositionOf, j, i);

                        var wordSubs = GetSubstitutions(originalInput,
                            mappedPositionOf, j, i, word, advanced, maxNoOfMatches);

                        substitutions.AddRange(wordSubs);
                    }

                    if (followingWordCount > 0)
                    {
                        // Affix checks on the following word run only when at least one following
                        // word exists, and they pass suppressError as false whatever the caller
                        // asked.
                        substitutions.AddRange(GetFollowingAffixSubstitutions(
                            originalInput, mappedPositionOf, false, advanced, i,
                            maxNoOfMatches));
                    }
                }
            }

            return substitutions;
        }

        /// <summary>
        /// For a list [0, 5, 10, 14] this returns 2.
        /// </summary>
        private static int InputPhraseWordCount(List<int> mappedPositionOf)
        {
            return mappedPositionOf.Count - 2; // first and last are not counted
        }

        /// <summary>
        /// Whole-word lookup of the given substitute type over the wordCountInBulk-word span
        /// bounded by GetWordStart and GetWordEnd.
        /// </summary>
        private List<AddressCandidate> GetSubstitutions(
            NormalizationProfile.SubstituteTypes substituteWordType,
            string originalInput,
            List<int> mappedPositionOf,
            int wordCountInBulk,
            string inputWord,
            bool suppressError,
            bool advanced,
            int maxNoOfMatches)
        {
            var index = GetWordStart(mappedPositionOf, wordCountInBulk);

            var stringLength = GetWordEnd(
                mappedPositionOf, wordCountInBulk, originalInput.Length);

            return Detector.FindSubstitutions(inputWord,
                index,
                stringLength,
                suppressError,
                advanced,
                substituteWordType,
                NormalizationProfile.WordPosition.WholeWord,
                maxNoOfMatches, true);
        }

        /// <summary>
        /// Used for words after an affix match: the span comes from GetStartOffset and
        /// GetWordLength, the type is always PrimaryPosition, and errors are never suppressed.
        /// </summary>
        private List<AddressCandidate> GetSubstitutions(
            string originalInput,
            List<int> mappedPositionOf,
            int indexInBulk,
            int wordCountInBulk,
            string inputWord,
            bool advanced,
            int maxNoOfMatches)
        {
            var stringLength = GetWordLength(mappedPositionOf, indexInBulk, wordCountInBulk);
            var index = GetStartOffset(mappedPositionOf, indexInBulk, wordCountInBulk);

            return Detector.FindSubstitutions(inputWord,
                index,
                stringLength,
                false,
                advanced,
                PrimaryPosition,
                NormalizationProfile.WordPosition.WholeWord,
                maxNoOfMatches, true);
        }

        /// <summary>
        /// Checks the one-word span that ExtractWords returns at index 1 for wordCountInBulk,
        /// looking for Primary prefixes, suffixes and any-position matches.
        /// </summary>
        private List<AddressCandidate> GetFollowingAffixSubstitutions(
            string originalInput,
            List<int> mappedPositionOf,
            bool suppressError,
            bool advanced,
            int wordCountInBulk,
            int maxNoOfMatches)
        {
            var word = ExtractWords(originalInput, mappedPositionOf, 1, wordCountInBulk);
            var index = GetStartOffset(mappedPositionOf, 1, wordCountInBulk);
            var stringLength = GetWordLength(mappedPositionOf, 1, wordCountInBulk);

            return GetAffixSubstitutions(word, index, stringLength, suppressError,
                advanced, PrimaryPosition, maxNoOfMatches);
        }

        /// <summary>
        /// Runs three detector queries over the same span in suffix, prefix and any order and
        /// concatenates them, so one span can return overlapping candidates from more than one
        /// query.
        /// </summary>
        private List<AddressCandidate> GetAffixSubstitutions(
            string inputWord,
            int index,
            int stringLength,
            bool suppressError,
            bool advanced,
            NormalizationProfile.SubstituteTypes substituteWordType,
            int maxNoOfMatches)
        {
            var substitutions = new List<AddressCandidate>();

            substitutions.AddRange(Detector.FindSubstitutions(inputWord, index, stringLength,
                suppressError, advanced, substituteWordType,
                NormalizationProfile.WordPosition.Suffix, maxNoOfMatches, true));
            substitutions.AddRange(Detector.FindSubstitutions(inputWord, index, stringLength,
                suppressError, advanced, substituteWordType,
                NormalizationProfile.WordPosition.Prefix, maxNoOfMatches, true));
            substitutions.AddRange(Detector.FindSubstitutions(inputWord, index, stringLength,
                suppressError, advanced, substituteWordType,
                NormalizationProfile.WordPosition.Any, maxNoOfMatches, true));

            return substitutions;
        }
    }
}
