using System;
using System.Collections;
using System.Collections.Generic;
using Zalnetec.Library.Extensions;

namespace Zalnetec.Library.Data
{
    /// <summary>
    /// Helfermethoden rund um den Enum DayOfWeek.
    /// DayOfWeek ist nicht als Flags einsetzbar und erlaubt keine Verwendung des Enums als zwingenden Wochentag. Daher ist 
    /// DayOfWeekHelper in Library.Data gekapselt, bzw. findet hier die Werkzeuge, die die Aufzählung braucht.
    /// </summary>
    public static class DayOfWeekHelper
    {
        /// <summary>
        /// Liste der Tage in Europäischer Notation
        /// </summary>
        static List<DayOfWeek> days = new List<DayOfWeek>();

        /// <summary>
        /// Anlage der statischen Liste mit Tagen, wie sie Europäisch-sinnvoll verwendet wird.
        /// </summary>
        static DayOfWeekHelper()
        {
            // Monday comes first. GetNames, Days and GetEuropeanInteger rely on this order, so
            // index 0 is Monday and 6 is Sunday.
            days.Add(DayOfWeek.Monday);
            days.Add(DayOfWeek.Tuesday);
            days.Add(DayOfWeek.Wednesday);
            days.Add(DayOfWeek.Thursday);
            days.Add(DayOfWeek.Friday);
            days.Add(DayOfWeek.Saturday);
            days.Add(DayOfWeek.Sunday);
        }

