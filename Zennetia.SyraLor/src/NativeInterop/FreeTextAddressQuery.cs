using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.Repositories;
using System.Text.RegularExpressions;

namespace NativeInterop
{
    internal class FreeTextAddressQuery : AutocompleteQuery
    {
        private string originalQueryString;
        private string primaryQueryOriginal;
        private string queryRegions;
        private AutocompleteQuery.QueryCandidate primaryQuery;
        private AutocompleteQuery.PostcodeQuery primaryQueryPostcode;

        private static readonly Regex lastRegionRegex = new Regex(@",\s*(?<lastRegion>\S[^,]*)$", RegexOptions.Compiled);
        private static readonly Regex queryStringTrimmer = new Regex(@"^(?<querystart>[^,]*?)(?<regions>,.*)?$", RegexOptions.Compiled);

        public FreeTextAddressQuery(string queryString, AutocompleteGeocoder.ExcludedResults excludeResultTypes)
        {
            ExcludedResultSet = excludeResultTypes;
            // Only leading spaces and commas are stripped here, and case is left as typed. This
            // runs before the mile marker is extracted, so the marker text stays in OriginalQueryText.
            originalQueryString = queryString.TrimStart(new char[] { ' ', ',' });
            // ExtractMileMarker may set MileMarker through the ref parameter, and queryString
            // then holds the text it returns.
            queryString = MileMarkerLookup.ExtractMileMarker(queryString, ref MileMarker);
            if (HasMileMarker)
            {
                // A query with a mile marker gets its primary query right away. Resolve then
                // skips all part detection, and the PrimaryQuery getter no longer needs address
                // flags.
                PrimaryQuery = new QueryCandidate() { Value = queryString, Index = 0 };
            }
        }

        internal FreeTextAddressQuery(string queryString, AutocompleteGeocoder.ExcludedResults excludeResultTypes, AddressFormatFlags flags)
            : this(queryString, excludeResultTypes)
        {
            // Flags must be set before SetupQueryParts. It reads PrimaryQuery, which throws while
            // the flags are None and there is no mile marker.
            AddressFormatFlags = flags;

            // We're going to try and find as much as possible, so use the completest possible normalization profile available.
            SetupQueryParts(NormalizationProfile.GetDefaultNormalizationProfile());
        }

        public FreeTextAddressQuery(FreeTextAddressQuery copySource)
            : base(copySource)
        {
            // Field values are copied one by one, so references held in these fields are shared
            // with copySource.
            originalQueryString = copySource.originalQueryString;
            primaryQueryOriginal = copySource.primaryQueryOriginal;
            queryRegions = copySource.queryRegions;
            primaryQuery = copySource.primaryQuery;
            primaryQueryPostcode = copySource.primaryQueryPostcode;
        }

        /// <summary>
        /// Create a copy of this GeocoderQueryString (A way to get a "generic" copy, copy() in MooTools parlance)
        /// </summary>
        public override AutocompleteQuery Duplicate()
        {
            return new FreeTextAddressQuery(this);
        }

        // Reconstitute the query string as entered by the user
        public override string ToString()
        {
            return OriginalQueryText;
        }

        /// <summary>
        /// Sets the repository, and only does the rest when there is no mile marker. The flags
        /// are assigned before SetupQueryParts because that method reads PrimaryQuery.
        /// DetectQueryComponents must run last because it uses Country, CurrentPostcoder and
        /// RegionQueries.
        /// </summary>
        public override void Resolve(LocalRepository repository, Country country, uint? postcoderId, NormalizationProfile normalizationProfile)
        {
            CurrentRepository = repository;
            if (!HasMileMarker)
            {
                AddressFormatFlags = normalizationProfile.AddressFormatFlags;
                Country = country;
                CreatePostcoder(postcoderId, country);
                SetupQueryParts(normalizationProfile);
                DetectQueryComponents();
            }
        }

        #region Properties

        /// <summary>
        /// The primary query: the part of the query before the first comma.
        /// </summary>
        public override AutocompleteQuery.QueryCandidate PrimaryQuery
        {
            get
            {
                // A query with a mile marker is exempt, because its primary query was set in the
                // constructor.
                if (!HasMileMarker && AddressFormatFlags == AddressFormatFlags.Unknown)
                {
                    throw new InvalidOperationException("Cannot request PrimaryQuery before search country is set.");
                }
                return primaryQuery;
            }
            protected set
            {
                primaryQuery = value;
            }
        }

        /// <summary>
        /// The original unnormalized query string supplied by the user prior to normalization.
        /// </summary>
        public string OriginalQueryText
        {
            get { return originalQueryString; }
        }

