/*
 * Holds search options: target countries, a location hint, a timeout and a cap on the number of
 * results.
 */
using System;

namespace Zennetia.SyraLor.Geocoding
{
    public interface ISearchArgs
    {
        Country[] Countries { get; set; }

        LatLon LocationHint { get; set; }

        TimeSpan Timeout { get; set; }

        int ResultsLimit { get; set; }
    }
}
