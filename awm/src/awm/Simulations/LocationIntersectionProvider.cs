using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Intersections;

namespace zalnetec.awm.Simulations
{
    /// <summary>
    /// Ordnet Standorten (Tourbeginn, Tourende, Entladestelle, ...) die nächste Kreuzung als
    /// Referenzpunkt zu. Gesucht wird im Suchradius für Start und Ende der Clusterkonfiguration;
    /// jeder Standort wird nur einmal gesucht.
    /// </summary>
    public class LocationIntersectionProvider
    {
        private readonly List<Intersection> intersections;
        private readonly Dictionary<Location, Intersection> mapping = new Dictionary<Location, Intersection>();

        public LocationIntersectionProvider(IEnumerable<Intersection> intersections)
        {
            this.intersections = intersections.ToList();
        }

        /// <summary>
        /// Die nächste Kreuzung zum Standort oder null, wenn keine im Suchradius liegt.
        /// </summary>
        public Intersection Get(Location location)
        {
            if (location == null)
            {
                return null;
            }
            if (!mapping.TryGetValue(location, out var intersection))
            {
                intersection = location.Position.GetNearestPoint(intersections, PrisatraLibraryConfiguration.Instance.Clustering.DefaultSearchRadiusStartEnd);
                mapping.Add(location, intersection);
            }
            return intersection;
        }
    }
}
