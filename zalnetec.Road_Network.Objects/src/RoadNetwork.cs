using System.Collections.Generic;

namespace zalnetec.Road_Network.Objects
{
    /// <summary>
    /// Class representing a road network
    /// </summary>
    /// <typeparam name="TArc"></typeparam>
    public class RoadNetwork<TArc> where TArc : Arc
    {
        /// <summary>
        /// list of intersections in the network
        /// </summary>
        public List<Intersection> Intersections { get; set; } = new List<Intersection>();

        /// <summary>
        /// list of arcs in the network
        /// </summary>
        public List<TArc> Arcs { get; set; } = new List<TArc>();
    }
}
