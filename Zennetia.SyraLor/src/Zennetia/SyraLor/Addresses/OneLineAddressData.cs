using System;
using System.Collections.Generic;
using System.Globalization;
using NativeInterop;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Addresses
{
    /// <summary>
    /// Address data for a one line address
    /// </summary>
    public class OneLineAddressData : IOneLineAddressData, IJSONSerializable
    {
        /// <summary>
        /// The default constructor gives an empty address, Country.Unknown and LatLon.Empty.
        /// </summary>
        private Country country;
        private LatLon location;

        /// <summary>
        /// Initializes a new instance of the <see cref="OneLineAddressData"/> class.
        /// </summary>
        public OneLineAddressData() : this(string.Empty, Country.Unknown, LatLon.Empty) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="OneLineAddressData"/> class.
        /// </summary>
        /// <param name="address">The full address.</param>
        /// <param name="country">The country.</param>
        public OneLineAddressData(string address, Country country) : this(address, country, LatLon.Empty) {}

        /// <summary>
        /// FullAddress is stored in this dictionary under "FullAddress", which is why it shows up
        /// in Fields and can be read through Get.
        /// </summary>
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="OneLineAddressData"/> class.
        /// </summary>
        /// <param name="address">The full address.</param>
        /// <param name="country">The country.</param>
        /// <param name="location">The location.</param>
        public OneLineAddressData(string address, Country country, LatLon location)
        {
            FullAddress = address;
            Country = country;
            Location = location;
        }

        #region IAddressData

        /// <summary>
        /// Gets the country.
        /// </summary>
        /// <returns>The country of the address.</returns>
        public Country Country
        {
            get { return country; }
            set { country = value; }
        }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <returns>The location of the address. The location may be estimated. </returns>
        public LatLon Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Gets the specified field.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>The value of the field</returns>
        public T Get<T>(string fieldName)
        {
            // Throws KeyNotFoundException for an absent field. Conversion uses the invariant
            // culture so that numeric text parses the same on every machine.
            return (T) Convert.ChangeType(fields[fieldName], typeof (T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <returns>The list of fields that are defined.</returns>
        public IEnumerable<string> Fields
        {
            // Always contains "FullAddress" once any constructor has run, because every
            // constructor sets it.
            get { return fields.Keys; }
        }

        #endregion

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is OneLineAddressData))
                return false;
            var od = obj as OneLineAddressData;
            // Compares the same three values that ToString combines, so equal objects hash alike.
            // The comparison is ordinal and case-sensitive.
            return Country == od.Country && Location == od.Location && FullAddress == od.FullAddress;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashing the string form keeps the hash in step with Equals; a change to ToString
            // also changes hashing.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// The full address, country and location, separated by commas.
        /// </returns>
        public override string ToString()
        {
            // Commas inside FullAddress are not escaped, so this string cannot be split back into
            // its parts reliably.
            return string.Format("{0},{1},{2}", FullAddress, Country, Location);
        }

        /// <summary>
        /// Gets the full address.
        /// </summary>
        /// <returns>
        /// The full address. This may be a multiline address.
        /// </returns>
        public string FullAddress
        {
            // The constructors always set this key, so the getter does not throw on a constructed
            // instance.
            get { return fields["FullAddress"]; }
            set { fields["FullAddress"] = value; }
        }

        public string JSONName
        {
            get { return "__OneLineAddressData"; }
        }

        /// <summary>
        /// Short keys form the wire format: "f" is the address, "c" the raw country name, and "lat"
        /// and "lon" the coordinates. FromJSON must read the same keys.
        /// </summary>
        public JSONObject ToJSON()
        {
            var result = new JSONObject
                             {
                                 {"f", FullAddress},
                                 {"c", CountryToString.GetRawName(Country)},
                                 {"lat", (double?) Location.Lat},
                                 {"lon", (double?) Location.Lon}
                             };
            return result;
        }

        public void FromJSON(JSONObject source)
        {
            FullAddress = source.Get("f", string.Empty);
            // Missing coordinates fall back to LatLon.Empty's components, so an absent location
            // round-trips as empty.
            double lat = source.Get<double>("lat", LatLon.Empty.Lat);
            double lon = source.Get<double>("lon", LatLon.Empty.Lon);
            Location = new LatLon(lat, lon);

            Country c;
            string countryString = source.Get("c", Country.Unknown.ToString());
            // An unparseable or missing country string becomes Country.Unknown instead of
            // throwing.
            if (EnumParser<Enum>.TryParse<Country>(countryString, out c))
                Country = c;
            else Country = Country.Unknown;
        }
    }
}
