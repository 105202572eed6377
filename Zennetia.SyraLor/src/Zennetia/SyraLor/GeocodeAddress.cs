/*
 * Holds one geocoding result as an abstract base: an array of named text fields plus house
 * numbers, confidence, country, position and match kind. Subclasses supply the field names through
 * GetFields, and the string indexers turn a name into a slot of m_values through GetOrdinal, so a
 * subclass must fill the array in the same order as its names. Street, City, Region, Subregions
 * and PostalCode feed GetStructuredAddress, which backs FormattedAddress, ToString and
 * ToGeocodeResult. When no single house number is set, AddressRanges loads street segments from
 * StreetOffsets on first read, merges neighbouring ranges and caches the sorted result.
 * CollationKey builds a text key whose parts depend on MatchType.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    [Zennetia.SyraLor.Internal.Unobfuscated]
    [Zennetia.SyraLor.Internal.JSONSerializable]
    public abstract class GeocodeAddress
    {
        internal int ResultIndex;

        [Zennetia.SyraLor.Internal.Serialize]
        protected string[] m_values;

        [Zennetia.SyraLor.Internal.OptionalMember]
        internal Zennetia.SyraLor.Internal.CountryFileStructure FileType;

        [Zennetia.SyraLor.Internal.Serialize]
        public int Number;

        [Zennetia.SyraLor.Internal.Serialize]
        public int MinNumber;

        [Zennetia.SyraLor.Internal.Serialize]
        public int MaxNumber;

        [Zennetia.SyraLor.Internal.Serialize]
        public float Confidence;

        [Zennetia.SyraLor.Internal.Serialize]
        public Zennetia.SyraLor.Country Country;

        [Zennetia.SyraLor.Internal.Serialize]
        public Zennetia.SyraLor.LatLon Location;

        [Zennetia.SyraLor.Internal.OptionalMember]
        [Zennetia.SyraLor.Internal.Serialize]
        public Zennetia.SyraLor.LatLon Intersection;

        [Zennetia.SyraLor.Internal.Serialize]
        public bool HasBoundingBox;

        [Zennetia.SyraLor.Internal.Serialize]
        public Zennetia.SyraLor.BoundingBox BoundingBox;

        [Zennetia.SyraLor.Internal.Serialize]
        public Zennetia.SyraLor.GeoCodeMatch MatchType;

        internal Zennetia.SyraLor.Internal.Confidence ConfidenceData;

        /// <summary>
        /// Null unless a subclass or AddStreetOffsets path creates it; AddressRanges reads segments
        /// from these entries.
        /// </summary>
        internal System.Collections.Generic.List<Zennetia.SyraLor.FeatureInfo> StreetOffsets;

        /// <summary>
        /// Cache behind AddressRanges; null means not yet computed.
        /// </summary>
        internal Zennetia.SyraLor.StreetData.AddressRange[] _addressRanges;

        public abstract string[] GetFields(string lang);

        public abstract string Street {
            get;
        }

        public abstract string City {
            get;
        }

        public abstract string Region {
            get;
        }

        public abstract string[] Subregions {
            get;
        }

        public abstract string PostalCode {
            get;
            internal set;
        }

        protected GeocodeAddress(int numVals)
        {
            // The array length fixes how many fields the string indexers can reach; ordinals at or
            // past it read as null.
            this.m_values = new string[numVals];
        }

        protected GeocodeAddress()
        {
        }

        protected virtual string defaultLang
        {
            get {
                return "ENG";
            }
        }

        public string[] GetFields()
        {
            // Subclasses that ignore the language, like the two below, return the same names for
            // any value.
            return this.GetFields(this.defaultLang);
        }

        public int GetOrdinal(string field)
        {
            return this.GetOrdinal(field, this.defaultLang);
        }

        /// <summary>
        /// Linear scan that lowercases the requested name and compares it exactly with each listed
        /// name, so with the US names "City" gives 1 and "county" gives -1; field must not be null,
        /// because ToLower is called on it.
        /// </summary>
        public int GetOrdinal(string field, string lang)
        {
            int index = 0;
            string[] fields = this.GetFields(lang);
            foreach (string name in fields)
            {
                if (name == field.ToLower())
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public string this[string field] {
            get {
                // Unknown names and ordinals beyond m_values read as null instead of throwing.
                int ordinal = this.GetOrdinal(field);
                if (ordinal < 0 || ordinal >= this.m_values.Length) {
                    return null;
                }
                return this[ordinal];
            }
            set {
                int ordinal = this.GetOrdinal(field);
                // Writes to unknown names are dropped silently.
                if (ordinal < 0 || ordinal >= this.m_values.Length) {
                    return;
                }
                this[ordinal] = value;
            }
        }

        public string this[string field, string lang] {
            get {
                int ordinal = this.GetOrdinal(field, lang);
                if (ordinal < 0 || ordinal >= this.m_values.Length) {
                    return null;
                }
                return this[ordinal];
            }
            set {
                int ordinal = this.GetOrdinal(field, lang);
                if (ordinal < 0 || ordinal >= this.m_values.Length) {
                    return;
                }
                this[ordinal] = value;
            }
        }

        /// <summary>
        /// No bounds check here, so an ordinal outside m_values throws IndexOutOfRangeException.
        /// </summary>
        public string this[int ord] {
            get {
                return this.m_values[ord];
            }
            set {
                this.m_values[ord] = value;
            }
        }

        protected string MarshalString(IntPtr ptr, int len)
        {
            // A zero pointer yields an empty string instead of a read; this overload reads exactly
            // len characters.
            if (ptr == IntPtr.Zero) {
                return string.Empty;
            }
            return StringUtil.ReadGBString(new GBMarshalHelper.gb_string {
                stringId = ptr
            }, len);
        }

        protected string MarshalString(IntPtr ptr)
        {
            // Same zero check; this overload reads without a length limit.
            if (ptr == IntPtr.Zero) {
                return string.Empty;
            }
            return StringUtil.GBStringToString(new GBMarshalHelper.gb_string {
                stringId = ptr
            });
        }

        internal void PostInit(Zennetia.SyraLor.Internal.gb_geocode_addr result)
        {
            this.FileType = result.file_type;
        }

        internal double ConfidenceIgnoringAbsentParts
        {
            get {
                // Reads ConfidenceData, which must already be assigned or this throws.
                return this.ConfidenceData.PresentScoreRatio;
            }
        }

        [Obsolete("Use AddressFormatter instead")]
        public virtual string Line1
        {
            get {
                string text = string.Empty;
                // Example: Number 12 gives "12 Main St"; Number 0 with range 10 to 20 gives
                // "[10-20] Main St"; with no number and no range, only the street is returned.
                if (this.Number > 0) {
                    text = text + this.Number.ToString() + " ";
                } else if (this.MinNumber < this.MaxNumber) {
                    text += string.Format("[{0}-{1}] ", this.MinNumber, this.MaxNumber);
                }
                text += this.Street;
                return text;
            }
        }

        [Zennetia.SyraLor.Internal.OptionalMember]
        [Zennetia.SyraLor.Internal.Serialize]
        public string FormattedAddress {
            get {
                Zennetia.SyraLor.Addresses.StructuredAddressData structuredAddress = this.GetStructuredAddress();
                // Builds a fresh structured record on every read and renders it in long
                // single-line form with the default formatter.
                return Zennetia.SyraLor.Addresses.AddressFormatter.Default.GetLongLineForm(structuredAddress, string.Empty);
            }
        }

        private Zennetia.SyraLor.Addresses.StructuredAddressData GetStructuredAddress()
        {
            // No building or unit data exists at this level, so those parts are left empty.
            Zennetia.SyraLor.Addresses.StructuredAddressData structuredAddressData = new Zennetia.SyraLor.Addresses.StructuredAddressData();
            structuredAddressData.Building = string.Empty;
            structuredAddressData.Units = new Zennetia.SyraLor.Addresses.AddressUnit[0];
            // Numbers are converted as they are, so an absent number becomes "0".
            structuredAddressData.StreetNumber = this.Number.ToString();
            structuredAddressData.MinStreetNumber = this.MinNumber.ToString();
            structuredAddressData.MaxStreetNumber = this.MaxNumber.ToString();
            // A null or empty street becomes an empty array rather than a one-element array
            // holding nothing; Region is handled the same way below.
            structuredAddressData.StreetNames = ((!string.IsNullOrEmpty(this.Street)) ? new string[] {
                this.Street
            } : new string[0]);
            structuredAddressData.Subregions = this.Subregions;
            structuredAddressData.City = this.City;
            structuredAddressData.Regions = ((!string.IsNullOrEmpty(this.Region)) ? new string[] {
                this.Region
            } : new string[0]);
            structuredAddressData.PostCode = this.PostalCode;
            structuredAddressData.Country = this.Country;
            structuredAddressData.Location = this.Location;
            // Postcode and ZIP matches are flagged so the formatter knows the location was moved
            // to the start of the road.
            structuredAddressData.LocationWasProcessedToBeAtStartOfRoad = (this.MatchType == Zennetia.SyraLor.GeoCodeMatch.MATCH_FULL_POSTCODE || this.MatchType == Zennetia.SyraLor.GeoCodeMatch.MATCH_ZIP);
            return structuredAddressData;
        }

        [Zennetia.SyraLor.Internal.Serialize(SerializeAs = "m_confidenceScores")]
        public Zennetia.SyraLor.ConfidenceScores ConfidenceScores { get; internal set; }

        public override string ToString()
        {
            string text = this.FormattedAddress;
            Zennetia.SyraLor.Country country = this.Country;
            if (country != Zennetia.SyraLor.Country.Unknown) {
                // Adds the separator only when text is present, so an empty formatted address
                // gives just the country name and an unknown country adds nothing.
                if (text.Length != 0) {
                    text += ", ";
                }
                text += CountryToString.ToString(this.Country);
            }
            return text;
        }

        internal Zennetia.SyraLor.Addresses.IAddressData RawAddress { get; set; }

        public virtual Zennetia.SyraLor.Addresses.IGeocodeResult ToGeocodeResult()
        {
            // Pairs the stored raw address with a freshly built structured record.
            return new Zennetia.SyraLor.Addresses.GeocodeResult(this.RawAddress, this.GetStructuredAddress());
        }

        internal void AddStreetOffsets(List<Zennetia.SyraLor.FeatureInfo> offsets)
        {
            // StreetOffsets must already exist, because this method adds to it and never creates
            // it.
            foreach (Zennetia.SyraLor.FeatureInfo offset in offsets) {
                Zennetia.SyraLor.FeatureInfo featureInfo = this.StreetOffsets.Find((Zennetia.SyraLor.FeatureInfo info) => info == offset);
                // An offset is appended when the lookup yields Unknown or Empty, the test this
                // method uses for an entry not yet present.
                if (featureInfo == Zennetia.SyraLor.FeatureInfo.Unknown || featureInfo == Zennetia.SyraLor.FeatureInfo.Empty) {
                    this.StreetOffsets.Add(offset);
                }
            }
        }

        internal int CompareAddressRanges(Zennetia.SyraLor.StreetData.AddressRange x, Zennetia.SyraLor.StreetData.AddressRange y)
        {
            // Orders ranges by ascending Min only; List.Sort is not stable, so the order of ranges
            // with equal Min is not fixed.
            return x.Min.CompareTo(y.Min);
        }

        [Zennetia.SyraLor.Internal.Serialize(StartAtVersion = "3.6.0.0")]
        public Zennetia.SyraLor.StreetData.AddressRange[] AddressRanges
        {
            get {
                // Computes only once, only when StreetOffsets exists and Number is 0; otherwise it
                // returns whatever is cached, which may be null.
                if (this._addressRanges == null && this.StreetOffsets != null && this.Number == 0) {
                    List<Zennetia.SyraLor.StreetData.AddressRange> ranges = new List<Zennetia.SyraLor.StreetData.AddressRange>();
                    foreach (Zennetia.SyraLor.FeatureInfo offset in this.StreetOffsets) {
                        if (!(offset == Zennetia.SyraLor.FeatureInfo.Unknown) && !(offset == Zennetia.SyraLor.FeatureInfo.Empty)) {
                            // Each real offset gets its own StreetData for this country, which
                            // loads that one segment from its file.
                            Zennetia.SyraLor.StreetData streetData = new Zennetia.SyraLor.StreetData(this.Country, null);
                            streetData.file = offset.file;
                            streetData.LoadSegment(offset.offset);
                            Zennetia.SyraLor.StreetData.AddressRange[] addressRanges = streetData.GetAddressRanges();
                            for (int i = 0; i < addressRanges.Length; i++) {
                                Zennetia.SyraLor.StreetData.AddressRange addressRange = addressRanges[i];
                                // Drops ranges that are equal to ones already collected from other
                                // segments.
                                if (!ranges.Contains(addressRange)) {
                                    ranges.Add(addressRange);
                                }
                            }
                        }
                    }
                    // Merging runs before sorting, so the cached array is ordered by Min after
                    // merging.
                    this.CombineRanges(ref ranges);
                    ranges.Sort(CompareAddressRanges);
                    this._addressRanges = ranges.ToArray();
                }
                return this._addressRanges;
            }
            private set {
                this._addressRanges = value;
            }
        }

        private void CombineRanges(ref List<Zennetia.SyraLor.StreetData.AddressRange> ranges)
        {
            // One pass pairs each live range with the first later range it can merge with; both
            // are then marked Empty so neither is used again in this pass.
            bool merged = false;
            List<Zennetia.SyraLor.StreetData.AddressRange> mergedRanges = new List<Zennetia.SyraLor.StreetData.AddressRange>();
            for (int i = 0; i < ranges.Count; i++) {
                for (int j = i + 1; j < ranges.Count; j++) {
                    Zennetia.SyraLor.StreetData.AddressRange range = ranges[i];
                    Zennetia.SyraLor.StreetData.AddressRange otherRange = ranges[j];
                    // Entry i was used up by an earlier merge in this pass, so it has no partners
                    // left.
                    if (range.Equals(Zennetia.SyraLor.StreetData.AddressRange.Empty)) {
                        break;
                    }
                    if (!otherRange.Equals(Zennetia.SyraLor.StreetData.AddressRange.Empty)) {
                        Zennetia.SyraLor.StreetData.AddressRange combined;
                        if (this.CombineTwo(range, otherRange, out combined)) {
                            mergedRanges.Add(combined);
                            ranges[i] = Zennetia.SyraLor.StreetData.AddressRange.Empty;
                            ranges[j] = Zennetia.SyraLor.StreetData.AddressRange.Empty;
                            merged = true;
                            break;
                        }
                    }
                }
            }
            if (merged) {
                // The rebuilt list holds the merged ranges first and then the untouched ones; the
                // recursive call repeats until a pass merges nothing, and each merge removes one
                // entry, so the recursion ends.
                mergedRanges.AddRange(ranges.FindAll((Zennetia.SyraLor.StreetData.AddressRange a) => !a.Equals(Zennetia.SyraLor.StreetData.AddressRange.Empty)));
                ranges = mergedRanges;
                this.CombineRanges(ref ranges);
            }
        }

        private bool CombineTwo(Zennetia.SyraLor.StreetData.AddressRange first, Zennetia.SyraLor.StreetData.AddressRange second, out Zennetia.SyraLor.StreetData.AddressRange combined)
        {
            // Two different non-ambiguous types offset by one at both ends form one straight
            // range: 1 to 99 with 2 to 100 gives 1 to 100.
            if (first.Type != Zennetia.SyraLor.StreetData.NumberType.Ambiguous && second.Type != Zennetia.SyraLor.StreetData.NumberType.Ambiguous && first.Type != second.Type && Math.Abs(first.Min - second.Min) == 1 && Math.Abs(first.Max - second.Max) == 1) {
                combined = new Zennetia.SyraLor.StreetData.AddressRange(Math.Min(first.Min, second.Min), Math.Max(first.Max, second.Max), Zennetia.SyraLor.StreetData.NumberType.Straight);
                return true;
            }
            // Two ambiguous ranges whose ends differ by one are joined: 1 to 10 with 11 to 20
            // gives 1 to 20.
            if (first.Type == second.Type && first.Type == Zennetia.SyraLor.StreetData.NumberType.Ambiguous && (Math.Abs(first.Min - second.Max) == 1 || Math.Abs(first.Max - second.Min) == 1)) {
                combined = new Zennetia.SyraLor.StreetData.AddressRange(Math.Min(first.Min, second.Min), Math.Max(first.Max, second.Max), first.Type);
                return true;
            }
            // Two ranges of the same non-ambiguous type whose ends differ by two are joined and
            // keep that type: 1 to 9 with 11 to 19 gives 1 to 19.
            if (first.Type == second.Type && first.Type != Zennetia.SyraLor.StreetData.NumberType.Ambiguous && (Math.Abs(first.Min - second.Max) == 2 || Math.Abs(first.Max - second.Min) == 2)) {
                combined = new Zennetia.SyraLor.StreetData.AddressRange(Math.Min(first.Min, second.Min), Math.Max(first.Max, second.Max), first.Type);
                return true;
            }
            combined = default(Zennetia.SyraLor.StreetData.AddressRange);
            return false;
        }

        internal string StreetCollationKey {
            get {
                // Areas run from smallest to largest and are passed through
                // StringUtil.DistinctConsecutive before joining.
                List<string> areas = new List<string>();
                areas.AddRange(this.Subregions);
                areas.Add(this.City);
                areas.Add(this.Region);
                List<string> parts = new List<string>();
                // A house number is included only when positive.
                if (this.Number > 0) {
                    parts.Add(this.Number.ToString());
                }
                parts.Add(this.Street);
                parts.AddRange(StringUtil.DistinctConsecutive(areas));
                parts.Add(this.PostalCode);
                parts.Add(CountryToString.ToString(this.Country));
                // Null and empty parts are removed before joining, so missing fields leave no
                // doubled ", " separators.
                return string.Join(", ", ArrayUtils.FindAll<string>(parts.ToArray(), (string s) => !string.IsNullOrEmpty(s)));
            }
        }

        internal string CollationKey {
            get {
                string result = string.Empty;
                // Street matches use the full street key, postcode and ZIP matches use only
                // "postcode, country", and every other match type puts the location text in front
                // of the street key.
                switch (this.MatchType) {
                case Zennetia.SyraLor.GeoCodeMatch.MATCH_STREET:
                    result = this.StreetCollationKey;
                    break;
                case Zennetia.SyraLor.GeoCodeMatch.MATCH_ZIP:
                    result = string.Join(", ", new string[] {
                        this.PostalCode,
                        CountryToString.ToString(this.Country)
                    });
                    break;
                case Zennetia.SyraLor.GeoCodeMatch.MATCH_FULL_POSTCODE:
                    result = string.Join(", ", new string[] {
                        this.PostalCode,
                        CountryToString.ToString(this.Country)
                    });
                    break;
                default:
                    result = string.Join(", ", new string[] {
                        this.Location.ToString(),
                        this.StreetCollationKey
                    });
                    break;
                }
                return result;
            }
        }
    }
}
