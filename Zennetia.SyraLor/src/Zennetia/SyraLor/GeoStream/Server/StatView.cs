/*
 * Describes one statistic column: its header text, tags, the stat records it needs, and how its
 * value is read from a StatBlock and turned into display text. A value comes either from a named
 * record looked up in the block or from a supplied function. GetFormattedValue passes that value
 * through a formatter chosen by Units. Byte sizes and count suffixes both scale by powers of 1000
 * through GetIncrement.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Class that defines a statistic to be viewed
    /// </summary>
    public class StatView
    {
        /// <summary>
        /// Determines if and how the values are formatted
        /// </summary>
        public enum Unit
        {
            Count,
            Byte,
            Decimal
        }

        /// <summary>
        /// Both arrays hold four entries, so scaling goes up to 1000 to the power 3.
        /// </summary>
        static readonly string[] UnitSuffixes = new[] { "B", "kB", "MB", "GB" };
        static readonly string[] CountSuffixes = new[] { "", "Thousands", "Millions", "Billions" };
        public Unit Units;

        string _headerName;
        public string HeaderName
        {
            get { return _headerName; }
            private set { _headerName = value; }
        }

        string _headerDescription;
        public string HeaderDescription
        {
            get { return _headerDescription; }
            private set { _headerDescription = value; }
        }

        List<string> _necessaryStats;
        public List<string> NecessaryStats
        {
            get { return _necessaryStats; }
            private set { _necessaryStats = value; }
        }

        PrimaryTag _primaryTag;
        public PrimaryTag PrimaryTag
        {
            get { return _primaryTag; }
            private set { _primaryTag = value; }
        }

        List<SecondaryTag> _secondaryTags;
        public List<SecondaryTag> SecondaryTags
        {
            get { return _secondaryTags; }
            private set { _secondaryTags = value; }
        }

        readonly string _statRecord;
        readonly Function<double, StatBlock> _getStatFunc;

        private StatView(string headerName, string headerDescription, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
        {
            HeaderName = headerName;
            HeaderDescription = headerDescription;
            PrimaryTag = primaryTag;
            SecondaryTags = secondaryTags;
        }

        public StatView(string headerName, string headerDescription, string statRecord, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
            : this(headerName, headerDescription, primaryTag, secondaryTags)
        {
            _statRecord = statRecord;
            // A single-record view needs only that record.
            NecessaryStats = new List<string>{statRecord};
        }

        public StatView(string headerName, string headerDescription, Function<double, StatBlock> getStatFunc, List<string> necessaryStats, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
            : this(headerName, headerDescription, primaryTag, secondaryTags)
        {
            _getStatFunc = getStatFunc;
            NecessaryStats = necessaryStats;
        }

        public double GetValue(StatBlock statBlock)
        {
            try
            {
                // A non-empty record name takes precedence over the function; any exception from
                // either source yields 0.
                return String.IsNullOrEmpty(_statRecord) ? _getStatFunc(statBlock) : statBlock.GetStatValue(_statRecord);
            }
            catch
            {
                return 0;
            }
        }

        public string GetFormattedValue(StatBlock statBlock)
        {
            return FormatTransform(GetValue(statBlock));
        }

        Function<string, double> FormatTransform
        {
            get
            {
                // Count, and any value outside the three named units, formats as a whole number
                // with group separators.
                switch (Units)
                {
                    case Unit.Byte:
                        return SizeInBytes;
                    case Unit.Decimal:
                        return DecimalPlaces;
                    default:
                        return ItemCount;
                }
            }
        }

        /// <summary>
        /// Scans from the largest power of 1000 down and returns the first index whose power the
        /// value strictly exceeds. For example, 1,500,000 with four suffixes skips 1e9, stops at
        /// 1e6 and returns 2 with divisor 1e6. Exactly 1000 is not above 1000, so it returns 0 with
        /// divisor 1, as do zero and negatives.
        /// </summary>
        static int GetIncrement(double value, int maxIncrement, out double divisor)
        {
            int inc;
            for (inc = maxIncrement - 1; inc >= 0; inc--)
            {
                divisor = Math.Pow(1000, inc);
                if (value > divisor) return inc;
            }
            divisor = 1;
            return 0;
        }

        static string SizeInBytes(double value)
        {
            double divisor;
            var unit = GetIncrement(value, UnitSuffixes.Length, out divisor);
            // Keeps up to two decimals, so 1,500,000 shows as 1.5 MB.
            return String.Format("{0:0.##} {1}", value / divisor, UnitSuffixes[unit]);
        }

        static string DecimalPlaces(double value)
        {
            return value.ToString("F3", CultureInfo.CurrentCulture);
        }

        public static string GetDataSuffix(double value, Unit unit, out double divisor)
        {
            // Every unit but Byte, Decimal included, uses the count suffixes; callers divide by
            // the returned divisor to match the suffix.
            var suffixes = unit == Unit.Byte ? UnitSuffixes : CountSuffixes;
            var n = GetIncrement(value, suffixes.Length, out divisor);
            return suffixes[n];
        }

        private static string ItemCount(double value)
        {
            return value.ToString("N0", CultureInfo.CurrentCulture);
        }
    }
}
