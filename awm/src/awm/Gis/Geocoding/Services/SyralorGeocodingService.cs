using zalnetec.awm.Geographic.Addresses;
using System;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using zalnetec.awm.Configuration;

namespace zalnetec.awm.Gis.Geocoding.Services
{
    public class SyralorGeocodingService : AbstractGeoCodingService
    {
        /// <summary>
        /// Wandelt eine Adresse in eine Position um.
        /// </summary>
        /// <param name="address">Die Adresse</param>
        /// <returns>Die <see cref="LatLon"/> Position der Adresse oder eine Leere Position, wenn die Position nicht aufgelöst werden konnte.</returns>
        public override LatLon GeoCode(AddressInformation address)
        {
            //Adresse über die Syralor-Klasse auflösen
            ExtendedStructuredGeoCodeArgs e = new ExtendedStructuredGeoCodeArgs
            {
                City = address.City,
                PostalCode = address.Zipcode,
                Number = address.HousenumberWithoutSubnumber,
                Name = address.Street,
                Country = address.Country
            };

            // Only the first result is checked; lower-ranked candidates are never used even if
            // they would match.
            GeocodeAddress[] results = GeoCoder.GeoCode(e);

            //Wenn Ergebnisse vorhanden sind, 
            //   und der Name der Straße und Ort des gefundenen Ergebnisses mit der reellen Eingabe übereinstimmen
            //   und die Hausnummer ohne Subnummern übereinstimmt
            if (results.Length > 0 && address.Street == results[0].Street && address.City == results[0].City &&
                address.HousenumberWithoutSubnumber == results[0].Number)
            {
                //erstes gefundene Resultat verwenden
                return results[0].Location;
            }

            return LatLon.Empty;
        }

        public override LatLon GeoCode(string address)
        {
            // Free text is always searched in the configured default country.
            GeocodeAddress[] results = GeoCoder.GeoCode(address, PrisatraLibraryConfiguration.Instance.Maps.DefaultCountry);
            if (results.Length > 0)
            {
                return results[0].Location;
            }
            return LatLon.Empty;
        }

        public override AddressInformation ReverseGeoCode(LatLon position)
        {
            // This backend does only forward geocoding.
            throw new NotSupportedException();
        }
    }
}
