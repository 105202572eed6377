/*
 * Grows competing candidate Paths link by link along RoadNetwork and keeps the cheapest. Each step
 * walks part of the tracking. At every point it seeds Paths if none are held, splits the matching
 * at time-and-distance gaps, and branches a Path at its far junction once enough of its last link
 * has been driven. Each Path's distance to its snapped point is added as penalty, and the list is
 * pruned above 30. The state object carries Paths and start indices between calls; after the last
 * point, the best Path of each section is merged into MatchingResult.
 */
using Zalnetec.MapMatching.Domain;
using Zalnetec.MapMatching.GIS;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.Algorithm
{
    /// <summary>
    /// CurrentPaths maps each live Path to the tracking index from which its driven distance is
    /// measured. BestPaths collects the winning Path of each closed section in tracking order.
    /// </summary>
    public class MarchalMapMatchingState : MapMatchingState
    {

        public MarchalMapMatchingState() : base()
        {
            BestPaths = new List<Path>();
            CurrentPaths = new Dictionary<Path, int>();
        }


        public List<Path> BestPaths { get; set; }
        public Dictionary<Path, int> CurrentPaths { get; set; }
    }

    public class MarchalImprovedMapMatchingState : MapMatchingState
    {

        public MarchalImprovedMapMatchingState() : base()
        {
            BestPaths = new List<Path>();
            CurrentPaths = new List<Path>();
            TotalAvgOffCourseFailure = 0;
            AvgOffCourseFailure = 0;
        }

        public List<Path> BestPaths { get; set; }
        public List<Path> CurrentPaths { get; set; }

        public double TotalAvgOffCourseFailure { get; set; }
        public double AvgOffCourseFailure { get; set; }
    }

    public class MarchalAlgorithm : MapMatchingAlgorithm
    {
        /// <summary>
        /// Maximum number of paths kept before the worse paths are removed
        /// </summary>
        int MAX_PATH_LIST_SIZE = 30;

        /// <summary>
        /// Maximum offset of a drivelink waypoint to a streetlink
        /// </summary>
        double MAX_DISTANCE_TO_LINK = 20;

        /// <summary>
        /// The minimum distance before extending a path. Increase the constant for faster processing by decreasing the amount off path extensions.
        /// Recommendes values for the constant a between 0.5 and 0.8.
        /// </summary>
        double ALPHA = 0.5;

        /// <summary>
        /// A gap splits the matching only when more than 20 seconds and more than 80 metres both
        /// lie between consecutive points.
        /// </summary>
        double MAX_DISTANCE_BETWEEN_POINTS = 80;
        int SECONDS_BETWEEN_POINTS_TO_SPLIT = 20;

        public MarchalAlgorithm() : base("Marchal")
        {


        }





        /// <summary>
        /// A single unbounded step from a fresh state matches the whole tracking at once.
        /// </summary>
        protected override void Match()
        {
            MatchStep(null, Double.PositiveInfinity);

            OnFinished("Map-Matching abgeschlossen!");
        }


        /// <summary>
        /// Lets a caller process the tracking in chunks of about stepSize metres by passing the
        /// returned state back in; null starts a new matching.
        /// </summary>
        public override MapMatchingState MatchStepByStep(MapMatchingState matchingState, double stepSize)
        {
            if (matchingState != null && !(matchingState is MarchalMapMatchingState))
                throw new ArgumentException("Given MapMatchingState is not of type MarchalMapMatchingState", "matchingState");

            if (stepSize <= 0)
                throw new ArgumentException("Given stepSize isn't a valid distance value", "stepSize");

            return MatchStep(matchingState as MarchalMapMatchingState, stepSize);
        }

        /// <summary>
        /// Performs a Map-Matching step and returns the updated matching state
        /// </summary>
        /// <param name="state">The state of a previous matching step or null to start a new matching</param>
        /// <param name="maxMatchingDistance">The distance requested for this matching step</param>
        private MarchalMapMatchingState MatchStep(MarchalMapMatchingState state, double maxMatchingDistance)
        {
            if (SourceTracking == null)
                return null;

            if (state == null)
                state = new MarchalMapMatchingState();
            else
            if (state.MatchingCompleted)
                return state;

            // The step ends at the point where the distance walked along the tracking passes maxMatchingDistance.
            int lastIndex = state.NextWaypoint;
            // The distance is added after the check, so the point where the walked distance first
            // exceeds the limit still belongs to the step. Example: from index 0 with 30 m gaps
            // and a 50 m step, walked goes 0, 30, 60, and lastIndex stops at 2. The bound Count −
            // 2 keeps the final tracking point out of every step.
            for (double walked = 0; lastIndex < SourceTracking.Count - 2 && walked <= maxMatchingDistance; lastIndex++)
                walked += SourceTracking[lastIndex].Position.DistanceTo(SourceTracking[lastIndex + 1].Position, DistanceUnit.METERS);

            long maxElapsedTime = TimeSpan.TicksPerSecond * SECONDS_BETWEEN_POINTS_TO_SPLIT;

            //Pfad/Index Variablen

            List<Path> newPaths = new List<Path>();


            // Gaps are measured from the point before the step start, or from the first point when
            // starting. Every point must implement IMapMatchingTimePoint, or the cast throws.
            IMapMatchingTimePoint lastWaypoint = state.NextWaypoint > 0 ? (IMapMatchingTimePoint)SourceTracking[state.NextWaypoint - 1] : (IMapMatchingTimePoint)SourceTracking[0];



            for (int i = state.NextWaypoint; i < SourceTracking.Count - 1 && i <= lastIndex; i++)
            {
                // Aborting returns without advancing NextWaypoint or building a result.
                if (Abort)
                    return state;

                OnProgressChanged(i, SourceTracking.Count);


                var waypoint = (IMapMatchingTimePoint)SourceTracking[i];

                //configure start paths
                if (state.CurrentPaths.Count == 0)
                {
                    var initializationPathList = mmHelper.GetInitializationPathList(waypoint.Position, MAX_DISTANCE_TO_LINK, RoadNetwork);
                    foreach (var path in initializationPathList)
                        state.CurrentPaths.Add(path, i);
                }

                // On a gap, the cheapest current Path closes the section, and matching restarts
                // from Paths seeded around this point.
                if (waypoint.Time.Ticks - lastWaypoint.Time.Ticks > maxElapsedTime && waypoint.Position.QuickDistanceTo(lastWaypoint.Position, DistanceUnit.METERS) > MAX_DISTANCE_BETWEEN_POINTS)
                {
                    List<Path> paths = new List<Path>(state.CurrentPaths.Keys);
                    paths.Sort();

                    if (paths.Count > 0)
                        state.BestPaths.Add(paths[0]);

                    state.CurrentPaths.Clear();
                    var initializationPathList = mmHelper.GetInitializationPathList(waypoint.Position, MAX_DISTANCE_TO_LINK, RoadNetwork);
                    foreach (var path in initializationPathList)
                        state.CurrentPaths.Add(path, i);

                }

                //Nun für alle S_i (src i), die in currentPathList sind, Distanzen überpüfen
                //Wenn eine S_i-Zuordnung schon den ALPHA-Anteil ihrer Länge hat, dann den an eine Wegpunkt anhängenden Pfad klonen und den neuen Link hinzufügen.

                int nKeys = state.CurrentPaths.Keys.Count;
                // The count is taken before the loop, and extensions are only joined after it, so
                // new copies are not processed twice for this point. Each copy is made before its
                // parent's score update, so it gets this point's distance only once, for its new
                // link.
                for (int tmp = 0; tmp < nKeys; tmp++)
                {
                    KeyValuePair<Path, int> currentPath = state.CurrentPaths.ElementAt(tmp);

                    IMapMatchingLink lastStreetLink = currentPath.Key.LastStreetLink;

                    double currentPathLength = TrackingHelper.GetLengthForTrackingPart(SourceTracking, currentPath.Value, i);

                    // Extends once the tracking driven since the start index exceeds ALPHA times
                    // the last link's length, e.g. more than 50 m on a 100 m link. The parent Path
                    // stays in the set beside its copies.
                    if (currentPathLength > ALPHA * lastStreetLink.Length)
                    {
                        //Path is longer then first treshold. extend path if there is a successor

                        //Get successors


                        var links = new List<IMapMatchingLink>();
                        // The far junction is the end of the last link opposite LastJunctionPoint.
                        // Every link found there, except the last link itself, yields an extended
                        // copy.
                        if (lastStreetLink.FirstPoint.Equals(currentPath.Key.LastJunctionPoint))
                            links = streetQueryHelper.GetStreetGroupsForJunction(lastStreetLink.LastPoint, RoadNetwork);
                        else
                            links = streetQueryHelper.GetStreetGroupsForJunction(lastStreetLink.FirstPoint, RoadNetwork);

                        foreach (var link in links)
                            if (!link.Equals(currentPath.Key.LastStreetLink))
                                newPaths.Add(currentPath.Key.CreateExtendedCopy(link));


                    }

                    // Snaps the point onto the nearest segment of the last link and adds the snap
                    // distance to PathScore as a penalty. It then records the original point
                    // paired with a copy moved onto the link.
                    int nextStreetSegment = StreetLinkHelper.GetNearestStreetSegment(lastStreetLink, waypoint.Position);
                    LatLon candidateStreetSegmentPoint = MathUtil.ClosestPoint(waypoint.Position, lastStreetLink.Points[nextStreetSegment], lastStreetLink.Points[nextStreetSegment + 1]);

                    currentPath.Key.UpdateScore(candidateStreetSegmentPoint.QuickDistanceTo(waypoint.Position, DistanceUnit.METERS));
                    var pointCopy = waypoint.CreateCopy();
                    pointCopy.Position = candidateStreetSegmentPoint;
                    currentPath.Key.MMResult.AddPointPair(waypoint, pointCopy, lastStreetLink);
                }

                foreach (var path in newPaths)
                {
                    int nextStreetSegment = StreetLinkHelper.GetNearestStreetSegment(path.LastStreetLink, waypoint.Position);
                    LatLon candidateStreetSegmentPoint = MathUtil.ClosestPoint(waypoint.Position, path.LastStreetLink.Points[nextStreetSegment],
                        path.LastStreetLink.Points[nextStreetSegment + 1]);

                    path.UpdateScore(candidateStreetSegmentPoint.QuickDistanceTo(waypoint.Position, DistanceUnit.METERS));
                    var pointCopy = waypoint.CreateCopy();
                    pointCopy.Position = candidateStreetSegmentPoint;
                    path.MMResult.AddPointPair(waypoint, pointCopy, path.LastStreetLink);

                    state.CurrentPaths.Add(path, i);
                }
                newPaths.Clear();


                if (state.CurrentPaths.Count > MAX_PATH_LIST_SIZE)
                {
                    //Remove worse paths
                    List<Path> paths = new List<Path>(state.CurrentPaths.Keys);
                    paths.Sort();
                    // Keeps indices 0 to Count/4 of the ascending list, which hold the lowest
                    // penalties. Example: 31 Paths give Count/4 = 7, so indices 30 down to 8 are
                    // removed and 8 remain.
                    for (int j = paths.Count - 1; j > paths.Count / 4; j--)
                    {
                        state.CurrentPaths.Remove(paths[j]);
                    }
                }

                lastWaypoint = waypoint;
            }

            // Once the next start reaches the final tracking point, the last section's best Path
            // is stored. All sections are then combined in order into MatchingResult.
            state.NextWaypoint = lastIndex + 1;

            if (state.NextWaypoint >= SourceTracking.Count - 1)
            {
                List<Path> paths = new List<Path>(state.CurrentPaths.Keys);
                paths.Sort();

                if (paths.Count > 0)
                    state.BestPaths.Add(paths[0]);

                MatchingResult = new MapMatchingResult();
                foreach (var bestPath in state.BestPaths)
                    MatchingResult.Combine(bestPath.MMResult);
            }

            return state;
        }
    }
}
