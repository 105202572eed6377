/*
 * Defines an external geocoder configured through a string argument dictionary; it resolves a
 * free-form address, or one split into city, region and postal code, into an array of results for
 * a country.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geocoding
{
    [Unobfuscated]
    internal interface IExternalGeocoder
    {
        [Unobfuscated]
        Dictionary<string, string> Arguments { get; }

        [Unobfuscated]
        GeocodeAddress[] Geocode(string address, Country cntry);

        [Unobfuscated]
        GeocodeAddress[] Geocode(string address, string city, string region, string postalCode, Country country);
    }
}
