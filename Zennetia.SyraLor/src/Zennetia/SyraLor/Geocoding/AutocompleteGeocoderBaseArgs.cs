namespace Zennetia.SyraLor.Geocoding
{
    using System;
    using Internal;

    /// <summary>
    /// A generic structure which specifies all the common paramaters
    /// for a two-part geocoding search
    /// </summary>
    public abstract class AutocompleteGeocoderBaseArgs : ISearchArgs
    {
        #region Fields (4)
        internal const int DefaultResultsLimit = 5;
        internal const int DefaultOffset = 0;
        internal const AutocompleteGeocoder.SearchDepth DefaultSearchDepth = AutocompleteGeocoder.SearchDepth.Medium;
        internal const AutocompleteGeocoder.AllowedMatches DefaultAllowedMatches = AutocompleteGeocoder.AllowedMatches.Permissive;

        #endregion Fields

        internal static readonly Version LegacyVersion = new Version(4, 4);
        internal static readonly Version CurrentVersion = new Version(4, 84);

        private AutocompleteGeocoder.ExcludedResults _excludedResultTypes;
        private AutocompleteGeocoder.SearchDepth _searchDepth;
        private AutocompleteGeocoder.AllowedMatches _allowedMatches;
        private Country[] _countries;
        private BoundingBox _countriesZone;
        private LatLon _locationHint;
        private TimeSpan _timeout;
        private Action<AutocompleteGeocoderPartialResult> _incrementalResultsCallback;
        private AutocompleteGeocoderResultsHint _resultsHint;
        private int _resultsLimit;

        #region Properties (4)
        /// <summary>
        /// What type of results to exclude from the search (<see cref="AutocompleteGeocoder.ExcludedResults"/>).
        /// </summary>
        [OptionalMember]
        [Serialize]
        public AutocompleteGeocoder.ExcludedResults ExcludedResultTypes { get { return _excludedResultTypes; } set { _excludedResultTypes = value; } }

        /// <summary>
        /// Determines the correctness of the returned results. Should be increased to return more accurate results for homonyms.
        /// Does not slow the search down if there are no matches that need to be sorted out.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public AutocompleteGeocoder.SearchDepth SearchDepth { get { return _searchDepth; } set { _searchDepth = value; } }

        /// <summary>
        /// What level of match is required for results to be returned.
        /// </summary>
        [Serialize]
        [OptionalMember]
        public AutocompleteGeocoder.AllowedMatches AllowedMatches { get { return _allowedMatches; } set { _allowedMatches = value; } }

        /// <summary>
        /// The countries to use for the geocode if searching internationally. If left empty the default search area will be used.
        /// Will be ignored if <see cref="CountriesZone"/> has been set.
        /// </summary>
        [Serialize(StartAtVersion = "4.5.0.0")]
        [OptionalMember]
        public Country[] Countries { get { return _countries; } set { _countries = value; } }

        /// <summary>
        /// Only countries that intersect with this area will be searched.
        /// </summary>
        [Serialize]
        [OptionalMember]
        public BoundingBox CountriesZone { get { return _countriesZone; } set { _countriesZone = value; } }

        /// <summary>
        /// The first country in the array. This is unknown if the <see cref="Countries"/> array is empty.
        /// </summary>
        /// <value>The country.</value>
        /// <remarks>
        /// Setting this value will clear the <see cref="Countries"/> array, and set the first element to the given value.
        /// </remarks>
        [OptionalMember]
        [Serialize]
        public Country Country
        {
            get { return (Countries == null || Countries.Length == 0) ? Country.Unknown : Countries[0]; }
            set
            {
                if (Countries != null && Countries.Length > 1)
                    return;

                Countries = value == Country.Unknown ? new Country[0] : new[] { value };
            }
        }

        /// <summary>
        /// A coord indicating where the address is probably located.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public LatLon LocationHint { get { return _locationHint; } set { _locationHint = value; } }
        /// <summary>
        /// How long the search can take. A special TimeSpan.Zero will
        /// indicate the default timeout will be used.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public TimeSpan Timeout { get { return _timeout; } set { _timeout = value; } }

        /// <summary>
        /// Will be called with partial results, unless the search completes before the first partial results.
        /// </summary>
        /// <remarks>
        /// The callback will be called on a separate thread.
        /// </remarks>
        [Obsolete]
        public Action<AutocompleteGeocoderPartialResult> IncrementalResultsCallback { get { return _incrementalResultsCallback; } set { _incrementalResultsCallback = value; } }

        /// <summary>
        /// Determines whether any results or results with neighborhoods should be returned.
        /// </summary>
        [Obsolete]
        public AutocompleteGeocoderResultsHint ResultsHint { get { return _resultsHint; } set { _resultsHint = value; } }

        /// <summary>
        /// The amount of results to return from the search.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public int ResultsLimit { get { return _resultsLimit; } set { _resultsLimit = value; } }


        #endregion Properties

        internal AutocompleteGeocoderBaseArgs ShallowCopy()
        {
            return (AutocompleteGeocoderBaseArgs) MemberwiseClone();
        }
    }
}