        /// <summary>
        /// The postcode (or similar) part of the PrimaryQuery
        /// </summary>
        public override AutocompleteQuery.PostcodeQuery PrimaryQueryPostcode
        {
            get
            {
                // Unlike PrimaryQuery, a mile marker gives no exemption here. It stays null
                // until DetectQueryComponents sets it.
                if (AddressFormatFlags == AddressFormatFlags.Unknown)
                {
                    throw new InvalidOperationException("Cannot request PrimaryQueryPostCode before search country is set.");
                }
                return primaryQueryPostcode;
            }
            protected set
            {
                primaryQueryPostcode = value;
            }
        }

        #endregion

        #region Overrides of GeocoderQueryString

        internal static string GetLastRegion(string queryStringToExtractLastRegionFrom)
        {
            // Takes the text after the last comma, skipping spaces, up to the end. For "12 main
            // st, springfield, il" this gives "il". Text with no comma gives an empty string,
            // because the group of a failed match is empty.
            return lastRegionRegex.Match(queryStringToExtractLastRegionFrom).Groups["lastRegion"].Value;
        }

        public override bool IsComplete
        {
            get
            {
                // A query counts as complete unless a street number candidate starts at position 0
                // of the normalized query.
                return !PossibleStreetNumbers.Exists(delegate(AutocompleteQuery.StreetNumberCandidate p) { return p.Start == 0; });
            }
        }

        internal override RouteSearcher.FlagSet Strategy
        {
            get
            {
                return RouteSearcher.FlagSet.Standard;
            }
        }

        public override string QueryText
        {
            get
            {
                return GetLastRegion(OriginalQueryText);
            }
        }

        public override int Priority
        {
            // Longer typed text gives a higher priority. Surrounding spaces do not count.
            get { return OriginalQueryText.Trim().Length; }
        }

        #endregion

        /// <summary>
        /// Calculate and set all of the query components.
        /// </summary>
        /// <param name="normalizationProfile">The normalization profile to use when setting up the components</param>
        void SetupQueryParts(NormalizationProfile normalizationProfile)
        {
            AddressUnitDetector unitDetector = normalizationProfile.AddressUnitDetector;
            string normalizedQuery = AutocompleteGeocoder.NormalizeQueryString(OriginalQueryText, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieWithQueryTreeSafeIndexing);

            // Everything after the first comma is assumed to be a region.
            RegionQueries = NormalizeAndTrim(normalizedQuery, AutocompleteGeocoder.NormalizationLevel.Trim);
            // The list starts as a copy of the region candidates, and the primary query is
            // inserted at index 0 below.
            PossiblePostcodes = new List<AutocompleteQuery.QueryCandidate>(RegionQueries);
            // This is a prefix query only when the typed text had no comma section at all and no
            // non-empty region was found.
            IsPrefix = queryRegions == string.Empty && RegionQueries.Count == 0;
            PrimaryQuery = new QueryCandidate() { Value = AutocompleteGeocoder.NormalizeQueryString(primaryQueryOriginal, AutocompleteGeocoder.NormalizationLevel.Trim), Index = 0 };
            PossiblePostcodes.Insert(0, PrimaryQuery);
            // AddressMatcher is given this instance after PrimaryQuery and RegionQueries are set.
            // Its FullQuery is read below for exclusions and cross streets.
            QueryGraph = new AddressMatcher(this);
            PossibleUnits = new List<AddressUnitDetector.UnitMatch>();
            PossibleStreetNumbers = new List<AutocompleteQuery.StreetNumberCandidate>();
            // The whole normalized query is always the first primary query candidate. Each street
            // number or unit adds a candidate holding the text that follows it.
            List<string> pseudoStreetNumbers = new List<string>() { normalizedQuery };
            // Units and street numbers are only detected when street results are not excluded.
            // Otherwise both lists stay empty.
            if ((ExcludedResultSet & AutocompleteGeocoder.ExcludedResults.Streets) == 0)
            {
                if (unitDetector != null)
                {
                    PossibleUnits = unitDetector.GetPoBoxDescriptors(normalizedQuery);
                }

                PossibleStreetNumbers = ParseStreetNumbers(normalizedQuery);
                // For "12 main st", a number at Start 0 with Length 2 leaves "main st" after
                // leading commas and spaces are trimmed.
                pseudoStreetNumbers.AddRange(PossibleStreetNumbers.ConvertAll<string>(delegate(AutocompleteQuery.StreetNumberCandidate p) { return normalizedQuery.Substring(p.Start + p.Length).TrimStart(new char[] { ',', ' ' }); }));
                pseudoStreetNumbers.AddRange(PossibleUnits.ConvertAll<string>(delegate(AddressUnitDetector.UnitMatch du) { return normalizedQuery.Substring(du.Start + du.Length).TrimStart(new char[] { ',', ' ' }); }));
            }

            // A number or unit at the very end leaves an empty remainder, which would make an
            // empty candidate.
            pseudoStreetNumbers.RemoveAll(delegate(string u) { return string.IsNullOrEmpty(u); });
            // Each remainder is a suffix of normalizedQuery, so length minus suffix length is
            // where it starts. For a 10-character query, "main st" starts at 3. The full query
            // starts at 0.
            PossiblePrimaryQueries = pseudoStreetNumbers.ConvertAll<AutocompleteQuery.QueryCandidate>(delegate(string psn) { return new QueryCandidate() { Value = FindPrimaryQueryString(psn), Index = normalizedQuery.Length - psn.Length }; });

            ExclusionRegexMatches = FindExcludedRegionMatches(QueryGraph.FullQuery, normalizationProfile.ExclusionRegexes);
            if ((ExcludedResultSet & AutocompleteGeocoder.ExcludedResults.CrossStreets) == 0)
            {
                CrossStreets = MatchRegexSpans(QueryGraph.FullQuery, normalizationProfile.CrossStreetRegex);
            }
            else
            {
                CrossStreets = new List<AutocompleteQuery.CrossStreetMatch>();
            }
        }

