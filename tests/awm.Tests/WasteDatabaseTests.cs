using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using zalnetec.awm;
using zalnetec.awm.Data.Collections;
using zalnetec.awm.Database;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVatDepots;
using zalnetec.awm.Waste.CollectionVats;

namespace awm.Tests
{
    /// <summary>Collection points and bins saved through the program's resources and read back from the database.</summary>
    [Collection("Database")]
    public class WasteDatabaseTests
    {
        private readonly DatabaseSchemaFixture db;
        public WasteDatabaseTests(DatabaseSchemaFixture db) { this.db = db; }

        private PrisatraDatabaseFacade Reloaded() => new PrisatraDatabaseFacade(db.Access);

        [Fact]
        public void ImportedPointsAreSavedAndReadBack()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            File.WriteAllLines(file, new[] { "Name;Straße;Typ", "A;Ring;Haus", "B;Gasse;Haus", "C;Platz;" }, Encoding.UTF8);
            var resources = new ResourceManager(db.Facade);
            var serializer = new CollectionPointSerializer(resources);
            serializer.Read(file, -1);
            File.Delete(file);

            // CollectionPointImportXUI.buttonSave_MouseDown: the new types first, then the points.
            var points = serializer.ImportedPoints;
            resources.SaveMany<CollectionPointType>(points.Where(cp => cp.Type != null).Select(cp => cp.Type).Distinct().ToList());
            resources.SaveMany(points);

            var facade = Reloaded();
            var read = points.Select(p => facade.Get<CollectionPoint>(p.Id)).ToList();
            Assert.Equal(new[] { "A", "B", "C" }, read.Select(p => p?.Name));
            Assert.Equal(new[] { "Haus", "Haus", null }, read.Select(p => p.Type?.Name));
        }

        [Fact]
        public void WeekParityIsSavedAndReadBack()
        {
            var point = new CollectionPoint { Name = "Ungerade", WeekParity = WeekParity.Odd };
            db.Facade.Save(point);

            Assert.Equal(WeekParity.Odd, Reloaded().Get<CollectionPoint>(point.Id).WeekParity);
        }

        /// <summary>
        /// A bin's service info with a season (as SeasonXUI sets it: 01.11 - 31.03) is saved with its point, through the
        /// bulk path of the service infos, and read back with that season by the start's loading of all bins.
        /// </summary>
        [Fact]
        public void TheSeasonOfABinsServiceInfoIsSavedAndReadBack()
        {
            var point = new CollectionPoint { Name = "Saison" };
            var bin = CollectionVatHelper.Create("Saisonbehälter");
            bin.ServiceInfos.Add(new BinServiceInfo { CollectionsPerYear = 26, ValidFrom = new DateTime(2024, 1, 1), SeasonStart = new zalnetec.awm.Data.Date(306), SeasonEnd = new zalnetec.awm.Data.Date(91) });
            point.Vats.Add(bin);
            db.Facade.Save(point);

            var read = Assert.Single(Reloaded().GetAll<CollectionVat>().Single(b => b.Id == bin.Id).ServiceInfos);
            Assert.Equal("01.11 - 31.03", read.SeasonText);
        }

        [Fact]
        public void ABinExchangedIntoTheDepotIsThereAfterReloading()
        {
            var depot = new CollectionVatDepot { Name = "Lager" };
            var fresh = CollectionVatHelper.Create("neu");
            depot.Vats.Add(fresh);
            db.Facade.Save(depot);
            var point = new CollectionPoint { Name = "Tausch" };
            var old = CollectionVatHelper.Create("alt");
            point.Vats.Add(old);
            db.Facade.Save(point);

            // CollectionVatExchangeXUI.buttonExecute_MouseUp: the bin taken off goes to the depot, the depot's bin onto the
            // point. Move takes each bin off its list, whose removal asks for WPF's Application (Mono has none): the lists
            // start as the removals leave them.
            point.Vats = new BindingListWrapper<CollectionVat>();
            depot.Vats = new BindingListWrapper<CollectionVat>();
            db.Facade.SaveMovements(new[] { CollectionVatHelper.Move(old, depot, null), CollectionVatHelper.Move(fresh, null, point) }.ToList());

            var facade = Reloaded();
            Assert.Equal("neu", Assert.Single(facade.Get<CollectionPoint>(point.Id).Vats).Name);
            Assert.Equal("alt", Assert.Single(facade.GetAll<CollectionVatDepot>().Single(d => d.Id == depot.Id).Vats).Name);
        }
    }
}
