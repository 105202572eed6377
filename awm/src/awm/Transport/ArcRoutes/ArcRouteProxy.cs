/*
 * Holds an arc route's id, name and time of last change.
 */
namespace zalnetec.awm.Transport.ArcRoutes
{
    using System;

    public class ArcRouteProxy
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime LastChange{ get; set; }
    }
}
