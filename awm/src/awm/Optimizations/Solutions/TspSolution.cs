/*
 * Result of a TSP optimization: the solution arc route, a tour plan mapping vehicles to collection
 * points, and the node list.
 */
using System.Collections.Generic;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Transport.ArcRoutes;
using System.Collections;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Optimizations.Solutions
{
    [System.Serializable]
    public class TspSolution : Solution
    {
        /// <summary>
        /// Has no initializer, so it stays null until assigned, unlike the two collections.
        /// </summary>
        public ArcRoute SolutionRoute { get; set; }

        public Dictionary<Vehicle, IList<CollectionPoint>> Tourplan { get; set; } = new Dictionary<Vehicle, IList<CollectionPoint>>();

        #region Properties

        /// <summary>
        /// Liste aller Knoten in Optimierungsergebnis, in optimierter Reihenfolge
        /// </summary>

        public List<Location> Locations { get; set; } = new List<Location>();

        #endregion
    }
}
