/*
 * Holds the data that autocomplete geocoding returns: a result with a suggestion array and a
 * SearchResult status, a hint that adds the query text, a partial result keyed by integer, and the
 * suggestion type itself. Members marked Serialize are written as JSON, and StartAtVersion with
 * OptionalMember marks which members each version carries. Several suggestion properties are
 * derived rather than stored: Location falls back to the bounding box center, AddressConvention
 * maps to and from format flags, and the formatted address strings are built from Address. Address
 * turns ResultType, Name, regions and mile marker distance into a StructuredAddressData, which
 * ToString formats and GetHashCode hashes.
 */
using System;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Normalization;

namespace Zennetia.SyraLor.Geocoding
{
    public class AutocompleteGeocoderPartialResult
    {
        public Dictionary<int, AutocompleteGeocoderSuggestion> Suggestions { get; set; }

        public string Query { get; set; }
    }

    [JSONSerializable]
    public class AutocompleteGeocoderResult
    {
        [Serialize]
        public AutocompleteGeocoderSuggestion[] Suggestions { get; set; }

        [Serialize]
        public SearchResult Status { get; set; }
    }

    [JSONSerializable]
    public class AutocompleteGeocoderResultsHint
    {
        public AutocompleteGeocoderResultsHint(AutocompleteGeocoderResult result, string query)
        {
            // The suggestion array reference is shared with the result, so later changes to its
            // elements show in both.
            Suggestions = result.Suggestions;
            Status = result.Status;
            Query = query;
        }

        public AutocompleteGeocoderResultsHint(AutocompleteGeocoderSuggestion[] partialSuggestions, string query)
        {
            Suggestions = partialSuggestions;
            // A hint built from partial suggestions always reports TooManyResults, whatever the
            // array holds.
            Status = SearchResult.TooManyResults;
            Query = query;
        }

        [Serialize]
        public AutocompleteGeocoderSuggestion[] Suggestions { get; set; }

        [Serialize]
        public SearchResult Status { get; set; }

        [Serialize]
        public string Query { get; set; }
    }

    [JSONSerializable]
    public class AutocompleteGeocoderSuggestion : ISearchSuggestion
    {
        public const int InvalidStreetNumber = -1;
        internal const int UnknownRegionSize = -1;
        internal const int SearchDoesNotSupportRegionSizes = -2;

        private LatLon _location;
        private AddressUnit[] _units = new AddressUnit[0];
        /// <summary>
        /// -1 is the sentinel that IsMileMarker reads as not a mile marker.
        /// </summary>
        private float _mileMarkerDistance = -1;
        /// <summary>
        /// Starts invalid so that StreetNumberFull is not filled until a real number is set.
        /// </summary>
        private int _streetNumber = InvalidStreetNumber;

        public AutocompleteGeocoderSuggestion()
        {
            // StreetNumberFull is cleared before StreetNumber is set; since the number set is
            // InvalidStreetNumber, the setter leaves StreetNumberFull null.
            StreetNumberFull = null;
            StreetNumber = InvalidStreetNumber;
            // Leaves the backing field null, but the Units getter turns that into an empty array.
            Units = null;            
            RegionSize = UnknownRegionSize;
        }

        internal AutocompleteGeocoderSuggestion Clone()
        {
            // MemberwiseClone copies every field shallowly, so arrays and reference members start
            // out shared between the clone and the original.
            var clone = (AutocompleteGeocoderSuggestion) MemberwiseClone();
            Regions = Regions != null ? (string[]) Regions.Clone() : null;
            Subregions = Subregions != null ? (string[]) Subregions.Clone() : null;
            return clone;
        }

