using zalnetec.awm.Transport.Intersections;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.RoadNetworks.Creation
{
    /// <summary>
    /// Uniform Container class for changes performed by an road network import (pbf or belrevio)
    /// </summary>
    public sealed class RoadNetworkImportChanges
    {
        /// <summary> The arcs created during an import.</summary>
        public List<Arc> ArcsToSave { get; } = new List<Arc>();

        /// <summary>The arcs which should be removed from given road network</summary>
        public List<Arc> RemovedArcs { get; } = new List<Arc>();

        /// <summary>
        /// The intersections created during the import
        /// </summary>
        public List<Intersection> CreatedIntersections { get; } = new List<Intersection>();

        /// <summary>
        /// Indicates whether the import created or deleted anything in the road network.
        /// Is used to determine whether an save of the road network is necessary. 
        /// </summary>
        /// <returns><c>true</c> if there are changes that should be saved back to the road network.</returns>
        public bool Any()
            => this.ArcsToSave.Any() || this.RemovedArcs.Any() || this.CreatedIntersections.Any();
    }
}
