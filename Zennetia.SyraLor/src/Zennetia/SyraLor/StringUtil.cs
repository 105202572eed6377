/*
 * Static string helpers with no shared state. They cover normalization for comparison
 * (lowercasing, stripping diacritics, spelling out a few letters) and conversion between managed
 * strings and zero-terminated UTF-8 in unmanaged memory. They also cover pipe-delimited template
 * expansion, escaping for SQL quotes and bracket LIKE patterns, hash digests written as letters,
 * and cleanup of whitespace, commas and hyphens. Normalize, EqualsNormalized and
 * ContainsNormalized all run through NormalizeInPlace, which relies on StripDiacritics. The native
 * readers scan for a zero byte to find a string's end before decoding it, unless a byte length is
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    internal static class StringUtil
    {
        /// <summary>
        /// Reassigns str through the reference and leaves null and empty input untouched.
        /// Lowercasing runs first so the lowercase literals below also catch capitals: "Øre"
        /// becomes "øre", StripDiacritics keeps ø because it has no canonical decomposition, and
        /// the replacement then gives "ore".
        /// </summary>
        public static void NormalizeInPlace(ref string str)
        {
            if (String.IsNullOrEmpty(str)) {
                return;
            }
            // lowercase
            str = str.ToLower();

            // replace accented chars & other variants with their fundamental latin letter
            str = StripDiacritics(str);

            // as of unicode 4.0 not all ligatures are defined at compatibility level
            // not even the very common ones like ae, ffi
            str = str.Replace("ø", "o");
            str = str.Replace("ł", "l");
            str = str.Replace("ß", "ss");

            // turn different apostrophes into ASCII apostrophe
            str = str.Replace("ʿ", "'");
        }

        // http://msdn.microsoft.com/en-us/library/system.globalization.normalizationform.aspx.
        public static string StripDiacritics(String stIn)
        {
            // Decomposes to FormD, drops nonspacing marks and format characters, and recomposes to
            // FormC, so "é" splits into e plus U+0301 and comes back as "e". j walks the original
            // string in step with i so that kana can be copied from it.
            int j = 0;
            String stFormD = stIn.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();

            // The loop stops once j reaches the input length, so j counts kept base characters
            // against the original string; combining marks do not advance it, and a Korean syllable
            // advances it once, at its last jamo.
            for (int i = 0; i < stFormD.Length && j < stIn.Length; i++) {
                System.Globalization.UnicodeCategory uc = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(
                                                                stFormD[i]);

                // For a code unit in the kana block, the original character at j is copied rather
                // than the decomposed one. A voiced kana such as が, which FormD splits into か plus
                // U+3099, therefore comes out unchanged.
                if (stFormD[i] >= 0x3040 && stFormD[i] <= 0x30FF) {
                    sb.Append(stIn[j]);
                    j++;
                    continue;
                }

                switch (uc) {
                case System.Globalization.UnicodeCategory.NonSpacingMark:
                case System.Globalization.UnicodeCategory.Format:
                    continue; // don't copy the character
                default:
                    sb.Append(stFormD[i]);
                    // A vowel or final jamo next comes from the same original syllable as this one.
                    if (i + 1 == stFormD.Length || stFormD[i + 1] < 0x1161 || stFormD[i + 1] > 0x11C2) {
                        j++;
                    }
                    break;
                }
            }

            // FormC rejoins the jamo kept above, for example U+1100 U+1161 back into 가.
            return (sb.ToString().Normalize(NormalizationForm.FormC));
        }

        public static IntPtr ToNativeUtf8(String s)
        {
            int byteCount;
            return ToNativeUtf8(s, out byteCount);
        }

        /// <summary>
        /// The returned block comes from Marshal.AllocHGlobal; the caller owns it and must release
        /// it with Marshal.FreeHGlobal. byteCount excludes the terminating zero, so "é" gives
        /// byteCount 2 in a 3-byte block, and null gives IntPtr.Zero and 0.
        /// </summary>
        public static IntPtr ToNativeUtf8(String s, out int byteCount)
        {
            if (s == null) {
                byteCount = 0;
                return IntPtr.Zero;
            }

            byteCount = UTF8Encoding.UTF8.GetByteCount(s);
            var bytes = new byte[byteCount + 1];
            UTF8Encoding.UTF8.GetBytes(s, 0, s.Length, bytes, 0);
            bytes[byteCount] = 0;

            var ptr = Marshal.AllocHGlobal(byteCount + 1);
            Marshal.Copy(bytes, 0, ptr, byteCount + 1);

            return ptr;
        }

        /// <summary>
        /// Normalize leaves null as null, so two nulls compare equal while null and "" do not;
        /// "Crème" and "CREME" compare equal.
        /// </summary>
        public static bool EqualsNormalized(string a, string b)
        {
            return StringUtil.Normalize(a) == StringUtil.Normalize(b);

        }
        /// <summary>
        /// Tests whether normalized a occurs inside normalized b; neither argument may be null.
        /// </summary>
        public static bool ContainsNormalized(string a, string b)
        {
            return StringUtil.Normalize(b).IndexOf(StringUtil.Normalize(a), StringComparison.Ordinal) >= 0;
        }

        [Unobfuscated]
        public static string Normalize(string str)
        {
            StringUtil.NormalizeInPlace(ref str);
            return str;
        }

        public static bool IsNullOrBlank(string str)
        {
            // empty string is effectively whitespace, won't match unprintable chars
            if (String.IsNullOrEmpty(str)) {
                return true;
            }
            if (String.IsNullOrEmpty(str.Trim())) {
                return true;    // string consists only of whitespace
            }

            return false;
        }

        public static string DescribeException(Exception ex)
        {
            return String.Format("{0}\n{1}", ex.Message, ex.StackTrace);
        }

        /// <summary>
        /// Get message and stack trace from an exception.
        /// </summary>
        /// <param name="ex">The exception to print.</param>
        /// <returns>A printable string.</returns>
        [Unobfuscated]
        public static string PrintException(Exception ex)
        {
            if (ex == null) {
                return String.Empty;
            }
            // Recurses through InnerException until it is null, appending each level with no
            // separator between levels.
            return ex.Message + " Stacktrace: " + ex.StackTrace + PrintException(ex.InnerException);
        }

        /// <summary>
        /// Returns true for a non-ASCII character that maps to a Latin letter. That is either one
        /// of the four characters NormalizeInPlace replaces, or a character whose FormD form starts
        /// with printable ASCII: 'é' gives e plus U+0301. '中' and 'Ø' do not decompose and give
        /// false.
        /// </summary>
        public static bool IsTransliterable(char c)
        {
            // Assume that ASCII is never diacritic.
            if (IsAsciiCharacterOrWhiteSpace(c)) {
                return false;
            }

            // And that these characters are diacritic.
            switch (c) {
            case 'ø':
            case 'ł':
            case 'ß':
            case 'ʿ':
                return true;
            }

            //Compose the string into two characters
            //(The letter and its accent)
            string chars = c.ToString();
            chars = chars.Normalize(System.Text.NormalizationForm.FormD);

            //if the base letter is ASCII, the character was composed so it had an accent
            return IsAsciiCharacterOrWhiteSpace(chars[0]);
        }

        private static bool IsAsciiCharacterOrWhiteSpace(char c)
        {
            // Covers code points 32 to 126, so space counts but tab and newline do not.
            return (c >= (char)32 && c < (char)127);
        }

        /// <summary>
        /// Because string.Format fails when message contains curly braces
        /// (use as placeholder text for some interpolation stuff).
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Substitute(string input)
        {
            // Splits on '|' and drops empty pieces, then removes the first piece starting with '$'
            // and puts later '$' pieces back between pipes. Other pieces lose their pipes, so
            // "a|$x|b|$y|" becomes "ab|$y|".
            string[] split = input.Split(("|").ToCharArray());
            string output = "";
            bool finished = false;

            foreach (string str in split) {
                if (str.Length > 0) {
                    if (str[0] == '$') {
                        if (!finished) {
                            finished = true;
                        } else {
                            output += "|" + str + "|";
                        }
                    } else {
                        output += str;
                    }
                }
            }

            return output;
        }

        public static string Substitute(string input, int number)
        {
            return Substitute(input, number, number, false);
        }

        /// <summary>
        /// Expands the first '$' piece once per integer from start to end, counting down when
        /// startIsLargerThanEnd, with every '#' set to the number and every '$' removed. "Page
        /// |$#,|" with 1 and 3 gives "Page 1,2,3,". Bounds that run against the chosen direction
        /// give zero passes, and the piece vanishes.
        /// </summary>
        public static string Substitute(string input, int start, int end, bool startIsLargerThanEnd)
        {
            string[] split = input.Split(("|").ToCharArray());
            string output = "";
            bool finished = false;

            foreach (string str in split) {
                if (str.Length > 0) {
                    if (str[0] == '$') {
                        if (!finished) {
                            finished = true;
                            if (startIsLargerThanEnd) {
                                for (int i = start; i >= end; i--) {
                                    output += str.Replace("#", i.ToString()).Replace("$", "");
                                }
                            } else {
                                for (int i = start; i <= end; i++) {
                                    output += str.Replace("#", i.ToString()).Replace("$", "");
                                }
                            }
                        } else {
                            output += "|" + str + "|";
                        }
                    } else {
                        output += str;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Expands the first '$' piece once per non-null value, using its ToString for '#'; null
        /// entries are skipped.
        /// </summary>
        public static string Substitute(string input, object[] values)
        {
            string[] split = input.Split(("|").ToCharArray());
            string output = "";
            bool finished = false;

            foreach (string str in split) {
                if (str.Length > 0) {
                    if (str[0] == '$') {
                        if (!finished) {
                            finished = true;
                            foreach (object obj in values) {
                                if (obj != null) {
                                    output += str.Replace("#", obj.ToString()).Replace("$", "");
                                }
                            }
                        } else {
                            output += "|" + str + "|";
                        }
                    } else {
                        output += str;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Increments the last UTF-16 code unit, so "abc" gives "abd", and ordinally every string
        /// starting with "abc", such as "abcz", sorts before the result. Empty input gives "".
        /// </summary>
        public static string LexicalIncrement(string input)
        {
            if (input.Length < 1)
                return "";
            char inc = input[input.Length - 1];
            inc++;
            char[] c = input.ToCharArray();
            c[input.Length - 1] = inc;
            return new string(c);
        }

        /// <summary>
        /// Replaces each transliterable code unit with replace and copies surrogate pairs as they
        /// are; "café" with "?" gives "caf?".
        /// </summary>
        internal static void ReplaceTransliterable(ref string str, string replace)
        {
            var newStr = new StringBuilder();
            for (var i = 0; i < str.Length; i++) {
                var c = str[i];

                if (Char.IsHighSurrogate(c)) {
                    // copy surrogates untouched
                    newStr.Append(c);
                    i++;
                    newStr.Append(str[i]);
                } else if (IsTransliterable(c)) {
                    newStr.Append(replace);
                } else {
                    newStr.Append(c);
                }
            }

            str = newStr.ToString();
        }

        /// <summary>
        /// Keeps printable ASCII and transliterable characters and drops everything else, surrogate
        /// pairs, tabs and line breaks included; "a\tbé" gives "abé".
        /// </summary>
        internal static string RemoveNonPrintable(string str)
        {
            var newStr = new StringBuilder();
            for (var i = 0; i < str.Length; i++) {
                var c = str[i];

                if (Char.IsHighSurrogate(c)) {
                    i++; // skip surrogates low
                } else if (IsTransliterable(c) || IsAsciiCharacterOrWhiteSpace(c)) {
                    newStr.Append(c);
                }
            }

            return newStr.ToString();
        }

        /// <summary>
        /// Lowercases, doubles quotes, then bracket-escapes: "It's [a]*" becomes "it''s
        /// [[]a[]][*]".
        /// </summary>
        internal static string ToSqlLikeFilter(string input)
        {
            return EscapeLikeWildcards(EscapeSqlQuotes(input.ToLower()));
        }

        public static string EscapeSqlQuotes(string input)
        {
            return input.Replace("'", "''");
        }

        internal static string EscapeLikeWildcards(string input)
        {
            // Wraps '[', ']', '*' and '?' in brackets so a bracket-class LIKE syntax reads them
            // literally; '%' and '_' pass through unchanged.
            var sb = new StringBuilder();
            for (int i = 0; i < input.Length; i++) {
                var c = input[i];
                switch (c) {
                case '[':
                    sb.Append("[[]");
                    break;
                case ']':
                    sb.Append("[]]");
                    break;
                case '*':
                    sb.Append("[*]");
                    break;
                case '?':
                    sb.Append("[?]");
                    break;
                default:
                    sb.Append(c);
                    break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Calls operation with the start index of each non-overlapping match, left to right, and
        /// stops at the first false return or when no match remains. "," in "a,b,c" gives 1 and 3;
        /// "aa" in "aaa" gives only 0, since the search resumes after the whole match.
        /// </summary>
        public static void ForEachOccurrence(string seperator, string str, Predicate<int> operation)
        {
            int pos = 0;
            while (pos < str.Length) {
                int index = str.IndexOf(seperator, pos, StringComparison.Ordinal);

                if (index < 0)
                    return;

                if (!operation(index))
                    return;

                pos = index + seperator.Length;
            }
        }

        /// <summary>
        /// Counts bytes up to the first zero, so ptr must point at a zero-terminated buffer; the
        /// pointer is advanced with arithmetic matching IntPtr.Size.
        /// </summary>
        internal static int GetNativeStringLength(IntPtr ptr)
        {
            int stringLength = 0;

            while (Marshal.ReadByte(ptr) != 0) {
                stringLength++;
                if (IntPtr.Size == 4) {
                    ptr = new IntPtr(ptr.ToInt32() + 1);
                } else {
                    ptr = new IntPtr(ptr.ToInt64() + 1);
                }
            }
            return stringLength;
        }

        public static string FromNativeUtf8(IntPtr str)
        {
            if (str == IntPtr.Zero) {
                return string.Empty;
            }
            int stringLength = GetNativeStringLength(str);
            return FromNativeUtf8(str, stringLength);
        }


        /// <summary>
        /// stringLength counts bytes, not characters: the bytes C3 A9 decode to the single
        /// character é. A zero pointer or a zero length gives an empty string.
        /// </summary>
        public static string FromNativeUtf8(IntPtr str, int stringLength)
        {
            if (str == IntPtr.Zero || stringLength == 0) {
                return string.Empty;
            }
            var bytes = new byte[stringLength];
            Marshal.Copy(str, bytes, 0, stringLength);
            return UTF8Encoding.UTF8.GetString(bytes, 0, stringLength);
        }

        /// <summary>
        /// Sets nextPtr one byte past the terminator so strings packed back to back can be read in
        /// turn: for "ab\0cd\0" the first call returns "ab" with nextPtr at str + 3. A zero pointer
        /// returns "" and hands back zero.
        /// </summary>
        public static string FromNativeUtf8Advance(IntPtr str, out IntPtr nextPtr)
        {
            if (str == IntPtr.Zero) {
                nextPtr = str;
                return string.Empty;
            }
            int stringLength = GetNativeStringLength(str);
            nextPtr = new IntPtr(str.ToInt64() + stringLength + 1);
            return FromNativeUtf8(str, stringLength);
        }

        internal static string ReadGBString(IntPtr str)
        {
            return GBStringToString(new GBMarshalHelper.gb_string { stringId = str });
        }

        internal static string ReadGBString(IntPtr str, int len)
        {
            return ReadGBString(new GBMarshalHelper.gb_string { stringId = str }, len);
        }

        /// <summary>
        /// A zero stringId gives an empty string without calling NativeMethods2.MarshalString;
        /// otherwise the pointer that call returns is read as zero-terminated UTF-8.
        /// </summary>
        [Unobfuscated]
        internal static string GBStringToString(GBMarshalHelper.gb_string ptr)
        {
            if (ptr.stringId == IntPtr.Zero) {
                return String.Empty;
            }

            var str = NativeMethods2.MarshalString(ptr);
            return FromNativeUtf8(str);
        }

        /// <summary>
        /// Reads exactly len bytes from the pointer MarshalString returns instead of scanning for a
        /// terminator.
        /// </summary>
        internal static string ReadGBString(GBMarshalHelper.gb_string str, int len)
        {
            if (str.stringId == IntPtr.Zero) {
                return "";
            }

            var ptr = NativeMethods2.MarshalString(str);
            return FromNativeUtf8(ptr, len);
        }

        public static bool ContainsOrdinal(string str, string contains)
        {
            return str.IndexOf(contains, StringComparison.Ordinal) >= 0;
        }

        public static bool ContainsIgnoreCase(string str, string contains)
        {
            return str.IndexOf(contains, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string GetMD5String(String input)
        {
            return GetMD5String(UTF8Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// The number of letters ComputeHashString(bytes) keeps, a quarter of the 128 that a full
        /// SHA-512 digest yields.
        /// </summary>
        private const int DefaultShortHashLength = 32;
        [Unobfuscated]
        public static string GetMD5String(byte[] bytes)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create()) {
                // Int32.MaxValue disables truncation, so the 16-byte MD5 digest gives 32 letters.
                return ComputeHashString(bytes, md5, Int32.MaxValue);
            }
        }

        /// <summary>
        /// Calculates a short hash string from a byte array.
        /// </summary>
        internal static string ComputeHashString(byte[] bytes)
        {
            return ComputeSha512Hash(bytes, DefaultShortHashLength);
        }

        internal static string ComputeSha512Hash(byte[] bytes)
        {
            return ComputeSha512Hash(bytes, Int32.MaxValue);
        }

        internal static string ComputeSha512Hash(byte[] bytes, int maxLength)
        {
            using (var md5 = new System.Security.Cryptography.SHA512CryptoServiceProvider()) {
                return ComputeHashString(bytes, md5, maxLength);
            }
        }

        /// <summary>
        /// Writes each digest byte as two letters from 'A' to 'P', low nibble first, so 0x3C gives
        /// "MD". The length check comes after each pair: an odd maxLength rounds up (5 gives 6
        /// letters), and a maxLength of 0 or less still gives 2.
        /// </summary>
        internal static string ComputeHashString(byte[] bytes, System.Security.Cryptography.HashAlgorithm hash, int maxLength)
        {
            var hashBytes = hash.ComputeHash(bytes);
            var result = new StringBuilder();
            foreach (byte b in hashBytes) {
                result.Append((char)('A' + (b & 0x0F)));
                result.Append((char)('A' + ((b >> 4) & 0x0F)));
                if (result.Length >= maxLength) {
                    break;
                }
            }
            return result.ToString();
        }

        public static IEnumerable<string> DistinctConsecutive(IList<string> input)
        {
            return DistinctConsecutive(input, true);
        }

        /// <summary>
        /// Returns the non-empty strings of the list, skipping consecutive repeats.
        /// The last item is always returned when it is not empty.
        /// </summary>
        /// <param name="collapseRepeats">When false, every second repeat is returned again.</param>
        public static IEnumerable<string> DistinctConsecutive(IList<string> input, bool collapseRepeats)
        {
            // Runs lazily, reading the list only as the result is enumerated. With collapseRepeats
            // true, ["a","a","b","b"] yields a, b, b: the second "a" is skipped, but the final "b"
            // is returned as the last item.
            string lastOrig = null;

            for (int i = 0; i < input.Count; i++) {
                string str = input[i];

                if (!String.IsNullOrEmpty(str) && (str != lastOrig || i == input.Count - 1)) {
                    lastOrig = str;
                    yield return str;
                    continue;
                }

                // Resetting lastOrig to null after a skipped repeat lets the next copy through, so
                // ["a","a","a"] yields the first and third "a".
                if (collapseRepeats == false) {
                    if (str == lastOrig) {
                        lastOrig = null;
                    } else {
                        lastOrig = str;
                    }
                }
            }
        }

        /// <summary>
        /// Removes whitespace, ignores single hyphens, adds ' ' after complete words to make
        /// sure all words are separated from each other.
        /// </summary>
        public static string NormalizeDelimiters(string input, bool allowMultiple)
        {
            // With allowMultiple, hyphens are trimmed from the ends too and commas and hyphens get
            // special spacing. Otherwise whitespace runs are collapsed, so "a \t b" becomes "a b".
            string output = input;

            if (allowMultiple) {
                output = input.Trim(' ', '\t', '\n', '\r', '-');
            } else {
                output = input.Trim();
            }

            int pos = -1;
            char[] temp = null; // temp representation of output to make replacing easier
            bool hadHyphen = false;

            // pos holds the start of the current whitespace run, or -1 outside one; a run is
            // rewritten when the next non-whitespace character arrives.
            for (int i = 0; i < output.Length; i++) {
                hadHyphen |= output[i] == '-';

                // marking the beginning of some whitespace
                if (Char.IsWhiteSpace(output[i])) {
                    if (pos < 0) {
                        pos = i;
                    }
                    continue;
                }

                // we're currently over whitespace and have encountered only one more non whitespace
                if (pos >= 0) {
                    // When separate is set, the run is removed with no space left. That happens
                    // before a comma, before a hyphen not preceded by a comma, and after a hyphen:
                    // "a ,b" first becomes "a,b", and "a - b" becomes "a-b".
                    bool separate = allowMultiple && ((output[i] == ',' ||
                                                      (output[i] == '-' && (pos == 0 || output[pos - 1] != ',')) ||
                                                      (pos > 0 && output[pos - 1] == '-')));

                    // A single whitespace character becomes ' ' in temp without rebuilding the
                    // string. Reads still use output, which works because temp differs only at
                    // whitespace positions and the checks look at commas and hyphens.
                    if (pos == i - 1 && !separate) {
                        // just one space between words, don't shift what we have so far to save speed
                        if (temp == null) {
                            temp = output.ToCharArray();
                        }
                        temp[pos] = ' ';
                    } else {
                        // need to shift
                        if (temp != null) {
                            // Pending writes in temp must be folded into output before a rebuild,
                            // or they are lost.
                            output = new string(temp);
                            temp = null;
                        }

                        // shift entire thing left
                        output = output.Substring(0, pos) + (separate ? string.Empty : " ") + output.Substring(i);

                        // Moves i to where the current character now sits, at pos or pos + 1; for
                        // "a \t b", i goes from 4 to 2.
                        i -= i - pos - (separate ? 0 : 1);
                    }

                    pos = -1;
                } else if (allowMultiple && (i > 0 && output[i - 1] == ',')) {
                    // start of whitespace needed after last word
                    if (temp != null) {
                        output = new string(temp);
                        temp = null;
                    }

                    // shift entire thing left
                    output = output.Substring(0, i) + " " + output.Substring(i);
                    // Inserts the missing space after a comma; i++ keeps i on the shifted
                    // character so the loop's increment passes it, and "a,b" becomes "a, b".
                    i++;
                }
            }

            if (temp != null) {
                output = new string(temp);
            }

            // For "a, -b", the hyphen cleanup below gives "a, b".
            if (allowMultiple && hadHyphen) {
                return RemoveSingleHyphens(output);
            } else {
                return output;
            }
        }

        /// <summary>
        /// Keeps only letters and digits, converted to lower case.
        /// </summary>
        public static string ToAlphanumericLower(string input)
        {
            string output = String.Empty;
            for (int i = 0; i < input.Length; i++) {
                if (Char.IsLetterOrDigit(input[i])) {
                    // Char.IsLetterOrDigit accepts non-Latin letters too, so "Straße 5!" gives
                    // "straße5".
                    output += Char.ToLower(input[i]);
                }
            }
            return output;
        }

        private static string RemoveSingleHyphens(string input)
        {
            // Deletes a run of hyphens when a comma follows it directly, or when it comes after a
            // comma and spaces: "a-,b" becomes "a,b" and "a, -b" becomes "a, b", while "a-b"
            // stays. hyphenPos marks the run's start, and pos marks a comma followed only by
            // spaces.
            int hyphenPos = -1;
            int pos = -1;

            for (int i = 0; i < input.Length; i++) {
                // marking the beginning of some hyphen
                if (input[i] == '-') {
                    if (hyphenPos < 0) {
                        hyphenPos = i;
                    }
                    continue;
                }

                // cut out original hyphen
                if (hyphenPos >= 0) {
                    // remove this '-' from the string

                    if (input[i] == ',' || pos >= 0) {
                        input = input.Substring(0, hyphenPos) + input.Substring(i);
                        // Steps i back to hyphenPos, where the current character now sits, so it
                        // is still checked below for being a space or comma.
                        i -= i - hyphenPos;
                    }
                    hyphenPos = -1;
                }

                // marking the beginning of whitespace and marking the end of a word
                if (input[i] == ' ') {
                    if (pos >= 0) {
                        continue;
                    }
                } else {
                    pos = -1;
                }

                // comma recognition
                if (input[i] == ',') {
                    pos = i;
                }
            }
            return input;
        }
    }
}
