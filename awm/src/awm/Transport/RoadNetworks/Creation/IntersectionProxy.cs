/*
 * Exposes a stored Intersection through IIntersection. The NodeProxy base wraps the same object as
 * a node, so graph building can treat stored intersections like ordinary nodes.
 */
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation
{
    /// <summary>
    /// This class is required to debridge road-nnetwork-impl <see cref="Intersection"/> class
    /// from neutral interfaces and add them to arc generation 
    /// </summary>
    public class IntersectionProxy : NodeProxy, IIntersection
    {
        private Intersection intersection;

        public IntersectionProxy(Intersection intersection)
            : base(intersection)
        {
            this.intersection = intersection;
        }

        /// <summary>
        /// Setting one coordinate builds a new LatLon from the new value and the current other
        /// coordinate, because the position is replaced as a whole.
        /// </summary>
        public double Latitude
        {
            get
            {
                return this.intersection.Position.Lat;
            }
            set
            {
                this.intersection.Position = new LatLon(value, this.intersection.Position.Lon);
            }
        }

        public double Longitude
        {
            get
            {
                return this.intersection.Position.Lon;
            }
            set
            {
                this.intersection.Position = new LatLon(this.intersection.Position.Lat, value);
            }
        }
    }
}
