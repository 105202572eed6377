using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalnetec.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Keeps only characters for which char.IsDigit is true, so punctuation and whitespace are
        /// dropped along with letters: "A-12 b3" gives "123".
        /// </summary>
        public static string RemoveLetters(this string text)
        {
            StringBuilder stb = new StringBuilder();
            foreach (char character in text)
            {
                if (char.IsDigit(character))
                {
                    stb.Append(character);
                }
            }
            return stb.ToString();
        }

        /// <summary>
        /// Strips the prefix once, not repeatedly: "aab" with prefix "a" gives "ab". A null or
        /// empty prefix returns the text unchanged.
        /// </summary>
        public static string RemoveStart(this string text, string prefix)
        {
            if (!string.IsNullOrEmpty(prefix) && text.StartsWith(prefix))
            {
                return text.Substring(prefix.Length);
            }
            return text;
        }

        /// <summary>
        /// Removes a single trailing occurrence by cutting postfix.Length characters from the end,
        /// and only after EndsWith has matched.
        /// </summary>
        public static string RemoveEnd(this string text, string postfix)
        {
            if (!string.IsNullOrEmpty(postfix) && text.EndsWith(postfix))
            {
                return text.Substring(0, text.Length - postfix.Length);
            }
            return text;
        }

        /// <summary>
        /// First splits with every empty entry kept, then filters by option. With ',' on ",a,,b,,"
        /// the raw parts are "", "a", "", "b", "", "". RemoveEmptyEntries gives a, b.
        /// RemoveLeadingEmptyEntries gives a, "", b, "", "". RemoveTrailingEmptyEntries gives "",
        /// a, "", b. None or any other value returns all six.
        /// </summary>
        public static string[] Split(this string text, char[] separator, StringSplitExtendedOptions options)
        {
            var splittedList = new List<string>(text.Split(separator, StringSplitOptions.None));
            var resultList = new List<string>();
            switch (options)
            {
                case StringSplitExtendedOptions.RemoveEmptyEntries:
                    foreach (var entry in splittedList)
                    {
                        if (!string.IsNullOrEmpty(entry))
                        {
                            resultList.Add(entry);
                        }
                    }
                    break;
                case StringSplitExtendedOptions.RemoveLeadingEmptyEntries:
                    // Stays true until the first non-empty entry; from then on every entry, empty
                    // or not, is kept.
                    bool doListCorrecting = true;
                    foreach (var entry in splittedList)
                    {
                        if (doListCorrecting)
                        {
                            if (string.IsNullOrEmpty(entry))
                            {
                                continue;
                            }
                            else
                            {
                                doListCorrecting = false;
                            }
                        }
                        resultList.Add(entry);
                    }
                    break;
                case StringSplitExtendedOptions.RemoveTrailingEmptyEntries:
                    // Becomes true at the last non-empty entry while walking backwards, so the
                    // trailing empty entries seen before it are skipped.
                    bool fromLeft = false;
                    for (int i = splittedList.Count - 1; i >= 0; --i)
                    {
                        if (!string.IsNullOrEmpty(splittedList[i]))
                        {
                            fromLeft = true;
                        }
                        if (fromLeft)
                        {
                            // Inserting at index 0 while walking from the end keeps the original
                            // order in the result.
                            resultList.Insert(0, splittedList[i]);
                        }
                    }
                    break;
                default:
                    resultList = splittedList;
                    break;
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// Removes the last char from the string. If input is empty, the empty string is returned.
        /// </summary>
        /// <param name="text">The string to remove the char from.</param>
        /// <returns></returns>
        public static string RemoveLast(this string text)
        {
            return text.Length > 0 ? text.Remove(text.Length - 1, 1) : text;
        }


        /// <summary>
        /// Gibt an ob sowohl die Liste als auch die Strings in ihr leer sind.
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        public static bool IsEmpty(this IEnumerable<string> tags)
        {
            // Returns false at the first entry that is neither null nor empty. An empty sequence,
            // or one with only null and "" entries, gives true; a whitespace entry such as " "
            // counts as content.
            foreach (var tag in tags)
            {
                if (!string.IsNullOrEmpty(tag))
                {
                    return false;
                }
            }
            return true;
        }

        public static string ToStringIfNotNull(this object obj)
        {
            if (obj == null)
            {
                return "";
            }
            else
            {
                return obj.ToString();
            }
        }

        /// <summary>
        /// The fallback applies both to a null object and to one whose ToString returns null or an
        /// empty string.
        /// </summary>
        public static string ToStringIfNotEmpty(this object obj, string fallbackValue = "")
        {
            string strObj = ToStringIfNotNull(obj);
            if (string.IsNullOrEmpty(strObj))
            {
                return fallbackValue;
            }
            else
            {
                return strObj;
            }
        }

        /// <summary>
        /// Konvertiert ein dezimal - Text zu dem entsprechenden double Wert. Wenn der übergebene Text null oder leer ist, wird der optional angegebende Standardwert zurückgegeben, ansonsten 0.
        /// </summary>
        /// <param name="text">Der zu konvertierende Text</param>
        /// <param name="fallbackValue">Standardwert für einen leeren Textinhalt</param>
        /// <returns></returns>
        public static double ToDouble(this string text, double fallbackValue = 0)
        {
            double value;
            // The fallback is also used when parsing fails, not only for null or empty text.
            // Commas become dots before invariant parsing, so "1,5" and "1.5" both give 1.5.
            // "1.234,5" turns into "1.234.5" and falls back.
            if (string.IsNullOrEmpty(text) ||
                !double.TryParse(
                    s: text.Replace(",", "."),
                    style: NumberStyles.Any,
                    provider: CultureInfo.InvariantCulture,
                    result: out value))
            {
                value = fallbackValue;
            }
            return value;
        }

        /// <summary>
        /// Spaces are removed, then the text is split on commas and semicolons with empty entries
        /// dropped. Each part goes through ToInt, so non-numeric parts become 0: "1, 2;;x" gives 1,
        /// 2, 0.
        /// </summary>
        public static IEnumerable<int> ToIntList(this string text)
        {
            string[] items = Split(text: text.Replace(" ", ""), separator: new char[] { ',', ';' }, options: StringSplitExtendedOptions.RemoveEmptyEntries);
            List<int> list = new List<int>();
            foreach (string item in items)
            {
                list.Add(item.ToInt());
            }
            return list;
        }

        /// <summary>
        /// Konvertiert ein Text zu dem entsprechenden int Wert. Wenn der übergebene Text null oder leer ist, wird der optional angegebende Standardwert zurückgegeben, ansonsten 0.
        /// </summary>
        /// <param name="text">Der zu konvertierende Text</param>
        /// <param name="fallbackValue">Standardwert für einen leeren Textinhalt</param>
        /// <returns></returns>
        public static int ToInt(this string text, int fallbackValue = 0)
        {
            int value;
            // int.TryParse here uses the current culture. Text that is not an integer, or is
            // outside the int range such as "3000000000", yields the fallback.
            if (string.IsNullOrEmpty(text) || !int.TryParse(text, out value))
            {
                value = fallbackValue;
            }
            return value;
        }

        public static long ToLong(this string text, int fallbackValue = 0)
        {
            long value;
            // Works like ToInt over the long range; the int fallback is widened to long.
            if (string.IsNullOrEmpty(text) || !long.TryParse(text, out value))
            {
                value = fallbackValue;
            }
            return value;
        }

        public static DateTime ToDateTime(this string value, string format)
        {
            // Throws FormatException when the text does not match the format exactly, using
            // invariant culture rules.
            return DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts a clock time in three shapes and otherwise returns false with result set to
        /// zero. The shapes are "8:15" or "8.15" with exactly two parts, four digits as in "0815",
        /// or three digits as in "815"; each gives 8 h 15 min. Hours must be 0 to 23 and minutes 0
        /// to 59, so "24:00" and "0860" fail.
        /// </summary>
        public static bool ToTimespan(this string value, out TimeSpan result)
        {
            int hours = 0;
            int minutes = 0;

            // Text containing ':' or '.' is handled only by this branch and never by the
            // digit-count branches. So "08:15:00" fails, because it splits into three parts.
            if (value.Contains(':') || value.Contains('.'))
            {
                string[] hoursMinutes = value.Split(':', '.');
                if (hoursMinutes.Length == 2)
                {
                    if (int.TryParse(hoursMinutes[0], out hours))
                    {
                        if (int.TryParse(hoursMinutes[1], out minutes))
                        {
                            if ((hours >= 0 && hours < 24) && (minutes >= 0 && minutes < 60))
                            {
                                result = new TimeSpan(hours, minutes, 0);
                                return true;
                            }
                        }
                    }
                }
            }
            else if (value.Length == 4)
            {
                if (int.TryParse(value.Substring(0, 2), out hours))
                {
                    if (int.TryParse(value.Substring(2, 2), out minutes))
                    {
                        if ((hours >= 0 && hours < 24) && minutes >= 0 && minutes < 60)
                        {
                            result = new TimeSpan(hours, minutes, 0);
                            return true;
                        }
                    }
                }
            }
            else if (value.Length == 3)
            {
                // Three digits are read as one hour digit followed by two minute digits.
                if (int.TryParse(value.Substring(0, 1), out hours))
                {
                    if (int.TryParse(value.Substring(1, 2), out minutes))
                    {
                        if ((hours >= 0 && hours < 24) && minutes >= 0 && minutes < 60)
                        {
                            result = new TimeSpan(hours, minutes, 0);
                            return true;
                        }
                    }
                }
            }
            result = new TimeSpan();
            return false;
        }

        /// <summary>
        /// Formats are tried in order and the first exact match wins. With no formats, or no match,
        /// the method returns false and time holds DateTime.MinValue.
        /// </summary>
        public static bool ToDateTime(this string value, out DateTime time, params string[] formats)
        {
            time = DateTime.MinValue;

            foreach (var format in formats)
            {
                if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    return true;
                }
            }

            return false;
        }

        public static string ToInvariantString(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToGermanString(this double value)
        {
            // The de-DE culture writes a comma as the decimal separator: 1234.5 becomes "1234,5".
            // A new culture object is created on each call.
            return value.ToString(CultureInfo.CreateSpecificCulture("de-DE"));
        }

        public static string ToGermanString(this double value, int decimals)
        {
            // Math.Round uses banker's rounding by default, so 0.125 with 2 decimals becomes 0.12
            // and is written as "0,12".
            return Math.Round(value, decimals).ToGermanString();
        }

        public static string ToGermanString(this float value)
        {
            return value.ToString(CultureInfo.CreateSpecificCulture("de-DE"));
        }

        public static string ToGermanString(this float value, int decimals)
        {
            // The float is widened to double before rounding, then formatted through the double
            // overload.
            return Math.Round((double)value, decimals).ToGermanString();
        }

        public static string ToGermanHourString(this TimeSpan duration)
        {
            // Uses the total hours, days included, rounded to two places: 1 h 30 min gives "1,5",
            // and 20 min gives 0.33, written as "0,33".
            return Math.Round(duration.TotalHours, 2).ToGermanString();
        }

        public static string ToInvariantHourString(this TimeSpan duration)
        {
            // Rounds like the German variant but writes a dot: 1 h 30 min gives "1.5".
            return Math.Round(duration.TotalHours, 2).ToInvariantString();
        }

        public static string ToInvariantString(this double value, int decimals)
        {
            return Math.Round(value, decimals).ToInvariantString();
        }

        public static bool IsEmail(this string email)
        {
            return Regex.IsMatch(email, @"^[a-z0-9|ä|ü|ö|\-|\.|_]+@[a-z0-9|ä|ü|ö|\-|\.|_]+\.[a-z]{2,4}$");
        }

        public static bool IsInteger(this string text)
        {
            // Parses with the current culture, whereas IsDouble uses the invariant culture.
            return int.TryParse(text, out _);
        }

        public static bool IsAlpha(this string text)
        {
            // An empty string contains no non-letter, so it returns true.
            foreach (char c in text)
            {
                if (!char.IsLetter(c))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsDouble(this string text)
        {
            return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// Gibt einen Text zurück, der die Stunden und die Minuten der übergebenen Zeit im Format HH:mm enthält.
        /// </summary>
        /// <param name="ts">Die zu formatierende Zeit</param>
        /// <param name="includeSeconds">Gibt an, ob auch die Sekunden angegeben werden sollen</param>
        /// <returns></returns>
        public static string ToFullHourString(this TimeSpan ts, bool includeSeconds = false)
        {
            // Hours come from the truncated TotalHours, so days are folded into the hour count: 1
            // day 2 h 5 min gives "26:05". D2 pads each value to at least two digits.
            string time = string.Format("{0}:{1}", ((int)ts.TotalHours).ToString("D2"), ts.Minutes.ToString("D2"));
            if (includeSeconds)
            {
                time += string.Format(":{0}", ts.Seconds.ToString("D2"));
            }
            return time;
        }

        public static bool ContainsUmlaut(this string text)
        {
            List<char> umlauts = new List<char>();
            umlauts.Add('ä');
            umlauts.Add('ö');
            umlauts.Add('ü');

            // Lowercasing first lets uppercase umlauts such as 'Ä' count as well.
            string lText = text.ToLower();

            foreach (char umlaut in umlauts)
            {
                if (lText.Contains(umlaut))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasStartingEndingWhitespaces(this string text)
        {
            // Checks only the space character; tabs or line breaks at either end are not detected.
            return text.StartsWith(" ") || text.EndsWith(" ");
        }

        /// <summary>
        /// Konvertiert einen String zu einem "LaTex-gültigen" String
        /// </summary>
        /// <param name="value"></param>
        /// <returns>LaTex-gültiges Textdokument</returns>
        public static string ToValidLaTexString(this string value)
        {
            if (value == null)
            {
                return String.Empty;
            }

            string valueValid = value;

            // The backslash is replaced first, so the backslashes inserted by the later
            // replacements are not escaped again.
            valueValid = valueValid.Replace(@"\", @"\textbackslash ");
            valueValid = valueValid.Replace("~", @"\textasciitilde ");
            valueValid = valueValid.Replace("^", @"\textasciicircum ");
            valueValid = valueValid.Replace("&", @"\&");
            valueValid = valueValid.Replace("%", @"\%");
            valueValid = valueValid.Replace("$", @"\$");
            valueValid = valueValid.Replace("#", @"\#");
            valueValid = valueValid.Replace("_", @"\_");
            // Braces are escaped after the backslash step, which produces no braces; "\x" becomes
            // "\textbackslash x", the space ending the command name.
            valueValid = valueValid.Replace("{", @"\{");
            valueValid = valueValid.Replace("}", @"\}");

            return valueValid;
        }

        public static string ToNullIfEmpty(this string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        public static string ToEmptyIfNull(this string text)
        {
            return text ?? string.Empty;
        }

        public static string RemoveHtmlTags(this string text)
        {
            // The lazy pattern removes each '<' through the nearest '>', so "<b>Hi</b>" gives
            // "Hi". Because '.' does not match a newline, a tag split across lines stays in place.
            return System.Text.RegularExpressions.Regex.Replace(text, @"<.*?>", string.Empty);
        }

        /// <summary>
        /// Converts the string into a valid time representation. Validates whether the given string contains numbers only and
        /// that numbers are within valid ranges (hours < 24, minutes < 60, seconds < 60). Formats the string into the
        /// 'HH:MM' oder 'HH:MM:SS' format. If the string cannot be parsed into a time string, an empty string is returned.
        /// </summary>
        /// <param name="timeString">The string to parse into a time string.</param>
        /// <returns>Returns the formatted time string or an empty string if not valid.</returns>
        public static string FormatTimeString(this string timeString)
        {
            if (string.IsNullOrWhiteSpace(timeString))
            {
                return string.Empty;
            }

            // Dots, commas and colons are removed, so "9:30", "9.30" and "930" all reduce to the
            // digits "930".
            var cleanString = timeString.Trim().Replace(",", "").Replace(".", "").Replace(":", "");

            if (cleanString.All(char.IsDigit) && (cleanString.Length == 3 || cleanString.Length == 4))
            {
                // Three or four digits become HH:mm: "930" is padded to "0930" and becomes
                // "09:30". The result now contains a colon, so the next digit check no longer
                // applies to it.
                cleanString = cleanString.PadLeft(4, '0').Insert(2, ":");
            }

            if (cleanString.All(char.IsDigit) && (cleanString.Length == 5 || cleanString.Length == 6))
            {
                // Five or six digits become HH:mm:ss: "12345" is padded to "012345" and becomes
                // "01:23:45".
                cleanString = cleanString.PadLeft(6, '0').Insert(2, ":").Insert(5, ":");
            }

            // Out-of-range values fail here, so "2500" becomes "25:00" and the method returns an
            // empty string. Inputs of other lengths, like "7", do not match any format either.
            var formats = new[] { @"h\:mm", @"hh\:mm", @"h\:mm\:ss", @"hh\:mm\:ss" };
            if (TimeSpan.TryParseExact(cleanString, formats, CultureInfo.InvariantCulture, out var time))
            {
                // strip out the seconds if they are not present in the original string
                return cleanString.Length == 5
                    ? time.ToString(@"hh\:mm", CultureInfo.InvariantCulture)
                    : time.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            }

            return string.Empty;
        }

        public static DateTime ConvertDateStringToDateTime(this string dateString, bool returnDefaultValueInsteadOfException = false)
        {
            // Null or empty text returns default(DateTime) without throwing, whatever the flag
            // says.
            if (string.IsNullOrEmpty(dateString))
            {
                return new DateTime();
            }

            DateTime dateTime;
            // The two time-only formats take the current date, so "14:30" yields today at 14:30.
            if (DateTime.TryParseExact(
                s: dateString,
                formats: new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "dd.MM.yyyy", "dd.MM.yyyy HH:mm", "dd.MM.yyyy HH:mm:ss", "HH:mm", "HH:mm:ss" },
                provider: CultureInfo.InvariantCulture,
                style: DateTimeStyles.None,
                result: out dateTime))
            {
                return dateTime;
            }
            else
            {
                double adate;
                // Text that matches none of the formats is read as an OLE Automation date number,
                // with a comma allowed as the decimal separator. The whole part counts days and
                // the fraction is the time of day, so "45000,5" is noon of day 45000.
                if (!double.TryParse(dateString.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out adate))
                {
                    if (returnDefaultValueInsteadOfException)
                    {
                        return new DateTime();
                    }
                    else
                    {
                        // Without the flag, unparsable text throws a general Exception whose
                        // message includes the text.
                        throw new Exception("Das Datum '" + dateString + "' konnte nicht verarbeitet werden.");
                    }
                }
                // FromOADate throws ArgumentException when the number is outside the supported
                // range; with the default-value flag set, the default value is returned instead.
                try
                {
                    dateTime = DateTime.FromOADate(adate);
                }
                catch (ArgumentException)
                {
                    if (returnDefaultValueInsteadOfException)
                    {
                        return new DateTime();
                    }
                    throw;
                }
            }

            return dateTime;
        }

        /// <summary>
        /// Removes all whitespace characters from the given string.
        /// </summary>
        /// <param name="text">string to remove whitespaces from</param>
        /// <returns>string without whitespaces</returns>
        public static string RemoveWhitespace(this string text)
        {
            // char.IsWhiteSpace covers tabs, line breaks and other Unicode spaces, not just ' '.
            return new string(text.ToCharArray().Where(c => !Char.IsWhiteSpace(c)).ToArray());
        }
    }
}