        [OptionalMember, Serialize]
        public bool IsRegion
        {
            get { return ResultType == AutocompleteGeocoder.ResultType.Region; }
            // The setter only writes ResultType while it is still None, so a type already set is
            // never overwritten; true maps to Region and false to Street.
            set
            {
                if (ResultType == AutocompleteGeocoder.ResultType.None)
                {
                    ResultType = value ? AutocompleteGeocoder.ResultType.Region : AutocompleteGeocoder.ResultType.Street;
                }
            }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.5")]
        public AutocompleteGeocoder.ResultType ResultType { get; set; }

        [Serialize(StartAtVersion = "4.2"), OptionalMember]
        public bool IsCity { get; set; }

        [OptionalMember, Serialize(StartAtVersion = "4.2")]
        public bool IsSuburb { get; set; }

        public bool IsMileMarker
        {
            // Any distance other than exactly -1, including 0, counts as a mile marker.
            get { return !(MileMarkerDistance == -1f); }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.4")]
        public float MileMarkerDistance
        {
            get { return _mileMarkerDistance; }
            set { _mileMarkerDistance = value; }
        }

        [Serialize(StartAtVersion = "4.4"), OptionalMember]
        public double Confidence { get; set; }

        [Serialize(StartAtVersion = "4.2"), OptionalMember]
        public int RegionLevel { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public int StreetNumber
        {
            get { return _streetNumber; }
            // StreetNumberFull is only filled when it is still null, so setting 42 with no full
            // number gives "42", while an existing "42A" is kept.
            set
            {
                _streetNumber = value;
                if (value != InvalidStreetNumber
                    && StreetNumberFull == null)
                    StreetNumberFull = value.ToString();
            }
        }

        [Serialize(StartAtVersion = "4.30"), OptionalMember]
        public string StreetNumberFull { get; set; }

        [Serialize(StartAtVersion = "4.30"), OptionalMember]
        public AddressUnit[] Units
        {
            // Callers never see null: a null field yields a new empty array on each read.
            get { return _units ?? new AddressUnit[0]; }
            set { _units = value; }
        }

        [Serialize, OptionalMember]
        public bool IsStreetNameOnly
        {
            // Always reads false; setting true throws ArgumentException, while setting false is
            // accepted and ignored.
            get { return false; }
            set
            {
                if (value)
                    throw new ArgumentException("IsStreetNameOnly must always be false");
            }
        }

        [Serialize, OptionalMember]
        public string Suffix { get; set; }

        [Serialize(StartAtVersion = "4.2"), OptionalMember]
        public string[] Regions { get; set; }

        [Serialize(StartAtVersion = "4.3"), OptionalMember]
        public string[] Subregions { get; set; }

        [Serialize(StartAtVersion = "4.5"), OptionalMember]
        public string PostCode { get; set; }

        [Serialize]
        public Country Country { get; set; }

        [Serialize]
        public AddressConvention AddressConvention
        {
            get
            {
                // StreetNumFirst is tested first, so flags holding both bits report
                // StreetNumFirst.
                return
                    (AddressFormatFlags & AddressFormatFlags.StreetNumFirst) > 0
                    ? AddressConvention.StreetNumFirst
                    : (AddressFormatFlags & AddressFormatFlags.StreetNumLast) > 0
                    ? AddressConvention.StreetNumLast
                    : AddressConvention.Unknown;
            }
            set
            {
                // The setter replaces the whole flags value with a single flag, so any other bits
                // in AddressFormatFlags are lost.
                AddressFormatFlags =
                    value == AddressConvention.StreetNumLast ? AddressFormatFlags.StreetNumLast
                    : value == AddressConvention.StreetNumFirst ? AddressFormatFlags.StreetNumFirst
                    : AddressFormatFlags.Unknown;
            }
        }

        [Serialize]
        public LatLon Location
        {
            get
            {
                // With no location set and a bounding box present, the box center is returned, and
                // that center is also what gets serialized.
                if (_location == LatLon.Empty && BoundingBox != null)
                    return BoundingBox.Center;
                return _location;
            }
            set { _location = value; }
        }

        [Serialize(StartAtVersion = "4.9.0.0"), OptionalMember]
        public LatLon Intersection { get; set; }

        [Serialize]
        public BoundingBox BoundingBox { get; set; }

        [Serialize(StartAtVersion = "4.11.0.0"), OptionalMember]
        public string FormattedAddress
        {
            // Rebuilt from Address on each read; the empty setter discards incoming values so
            // deserialization cannot change the suggestion through it.
            get { return AddressFormatter.Default.GetLongLineForm(Address, string.Empty); }
            set { }
        }

        [Serialize(StartAtVersion = "4.11.0.0"), OptionalMember]
        public string FormattedAddressWithCountry
        {
            get { return AddressFormatter.Default.GetLongLineFormWithCountry(Address, string.Empty); }
            set { }
        }

        private enum Grade
        {
            Ungraded = 0,
            First = 1,
            Second = 2,
            Third = 3,
            Fourth = 4,
        }

        internal string SearchedName { get; set; }

        internal CachedStreetData StreetData { get; set; }

        internal PlaceInfo RegionSuggestion { get; set; }

        internal List<MatchScore> PrimaryQueryMatchErrors { get; set; }

        internal RouteState RegionMatches { get; set; }

        internal AutocompleteQuery.PostcodeQuery QueryPostCodeData { get; set; }

        internal Step PostCodeMatchType { get; set; }

        internal int SearchCost { get; set; }

        internal AddressFormatFlags AddressFormatFlags { get; set; }

        internal int RegionSize { get; set; }

        internal void UpdateStreetName()
        {
            // Does nothing without StreetData, so Name and SearchedName keep their previous
            // values.
            if (StreetData != null)
            {
                var name = StreetData.CollatedName;
                var searchText = StreetData.SearchText;
                if (StreetData.CrossStreetName != null)
                {
                    // A cross street is put first and joined with " & ", so cross street "Oak St"
                    // and collated name "Main St" give "Oak St & Main St"; SearchedName is built
                    // the same way from the cross street route's search text.
                    name = StreetData.CrossStreetName + " & " + name;
                    searchText =
                        StreetData.CrossStreet.Route.SearchText + " & " + searchText;
                }

                Name = name;
                SearchedName = searchText;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as AutocompleteGeocoderSuggestion;

            if (other == null)
                return false;

            // Bounding boxes must both be null or equal; Location is only compared when both
            // suggestions have StreetData with a cross street, so two plain streets with the same
            // box, name and regions are equal even at different points.
            return
                (BoundingBox == null && other.BoundingBox == null
                    || BoundingBox != null && BoundingBox.Equals(other.BoundingBox))
                && ((StreetData == null || StreetData.CrossStreet == null
                     || other.StreetData == null || other.StreetData.CrossStreet == null)
                    || Location.Equals(other.Location))
                && StreetNumberFull == other.StreetNumberFull
                && MileMarkerDistance == other.MileMarkerDistance
                && Name.Equals(other.Name)
                && ArrayUtils.Equals(Subregions, other.Subregions)
                && ArrayUtils.Equals(Regions, other.Regions)
                && ArrayUtils.Equals(Units, other.Units)
                && Country == other.Country;
        }

        public override int GetHashCode()
        {
            // The hash adds the formatted long-line text to the box hash. The location is left
            // out because Equals may skip the location comparison.
            return ToString().GetHashCode()
                + (BoundingBox == null ? 0 : BoundingBox.GetHashCode());
        }

        public IAddressData Address
        {
            get
            {
                var subregions = Subregions;
                var regions = Regions;
                // A region result puts its own Name into the address: with RegionLevel below zero
                // it replaces the subregions with just Name, otherwise it is prepended to the
                // regions.
                if (ResultType == AutocompleteGeocoder.ResultType.Region)
                {
                    if (RegionLevel < 0)
                    {
                        subregions = new[] {Name};
                    }
                    else
                    {
                        regions = ArrayUtils.Concat(new[] {Name}, regions);
                    }
                }

                // Only Street and MileMarker results carry a street name; other types get an empty
                // array.
                string[] streetNames = new string[0];
                if (ResultType == AutocompleteGeocoder.ResultType.Street)
                {
                    streetNames = new[] {Name};
                }
                else if (ResultType == AutocompleteGeocoder.ResultType.MileMarker)
                {
                    // The distance is formatted with at most two decimals, so 12.345 with name
                    // "I-5" gives "(MileMarker:12.35) I-5".
                    streetNames = new[] {string.Format("(MileMarker:{0:0.##}) ", MileMarkerDistance) + Name};
                }
                // City takes the first region only when RegionLevel is at most zero and the result
                // is not a mile marker; a region result with RegionLevel 0 and Name "Springfield"
                // thus gets City "Springfield", while other cases get an empty string.
                return new StructuredAddressData
                {
                    Units = Units,
                    StreetNumber = StreetNumberFull,
                    StreetNames = streetNames,
                    Subregions = subregions,
                    Regions = regions,
                    City = RegionLevel <= 0 && regions != null && regions.Length > 0 && ResultType != AutocompleteGeocoder.ResultType.MileMarker ? regions[0] : string.Empty,
                    PostCode = PostCode,
                    IsPostCodeOnly = ResultType == AutocompleteGeocoder.ResultType.PostCode,
                    Country = Country,
                    Location = Location
                };
            }
        }

        public override string ToString()
        {
            // The same long-line text with country is what GetHashCode hashes, so fields that feed
            // Address also change the hash.
            return AddressFormatter.Default.GetLongLineFormWithCountry(Address,string.Empty);
        }
    }
}
