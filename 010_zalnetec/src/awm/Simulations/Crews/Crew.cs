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
    public abstract class Crew
    {
        public Crew(int nrOfLoaders)
        {
            NrOfLoaders = nrOfLoaders;
        }

        public int NrOfLoaders { get; private set; }

        /// <summary>
        /// Convenience overload. Seconds are converted to a TimeSpan before the crew-specific
        /// scaling.
        /// </summary>
        public TimeSpan Work(int seconds)
        {
            return Work(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Returns the time this crew needs for a task that takes the given duration for a single
        /// loader.
        /// </summary>
        public abstract TimeSpan Work(TimeSpan duration);
    }
}
