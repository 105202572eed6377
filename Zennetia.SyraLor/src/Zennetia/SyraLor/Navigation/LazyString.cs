/*
 * Builds a string from pieces that are either fixed text or Function<string> delegates, and leaves
 * the delegates unevaluated until the sequence is enumerated or ToString is called. Each +
 * operator copies the pieces of both operands into a new instance, so the operands are never
 * changed. On every enumeration each delegate is invoked again and each piece passes through
 * CleanupString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.Navigation
{
    [Unobfuscated]
    internal class LazyString : IEnumerable<string>
    {
        /// <summary>
        /// Holds only strings and Function&lt;string&gt; delegates, in insertion order. Any other
        /// entry, including null, enumerates as an empty string.
        /// </summary>
        List<object> _strings = new List<object>();


        public LazyString()
        {
        }

        public LazyString(string str)
        {
            _strings.Add(str);
        }

        public LazyString(Function<String> lazystr)
        {
            _strings.Add(lazystr);
        }

        public static LazyString Empty
        {
            get
            {
                // Returns a fresh instance each time because the operators add to the result's
                // list, and a shared instance would collect the pieces of every concatenation.
                return new LazyString();
            }
        }

        public static LazyString operator +(LazyString str1, LazyString str2)
        {
            var result = LazyString.Empty;
            result._strings.AddRange(str1._strings);
            result._strings.AddRange(str2._strings);
            return result;
        }

        public static LazyString operator +(LazyString str1, string str2)
        {
            var result = LazyString.Empty;
            result._strings.AddRange(str1._strings);
            result._strings.Add(str2);
            return result;
        }

        public static LazyString operator +(LazyString str1, Function<string> str2)
        {
            var result = LazyString.Empty;
            result._strings.AddRange(str1._strings);
            result._strings.Add(str2);
            return result;
        }

        #region IEnumerable<string> Members

        public IEnumerator<string> GetEnumerator()
        {
            foreach (var lazyStr in _strings)
            {
                var str = string.Empty;
                if (lazyStr is string)
                {
                    str = lazyStr as string;
                }
                else if (lazyStr is Function<string>)
                {
                    str = (lazyStr as Function<string>)();
                }

                yield return CleanupString(str);
            }
        }

        #endregion

        #region IEnumerable Members
        [Unobfuscated]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Enumerates once, so each delegate runs and the cleaned pieces are joined with no
        /// separator.
        /// </summary>
        public override string ToString()
        {
            return string.Concat(this.ToArray());
        }

        static string CleanupString(string str)
        {
            // Real line breaks, tabs and &nbsp; become spaces before the escaped backslash-n
            // becomes a newline. In the reverse order, the newlines just created would be turned
            // into spaces again.
            str = str.Replace("\n", " ");
            str = str.Replace("\r", " ");
            str = str.Replace("\t", " ");
            str = str.Replace("&nbsp;", " ");
            str = str.Replace("\\n", "\n");
            return str;
        }



    }
}
