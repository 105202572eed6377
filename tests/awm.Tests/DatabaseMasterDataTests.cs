using System;
using Xunit;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.DumpLocations;
using Zalnetec.Library.Data.Layers;
using Zennetia.SyraLor;

namespace awm.Tests
{
    /// <summary>Insert, load, update and delete of each kind of master data through PrisatraDatabaseFacade.</summary>
    [Collection("Database")]
    public class DatabaseMasterDataTests
    {
        private readonly DatabaseSchemaFixture db;
        public DatabaseMasterDataTests(DatabaseSchemaFixture db) { this.db = db; }

        [Theory]
        [InlineData("vehicle"), InlineData("fraction"), InlineData("collection point type"),
         InlineData("dump location"), InlineData("tour location"), InlineData("vehicle location"), InlineData("region"), InlineData("note"),
         InlineData("dump location region removed")]
        public void MasterDataRoundTrip(string kind)
        {
            var at = new LatLon(48.1, 11.5);
            switch (kind)
            {
                case "vehicle": RoundTrip(new Vehicle { Name = "LKW 1" }, x => x.Name = "LKW 2", x => x.Name); break;
                case "fraction": RoundTrip(new Fraction { Name = "Restmüll", PricePerTon = 80 }, x => x.PricePerTon = 95.5, x => x.PricePerTon); break;
                case "collection point type": RoundTrip(new CollectionPointType { Name = "Haushalt", Size = 3 }, x => x.Size = 5, x => x.Size); break;
                case "dump location": RoundTrip(new DumpLocation { Name = "Deponie", Position = at }, x => x.Duration = TimeSpan.FromMinutes(20), x => x.Duration); break;
                case "tour location": RoundTrip(new TourLocation { Name = "Pause", Position = at }, x => x.IsPause = true, x => x.IsPause); break;
                case "vehicle location": RoundTrip(new VehicleLocation { Name = "Hof", Position = at }, x => x.Name = "Betriebshof", x => x.Name); break;
                case "region": RoundTrip(Region(), x => x.Add(new LatLon(48.3, 11.4)), x => x.Count); break;
                case "dump location region removed": RoundTrip(new DumpLocation { Name = "Deponie", Position = at, Region = Region() }, x => x.Region = null, x => x.Region == null); break;
                case "note": RoundTrip(new Note { Description = "Tor zu", Position = at, CreationDate = new DateTime(2024, 5, 1) }, x => x.Description = "Tor offen", x => x.Description); break;
            }
        }

        private static GeographicRegion Region()
        {
            var region = new GeographicRegion { Name = "Nord" };
            region.Add(new[] { new LatLon(48.1, 11.5), new LatLon(48.2, 11.6), new LatLon(48.2, 11.4) });
            return region;
        }

        private void RoundTrip<T>(T item, Action<T> change, Func<T, object> value) where T : LayerObject
        {
            var facade = db.Facade;
            facade.Save(item);
            Assert.True(item.HasId);
            var before = value(item);
            facade.Evict(item);
            var loaded = facade.Get<T>(item.Id);
            Assert.Equal(before, value(loaded));

            change(loaded);
            facade.Save(loaded);
            facade.Evict(loaded);
            var changed = facade.Get<T>(item.Id);
            Assert.NotEqual(before, value(changed));
            Assert.Equal(value(loaded), value(changed));

            facade.Delete(changed);
            Assert.Null(facade.Get<T>(item.Id));
        }
    }
}
