/*
 * Holds the search settings shared by free-text and structured location searches and builds
 * per-source copies of them. The defaults describe a prefix search at Medium depth returning up to
 * 5 results. CloneForSource always starts from the top-level args, so copies of copies still point
 * back to the original and draw their custom arguments from it.
 */
namespace Zennetia.SyraLor.Geocoding
{
    using System;
    using System.Collections.Generic;
    using Zennetia.SyraLor.Internal;

    [JSONSerializable]
    public abstract class LocationSearchBaseArgs : ISearchArgs
    {
        [OptionalMember]
        [Serialize]
        public LocationSearch.QueryForm QueryForm { get; set; }
        [OptionalMember]
        [Serialize]
        public LocationSearch.SearchDepth SearchDepth { get; set; }
        [OptionalMember]
        [Serialize]
        public LocationSearch.ResultType ResultTypes { get; set; }
        [OptionalMember]
        [Serialize]
        public PoiType[] PoiTypes { get; set; }
        [OptionalMember]
        [Serialize]
        public Country[] Countries { get; set; }
        [OptionalMember]
        [Serialize]
        public LatLon LocationHint { get; set; }
        [OptionalMember]
        [Serialize]
        public TimeSpan Timeout { get; set; }
        [OptionalMember]
        [Serialize]
        public int ResultsLimit { get; set; }
        [OptionalMember]
        [Serialize]
        public Dictionary<string, object> CustomArgs { get; set; }
        /// <summary>
        /// Null on top-level args. On a copy made for a source it refers to the args it was cloned
        /// from, which CloneForSource uses in place of the copy.
        /// </summary>
        internal LocationSearchBaseArgs ParentArgs = null;
        internal int SearchID;

        /// <summary>
        /// A zero Timeout and an empty LocationHint are the unset values, and empty arrays mean
        /// Length checks on Countries and PoiTypes never meet null for default args.
        /// </summary>
        public LocationSearchBaseArgs()
        {
            QueryForm = LocationSearch.QueryForm.Prefix;
            SearchDepth = LocationSearch.SearchDepth.Medium;
            ResultTypes = LocationSearch.ResultType.All;
            LocationHint = LatLon.Empty;
            Timeout = TimeSpan.Zero;
            ResultsLimit = 5;
            PoiTypes = new PoiType[0];
            Countries = new Country[0];
            CustomArgs = new Dictionary<string, object>();
        }
        /// <summary>
        /// Copies arrays and the CustomArgs dictionary by reference, so the copy shares them with
        /// the other instance.
        /// </summary>
        public LocationSearchBaseArgs(LocationSearchBaseArgs other)
        {
            QueryForm = other.QueryForm;
            SearchDepth = other.SearchDepth;
            ResultTypes = other.ResultTypes;
            PoiTypes = other.PoiTypes;
            Countries = other.Countries;
            LocationHint = other.LocationHint;
            Timeout = other.Timeout;
            ResultsLimit = other.ResultsLimit;
            CustomArgs = other.CustomArgs;
            ParentArgs = other.ParentArgs;
            SearchID = other.SearchID;
        }

        internal LocationSearchBaseArgs CloneForSource(LocationSearchSource source)
        {
            var args = ParentArgs ?? this;

            // MemberwiseClone is shallow, so array properties such as Countries and PoiTypes stay
            // shared with the original.
            var clone = (LocationSearchBaseArgs)args.MemberwiseClone();

            // With no source, the clone keeps the original's CustomArgs dictionary and ParentArgs
            // value unchanged.
            if (source == null) return clone;

            clone.ParentArgs = args;
            // A fresh dictionary, so filtering custom args for one source doesn't alter the
            // original or other clones.
            clone.CustomArgs = new Dictionary<string, object>();
            if (source != null)
            {
                var prefix = source.GroupOrName;
                // Only keys prefixed with the source's GroupOrName are copied, with the prefix
                // stripped, so "ACGCfoo" reaches the "ACGC" source as "foo". This reads the
                // top-level args' CustomArgs.
                foreach (var key in args.CustomArgs.Keys)
                {
                    if (key.StartsWith(prefix, StringComparison.Ordinal))
                        clone.CustomArgs[key.Substring(prefix.Length)] = args.CustomArgs[key];
                }
            }
            return clone;
        }
    }
}
