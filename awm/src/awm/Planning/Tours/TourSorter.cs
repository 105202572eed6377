/*
 * Orders tours by one of four keys chosen at construction: weekday then first fraction, name
 * alone, or first or second fraction then name. Compare doubles the primary comparison and adds
 * the secondary one, so the primary result decides whenever it is non-zero, given comparisons that
 * return -1, 0 or 1. The static helpers copy the input into a new list and sort that copy, leaving
 * the caller's sequence untouched.
 */
using zalnetec.awm.Waste;
using System;
using System.Collections.Generic;

namespace zalnetec.awm.Planning.Tours
{
    public class TourSorter : Comparer<Tour>
    {
        public enum SortMode
        {
            /// <summary>
            /// Name der Tour
            /// </summary>
            Name,

            /// <summary>
            /// Tag der Woche
            /// </summary>
            Weekday,

            /// <summary>
            /// erste Fraktion der Tour
            /// </summary>
            FirstFraction,

            /// <summary>
            /// zweite Fraktion der Tour
            /// </summary>
            SecondFraction
        }

        //V: Member
        private SortMode sortMode;

        //L: Konstruktoren
        public TourSorter(SortMode sortMode)
        {
            //V: Initialisierung
            this.sortMode = sortMode;
        }

        public override int Compare(Tour x, Tour y)
        {
            int result = 0;
            
            switch (this.sortMode)
            {
                case SortMode.Weekday:
                    // Example: an earlier weekday against a later one gives -2; even if the
                    // fraction names compare as +1, the sum of -1 keeps the weekday order.
                    int primaryResult = x.Weekday.CompareTo(y.Weekday) * 2;
                    result = primaryResult;
                    // If either tour lacks a fraction, result keeps primaryResult, so the return
                    // value is the weekday comparison times four and tours on the same day compare
                    // as equal.
                    if (x.FirstFraction != null && y.FirstFraction != null)
                    {
                        result = x.FirstFraction.Name.CompareTo(y.FirstFraction.Name);
                    }
                    return primaryResult + result;

                case SortMode.Name:
                    return x.Name.CompareTo(y.Name);

                case SortMode.FirstFraction:
                    // A tour without a fraction sorts before tours with one; equal fractions
                    // fall back to the name.
                    if (x.FirstFraction != null && y.FirstFraction != null)
                    {
                        result = x.FirstFraction.Name.CompareTo(y.FirstFraction.Name) * 2;    
                    }
                    else if (x.FirstFraction != null || y.FirstFraction != null)
                    {
                        // Example: x without a fraction against y with one gives -2, and a name
                        // comparison of +1 still leaves -1, so x comes first.
                        result = x.FirstFraction == null ? -2 : 2;
                    }

                    return result + x.Name.CompareTo(y.Name);
                
                case SortMode.SecondFraction:
                    if (x.SecondFraction != null && y.SecondFraction != null)
                    {
                        result = x.SecondFraction.Name.CompareTo(y.SecondFraction.Name) * 2;    
                    }
                    else if (x.SecondFraction != null || y.SecondFraction != null)
                    {
                        result = x.SecondFraction == null ? -2 : 2;
                    }

                    return result + x.Name.CompareTo(y.Name);
                
                // Reached only for values outside the declared SortMode members, for example an
                // integer cast to SortMode.
                default:
                    throw new NotSupportedException("Der Sortierungsmodus " + sortMode + " wird nicht unterstützt.");
            }
        }

        public static IEnumerable<Tour> SortByDayOfWeek(IEnumerable<Tour> list)
        {
            // List<T>.Sort is not stable, so tours that compare as equal may come out in any
            // order.
            var retVal = new List<Tour>(list);
            retVal.Sort(new TourSorter(SortMode.Weekday));
            return retVal;
        }

        public static IEnumerable<Tour> SortByName(IEnumerable<Tour> list)
        {
            var retVal = new List<Tour>(list);
            retVal.Sort(new TourSorter(SortMode.Name));
            return retVal;
        }
    }
}
