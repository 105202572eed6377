/*
 * Base for a loading crew that turns a nominal working duration into the time the crew actually
 * needs. NrOfLoaders is fixed once by the subclass constructor. The seconds overload converts its
 * argument with TimeSpan.FromSeconds and forwards it to the abstract TimeSpan overload.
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
    public abstract class Crew
    {
        public Crew(int nrOfLoaders)
        {
            NrOfLoaders = nrOfLoaders;
        }

        public int NrOfLoaders { get; private set; }

        public TimeSpan Work(int seconds)
        {
            return Work(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Subclasses return the adjusted duration for the given nominal duration.
        /// </summary>
        public abstract TimeSpan Work(TimeSpan duration);
    }
}
