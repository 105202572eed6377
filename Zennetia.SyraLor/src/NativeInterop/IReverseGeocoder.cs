/*
 * Contract for reverse geocoding. It turns a LatLon or ReverseGeoCodeArgs into an Address, a
 * GeoCodeFull result or a LogicalStreetLink, either one at a time or as a batch.
 */
namespace NativeInterop
{
    internal interface IReverseGeocoder
    {
        Zennetia.SyraLor.Address GetAddress(Zennetia.SyraLor.LatLon location);
        
        Zennetia.SyraLor.GeoCodeFull Lookup(Zennetia.SyraLor.LatLon location);
        
        Zennetia.SyraLor.GeoCodeFull Lookup(Zennetia.SyraLor.ReverseGeoCodeArgs args);
        
        Zennetia.SyraLor.GeoCodeFull[] LookupBatch(Zennetia.SyraLor.ReverseGeoCodeArgs[] args);
        
        Zennetia.SyraLor.LogicalStreetLink LookupStreetLink(Zennetia.SyraLor.ReverseGeoCodeArgs args);
        
        /// <summary>
        /// Unlike the other members, this one takes an explicit Country alongside the locations.
        /// </summary>
        Zennetia.SyraLor.GeocodeAddress[] GetAddresses(Zennetia.SyraLor.LatLon[] locations, Zennetia.SyraLor.Country country);
    }
}
