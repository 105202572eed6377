/*
 * Copies the types listed in PointBaseTypes.Collection from source points onto the nearest
 * destination point within Radius. Returns how many source points found such a point.
 */
using zalnetec.awm.Gis;
using System.Linq;

namespace zalnetec.awm.Transport.Trackings
{
    public class TrackingCollectionPointImportFromOtherTracking
    {
        /// <summary>
        /// Der Radius in Metern
        /// </summary>
        public double Radius { get; set; }

        public int Import(Tracking source, Tracking destination)
        {
            int count = 0;
            foreach (TrackingWaypoint tp in source.Where(x => PointBaseTypes.Collection.Contains(x.Type)))
            {
                TrackingWaypoint nearest = tp.Position.GetNearestPoint(destination, Radius);
                // A destination point reached from several source points is counted each time and
                // keeps the last type copied.
                if (nearest != null)
                {
                    nearest.Type = tp.Type;
                    count++;
                }
            }
            return count;
        }
    }
}
