/*
 * Maps autocomplete geocoder suggestions onto location-search suggestions and translates a
 * search's requested result types into the geocoder's exclusion flags. ToLocationSuggestions
 * converts each suggestion's result type first, because RegionLevel, StreetName, Regions and
 * Subregions each depend on that type. When street data is present, a street link is attached
 * after the object is built. GetExcludedResults works the other way round, starting from no
 * exclusions and adding one flag for each result type the caller did not ask for.
 */
using Zennetia.SyraLor.Util;
using System.Linq;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.IO;

namespace NativeInterop
{
    internal class SuggestionConverter
    {
        public static LocationSearchSuggestion[] ToLocationSuggestions(AutocompleteGeocoderSuggestion[] suggestions)
        {
            return suggestions.ConvertAll(suggestion =>
                                                    {
                                                        // The converted type is computed before the
                                                        // initializer because RegionLevel keeps the
                                                        // suggestion's level only for Region results and is
                                                        // -999 for every other type.
                                                        var resultType = ToSearchResultType(suggestion.ResultType);
                                                        var locationSuggestion = new LocationSearchSuggestion
                                                        {
                                                            Name = suggestion.Name,
                                                            ResultType = resultType,
                                                            Location = suggestion.Location,
                                                            Intersection = suggestion.Intersection,
                                                            BoundingBox = suggestion.BoundingBox,
                                                            Confidence = suggestion.Confidence,
                                                            StreetNumberFull = suggestion.StreetNumberFull,
                                                            StreetName = GetStreetName(suggestion),
                                                            Regions = GetRegions(suggestion),
                                                            Subregions = GetSubregions(suggestion),
                                                            RegionLevel = resultType == LocationSearch.ResultType.Region ? suggestion.RegionLevel : -999,
                                                            PostCode = suggestion.PostCode,
                                                            Country = suggestion.Country,
                                                            DisplayText = suggestion.FormattedAddress,
                                                            DisplayTextWithCountry = suggestion.FormattedAddressWithCountry,
                                                            Address = suggestion.Address,
                                                            Units = suggestion.Units,
                                                            StreetNumber = suggestion.StreetNumber,
                                                        };

                                                        // A link is only set when street data exists; it is
                                                        // built from both the short and full street number.
                                                        if (suggestion.StreetData != null)
                                                        {
                                                            var link = suggestion.StreetData.GetStreetLink(suggestion.StreetNumber, suggestion.StreetNumberFull);
                                                            locationSuggestion.SetLink(link);
                                                        }
                                                        return locationSuggestion;
                                                    });
        }

        private static LocationSearch.ResultType ToSearchResultType(AutocompleteGeocoder.ResultType resultType)
        {
            // Region and PostCode map directly; every other value, MileMarker included, falls
            // through to Street.
            switch (resultType)
            {
                case AutocompleteGeocoder.ResultType.Region:
                    return LocationSearch.ResultType.Region;
                case AutocompleteGeocoder.ResultType.PostCode:
                    return LocationSearch.ResultType.PostCode;
                default:
                    return LocationSearch.ResultType.Street;
            }
        }

        private static string GetStreetName(AutocompleteGeocoderSuggestion suggestion)
        {
            // Only Street and MileMarker results report their Name as a street name; Region and
            // PostCode results get null, so their names are not shown as streets.
            var hasStreetName =  suggestion.ResultType == AutocompleteGeocoder.ResultType.Street ||
                                 suggestion.ResultType == AutocompleteGeocoder.ResultType.MileMarker;
            if (!hasStreetName)
                return null;

            return suggestion.Name;

        }
        private static string[] GetRegions(AutocompleteGeocoderSuggestion suggestion)
        {
            // A Region result with non-negative level puts its own name first, e.g. Name "X" with
            // Regions ["Y"] gives ["X","Y"]; every other result passes Regions through unchanged.
            return (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region) && (suggestion.RegionLevel >= 0) ? ArrayUtils.Concat(new[] {suggestion.Name},suggestion.Regions) : suggestion.Regions;
        }
        private static string[] GetSubregions(AutocompleteGeocoderSuggestion suggestion)
        {
            // A Region result with negative level lands here instead of in Regions, with its name
            // first; a null Subregions is replaced by an empty array in both branches.
            return (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region) && (suggestion.RegionLevel < 0) ?
                ArrayUtils.Concat(new[]{suggestion.Name}, suggestion.Subregions == null ? new string[0] : suggestion.Subregions) :
                suggestion.Subregions??new string[0];
        }

        public static AutocompleteGeocoder.ExcludedResults GetExcludedResults(LocationSearchBaseArgs args)
        {
            var excluded = AutocompleteGeocoder.ExcludedResults.None;

            // Each requested type that is missing from the flag set adds its exclusion. E.g.
            // ResultTypes Region|Street leaves only PostCodes excluded, while no requested types
            // exclude all three.
            if ((args.ResultTypes & LocationSearch.ResultType.Region) == 0)
                excluded |= AutocompleteGeocoder.ExcludedResults.Regions;

            if ((args.ResultTypes & LocationSearch.ResultType.Street) == 0)
                excluded |= AutocompleteGeocoder.ExcludedResults.Streets;

            if ((args.ResultTypes & LocationSearch.ResultType.PostCode) == 0)
                excluded |= AutocompleteGeocoder.ExcludedResults.PostCodes;

            return excluded;
        }
    }
}
