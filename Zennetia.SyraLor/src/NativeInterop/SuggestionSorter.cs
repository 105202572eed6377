using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    /// <summary>
    /// Orders and filters autocomplete suggestions.
    /// </summary>
    internal static class SuggestionSorter
    {
        /// <summary>
        /// How far apart two region levels are, capped at MaxDistance.
        /// </summary>
        internal static class LevelDistance
        {
            internal const int MaxDistance = 5;

            internal static int Compute(int level, int regionLevel)
            {
                return Math.Min(Math.Abs(level - regionLevel), MaxDistance);
            }
        }

        /// <summary>
        /// Rates mile marker suggestions: the nearer the found marker is to the asked one, and the
        /// nearer its point to the location hint (when there is one), the higher the confidence.
        /// </summary>
        internal static void FilterMileMarkers(IEnumerable<AutocompleteGeocoderSuggestion> suggestions, AutocompleteQuery query, LatLon locationHint)
        {
            foreach (AutocompleteGeocoderSuggestion suggestion in suggestions)
            {
                if (!suggestion.IsMileMarker)
                    continue;
                double confidence = 1.0 / (1.0 + Math.Abs(suggestion.MileMarkerDistance - query.MileMarker));
                if (locationHint.IsValid && suggestion.Location.IsValid)
                {
                    double kilometres = locationHint.DistanceTo(suggestion.Location, DistanceUnit.KILOMETERS);
                    confidence *= 1.0 / (1.0 + kilometres / 100.0);
                }
                suggestion.Confidence = confidence;
            }
        }

        /// <summary>
        /// The suggestions without repeats, keeping the first of equal ones.
        /// </summary>
        internal static IEnumerable<AutocompleteGeocoderSuggestion> FilterOutDuplicateMileMarkers(IEnumerable<AutocompleteGeocoderSuggestion> suggestions)
        {
            List<AutocompleteGeocoderSuggestion> result = new List<AutocompleteGeocoderSuggestion>();
            foreach (AutocompleteGeocoderSuggestion suggestion in suggestions)
            {
                if (!result.Contains(suggestion))
                    result.Add(suggestion);
            }
            return result;
        }
    }
}
