/*
 * Turns a "latitude,longitude" query into at most one suggestion. The query is parsed into a
 * LatLon and reverse geocoded. The result is classed as a street, a crossroads or a bare
 * coordinate, and the class drops to a bare coordinate when the caller's ResultTypes do not allow
 * it. The search runs synchronously and always reports SearchCompleted, with an empty list when
 * the query is not a valid coordinate.
 */
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    // Represents a search that reverse geocodes a coordinate query
    internal class CoordinatesSearchOperation : LocationSearchOperation
    {
        private LocationSearchArgs searchArgs;
        const double StreetConfidence = 1.0;
        const double CoordinateConfidence = 0.95;
        public CoordinatesSearchOperation(LocationSearchArgs args)
        {
            searchArgs = args;
        }

        public override LocationSearchResult FindResults()
        {
            // Stays empty if the location is invalid or a FormatException is thrown anywhere in
            // the try block, which gives a completed search with no suggestions.
            LocationSearchSuggestion[] suggestions = new LocationSearchSuggestion[] { };
            try
            {
                LatLon location = new LatLon(searchArgs.Query);
                if (location.IsValid)
                {
                    GeoCodeFull gcFull = GeoCoder.ReverseGeoCodeFull(location);
                    // No geocoded address gives ReverseGeocode, an address with an empty
                    // PrimaryName gives Crossroads, and any other address gives Street.
                    LocationSearch.ResultType resultType = (gcFull == null || gcFull.Address == null) ?
                        LocationSearch.ResultType.ReverseGeocode
                            : ((String.IsNullOrEmpty(gcFull.Address.PrimaryName))?LocationSearch.ResultType.Crossroads : LocationSearch.ResultType.Street);

                    // ResultTypes is a bit mask, so a request that allows only ReverseGeocode
                    // turns a Street match into a plain coordinate result.
                    if ((searchArgs.ResultTypes & resultType) == 0)
                    {
                        resultType = LocationSearch.ResultType.ReverseGeocode;
                    }

                    LocationSearchSuggestion suggestion;
                    // gcFull and its Address are non-null here, because only those cases pick a
                    // type other than ReverseGeocode.
                    if (resultType != LocationSearch.ResultType.ReverseGeocode)
                    {
                        Address gcAddress = gcFull.Address;
                        // Address-based result with full confidence. StreetName is filled only for
                        // Street, so a Crossroads suggestion carries the intersection and region
                        // fields but no street name.
                        suggestion = new LocationSearchSuggestion()
                        {
                            ResultType = resultType,
                            Location = location,
                            Intersection = gcFull.Intersection,
                            Confidence = 1.0,
                            StreetNumberFull = gcAddress.StreetNumberFull,
                            StreetNumber = gcAddress.Number,
                            StreetName = (resultType == LocationSearch.ResultType.Street) ? gcAddress.PrimaryName : null,
                            Regions = gcAddress.Regions,
                            Subregions = gcAddress.SubRegions,
                            PostCode = gcAddress.PostalCode,
                            Country = gcAddress.Country,
                            DisplayText = gcAddress.FormattedAddress,
                            DisplayTextWithCountry = gcAddress.ToString(),
                            Address = gcAddress.ToGeocodeResult().FoundAddress
                        };
                        suggestion.SetLink(gcFull.StreetLink);
                        suggestion.SetNameFromOtherFields();
                    }
                    else
                    {
                        // Coordinate-only result, scored just below an address match, with the
                        // coordinates as its display text.
                        suggestion = new LocationSearchSuggestion()
                        {
                            ResultType = resultType,
                            Location = location,
                            Confidence = CoordinateConfidence,
                            DisplayText = location.ToString(),
                            DisplayTextWithCountry = location.ToString()
                        };
                    }
                    suggestions = new LocationSearchSuggestion[] { suggestion };
                }
            }
            catch (System.FormatException) { }


            return new LocationSearchResult()
            {
                Suggestions = suggestions,
                Errors = new string[0],
                Status = SearchResult.SearchCompleted
            };
        }

        /// <summary>
        /// Nothing runs in the background, so there is nothing to stop and true is returned.
        /// </summary>
        public override bool TryCancel() { return true; }
    }
}
