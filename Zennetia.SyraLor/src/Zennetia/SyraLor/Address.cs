/*
 * Models a postal address built either from a native gb_address record or field by field, and
 * turns it into structured data for formatting and geocode results. The native constructor reads
 * bits of file_type to choose which fields are filled and how, and it tags one street name as
 * primary. City, Region, County and Regions read each other: when the regions array is set, city
 * is its first entry, county its second-to-last and region its last. Regions falls back to city
 * and region. PostalCode may defer a suffix lookup until its first read. NameInfo carries each
 * street name with highway and direction flags, and two static helpers join those names into
 * bracketed text.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Zennetia.SyraLor.Util;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// This is a class to encapsulate an address.
    /// </summary>
    [JSONSerializable]
    [IncludeAllMembers(AllMembers = true)]
    public class Address
    {
        [OptionalMember]
        [Serialize]
        int number;
        /// <summary>
        /// Street number text as given; StreetNumberFull falls back to Number when this is null or
        /// empty.
        /// </summary>
        string _streetNumberFull;
        /// <summary>
        /// Backing array for ExtendedNameInfo, serialized under the name m_nameInfos; the private
        /// names property also fills it from plain strings, but only while it is still null.
        /// </summary>
        [Serialize(SerializeAs="m_nameInfos"), OptionalMember]
        internal NameInfo[] _nameInfos;

        [Serialize]
        string city;
        [OptionalMember]
        [Serialize]
        string[] m_subRegions;
        [Serialize]
        string[] regions;
        [Serialize]
        string region;
        /// <summary>
        /// _postalcode is written only through PostalCode. _needsSuffix and _gbfsFileNo come from
        /// the native record and drive the deferred suffix lookup in the PostalCode getter, while
        /// _readSuffix makes that lookup run at most once.
        /// </summary>
        string _postalcode;
        bool _readSuffix;
        bool _needsSuffix;
        uint _gbfsFileNo;
        [Serialize]
        Country country;

        /// <summary>
        /// Encapsulates data retrieved from GBRoutines.
        /// </summary>
        internal Address(GBMarshalHelper.gb_address gba)
        {
            // With no street name the constructor stops here, so number, city, regions,
            // subregions, postal code and country all keep their defaults and only an empty name
            // array is set.
            if (gba.street_name == null)
            {
                ExtendedNameInfo = new NameInfo[] { };
                return;
            }

            NameInfo[] names = gba.NameInfos;
            if (names.Length > 0)
            {
                // The first name that is not a highway name is tagged primary; if all names are
                // highway names, the first one is.
                var primaryName = ArrayUtils.Find(names, n => !n.IsHighwayName) ?? names[0];
                primaryName.IsPrimaryName = true;
            }

            // When the first of several names is a highway, ArrayUtils.Insert adds a clone of the
            // primary name with every highway name appended in brackets; names I-5 (highway) and
            // Main St give an added entry "Main St [I-5]". The clone is not tagged primary,
            // because Clone leaves IsPrimaryName false.
            if (names.Length >= 2 && names[0].IsHighwayName)
                names = ArrayUtils.Insert(GetPrimaryNameWithConcatenatedHighwayNames(names), names);

            // A lone all-digit name gets a prefix, so "5" becomes "Ramp 5".
            if (names.Length == 1 && names[0].IsNumber)
                names[0].Name = "Ramp " + names[0].Name;

            ExtendedNameInfo = names;

            Number = gba.street_number;
            this.StreetNumberFull = gba.FullStreetNumber;
            // When bit 32 of file_type is clear the record carries one region and a city. When it
            // is set the record carries a regions array instead, and the getters derive City,
            // Region and County from that array.
            if ((gba.file_type & 32) == 0)
            {
                if ((gba.file_type & 16) != 0)
                {
                    Region = String.Empty;
                }
                else
                {
                    // The region code is packed in the pointer-sized value: its low byte becomes
                    // the first ASCII character and the next byte the second.
                    var regionBytes = new byte[2];
                    long regionCode = gba.region.ToInt64();
                    regionBytes[0] = (byte)((regionCode >> 0) & 0xff);
                    regionBytes[1] = (byte)((regionCode >> 8) & 0xff);
                    Region = Encoding.ASCII.GetString(regionBytes, 0, 2);
                }

                City = gba.City;
            }
            else
                Regions = gba.Regions;

            // Subregions are read only when bit 2048 is set; otherwise an empty array is stored,
            // so SubRegions is not null past this point.
            if ((gba.file_type & 2048) != 0)
            {
                SubRegions = gba.SubRegions;
            }
            else
            {
                SubRegions = new string[0];
            }

            Country = (Country)gba.country;

            // These checks run in order, and later ones override earlier ones. Bit 1 replaces
            // Region with a string read from the record. Bit 8 sets a five-digit zip, so 1234
            // gives "01234". Bit 2 replaces that with the post_code string.
            if ((gba.file_type & 0x01) != 0)
                Region = StringUtil.ReadGBString(gba.region);
            if ((gba.file_type & 8) != 0)
                PostalCode = gba.zip_code.ToString("00000");
            if ((gba.file_type & 0x02) != 0)
                PostalCode = StringUtil.ReadGBString(gba.post_code);

            // For Mexico without a regions array the numeric zip decides last: zero or values of
            // 100000 and above give an empty postal code, and anything else is padded to five
            // digits, so 6600 gives "06600".
            if (Country == Country.Mexico && (gba.file_type & 32) == 0)
            {
                if (gba.zip_code >= 100000 || gba.zip_code == 0)
                {
                    PostalCode = string.Empty;
                }
                else
                {
                    PostalCode = gba.zip_code.ToString("00000");
                }
            }

            // Set after all PostalCode assignments, because the PostalCode setter clears
            // _needsSuffix and would undo an earlier assignment.
            _needsSuffix = (gba.file_type & 1024) != 0;
            _gbfsFileNo = gba.offset.file;
        }

        public Address()
        {
            _needsSuffix = false;
        }

        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        /// <summary>
        /// Returns the stored text when present. Otherwise it returns Number as text, or null when
        /// Number is zero or negative, so Number 12 gives "12" and the -1 set by StripStreetNumber
        /// gives null.
        /// </summary>
        [Serialize(StartAtVersion = "4.74.0"), OptionalMember]
        public string StreetNumberFull
        {
            get
            {
                if (string.IsNullOrEmpty(_streetNumberFull))
                {
                    if (Number <= 0)
                        return null;
                    else
                        return Number.ToString();
                }
                return _streetNumberFull;
            }
            set { _streetNumberFull = value; }
        }

        /// <summary>
        /// Supplies the Location used by GetStructuredAddress and is passed to GeocodeResult
        /// alongside the structured data.
        /// </summary>
        [Unobfuscated]
        [OptionalMember, Serialize]
        internal Addresses.IAddressData RawAddress { get; set; }

        [OptionalMember, Serialize]
        public string FormattedAddress
        {
            // Rebuilt on every read from GetStructuredAddress and the default formatter, so later
            // field changes show up immediately.
            get
            {
                var data = GetStructuredAddress();
                return Addresses.AddressFormatter.Default.GetLongLineForm(data, string.Empty);
            }
        }

        public Addresses.IGeocodeResult ToGeocodeResult()
        {
            var data = GetStructuredAddress();
            return new Addresses.GeocodeResult(RawAddress, data);
        }

        /// <summary>
        /// Collects the address into structured form. The regions passed on hold County then Region
        /// when a county exists, only Region otherwise, or nothing; with city and region unset, a
        /// regions array {A, B, C} gives {B, C}. Building, units and the street number range are
        /// always empty, and Location is LatLon.Empty without RawAddress.
        /// </summary>
        internal Addresses.StructuredAddressData GetStructuredAddress()
        {
            string[] regions;
            if (!string.IsNullOrEmpty(County))
                regions = new[] { County, Region };
            else if (!string.IsNullOrEmpty(Region))
                regions = new[] { Region };
            else
                regions = new string[0];

            return new Addresses.StructuredAddressData()
            {
                Building = string.Empty,
                Units = new Addresses.AddressUnit[0],
                StreetNumber = StreetNumberFull,
                MinStreetNumber = string.Empty,
                MaxStreetNumber = string.Empty,
                StreetNames = Names,
                Subregions = SubRegions,
                City = City,
                Regions = regions,
                PostCode = PostalCode,
                Country = Country,
                Location = RawAddress != null ? RawAddress.Location : LatLon.Empty,
            };
        }

        /// <summary>
        /// Private property serialized up to a stopping version. Reading returns Names. Writing
        /// converts strings into NameInfo entries only when no names are present yet, so an
        /// m_nameInfos array that was already read is kept.
        /// </summary>
        [OptionalMember, Serialize(StopAtVersion="3.7.0.0")]
        string[] names
        {
            get { return Names; }
            set { if (_nameInfos == null) _nameInfos = ArrayUtils.ConvertAll(value, n => new NameInfo(n)); }
        }

        public string[] Names
        {
            get
            {
                // Returns an empty array when there are no names, and otherwise drops entries
                // whose Name is null.
                if(ArrayUtils.IsNullOrEmpty(_nameInfos))
                    return new string[0];

                return ArrayUtils.FindAll(ArrayUtils.ConvertAll(_nameInfos, n => n.Name), n => n != null);
            }
        }

        public string PrimaryName
        {
            get
            {
                if (ArrayUtils.IsNullOrEmpty(_nameInfos))
                    return String.Empty;

                // Prefers the tagged primary name and falls back to the first entry when none is
                // tagged.
                var primary = ArrayUtils.Find(_nameInfos, n => n.IsPrimaryName);

                return primary == null ? _nameInfos[0].Name : primary.Name;
            }
        }

        /// <summary>
        /// The extended name information.
        /// </summary>
        public NameInfo[] ExtendedNameInfo { get { return _nameInfos; } internal set { _nameInfos = value; } }

        public string City
        {
            // The city field wins; otherwise the first entry of a regions array with at least two
            // entries is used, and a single-entry array yields no city.
            get { return city ?? ((regions != null && regions.Length > 1) ? regions[0] : null); }
            set { city = value; }
        }

        public string County
        {
            get
            {
                // Only a regions array of three or more entries has a county, taken as its
                // second-to-last entry.
                return (regions != null && regions.Length > 2 ? regions[regions.Length - 2] : null);
            }
        }

        public string[] SubRegions
        {
            get { return m_subRegions; }
            internal set { m_subRegions = value; }
        }

        public string[] Regions
        {
            // Without a regions array but with a city, a new two-entry array of city and the
            // region field is built on each read, and its second entry may be null.
            get { return regions ?? ((city != null) ? (new[] { city, region }) : null); }
            set { regions = value; }
        }

        public string Region
        {
            // The region field wins; otherwise the last entry of the regions array is used.
            get { return region ?? ((regions != null && regions.Length > 0) ? regions[regions.Length - 1] : null); }
            set { region = value; }
        }

        [Serialize("postalcode")]
        public string PostalCode
        {
            get
            {
                // On the first read after the native record asked for a suffix, a postcode value
                // is looked up from the file number, country, current code, number and names. A
                // non-empty result is stored through the setter, which clears _needsSuffix.
                // _readSuffix blocks any further lookup even when the result was empty.
                if (_needsSuffix && !_readSuffix)
                {
                    var suffix = PostcodeLookup.GetPostcodeValue(_gbfsFileNo, Country, _postalcode, Number, Names);
                    if (!String.IsNullOrEmpty(suffix))
                        PostalCode = suffix;
                    _readSuffix = true;
                }
                return _postalcode;
            }
            set
            {
                // Any explicit assignment cancels a pending suffix lookup, so a value set by a
                // caller is never replaced by the lookup.
                _needsSuffix = false;
                _postalcode = value;
            }
        }

        public Country Country
        {
            get { return country; }
            set { country = value; }
        }

        /// <summary>
        /// Used for providing human-readable information.
        /// </summary>
        public override string ToString()
        {
            var s = FormattedAddress;
            
            // Appends a comma and the country name unless the country is Unknown.
            if (Country != Country.Unknown)
                s += ", " + CountryToString.ToString(Country);

            return s;
        }

        /// <summary>
        /// Create the first line of the address, i.e. "{number} {street}"
        /// </summary>
        [Obsolete("Use AddressFormatter instead")]
        public string Line1
        {
            get
            {
                // Gives the number text plus a trailing space when present, then the first street
                // name if it is non-empty; with neither, the result is an empty string.
                string l1 = String.Empty;
                if (StreetNumberFull != null)
                    l1 = StreetNumberFull + " ";

                if (Names.Length > 0 && Names[0].Length > 0)
                    l1 += Names[0];

                return l1;
            }
        }

        /// <summary>
        /// Clears street-level data but keeps city, region and country. Clearing PostalCode through
        /// its setter also cancels any pending suffix lookup.
        /// </summary>
        internal void StripNonRegionInformation(bool keepSubregions)
        {
            if (!keepSubregions)
                SubRegions = new string[0];
            ExtendedNameInfo = new NameInfo[0];
            PostalCode = string.Empty;

            StripStreetNumber();
        }

        internal void StripStreetNumber()
        {
            Number = -1;
            StreetNumberFull = null;
        }


        /// <summary>
        /// One street name with its sign direction, highway flag and primary tag; IsPrimaryName is
        /// the only publicly settable flag.
        /// </summary>
        [JSONSerializable, IncludeAllMembers(AllMembers = true)]
        public class NameInfo
        {
            public NameInfo(string name)
            {
                Name = name;
                IsPrimaryName = false;
            }
            internal NameInfo() { }

            /// <summary>
            /// Street name.
            /// </summary>
            [Serialize]
            public string Name { get; internal set; }

            internal string NameWithDirection
            {
                get
                {
                    // With a direction set, the first letter of the enum name is appended after a
                    // space, so North gives "Main St N"; with None the bare name is returned.
                    return (DirectionOnSign != DirectionOnSign.None) ?
                        (Name + " " + ArrayUtils.First<char>(DirectionOnSign.ToString())) : Name;
                }
            }

            /// <summary>
            /// Driving direction indicator, used to distinguish between sections of highways.
            /// </summary>
            [Serialize]
            public DirectionOnSign DirectionOnSign { get; internal set; }

            /// <summary>
            /// True if the name is also used for a highway.
            /// </summary>
            [Serialize]
            public bool IsHighwayName { get; internal set; }

            /// <summary>
            /// True if primary name.
            /// </summary>
            [Serialize, OptionalMember]
            public bool IsPrimaryName { get; set; }

            /// <summary>
            /// True if the name is just a number.
            /// </summary>
            public bool IsNumber
            {
                get
                {
                    // True when Name is one or more digits 0-9, as in "101".
                    return System.Text.RegularExpressions.Regex.IsMatch(Name, @"^[0-9]+$");
                }
            }

            /// <summary>
            /// Copies the name, direction and highway flag. IsPrimaryName stays false from the
            /// constructor, so a clone never carries the primary tag.
            /// </summary>
            internal NameInfo Clone()
            {
                var ret = new NameInfo(Name);
                ret.DirectionOnSign = DirectionOnSign;
                ret.IsHighwayName = IsHighwayName;
                return ret;
            }

            public override bool Equals(object obj)
            {
                var objAsInfo = obj as NameInfo;
                if (objAsInfo == null)
                    return false;


                // Two entries are equal only when name, direction, highway flag and primary flag
                // all match.
                if (DirectionOnSign != objAsInfo.DirectionOnSign || IsHighwayName != objAsInfo.IsHighwayName
                    || IsPrimaryName != objAsInfo.IsPrimaryName || Name != objAsInfo.Name)
                    return false;

                return true;
            }

            public override int GetHashCode()
            {
                // Mixes the same four fields that Equals compares, multiplying by 13 and XOR-ing
                // each in turn, so equal entries give equal hashes.
                var c = 13;
                var h = Name.GetHashCode();
                h = h * c ^ IsPrimaryName.GetHashCode();
                h = h * c ^ IsHighwayName.GetHashCode();
                h = h * c ^ DirectionOnSign.GetHashCode();
                return h;
            }
        }

        /// <summary>
        /// Driving direction indicator, used to distinguish between sections of highways.
        /// </summary>
        public enum DirectionOnSign
        {
            /// <summary>Not specified.</summary>
            None,
            /// <summary>
            /// NameWithDirection uses the first letter of these names, and each of the four letters
            /// is distinct.
            /// </summary>
            North,
            South,
            West,
            East
        }

        /// <summary>
        /// Returns a copy of the primary name (the first non-highway name, else the first name)
        /// with all highway names joined by "/" in brackets. Main St with highways I-5 and US-1
        /// gives "Main St [I-5/US-1]". The copy is marked non-highway, and null or empty input
        /// yields null.
        /// </summary>
        static NameInfo GetPrimaryNameWithConcatenatedHighwayNames(NameInfo[] infos)
        {
            if (ArrayUtils.IsNullOrEmpty(infos))
                return null;

            var primary = ArrayUtils.Find(infos, n => !n.IsHighwayName) ?? infos[0];
            var newPrimary = primary.Clone();
            var highways = ArrayUtils.FindAll(infos, n => n.IsHighwayName);

            if (highways.Length > 0)
            {
                string[] hways = ArrayUtils.ConvertAll(highways, n => n.Name);
                newPrimary.Name += " [" + String.Join("/", hways) + "]";
            }

            newPrimary.IsHighwayName = false;

            return newPrimary;
        }

        /// <summary>
        /// Builds one bracketed, slash-separated list of the names other than the primary:
        /// non-highway names first, then a second scan for highway names. It skips names already
        /// added, empty names and the primary's own text, and fewer than two entries give an empty
        /// string.
        /// </summary>
        internal static string GetConcatenatedNonPrimarySegmentFromAllNames(NameInfo[] infos)
        {
            if (infos == null || infos.Length < 2)
                return String.Empty;

            var sb = new StringBuilder();
            var parsedNames = new Set<string>() { String.Empty };
            var primary = ArrayUtils.Find(infos, n => n.IsPrimaryName);

            // primary must be first, because local routines treat first segment as primary (even if no primary is tagged).
            if (primary != null && primary.NameWithDirection != null)
                parsedNames.Add(primary.NameWithDirection);

            bool outParenthesis = false;
            bool parsingHighways = false;
            // When the first name already contains a bracket it is skipped, so its bracketed text
            // is not repeated.
            bool mainPrimaryContainsParenthesis = infos[0].Name.Contains("[");

            for (int i = mainPrimaryContainsParenthesis ? 1 : 0; i < infos.Length; i++)
            {
                if (!infos[i].IsPrimaryName && infos[i].IsHighwayName == parsingHighways
                                            && infos[i].NameWithDirection != null
                                            && !parsedNames.Contains(infos[i].NameWithDirection))
                {
                    if (!outParenthesis)
                    {
                        sb.Append("[");
                        outParenthesis = true;
                    }
                    else
                        sb.Append("/");

                    sb.Append(infos[i].NameWithDirection);
                    parsedNames.Add(infos[i].NameWithDirection);
                }

                // parse highway segments after non-highways if not already done so.
                if (!parsingHighways && i >= infos.Length - 1)
                {
                    i = 0;
                    parsingHighways = true;
                }
            }

            // The bracket is closed only if at least one name was written.
            if (outParenthesis)
                sb.Append("]");

            return sb.ToString();
        }
    }
}
