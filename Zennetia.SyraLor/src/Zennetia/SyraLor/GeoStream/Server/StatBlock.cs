/*
 * Keeps a set of named double counters together with a timestamp and a count of how many entries
 * were folded in. Counters must be registered, through AddStat or a constructor, before they are
 * read or incremented, because GetStatValue throws for unknown names and IncrementBy reads through
 * it. Blocks combine with + (summing counters and entry counts) or MergeStats (summing counters
 * but keeping the larger entry count), and round-trip through JSON with each counter as a key plus
 * "_count".
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public class StatBlock : IJSONSerializable
    {
        public DateTime Time;

        /// <summary>
        /// Starts at 1 so a fresh block counts as one entry; + adds these counts together.
        /// </summary>
        public int EntryCount = 1;

        private const string CountKey = "_count";

        private readonly Dictionary<string, double> _stats = new Dictionary<string, double>();

        public StatBlock()
        {
        }

        /// <summary>
        /// The counter dictionary is duplicated so later increments on the copy leave the source
        /// block unchanged.
        /// </summary>
        public StatBlock(StatBlock other)
        {
            Time = other.Time;
            _stats = new Dictionary<string, double>(other._stats);
            EntryCount = other.EntryCount;
        }

        /// <summary>
        /// Registers every name at zero; a repeated name makes Dictionary.Add throw.
        /// </summary>
        public StatBlock(List<string> stats)
        {
            foreach (string item in stats)
            {
                AddStat(item);
            }
        }

        public StatBlock(DateTime time, List<string> stats, List<double> values)
        {
            Time = time;

            // Names and values are paired by index, so values needs at least as many items as
            // stats, and a duplicate name throws.
            for (int i = 0; i < stats.Count; i++)
            {
                _stats.Add(stats[i], values[i]);
            }
        }

        public StatBlock(List<string> stats, DateTime time)
            : this(stats)
        {
            Time = time;
        }

        internal void AddStat(string name)
        {
            _stats.Add(name, 0.0);
        }

        /// <summary>
        /// When either side is null the other operand itself is returned, not a copy, and two nulls
        /// give null. Otherwise the result keeps the left block's time; for example a:2 with count
        /// 1 plus a:3, b:1 with count 2 gives a:5, b:1 with count 3.
        /// </summary>
        public static StatBlock operator +(StatBlock one, StatBlock other)
        {
            if (one == null)
            {
                return other;
            }
            if (other == null)
            {
                return one;
            }
            StatBlock result = new StatBlock(one);
            result.EntryCount += other.EntryCount;
            foreach (var current in other._stats)
            {
                if (result._stats.ContainsKey(current.Key))
                {
                    result._stats[current.Key] += current.Value;
                }
                else
                {
                    result._stats.Add(current.Key, current.Value);
                }
            }
            return result;
        }

        internal static StatBlock MergeStats(StatBlock first, StatBlock second)
        {
            StatBlock result = first + second;
            if (first != null && second != null)
            {
                // In the example above this sets the count to 2 instead of 3, while the counters
                // stay summed.
                result.EntryCount = Math.Max(first.EntryCount, second.EntryCount);
            }
            return result;
        }

        public void Increment(string name)
        {
            IncrementBy(name, 1.0);
        }

        public void IncrementBy(string name, double increment)
        {
            // Throws for an unregistered name rather than creating it.
            _stats[name] = GetStatValue(name) + increment;
        }

        public ICollection<string> StatNames()
        {
            // This is the dictionary's live key view, not a snapshot.
            return _stats.Keys;
        }

        public double GetStatValue(string name)
        {
            if (!_stats.TryGetValue(name, out double result))
            {
                throw new Exception(string.Format("{0} is not a registered statistic record", name));
            }
            return result;
        }

        public string JSONName
        {
            get
            {
                return "__StatBlock";
            }
        }

        public JSONObject ToJSON()
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();

            foreach (var current in _stats)
            {
                obj.Add(current.Key, current.Value);
            }
            obj.Add(CountKey, EntryCount);
            return new JSONObject(obj);
        }

        public void FromJSON(JSONObject source)
        {
            // Existing counters stay and are only overwritten by keys present in source. A missing
            // count leaves EntryCount unchanged, and the "__n" key is not loaded as a counter.
            foreach (string current in source.Keys)
            {
                if (current == CountKey)
                {
                    EntryCount = source.Get(CountKey, 1);
                }
                else if (current != "__n")
                {
                    _stats[current] = source.Get(current, 0.0);
                }
            }
        }

        public override string ToString()
        {
            return JSONFormatter.Serialize(this);
        }

        internal Dictionary<string, double> CopyStats()
        {
            return new Dictionary<string, double>(_stats);
        }
    }
}
