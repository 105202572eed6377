/*
 * Defines two geocoding contracts. IGeoCoder parses an address for one country into native address
 * records paired with street matches, and builds a result from one record. IGeoCoderIntDesktop
 * runs geocoding through query callbacks, with optional searchers and cancellation. It also
 * prepares records, splits street names and turns matches into records.
 */
using System.Runtime.InteropServices;

namespace Zennetia.SyraLor.Internal
{
    public interface IGeoCoder
    {
        Country Country { get; }
        /// <summary>
        /// Both arrays are passed by ref, so an implementation may replace them rather than only
        /// fill them.
        /// </summary>
        void Parse(string address, ref gb_geocode_addr[] search, ref StreetAddressMatch[] searchMatch);
        GeocodeAddress CreateAddress(gb_geocode_addr address);
    }

    [ComVisible(false)]
    [Unobfuscated]
    interface IGeoCoderIntDesktop
    {
        GeocodeAddress[] GeoCode(NativeInterop.AddressSearchCallback getquery);
        GeocodeAddress[] GeoCode(NativeInterop.AddressSearchCallback getquery, NativeInterop.GeocodingCancellation.CancelToken cancelToken);
        GeocodeAddress[] GeoCode(NativeInterop.AddressSearchCallback getquery, NativeInterop.NativeGeocodeCallback searcher);
        GeocodeAddress[] GeoCode(NativeInterop.AddressSearchCallback getquery, NativeInterop.NativeGeocodeCallback searcher, NativeInterop.GeocodingCancellation.CancelToken cancelToken);
        gb_geocode_addr[] Prepare(
            string address,
            out StreetAddressMatch[] matches,
            Country country,
            bool noStreet,
            int[] searchArray);

        [Unobfuscated]
        StreetParseResult SplitStreetName(string address, bool need_rest, bool allowNumber, Country country);
        gb_geocode_addr SamToGeocode(StreetAddressMatch sam);
        void AddBackupCrossMatches(StreetAddressMatch match, Country country, System.Collections.Generic.List<StreetAddressMatch> matches, System.Collections.Generic.List<gb_geocode_addr> addrs);
    }
}
