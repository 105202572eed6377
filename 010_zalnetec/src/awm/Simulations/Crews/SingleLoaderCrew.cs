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
    public class SingleLoaderCrew : Crew
    {
        public SingleLoaderCrew() : base(1)
        {

        }

        /// <summary>
        /// Reference crew: the duration is returned unchanged. DoubleLoaderCrew's saving rate is
        /// measured against it.
        /// </summary>
        public override TimeSpan Work(TimeSpan duration)
        {
            return duration;
        }
    }
}
