using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis.Geocoding;
using zalnetec.awm.Waste.CollectionPoints;
using Zennetia.SyraLor;

namespace awm.Tests
{
    public class WasteCollectionPointGeocodingTests
    {
        /// <summary>
        /// The collection points' geocoding (AddressGeoCoder as CollectionPointGeocodingXUI runs it) against
        /// the geocoding stand-in on an OSM file with one address: positions from addresses, then an
        /// address from a position.
        /// </summary>
        [Fact]
        public void AKnownAddressGetsItsPositionAnUnknownOneStaysUnresolved()
        {
            var url = ProtocolsAwmWebServiceTests.FreeUrl() + "api";
            var osm = "<osm><node id='1' lat='48.2' lon='16.37'><tag k='addr:country' v='AT'/><tag k='addr:postcode' v='1010'/>"
                + "<tag k='addr:city' v='Wien'/><tag k='addr:street' v='Hauptstraße'/><tag k='addr:housenumber' v='5'/></node></osm>";
            using (var server = new GeocodingService.GeocodingServer(url + "/", new GeocodingService.AddressBook(osm)))
            {
                server.Start();
                PrisatraLibraryConfiguration.Instance.Maps.GeocodingWebServiceApi = url;
                CollectionPoint Point(string street) => new CollectionPoint { Address = new AddressInformation { Country = Country.Austria, Zipcode = "1010", City = "Wien", Street = street, Housenumber = "5" } };
                var points = new[] { Point("Hauptstraße"), Point("Nebengasse") };
                var geocoder = new AddressGeoCoder { Direction = GeoCodingDirection.Positionsberechnung, Items = points.Cast<AddressLocation>().ToList() };
                string finished = null;
                geocoder.Finished += (sender, message) => finished = message;

                geocoder.Execute();

                Assert.Equal((48.2, 16.37), (Math.Round(points[0].Position.Lat, 6), Math.Round(points[0].Position.Lon, 6)));
                Assert.Same(points[1], Assert.Single(geocoder.Unresolved));
                Assert.Equal("1 von 2 Adressen wurden erfolgreich verarbeitet.", finished);

                var nearby = new CollectionPoint { Position = new LatLon(48.2005, 16.37) };
                new AddressGeoCoder { Direction = GeoCodingDirection.Adressberechnung, Items = new List<AddressLocation> { nearby } }.Execute();
                Assert.Equal(("Hauptstraße", "5", Country.Austria), (nearby.Address.Street, nearby.Address.Housenumber, nearby.Address.Country));
            }
        }
    }
}
