/*
 * Matches a GPS track onto street links by keeping a list of candidate paths, each scored by how
 * far the track points lie from its links. MatchStep walks the track point by point. It seeds
 * paths near a point when none exist, projects the point onto each path's last link and branches
 * paths at the next junction, also bridging short links through BridgeTooShortLinks. It then
 * re-sorts the list by score and trims it with CleanUpPathList. All progress lives in a
 * MarchalImprovedMapMatchingState, so MatchStepByStep can resume in slices of matched distance,
 * while Match runs everything in one call with an unlimited distance. The bestPathScore field
 * carries the previous best score from one point to the next and across resumed calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using Zalnetec.MapMatching.Domain;
using Zalnetec.MapMatching.GIS;

namespace Zalnetec.MapMatching.Algorithm
{
    /// <summary>
    /// Implementation of the map-matching algorithm described by P. Marchal.
    /// </summary>
    public class MarchalImprovedPointRouteAlgorithm : MapMatchingAlgorithm
    {
        /// <summary>
        /// Best (lowest) path score after the previous point; the difference to the new best score
        /// feeds AvgOffCourseFailure, and it is restored from the state's first path when resuming.
        /// </summary>
        private double bestPathScore;

        private int OFF_COURSE_CHECK_INTERVALL = 50;
        /// <summary>
        /// Once the candidate list holds more than MAX_PATH_LIST_SIZE paths it is cut down to
        /// DEFAULT_PATH_LIST_SIZE, keeping at most five paths per identical score.
        /// </summary>
        private int MAX_PATH_LIST_SIZE = 300;
        private int DEFAULT_PATH_LIST_SIZE = 100;

        /// <summary>
        /// Radius in meters for finding the links that seed the initial candidate paths around a
        /// track point.
        /// </summary>
        private double MAX_DISTANCE_TO_LINK = 20;
        private double MAX_DISTANCE_BETWEEN_POINTS = 100;
        private int SECONDS_BETWEEN_POINTS_TO_SPLIT = 20;

        /// <summary>
        /// Half sizes in meters of the box built around the next junction; a track point inside it
        /// causes the path to branch onto the junction's links.
        /// </summary>
        private double JUNCTION_BB_HALF_ORTHOGONAL_WIDTH = 30;
        private double JUNCTION_BB_HALF_PARALLEL_WIDTH = 30;

        /// <summary>
        /// Links no longer than this (meters) are bridged onward by BridgeTooShortLinks, for at
        /// most MAX_BRIDGE_DEPTH levels.
        /// </summary>
        private double MIN_STREETLINK_LENGTH = 40;
        private int MAX_BRIDGE_DEPTH = 4;

        /// <summary>
        /// A path branches once the distance matched along its last link exceeds this share of the
        /// link length, e.g. 72 m matched on a 100 m link exceeds 70 m.
        /// </summary>
        private double MATCHED_PERCENTAGE_FOR_NEW_LINK = 0.7;       


        /// <summary>
        /// Standardconstructor. Initializes a new instance of the Marchal-algorithm.
        /// </summary>
        public MarchalImprovedPointRouteAlgorithm()
            : base("Marchal_Improved")
        {
        }

        /// <summary>
        /// A null state starts fresh, and an infinite distance limit lets the loop run up to the
        /// track's second-to-last point in one call.
        /// </summary>
        protected override void Match()
        {
            MatchStep(null, Double.PositiveInfinity);
        }

        /// <summary>
        /// The state must be null or a MarchalImprovedMapMatchingState, and stepSize is the track
        /// distance in meters to match per call; both are checked before any work starts.
        /// </summary>
        public override MapMatchingState MatchStepByStep(MapMatchingState matchingState, double stepSize)
        {
            if (matchingState != null && !(matchingState is MarchalImprovedMapMatchingState)) throw new ArgumentException("Given MapMatchingState is not of type MarchalImprovedMapMatchingState", "matchingState");
            if (stepSize <= 0) throw new ArgumentException("Given stepSize isn't a valid distance value", "stepSize");

            return MatchStep(matchingState as MarchalImprovedMapMatchingState, stepSize);
        }

        /// <summary>
        /// Returns null when there is no tracking, the state unchanged when matching is already
        /// complete, and the partly advanced state when Abort is set mid-loop.
        /// </summary>
        private MarchalImprovedMapMatchingState MatchStep(MarchalImprovedMapMatchingState state, double stepSize)
        {
            if (SourceTracking == null)
                return null;

            OnMessageAnnounced("MapMatching initialisieren");
            OnProgressChanged(30);

            // The street query helper is set to the whole track's bounding box before any junction
            // or link lookup below.
            streetQueryHelper.Initialize(TrackingHelper.GetBoundingBox(SourceTracking));

            OnProgressChanged(100);
            OnMessageAnnounced("MapMatching ausführen");

            if (state == null)
            {
                state = new MarchalImprovedMapMatchingState();
                // On a first call the distance limit equals stepSize, and indices below 2 are
                // processed whatever distance they cover.
                state.MaxMatchingDistance = stepSize;
                state.AtLeastUntilPointIndex = 2;
            }
            else if (state.MatchingCompleted) return state;
            else
            {
                // The list is kept sorted ascending, so index 0 holds the best score left by the
                // previous call.
                if (state.CurrentPaths.Count > 0)
                    bestPathScore = state.CurrentPaths[0].PathScore;
            }

            List<Path> newPaths = new List<Path>();
            // Records the index minimum and the distance limit this call runs under.
            state.MatchStepPoints.Add(new Tuple<int, double>(state.AtLeastUntilPointIndex, state.MaxMatchingDistance));

            // On a fresh start this is point 0, the same point as the first current point.
            IMapMatchingPoint trackingPointBefore = (state.NextWaypoint > 0) ? SourceTracking[state.NextWaypoint - 1] : SourceTracking[0];
            IMapMatchingPoint currentTrackingPoint;

            List<IMapMatchingPoint> unmatchedPoints = new List<IMapMatchingPoint>();

            double currentDistanceMatched = 0;
            double currentContinuousDistanceMatched = 0;
            bool isFirstPoint = true;

            // i is declared outside the loop so the stop index can be stored afterwards. The loop
            // runs while the summed distance is within the limit or i is below
            // AtLeastUntilPointIndex. Because the check happens at the next iteration, the point
            // that pushes the total past the limit is still matched. The last track point is never
            // processed here, because the bound is Count - 1.
            int i = 0;
            for (i = state.NextWaypoint; i < SourceTracking.Count - 1 && (currentDistanceMatched <= state.MaxMatchingDistance || i < state.AtLeastUntilPointIndex); i++)
            {
                if (Abort)
                    return state;

                OnProgressChanged(i, SourceTracking.Count);
                currentTrackingPoint = SourceTracking[i];

                // create initial Path objects if necessary
                if (state.CurrentPaths.Count == 0)
                {
                    // When no candidates exist, paths are seeded from links within
                    // MAX_DISTANCE_TO_LINK of this point; if none are found, the point is buffered
                    // as unmatched below.
                    state.CurrentPaths.AddRange(mmHelper.GetInitializationPathList(currentTrackingPoint.Position, MAX_DISTANCE_TO_LINK));
                }

                // The first point of each call adds no distance, even when resuming after an
                // earlier call.
                if (!isFirstPoint)
                {
                    currentContinuousDistanceMatched = currentTrackingPoint.Position.QuickDistanceTo(trackingPointBefore.Position, DistanceUnit.Meter);
                    currentDistanceMatched = currentDistanceMatched + currentContinuousDistanceMatched;
                }

                isFirstPoint = false;

                // Without any candidate path the point cannot be projected, so it is kept until
                // paths exist.
                if (state.CurrentPaths.Count < 1)
                {
                    unmatchedPoints.Add(currentTrackingPoint);
                    trackingPointBefore = currentTrackingPoint;
                    continue;
                }

                if (unmatchedPoints.Count > 0)
                {
                    // Buffered points are paired with themselves on each path's last link, so
                    // every path's result keeps all track points in order.
                    foreach (Domain.Path bestPath in state.CurrentPaths)
                    {
                        foreach (IMapMatchingPoint unmatchedPoint in unmatchedPoints)
                        {
                            bestPath.MMResult.AddPointPair(unmatchedPoint, unmatchedPoint, bestPath.LastStreetLink);
                        }
                    }

                    unmatchedPoints.Clear();
                }

                // search, for paths, that should be extended
                for (int j = 0; j < state.CurrentPaths.Count; j++)
                {
                    Path currentPath = state.CurrentPaths[j];
                    IMapMatchingLink lastStreetLink = currentPath.LastStreetLink;

                    LatLon nextJunction = LatLon.Empty;
                    double nextBearing = 0;
                    // Yields the link end the path is heading toward and the bearing used to
                    // orient the junction box.
                    nextJunction = GetNextJunction(currentPath, lastStreetLink, out nextBearing);

                    // calculate nearest street segment
                    int nearestStreetSegmentIndex = StreetLinkHelper.GetNearestStreetSegment(lastStreetLink, currentTrackingPoint.Position);
                    // Projects the point onto the nearest segment of the last link; the segment
                    // index plus one must still be a valid point index.
                    LatLon nearestStreetLinkPoint = MathUtil.ClosestPoint(currentTrackingPoint.Position, lastStreetLink.Points[nearestStreetSegmentIndex], lastStreetLink.Points[nearestStreetSegmentIndex + 1]);

                    // length between last match point on Street link and current nearest street link point
                    // lastMapMatchedPoint is initialized with LatLon.Emtpy -> then the next junction point isn't mapmatched, so use lastJunctionPoint for measurement
                    double distanceBetweenLastMatchedPointAndCurrentMatchedPoint = 0;
                    // Until a point has been matched on the last link, LastMapMatchedPoint is
                    // LatLon.Empty, and progress is measured from the junction where the link was
                    // entered.
                    LatLon lastPoint = currentPath.LastMapMatchedPoint;
                    if (lastPoint.Equals(LatLon.Empty))
                    {
                        lastPoint = currentPath.LastJunctionPoint;
                        distanceBetweenLastMatchedPointAndCurrentMatchedPoint = lastPoint.QuickDistanceTo(nearestStreetLinkPoint, DistanceUnit.Meter);
                    }
                    else
                    {
                        lastPoint = currentPath.LastMapMatchedPoint;
                        distanceBetweenLastMatchedPointAndCurrentMatchedPoint = lastPoint.QuickDistanceTo(nearestStreetLinkPoint, DistanceUnit.Meter);
                    }
                    

                    // Along-link progress is approximated by summing straight distances between
                    // successive projections.
                    currentPath.MatchedDistanceToLastLink += distanceBetweenLastMatchedPointAndCurrentMatchedPoint;
                    currentPath.LastMapMatchedPoint = nearestStreetLinkPoint;

                    // check if current point is in junction bounding box 
                    BoundingBox nextJunctionBoundingBox = mmHelper.BuildBoundingBoxAroundJunctionPoint(nextJunction, nextBearing, JUNCTION_BB_HALF_PARALLEL_WIDTH, JUNCTION_BB_HALF_ORTHOGONAL_WIDTH);


                    // The path branches when the point enters the junction box, when matched
                    // progress exceeds 70% of the link length, or when the projection lands
                    // exactly on the junction.
                    if (nextJunctionBoundingBox.Contains(currentTrackingPoint.Position)
                        // check if path extension is required
                        || currentPath.MatchedDistanceToLastLink > MATCHED_PERCENTAGE_FOR_NEW_LINK * currentPath.LastStreetLink.Length || nearestStreetLinkPoint.Equals(nextJunction))
                    {
                        // extend state.CurrentPaths with streetlinks that connect next junction
                        foreach (IMapMatchingLink extendedSlg in streetQueryHelper.GetStreetGroupsForJunction(nextJunction))
                        {
                            // if extendedSlg is identical to the last streetlink
                            // do net extend state.CurrentPaths
                            if (extendedSlg.Equals(currentPath.LastStreetLink))
                                continue;

                            // The original path stays in the list unchanged; each other link at
                            // the junction adds a new branch.
                            Domain.Path extendedPath = currentPath.CreateExtendedCopy(extendedSlg);

                            newPaths.Add(extendedPath);
                            // add a second path (the reversed edge to the extended street link will be added to avoid
                            // not connected paths
                            Domain.Path doubleExtendedPath = extendedPath.CreateExtendedCopy(extendedSlg);
                            newPaths.Add(doubleExtendedPath);

                            // Starts bridging at depth 1 from the junction, adding further
                            // branches to newPaths when extendedSlg is short.
                            BridgeTooShortLinks(newPaths, nextJunction, extendedSlg, extendedPath, 1);
                        }
                    }

                    //Calculate UpdateScore and AddingPointPair after extending path by all streetlinks that connects current junction     
                    currentPath.UpdateScore(nearestStreetLinkPoint.QuickDistanceTo(currentTrackingPoint.Position, DistanceUnit.Meter));

                    // The score grows with the point's distance to its projection, and the
                    // projected copy is paired with the raw point on the link the path was on
                    // before branching.
                    IMapMatchingPoint newProjectedTrackingPoint = currentTrackingPoint.CreateCopy();
                    newProjectedTrackingPoint.Position = nearestStreetLinkPoint;

                    currentPath.MMResult.AddPointPair(currentTrackingPoint, newProjectedTrackingPoint, lastStreetLink);
                }


                // New branches are scored against the same point on their own last link and then
                // merged, skipping any path the list already contains.
                foreach (Domain.Path path in newPaths)
                {
                    int nearestStreetSegmentIndex = StreetLinkHelper.GetNearestStreetSegment(path.LastStreetLink, currentTrackingPoint.Position);
                    LatLon nearestStreetLinkPoint = MathUtil.ClosestPoint(currentTrackingPoint.Position, path.LastStreetLink.Points[nearestStreetSegmentIndex], path.LastStreetLink.Points[nearestStreetSegmentIndex + 1]);
                    path.UpdateScore(nearestStreetLinkPoint.QuickDistanceTo(currentTrackingPoint.Position, DistanceUnit.Meter));

                    IMapMatchingPoint newProjectedTrackingPoint = currentTrackingPoint.CreateCopy();
                    newProjectedTrackingPoint.Position = nearestStreetLinkPoint;

                    path.MMResult.AddPointPair(currentTrackingPoint, newProjectedTrackingPoint, path.LastStreetLink);

                    if (!state.CurrentPaths.Contains(path))
                    {
                        state.CurrentPaths.Add(path);
                    }
                }
                // Emptied so the next point starts with no pending branches.
                newPaths.Clear();

                if (state.CurrentPaths.Count > 0)
                {
                    // sort result ascending by score (first = best score)
                    state.CurrentPaths = state.CurrentPaths.OrderBy(path => path.PathScore).ThenBy(path => path.StreetLinks.Count).ToList();

                    //Calculation of average failure 
                    state.AvgOffCourseFailure += state.CurrentPaths.First().PathScore - bestPathScore;
                    state.AvgOffCourseFailure /= 2;
                    bestPathScore = state.CurrentPaths.First().PathScore;

                    // Trimming only after sorting keeps the best paths when the list is cut.
                    if (state.CurrentPaths.Count > MAX_PATH_LIST_SIZE)
                    {
                        state.CurrentPaths = CleanUpPathList(state.CurrentPaths, DEFAULT_PATH_LIST_SIZE, 5);
                    }
                }


                trackingPointBefore = currentTrackingPoint;
            }

            // NextWaypoint has been changed in this step => store new index
            if (i < state.AtLeastUntilPointIndex) state.NextWaypoint = state.AtLeastUntilPointIndex + 1;
            else state.NextWaypoint = i;

            // When the forced minimum pushed the matched distance past the limit, the limit rises
            // in whole stepSize increments until it covers it, e.g. limit 500, step 500, matched
            // 1200 gives 1000 and then 1500.
            if (currentDistanceMatched > state.MaxMatchingDistance && i <= state.AtLeastUntilPointIndex)
            {
                while (state.MaxMatchingDistance < currentDistanceMatched)
                {
                    state.MaxMatchingDistance += stepSize;
                }
            }

            // Points buffered after the last point that had candidates are paired with themselves,
            // so they still appear in every result.
            if (unmatchedPoints.Count > 0)
            {
                foreach (Domain.Path bestPath in state.CurrentPaths)
                {
                    foreach (IMapMatchingPoint unmatchedPoint in unmatchedPoints)
                    {
                        bestPath.MMResult.AddPointPair(unmatchedPoint, unmatchedPoint, bestPath.LastStreetLink);
                    }
                }

                unmatchedPoints.Clear();
            }

            return state;
        }


        /// <summary>
        /// The next junction is the end of the link away from LastJunctionPoint, unless that far
        /// end connects at most one link (a dead end), in which case the entered end is used
        /// instead. The bearing points from the junction into the link, using the second or
        /// second-to-last link point. Throws when the link touches LastJunctionPoint at neither
        /// end.
        /// </summary>
        private LatLon GetNextJunction(Domain.Path path, IMapMatchingLink lastStreetLink, out double bearing)
        {
            LatLon nextJunction;

            if (lastStreetLink.FirstPoint.Equals(path.LastJunctionPoint))
            {
                if (streetQueryHelper.GetStreetGroupsForJunction(lastStreetLink.LastPoint).Count <= 1)
                {
                    nextJunction = lastStreetLink.FirstPoint;
                    bearing = MathUtil.GetHeading(nextJunction, lastStreetLink.Points[1]);
                }
                else
                {
                    nextJunction = lastStreetLink.LastPoint;
                    bearing = MathUtil.GetHeading(nextJunction, lastStreetLink.Points[lastStreetLink.Points.Count - 2]);
                }
            }
            else if (lastStreetLink.LastPoint.Equals(path.LastJunctionPoint))
            {
                if (streetQueryHelper.GetStreetGroupsForJunction(lastStreetLink.FirstPoint).Count <= 1)
                {
                    nextJunction = lastStreetLink.LastPoint;
                    bearing = MathUtil.GetHeading(nextJunction, lastStreetLink.Points[lastStreetLink.Points.Count - 2]);
                }
                else
                {
                    nextJunction = lastStreetLink.FirstPoint;
                    bearing = MathUtil.GetHeading(nextJunction, lastStreetLink.Points[1]);
                }
            }
            else
            {
                throw new Exception("[MatchStep]: The Last StreetLink isn't connected to the last junction point!");
            }

            return nextJunction;
        }

        /// <summary>
        /// Sorts by score, then link count. When the score changes and the run of equal scores
        /// starting at currentMinIndex is longer than maxNumberOfPathesWithSameScore, the extra
        /// entries are removed and scanning resumes after the kept ones. For example, with a limit
        /// of 5, a run starting at 0 and a change found at i = 9 removes 4 entries from index 5 and
        /// sets i to 5.
        /// </summary>
        private List<Domain.Path> CleanUpPathList(List<Domain.Path> pathList, int maxListSize, int maxNumberOfPathesWithSameScore)
        {
            List<Domain.Path> sortedList = pathList.OrderBy(path => path.PathScore).ThenBy(path => path.StreetLinks.Count).ToList();
            Domain.Path currentPath = sortedList[0];
            int currentMinIndex = 0;

            for (int i = 1; i < sortedList.Count - 1 && i < maxListSize; i++, i++)
            {
                Domain.Path compPath = sortedList[i];

                if (compPath.PathScore != currentPath.PathScore)
                {
                    if (i - currentMinIndex > maxNumberOfPathesWithSameScore)
                    {
                        sortedList.RemoveRange((currentMinIndex + maxNumberOfPathesWithSameScore), (i - currentMinIndex - maxNumberOfPathesWithSameScore));
                        i = currentMinIndex + maxNumberOfPathesWithSameScore;
                    }

                    currentMinIndex = i;
                }

                currentPath = compPath;
            }

            // Take returns the whole list when it already holds fewer than maxListSize paths.
            return sortedList.Take(maxListSize).ToList();
        }


        #region Help-Methods

        /// <summary>
        /// Create one or more additional paths when extended street link is not reached by routing in one step.
        /// </summary>
        /// <param name="newPaths">The list of newly created paths. New created paths will be added to this list.</param>
        /// <param name="currentJunctionPoint">The last know junction.</param>
        /// <param name="extendedSlg">The streetlink that has to be checked.</param>
        /// <param name="currentPath">The current path that has been extended by current junction and streetlink.</param>
        private void BridgeTooShortLinks(List<Domain.Path> newPaths, LatLon currentJunctionPoint, IMapMatchingLink extendedSlg, Domain.Path currentPath, int depth)
        {
            // Acts only on links no longer than MIN_STREETLINK_LENGTH. Depth starts at 1 and grows
            // by one per recursion, so with MAX_BRIDGE_DEPTH 4 at most four short links in a row
            // spawn further branches.
            if (extendedSlg.Length <= MIN_STREETLINK_LENGTH && depth <= MAX_BRIDGE_DEPTH)
            {
                LatLon newCurrentJunctionPoint = LatLon.Empty;

                // The end of extendedSlg opposite the current junction becomes the junction for
                // the next level.
                if (extendedSlg.FirstPoint.Equals(currentJunctionPoint))
                {
                    newCurrentJunctionPoint = extendedSlg.LastPoint;
                }
                else if (extendedSlg.LastPoint.Equals(currentJunctionPoint))
                {
                    newCurrentJunctionPoint = extendedSlg.FirstPoint;
                }
                else
                {
                    throw new Exception("[BridgeTooShortLinks]: The Last StreetLink isn't connected to the last junction point!");
                }

                List<IMapMatchingLink> extendedRouteSlgs = null;

                // With MatchToRoadNetwork set, the lookup uses the overload that takes
                // RoadNetwork.
                if (MatchToRoadNetwork)
                {
                    extendedRouteSlgs = streetQueryHelper.GetStreetGroupsForJunction(newCurrentJunctionPoint, RoadNetwork);
                }
                else
                {
                    extendedRouteSlgs = streetQueryHelper.GetStreetGroupsForJunction(newCurrentJunctionPoint);
                }

                foreach (IMapMatchingLink moreExtendedSlg in extendedRouteSlgs)
                {
                    // Skips the link just entered, so no branch turns straight back along it.
                    if (extendedSlg.Equals(moreExtendedSlg)) 
                    {
                        continue;
                    }

                    // Every connecting link yields a branch, but recursion only continues further
                    // from links that are short enough.
                    Domain.Path extendedPath = currentPath.CreateExtendedCopy(moreExtendedSlg);

                    newPaths.Add(extendedPath);

                    BridgeTooShortLinks(newPaths, newCurrentJunctionPoint, moreExtendedSlg, extendedPath, depth + 1);
                }
            }
        }
        #endregion
    }
}
