/*
 * Turns a recorded tracking into a new point route, as a use case run by the UseCase base.
 * Implementation copies each waypoint into a route point and carries over the selected comment
 * mappings from Comments. It can then trim the approach, dump trips and return leg through
 * PointRouteHelper, and link nearby collection points through a KD tree. Progress and messages are
 * reported throughout, and the helper's progress is forwarded. On success the result is published
 * in Route; any exception goes to OnAborted and Route stays null. Validate checks Tracking,
 * RouteName and Resources, which Implementation depends on.
 */
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Extensions;

using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Waste;
using zalnetec.awm.Data;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Configuration;
using zalnetec.awm.Waste.CollectionVats;

namespace zalnetec.awm.Transport.Trackings
{
    public class TrackingToPointRouteConverter : UseCase
    {
        /// <summary>
        /// One row of the comment mapping: waypoints whose comment equals TrackingComment get this
        /// row's RouteComment and IsPopup in the route. Rows start out selected and only selected
        /// rows are applied; each setter raises PropertyChanged.
        /// </summary>
        public class TrackingRouteComment : PropertyChangedNotifier
        {
            private bool isSelected = true;
            private string trackingComment = "";
            private string routeComment = "";
            private bool isPopup = false;

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            public string TrackingComment
            {
                get { return trackingComment; }
                set
                {
                    trackingComment = value;
                    OnPropertyChanged("TrackingComment");
                }
            }

            public string RouteComment
            {
                get { return routeComment; }
                set
                {
                    routeComment = value;
                    OnPropertyChanged("RouteComment");
                }
            }

            public bool IsPopup
            {
                get { return isPopup; }
                set
                {
                    isPopup = value;
                    OnPropertyChanged("IsPopup");
                }
            }
        }

        public TrackingToPointRouteConverter()
            : base("Aufzeichnung in Route umwandeln", false)
        {
            // The default search radius comes from configuration and can be overridden through the
            // property before the run.
            CollectionPointSearchRadius = PrisatraLibraryConfiguration.Instance.Search.MaxDistanceReferenceToCollectionPoint;
        }

        public ResourceManager Resources { get; set; }

        public Tracking Tracking { get; set; }

        public PointRoute Route { get; private set; }

        public string RouteName { get; set; }

        public double CollectionPointSearchRadius { get; set; }

        public bool RemoveApproach { get; set; }

        public bool RemoveDumps { get; set; }

        public bool RemoveReturn { get; set; }

        public bool LinkCollectionPoints { get; set; }

        public List<TrackingRouteComment> Comments { get; set; }

        protected override void Implementation()
        {
            try
            {
                // Cleared first so that a failed run does not leave a route from an earlier run.
                Route = null;

                OnMessageAnnounced("Erstelle Route");
                OnProgressChanged(0);
                PointRoute route = new PointRoute();
                route.IsActive = true;
                route.Description = Tracking.Description;
                route.Name = RouteName.ToValidFilename();
                route.Tour = Tracking.Tour;

                Dictionary<TrackingWaypoint, PointRoutePoint> collectionWaypoints = new Dictionary<TrackingWaypoint, PointRoutePoint>();
                OnMessageAnnounced("Erstelle Wegpunkte");
                OnProgressChanged(30);
                foreach (TrackingWaypoint waypoint in Tracking)
                {
                    PointRoutePoint point = new PointRoutePoint();
                    point.Name = waypoint.Name;
                    point.Position = waypoint.Position;
                    point.Type = waypoint.Type;
                    // Comment points become ordinary waypoints in the route. This happens before
                    // the collection-type check, so that check sees the converted type.
                    if (point.Type == PointBaseType.KOMMENTAR)
                    {
                        point.Type = PointBaseType.WEGPUNKT;
                    }
                    if (PointBaseTypes.Collection.Contains(point.Type))
                    {
                        collectionWaypoints.Add(waypoint, point);
                    }

                    // Matching uses the exact comment text, and the first selected row wins when
                    // several match. A waypoint with no matching row gets no comment from the
                    // mapping.
                    TrackingRouteComment routeComment = Comments.FirstOrDefault(c => c.TrackingComment == waypoint.Comment && c.IsSelected == true);
                    if (routeComment != null)
                    {
                        // Semicolons in the route comment become commas, so "a;b" is stored as
                        // "a,b".
                        point.Comment = routeComment.RouteComment.Replace(";", ",");
                        point.IsPopup = routeComment.IsPopup;
                    }
                    route.Add(point);
                }

                PointRouteHelper pointRouteHelper = new PointRouteHelper();
                // Forwards the helper's own progress reports to this use case's listeners.
                pointRouteHelper.ProgressChanged += new DataEventHandler<int>(helper_ProgressChanged);
                // The trimming steps run in this fixed order (approach, dumps, return), and each
                // runs only when its flag is set.
                if (RemoveApproach)
                {
                    OnMessageAnnounced("Entferne Anfahrt");
                    pointRouteHelper.RemoveApproach(route);
                }

                if (RemoveDumps)
                {
                    OnMessageAnnounced("Entferne Entleerfahrten");
                    pointRouteHelper.RemoveDumps(route);
                }

                if (RemoveReturn)
                {
                    OnMessageAnnounced("Entferne Rückfahrt");
                    pointRouteHelper.RemoveReturn(route);
                }

                if (LinkCollectionPoints)
                {
                    IEnumerable<CollectionPoint> collectionPoints = new List<CollectionPoint>();
                    // Only collection points with a vat whose fraction equals the tour's first
                    // fraction, or lies in its hierarchy, qualify. Without a tour or a first
                    // fraction the list stays empty and no points get linked.
                    if (route.Tour != null && route.Tour.FirstFraction != null)
                    {
                        collectionPoints = Resources.GetAll<CollectionPoint>()
                            .Where(p => p.Vats.Any(x => FractionHelper.IsEqualOrInHierarchy(x.Fraction, route.Tour.FirstFraction)));
                    }

                    OnMessageAnnounced("Sammelstellen werden verknüpft");
                    OnProgressChanged(60);
                    KDTree<CollectionPoint> tree = KDTreeController.Instance.GetTree(collectionPoints);
                    // Every collection-type route point receives all qualifying collection points
                    // within CollectionPointSearchRadius of its position, so one collection point
                    // can end up linked to several route points.
                    foreach (PointRoutePoint point in route.Where(p => PointBaseTypes.Collection.Contains(p.Type)))
                    {
                        foreach (CollectionPoint collectionPoint in tree.FindInRange(point.Position, CollectionPointSearchRadius))
                        {
                            point.CollectionPoints.Add(collectionPoint);
                        }
                    }
                }

                // Route is assigned only after every step has succeeded.
                Route = route;
                OnProgressChanged(100);
                OnFinished("Route wurde erstellt");
            }
            catch (Exception ex)
            {
                OnAborted(ex);
            }

        }

        private void helper_ProgressChanged(object sender, int data)
        {
            this.OnProgressChanged(data);
        }

        public override void Validate()
        {
            // The checks run in this order, and the first missing value is reported together with
            // its property name.
            if (Tracking == null)
            {
                throw new ValidationException("Es wurde keine Aufzeichnung ausgewählt", "Tracking");
            }
            if (string.IsNullOrEmpty(RouteName))
            {
                throw new ValidationException("Es wurde kein Name für die Route angegeben", "RouteName");
            }
            if (Resources == null)
            {
                throw new ValidationException("Es wurde kein ResourceManager gefunden", "Resources");
            }
        }
    }
}
