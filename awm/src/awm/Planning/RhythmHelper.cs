using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Planning
{
    /// <summary>
    /// Klasse, die Methoden beinhaltet, um Rhythmen zu prüfen und zu parsen
    /// </summary>
    public static class RhythmHelper
    {

        /// <summary>
        /// Gibt die Liste der im Rhythmustext enthaltenen Rhythmen zurück
        /// </summary>
        /// <param name="rhythmText">Der Rhythmus</param>
        public static List<int> GetRhythms(string rhythmText)
        {
            var rhythms = new List<int>();
            if (!string.IsNullOrEmpty(rhythmText))
            {
                var splittedRhythms = rhythmText.Split(';', ',', '+');
                foreach (var splittedRhythm in splittedRhythms)
                {
                    int rhythm = 0;
                    if (int.TryParse(splittedRhythm, out rhythm))
                        rhythms.Add(rhythm);
                }
            }
            return rhythms;
        }

        /// <summary>
        /// Erkennt einen Rhythmustext, wie er vom Anwender eingegeben werden kann. 
        /// </summary>
        /// <param name="letFail">
        /// true=>es wird einen Fehlermeldung generiert, wenn der Rhythmus nicht erkannt werden kann
        /// false=>wenn ein Wert nicht erkannt wird, wird er ignoriert, es wird keine Exception geworfen
        /// </param>
        /// <returns>Sortierte Liste der erkannten Rhythmen</returns>
        public static List<int> AssumeRhythms(string text, bool letFail = false)
        {
            var result = new List<int>();

            var splittedRhythmTexts = text.Split(new[] { ',', '+', ' ', ';','/' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var splittedRhythmText in splittedRhythmTexts)
            {
                var r = splittedRhythmText.ToInt(-1);
                if (r > 0 && r <= 52 && !result.Contains(r))
                {
                    result.Add(r);
                }
                else
                {
                    if (letFail)
                        throw new Exception("Der Wert '" + splittedRhythmText + "' ist kein gültiger Rhythmuswert");
                }

            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// Gibt die Anzahl der Aktivierungen pro Jahr an.
        /// </summary>
        /// <param name="rhythmText">Der Rhythmustext</param>
        /// <param name="firstWeek">Die erste zu berücksichtigende Kalenderwoche</param>
        /// <param name="lastWeek">Die letzte zu berücksichtigende Kalenderwoche</param>
        public static int GetNumberOfRidesPerYear(string rhythmText, int firstWeek = 0, int lastWeek = 52)
        {
            var rhythms = GetRhythms(rhythmText);
            return GetNumberOfRidesPerYear(rhythms, firstWeek, lastWeek);
        }

        /// <summary>
        /// Gibt die Anzahl der Aktivierungen pro Jahr zurück
        /// </summary>
        public static int GetNumberOfRidesPerYear(IReadOnlyCollection<int> rhythms, int firstWeek = 0, int lastWeek = 52)
        {
            var weeks = GetCalendarWeeks(rhythms, firstWeek, lastWeek);
            return weeks.Count;
        }

        /// <summary>
        /// Gibt alle Kalenderwochen (1...52) zurück, die zu den Rhythmen passen
        /// </summary>
        public static List<int> GetCalendarWeeks(IReadOnlyCollection<int> rhythms, int firstWeek = 0, int lastWeek = 52)
        {
            var weeks = new List<int>();
            for (int week = 1; week <= 52; week++)
            {
                if (week >= firstWeek && week <= lastWeek)
                {
                    if (RhythmsMatch(rhythms, week))
                        weeks.Add(week);
                }
            }
            return weeks;
        }

        /// <summary>
        /// Prüft, ob die Kalenderwoche zu allen Rhythmen passt.
        /// </summary>
        public static bool RhythmsMatch(IReadOnlyCollection<int> rhythms, int week)
        {
            var rhythmMatch = true;
            foreach (var r in rhythms)
            {
                if (r != 0 && week % r != 0)
                {
                    rhythmMatch = false;
                    break;
                }
            }
            return rhythmMatch;
        }
    }
}
