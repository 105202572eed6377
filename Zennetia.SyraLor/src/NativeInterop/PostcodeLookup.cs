using System;
using System.Text.RegularExpressions;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.Repositories;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace NativeInterop
{
    /// <summary>
    /// This class contains logic for extracting postcodes from addresses.
    /// </summary>
    internal class PostcodeLookup : IDisposable
    {
        Regex post_code_regexp_;
        bool has_country_with_no_postcode_information_;
        private static NativeLookupCallback _get_normalization_prefixes;
        private IntPtr[] post_code_readers_;

        internal static readonly Regex AnyPrefixRegex = new Regex(@"^(?<prefix>.+)$");

        /// <summary>
        /// Initializes values shared by all threads
        /// </summary>
        internal unsafe static void RegisterCallback()
        {
            // The delegate is kept in a static field so it is not collected while native code can
            // still call it; a delegate passed only as an argument could be collected after the
            // call returns.
            _get_normalization_prefixes = new NativeLookupCallback(get_normalization_prefixes_as_pointer);
            NativeMethods2.SetGetPostcodeSplitterFunction(_get_normalization_prefixes);
        }

        internal delegate int NativeLookupCallback(int file_no, int country, IntPtr postcode, IntPtr prefix, IntPtr suffix, int buffsize);

        /// <summary>
        /// This gets the normalization prefixes associated with a repository; this function is called from unmanaged code.
        /// </summary>
        private unsafe static int get_normalization_prefixes_as_pointer(int file_no, int country, IntPtr postcode, IntPtr prefix, IntPtr suffix, int buffsize)
        {
            // unchecked lets file numbers above int.MaxValue round-trip through the int parameter.
            // For example, -1 becomes 4294967295.
            SimpleRepository repo = SimpleRepository.GetById(unchecked((uint)file_no));
            Regex r = repo.GetPostcodeRegex((Country)country);
            string input_postcode = StringUtil.ReadGBString(postcode);
            if (r != null)
            {
                Match m = r.Match(input_postcode);
                if (m.Success)
                {
                    string prefix_text = m.Groups["prefix"].ToString();
                    string suffix_text = m.Groups["suffix"].ToString();
                    byte[] prefix_ascii = System.Text.Encoding.UTF8.GetBytes(prefix_text);
                    // One byte is reserved for the terminating zero, so at most buffsize - 1 bytes
                    // are copied. With buffsize 8 and a 10-byte prefix, 7 bytes are copied and
                    // byte 7 is set to 0. The cut counts bytes, not characters, so a multi-byte
                    // UTF-8 character can be split.
                    int length = Math.Min(prefix_ascii.Length, buffsize - 1);
                    Marshal.Copy(prefix_ascii, 0, prefix, length);
                    Marshal.WriteByte(new IntPtr(prefix.ToInt64() + length), 0);

                    byte[] suffix_ascii = System.Text.Encoding.UTF8.GetBytes(suffix_text);
                    length = Math.Min(suffix_ascii.Length, buffsize - 1);
                    Marshal.Copy(suffix_ascii, 0, suffix, length);
                    Marshal.WriteByte(new IntPtr(suffix.ToInt64() + length), 0);
                    return 1;
                }
                else
                {
                    // When the pattern does not match, the whole input goes to the prefix buffer
                    // and the suffix buffer is left unwritten, yet the call still reports 1.
                    byte[] postcode_ascii = System.Text.Encoding.UTF8.GetBytes(input_postcode);
                    int length = Math.Min(postcode_ascii.Length, buffsize - 1);
                    Marshal.Copy(postcode_ascii, 0, prefix, length);
                    Marshal.WriteByte(new IntPtr(prefix.ToInt64() + length), 0);
                    return 1;
                }
            }
            else
            {
                // With no regex for the country, both buffers are set to empty strings and 0 is
                // returned.
                Marshal.WriteByte(prefix, 0);
                Marshal.WriteByte(suffix, 0);
                return 0;
            }
        }

        /// <summary>
        /// This flattens nested MultiRepository trees into their SimpleRepository leaves, in
        /// enumeration order. Any other repository kind throws, so the lookup can only be built
        /// over local repositories.
        /// </summary>
        private static List<SimpleRepository> GetSimpleRepsRecursive(Repository rep)
        {
            if (rep is SimpleRepository)
            {
                return new List<SimpleRepository>(new SimpleRepository[] { rep as SimpleRepository });
            }
            if (rep is MultiRepository)
            {
                List<SimpleRepository> tmp = new List<SimpleRepository>();
                foreach (Repository re_ in rep as MultiRepository)
                {
                    tmp.AddRange(GetSimpleRepsRecursive(re_));
                }
                return tmp;
            }
            throw new System.InvalidOperationException("Cannot use this with a non-local repository");
        }

        internal void update_normalization_profile(NormalizationProfile profile)
        {
            post_code_regexp_ = profile.PostcodeRegex;
            prefix_regexp_ = profile.PostcodePrefixRegexes;
            // This must run after both regex fields are set, because MatchesPrefix reads them. The
            // probe value "0" checks whether the profile accepts a zero postcode, which is cached
            // for AcceptsZeroPrefix.
            has_country_with_no_postcode_information_ = MatchesPrefix("0");
        }

        /// <summary>
        /// Returns true if there are postcode prefix regexes.
        /// </summary>
        public bool HasPrefixRegexes
        {
            get { return prefix_regexp_.Length != 0; }
        }

        public bool AcceptsZeroPrefix
        {
            get { return has_country_with_no_postcode_information_; }
        }


        // Uses every loaded repository that contains the country.
        public PostcodeLookup(Country c)
        {
            // This is set again here because the field initializer is declared below. A profile
            // without prefix regexes leaves this array empty rather than null, and
            // HasPrefixRegexes relies on that.
            prefix_regexp_ = new Regex[0];
            var existing_repositories = GetSimpleRepsRecursive(Repository.CurrentThreadRepository);
            // Only repositories whose country list holds c are kept. If none do, the constructor
            // throws before any native handles are opened.
            var simple_repository_at_file_no = existing_repositories.FindAll(s => ArrayUtils.Exists<Country>(s.Countries, x => x == c));
            if (simple_repository_at_file_no.Count == 0)
            {
                throw new System.InvalidOperationException(c + " is not loaded!");
            }
            int[] file_nos = simple_repository_at_file_no.ConvertAll(sr => (int)sr.Id).ToArray();

            initialize_fields(file_nos, c);
        }

        private Regex[] prefix_regexp_ = new Regex[0];

        public PostcodeLookup(int file_no, Country c)
        {
            initialize_fields(new[] { file_no }, c);
        }

        /// <summary>
        /// This builds a lookup with no region handles and no regexes. GetFakeZipOffsets then returns
        /// an empty array, and GetLatLon returns LatLon.Empty.
        /// </summary>
        internal PostcodeLookup()
        {
            post_code_readers_ = new IntPtr[0];
        }

        private void initialize_fields(int[] file_nos, Country country)
        {
            // There is one native handle per file number, in the same order. The lookups below
            // stop at the first handle that gives a result, so earlier files take priority.
            post_code_readers_ = new IntPtr[file_nos.Length];
            for (int i = 0; i < file_nos.Length; ++i)
                post_code_readers_[i] = NativeMethods2.CreatePostcodeReader(file_nos[i], (int)country);
            // The normalization profile comes only from the first file. Every file is assumed to
            // share the same postcode regexes for the country.
            SimpleRepository r = SimpleRepository.GetById(unchecked((uint)file_nos[0]));
            update_normalization_profile(r.GetNormalizationProfile(country));
        }

        /// <summary>
        /// Returns false if the input string <paramref name="str"/> is null or empty or
        /// if the repository doesn't have postcodes.
        /// </summary>
        /// <param name="str">any string used for postcode determination</param>
        /// <returns> true if <paramref name="str"/> contains a postcode.</returns>
        public bool MatchesPrefix(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;

            // Without prefix regexes, the input must split into a postcode that the native data
            // knows.
            if (!this.HasPrefixRegexes)
                return IsValidFormat(str);

            return ArrayUtils.Any(prefix_regexp_, r => r.Match(str).Success);
        }

        /// <summary>
        /// Finds the postcode in <paramref name="str"/>, first through the postcode regex
        /// and then through the prefix regexes.
        /// </summary>
        /// <param name="str">any string used for postcode determination</param>
        /// <param name="country">country of the postcode</param>
        /// <param name="postcode">postcode without country</param>
        /// <param name="at_end">true if the postcode was found at the end of str</param>
        /// <param name="full_postcode">postcode including its suffix</param>
        /// <returns>true if a postcode was found</returns>
        public bool TryParsePostcode(string str, Country country, out string postcode, out bool at_end, out string full_postcode)
        {
            at_end = false;
            // The postcode output starts as prefix plus suffix from the main regex. It is replaced
            // only when a prefix regex supplies a named prefix group.
            string prefix = get_postcode_prefix(str, out postcode);
            full_postcode = postcode;
            if (is_known_postcode(prefix))
                return true;

            if (HasPrefixRegexes)
            {
                foreach (Regex r in prefix_regexp_)
                {
                    Match m = r.Match(str);
                    if (m.Success)
                    {
                        // If a prefix regex matches without capturing a prefix, at_end is still
                        // set to true but the method reports failure. Later regexes are not tried.
                        if (m.Groups["prefix"].Success)
                        {
                            postcode = m.Groups["prefix"].ToString();
                            full_postcode = postcode;
                            if (m.Groups["suffix"].Success)
                                full_postcode += m.Groups["suffix"].ToString();
                            // at_end is reported only when the main regex found no prefix, or for
                            // the UK, and only when str ends with the prefix text.
                            at_end = (prefix.Length == 0 || country == Country.UK) && str.EndsWith(postcode, StringComparison.Ordinal);
                            return true;
                        }
                        at_end = true;
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if the postcode in <paramref name="str"/> is valid.
        /// </summary>
        public bool IsValidPostcode(string str)
        {
            string prefix = get_postcode_prefix(str);
            // A specific postcode regex only needs a non-empty prefix. The catch-all
            // AnyPrefixRegex, compared by reference, or no regex at all, also requires a hit in
            // the native data.
            if (post_code_regexp_ != null && post_code_regexp_ != AnyPrefixRegex)
                return !string.IsNullOrEmpty(prefix);
            return is_known_postcode(prefix);
        }

        /// <summary>
        /// Returns true if the postcode in <paramref name="str"/> has known postcode numbers.
        /// </summary>
        public bool IsValidFormat(string str)
        {
            string prefix = get_postcode_prefix(str);
            return is_known_postcode(prefix);
        }

        private string get_postcode_prefix(string str, out string aPostcode)
        {
            string prefix;
            string suffix;
            SplitPostcode(str, out prefix, out suffix);
            aPostcode = prefix;
            if (!String.IsNullOrEmpty(suffix))
                aPostcode += suffix;
            return prefix;
        }

        private string get_postcode_prefix(string str)
        {
            string prefix;
            string suffix;
            SplitPostcode(str, out prefix, out suffix);
            return prefix;
        }

        private bool is_known_postcode(string prefix)
        {
            // An empty prefix is rejected before any native call is made.
            return !string.IsNullOrEmpty(prefix) && GetFakeZipOffsets(prefix).Length != 0;
        }

        /// <summary>
        /// Returns true if the postcode regex matches the input string <paramref name="str"/>.
        /// 
        /// <para>If there is no postcode regex, prefix is the input string and suffix is empty.
        /// If the postcode is matched then the method sets the
        /// output parameters prefix and suffix, otherwise both are empty</para>
        /// </summary>        
        public bool SplitPostcode(string str, out string prefix, out string suffix)
        {
            // Without a regex the input passes through unchanged, even null, and false is returned
            // anyway.
            if (post_code_regexp_ == null)
            {
                prefix = str;
                suffix = String.Empty;
                return false;
            }

            if (str != null)
            {
                Match m = post_code_regexp_.Match(str);

                if (m.Success)
                {
                    prefix = m.Groups["prefix"].ToString();
                    suffix = m.Groups["suffix"].ToString();
                    return true;
                }
            }
            prefix = String.Empty;
            suffix = String.Empty;
            return false;
        }

        /// <summary>
        /// Returns the postcode numbers matching the postcode in the input string.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="country"></param>
        /// <returns></returns>
        public int[] LookupFileNumbers(string str, Country country)
        {
            string prefix;
            string suffix;
            SplitPostcode(str, out prefix, out suffix);


            if (country == Country.UK)
            {
                // For a UK prefix ending in two digits with a suffix present, the last character
                // is moved after a space. For example, "AB12" becomes "AB1 2". If that form has no
                // numbers, the unmodified prefix is looked up.
                var trailingTwoDigitsRegex = new Regex(@"[0-9]{2}$");
                if (trailingTwoDigitsRegex.Match(prefix).Success && !String.IsNullOrEmpty(suffix))
                {
                    // Try again with a space before the last character
                    var postcode = prefix.Substring(0, prefix.Length - 1) + " " + prefix.Substring(prefix.Length - 1);
                    var postcodes = GetFakeZipOffsets(postcode);
                    if (postcodes.Length != 0)
                        return postcodes;
                }
            }
            return GetFakeZipOffsets(prefix);
        }

        /// <summary>
        /// Returns the possible postcode matches for the given string.
        /// </summary>
        /// <param name="input">String from which to grab post code</param>
        /// <returns>integer array with up to 128 possible matching post codes</returns>
        public virtual unsafe int[] GetFakeZipOffsets(string input)
        {
            // At most 128 numbers are returned. count goes in as the buffer capacity and comes
            // back as the number of entries written.
            var postcodes = new int[128];
            uint count = (uint)postcodes.Length;
            IntPtr marshalled_input = StringUtil.ToNativeUtf8(input);

            try
            {
                // Use the first prefix set that gives any match
                fixed (int* pcodes = &postcodes[0])
                {
                    // The buffer is pinned for the whole loop, because native code writes through
                    // pcodes.
                    foreach (var reader in post_code_readers_)
                    {
                        // count is reset before each handle, so every handle receives the full
                        // buffer capacity.
                        count = (uint)postcodes.Length;
                        NativeMethods2.PostcodeReaderGetFakezipsFromPrefix(reader, marshalled_input, (IntPtr)pcodes, ref count);
                        if (count > 0)
                            break;
                    }
                }
                var actualPostcodes = new int[count];
                Array.Copy(postcodes, actualPostcodes, count);
                return actualPostcodes;
            }
            finally
            {
                NativeMemory.Free(marshalled_input);
            }
        }

        /// <summary>
        /// Looks up the postcode through the native library using the given separator and values.
        /// </summary>
        /// <returns>the prefix followed by the looked up text, or the prefix alone if nothing was found and there is no separator</returns>
        public static unsafe string GetPostcodeLocation(uint file_no, Country country, string prefix, string separator, string[] values, out bool found, out int result_code)
        {
            bool was_found = true;
            int code = -1;
            string result = InvokeWithStrings(prefix, values, (input, strings) =>
            {
                IntPtr marshalled_separator = StringUtil.ToNativeUtf8(separator);
                try
                {
                    // The native result is limited to 8 bytes and treated as ASCII, with trailing
                    // zeros trimmed. A zero first byte means no result.
                    byte[] buffer = new byte[8];
                    fixed (byte* pbuffer = &buffer[0])
                    {
                        NativeMethods2.SyraLorGetSuffixFromPartialSuffix(input, marshalled_separator, strings, strings.Length, file_no, (int)country, (IntPtr)pbuffer, 8u, ref was_found, ref code);
                    }
                    return buffer[0] != 0 ? System.Text.Encoding.ASCII.GetString(buffer, 0, buffer.Length).TrimEnd('\0') : string.Empty;
                }
                finally
                {
                    NativeMemory.Free(marshalled_separator);
                }
            });
            found = was_found;
            result_code = code;
            // When nothing was found and the separator is empty, the bare prefix is returned.
            // InvokeWithStrings already returns the prefix plus an empty result, so the same text
            // comes back either way.
            if (string.IsNullOrEmpty(result) && separator.Length == 0)
                return prefix;
            return result;
        }

        /// <summary>
        /// Looks up the given field of the postcode through the native library.
        /// </summary>
        public static unsafe string GetPostcodeValue(uint file_no, Country country, string prefix, int field_index, string[] values)
        {
            return InvokeWithStrings(prefix, values, (input, strings) =>
            {
                byte[] buffer = new byte[8];
                fixed (byte* pbuffer = &buffer[0])
                {
                    NativeMethods2.SyraLorGetFullPostcode(input, field_index, strings, strings.Length, file_no, (int)country, (IntPtr)pbuffer, 8u);
                }
                if (buffer[0] == 0)
                    return string.Empty;
                return System.Text.Encoding.ASCII.GetString(buffer, 0, buffer.Length).TrimEnd('\0');
            });
        }

        /// <summary>
        /// Marshals the prefix and values to native strings, calls <paramref name="lookup"/> and frees them again.
        /// </summary>
        public static string InvokeWithStrings(string prefix, string[] values, Func<IntPtr, IntPtr[], string> lookup)
        {
            // All values are converted to native UTF-8 before the prefix is. The finally block
            // frees both, even if the lookup throws.
            IntPtr[] marshalled_values = new IntPtr[values.Length];
            for (int i = 0; i < marshalled_values.Length; ++i)
                marshalled_values[i] = StringUtil.ToNativeUtf8(values[i]);
            IntPtr marshalled_prefix = StringUtil.ToNativeUtf8(prefix);
            try
            {
                string result = lookup(marshalled_prefix, marshalled_values);
                // A null lookup result gives an empty string rather than the prefix.
                return result != null ? prefix + result : string.Empty;
            }
            finally
            {
                NativeMemory.Free(marshalled_prefix);
                for (int i = 0; i < marshalled_values.Length; ++i)
                    NativeMemory.Free(marshalled_values[i]);
            }
        }

        /// <summary>
        /// Returns the first location found for the given postcode.
        /// </summary>
        /// <param name="input">Postcode to evaluate.</param>
        /// <returns>LatLon.Empty if the postcode wasn't found</returns>
        public virtual LatLon GetLatLon(string input)
        {
            LatLon ret = LatLon.Empty;
            IntPtr marshalled_input = StringUtil.ToNativeUtf8(input);

            try
            {
                foreach (var reader in post_code_readers_)
                {
                    // ret is passed by reference and keeps its value between handles. The first
                    // handle that changes it from LatLon.Empty wins.
                    NativeMethods2.PostcodeReaderGetCentroidOfPostcode(reader, marshalled_input, ref ret);
                    if (ret != LatLon.Empty)
                        break;
                }
                return ret;
            }
            finally
            {
                NativeMemory.Free(marshalled_input);
            }
        }

        /// <summary>
        /// Each handle is zeroed after it is closed, so a repeated release passes IntPtr.Zero to
        /// DisposePostcodeReader instead of a stale handle. delete_native is not used here.
        /// </summary>
        private void release(bool delete_native)
        {
            if (post_code_readers_ == null)
                return;
            for (int i = 0; i < post_code_readers_.Length; ++i)
            {
                NativeMethods2.DisposePostcodeReader(post_code_readers_[i]);
                post_code_readers_[i] = IntPtr.Zero;
            }
        }

        ~PostcodeLookup()
        {
            release(false);
        }

        #region IDisposable Members
        public void Dispose()
        {
            release(true);
            // After explicit disposal the handles are already closed, so the finalizer is
            // suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
