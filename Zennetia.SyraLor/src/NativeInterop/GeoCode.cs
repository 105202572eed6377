/*
 * Holds per-region navigation settings in a plain field bag and exposes the static GeoCoder
 * lookups through the IReverseGeocoder interface. The adapter keeps no state of its own. Each
 * method passes its arguments straight to one GeoCoder call and returns that result as is, so
 * handling of null or empty input is left to GeoCoder.
 */
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using static Zennetia.SyraLor.AddressEx;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Util;
using System.Text.RegularExpressions;

namespace NativeInterop
{
    /// <summary>
    /// A field bag with no logic. Convention starts as Unknown and HeadingNames as an empty
    /// dictionary, so both are usable before setup; the other reference fields stay null until
    /// assigned.
    /// </summary>
    internal class NavigationSettings
    {
        public bool                             IsInitialized;
        public Country                          Region;
        public UnitSystem                       Units;
        public SpeedUnit                        SpeedDisplayUnit;
        public DrivingSide                      TrafficSide;
        public SpeedLimitTable                  SpeedLimits;
        public RoutingProfile                   Profile;
        public Lexicon                          Extras;
        public Regex                            AddressPattern;
        public AddressConvention                Convention     = AddressConvention.Unknown;
        public Dictionary<HeadingEnum, string> HeadingNames   = new Dictionary<HeadingEnum, string>();
    }

    internal class GeoCoderAdapter : IReverseGeocoder
    {
        /// <summary>
        /// Each coordinate is looked up in reverse; only addresses in the given country are kept.
        /// </summary>
        public GeocodeAddress[] GetAddresses( LatLon[] coords, Country country ) { return GeoCoder.ForwardGeoCode(coords,country); }

        /// <summary>
        /// The whole array goes to GeoCoder in one call rather than one call per element.
        /// </summary>
        public GeoCodeFull[] LookupBatch( ReverseGeoCodeArgs[] coords ) { return GeoCoder.BulkReverseGeoCodeFull(coords); }

        public Address GetAddress( LatLon coord ) { return GeoCoder.ReverseGeoCode(coord); }

        public GeoCodeFull Lookup( ReverseGeoCodeArgs args ) { return GeoCoder.ReverseGeoCodeFull(args); }

        public GeoCodeFull Lookup( LatLon coord ) { return GeoCoder.ReverseGeoCodeFull(coord); }

        public LogicalStreetLink LookupStreetLink( ReverseGeoCodeArgs args ) { return GeoCoder.ReverseGeoCodeToLink(args); }
    }
}
