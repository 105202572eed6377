using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Forward and reverse geocoding. A call goes to the GeoStream server when the current
    /// thread's repository is a GeoStream repository, else to the local geocoder.
    /// </summary>
    public static class GeoCoder
    {
        static GeoStreamRepository RemoteRepository
        {
            get { return Repository.CurrentThreadRepository as GeoStreamRepository; }
        }

        #region Forward geocoding

        /// <summary>
        /// Returns the addresses matching a one line address in the given country.
        /// </summary>
        public static GeocodeAddress[] GeoCode(string address, Country country)
        {
            return GeoCode(new OneLineGeoCodeArgs { OneLineAddress = address, Country = country });
        }

        /// <summary>
        /// Returns the addresses matching the given address parts.
        /// </summary>
        public static GeocodeAddress[] GeoCode(string address, string city, string region, string postalCode, Country country)
        {
            return GeoCode(new StructuredGeoCodeArgs
            {
                Address = address ?? string.Empty,
                City = city ?? string.Empty,
                Region = region ?? string.Empty,
                PostalCode = postalCode ?? string.Empty,
                Country = country
            });
        }

        /// <summary>
        /// Returns the addresses matching the arguments.
        /// </summary>
        public static GeocodeAddress[] GeoCode(GeoCodeArgs args)
        {
            return GetGeoCodeResults(args, null);
        }

        internal static GeocodeAddress[] GetGeoCodeResults(GeoCodeArgs args, GeocodingCancellation.CancelToken cancelToken)
        {
            // The args type picks the GeoCodeOneLine overload.
            return args.GeoCode(cancelToken);
        }

        internal static GeocodeAddress[] GeoCodeOneLine(OneLineGeoCodeArgs args, GeocodingCancellation.CancelToken cancelToken)
        {
            GeoStreamRepository remote = RemoteRepository;
            if (remote != null)
                return GeocodeRequests.GeoCodeOneLine(remote, args);
            return LocalGeoCoder.GeoCode2(args, cancelToken);
        }

        internal static GeocodeAddress[] GeoCodeOneLine(StructuredGeoCodeArgs args, GeocodingCancellation.CancelToken cancelToken)
        {
            GeoStreamRepository remote = RemoteRepository;
            if (remote != null)
                return GeocodeRequests.GeoCodeStructured(remote, args);
            return LocalGeoCoder.GeoCode2(args, cancelToken);
        }

        internal static GeocodeAddress[] GeoCodeOneLine(ExtendedStructuredGeoCodeArgs args, GeocodingCancellation.CancelToken cancelToken)
        {
            GeoStreamRepository remote = RemoteRepository;
            if (remote != null)
                return GeocodeRequests.GeoCodeExtendedStructured(remote, args);
            return LocalGeoCoder.GeoCode3(args, cancelToken);
        }

        /// <summary>
        /// The addresses at the given coordinates, one for each coordinate whose reverse lookup
        /// finds an address in the country.
        /// </summary>
        internal static GeocodeAddress[] ForwardGeoCode(LatLon[] coords, Country country)
        {
            ReverseGeoCodeArgs[] args = new ReverseGeoCodeArgs[coords.Length];
            for (int i = 0; i < coords.Length; i++)
                args[i] = new ReverseGeoCodeArgs(coords[i]);
            GeoCodeFull[] found = BulkReverseGeoCodeFull(args);

            List<GeocodeAddress> result = new List<GeocodeAddress>();
            for (int i = 0; i < coords.Length; i++)
            {
                Address address = found[i] != null ? found[i].Address : null;
                if (address != null && address.Country == country)
                    result.Add(new HMMGeocodeAddress(address.PrimaryName, address.City, address.Region, address.PostalCode, country, coords[i]) { Number = address.Number });
            }
            return result.ToArray();
        }

        /// <summary>
        /// Shortens a state name to its abbreviation where the country has them.
        /// </summary>
        public static string ShortenState(string state, Country country)
        {
            return GeoCoderInt.ShortenState(state, country);
        }

        #endregion

        #region Reverse geocoding

        /// <summary>
        /// The address at the given location, or null.
        /// </summary>
        public static Address ReverseGeoCode(LatLon location)
        {
            GeoStreamRepository remote = RemoteRepository;
            if (remote != null)
                return GeocodeRequests.ReverseGeoCode(remote, location);
            return LocalGeoCoder.ReverseGeoCode2(new ReverseGeoCodeArgs(location));
        }

        /// <summary>
        /// Everything known about the given location, or null.
        /// </summary>
        public static GeoCodeFull ReverseGeoCodeFull(LatLon location)
        {
            return ReverseGeoCodeFull(new ReverseGeoCodeArgs(location));
        }

        /// <summary>
        /// Everything known about the location of the arguments, or null.
        /// </summary>
        public static GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args)
        {
            GeoStreamRepository remote = RemoteRepository;
            if (remote != null)
                return GeocodeRequests.ReverseGeoCodeFull(remote, args);
            return LocalGeoCoder.ReverseGeoCodeFull(args);
        }

        /// <summary>
        /// ReverseGeoCodeFull for many locations; on a GeoStream server in one batch.
        /// </summary>
        public static GeoCodeFull[] BulkReverseGeoCodeFull(ReverseGeoCodeArgs[] args)
        {
            GeoStreamRepository remote = RemoteRepository;
            if (remote != null)
                return GeocodeRequests.BulkReverseGeoCodeFull(remote, args);
            GeoCodeFull[] result = new GeoCodeFull[args.Length];
            for (int i = 0; i < args.Length; i++)
                result[i] = LocalGeoCoder.ReverseGeoCodeFull(args[i]);
            return result;
        }

        /// <summary>
        /// The street link at the location of the arguments, or null.
        /// </summary>
        public static LogicalStreetLink ReverseGeoCodeToLink(ReverseGeoCodeArgs args)
        {
            GeoStreamRepository remote = RemoteRepository;
            if (remote != null)
                return GeocodeRequests.ReverseGeoCodeToLink(remote, args);
            return LocalGeoCoder.ReverseGeoCodeStreetLink(args);
        }

        #endregion
    }
}
