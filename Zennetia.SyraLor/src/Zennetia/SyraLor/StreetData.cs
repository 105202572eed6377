using System;
using System.Collections.Generic;
using System.Linq;
using NativeInterop;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A street found by a geocoding search: its names, the street segments (features) it is made
    /// of, the postcodes ("fake zips") along it and the place names of those postcodes, and the
    /// separate matches (by name) collected while a search walks the data.
    /// </summary>
    public class StreetData : ISearchResult, IComparable
    {
        #region nested types

        /// <summary>
        /// Which house numbers a range holds.
        /// </summary>
        public enum NumberType
        {
            Ambiguous = 0,
            Odd = 1,
            Even = 2,
            /// <summary>
            /// Every number, odd and even.
            /// </summary>
            Straight = 3,
        }

        /// <summary>
        /// A range of house numbers along a street.
        /// </summary>
        public struct AddressRange : IEquatable<AddressRange>
        {
            public static readonly AddressRange Empty = new AddressRange(0, 0, NumberType.Ambiguous);

            public readonly int Min;
            public readonly int Max;
            public readonly NumberType Type;

            public AddressRange(int min, int max, NumberType type)
            {
                Min = Math.Min(min, max);
                Max = Math.Max(min, max);
                Type = type;
            }

            public bool Equals(AddressRange other)
            {
                return Min == other.Min && Max == other.Max && Type == other.Type;
            }

            public override bool Equals(object obj)
            {
                return obj is AddressRange && Equals((AddressRange)obj);
            }

            public override int GetHashCode()
            {
                return Min ^ (Max << 8) ^ ((int)Type << 24);
            }

            public override string ToString()
            {
                return Min + "-" + Max + " (" + Type + ")";
            }
        }

        /// <summary>
        /// A stretch of a highway between two mile markers.
        /// </summary>
        public class MileMarkerRange
        {
            public MileMarkerRange(double startMile, double endMile)
            {
                StartMile = startMile;
                EndMile = endMile;
            }

            public double StartMile { get; private set; }

            public double EndMile { get; private set; }

            public bool Overlaps(MileMarkerRange other)
            {
                return StartMile <= other.EndMile && other.StartMile <= EndMile;
            }

            /// <summary>
            /// True when the ranges meet within a tenth of a mile.
            /// </summary>
            public bool AdjacentTo(MileMarkerRange other)
            {
                return Math.Abs(EndMile - other.StartMile) <= 0.1 || Math.Abs(other.EndMile - StartMile) <= 0.1;
            }
        }

        /// <summary>
        /// Decides which street segments a search keeps.
        /// </summary>
        internal class SearchOptions
        {
            internal SearchOptions(Func<StreetData, bool> filter)
            {
                Filter = filter;
            }

            internal Func<StreetData, bool> Filter { get; private set; }
        }

        /// <summary>
        /// Extra properties a street has beyond its names.
        /// </summary>
        [Flags]
        protected internal enum StreetChangeFlags
        {
            None = 0,
            /// <summary>
            /// One of the street's names is an access way (a driveway or service road) rather
            /// than a street name.
            /// </summary>
            AddressAccessor = 1,
        }

        #endregion

        #region state

        /// <summary>
        /// The id of the data file the street comes from.
        /// </summary>
        protected internal uint file;

        /// <summary>
        /// The postcodes ("fake zip" offsets) on either side of the street's segments.
        /// </summary>
        protected internal Set<uint> zips = new Set<uint>();

        /// <summary>
        /// The feature offsets of the street's segments.
        /// </summary>
        protected internal Set<uint> offsets = new Set<uint>();

        protected internal List<Street> streets = new List<Street>();

        /// <summary>
        /// The matches of a search, by lookup key.
        /// </summary>
        protected internal Dictionary<string, StreetData> streetData = new Dictionary<string, StreetData>();

        /// <summary>
        /// Per level, the place names of the street's postcodes: secondary (regions) and primary
        /// (places).
        /// </summary>
        protected internal Set<string>[] namesOnNegativeSides;
        protected internal Set<string>[] namesOnPositiveSides;

        /// <summary>
        /// The place names (per level) of the street's main postcode.
        /// </summary>
        protected internal string[] secondaryNames;
        protected internal string[] primaryNames;

        protected internal Set<string> postcodeNames = new Set<string>();

        /// <summary>
        /// Where the street crosses the street it was found from, for cross street results.
        /// </summary>
        protected internal LatLon crossPoint = LatLon.Empty;

        /// <summary>
        /// The name parts (prefixes, types and suffixes) the street's names end with.
        /// </summary>
        protected internal Set<string> suffixes = new Set<string>();

        protected internal StreetChangeFlags expertColumns;

        /// <summary>
        /// The access type of each alias name.
        /// </summary>
        protected internal Dictionary<string, string> typeId = new Dictionary<string, string>();

        /// <summary>
        /// The match of the same street already collected, if any.
        /// </summary>
        protected internal StreetData existingMatch;

        /// <summary>
        /// Named intersections on the street: their names and the text a search matches them by.
        /// </summary>
        protected internal Dictionary<string, string> namedIntersections = new Dictionary<string, string>();

        private List<string> names = new List<string>();
        private List<string> primaryNameList = new List<string>();
        private bool sidesLoaded;

        #endregion

        public StreetData(Country country, string[] names)
        {
            Country = country;
            if (names != null)
                AddNamesCore(names, true);
        }

        internal StreetData(StreetData source, Country country)
        {
            Country = country;
            file = source.file;
            names = new List<string>(source.names);
            primaryNameList = new List<string>(source.primaryNameList);
            suffixes = new Set<string>(source.suffixes);
            typeId = new Dictionary<string, string>(source.typeId);
            expertColumns = source.expertColumns;
            NormalizedSearchNames = source.NormalizedSearchNames;
            SearchText = source.SearchText;
            CollatedName = source.CollatedName;
        }

        public Country Country { get; protected set; }

        #region names

        /// <summary>
        /// Every name of the street, primary names first.
        /// </summary>
        public string[] Names
        {
            get { return names.ToArray(); }
        }

        public string[] PrimaryNames
        {
            get { return primaryNameList.Count > 0 ? primaryNameList.ToArray() : Names; }
        }

        public string PrimaryName
        {
            get
            {
                var primary = PrimaryNames;
                return primary.Length > 0 ? primary[0] : null;
            }
        }

        public string[] StreetNames
        {
            get { return Names; }
        }

        /// <summary>
        /// The names that are not primary.
        /// </summary>
        public string[] AlternativeNames
        {
            get { return names.Where(n => !primaryNameList.Contains(n)).ToArray(); }
        }

        /// <summary>
        /// The name results show: the primary name.
        /// </summary>
        public string CollatedName { get; protected internal set; }

        /// <summary>
        /// The text a search matched the street by.
        /// </summary>
        public string SearchText { get; set; }

        internal string[] NormalizedSearchNames { get; set; }

        /// <summary>
        /// The key matches of the same street are collected under: its normalised primary name.
        /// </summary>
        internal string NameKey
        {
            get { return NormalizeStreetName(CollatedName ?? string.Empty); }
        }

        internal virtual string LookupKey
        {
            get { return NameKey; }
        }

        /// <summary>
        /// The street name in the form searches compare.
        /// </summary>
        protected virtual string NormalizeStreetName(string name)
        {
            return StringUtil.Normalize(name);
        }

        internal void AddNamesCore(string[] newNames, bool primary)
        {
            foreach (var name in newNames)
            {
                if (string.IsNullOrEmpty(name))
                    continue;
                if (primary && !primaryNameList.Contains(name))
                    primaryNameList.Add(name);
                if (!names.Contains(name))
                {
                    if (primary)
                        names.Insert(primaryNameList.IndexOf(name), name);
                    else
                        names.Add(name);
                }
            }
            UpdateCollatedName();
        }

        internal void UpdateCollatedName()
        {
            CollatedName = PrimaryName ?? CollatedName;
        }

        /// <summary>
        /// Takes the names of the street's segments: the names every segment shares are the
        /// primary names, the others alternatives.
        /// </summary>
        internal void SetNames()
        {
            if (streets.Count == 0)
                return;
            IEnumerable<string> shared = null;
            foreach (var street in streets)
            {
                var streetNames = street.Names ?? new string[0];
                shared = shared == null ? streetNames : shared.Intersect(streetNames);
                foreach (var name in streetNames)
                {
                    if (!names.Contains(name))
                        names.Add(name);
                }
            }
            if (primaryNameList.Count == 0 && shared != null)
                primaryNameList.AddRange(shared.Take(1));
            UpdateCollatedName();
        }

        /// <summary>
        /// Resolves the street's names to their searchable forms and collects their endings.
        /// </summary>
        internal virtual void ResolveNames()
        {
            SetNames();
            NormalizedSearchNames = names.Select(NormalizeStreetName).Distinct().ToArray();
            foreach (var name in names)
            {
                var words = name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1)
                    suffixes.Add(words[words.Length - 1]);
            }
        }

        /// <summary>
        /// Records an alias of the street: an access type or another name.
        /// </summary>
        internal virtual void SetAlias(string name, bool isAccessType)
        {
            if (isAccessType)
            {
                expertColumns |= StreetChangeFlags.AddressAccessor;
                return;
            }
            AddNamesCore(new[] { name }, false);
        }

        /// <summary>
        /// True when a name of the street starts with the query, both normalised.
        /// </summary>
        public bool MatchesQuery(string query)
        {
            StringUtil.NormalizeInPlace(ref query);
            foreach (var name in names)
            {
                var normalized = name;
                StringUtil.NormalizeInPlace(ref normalized);
                if (normalized.StartsWith(query, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Orders streets by their names.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = (StreetData)obj;
            return string.CompareOrdinal(CollatedName, other.CollatedName);
        }

        internal virtual void MarkExactMatch(string name, bool exact)
        {
        }

        /// <summary>
        /// The named intersection the search text names, if any.
        /// </summary>
        internal virtual string ResolveSearchText()
        {
            return null;
        }

        #endregion

        #region postcodes and sides

        /// <summary>
        /// The postal codes along the street, sorted.
        /// </summary>
        public virtual string[] Postcodes
        {
            get
            {
                LoadSides();
                var result = postcodeNames.Where(p => !string.IsNullOrEmpty(p)).ToList();
                result.Sort(StringComparer.Ordinal);
                return result.ToArray();
            }
        }

        internal Set<uint> ZipOffsets
        {
            get { return zips; }
        }

        internal virtual Set<uint> GetZipsForSearch()
        {
            return zips;
        }

        internal virtual Set<uint> GetAllZips()
        {
            return new Set<uint>(zips);
        }

        /// <summary>
        /// Adds the postcode of a street with no postcodes of its own, from its first segment.
        /// </summary>
        internal virtual void LoadFallbackZip()
        {
            if (zips.Count == 0 && streets.Count > 0)
                zips.Add(streets[0].LeftZip);
        }

        internal virtual void SetPostcode(uint zip, string postcodeName)
        {
            zips.Add(zip);
            if (!string.IsNullOrEmpty(postcodeName))
                postcodeNames.Add(postcodeName);
        }

        /// <summary>
        /// Reads the place names of the street's postcodes, once.
        /// </summary>
        internal void LoadSides()
        {
            if (sidesLoaded)
                return;
            sidesLoaded = true;
            foreach (var zip in zips.ToArray())
            {
                var info = GBMarshalHelper.ReadFakeZipCached(file, (int)zip);
                if (namesOnNegativeSides == null)
                    namesOnNegativeSides = NewSets(info.SecondaryTokens.Length);
                if (namesOnPositiveSides == null)
                    namesOnPositiveSides = NewSets(info.PrimaryTokens.Length);
                if (secondaryNames == null)
                    secondaryNames = (string[])info.SecondaryTokens.Clone();
                if (primaryNames == null)
                    primaryNames = (string[])info.PrimaryTokens.Clone();
                UpdateNames(zip, info.SecondaryTokens, ref secondaryNames, ref namesOnNegativeSides);
                UpdateNames(zip, info.PrimaryTokens, ref primaryNames, ref namesOnPositiveSides);
                if (!string.IsNullOrEmpty(info.PostalCode))
                    postcodeNames.Add(info.PostalCode);
            }
            if (namesOnNegativeSides == null)
                namesOnNegativeSides = new Set<string>[0];
            if (namesOnPositiveSides == null)
                namesOnPositiveSides = new Set<string>[0];
        }

        /// <summary>
        /// The place names of the street's postcodes on the levels above level 0 (the negative
        /// sides, side -1 first), as <see cref="LoadSides"/> reads them.
        /// </summary>
        internal string[] LeftNames
        {
            get
            {
                LoadSides();
                return Flatten(namesOnNegativeSides);
            }
        }

        /// <summary>
        /// The place names of the street's postcodes on the levels from 0 down (the positive
        /// sides, side 0 first).
        /// </summary>
        internal string[] RightNames
        {
            get
            {
                LoadSides();
                return Flatten(namesOnPositiveSides);
            }
        }

        private static string[] Flatten(Set<string>[] namesPerLevel)
        {
            var result = new List<string>();
            foreach (var level in namesPerLevel)
                result.AddRange(level);
            return result.ToArray();
        }

        private static Set<string>[] NewSets(int count)
        {
            var sets = new Set<string>[count];
            for (int i = 0; i < count; i++)
                sets[i] = new Set<string>();
            return sets;
        }

        /// <summary>
        /// Adds a postcode's names (one per level) to the names of each level.
        /// </summary>
        internal virtual void UpdateNames(uint zip, string[] zipNames, ref string[] currentNames, ref Set<string>[] namesPerLevel)
        {
            for (int i = 0; i < zipNames.Length && i < namesPerLevel.Length; i++)
            {
                namesPerLevel[i].Add(zipNames[i]);
                if (currentNames != null && i < currentNames.Length && currentNames[i] == null)
                    currentNames[i] = zipNames[i];
            }
        }

        /// <summary>
        /// Forgets the names read for the postcodes, so they are read again.
        /// </summary>
        internal void ResetSides()
        {
            sidesLoaded = false;
            namesOnNegativeSides = null;
            namesOnPositiveSides = null;
        }

        #endregion

        #region segments and matches

        /// <summary>
        /// The street segments collected, in the order they were added (read-only).
        /// </summary>
        public IList<Street> Streets
        {
            get { return streets.AsReadOnly(); }
        }

        /// <summary>
        /// The separate streets (matches) found.
        /// </summary>
        internal StreetData[] IndividualStreets
        {
            get { return streetData.Values.ToArray(); }
        }

        internal List<StreetData> MatchedStreets
        {
            get { return streetData.Values.ToList(); }
        }

        /// <summary>
        /// Reads the segment at <paramref name="offset"/> of the street's data file into the
        /// street.
        /// </summary>
        internal void LoadSegment(uint offset)
        {
            AddStreetAt(offset);
        }

        private void AddStreetAt(uint offset)
        {
            if (!offsets.Add(offset))
                return;
            var street = GBMarshalHelper.QueryStreet(new FeatureInfo { file = file, offset = offset });
            if (street == null)
                return;
            streets.Add(street);
            zips.Add(street.LeftZip);
            zips.Add(street.RightZip);
            ResetSides();
        }

        /// <summary>
        /// Makes every match part of the street itself.
        /// </summary>
        internal void IncludeAllStreets()
        {
            foreach (var match in streetData.Values)
            {
                foreach (var street in match.streets)
                {
                    if (offsets.Add(street.FeatureInfo.offset))
                        streets.Add(street);
                }
                zips.AddRange(match.zips);
            }
            ResetSides();
        }

        internal virtual StreetData Clone()
        {
            return new StreetData(this, Country);
        }

        internal virtual StreetData Copy()
        {
            return Clone();
        }

        /// <summary>
        /// The first entry of a new match.
        /// </summary>
        internal virtual StreetData CreateCrossStreetCopy(StreetData source, string key)
        {
            return source;
        }

        /// <summary>
        /// Adds another find of an already collected match to it.
        /// </summary>
        internal virtual void MergeStreet(StreetData other, uint offset, string key)
        {
            var target = streetData[key];
            foreach (var street in other.streets)
            {
                if (target.offsets.Add(street.FeatureInfo.offset))
                    target.streets.Add(street);
            }
            target.zips.AddRange(other.zips);
            target.ResetSides();
        }

        internal virtual bool SupportsCrossStreets
        {
            get { return false; }
        }

        internal StreetData ApplyOptions(uint offset)
        {
            return ApplyOptions(offset, null);
        }

        /// <summary>
        /// Takes the segment at <paramref name="offset"/> as a candidate match; when the filter
        /// keeps it, it is collected (with the earlier finds of the same street) and the match is
        /// returned, else null.
        /// </summary>
        internal virtual StreetData ApplyOptions(uint offset, SearchOptions filter)
        {
            var candidate = Copy();
            candidate.existingMatch = null;
            candidate.AddStreetAt(offset);
            candidate.SetNames();
            StreetData existing;
            if (streetData.TryGetValue(candidate.LookupKey, out existing))
                candidate.existingMatch = existing;
            if (filter != null && !filter.Filter(candidate))
                return null;

            var key = candidate.LookupKey;
            if (streetData.ContainsKey(key))
                MergeStreet(candidate, offset, key);
            else
                streetData[key] = CreateCrossStreetCopy(candidate, key);
            return streetData[key];
        }

        /// <summary>
        /// A new street made of the segments at <paramref name="segmentOffsets"/>, or null when
        /// <paramref name="filter"/> rejects it.
        /// </summary>
        internal StreetData FromOffsets(uint[] segmentOffsets, Func<StreetData, bool> filter)
        {
            var candidate = Copy();
            foreach (var offset in segmentOffsets)
                candidate.AddStreetAt(offset);
            candidate.SetNames();
            return filter == null || filter(candidate) ? candidate : null;
        }

        /// <summary>
        /// The segment offsets grouped by connected postcodes (segments in a group share
        /// postcodes with one another); null when they form one group.
        /// </summary>
        internal IEnumerable<List<uint>> GetZipGroups()
        {
            var groups = new List<KeyValuePair<Set<uint>, List<uint>>>();
            foreach (var street in streets)
            {
                var streetZips = new Set<uint> { street.LeftZip, street.RightZip };
                var members = new List<uint> { street.FeatureInfo.offset };
                for (int i = groups.Count - 1; i >= 0; i--)
                {
                    if (groups[i].Key.Intersects(streetZips))
                    {
                        streetZips.AddRange(groups[i].Key);
                        members.AddRange(groups[i].Value);
                        groups.RemoveAt(i);
                    }
                }
                groups.Add(new KeyValuePair<Set<uint>, List<uint>>(streetZips, members));
            }
            if (groups.Count <= 1)
                return null;
            return groups.Select(g => g.Value).ToList();
        }

        /// <summary>
        /// One street per group of segment offsets, keeping those <paramref name="filter"/>
        /// accepts.
        /// </summary>
        internal StreetData[] SplitGroups(IEnumerable<List<uint>> groups, Func<StreetData, bool> filter)
        {
            var result = new List<StreetData>();
            foreach (var group in groups)
            {
                var part = Copy();
                foreach (var street in streets)
                {
                    if (group.Contains(street.FeatureInfo.offset) && part.offsets.Add(street.FeatureInfo.offset))
                    {
                        part.streets.Add(street);
                        part.zips.Add(street.LeftZip);
                        part.zips.Add(street.RightZip);
                    }
                }
                if (filter == null || filter(part))
                    result.Add(part);
            }
            return result.ToArray();
        }

        /// <summary>
        /// The streets that cross this one.
        /// </summary>
        public virtual List<StreetData> GetCrossStreets()
        {
            return new List<StreetData>();
        }

        public virtual GeocodeAddress GetAddressForMileMarker(float mileMarkerNumber)
        {
            return null;
        }

        public virtual MileMarkerRange[] GetMileMarkerRanges()
        {
            return new MileMarkerRange[0];
        }

        /// <summary>
        /// The house number ranges of the street's links, one per side that has numbers.
        /// </summary>
        public AddressRange[] GetAddressRanges()
        {
            var result = new List<AddressRange>();
            foreach (var street in streets)
            {
                foreach (var link in street.Links)
                {
                    // The second number of a side is given relative to the first.
                    AddRange(result, link.LAddrRef, link.LAddrRef + link.LAddrNRef);
                    AddRange(result, link.RAddrRef, link.RAddrRef + link.RAddrNRef);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The name of the place (city) the street lies in: the first place name of its
        /// postcodes; empty when none is known.
        /// </summary>
        public string City
        {
            get
            {
                LoadSides();
                return FirstName(primaryNames);
            }
        }

        private static string FirstName(string[] names)
        {
            if (names != null)
                foreach (var name in names)
                    if (!string.IsNullOrEmpty(name))
                        return name;
            return string.Empty;
        }

        /// <summary>
        /// The addresses of <paramref name="houseNumber"/> on the street: one per link side whose
        /// house number range holds it (a side numbered odd or even only holds numbers of that
        /// parity), placed by interpolating the number between the side's first and last number
        /// along the link. Empty when no side holds the number.
        /// </summary>
        public GeocodeAddress[] GetAddressLocation(int houseNumber)
        {
            var result = new List<GeocodeAddress>();
            var found = new Set<LatLon>();
            foreach (var street in streets)
            {
                if (street.Links == null)
                    continue;
                foreach (var link in street.Links)
                {
                    AddAddressOnSide(result, found, link, houseNumber, link.LAddrRef, link.LAddrRef + link.LAddrNRef);
                    AddAddressOnSide(result, found, link, houseNumber, link.RAddrRef, link.RAddrRef + link.RAddrNRef);
                }
            }
            return result.ToArray();
        }

        private void AddAddressOnSide(List<GeocodeAddress> result, Set<LatLon> found, StreetLink link, int number, int from, int to)
        {
            if (from <= 0 && to <= 0)
                return;
            if (number < Math.Min(from, to) || number > Math.Max(from, to))
                return;
            // A side whose first and last numbers have the same parity holds only that parity.
            if (from % 2 == to % 2 && Math.Abs(number % 2) != Math.Abs(from % 2))
                return;

            var points = link.Points;
            if (points == null || points.Length == 0)
                return;
            // The first number is at the link's first point and the last at its last point; a
            // side with a single number puts it in the middle.
            double fraction = to == from ? 0.5 : (double)(number - from) / (to - from);
            var location = PointAlong(points, fraction);
            if (!found.Add(location))
                return;

            var postcodes = Postcodes;
            GeocodeAddress address = new UnknownGeocodeAddress(PrimaryName ?? CollatedName ?? string.Empty, string.Empty, City,
                FirstName(secondaryNames), postcodes.Length > 0 ? postcodes[0] : string.Empty);
            address.Number = number;
            address.Location = location;
            address.Country = Country;
            result.Add(address);
        }

        /// <summary>
        /// The point at <paramref name="fraction"/> (0 to 1) of the polyline's length in metres.
        /// </summary>
        private static LatLon PointAlong(LatLon[] points, double fraction)
        {
            if (points.Length == 1 || fraction <= 0)
                return points[0];
            if (fraction >= 1)
                return points[points.Length - 1];
            double total = 0;
            for (int i = 0; i + 1 < points.Length; i++)
                total += points[i].DistanceTo(points[i + 1], DistanceUnit.METERS);
            double wanted = total * fraction;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                double segment = points[i].DistanceTo(points[i + 1], DistanceUnit.METERS);
                if (wanted <= segment && segment > 0)
                    return MathUtil.Interpolate(points[i], points[i + 1], wanted / segment);
                wanted -= segment;
            }
            return points[points.Length - 1];
        }

        private static void AddRange(List<AddressRange> ranges, int from, int to)
        {
            if (from <= 0 && to <= 0)
                return;
            NumberType type;
            if (from % 2 != to % 2)
                type = NumberType.Ambiguous;
            else
                type = from % 2 == 1 ? NumberType.Odd : NumberType.Even;
            var range = new AddressRange(from, to, type);
            if (!ranges.Contains(range))
                ranges.Add(range);
        }

        /// <summary>
        /// The point for a house number on the segment <paramref name="feature"/>, with the
        /// number as the data writes it.
        /// </summary>
        internal virtual LatLonSpan GetPointAlongLink(FeatureInfo feature, int streetNumberInt, string streetNumberText, out string normalizedStreetNumber)
        {
            int pointIndex;
            return GBMarshalHelper.GetPointAlongLinkFromNumber(feature, streetNumberInt, streetNumberText, out normalizedStreetNumber, out pointIndex);
        }

        /// <summary>
        /// The street's first link, for results without a house number.
        /// </summary>
        internal StreetLink FirstLink()
        {
            foreach (var street in streets)
                if (street.Links != null && street.Links.Length > 0)
                    return street.Links[0];
            return null;
        }

        public override string ToString()
        {
            var place = secondaryNames != null && secondaryNames.Length > 0 ? secondaryNames[0] : null;
            return string.IsNullOrEmpty(place) ? (CollatedName ?? string.Empty) : CollatedName + ", " + place;
        }

        #endregion

        /// <summary>
        /// Forgets the names read for the postcodes and reads them again.
        /// </summary>
        internal void ReloadSides() { ResetSides(); LoadSides(); }
    }
}
