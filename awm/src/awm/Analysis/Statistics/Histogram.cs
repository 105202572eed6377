/*
 * Sorts numeric values into inclusive value ranges (classes) and keeps values that fit no range in
 * a separate unclassified list. CreateFrom adds every class first and then fills, since Fill
 * matches each value only against classes already present. Classes stay sorted by lower bound, so
 * overlapping ranges resolve to the one with the smallest lower bound. Repeated Fill calls add to
 * the existing buckets rather than replacing them.
 */
namespace zalnetec.awm.Analysis.Statistics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;

    public class Histogram
    {
        public class HistogrammClassValues
        {
            public Tuple<double, double> Class { get; set; } = new Tuple<double, double>(0, 0);
            public List<double> Values { get; set; } = new List<double>();
        }

        private List<HistogrammClassValues> classValues = new List<HistogrammClassValues>();

        public Histogram()
            : base()
        {
            this.classValues = new List<HistogrammClassValues>();
            this.Unclassified = new List<double>();
        }

        public static Histogram CreateFrom(List<double> values, List<Tuple<double, double>> classes, string unit)
        {
            var histogramm = new Histogram();

            histogramm.Unit = unit;
            foreach (var range in classes)
            {
                histogramm.AddClass(range.Item1, range.Item2);
            }

            histogramm.Fill(values);

            return histogramm;
        }

        public string Unit { get; set; }

        public IEnumerable<HistogrammClassValues> ClassValues => this.classValues;

        public List<double> Unclassified { get; set; }

        /// <summary>
        /// Re-sorts after every add, so classes can be added in any order and ClassValues still
        /// yields them by ascending lower bound.
        /// </summary>
        public void AddClass(double fromValue, double toValue)
        {
            var hist = new HistogrammClassValues() { Class = new Tuple<double, double>(fromValue, toValue), Values = new List<double>() };

            this.classValues.Add(hist);
            this.classValues.Sort((hcv1, hcv2) => hcv1.Class.Item1.CompareTo(hcv2.Class.Item1));
        }

        public void Fill(List<double> values)
        {
            foreach (var value in values)
            {
                var classValueCollector = this.FindClass(value);

                if (classValueCollector != null)
                {
                    classValueCollector.Values.Add(value);
                }
                else
                {
                    this.Unclassified.Add(value);
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive, and the first match in sorted order wins. With classes 0-10
        /// and 10-20, the value 10 goes to 0-10. Returns null when no class contains the value,
        /// which Fill uses to route it to Unclassified.
        /// </summary>
        public HistogrammClassValues FindClass(double value)
        {
            foreach (var hist in this.ClassValues)
            {
                if (value >= hist.Class.Item1 && value <= hist.Class.Item2)
                {
                    return hist;
                }
            }

            return null;
        }

        /// <summary>
        /// Averages only values that landed in a class; unclassified values are ignored. Returns 0
        /// rather than throwing when no classified values exist.
        /// </summary>
        public double GetTotalAverage()
        {
            var allValues = new List<double>();
            foreach (var histogrammClassValue in this.classValues)
            {
                allValues.AddRange(histogrammClassValue.Values);
            }

            return allValues.Count > 0 ? allValues.Average() : 0;
        }
    }
}
