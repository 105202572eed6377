using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Zalnetec.Library.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Entfernt alle Zeichen außer den Ziffern aus einer Zeichenkette.
        /// </summary>
        /// <example>
        /// string text = "Neuer Text und eine 2. und eine 50 und hurra";
        /// string result = text.RemoveLetters();
        /// 
        /// Ergebnis: "250"
        /// </example>
        /// <param name="text">Textquelle der Zahlen</param>
        /// <returns>Text, in dem alle Zahlen enthalten sind.</returns>
        public static string RemoveLetters(this string text)
        {
            StringBuilder result = new StringBuilder();
            foreach (var ch in text)
            {
                // char.IsDigit also accepts decimal digits from other Unicode scripts, not only 0
                // to 9.
                if (char.IsDigit(ch))
                {
                    result.Append(ch);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Entfernt einen Text am Anfang (falls vorhanden).
        /// </summary>
        public static string RemoveStart(this string text, string prefix)
        {
            // A null or empty prefix leaves text unchanged. Only one occurrence is removed: "abab"
            // gives "ab".
            if (!string.IsNullOrEmpty(prefix))
            {
                if (text.StartsWith(prefix))
                {
                    return text.Substring(prefix.Length);
                }
            }

            return text;
        }

        /// <summary>
        /// Entfernt einen Text am Ende (falls vorhanden).
        /// </summary>
        public static string RemoveEnd(this string text, string postfix)
        {
            // A null or empty postfix leaves text unchanged. Only one occurrence is removed:
            // "abab" with "ab" gives "ab".
            if (!string.IsNullOrEmpty(postfix))
            {
                if(text.EndsWith(postfix))
                {
                    return text.Substring(0, text.Length - postfix.Length);
                }
            }

            return text;
        }

        /// <summary>
        /// Teilt einen Text an den Trennzeichen und entfernt je nach Option leere Einträge.
        /// </summary>
        /// <param name="text">String, der gesplittet werden soll</param>
        /// <param name="separator">Trennzeichen für den Split</param>
        /// <param name="options">Optionen (RemoveEmptyEntries, RemoveLeadingEmptyEntries, RemoveTrailingEmptyEntries)</param>
        public static string[] Split(this string text, char[] separator, StringSplitExtendedOptions options)
        {
            // Splits without dropping anything, so each option below decides which empty entries
            // stay. ",a,,b," gives "", "a", "", "b", "".
            var binding = new List<string>(text.Split(separator, StringSplitOptions.None));
            var unique = new List<string>();

            switch (options)
            {
                case StringSplitExtendedOptions.RemoveEmptyEntries:
                    // ",a,,b," gives "a", "b".
                    foreach (var item in binding)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            unique.Add(item);
                        }
                    }

                    break;

                case StringSplitExtendedOptions.RemoveLeadingEmptyEntries:
                    // True until the first non-empty entry; from then on every entry is kept,
                    // including inner and trailing empties. ",a,,b," gives "a", "", "b", "".
                    bool leadingEmptyEntriesCompleted = true;
                    foreach (var item in binding)
                    {
                        if (leadingEmptyEntriesCompleted)
                        {
                            if (string.IsNullOrEmpty(item))
                            {
                                continue;
                            }
                            else
                            {
                                leadingEmptyEntriesCompleted = false;
                            }
                        }
                        unique.Add(item);
                    }
                    break;

                case StringSplitExtendedOptions.RemoveTrailingEmptyEntries:
                    bool trailingEmptyEntriesCompleted = false;
                    // Walks backwards, and once a non-empty entry is seen every earlier one is
                    // kept. Insert(0) restores the original order. ",a,,b," gives "", "a", "",
                    // "b".
                    for (int i = binding.Count - 1; i >= 0; i--)
                    {
                        if (!string.IsNullOrEmpty(binding[i]))
                        {
                            trailingEmptyEntriesCompleted = true;
                        }
                        if (trailingEmptyEntriesCompleted)
                        {
                            unique.Insert(0, binding[i]);
                        }
                    }
                    break;

                case StringSplitExtendedOptions.EmptyCheckTrim:
                    // ", a ,, b " gives "a", "b".
                    foreach (var item in binding)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            unique.Add(item.Trim());
                        }
                    }
                    break;

                // StringSplitExtendedOptions values not handled above return every entry.
                default:
                    unique = binding;
                    break;
            }

            return unique.ToArray();
        }

        /// <summary>
        /// Entfernt das letzte Zeichen, wenn die Länge größer null ist.
        /// </summary>
        /// <param name="text">Text</param>
        /// <returns>Text ohne letztes Zeichen</returns>
        public static string RemoveLast(this string text)
        {
            // An empty string is returned unchanged; null throws.
            if (text.Length > 0)
            {
                return text.Remove(text.Length - 1, 1);
            }
            return text;
        }

        /// <summary>
        /// True for an empty sequence or when every entry is null or empty. Whitespace entries
        /// count as not empty.
        /// </summary>
        public static bool IsEmpty(this IEnumerable<string> tags)
        {
            foreach (string tag in tags)
            {
                if (!string.IsNullOrEmpty(tag))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Liefert die Stringdarstellung eines Objekts (leer bei null)
        /// </summary>
        /// <param name="obj">Beliebiges oder null</param>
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
        /// Gibt die Stringdarstellung des Objekts zurück, wenn das Objekt nicht null oder leer ist. Ansonsten wird ein Standardwert zurückgegeben (leer als Vorgabe)
        /// </summary>
        /// <param name="obj">Quellobjekt</param>
        /// <param name="fallbackValue">Zielwert, wenn das Objekt null oder leer ist</param>
        /// <returns>Stringdarstellung des Objekts oder fallbackValue.</returns>
        public static string ToStringIfNotEmpty(this object obj, string fallbackValue = "")
        {
            // Both null and an object whose ToString() is empty give fallbackValue.
            var result = ToStringIfNotNull(obj);
            if (string.IsNullOrEmpty(result))
            {
                return fallbackValue;
            }

            return result;
        }
        
        /// <summary>
        /// Liefert den Stringwert als Double. Dabei werden Trennzeichen in
        /// Dezimalkomma (wenn vorhanden) und Dezimalpunkt (falls vorhanden) verarbeitet.
        /// </summary>
        /// <param name="text">Text, der eine Zahl darstellt... in valider Form. Meist etwas wie "700,25".</param>
        public static double ToDouble(this string text)
        {
            // Every comma becomes a decimal point, so "700,25" and "700.25" both give 700.25.
            // "1.000,5" becomes "1.000.5" and throws FormatException.
            return double.Parse(text.Trim().Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Liefert den Stringwert als Double. Dabei werden Trennzeichen in
        /// Dezimalkomma (wenn vorhanden) und Dezimalpunkt (falls vorhanden) verarbeitet.
        /// </summary>
        /// <param name="text">Text, der eine Zahl darstellt... in valider Form. Meist etwas wie "700,25".</param>
        ///<param name="fallbackValue">Alternativwert, wenn der Wert nicht in einen double transferiert werden kann.</param>
        public static double ToDouble(this string text, double fallbackValue)
        {
            double result = 0;
            // NumberStyles.Any also allows group separators, currency symbols and parentheses.
            // After the comma replacement, "1,000" parses as 1.0.
            if (!double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                result = fallbackValue;
            }

            return result;
        }

        /// <summary>
        /// Liefert den Stringwert als Integer. 
        /// </summary>
        ///<param name="text">Text, der eine Zahl darstellt... in valider Form. Meist etwas wie "7000".</param>
        public static int ToInt(this string text)
        {
            // Uses the current culture; null, empty and out-of-range text throw.
            return int.Parse(text);
        }

        /// <summary>
        /// Liefert den Stringwert als Liste von int-Elementen - auch wenn mehrere Elemente in einem kommaseparierten Verzeichnis stehen
        /// </summary>
        ///<param name="text">Text, der eine Liste von Zahlen darstellt, z.B. 100, 4, 9</param>
        public static List<int> ToIntList(this string text)
        {
            // Spaces are removed first, then the text is split on ',' or ';' without empties.
            // "100, 4;;9" gives 100, 4, 9, and any non-integer token throws FormatException.
            string[] tokens = text.Replace(" ", "").Split(new char[] { ',', ';' }, StringSplitExtendedOptions.RemoveEmptyEntries);
            List<int> result = new List<int>();
            foreach (string element in tokens)
            {
                result.Add(element.ToInt());
            }

            return result;
        }

        /// <summary>
        /// Liefert den Stringwert als Integer. Tritt ein Fehler auf, wird der Alternativwert geliefert.
        /// </summary>
        ///<param name="text">Text, der eine Zahl darstellt... in valider Form. Meist etwas wie "7000".</param>
        ///<param name="fallbackValue">Alternativwert, wenn der Wert nicht in einen int transferiert werden kann.</param>
        public static int ToInt(this string text, int fallbackValue)
        {
            int result = 0;
            // TryParse uses the current culture; null or out-of-range text gives fallbackValue.
            if (!int.TryParse(text, out result))
            {
                result = fallbackValue;
            }
            return result;
        }

        /// <summary>
        /// Liefert den Stringwert als Float. 
        /// </summary>
        ///<param name="text">Text, der eine Zahl darstellt... in valider Form. Meist etwas wie "700.25".</param>
        public static float ToFloat(this string text)
        {
            return float.Parse(text.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Liefert den Stringwert als int64 (long). 
        /// </summary>
        ///<param name="text">Text, der eine Zahl darstellt... in valider Form. Meist etwas wie "7000".</param>
        public static long ToLong(this string text, int fallbackValue = 0)
        {
            long result = fallbackValue;
            // TryParse sets result to 0 on failure, so fallbackValue must be assigned again.
            // Because fallbackValue is an int, only int-range fallbacks are possible.
            if (!long.TryParse(text, out result))
            {
                result = fallbackValue;
            }
            return result;
        }        

        /// <summary>
        /// Liefert einen Stringwert als DateTime
        /// </summary>
        /// <param name="value">String</param>
        /// <param name="format">Format des Strings</param>
        public static DateTime ToDateTime(this string value, string format)
        {
            // Throws FormatException unless value matches format exactly.
            return DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Wandelt einen String in eine TimeSpan um. Wenn die Umwandlung erfolgreich war, dann wird true geliefert, andernfalls false.
        /// </summary>
        /// <param name="value">Stringdarstellung für TimeSpan</param>
        /// <param name="result">TimeSpan-Ergebnis (bei Fehlern wird TimeSpan.Zero gesetzt)</param>
        /// <returns>true, wenn Konvertierung gelungen ist, false when nicht.</returns>
        public static bool ToTimespan(this string value, out TimeSpan result)
        {
            // The number parsed into days is passed as the hours argument of TimeSpan(hours,
            // minutes, seconds).
            int days = 0;
            int minutes = 0;

            // Accepted forms are "H:mm" or "H.mm", four digits "HHmm", and three digits "Hmm".
            // "7:30", "07.30", "0730" and "730" all give 07:30. Hours must be 0 to 23 and minutes
            // 0 to 59, so "24:00" fails.
            if (value.Contains(':') || value.Contains('.'))
            {
                string[] values = value.Split(new char[] { ':', '.' });
                // More than one separator, as in "7:30:00", gives three parts and fails.
                if (values.Length == 2)
                {
                    if (int.TryParse(values[0], out days) && int.TryParse(values[1], out minutes))
                    {
                        if (days >= 0 && days < 24 && minutes >= 0 && minutes < 60)
                        {
                            result = new TimeSpan(days, minutes, 0);
                            return true;
                        }
                    }
                }
            }
            else if (value.Length == 4)
            {
                if (int.TryParse(value.Substring(0, 2), out days) && int.TryParse(value.Substring(2, 2), out minutes))
                {
                    if (days >= 0 && days < 24 && minutes >= 0 && minutes < 60)
                    {
                        result = new TimeSpan(days, minutes, 0);
                        return true;
                    }
                }
            }
            else if (value.Length == 3)
            {
                if (int.TryParse(value.Substring(0, 1), out days) && int.TryParse(value.Substring(1, 2), out minutes))
                {
                    if (days >= 0 && days < 24 && minutes >= 0 && minutes < 60)
                    {
                        result = new TimeSpan(days, minutes, 0);
                        return true;
                    }
                }
            }

            // Every failed branch ends here.
            result = TimeSpan.Zero;
            return false;
        }

        /// <summary>
        /// Wandelt einen String in ein DateTime um. Wenn die Umwandlung erfolgreich war, dann wird true geliefert, andernfalls false.
        /// </summary>
        /// <param name="value">Stringdarstellung für DateTime</param>
        /// <param name="time">DateTime-Ergebnis (bei Fehlern wird DateTime.MinValue gesetzt)</param>
        /// <returns>true, wenn Konvertierung gelungen ist, false when nicht.</returns>
        public static bool ToDateTime(this string value, out DateTime time, params string[] formats)
        {
            // Formats are tried in order and the first match wins. With no formats, or no match,
            // time stays DateTime.MinValue.
            time = DateTime.MinValue;
            foreach (string format in formats)
            {
                if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    return true;
                }
            }
            return false;
        }

        
        /// <summary>
        /// Liefert einen double als Invariant-String.
        /// </summary>
        /// <param name="value">double-Wert</param>
        /// <returns>mit CultureInfo.InvariantCulture in einen String konvertierte Zahl</returns>
        public static string ToInvariantString(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Liefert einen double als deutschen String.
        /// </summary>
        /// <param name="value">double-Wert</param>
        /// <returns>mit CultureInfo.CreateSpecificCulture("de-DE") in einen String konvertierte Zahl</returns>
        public static string ToGermanString(this double value)
        {
            // Comma decimal separator with no grouping: 1234.5 gives "1234,5".
            return value.ToString(CultureInfo.CreateSpecificCulture("de-DE"));
        }

        public static string ToGermanString(this double value, int decimals)
        {
            // Math.Round rounds midpoints to even: 2.5 with 0 decimals gives "2".
            return Math.Round(value, decimals).ToGermanString();
        }

        public static string ToGermanString(this float value)
        {
            return value.ToString(CultureInfo.CreateSpecificCulture("de-DE"));
        }

        public static string ToGermanString(this float value, int decimals)
        {
            // The float is widened to double for Math.Round, so the double overload formats the
            // result.
            return Math.Round(value, decimals).ToGermanString();
        }

        public static string ToGermanHourString(this TimeSpan duration)
        {
            // Hours rounded to two decimals: 1 h 30 min gives "1,5", and 20 minutes gives "0,33".
            return Math.Round(duration.TotalHours, 2).ToGermanString();
        }

        public static string ToInvariantHourString(this TimeSpan duration)
        {
            // Same rounding as ToGermanHourString with a point: 1 h 30 min gives "1.5".
            return Math.Round(duration.TotalHours, 2).ToInvariantString();
        }

        public static string ToInvariantString(this double value, int decimals)
        {
            return Math.Round(value, decimals).ToInvariantString();
        }

        /// <summary>
        /// <para>Regulärer Ausdruck zur Prüfung von Email-Syntax</para>
        /// </summary>
        /// <value>E-Mail-Adresse</value>
        /// <returns>true/false</returns>
        public static bool IsEmail(this string email)
        {
            // Case-sensitive, so upper-case letters give false. The part after the last dot needs
            // 2 to 4 lower-case letters. Null throws ArgumentNullException.
            return Regex.IsMatch(email, @"^[a-z0-9|ä|ü|ö|\-|.|_]+@[a-z0-9|ä|ü|ö|\-|.|_]+\.[a-z]{2,4}$");
        }

        /// <summary>
        /// Prüft, ob es sich bei dem Text um einen Integerwert der Datentype Int handelt.
        /// </summary>
        /// <param name="text">Text</param>
        /// <returns>true, wenn der Text ein Integer ist, ansonsten false.</returns>
        public static bool IsInteger(this string text)
        {
            int value = 0;
            // Uses the current culture and allows leading and trailing whitespace and a sign.
            return int.TryParse(text, out value);
        }

        /// <summary>
        /// Gibt true zurück wenn eine Zeichenkette nur Buchstaben enthält.
        /// </summary>
        /// <param name="text">Text</param>
        /// <returns>true, wenn der Text nur Buchstaben enthält, ansonsten false.</returns>
        public static bool IsAlpha(this string text)
        {
            // An empty string returns true.
            foreach (char character in text)
            {
                if (!Char.IsLetter(character))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Prüft ob es sich beim gegebenen Text um eine valide Gleitkommazahl handelt (also double).
        /// </summary>
        /// <param name="text">Kandidat</param>
        /// <returns>true, wenn es sich um einen double handelt, ansonsten false</returns>
        public static bool IsDouble(this string text)
        {
            double value = 0;
            // Invariant culture with NumberStyles.Any treats ',' as a group separator, so "700,25"
            // returns true.
            return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }

        public static string ToFullHourString(this TimeSpan ts, bool includeSeconds = false)
        {
            // Hours come from the truncated TotalHours, so they go past 24: 1 day 2 h 5 min gives
            // "26:05".
            string time = string.Format("{0}:{1}", ((int)ts.TotalHours).ToString("D2"), ts.Minutes.ToString("D2"));

            if (includeSeconds)
            {
                time += string.Format(":{0}", ts.Seconds.ToString("D2"));
            }

            return time;
        }

        /// <summary>
        /// Prüft, ob ein Text einen typischen Umlaut enthält.
        /// </summary>
        public static bool ContainsUmlaut(this string text)
        {
            // Only lower-case umlauts are listed; ToLower first lets Ä, Ö and Ü match too.
            List<char> changes = new List<char>();
            changes.Add('ä');
            changes.Add('ö');
            changes.Add('ü');

            string test = text.ToLower();

            foreach (char t in changes)
            {
                if (test.Contains(t))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Prüft, ob ein Text am Anfang oder Ende ein Leerzeichen hat
        /// </summary>
        public static bool HasStartingEndingWhitespaces(this string text)
        {
            // Only the space character counts; tabs and line breaks do not.
            return text.StartsWith(" ") || text.EndsWith(" ");
        }

        /// <summary>
        /// Macht einen Wert bzw. Text in LaTeX valide.
        /// Wird null übergeben, wird eine leere Zeichenkette zurück gegeben.
        /// </summary>
        /// <param name="value">Der zu bereinigende Text.</param>
        public static string ToValidLaTexString(this string value)
        {
            if (value == null)
                return string.Empty;

            // The backslash must be replaced first. Otherwise the backslashes added by the later
            // escapes would themselves become \textbackslash.
            return value.Replace(@"\", @"\textbackslash ")
                        .Replace(@"~", @"\textasciitilde ")
                        .Replace(@"^", @"\textasciicircum ")
                        .Replace(@"&", @"\&")
                        .Replace(@"%", @"\%")
                        .Replace(@"$", @"\$")
                        .Replace(@"#", @"\#")
                        .Replace(@"_", @"\_")
                        .Replace(@"{", @"\{")
                        .Replace(@"}", @"\}");
        }
    }
}
