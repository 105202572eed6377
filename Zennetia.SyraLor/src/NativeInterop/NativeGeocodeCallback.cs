/*
 * Geocode callback that returns an address array for a search type and query, given an int array
 * of files and a cancellation token. The allocator is a plain IntPtr through the using alias.
 */
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

using GeocodeAllocator = System.IntPtr;

namespace NativeInterop
{
    internal delegate gb_geocode_addr[] NativeGeocodeCallback(SEARCH_TYPE type, GeocodeAllocator allocator, int[] files, gb_geocode_addr query, GeocodingCancellation.CancelToken cancelToken);
}
