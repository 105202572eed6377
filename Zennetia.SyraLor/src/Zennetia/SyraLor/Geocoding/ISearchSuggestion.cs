/*
 * Describes one search suggestion with its name, confidence, location, bounds, street number in
 * numeric and full text, regions, postcode, country and the underlying address data.
 */
using Zennetia.SyraLor.Addresses;

namespace Zennetia.SyraLor.Geocoding
{
    public interface ISearchSuggestion
    {
        string Name { get; }

        double Confidence { get; }

        LatLon Location { get; }

        LatLon Intersection { get; }

        BoundingBox BoundingBox { get; }

        int StreetNumber { get; }

        string StreetNumberFull { get; }

        string[] Regions { get; }

        string[] Subregions { get; }

        string PostCode { get; }

        Country Country { get; }

        int RegionLevel { get; }

        IAddressData Address { get; }

        string ToString();
    }
}
