using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Controllers;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Groups every arc end by position and rewires arcs so that all ends at one position share a
    /// single intersection object.
    /// </summary>
    public class FixDuplicateIntersections
    {

        private ResourceManager resources;

        /// <summary>
        /// All intersections in this map ares places at the same position.
        /// Each position (Zennetia latlon) is used as map key. The list keeps track of 
        /// the real intersections (as in the data store / in memory) to identify duplicates.
        /// </summary>
        private Dictionary<LatLon, List<Intersection>> map = new Dictionary<LatLon, List<Intersection>>();

        public FixDuplicateIntersections( ResourceManager resources )
        {
            this.resources = resources;
        }

        public int Execute( RoadNetwork network )
        {
            //
            //  Push all intersections (begins and ends) of the road network to the map
            //
            foreach (var arc in network)
            {
                PutToMap( arc.Begin );
                PutToMap( arc.End );
            }
            var replacingIntersectionsCount = 0;
            // Only positions holding more than one distinct intersection object lead to any
            // rewiring.
            foreach (var entry in map)
            {
                if (entry.Value.Count > 1 )
                {
                    // The first intersection met while walking the arcs survives; the rest at that
                    // position are replaced.
                    var keep = entry.Value.First();
                    var remove = entry.Value.GetRange( 1, entry.Value.Count - 1 );

                    // Walks the whole network once per duplicated position, so the cost grows with
                    // both the number of arcs and the number of such positions.
                    foreach (var arc in network)
                    {
                        if (remove.Contains( arc.Begin ) )
                        {
                            arc.Begin = keep;
                            // Counts arc ends rewired, not intersections removed: three arcs
                            // ending on two duplicates give 3.
                            replacingIntersectionsCount++;
                        }

                        if (remove.Contains( arc.End ) )
                        {
                            arc.End = keep;
                            replacingIntersectionsCount++;
                        }
                    }                
                }
            }

            return replacingIntersectionsCount;
        }

        private void PutToMap( Intersection intersection )
        {
            if (!map.ContainsKey( intersection.Position ))
            {
                map.Add( intersection.Position, new List<Intersection>() );
            }

            // List.Contains uses the intersection's equality, so the same object reached from two
            // arcs is listed once.
            if (!map[intersection.Position].Contains( intersection ) )
            {
                map[intersection.Position].Add( intersection );
            }
        }

    }
}
