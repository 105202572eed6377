using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Gis.Geocoding;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Serialization;
using Zennetia.SyraLor;

namespace awm.Tests
{
    /// <summary>
    /// Geocoding through awm's classes against the geocoding stand-in on an OSM file with one address,
    /// the stand-in that awm's settings point at.
    /// </summary>
    public class WasteCollectionPointGeocodingTests : IDisposable
    {
        private readonly GeocodingService.GeocodingServer server;

        public WasteCollectionPointGeocodingTests()
        {
            var url = ProtocolsAwmWebServiceTests.FreeUrl() + "api";
            var osm = "<osm><node id='1' lat='48.2' lon='16.37'><tag k='addr:country' v='AT'/><tag k='addr:postcode' v='1010'/>"
                + "<tag k='addr:city' v='Wien'/><tag k='addr:street' v='Stephansplatz'/><tag k='addr:housenumber' v='1'/></node></osm>";
            server = new GeocodingService.GeocodingServer(url + "/", new GeocodingService.AddressBook(osm));
            server.Start();
            PrisatraLibraryConfiguration.Instance.Maps.GeocodingWebServiceApi = url;
        }

        public void Dispose() => server.Dispose();

        private static (double, double) Round(LatLon position) => (Math.Round(position.Lat, 6), Math.Round(position.Lon, 6));

        /// <summary>
        /// The collection points' geocoding (AddressGeoCoder as CollectionPointGeocodingXUI runs it): positions
        /// from addresses, then an address from a position.
        /// </summary>
        [Fact]
        public void AKnownAddressGetsItsPositionAnUnknownOneStaysUnresolved()
        {
            CollectionPoint Point(string street) => new CollectionPoint { Address = new AddressInformation { Country = Country.Austria, Zipcode = "1010", City = "Wien", Street = street, Housenumber = "1" } };
            var points = new[] { Point("Stephansplatz"), Point("Nebengasse") };
            var geocoder = new AddressGeoCoder { Direction = GeoCodingDirection.Positionsberechnung, Items = points.Cast<AddressLocation>().ToList() };
            string finished = null;
            geocoder.Finished += (sender, message) => finished = message;

            geocoder.Execute();

            Assert.Equal((48.2, 16.37), Round(points[0].Position));
            Assert.Same(points[1], Assert.Single(geocoder.Unresolved));
            Assert.Equal("1 von 2 Adressen wurden erfolgreich verarbeitet.", finished);

            var nearby = new CollectionPoint { Position = new LatLon(48.2005, 16.37) };
            new AddressGeoCoder { Direction = GeoCodingDirection.Adressberechnung, Items = new List<AddressLocation> { nearby } }.Execute();
            Assert.Equal(("Stephansplatz", "1", Country.Austria), (nearby.Address.Street, nearby.Address.Housenumber, nearby.Address.Country));
        }

        /// <summary>The map's search box (MapXUI.JumpToLocation) geocodes a search term.</summary>
        [Fact]
        public void ASearchTermFindsTheAddressItNames()
        {
            var geocoding = new ZalnetecGeoCodingService(100);
            Assert.Equal((48.2, 16.37), Round(geocoding.GeoCode("stephansplatz 1, 1010 WIEN")));
            Assert.Equal(LatLon.Empty, geocoding.GeoCode("Stephansplatz 1, 1010 Graz"));
        }

        /// <summary>A house number or search term with an ampersand reaches the service whole.</summary>
        [Fact]
        public void AnAmpersandInAnAddressIsSentAsPartOfIt()
        {
            var geocoding = new ZalnetecGeoCodingService(100);
            var address = new AddressInformation { Country = Country.Austria, Zipcode = "1010", City = "Wien", Street = "Graben", Housenumber = "3&5" };
            Assert.True(geocoding.SaveGeocodedAddress(address, new LatLon(48.209, 16.369)));

            Assert.Equal((48.209, 16.369), Round(geocoding.GeoCode(address)));
            Assert.Equal((48.209, 16.369), Round(geocoding.GeoCode("Graben 3&5, Wien")));
        }

        /// <summary>
        /// Addresses saved one after another, as CollectionPointGeocodingXUI's feedback tab saves them, are each
        /// found by later queries (an undisposed response held one of the host's two connections a save).
        /// </summary>
        [Fact]
        public void AddressesSavedOneAfterAnotherAreEachFound()
        {
            var geocoding = new ZalnetecGeoCodingService(100);
            var positions = new[] { (48.209, 16.369), (48.208, 16.372), (48.21, 16.367) };
            var addresses = positions.Select((position, i) => new AddressInformation { Country = Country.Austria, Zipcode = "1010", City = "Wien", Street = "Graben", Housenumber = (20 + i).ToString() }).ToList();

            for (int i = 0; i < addresses.Count; i++)
                Assert.True(geocoding.SaveGeocodedAddress(addresses[i], new LatLon(positions[i].Item1, positions[i].Item2)));

            Assert.Equal(positions, addresses.Select(address => Round(geocoding.GeoCode(address))));
            Assert.Equal(positions[1], Round(geocoding.GeoCode("Graben 21, Wien")));
        }

        /// <summary>The export window's export with coordinate system LV95 (CH1903+, EPSG:2056).</summary>
        [Fact]
        public void AnLv95ExportHasTheSwissCoordinatesOfEachPoint()
        {
            var points = new[] { new CollectionPoint { Position = new LatLon(46.9524056, 7.4395833) }, new CollectionPoint { Position = new LatLon(47.3769, 8.5417) } };
            var options = new CollectionPointExportOptions { ShowCoordinate = true, CoordinateSystem = CoordinateSystem.LV95 };
            var file = Path.Combine(Path.GetTempPath(), "awm-lv95-" + Guid.NewGuid().ToString("N") + ".csv");

            new CollectionPointSerializer(null).Write(points, file, null, options);

            var table = new DataTableCsvSerializer().Read(file, ';', true);
            File.Delete(file);
            double Cell(int row, string column) => double.Parse((string)table.Rows[row][column], CultureInfo.InvariantCulture);
            // Within 1 m of the Swiss federal topography office's approximation.
            Assert.Equal(2, table.Rows.Count);
            Assert.InRange(Cell(0, "LV95 E"), 2600071.37, 2600073.37);
            Assert.InRange(Cell(0, "LV95 N"), 1200146.07, 1200148.07);
            Assert.InRange(Cell(1, "LV95 E"), 2683303.03, 2683305.03);
            Assert.InRange(Cell(1, "LV95 N"), 1247924.60, 1247926.60);
        }
    }
}