        /// <summary>
        /// Find the query before the first comma if any
        /// </summary>
        /// <returns>The part of the query before the first comma</returns>
        private string FindPrimaryQueryString(string fullQuery)
        {
            // Text with no comma is returned unchanged.
            int firstCommaIndex = fullQuery.IndexOf(',');
            if (firstCommaIndex < 0)
            {
                return (fullQuery);
            }
            return fullQuery.Substring(0, firstCommaIndex);
        }

        private List<AutocompleteQuery.QueryCandidate> NormalizeAndTrim(string fullQuery, AutocompleteGeocoder.NormalizationLevel normalizationLevel)
        {
            // querystart is lazy and stops at the first comma. regions keeps that comma and
            // everything after it, or is empty when there is no comma.
            Match m = queryStringTrimmer.Match(fullQuery);
            primaryQueryOriginal = m.Groups["querystart"].Value;
            queryRegions = m.Groups["regions"].Value;
            // queryRegions starts with a comma, so the first split element is always empty and is
            // dropped by the empty check below.
            string[] searchQueryParts = queryRegions.Split(',');

            List<AutocompleteQuery.QueryCandidate> regions = new List<AutocompleteQuery.QueryCandidate>();
            // The +2 assumes each comma is followed by exactly one space. For "main st,
            // springfield, il" the regions group starts at 7, so "springfield" gets 9 and "il"
            // gets 9+11+2=22. Other spacing makes these indexes drift from the real positions.
            int currentIndex = m.Groups["regions"].Index + 2;
            //search parts - 2 is the number of characters lost by splitting on ','
            for (int i = 0; i < searchQueryParts.Length; i++)
            {
                string normalizedRegion = AutocompleteGeocoder.NormalizeQueryString(searchQueryParts[i], normalizationLevel);
                if (!string.IsNullOrEmpty(normalizedRegion))
                {
                    regions.Add(new QueryCandidate() { Value = normalizedRegion, Index = currentIndex });
                    currentIndex += normalizedRegion.Length + 2;
                }
            }

            return regions;
        }

        private List<AutocompleteQuery.ExclusionMatch> FindExcludedRegionMatches(string query, List<NormalizationProfile.ExclusionPattern> exclusionRegexes)
        {
            List<AutocompleteQuery.ExclusionMatch> excludedQueries = new List<AutocompleteQuery.ExclusionMatch>();
            foreach (NormalizationProfile.ExclusionPattern exclusionRegex in exclusionRegexes)
            {
                // Every match of every pattern is recorded, so overlapping spans from different
                // patterns can all appear.
                MatchCollection ms = exclusionRegex.regex.Matches(query);
                foreach (Match m in ms)
                {
                    excludedQueries.Add(new ExclusionMatch() { Start = m.Index, Length = m.Length, Profile = exclusionRegex });
                }
            }
            return excludedQueries;
        }

        #region Functions for primaryQueryCanBeZipOrLocality

        /// <summary>
        /// Determine whether the primary query can be read as a postcode.
        /// </summary>
        void DetectQueryComponents()
        {
            // This is true only when there is exactly one region and the lower-case country name
            // starts with it, as in a typed country name or its beginning. The check is ordinal.
            bool primaryQueryCanBeCountryPostCodeOrLocality =
                RegionQueries.Count == 1 && CountryToString.GetLowerCaseName(Country).StartsWith(RegionQueries[0].Value.ToLower(), StringComparison.Ordinal);
            // Regions that do not just name the country mean the primary query is not treated as a
            // postcode.
            bool hasNonCountryRegions = RegionQueries.Count > 0 && !primaryQueryCanBeCountryPostCodeOrLocality;
            if (!hasNonCountryRegions)
            {
                primaryQueryPostcode = new PostcodeQuery(PrimaryQuery.Value, PrimaryQuery.Value, CurrentPostcoder, Country);
                // The postcode reading is kept only when Remainder is non-empty. In every other
                // case primaryQueryPostcode ends up null.
                if (!string.IsNullOrEmpty(primaryQueryPostcode.Remainder))
                {
                    return;
                }
            }
            primaryQueryPostcode = null;
        }

        #endregion
    }
}
