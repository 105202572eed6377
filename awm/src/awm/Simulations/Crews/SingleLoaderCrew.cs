/*
 * Models a crew of one loader whose work time equals the single-loader duration. The base Crew's
 * int-seconds overload converts its argument to a TimeSpan and ends here unchanged.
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
    public class SingleLoaderCrew : Crew
    {
        /// <summary>
        /// The base constructor stores 1 in NrOfLoaders; this crew keeps no state of its own.
        /// </summary>
        public SingleLoaderCrew() : base(1)
        {

        }

        /// <summary>
        /// Reference crew: the duration is returned unchanged. DoubleLoaderCrew's saving rate is
        /// measured against it.
        /// </summary>
        public override TimeSpan Work(TimeSpan duration)
        {
            // Example: Work(45) becomes TimeSpan.FromSeconds(45) in Crew and comes back as 45 s.
            return duration;
        }
    }
}
