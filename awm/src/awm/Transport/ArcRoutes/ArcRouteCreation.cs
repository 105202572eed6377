namespace zalnetec.awm.Transport.ArcRoutes
{
    using zalnetec.awm.ArcGis.Objects;
    using zalnetec.awm.Configuration;
    using zalnetec.awm.Data;
    using zalnetec.awm.Geographic.Locations;
    using zalnetec.awm.Gis;
    using zalnetec.awm.Waste.CollectionPoints;
    using Zalnetec.Library;
    using Zalnetec.Library.Controllers;
    using Zalnetec.Library.Data;
    using System;
    using System.Collections.Generic;
    using Zennetia.SyraLor;
    using zalnetec.awm.Algorithms.Routing;
    using zalnetec.awm.Transport.Intersections;
    using zalnetec.awm.Transport.RoadNetworks;

    /// <summary>
    /// Use case that creates an new arc route.
    /// This is a simple implementation that is not used anymore.
    /// </summary>
    public class ArcRouteCreation : UseCase
    {
        /// <summary>
        /// Path finding for arc creation.
        /// </summary>
        private IShortestPath shortestPath;
        /// <summary>
        /// The route that is getting created.
        /// </summary>
        private ArcRoute route;
        /// <summary>
        /// The intersection at the current end of the route.
        /// </summary>
        private Intersection current;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="roadNetwork"></param>
        public ArcRouteCreation(RoadNetwork roadNetwork) : base("Route erstellen", false)
        {
            this.Network = roadNetwork;
            this.shortestPath = Dijkstra.Instance(roadNetwork, false);
            this.Name = "Neue Route";
            this.Items = new List<object>();
        }

        #region propertys

        /// <summary>
        /// The road network that contains all arcs and intersections.
        /// </summary>
        public RoadNetwork Network { get; private set; }

        /// <summary>
        /// The name of the arc route.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// List of objects that are aligned by length.
        /// Put in the waste collection points at first, followed by the arc route sections.
        /// </summary>
        public List<object> Items { get; set; }
        /// <summary>
        /// Returns the created route.
        /// </summary>
        public ArcRoute Route
        {
            get
            {
                return this.route;
            }
        }

        #endregion propertys

        /// <summary>
        /// Validates the collection parameters.
        /// </summary>
        public override void Validate()
        {
            if (this.Network == null)
            {
                throw new ValidationException("Es wurde kein Streckennetz übergeben");
            }
            if (string.IsNullOrEmpty(this.Name))
            {
                throw new ValidationException("Die Route benötigt einen Namen");
            }
        }

        /// <summary>
        /// Is only defined for waste collection points and arc routes.
        /// Returns a specific intersection at the end of the object.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private Intersection GetIntersectionAtEnd(Object o)
        {
            Intersection result = null;
            if (o is Location)
            {
                // Other object types, and routes without sections, fall through and return null.
                result = GetNearestIntersection((o as Location).Position);
            }
            else if (o is ArcRoute)
            {
                ArcRoute r = o as ArcRoute;
                if (r.Sections.Count > 0)
                {
                    result = r.Sections[r.Sections.Count - 1].Arc.End;
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a new route. This function can no longer be executed.
        /// </summary>
        /// <exception cref="NotImplementedException"/>
        protected override void Implementation()
        {
            this.route = new ArcRoute();
            this.route.Name = this.Name;
            this.current = null;
            // Items must hold at least one element, and a leading ArcRoute must have at least one
            // section. Otherwise indexing throws before any route is built.
            if (this.Items[0] is ArcRoute)
            {
                ArcRoute r = this.Items[0] as ArcRoute;
                this.current = r.Sections[0].Arc.Begin;
            }
            else if (this.Items[0] is Location)
            {
                // For a leading location, current becomes its own nearest intersection, so the
                // first ConnectTo finds a path from that intersection to itself.
                this.current = GetIntersectionAtEnd(this.Items[0]);
            }
            // Items of any type other than Location or ArcRoute are skipped.
            foreach (var item in this.Items)
            {
                if (item is Location)
                {
                    this.ConnectTo((Location)item);
                }
                else if (item is ArcRoute)
                {
                    this.AppendRoute((ArcRoute)item);
                }
            }
            
            // The route is already stored in the field by this point, but the call always ends
            // with this exception.
            throw new NotImplementedException("Diese Funktion kann nicht mehr ausgeführt werden");
        }
        /// <summary>
        /// Appends a new route to the last position.
        /// </summary>
        /// <param name="r"></param>
        private void AppendRoute(ArcRoute r)
        {
            // First drives from the current end to the start of the appended route's first arc.
            this.ConnectTo(r.Sections[0].Arc.Begin);
            foreach (var section in r.Sections)
            {
                // Copies arc and demand into new section objects, so the source route's sections
                // are not shared. IsBackwards is not carried over.
                this.route.Sections.Add(new ArcRouteSection(section.Arc, section.Demand));
                // Advances with every arc, so the next item connects from the end of the last
                // appended arc.
                this.current = section.Arc.End;
            }
        }

        /// <summary>
        /// Generates a connection between last intersection and new pointobject.
        /// </summary>
        /// <param name="location"></param>
        private void ConnectTo(PointObject location)
        {
            //Get closest intersection
            Intersection nearestIntersection = GetNearestIntersection(location.Position);
            
            //Get connecting route
            foreach (Arc a in shortestPath.Get(current, nearestIntersection))
            {
                // Connecting arcs are only driven to get somewhere, so they carry no demand.
                ArcRouteSection section = new ArcRouteSection(a, false);
                this.route.Sections.Add(section);
            }
            //Set current intersection to last intersection
            this.current = nearestIntersection;
        }
        private Intersection GetNearestIntersection(LatLon position)
        {
            return KDTreeController.Instance.GetNearestIntersectionNeighbour(position, this.Network, PrisatraLibraryConfiguration.Instance.Search.MaxDistanceReferenceToLocation);
        }
    }
}
