/*
 * Contract for holding external geocoders, either registered generally or bound to one Country,
 * looking one up by country, and clearing all of them.
 */
namespace NativeInterop
{
    internal interface IGeocoderRegistry
    {
        void RegisterGeocoder(Zennetia.SyraLor.Geocoding.IExternalGeocoder geocoder);
        
        void RegisterGeocoderFor(Zennetia.SyraLor.Geocoding.IExternalGeocoder geocoder, Zennetia.SyraLor.Country country);
        
        Zennetia.SyraLor.Geocoding.IExternalGeocoder GetGeocoder(Zennetia.SyraLor.Country country);
        
        void ClearGeocoders();
    }
}
