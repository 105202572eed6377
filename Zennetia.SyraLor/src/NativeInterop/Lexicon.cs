/*
 * Gathers what one lexicon source supplies into public fields: a token list, a letter-to-count map
 * and a NormalizationIndex for each of the four token kinds (prefix, type before, type after,
 * suffix), plus a culture string. The constructor pulls all of them from an INormalizer, such as
 * NodeLexiconSource or XmlLexiconSource, so the object is filled once and then read directly.
 */
#region

using System.Collections.Generic;
using Zennetia.SyraLor.Normalization;

#endregion

namespace NativeInterop
{
    internal class Lexicon
    {
        public string Culture;
        /// <summary>
        /// These initializers run before the constructor body, which replaces every list and map
        /// with what the source returns, so the fields never keep these empty instances.
        /// </summary>
        public List<string> PrefixTokens = new List<string>();
        public List<string> TypeBeforeTokens = new List<string>();
        public List<string> TypeAfterTokens = new List<string>();
        public List<string> SuffixTokens = new List<string>();
        public Dictionary<char, int> PrefixLetterIndex = new Dictionary<char, int>();
        public Dictionary<char, int> TypeBeforeLetterIndex = new Dictionary<char, int>();
        public Dictionary<char, int> TypeAfterLetterIndex = new Dictionary<char, int>();
        public Dictionary<char, int> SuffixLetterIndex = new Dictionary<char, int>();
        public NormalizationIndex PrefixIndex, TypeBeforeIndex, TypeAfterIndex, SuffixIndex;

        public Lexicon(INormalizer source)
        {
            Culture = source.GetDescription();
            PrefixTokens = source.Tokenize(NormToken.Prefix);
            TypeBeforeTokens = source.Tokenize(NormToken.TypeBefore);
            TypeAfterTokens = source.Tokenize(NormToken.TypeAfter);
            SuffixTokens = source.Tokenize(NormToken.Suffix);
            PrefixLetterIndex = source.GetCharCounts(NormToken.Prefix);
            TypeBeforeLetterIndex = source.GetCharCounts(NormToken.TypeBefore);
            TypeAfterLetterIndex = source.GetCharCounts(NormToken.TypeAfter);
            SuffixLetterIndex = source.GetCharCounts(NormToken.Suffix);
            PrefixIndex = source.BuildIndex(NormToken.Prefix);
            TypeBeforeIndex = source.BuildIndex(NormToken.TypeBefore);
            TypeAfterIndex = source.BuildIndex(NormToken.TypeAfter);
            SuffixIndex = source.BuildIndex(NormToken.Suffix);
        }
    }
}
