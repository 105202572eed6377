using System;
using System.Collections.Generic;
using Xunit;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVatDepots;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library;

namespace awm.Tests
{
    /// <summary>
    /// Bin moves as CollectionVatMoveXUI, CollectionVatExchangeXUI and the import make them.
    /// </summary>
    public class WasteBinMoveTests
    {
        [Fact]
        public void MovingANewBinToAPointAndIntoADepotRecordsEachMovement()
        {
            var point = new CollectionPoint();
            var depot = new CollectionVatDepot();
            var bin = CollectionVatHelper.Create("B1");
            var date = new DateTime(2024, 3, 1, 8, 0, 0);

            var toPoint = CollectionVatHelper.Move(bin, null, point, date);

            Assert.Same(bin, Assert.Single(point.Vats));
            Assert.Same(point, bin.CollectionPoint);
            Assert.Null(toPoint.OldPoint);
            Assert.Same(point, toPoint.NewPoint);
            Assert.Equal(date, toPoint.Timestamp);
            Assert.Equal(date, bin.LastMovement);

            var toDepot = CollectionVatHelper.Move(bin, depot, null, date.AddDays(1));

            Assert.Same(bin, Assert.Single(depot.Vats));
            Assert.Same(depot, bin.CollectionVatDepot);
            Assert.Null(bin.CollectionPoint);
            Assert.Same(depot, toDepot.NewVatDepot);
            Assert.Null(toDepot.NewPoint);
        }

        [Theory]
        [InlineData("both")]
        [InlineData("samePoint")]
        [InlineData("sameDepot")]
        public void MovingABinToBothKindsOfTargetOrWhereItStandsIsRefused(string target)
        {
            var point = new CollectionPoint();
            var depot = new CollectionVatDepot();
            var bin = CollectionVatHelper.Create("B1");
            bin.Id = 3;
            if (target == "sameDepot")
                depot.Vats.Add(bin);
            else
                point.Vats.Add(bin);

            Assert.Throws<UserErrorException>(() => CollectionVatHelper.Move(bin, target == "samePoint" ? null : depot, target == "sameDepot" ? null : point));
            Assert.Empty(bin.Movements);
        }

        [Fact]
        public void DeletingABinMovesItNowhereAndMarksItDeleted()
        {
            var bin = CollectionVatHelper.Create("B1");
            new CollectionPoint().Vats.Add(bin);

            CollectionVatHelper.Delete(bin);

            var movement = Assert.Single(bin.Movements);
            Assert.Null(movement.NewPoint);
            Assert.Null(movement.NewVatDepot);
            Assert.True(bin.IsDeleted);
        }

        /// <summary>
        /// CollectionVatExchangeXUI gives the bin a new count of collections: CollectionVatHelper ends the info in force,
        /// with a season of 01.11 - 31.03, and makes the new one with Copy (called here, as the helper's question dialog
        /// does not load under Mono); the new info's season is then edited in place, as SeasonXUI does.
        /// </summary>
        [Fact]
        public void EditingTheSeasonOfTheNewServiceInfoLeavesTheEndedOneAsItWas()
        {
            var ended = new BinServiceInfo { ServiceType = BinServiceType.Collection, CollectionsPerYear = 52, ValidFrom = new DateTime(2020, 1, 1), SeasonStart = new zalnetec.awm.Data.Date(306), SeasonEnd = new zalnetec.awm.Data.Date(91) };

            var season = ended.Copy().SeasonEnd;
            season.Month = 4;
            season.Day = 30;

            Assert.Equal("01.11 - 31.03", ended.SeasonText);
        }

        [Fact]
        public void EditingTheSeasonOfACopiedBinLeavesTheOriginalBinsAsItWas()
        {
            var bin = CollectionVatHelper.Create("B1");
            var service = new BinServiceInfo { ServiceType = BinServiceType.Collection, CollectionsPerYear = 52, ValidFrom = new DateTime(2020, 1, 1), SeasonStart = new zalnetec.awm.Data.Date(306), SeasonEnd = new zalnetec.awm.Data.Date(91) };
            bin.ServiceInfos.Add(service);

            var season = Assert.Single(new CollectionVat(bin).ServiceInfos).SeasonEnd;
            season.Month = 4;
            season.Day = 30;

            Assert.Equal("01.11 - 31.03", service.SeasonText);
        }
    }
}
