using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
namespace NativeInterop {
    class LocalPoiCategorySearchSource:LocationSearchSource {
        const int MinimumQueryLength = 3; 
        public LocalPoiCategorySearchSource() {
        }

        public override Zennetia.SyraLor.Geocoding.LocationSearchOperation CreateSearchOperation(Zennetia.SyraLor.Geocoding.LocationSearchBaseArgs args) {
            // Args that are not LocationSearchArgs reach the operation as null.
            return new PoiSearchOperation(args as LocationSearchArgs);
        }

        public override bool IsApplicableToSearch(Zennetia.SyraLor.Geocoding.LocationSearchBaseArgs args) {
            LocationSearchArgs searchArgs = args as LocationSearchArgs;
            // Accepts only LocationSearchArgs with a location hint and a query of at least
            // MinimumQueryLength characters after trimming; "  ab " is rejected.
            // A null Query would throw rather than return false.
            return searchArgs != null && (args.LocationHint != LatLon.Empty && !(searchArgs.Query.Trim().Length < MinimumQueryLength));
        }

        public override Zennetia.SyraLor.Geocoding.LocationSearch.ResultType HandledResultTypes
        {
            get { return LocationSearch.ResultType.PointOfInterestCategory; }
        }

        public override int PriorityForSearch(Zennetia.SyraLor.Geocoding.LocationSearchBaseArgs args) {
            return 60;
        }

        public override string Name {
            get { return "LocalPOICategory"; }
        }
    }
}
