using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    /// <summary>
    /// The external geocoders registered for all countries and for single countries. A country's
    /// own geocoder wins over the global one.
    /// </summary>
    internal class GeocoderRegistry : IGeocoderRegistry
    {
        private static readonly GeocoderRegistry instance = new GeocoderRegistry();

        private readonly object syncRoot = new object();
        private readonly Dictionary<Country, IExternalGeocoder> byCountry = new Dictionary<Country, IExternalGeocoder>();
        private IExternalGeocoder global;

        internal static GeocoderRegistry Instance
        {
            get { return instance; }
        }

        public void RegisterGeocoder(IExternalGeocoder geocoder)
        {
            lock (syncRoot)
                global = geocoder;
        }

        public void RegisterGeocoderFor(IExternalGeocoder geocoder, Country country)
        {
            lock (syncRoot)
                byCountry[country] = geocoder;
        }

        public IExternalGeocoder GetGeocoder(Country country)
        {
            lock (syncRoot)
            {
                IExternalGeocoder geocoder;
                return byCountry.TryGetValue(country, out geocoder) ? geocoder : global;
            }
        }

        public void ClearGeocoders()
        {
            lock (syncRoot)
            {
                byCountry.Clear();
                global = null;
            }
        }
    }
}
