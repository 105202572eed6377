/*
 * Claims queries that are just two signed decimal numbers separated by a comma and hands them to a
 * CoordinatesSearchOperation. It asks that every other result type be ignored for such searches.
 */
using System;
using Zennetia.SyraLor.Geocoding;
using System.Text.RegularExpressions;

namespace NativeInterop
{
    // finds coordinates in the format '{latitude},{longitude}' and reverse geocodes them.
    internal class CoordinatesSearchSource : LocationSearchSource
    {
        /// <summary>
        /// Allows surrounding spaces, an optional minus sign and an optional fraction: " -33.92 ,
        /// 18.42 " matches, but ".5,1" and "1e3,2" do not.
        /// </summary>
        private static Regex coordinatesPattern = new Regex(@"^\s*-?\d+(\.\d*)?\s*,\s*-?\d+(\.\d*)?\s*$");
        
        public CoordinatesSearchSource() : base() { }
        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args)
        {
            return new CoordinatesSearchOperation(args as LocationSearchArgs);
        }
        public override bool IsApplicableToSearch(LocationSearchBaseArgs args)
        {
            if (args is LocationSearchArgs)
            {
                LocationSearchArgs n_args = args as LocationSearchArgs;
                return coordinatesPattern.Match(n_args.Query).Success;
            }
            return false;
        }
        public override LocationSearch.ResultType HandledResultTypes { get { return LocationSearch.ResultType.ReverseGeocode; } }
        /// <summary>
        /// Fixed at 90, above the 70 of relative sources and the 60 of local POI search.
        /// </summary>
        public override int PriorityForSearch(LocationSearchBaseArgs args) { return 90; }
        public override LocationSearch.ResultType GetIgnoredTypesForMatchingSearches(LocationSearchBaseArgs args)
        {
            return LocationSearch.ResultType.All &~LocationSearch.ResultType.ReverseGeocode;
        }
        public override String Name { get { return "ReverseGeocode"; } }
    }
}
