/*
 * Describes one location search result: where it is, its address parts, its type and score, and
 * the text to show for it. Two properties follow extra rules: StreetNumber fills StreetNumberFull
 * while that is still null, and Units never returns null. SetLink and SetNameFromOtherFields fill
 * LinkId, Vendor, CustomData and Name from other data after construction.
 */
namespace Zennetia.SyraLor.Geocoding
{
    using System;
    using System.Collections.Generic;
    using Zennetia.SyraLor.Addresses;
    using Zennetia.SyraLor.Internal;

    [JSONSerializable]
    public class LocationSearchSuggestion : ISearchSuggestion
    {
        /// <summary>
        /// Sentinel values that mark an unset street number or region level; the constructor starts
        /// both fields at them.
        /// </summary>
        public const int InvalidStreetNumber = -1;
        public const int InvalidRegionLevel = -999;

        private int _streetNumber = InvalidStreetNumber;
        private AddressUnit[] _units = new AddressUnit[0];

        [Serialize]
        public LocationSearch.ResultType ResultType { get; set; }
        [OptionalMember]
        [Serialize]
        public LatLon Location { get; set; }
        [Serialize(StartAtVersion = "4.9.0.0")]
        [OptionalMember]
        public LatLon Intersection { get; set; }
        [OptionalMember]
        [Serialize]
        public BoundingBox BoundingBox { get; set; }
        [Serialize]
        public double Confidence { get; set; }
        [OptionalMember]
        [Serialize]
        public string Name { get; set; }
        [OptionalMember]
        [Serialize]
        public int StreetNumber
        {
            get { return _streetNumber; }
            set
            {
                _streetNumber = value;
                // StreetNumberFull is filled only while it is null, so the first valid number
                // wins: setting 12 and then 14 leaves StreetNumberFull as "12". The sentinel never
                // writes it.
                if (value != InvalidStreetNumber && StreetNumberFull == null)
                    StreetNumberFull = value.ToString();
            }
        }
        [OptionalMember]
        [Serialize(StartAtVersion = "4.30")]
        public string StreetNumberFull { get; set; }
        [OptionalMember]
        [Serialize(StartAtVersion = "4.30")]
        public AddressUnit[] Units
        {
            // A null assignment is stored but reads back as an empty array.
            get { return _units ?? new AddressUnit[0]; }
            set { _units = value; }
        }
        [OptionalMember]
        [Serialize]
        public string StreetName { get; set; }
        [OptionalMember]
        [Serialize]
        public int RegionLevel { get; set; }
        [OptionalMember]
        [Serialize]
        public string[] Regions { get; set; }
        [OptionalMember]
        [Serialize]
        public string[] Subregions { get; set; }
        [Serialize]
        [OptionalMember]
        public string PostCode { get; set; }
        [OptionalMember]
        [Serialize]
        public Country Country { get; set; }
        [OptionalMember]
        [Serialize]
        public ulong LinkId { get; set; }
        [OptionalMember]
        [Serialize]
        public string Vendor { get; set; }
        [OptionalMember]
        [Serialize]
        public PoiType[] PoiTypes { get; set; }
        [Serialize]
        public string DisplayText { get; set; }
        [Serialize(StartAtVersion = "4.11.0.0")]
        [OptionalMember]
        public string DisplayTextWithCountry { get; set; }
        [OptionalMember]
        [Serialize]
        public IAddressData Address { get; set; }
        [OptionalMember]
        [Serialize]
        public Dictionary<string, object> CustomData { get; set; }

        public LocationSearchSuggestion()
        {
            Location = LatLon.Empty;
            Intersection = LatLon.Empty;
            BoundingBox = null;
            Confidence = 0;
            StreetNumberFull = null;
            StreetName = null;
            RegionLevel = InvalidRegionLevel;
            Regions = new string[0];
            Subregions = new string[0];
            PostCode = null;
            Country = Country.Unknown;
            LinkId = 0;
            Vendor = null;
            DisplayText = String.Empty;
            DisplayTextWithCountry = String.Empty;
            Name = null;
            PoiTypes = new PoiType[0];
            CustomData = new Dictionary<string, object>();
            Units = new AddressUnit[0];
            // Assigned after StreetNumberFull is cleared; because the value is the sentinel, the
            // setter leaves StreetNumberFull null.
            StreetNumber = InvalidStreetNumber;
        }

        public override string ToString()
        {
            // Prefers the text with the country and falls back to DisplayText when that is null or
            // empty.
            if (!String.IsNullOrEmpty(DisplayTextWithCountry))
                return DisplayTextWithCountry;
            return DisplayText;
        }

        internal void SetLink(StreetLink link)
        {
            if (link != null)
            {
                LinkId = link.LinkId;
                Vendor = link.Vendor;
                // Dictionary.Add throws on an existing key, so SetLink can fill these entries only
                // once per suggestion; a null link changes nothing.
                CustomData.Add("SpeedLimit", link.Flags.ImpliedSpeedLimit);
                CustomData.Add("SpeedLimitSource", link.Flags.SpeedLimitSource.ToString());
                CustomData.Add("SpeedUnits", link.Flags.SPEED_UNITS.ToString());
            }
        }

        internal void SetNameFromOtherFields()
        {
            // Takes the first available source in this order: the postcode for PostCode results,
            // then the street name, the first subregion, the first region, and finally the
            // country's text.
            if (ResultType == LocationSearch.ResultType.PostCode)
                Name = PostCode;
            else if (!String.IsNullOrEmpty(StreetName))
                Name = StreetName;
            else if (!ArrayUtils.IsNullOrEmpty(Subregions))
                // NOTE this might not be very reliable (i.e., for postcodes where the town name is 
                // arbitrary). Although in that case ideally ResultType will be PostCode.
                Name = Subregions[0];
            else if (!ArrayUtils.IsNullOrEmpty(Regions))
                Name = Regions[0];
            else Name = CountryToString.ToString(Country);
        }
    }
}
