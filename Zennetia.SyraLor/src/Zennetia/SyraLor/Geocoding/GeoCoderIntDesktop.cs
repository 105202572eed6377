using System;
using System.Collections.Generic;
using System.Text;
using NativeInterop;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// The geocoder of a local repository: parses an address with the country's parser and looks
    /// the parsed addresses up in the repository's data through the native geocoder.
    /// </summary>
    internal class GeoCoderIntDesktop : IGeoCoderIntDesktop
    {
        private static readonly GeoCoderIntDesktop instance = new GeoCoderIntDesktop();

        internal static GeoCoderIntDesktop Instance
        {
            get { return instance; }
        }

        public GeocodeAddress[] GeoCode(AddressSearchCallback getquery)
        {
            return GeoCode(getquery, SearchDatabase, null);
        }

        public GeocodeAddress[] GeoCode(AddressSearchCallback getquery, GeocodingCancellation.CancelToken cancelToken)
        {
            return GeoCode(getquery, SearchDatabase, cancelToken);
        }

        public GeocodeAddress[] GeoCode(AddressSearchCallback getquery, NativeGeocodeCallback searcher)
        {
            return GeoCode(getquery, searcher, null);
        }

        /// <summary>
        /// Asks getquery for the parsed addresses and searches each with searcher, in order,
        /// until the token is cancelled. The found addresses are made by the country's parser.
        /// </summary>
        public GeocodeAddress[] GeoCode(AddressSearchCallback getquery, NativeGeocodeCallback searcher, GeocodingCancellation.CancelToken cancelToken)
        {
            gb_geocode_addr[] addresses;
            StreetAddressMatch[] matches;
            IGeoCoder coder;
            int[] searchArray;
            Country country;
            getquery(out addresses, out matches, out coder, out searchArray, out country);

            List<GeocodeAddress> result = new List<GeocodeAddress>();
            if (addresses == null || coder == null)
                return result.ToArray();

            IntPtr allocator = NativeMethods.CreateGeocoderAllocator();
            try
            {
                foreach (gb_geocode_addr address in addresses)
                {
                    if (cancelToken != null && cancelToken.IsCancelled)
                        break;
                    foreach (gb_geocode_addr found in searcher(SearchTypeOf(address), allocator, searchArray, address, cancelToken))
                    {
                        GeocodeAddress geocoded = coder.CreateAddress(found);
                        if (geocoded != null)
                            result.Add(geocoded);
                    }
                }
            }
            finally
            {
                NativeMethods.DeleteGeocoderAllocator(allocator);
            }
            return result.ToArray();
        }

        /// <summary>
        /// A street search when the address has a street, else a city search, else a postcode
        /// search; without a house number the NONUM variant.
        /// </summary>
        private static SEARCH_TYPE SearchTypeOf(gb_geocode_addr address)
        {
            bool hasNumber = address.number > 0;
            if (address.street != IntPtr.Zero)
                return hasNumber ? SEARCH_TYPE.STREET : SEARCH_TYPE.STREET_NONUM;
            if (address.city != IntPtr.Zero)
                return hasNumber ? SEARCH_TYPE.CITY : SEARCH_TYPE.CITY_NONUM;
            return hasNumber ? SEARCH_TYPE.ZIP : SEARCH_TYPE.ZIP_NONUM;
        }

        /// <summary>
        /// Looks one parsed address up in the given files through the native geocoder.
        /// </summary>
        internal static unsafe gb_geocode_addr[] SearchDatabase(SEARCH_TYPE type, IntPtr allocator, int[] files, gb_geocode_addr query, GeocodingCancellation.CancelToken cancelToken)
        {
            if (cancelToken != null && cancelToken.IsCancelled)
                return new gb_geocode_addr[0];

            int[] searchFiles = files ?? new[] { -1 };
            fixed (int* filesPtr = searchFiles)
            {
                gb_geocode_addr* found = null;
                int count = NativeMethods.Geocode(allocator, ref query, filesPtr, &found, type, 0, IntPtr.Zero);
                gb_geocode_addr[] result = new gb_geocode_addr[Math.Max(0, count)];
                for (int i = 0; i < result.Length; i++)
                    result[i] = found[i];
                return result;
            }
        }

        /// <summary>
        /// Parses an address with the country's parser. With noStreet the street is dropped, so
        /// only the city or postcode is searched.
        /// </summary>
        public gb_geocode_addr[] Prepare(string address, out StreetAddressMatch[] matches, Country country, bool noStreet, int[] searchArray)
        {
            IGeoCoder coder = GetParser(country);
            gb_geocode_addr[] search = null;
            StreetAddressMatch[] searchMatch = null;
            coder.Parse(address, ref search, ref searchMatch);
            search = search ?? new gb_geocode_addr[0];
            matches = searchMatch ?? new StreetAddressMatch[0];
            if (noStreet)
            {
                for (int i = 0; i < search.Length; i++)
                    search[i].street = IntPtr.Zero;
            }
            return search;
        }

        /// <summary>
        /// Splits a street name (and with allowNumber a house number) off the start of the
        /// address; with need_rest the text after the street is returned too.
        /// </summary>
        public StreetParseResult SplitStreetName(string address, bool need_rest, bool allowNumber, Country country)
        {
            gb_geocode_addr[] search = null;
            StreetAddressMatch[] matches = null;
            GetParser(country).Parse(address, ref search, ref matches);

            List<StreetAddressMatch> streets = new List<StreetAddressMatch>();
            foreach (StreetAddressMatch match in matches ?? new StreetAddressMatch[0])
            {
                if (string.IsNullOrEmpty(match.name))
                    continue;
                StreetAddressMatch street = new StreetAddressMatch(match);
                if (!allowNumber)
                    street.number = 0;
                streets.Add(street);
            }

            StreetParseResult result = new StreetParseResult { StreetAddressMatches = streets.ToArray() };
            if (need_rest)
            {
                result.AddressPartFollowingStreet = string.Empty;
                if (streets.Count > 0)
                {
                    string street = FullStreetName(streets[0]);
                    int at = address.IndexOf(street, StringComparison.OrdinalIgnoreCase);
                    if (at >= 0)
                        result.AddressPartFollowingStreet = address.Substring(at + street.Length).Trim(' ', ',');
                }
            }
            return result;
        }

        gb_geocode_addr IGeoCoderIntDesktop.SamToGeocode(StreetAddressMatch sam)
        {
            return SamToGeocode(sam);
        }

        /// <summary>
        /// The native search record of a parsed address.
        /// </summary>
        internal static gb_geocode_addr SamToGeocode(StreetAddressMatch sam)
        {
            gb_geocode_addr address = new gb_geocode_addr();
            address.file_no = sam.fileNo;
            address.number = sam.number;
            string street = FullStreetName(sam);
            address.street = street.Length > 0 ? StringUtil.ToNativeUtf8(street) : IntPtr.Zero;
            address.city = string.IsNullOrEmpty(sam.city) ? IntPtr.Zero : StringUtil.ToNativeUtf8(sam.city);
            address.state = string.IsNullOrEmpty(sam.region) ? IntPtr.Zero : StringUtil.ToNativeUtf8(sam.region);
            address.post_code = string.IsNullOrEmpty(sam.postcode) ? IntPtr.Zero : StringUtil.ToNativeUtf8(sam.postcode);
            return address;
        }

        /// <summary>
        /// Adds each cross street of the match as a backup match and search record.
        /// </summary>
        public void AddBackupCrossMatches(StreetAddressMatch match, Country country, List<StreetAddressMatch> matches, List<gb_geocode_addr> addrs)
        {
            if (match.cross_street == null)
                return;
            foreach (StreetAddressMatch cross in match.cross_street)
            {
                StreetAddressMatch backup = new StreetAddressMatch(cross);
                backup.backup = true;
                if (string.IsNullOrEmpty(backup.city))
                    backup.city = match.city;
                if (string.IsNullOrEmpty(backup.region))
                    backup.region = match.region;
                if (string.IsNullOrEmpty(backup.postcode))
                    backup.postcode = match.postcode;
                matches.Add(backup);
                addrs.Add(SamToGeocode(backup));
            }
        }

        private static string FullStreetName(StreetAddressMatch sam)
        {
            StringBuilder name = new StringBuilder();
            foreach (string part in new[] { sam.prefix, sam.bf_type, sam.name, sam.af_type, sam.suffix })
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                if (name.Length > 0)
                    name.Append(' ');
                name.Append(part);
            }
            return name.ToString();
        }

        private static IGeoCoder GetParser(Country country)
        {
            LocalRepository repository = (LocalRepository)Repository.CurrentThreadRepository;
            return repository.GetGeoCoder(country);
        }
    }
}
