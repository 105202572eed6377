/*
 * Supplies the POI half of a relative search. The base class finds the inner places, and for each
 * one this class looks up POIs of the types named by the outer query. It searches inside the
 * place's bounding box for "in" queries and around its point otherwise, then scores the POIs by
 * how they overlap the inner location.
 */
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor;

namespace NativeInterop
{
    // Represents a search for points of interest in or near the inner locations
    internal class LocalRelativePoiSearchOperation : RelativeSearchOperation
    {
        /// <summary>
        /// Filled by PrepareForQuery before any inner search runs, and read by each call to
        /// SearchNearInnerSuggestion.
        /// </summary>
        private PoiType[] poiTypes;

        public LocalRelativePoiSearchOperation(LocationSearchArgs args)
               : base(args)
        { }

        protected override bool PrepareForQuery(string outerQuery)
        {
            poiTypes = PoiTypesForOuterQuery(outerQuery);
            // If no POI type matches, the base class returns no suggestions without running the
            // inner search.
            return poiTypes.Length > 0;
        }

        protected override LocationSearchSuggestion[] SearchNearInnerSuggestion(string outerQuery,
                                                LocationSearchSuggestion innerSuggestion,
                                                RelativeSource.RelativeQueryType relativeType)
        {
            LocationSearchSuggestion[] outerSuggestions;
            if (relativeType == RelativeSource.RelativeQueryType.In && innerSuggestion.BoundingBox != null)
            {
                // A null query means POIs are chosen by type alone within the box.
                outerSuggestions = PoiLookup.SearchSuggestions(null, innerSuggestion.BoundingBox, poiTypes, SearchArgs.Countries,
                    SearchArgs.ResultsLimit, LocationSearch.ResultType.RelativeLocalPointOfInterest, SearchArgs.SearchDepth);
            }
            else // near
            {
                // Near queries, and In queries whose inner place has no box, search around the
                // inner point. That point falls back to the box centre when the place has no
                // location.
                LatLon innerCenter = GetSuggestionLocation(innerSuggestion);
                outerSuggestions = PoiLookup.SearchSuggestions(null, innerCenter, poiTypes,
                    SearchArgs.Countries, SearchArgs.ResultsLimit, LocationSearch.ResultType.RelativeLocalPointOfInterest,
                    SearchArgs.SearchDepth);
            }
            return outerSuggestions;
        }

        protected override double GetOuterConfidence(LocationSearchSuggestion outerSuggestion, BoundingBox innerSuggestionLocation)
        {
            // try confidence calculation by overlapping LocalPOIs
            return PoiLookup.ComputeConfidence(outerSuggestion.Name, outerSuggestion.Location, null, innerSuggestionLocation);
        }

        public override bool TryCancel() { return base.TryCancel(); }
    }
}
