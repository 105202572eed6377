/*
 * A range of house numbers on one street in one city, from first to last number. Equals and
 * GetHashCode use all four fields.
 */
using Zalnetec.Library.Extensions;
using System;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class StreetHousenumberCity : IComparable<StreetHousenumberCity>
    {
        public string Street { get; set; }
        public string City { get; set; }
        public int FromHousenumber { get; set; }
        public int ToHousenumber { get; set; }

        public static StreetHousenumberCity From(Waste.CollectionPoints.CollectionPoint p)
        {
            // A collection point gives a one-number range: its house number converted by ToInt(0),
            // used for both From and To.
            return new StreetHousenumberCity
            {
                City = p.Address.City,
                Street = p.Address.Street,
                FromHousenumber = p.Address.Housenumber.ToInt(0),
                ToHousenumber = p.Address.Housenumber.ToInt(0)
            };
        }

        public int CompareTo(StreetHousenumberCity other)
        {
            // Orders by hash code, so the order follows none of the fields; callers that need
            // address order sort by the fields themselves.
            return this.GetHashCode().CompareTo(other.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is StreetHousenumberCity)
            {
                var other = obj as StreetHousenumberCity;
                return string.Equals(other.City, this.City)
                    && string.Equals(other.Street, this.Street)
                    && other.FromHousenumber.Equals(this.FromHousenumber)
                    && other.ToHousenumber.Equals(this.ToHousenumber);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The hash is built from the same four fields as Equals, so equal entries hash alike.
            // When ClusterAddressListExporter changes ToHousenumber during merging, the entry's
            // hash changes too.
            return (this.City + this.Street + this.FromHousenumber.ToString() + this.ToHousenumber.ToString()).GetHashCode();
        }
    }
}
