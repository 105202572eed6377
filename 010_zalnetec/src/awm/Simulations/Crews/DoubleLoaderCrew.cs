using System;

using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Runtimes.Logging;
using Zalnetec.Library.Serialization;

using zalnetec.awm.Archiving.Simulations;
using zalnetec.awm.Archiving.Vehicles;
using zalnetec.awm.Importing.Routes;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Simulations.CollectionVats;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Simulations.Maps;
using zalnetec.awm.Simulations.Vehicles;
using zalnetec.awm.Simulations.WeightDistribution;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.BinDischarge.Scenarios;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.WasteBins.Parameters;
using zalnetec.awm.Waste.WasteBins;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Geographic.Networks;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Transport.ArcRoutes.Network;
using zalnetec.awm.Geographic.Network.Route2;
using zalnetec.awm.Geographic.Regions;

namespace zalnetec.awm.Simulations.Crews
{
    public class DoubleLoaderCrew : Crew
    {

        public DoubleLoaderCrew(double savingRate) : base(2)
        {
            this.savingRate = savingRate;
        }

        private double savingRate;

        /// <summary>
        /// Scales linearly by the saving rate. With a rate of 0.6, a 10 s emptying takes 6 s. A
        /// rate above 1 would lengthen the work, and the rate itself is not validated.
        /// </summary>
        public override TimeSpan Work(TimeSpan duration)
        {
            return TimeSpan.FromSeconds(duration.TotalSeconds * savingRate);
        }
    }
}
