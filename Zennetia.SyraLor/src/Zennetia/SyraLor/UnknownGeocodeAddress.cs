/*
 * Holds a result for a country without a dedicated layout as five plain strings: street, suburb,
 * city, region and postcode. The constructor stores them in the same order as the names GetFields
 * returns, and each overriding property reads its value back through the inherited string indexer.
 */
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    [Zennetia.SyraLor.Internal.JSONSerializable]
    public class UnknownGeocodeAddress : Zennetia.SyraLor.GeocodeAddress
    {
        private UnknownGeocodeAddress() {
        }

        /// <summary>
        /// Values are stored as given, including null or empty strings.
        /// </summary>
        internal UnknownGeocodeAddress(string street, string suburb, string city, string region, string postcode) : base(5)
        {
            this.m_values[0] = street;
            this.m_values[1] = suburb;
            this.m_values[2] = city;
            this.m_values[3] = region;
            this.m_values[4] = postcode;
        }

        public override string[] GetFields(string lang)
        {
            // The language is ignored; the order must match the constructor's slot order.
            return new string[] {
                "street",
                "suburb",
                "city",
                "region",
                "postcode"
            };
        }

        public override string Street {
            get {
                return this["street"];
            }
        }

        public override string City {
            get {
                return this["city"];
            }
        }

        public override string[] Subregions {
            get {
                // The suburb becomes the only subregion; when it is null or empty, the result is
                // an empty array, so GetStructuredAddress and the collation keys skip it.
                string text = this["suburb"];
                if (string.IsNullOrEmpty(text)) {
                    return new string[0];
                }
                return new string[] {
                    text
                };
            }
        }

        public override string Region {
            get {
                return this["region"];
            }
        }

        public override string PostalCode {
            get {
                return this["postcode"];
            }
            internal set {
                this["postcode"] = value;
            }
        }
    }
}
