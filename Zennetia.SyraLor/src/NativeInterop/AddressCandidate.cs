/*
 * Cuts a query string into spans of consecutive words and turns each span into address candidates,
 * using the profile's substitute detector for the Subregion type. FindWordStarts locates where
 * words begin, treating the geocoder's split characters and the comma as separators.
 * GenerateVariantsForPosition uses those starts to cut spans, and GenerateVariants repeats this
 * for every word position and concatenates the results. Two candidates are equal when Start,
 * Length and Text match, and the hash uses the same three fields.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.IO;
using Zennetia.SyraLor.Normalization;
using Console = System.Console;

namespace NativeInterop
{
    internal class AddressCandidate
    {
        public int Start;
        public int Length;
        public string Text;
        public bool IsComplete;
        public bool IsPartial;
        private const char Comma = ',';
        internal static readonly char[] SeparatorChars = ArrayUtils.Concat(DrillDownGeoCoder.SplitChars, new[] { Comma });
        /// <summary>
        /// Each instance gets its own MatchInfo, so changing one candidate's options does not
        /// affect another.
        /// </summary>
        public AddressMatcher.MatchInfo Options = new AddressMatcher.MatchInfo();

        public override bool Equals(object obj)
        {
            // IsComplete, IsPartial and Options are ignored, so candidates for the same span and
            // text are equal even when their flags differ.
            var other = obj as AddressCandidate;
            return other != null && (Start == other.Start &&
                                     Length == other.Length &&
                                     Text == other.Text);
        }

        public override int GetHashCode()
        {
            // The int, string and int are joined as a string, e.g. 3, "Main", 4 gives "3Main4", so
            // equal candidates always hash alike.
            return (Start + Text + Length).GetHashCode();
        }

        public int End
        {
            get { return Start + Length; }
        }

        // return starting indexes of words.
        public static List<int> FindWordStarts(string query)
        {
            var wordStarts = new List<int>();

            // Starting true makes a non-separator at index 0 count as a word start; e.g. "a,b,,c"
            // gives [0,2,5], and an empty or all-separator query gives an empty list.
            var atSeparator = true;
            for (int i = 0; i < query.Length; i++)
            {
                if (Array.IndexOf(SeparatorChars, query[i]) == -1)
                {
                    if (atSeparator)
                        wordStarts.Add(i);
                    atSeparator = false;
                }
                else
                {
                    atSeparator = true;
                }
            }

            return wordStarts;
        }

        public static List<AddressCandidate> GenerateVariants(string query, NormalizationProfile profile, int maxResults)
        {
            var candidates = new List<AddressCandidate>();

            // maxResults is passed unchanged to each per-position call, so this method does not
            // cap the combined list at maxResults.
            foreach (NormalizationProfile.WordPosition position in Enum.GetValues(typeof(NormalizationProfile.WordPosition)))
                candidates.AddRange(GenerateVariantsForPosition(query, position, profile, maxResults));

            return candidates;
        }

        private static List<AddressCandidate> GenerateVariantsForPosition(string query, NormalizationProfile.WordPosition position, NormalizationProfile profile, int maxResults)
        {
            var candidates = new List<AddressCandidate>();
            var wordStarts = FindWordStarts(query);

            var wordCount = wordStarts.Count;

            // Only Whole spans several words, up to the Subregion word limit but never more than
            // the query has; other positions use single words, and an empty query yields no spans.
            var maxWords = position == NormalizationProfile.WordPosition.Whole ? Math.Min(wordCount, profile.GetMaxWordCountOfType(NormalizationProfile.SubstituteTypes.Subregion)) : 1;

            for (int wordsInCandidate = 1; wordsInCandidate <= maxWords; wordsInCandidate++)
            {
                for (int wordIndex = 0; wordIndex <= wordCount - wordsInCandidate; wordIndex++)
                {
                    var start = wordStarts[wordIndex];
                    // A span that ends at the query's last word runs to the end of the string;
                    // otherwise it stops one character before the next word. E.g. "a,b,c" has
                    // starts [0,2,4], so two words from index 0 end at 3, giving "a,b".
                    var end = wordIndex == wordCount - wordsInCandidate ? query.Length : wordStarts[wordIndex + wordsInCandidate] - 1;

                    // Only the single character before the next word is dropped, so any extra
                    // trailing commas are trimmed here.
                    var text = query.Substring(start, end - start).TrimEnd(Comma);

                    // The fourth argument is true only when the span reaches the end of the query.
                    candidates.AddRange(profile.SubstituteDetector.FindSubstitutions(text, start, text.Length, wordIndex == wordCount - wordsInCandidate, false, NormalizationProfile.SubstituteTypes.Subregion, position, maxResults, true));

                    if (position == NormalizationProfile.WordPosition.Whole || position == NormalizationProfile.WordPosition.Suffix)
                    {
                        // For Whole and Suffix, trailing split characters trigger a second lookup
                        // on the trimmed text, which keeps the untrimmed length.
                        var trimmed = text.TrimEnd(DrillDownGeoCoder.SplitChars);
                        if (trimmed.Length != text.Length)
                            candidates.AddRange(profile.SubstituteDetector.FindSubstitutions(trimmed, start, text.Length, false, false, NormalizationProfile.SubstituteTypes.Subregion, position, maxResults, false));
                    }
                }
            }

            return candidates;
        }
    }
}
