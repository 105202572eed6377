/*
 * Holds one postal address and its coordinates, and turns it to and from a compact JSON object.
 * The street, city, state and postcode live in a string dictionary under fixed keys, so the
 * generic Get<T> lookup and the Fields list work over those four strings. Country and Location sit
 * in ordinary fields outside that dictionary. Equals, GetHashCode and ToString all read the same
 * six values. ToJSON and FromJSON use matching short keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NativeInterop;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Addresses
{
    /// <summary>
    /// A basic implementation of <see cref="IStreetAddressData"/>.
    /// </summary>
    public class StreetAddressData : IStreetAddressData, IAddressData, IJSONSerializable
    {
        #region fields

        private Country country;
        private LatLon  location;
        /// <summary>
        /// Backing store for the four string properties. Their setters add or replace a key, so a
        /// key appears in Fields only once its property has been assigned.
        /// </summary>
        private Dictionary<string, string> dictionary = new Dictionary<string, string>();
        #endregion

        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public StreetAddressData()
        {
            // Assigning all four strings here means each key exists before any getter reads it,
            // since the dictionary indexer throws KeyNotFoundException for a missing key.
            this.StreetAddress = String.Empty;
            this.City          = String.Empty;
            this.PostCode      = String.Empty;
            this.State         = String.Empty;
            this.Country       = Country.Unknown;
            this.Location      = LatLon.Empty;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public StreetAddressData(string streetAddress, string city, string postcode, string state, Country country)
        {
            this.StreetAddress = streetAddress;
            this.City          = city;
            this.PostCode      = postcode;
            this.State         = state;
            this.Country       = country;
            // Location is reset to LatLon.Empty here, and the six-argument constructor chains to
            // this one before replacing it.
            this.Location      = LatLon.Empty;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public StreetAddressData(string streetAddress, string city, string postcode, string state, Country country, LatLon location) : this(streetAddress, city, postcode, state, country)
        {
            this.Location = location;
        }
        #endregion constructors

        #region properties

        public Country Country
        {
            get { return this.country;  }
            set { this.country = value; }
        }

        public LatLon Location
        {
            get { return this.location;  }
            set { this.location = value; }
        }

        /// <summary>
        /// Retrieves the current address information for a specified field.
        /// </summary>
        public T Get<T>(string fieldName)
        {
            // Reads the stored string and converts it with invariant culture, so
            // Get<int>("PostCode") on "12345" yields 12345. A key that was never set throws, and
            // Country or Location can't be read this way.
            return (T)Convert.ChangeType(dictionary[fieldName], typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the names of all of the fields that have been set.
        /// </summary>
        public IEnumerable<string> Fields
        {
            get { return dictionary.Keys; }
        }

        public string StreetAddress
        {
            get { return dictionary["StreetAddress"]; }
            set { dictionary["StreetAddress"] = value; }
        }

        public string City
        {
            get { return dictionary["City"]; }
            set { dictionary["City"] = value; }
        }

        public string State
        {
            get { return dictionary["State"]; }
            set { dictionary["State"] = value; }
        }

        public string PostCode
        {
            get { return dictionary["PostCode"]; }
            set { dictionary["PostCode"] = value; }
        }
        #endregion properties

        #region local methods

        /// <summary>
        /// Compare two <see cref="IStreetAddressData"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            // The is test also accepts subclasses, so a derived instance can compare equal to a
            // base one.
            if(obj == null || !(obj is StreetAddressData))
                return false;

            var other = obj as StreetAddressData;

            // String fields are compared with ==, which is ordinal and case-sensitive, so "Main
            // St" and "main st" differ.
            return this.Country       == other.Country
                && this.Location      == other.Location
                && this.StreetAddress == other.StreetAddress
                && this.State         == other.State
                && this.PostCode      == other.PostCode
                && this.City          == other.City;
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        public override int GetHashCode()
        {
            // Objects that are equal produce the same ToString text, so they also get the same
            // hash code.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// To String.
        /// </summary>
        public override string ToString()
        {
            // Fields are joined in this order: street, state, postcode, city, country, location. A
            // comma inside any value makes the text ambiguous to split.
            return String.Format("{0},{1},{2},{3},{4},{5}", this.StreetAddress, this.State, this.PostCode, this.City, this.Country, this.Location);
        }
        #endregion local methods
        #region Implementation of IJSONSerializable

        public string JSONName { get { return "__StreetAddressData"; } }

        public JSONObject ToJSON()
        {
            // Keys are shortened: "r" holds State and "co" holds the country's raw name. Latitude
            // and longitude are stored as separate numbers.
            var retValue = new JSONObject {
                                              {"s",StreetAddress},
                                              {"c",City},
                                              {"r",State},
                                              {"p",PostCode},
                                              {"co",CountryToString.GetRawName(Country)},
                                              {"lat",Location.Lat},
                                              {"lon",Location.Lon}
                                          };

            return retValue;
        }

        public void FromJSON(JSONObject source)
        {
            this.StreetAddress = source.Get("s", string.Empty);
            this.City          = source.Get("c", string.Empty);
            this.State         = source.Get("r", string.Empty);
            this.PostCode      = source.Get("p", string.Empty);
            // Missing keys fall back to empty strings or to the components of LatLon.Empty, so a
            // partial object still loads without throwing.
            var lat = source.Get("lat", LatLon.Empty.Lat);
            var lon = source.Get("lon", LatLon.Empty.Lon);

            this.Location = new LatLon ( lat , lon );
            Country country;

            var countryStr = source.Get("co", Country.Unknown.ToString());

            // A country string that fails to parse falls back to Country.Unknown instead of
            // raising an error.
            if ( EnumParser<Enum>.TryParse<Country> ( countryStr, out country ) )
                this.Country = country;
            else
                this.Country = Country.Unknown;
        }
        #endregion
    }
}