        /// <summary>
        /// Liefert den enum DayOfWeek aus einer Stringrepräsentation
        /// </summary>
        /// <param name="text">Text, englischer Enum-Name oder (Deutscher) Wochentag. Der deutsche Wochentag kann in langformat oder kurzformat Angegeben werden, Groß/Kleinschreibung wird dabei ignoriert.</param>
        /// <returns>DayOfWeek, eindeutige Repräsentation DayOfWeek</returns>
        public static DayOfWeek Parse(string text)
        {
            DayOfWeek result;

            // English names must match case exactly. Digit strings also succeed: "3" gives
            // Wednesday.
            if (!Enum.TryParse<DayOfWeek>(text, out result))
            {
                // German names are compared in lower case, so "MO" and "Montag" both match. Null
                // text throws here.
                switch (text.ToLower())
                {
                    case "mo":
                    case "montag":
                        {
                            result = DayOfWeek.Monday;
                            break;
                        }
                    case "di":
                    case "dienstag":
                        {
                            result = DayOfWeek.Tuesday;
                            break;
                        }
                    case "mi":
                    case "mittwoch":
                        {
                            result = DayOfWeek.Wednesday;
                            break;
                        }
                    case "do":
                    case "donnerstag":
                        {
                            result = DayOfWeek.Thursday;
                            break;
                        }
                    case "fr":
                    case "freitag":
                        {
                            result = DayOfWeek.Friday;
                            break;
                        }
                    case "sa":
                    case "samstag":
                        {
                            result = DayOfWeek.Saturday;
                            break;
                        }
                    case "so":
                    case "sonntag":
                        {
                            result = DayOfWeek.Sunday;
                            break;
                        }
                    default:
                        {
                            // Unknown text throws and names the given value.
                            throw new ArgumentException("Der Wert " + text + " ist kein gültiger Wochentag.");
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// Liefert eine Liste mit DayOfWeek-Enums aus einer Liste von DayOfWeek-Texten
        /// </summary>
        /// <param name="text">Liste von Wochentagen in zugelässiger Stringdarstellung (z.B. "Mo,Di,Mi" oder "Montag, Dienstag,Mittwoch, Freitag").</param>
        /// <returns>Liste mit DayOfWeek-Enums</returns>
        public static List<DayOfWeek> ParseList(string text)
        {
            // Splits on ',', ';' or '/', keeping order and duplicates. "Mo, Di/Fr" gives Monday,
            // Tuesday, Friday. One invalid entry makes the whole call throw.
            string[] days = text.Split(new[] { ',', ';', '/' }, StringSplitExtendedOptions.RemoveEmptyEntries);
            List<DayOfWeek> result = new List<DayOfWeek>();
            foreach (var day in days)
            {
                string trimDay = day.Trim();
                // Whitespace-only entries survive the split and are skipped here after trimming.
                if (!string.IsNullOrEmpty(trimDay))
                {
                    result.Add(DayOfWeekHelper.Parse(trimDay));
                }
            }

            return result;
        }

        /// <summary>
        /// Liste der Enum-Elemente als Stringrepräsentation
        /// </summary>
        /// <param name="dayOfWeek">Enum DayOfWeek</param>
        /// <returns>Stringrepräsentation DayOfWeek (Standardmäßig die ersten zwei Buchstaben in Großschreibung)</returns>
        public static string ToString(DayOfWeek dayOfWeek)
        {
            // The two-letter upper-case codes parse back through Parse, which lower-cases its
            // input.
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return "MO";
                case DayOfWeek.Tuesday:
                    return "DI";
                case DayOfWeek.Wednesday:
                    return "MI";
                case DayOfWeek.Thursday:
                    return "DO";
                case DayOfWeek.Friday:
                    return "FR";
                case DayOfWeek.Saturday:
                    return "SA";
                case DayOfWeek.Sunday:
                    return "SO";
                default:
                    throw new ArgumentException("Unexpected DayOfWeek value " + dayOfWeek.ToString());

            }
        }

        /// <summary>
        /// Erstellt eine Stringrepräsentation (jeweils erste zwei Buchstaben in Großschreibung) von DayOfWeek-Einträgen in der gegebenen Reihenfolge (z.B. "MO,DO,SO")
        /// </summary>
        /// <param name="list">Liste der Wochentage (enum DayOfWeek)</param>
        /// <returns>String, der die Wochentage repräsentiert und je Tag zwei Großbuchstaben enthält. Zwischen den Elementen
        /// wird ein Komma gesetzt.</returns>
        public static string ToString(IEnumerable<DayOfWeek> list)
        {
            List<string> stringWeekDays = new List<string>();
            foreach (var item in list)
            {
                stringWeekDays.Add(DayOfWeekHelper.ToString(item));
            }

            // Input order is kept; an empty list gives "".
            return string.Join(",", stringWeekDays);
        }

        /// <summary>
        /// Liefert die Kurz-Wochentage in der Reihenfolge, in der die wochentage Europäisch immer sortiert sind (MO, DI, MI, DO, FR, SA, SO).
        /// </summary>
        /// <param name="addNullValue">Wenn true, wird ein Element mit leerem String an den Anfang der zurückgegebenen Liste eingefügt.</param>
        /// <returns>Liste der Kurzwochentage (je Tag ist ein Listeneintrag mit der Stringrepräsentation enthalten)</returns>
        public static IEnumerable GetNames(bool addNullValue = false)
        {
            // Always MO to SO; with addNullValue the empty entry takes index 0 and shifts the days
            // by one.
            List<string> result = new List<string>();
            foreach (var day in days)
            {
                result.Add(DayOfWeekHelper.ToString(day));
            }
            if (addNullValue)
            {
                result.Insert(0, string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Liste der DayOfWeeks der Woche (immer Standard, Montag bis Sonntag)
        /// </summary>
        public static IEnumerable<DayOfWeek> Days
        {
            get { return days; }
        }

        /// <summary>
        /// Liefert den Index des Wochentags in der Europäischen Reihenfolge Montag..Sonntag
        /// </summary>
        /// <param name="day">Wochentag, für den der Tageswert angefordert wird.</param>
        /// <returns>Wert 0..6 für Montag..Sonntag (immer)</returns>
        /// <example>
        /// Enum: Sonntag = 0, Montag = 1 ... Samstag = 6
        /// DayOfWeekHelper.GetEuropeanInteger( DayOfWeek.Sunday ) = 6;
        /// DayOfWeekHelper.GetEuropeanInteger( DayOfWeek.Monday ) = 0;
        /// </example>
        public static int GetEuropeanInteger(DayOfWeek day)
        {
            // Wednesday gives 2.
            return days.IndexOf(day);
        }


        #region Bitweise Operationen zwischen Liste von DaysOfWeek und Int


        /// <summary>
        /// Erzeugt aus einen Integer-Wert (intValue) eine Liste mit DayOfWeek-Enums.
        /// </summary>
        /// <example>
        /// var zielliste = DayOfWeekHelper.ConvertToWeekdaysList(intValue);
        /// </example>
        /// <param name="value">Wert, der die Enum-Werte enthält über bitweisen Operator</param>
        /// <returns>Liste mit allen bitweise berücksichtigten Enum-Werten</returns>
        public static List<DayOfWeek> ConvertToWeekdaysList(int value)
        {
            var myZielList = new List<DayOfWeek>();
            foreach (DayOfWeek day in EnumExtensions.GetValues<DayOfWeek>())
            {
                // Bits follow the DayOfWeek values, where Sunday is 0: Sunday 1, Monday 2, up to
                // Saturday 64. So 62 means Monday to Friday, bits above 64 are ignored, and the
                // result starts with Sunday.
                int val = (int)Math.Pow(2, (int)day);
                if ((value & val) == val)
                {
                    myZielList.Add(day);
                }
            }

            return myZielList;
        }

        /// <summary>
        /// Erzeugt aus einer Liste von DayOfWeek-EnumElementen einen Integer-Wert (IntValue) (Addiert die Werte der Enums).
        /// </summary>
        /// <param name="list">Liste mit DayOfWeek-Enums</param>
        /// <returns>Wert, der die Enum-Werte enthält über bitweisen Operator</returns>
        public static int ConvertToWeekdaysValue(IEnumerable<DayOfWeek> list)
        {
            int theValue = 0;

            foreach (DayOfWeek day in list)
            {
                // Same mapping as ConvertToWeekdaysList: Monday and Friday give 2 | 32 = 34.
                // Duplicates count once, and an empty list gives 0.
                int val = (int)Math.Pow(2, (int)day);
                theValue |= val;
            }

            return theValue;
        }
        #endregion
    }
}
