namespace Zennetia.SyraLor
{
    using System;
    using System.Collections.Generic;
    using NativeInterop;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Util;

    /// <summary>
    /// Parses data into a form that can easily be used with SyraLor.
    /// Used mainly for running tests.
    /// </summary>
    [Unobfuscated]
    internal class CSVParser
    {        
        protected const string c_defaultSplitToken = ",";

        /// <summary>
        /// On first line (first line starting with *) can contain columns.
        /// </summary>
        /// <param name="itemDict">A dictionary of column names to RouteSetting.</param>
        /// <param name="str">A string that contains the column names.</param>
        /// <param name="lineNumber">The line number used in error messages.</param>
        /// <returns>List of items taken from line containing column names.</returns>
        public static List<INamedPathItem<T>> ParseColumnRow<T>(Dictionary<string, INamedPathItem<T>> itemDict, string str, int lineNumber)
        {
            // Returns one entry per header cell, in order, so the position of each item matches
            // its data column.
            var columns = Parse(str);
            var items = new List<INamedPathItem<T>>();

            foreach (string column in columns)
            {
                INamedPathItem<T> item;

                if (itemDict.TryGetValue(column, out item))
                {
                    // A known column may appear only once.
                    if (items.Contains(item))
                    {
                        throw new FormatException("Column " + item.Name + " included more than once on line " + lineNumber);
                    }

                    items.Add(item);
                }
                else
                {
                    // Unknown headers get a null placeholder so later columns keep their
                    // positions; ParseDataRow skips those values.
                    items.Add(null);
                }
            }

            foreach (var item in itemDict.Values)
            {
                // Every valid item must appear among the headers; invalid ones may be left out.
                if (item.IsValid)
                {
                    if (!items.Contains(item))
                    {
                        throw new FormatException("Column " + item.Name + " missing from line " + lineNumber);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Assigns each value to the item at the same position. The value count must equal the
        /// header count exactly.
        /// </summary>
        public static void ParseDataRow<T>(List<INamedPathItem<T>> items, string str, T obj, int lineNumber)
        {
            var itemEnumerator = items.GetEnumerator();
            var strValues = Parse(str);
            var stringEnumerator = strValues.GetEnumerator();

            // Iterate through both lists until we run out of route settings.

            while (itemEnumerator.MoveNext())
            {
                // Fewer values than columns is an error, even if the missing ones belong to null
                // columns.
                if (!stringEnumerator.MoveNext())
                {
                    throw new FormatException("Not enough data values on line " + lineNumber);
                }

                var item = itemEnumerator.Current;

                if (item != null)
                {
                    var strValue = stringEnumerator.Current;

                    try
                    {
                        // Only a FormatException is wrapped with the column name, line and value;
                        // other exceptions pass through unchanged.
                        item.Assign(obj, strValue);
                    }
                    catch (FormatException ex)
                    {
                        throw new FormatException(item.Name + " was not in the correct format on line " + lineNumber + " (value = " + strValue + ")", ex);
                    }
                }
            }

            //if we ran out of route settings before we ran out of values.
            if (stringEnumerator.MoveNext())
            {
                throw new FormatException("Too many data values on line " + lineNumber);
            }
        }

        /// <summary>
        /// Splits on commas. Quoted fields may contain commas, and a doubled quote inside them
        /// stands for one quote.
        /// </summary>
        public static List<string> Parse(string str)
        {
            return Parse(str, c_defaultSplitToken);
        }

        [Unobfuscated]
        public static List<string> Parse(string str, string splitToken)
        {
            var strs = new List<string>();

            string remainder = str;

            // An empty input gives an empty list, not one empty field.
            while (remainder.Length > 0)
            {
                // quote can only appear at the start of a generated string
                var quoting = remainder.StartsWith("\"");

                var target = "";

                var length = remainder.Length;

                // The loop runs one step past the last character so the end of the text can be
                // handled inside it.
                for (var index = quoting ? 1 : 0; index <= length; index++)
                {
                    // reached the end of the remaining text
                    if (index == length)
                    {
                        if (quoting)
                        {
                            // A field that opens with a quote must close with one before the end.
                            throw new FormatException("Unterminated quoted string in: " + str);
                        }

                        target = remainder;
                        remainder = "";
                        break;
                    }

                    // found a split char
                    if (!quoting && remainder.Substring(index, 1) == splitToken)
                    {
                        target = remainder.Substring(0, index);
                        // Only one character is skipped, so this assumes a one-character
                        // splitToken.
                        remainder = remainder.Substring(index + 1);
                        break;
                    }

                    // closing quote followed by a split char
                    if (quoting && index < length - 1 && remainder.Substring(index, 2) == "\"" + splitToken)
                    {
                        target = remainder.Substring(1, index - 1);
                        remainder = remainder.Substring(index + 2);
                        break;
                    }

                    // closing quote at the end of the text
                    if (quoting && index == length - 1 && remainder.Substring(index, 1) == "\"")
                    {
                        target = remainder.Substring(1, index - 1);
                        remainder = "";
                        break;
                    }
                }

                if (quoting)
                {
                    // Unescaping happens only after the closing quote is found, e.g. "a""b"
                    // becomes a"b.
                    target = target.Replace("\"\"", "\"");
                }

                strs.Add(target);
            }

            // The loop never yields a field after a trailing separator, so "a,b," gives "a", "b",
            // "".
            if (str.EndsWith(splitToken))
            {
                strs.Add("");
            }

            return strs;
        }
    }
}
