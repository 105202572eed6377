/*
 * Models a two-loader crew that scales every working duration by one factor given at construction.
 */
using System;

using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Serialization;

using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Simulations.CollectionVats;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Simulations.Vehicles;
using zalnetec.awm.Simulations.WeightDistribution;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Transport.ArcRoutes;
using Zalnetec.Library.Extensions;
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

        public override TimeSpan Work(TimeSpan duration)
        {
            // Example: with savingRate 0.7, 100 seconds of work become 70 seconds. A rate of 1
            // leaves the time unchanged, and a rate above 1 lengthens it.
            return TimeSpan.FromSeconds(duration.TotalSeconds * savingRate);
        }
    }
}
