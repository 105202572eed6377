/*
 * Turns strings into double-quoted JSON-style literals with backslash escapes, either
 * single-escaped (Quote) or doubly escaped (QuoteEscaped), and shallow-copies simple values. Each
 * Quote overload ends in Quote(string, bool), which escapes '>' and '#' besides the usual JSON
 * characters. The SortOrderKind overload then strips the backslashes from those two separators for
 * descending order. QuoteEscaped runs the same character scan but emits two backslashes wherever
 * Quote emits one. The helpers keep no state between calls.
 */
using System;
using System.Text;
using Zennetia.SyraLor.Exceptions;

namespace NativeInterop
{
    internal sealed class JsonHelpers
    {
        public JsonHelpers() { }
        /// <summary>
        /// JSON-encodes a string
        /// </summary>
        /// <param name="s">string to be encoded</param>
        /// <returns>JSON-encoded string</returns>
        public static string Quote(string s)
        {
            return Quote(s, true);
        }

        /// <summary>
        /// Any kind other than Descending gets plain Quote output with '#' escaped; for Descending,
        /// '\&gt;' and '\#' in that output are turned back into '&gt;' and '#', so a&gt;b comes out
        /// quoted as a&gt;b instead of a\&gt;b.
        /// </summary>
        public static string Quote(string s, SortOrderKind kind)
        {
            if (kind != SortOrderKind.Descending)
            {
                return Quote(s);
            }

            return UnescapeSeparators(Quote(s));
        }

        static string UnescapeSeparators(string text)
        {
            // Have to unescape the escaped separators '>' and '#'
            return text.Replace("\\>", ">").Replace("\\#", "#");
        }

        public static string Quote(string s, bool escapeHash)
        {
            // Null and empty input both give a bare pair of quotes, so the output can't tell them
            // apart.
            if (s == null || s.Length == 0)
            {
                return "\"\"";
            }

            char ch;
            int i;
            int length = s.Length;

            // The initial capacity covers the two quotes and a couple of escapes; the builder
            // grows if more are needed.
            StringBuilder sb = new StringBuilder(length + 4);

            sb.Append('"');

            for (i = 0; i < length; i++)
            {
                ch = s[i];

                switch (ch)
                {
                    case '\\':
                    case '"':
                    case '>':
                    case '#':
                        // With escapeHash false only '#' passes through as is; backslash, double
                        // quote and '>' still get a backslash.
                        if (escapeHash ||
                            ch != '#')
                        {
                            sb.Append('\\');
                            sb.Append(ch);
                        }
                        else
                        {
                            sb.Append(ch);
                        }
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    default:
                        if (ch < ' ')
                        {
                            string hex;
                            hex = "000" + ((int)ch).ToString("x");
                            sb.Append("\\u" + hex.Substring(hex.Length - 4));
                        }
                        else
                        {
                            sb.Append(ch);
                        }
                        break;
                } // switch
            } // for

            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Double escapes a string
        /// </summary>
        /// <param name="s">string to be escaped</param>
        /// <returns>doubly escaped string</returns>
        public static string QuoteEscaped(string s)
        {
            return QuoteEscaped(s, true);
        }

        /// <summary>
        /// Same scan as Quote(string, bool), but each escape carries a doubled backslash, so a
        /// double quote becomes \\" and a tab becomes \\t. Unlike Quote, it also doubles single
        /// quotes.
        /// </summary>
        public static string QuoteEscaped(string s, bool escapeHash)
        {
            if (s == null || s.Length == 0)
            {
                return "\"\"";
            }

            char ch;
            int i;
            int length = s.Length;

            StringBuilder sb = new StringBuilder(length + 4);

            sb.Append('"');

            for (i = 0; i < length; i++)
            {
                ch = s[i];
                switch (ch)
                {
                    case '>':
                    case '#':
                        if (escapeHash ||
                            ch != '#')
                        {
                            sb.Append("\\\\");
                            sb.Append(ch);
                        }
                        else
                        {
                            sb.Append(ch);
                        }
                        break;
                    case '\\':
                        // A single backslash becomes four, twice the two that Quote emits.
                        sb.Append("\\\\\\\\");
                        break;
                    case '\'':
                        sb.Append("''");
                        break;
                    case '"':
                        sb.Append("\\\\");
                        sb.Append(ch);
                        break;
                    case '\b':
                        sb.Append("\\\\b");
                        break;
                    case '\t':
                        sb.Append("\\\\t");
                        break;
                    case '\n':
                        sb.Append("\\\\n");
                        break;
                    case '\f':
                        sb.Append("\\\\f");
                        break;
                    case '\r':
                        sb.Append("\\\\r");
                        break;
                    default:
                        if (ch < ' ')
                        {
                            string hex;
                            hex = "000" + ((int)ch).ToString("x");
                            // Same four-hex-digit form as Quote, prefixed with two backslashes
                            // instead of one.
                            sb.Append("\\\\u" + hex.Substring(hex.Length - 4));
                        }
                        else
                        {
                            sb.Append(ch);
                        }
                        break;
                } // switch
            } // for

            sb.Append('"');
            return sb.ToString();
            
        }

        /// <summary>
        /// Clones objects, doesn't deep-clone them yet though.
        /// </summary>
        /// <param name="source">object to be cloned</param>
        /// <returns>a clone of that object</returns>
        public static object DeepClone(object source)
        {
            // A null source throws NullReferenceException here, before any branch is tried.
            Type objType = source.GetType();

            // Primitives and strings are handed back as the same object, since boxed primitives
            // and strings can't be changed in place.
            if (objType.IsPrimitive || source is string)
            {
                return source;
            }
            else if (source is ICloneable)
            {
                ICloneable cloneableObj = (ICloneable) source;
                // Defers to the type's own Clone, so how deep the copy goes depends on that type.
                return cloneableObj.Clone();
            }
            else if (source is DateTime)
            {
                // Because it is rebuilt from Ticks alone, the copy has DateTimeKind.Unspecified
                // whatever the source's Kind was.
                return new DateTime(((DateTime)source).Ticks);
            }
            else
            {
                // Any other type, including structs and classes without ICloneable, is rejected.
                throw new JSONCloneException(string.Format("Object of type {0} could not be cloned", objType));
            }
        }
    }
}
