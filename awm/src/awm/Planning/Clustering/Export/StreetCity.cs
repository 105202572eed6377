/*
 * Key for a street in a city, used to group, deduplicate and sort addresses. Equality compares
 * both fields, while hashing and ordering use the two strings joined.
 */
using System;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class StreetCity : IComparable<StreetCity>
    {
        public string City { get; set; }
        public string Street { get; set; }

        public override bool Equals(object obj)
        {
            // Either field may be null; a null field equals only another null field.
            return obj is StreetCity && string.Equals(City, (obj as StreetCity).City) && string.Equals(Street, (obj as StreetCity).Street);
        }

        public override int GetHashCode()
        {
            // Equal keys join to the same string, so their hashes match; null fields join as
            // empty.
            return (City + Street).GetHashCode();
        }

        public int CompareTo(StreetCity other)
        {
            // The join has no separator, so city "Au" with street "b" compares like "Aub".
            return String.Concat(this.City, this.Street).CompareTo(String.Concat(other.City, other.Street));
        }
    }
}
