using System;
using System.Collections.Generic;
using System.Globalization;
using NativeInterop;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Addresses
{
    /// <summary>
    /// An address split into its parts: building, units, street number, street names, regions,
    /// postcode and country.
    /// </summary>
    public class StructuredAddressData : IStructuredAddressData, IAddressData, IJSONSerializable
    {
        private AddressUnit[] units = new AddressUnit[0];

        public StructuredAddressData()
        {
            Building = string.Empty;
            StreetNumber = string.Empty;
            MinStreetNumber = string.Empty;
            MaxStreetNumber = string.Empty;
            StreetNames = new string[0];
            Subregions = new string[0];
            Regions = new string[0];
            City = string.Empty;
            PostCode = string.Empty;
            County = string.Empty;
            State = string.Empty;
            Suburb = string.Empty;
            Country = Country.Unknown;
            Location = LatLon.Empty;
        }

        public Country Country { get; set; }
        public LatLon Location { get; set; }
        public string Building { get; set; }

        [Obsolete("Unit is deprecated. Use Units instead.")]
        public string Unit
        {
            get { return units.Length == 0 ? string.Empty : units[0].Unit; }
        }

        public AddressUnit[] Units
        {
            get { return units; }
            set { units = value ?? new AddressUnit[0]; }
        }

        /// <summary>
        /// The units already in the wording of the address's culture; formatters show this in
        /// place of Units when it is set.
        /// </summary>
        public string LocalizedUnits { get; set; }

        public string StreetNumber { get; set; }
        public string MinStreetNumber { get; set; }
        public string MaxStreetNumber { get; set; }
        public string[] StreetNames { get; set; }
        public string[] Subregions { get; set; }
        public string City { get; set; }
        public string[] Regions { get; set; }
        public string PostCode { get; set; }
        public string County { get; set; }
        public string State { get; set; }
        public string Suburb { get; set; }

        /// <summary>
        /// Whether the address is only a postcode.
        /// </summary>
        public bool IsPostCodeOnly { get; set; }

        /// <summary>
        /// Whether the location was moved to the start of the road (a postcode level match).
        /// </summary>
        public bool LocationWasProcessedToBeAtStartOfRoad { get; set; }

        /// <summary>
        /// Formats the address as versions before 10 did: no area field is added to an address
        /// without street.
        /// </summary>
        public bool ShowVersion9Style { get; set; }

        public IStructuredAddressData GetOtherCulture(string cultureName)
        {
            // The parts are stored in one wording only.
            return this;
        }

        public T Get<T>(string fieldName)
        {
            object value;
            switch (fieldName)
            {
                case "Building": value = Building; break;
                case "Units": value = LocalizedUnits ?? string.Join(", ", ArrayUtils.ConvertAll(Units, u => u.ToString())); break;
                case "Unit": value = units.Length == 0 ? string.Empty : units[0].Unit; break;
                case "StreetNumber": value = StreetNumber; break;
                case "MinStreetNumber": value = MinStreetNumber; break;
                case "MaxStreetNumber": value = MaxStreetNumber; break;
                case "StreetNames": value = StreetNames == null ? string.Empty : string.Join(", ", StreetNames); break;
                case "Name": value = StreetNames == null || StreetNames.Length == 0 ? string.Empty : StreetNames[0]; break;
                case "Subregions": value = Subregions == null ? string.Empty : string.Join(", ", Subregions); break;
                case "City": value = City; break;
                case "Regions": value = Regions == null ? string.Empty : string.Join(", ", Regions); break;
                case "PostCode": value = PostCode; break;
                case "County": value = County; break;
                case "State": value = State; break;
                case "Suburb": value = Suburb; break;
                case "Country": value = Country.ToString(); break;
                case "Location": value = Location.ToString(); break;
                default: throw new KeyNotFoundException(fieldName);
            }
            return (T)Convert.ChangeType(value ?? string.Empty, typeof(T), CultureInfo.InvariantCulture);
        }

        public IEnumerable<string> Fields
        {
            get
            {
                return new[] { "Building", "Units", "Unit", "StreetNumber", "MinStreetNumber", "MaxStreetNumber", "StreetNames",
                               "Subregions", "City", "Regions", "PostCode", "County", "State", "Suburb", "Country", "Location" };
            }
        }

        public override string ToString()
        {
            return AddressFormatter.Default.GetLongLineFormWithCountry(this, string.Empty);
        }

        #region Implementation of IJSONSerializable

        public string JSONName { get { return "__StructuredAddressData"; } }

        public JSONObject ToJSON()
        {
            var units = new JSONArray();
            foreach (AddressUnit unit in Units)
                units.Add(unit.ToJSON());

            return new JSONObject {
                                      {"b", Building},
                                      {"us", units},
                                      {"n", StreetNumber},
                                      {"nmin", MinStreetNumber},
                                      {"nmax", MaxStreetNumber},
                                      {"s", ToJsonArray(StreetNames)},
                                      {"sr", ToJsonArray(Subregions)},
                                      {"c", City},
                                      {"r", ToJsonArray(Regions)},
                                      {"p", PostCode},
                                      {"ct", County},
                                      {"st", State},
                                      {"sb", Suburb},
                                      {"pc", IsPostCodeOnly},
                                      {"co", CountryToString.GetRawName(Country)},
                                      {"lat", Location.Lat},
                                      {"lon", Location.Lon}
                                  };
        }

        public void FromJSON(JSONObject source)
        {
            Building = source.Get("b", string.Empty);
            List<AddressUnit> unitList = new List<AddressUnit>();
            foreach (object unit in source.Get("us", new JSONArray()))
            {
                AddressUnit addressUnit = new AddressUnit();
                addressUnit.FromJSON((JSONObject)unit);
                unitList.Add(addressUnit);
            }
            Units = unitList.ToArray();
            StreetNumber = source.Get("n", string.Empty);
            MinStreetNumber = source.Get("nmin", string.Empty);
            MaxStreetNumber = source.Get("nmax", string.Empty);
            StreetNames = ToStrings(source.Get("s", new JSONArray()));
            Subregions = ToStrings(source.Get("sr", new JSONArray()));
            City = source.Get("c", string.Empty);
            Regions = ToStrings(source.Get("r", new JSONArray()));
            PostCode = source.Get("p", string.Empty);
            County = source.Get("ct", string.Empty);
            State = source.Get("st", string.Empty);
            Suburb = source.Get("sb", string.Empty);
            IsPostCodeOnly = source.Get("pc", false);
            Location = new LatLon(source.Get("lat", LatLon.Empty.Lat), source.Get("lon", LatLon.Empty.Lon));

            // An unrecognised country name yields Unknown instead of failing the whole read.
            Country country;
            if (EnumParser<Enum>.TryParse<Country>(source.Get("co", Country.Unknown.ToString()), out country))
                Country = country;
            else
                Country = Country.Unknown;
        }

        private static JSONArray ToJsonArray(string[] values)
        {
            var array = new JSONArray();
            foreach (string value in values ?? new string[0])
                array.Add(value);
            return array;
        }

        private static string[] ToStrings(JSONArray array)
        {
            List<string> result = new List<string>();
            foreach (object item in array)
                result.Add(item == null ? string.Empty : item.ToString());
            return result.ToArray();
        }

        #endregion
    }
}
