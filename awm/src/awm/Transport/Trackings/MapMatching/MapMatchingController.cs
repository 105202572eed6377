/*
 * Map-matches a recorded tracking with a selectable algorithm and builds two result trackings from
 * the matched points. Validate checks the inputs, and Implementation then does the work.
 * Implementation runs the chosen algorithm on a worker thread and polls until it finishes or
 * abortThread is set. It then copies the matched waypoints into ResultTracking, optionally shifted
 * sideways to the side of the street. Finally it routes through those points in chunks to fill
 * ResultTrackingStreetLinks. Progress, messages, completion and any exception are reported through
 * the UseCase callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.MapMatching;
using Zalnetec.MapMatching.Algorithm;
using Zalnetec.MapMatching.Domain;
using zalnetec.awm.Transport.RoadNetworks;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.Trackings.MapMatching
{
    public class MapMatchingController : UseCase
    {
        /// <summary>
        /// Set only after the worker thread ends without an abort. Waypoints maps each original
        /// point to its matched point, and WaypointMapping maps it to the link it was matched to.
        /// </summary>
        private MapMatchingResult matchingResult;

        public MapMatchingController() : base("Aufzeichnung Map-Matchen", false)
        {
        }

        public MapMatchingAlgorithms MapMatchingAlgorithm { get; set; }

        public Tracking Tracking { get; set; }

        public RoadNetwork RoadNetwork { get; set; }

        public bool MatchToSyralor { get; set; }

        public bool MatchToSideOfStreet { get; set; }

        public double StreetWidth { get; set; }

        public Tracking ResultTracking { get; private set; }

        public Tracking ResultTrackingStreetLinks { get; private set; }

        public double CalculationTime { get; private set; }

        /// <summary>
        /// A tracking needs at least one waypoint. When matching to a road network, the network
        /// needs at least two entries, so a one-entry network is rejected too.
        /// </summary>
        public override void Validate()
        {
            if (Tracking == null || Tracking.Count <= 0)
                throw new ValidationException("Es muss eine Aufzeichnung die Wegpunkte beinhaltet angegeben werden.");

            if (!MatchToSyralor)
            {
                // Only checked when matching to a road network; matching to SyraLor needs no
                // network, so a null RoadNetwork is accepted there.
                if (RoadNetwork == null || RoadNetwork.Count <= 1)
                    throw new ValidationException("Wenn auf ein Streckennetz gematcht werden soll, muss ein nicht leeres Streckennetz angegeben werden.");
            }
        }

        protected override void Implementation()
        {
            Zalnetec.MapMatching.Algorithm.MapMatchingAlgorithm algorithm = null;

            try
            {
                // An enum value outside the three listed cases throws here; the catch at the end
                // turns that into OnAborted.
                switch (MapMatchingAlgorithm)
                {
                    case MapMatchingAlgorithms.Quddus:
                        algorithm = new QuddusAlgorithm();
                        break;
                    case MapMatchingAlgorithms.Marchal:
                        algorithm = new MarchalAlgorithm();
                        break;
                    case MapMatchingAlgorithms.MarchalImproved:
                        algorithm = new MarchalImprovedAlgorithm();
                        break;
                    default:
                        throw new Exception("Der Angegebene Map-Matching Algorithmus ist nicht verfügbar!");
                }

                // The algorithm gets its own list of the tracking's points. Road-network arcs are
                // passed only when not matching to SyraLor, which matches the rule in Validate.
                algorithm.SourceTracking = new List<IMapMatchingPoint>(Tracking.ToArray());
                algorithm.MatchToRoadNetwork = !MatchToSyralor;

                if (!MatchToSyralor)
                    algorithm.RoadNetwork = new List<IMapMatchingLink>(RoadNetwork.GetAllArcs(true).ToArray());

                OnMessageAnnounced("Map-Matching gestartet");

                // Progress events raised by the algorithm on the worker thread are forwarded
                // unchanged to this use case's listeners.
                algorithm.ProgressChanged += (sender, data) => OnProgressChanged(data);

                // MapMatch runs on a separate thread so the loop below can keep checking
                // abortThread while matching is in progress.
                var matchingThread = new Thread(new ThreadStart(algorithm.MapMatch));
                matchingThread.Start();

                // warten, bis das Map-Matching beendet oder abgebrochen wurde
                while (!abortThread && matchingThread.IsAlive)
                {
                }

                // On abort the algorithm's Abort flag is set and the method returns at once: no
                // result trackings are built, and neither OnFinished nor OnAborted is raised.
                if (abortThread)
                {
                    algorithm.Abort = true;
                    return;
                }

                matchingResult = algorithm.MatchingResult;

                OnMessageAnnounced("Map-Matching Ergebnis aufbereiten");

                // The result is built from the source tracking and then cleared, so it starts with
                // no waypoints; its name is prefixed to tell it apart from the source.
                ResultTracking = new Tracking(Tracking);
                ResultTracking.Name = "MM-Result von " + Tracking.Name;
                ResultTracking.Clear();

                // Without the side-of-street option, every matched waypoint is cast to
                // TrackingWaypoint and added as it is.
                if (!MatchToSideOfStreet)
                {
                    ZalnetecCollectionExtensions.AddRange<TrackingWaypoint>(ResultTracking,
                        matchingResult.Waypoints.Values.ToList().ConvertAll(wp => (TrackingWaypoint)wp));
                }
                else
                {
                    // The shift is half the street width in meters, for example 3.5 m for a 7 m
                    // street.
                    double offset = StreetWidth / 2;
                    IMapMatchingPoint previousPoint = Tracking[0];

                    for (int i = 1; i < Tracking.Count; i++)
                    {
                        IMapMatchingPoint originalPoint = Tracking[i];
                        IMapMatchingPoint matchedPoint = null;

                        // A point with no match is added at its original position. A matched point
                        // with no link mapping is added at its matched position without a shift.
                        if (matchingResult.Waypoints.TryGetValue(originalPoint, out matchedPoint))
                        {
                            IMapMatchingLink link = null;

                            if (matchingResult.WaypointMapping.TryGetValue(originalPoint, out link))
                            {
                                // The link heading comes from the link segment nearest the matched
                                // point. The driving heading is measured from the previous point
                                // added to the result.
                                int segment = GetSegment(matchedPoint, link);
                                double linkHeading = MathUtil.GetHeading(link.Points[segment], link.Points[segment + 1]);
                                double drivingHeading = MathUtil.GetHeading(previousPoint.Position, matchedPoint.Position);
                                double offsetHeading = 0;

                                // in Fahrtrichtung nach rechts verschieben
                                if (Math.Abs(MathUtil.HeadingDiff(linkHeading, drivingHeading)) < 100)
                                {
                                    // The headings differ by less than 100°, so the vehicle drives
                                    // in the link's direction and +90° points to its right.
                                    // Example: link 300° gives 390°, wrapped to 30°.
                                    offsetHeading = linkHeading + 90;
                                    if (offsetHeading > 360)
                                        offsetHeading -= 360;
                                }
                                else
                                {
                                    // The vehicle drives against the link's direction, so right of
                                    // travel is the link heading −90°. Example: link 40° gives
                                    // −50°, wrapped to 310°.
                                    offsetHeading = linkHeading - 90;
                                    if (offsetHeading < 0)
                                        offsetHeading += 360;
                                }

                                // This changes the Position of the matched point object itself,
                                // which is also the object held in matchingResult.Waypoints.
                                matchedPoint.Position = MathUtil.MoveAhead(matchedPoint.Position, offsetHeading, offset, DistanceUnit.METERS);
                            }

                            // previousPoint follows the last point added, so the next driving
                            // heading is measured from the shifted position.
                            ResultTracking.Add(matchedPoint);
                            previousPoint = matchedPoint;
                        }
                        else
                        {
                            ResultTracking.Add(originalPoint);
                            previousPoint = originalPoint;
                        }
                    }
                }

                // The second result is filled with points returned by route calculations through
                // the matched waypoints.
                ResultTrackingStreetLinks = new Tracking(Tracking);
                ResultTrackingStreetLinks.Name = "MM-Straßen von " + Tracking.Name;
                ResultTrackingStreetLinks.Clear();

                OnProgressChanged(0);

                LatLon lastPosition = LatLon.Empty;
                // Routes are calculated in chunks of at most 50 stops, fewer when duplicate
                // positions are dropped.
                int stopsPerRoute = 50;
                var stops = new List<RouteStop>(stopsPerRoute);

                for (int i = 0; i < ResultTracking.Count; i++)
                {
                    // The check runs before waypoint i is added, so at i = 50 the chunk holds
                    // stops from waypoints 0 to 49. A chunk with only one stop is not routed.
                    if (i % stopsPerRoute == 0 && stops.Count > 1)
                    {
                        OnProgressChanged(i, ResultTracking.Count, true);

                        var route = new Zennetia.SyraLor.Routing.Route();
                        route.AddStops(stops.ToArray());

                        var directions = route.GetDirections();
                        if (directions != null)
                        {
                            // Route points carry the current time, not the time of the recorded
                            // waypoints.
                            foreach (LatLon point in directions.Points)
                                ResultTrackingStreetLinks.Add(new TrackingWaypoint(point, DateTime.Now));
                        }

                        // The chunk's last stop starts the next chunk, so consecutive routes join
                        // without a gap.
                        RouteStop lastStop = stops[stops.Count - 1];
                        stops.Clear();
                        stops.Add(lastStop);
                    }

                    TrackingWaypoint waypoint = ResultTracking[i];

                    // A waypoint at the same position as the one before adds no new stop. The
                    // first waypoint always adds one, because lastPosition still equals
                    // LatLon.Empty.
                    if (lastPosition.Equals(LatLon.Empty) || !waypoint.Position.Equals(lastPosition))
                        stops.Add(new RouteStop(waypoint.Position));

                    lastPosition = waypoint.Position;
                }

                // Routes whatever is left after the last full chunk, as long as it holds at least
                // two stops.
                if (stops.Count > 1)
                {
                    var route = new Zennetia.SyraLor.Routing.Route();
                    route.AddStops(stops.ToArray());

                    var directions = route.GetDirections();
                    if (directions != null)
                    {
                        foreach (LatLon point in directions.Points)
                            ResultTrackingStreetLinks.Add(new TrackingWaypoint(point, DateTime.Now));
                    }
                }

                // Only the algorithm's own duration is reported; result preparation and routing
                // are not included.
                CalculationTime = algorithm.Duration.TotalMilliseconds;

                OnMessageAnnounced("Map-Matching erfolgreich abgeschlossen");
                OnProgressChanged(100);
                OnFinished("Map-Matching abgeschlossen");
            }
            catch (Exception ex)
            {
                // Any exception thrown in selection, matching, result preparation or routing ends
                // the use case through OnAborted instead of OnFinished.
                OnAborted(ex);
            }
        }

        /// <summary>
        /// Returns the index i of the link segment from Points[i] to Points[i + 1] with the
        /// smallest distance to the matched point. On equal distances the earlier segment wins,
        /// because the comparison is strict. A link with fewer than two points returns 0.
        /// </summary>
        private int GetSegment(IMapMatchingPoint mapMatchedPoint, IMapMatchingLink link)
        {
            int segment = 0;
            double minDistance = double.MaxValue;
            double distance = double.MaxValue;
            LatLon start = LatLon.Empty;
            LatLon end = LatLon.Empty;

            for (int i = 0; i < link.Points.Count - 1; i++)
            {
                start = link.Points[i];
                end = link.Points[i + 1];
                distance = MathUtil.DistanceFromPointToLine(mapMatchedPoint.Position, start, end, DistanceUnit.METERS);

                if (distance < minDistance)
                {
                    segment = i;
                    minDistance = distance;
                }
            }

            return segment;
        }
    }
}
