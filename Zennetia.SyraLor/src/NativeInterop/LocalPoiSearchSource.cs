/*
 * Offers a local point of interest search when the query is long enough and a location hint is
 * present, and creates a LocalPoiSearchOperation to run it.
 */
using System;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor;
using System.Windows.Forms;

namespace NativeInterop
{
    // find local Point of Interest (POI) matches
    internal class LocalPoiSearchSource : LocationSearchSource
    {
        const int
        MinQueryLength = 3;

        public LocalPoiSearchSource() : base() { }
        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args)
        {
            return new LocalPoiSearchOperation(args as LocationSearchArgs);
        }
        public override bool IsApplicableToSearch(LocationSearchBaseArgs args)
        {
            if (args is LocationSearchArgs)
            {
                LocationSearchArgs n_args = args as LocationSearchArgs;
                // Both conditions are needed: a hint other than LatLon.Empty, and at least 3
                // non-blank characters. "ab " is rejected while "bar" passes.
                return (args.LocationHint != LatLon.Empty) && (n_args.Query.Trim().Length >= MinQueryLength);
            }
            return false;
        }
        public override LocationSearch.ResultType HandledResultTypes { get { return LocationSearch.ResultType.IndividualPointOfInterest; } }
        /// <summary>
        /// Fixed at 60, below the coordinate and relative sources.
        /// </summary>
        public override int PriorityForSearch(LocationSearchBaseArgs args) { return 60; }
        public override String Name { get { return "LocalPOI"; } }
    }
}
