/*
 * Builds a US result from a native geocoder record into four slots, street, city, state and ZIP
 * code, in the same order as the names GetFields returns, so the inherited indexers and the
 * overriding properties reach the right values. File-type flags of the record decide how the state
 * and the postcode are read. A street offset is kept only when it is a real one, and that gives
 * the base class a segment for AddressRanges.
 */
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    [Zennetia.SyraLor.Internal.JSONSerializable]
    public class USGeocodeAddress : Zennetia.SyraLor.GeocodeAddress
    {
        internal USGeocodeAddress(gb_geocode_addr address) : base(4)
        {
            this.m_values[0] = StringUtil.ReadGBString(address.street);
            this.m_values[1] = StringUtil.ReadGBString(address.city);
            // With either flag the state is read in full; otherwise exactly two characters are
            // read.
            if ((address.file_type & Zennetia.SyraLor.Internal.CountryFileStructure.HasRegionCount) != 0 || (address.file_type & Zennetia.SyraLor.Internal.CountryFileStructure.FullStateNames) != 0) {
                this.m_values[2] = this.MarshalString(address.state);
            } else {
                this.m_values[2] = this.MarshalString(address.state, 2);
            }
            if ((address.file_type & Zennetia.SyraLor.Internal.CountryFileStructure.PCStringFollow) != 0) {
                this.m_values[3] = this.MarshalString(address.post_code);
            } else {
                // Without a postcode string, the numeric ZIP is padded to five digits: 2134
                // becomes "02134".
                this.m_values[3] = address.zip.ToString("00000");
            }
            // When the offset is Unknown or Empty, StreetOffsets stays null and AddressRanges has
            // nothing to load.
            if (address.street_offset != Zennetia.SyraLor.FeatureInfo.Unknown && address.street_offset != Zennetia.SyraLor.FeatureInfo.Empty) {
                this.StreetOffsets = new System.Collections.Generic.List<FeatureInfo>();
                this.StreetOffsets.Add(address.street_offset);
            }
        }

        /// <summary>
        /// Leaves m_values null, so field access needs the values to be assigned later.
        /// </summary>
        private USGeocodeAddress() {
        }

        /// <summary>
        /// The language is ignored; the order here must match the slots filled by the constructor.
        /// </summary>
        public override string[] GetFields(string lang)
        {
            return new string[] {
                "street",
                "city",
                "state",
                "zipcode"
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
                // US results carry no subregions, so an empty array is returned.
                return new string[0];
            }
        }

        public override string Region {
            get {
                return this["state"];
            }
        }

        public override string PostalCode {
            get {
                return this["zipcode"];
            }
            internal set {
                this["zipcode"] = value;
            }
        }
    }
}
