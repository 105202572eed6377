/*
 * Matches a sequence of timed track points to street links by tracking many candidate paths at
 * once, each a chain of links with a running score built from the distance between each point and
 * its projection onto the path's current link. For every point, each path is scored on its last
 * link, and when the point reaches the junction ahead it is also copied onto each link leaving
 * that junction, with very short links bridged recursively. The list is re-sorted by score after
 * every point and pruned when it grows too large. Where the track breaks up (a long time and
 * distance gap, or in the road-network variant a sharp score jump), the best path so far is saved
 * and a fresh candidate list is seeded. The state object carries the next point, candidate and
 * best paths, and the running off-course average between step-wise calls; the final result joins
 * the best path of every segment.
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
    /// Implements an improved variant of the Marchal map matching algorithm.
    /// </summary>
    public class MarchalImprovedAlgorithm : MapMatchingAlgorithm
    {
        /// <summary>
        /// Score of the best candidate after the last processed point; each new point's increase
        /// over it feeds AvgOffCourseFailure. It is reset to 0 at a track split and restored from
        /// the first (best) path of a resumed state.
        /// </summary>
        private double bestPathScore;
        private int OFF_COURSE_CHECK_INTERVALL = 50;
        /// <summary>
        /// When more than MAX_PATH_LIST_SIZE candidates exist after a point, CleanUpPathList cuts
        /// the list to DEFAULT_PATH_LIST_SIZE, keeping at most five paths per equal score.
        /// </summary>
        private int MAX_PATH_LIST_SIZE = 300;
        private int DEFAULT_PATH_LIST_SIZE = 100;
        /// <summary>
        /// Search radius for the links that seed a fresh candidate list. The road-network variant
        /// also uses it as the largest allowed one-point rise of the best score before it splits
        /// the track.
        /// </summary>
        private double MAX_DISTANCE_TO_LINK = 20d;
        /// <summary>
        /// A split needs both a time gap above SECONDS_BETWEEN_POINTS_TO_SPLIT and a jump above
        /// this distance between consecutive points; a long pause in one place, or a fast jump,
        /// alone does not split.
        /// </summary>
        private double MAX_DISTANCE_BETWEEN_POINTS = 100d;
        private int SECONDS_BETWEEN_POINTS_TO_SPLIT = 20;
        /// <summary>
        /// Half-sizes of the box built around the junction a path is heading for, giving a 60 by 60
        /// area aligned with the link's bearing; a point inside it makes the path branch onto the
        /// links at that junction.
        /// </summary>
        private double JUNCTION_BB_HALF_ORTHOGONAL_WIDTH = 30d;
        private double JUNCTION_BB_HALF_PARALLEL_WIDTH = 30d;
        /// <summary>
        /// A link no longer than this is crossed in the same step by BridgeTooShortLinks, which
        /// adds paths onto the links beyond its far end, to at most MAX_BRIDGE_DEPTH levels of
        /// recursion.
        /// </summary>
        private double MIN_STREETLINK_LENGTH = 40d;
        private int MAX_BRIDGE_DEPTH = 4;
        /// <summary>
        /// MatchStep also branches once the distance matched along the last link exceeds this
        /// fraction of its length: on a 100 long link, 71 matched (more than 70) triggers branching
        /// even outside the junction box.
        /// </summary>
        private double MATCHED_PERCENTAGE_FOR_NEW_LINK = 0.7;

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the MarchalImprovedAlgorithm class.
        /// </summary>
        public MarchalImprovedAlgorithm()
            : base("Marchal_Improved")
        {

        }

        #endregion //Public Constructor

        #region Protected Methods

        /// <summary>
        /// Starts the map matching process.
        /// </summary>
        protected override void Match()
        {
            // Both variants are given an infinite step distance, so one call processes the whole
            // track.
            if (MatchToRoadNetwork)
            {
                MatchStepRoadNetwork(null, Double.PositiveInfinity);
            }
            else
            {
                MatchStep(null, Double.PositiveInfinity);
            }
            OnFinished("Map-Matching abgeschlossen!");
        }

        /// <summary>
        /// Step-wise entry: pass null to start and then the returned state on each later call,
        /// until its MatchingCompleted flag is set. A state of another type or a non-positive step
        /// size is rejected before any matching work.
        /// </summary>
        public override MapMatchingState MatchStepByStep(MapMatchingState matchingState, double stepSize)
        {
            if (matchingState != null && !(matchingState is MarchalImprovedMapMatchingState))
            {
                throw new ArgumentException("Given MapMatchingState is not of type MarchalImprovedMapMatchingState", "matchingState");
            }

            if (stepSize <= 0)
            {
                throw new ArgumentException("Given stepSize isn't a valid distance value", "stepSize");
            }

            MarchalImprovedMapMatchingState result = null;
            if (MatchToRoadNetwork)
            {
                result = MatchStepRoadNetwork(matchingState as MarchalImprovedMapMatchingState, stepSize);
            }
            else
            {
                result = MatchStep(matchingState as MarchalImprovedMapMatchingState, stepSize);
            }
            
            return result;
        }

        #endregion //Protected Methods

        /// <summary>
        /// Führt das Map-Matching Schritt für Schritt durch und liefert den jeweiligen Fortschritt des Algorithmus als MapMatchingState-Objekt.
        /// </summary>
        /// <param name="state">Falls die Map-Matching-Berechnung erst begonnen werden soll sollte der Parameter null sein, andernfalls sollte das letzte MapMatchingState-Objekt übergeben werden.</param>
        /// <param name="maxMatchingDistance">Die Distanz in Metern, nach der ein Schritt des Map-Matchings beendet wird. Bei double.PositiveInfinity wird der gesamte Track in einem Schritt verarbeitet.</param>
        /// <returns></returns>
        private MarchalImprovedMapMatchingState MatchStep(MarchalImprovedMapMatchingState state, double maxMatchingDistance)
        {
            // Without a source track there is nothing to match, and null is returned instead of a
            // state.
            if (this.SourceTracking == null)
            {
                return null;
            }

            OnMessageAnnounced("MapMatching initialisieren");
            OnProgressChanged(30);
            // The street lookup is prepared for the bounding box of the whole track on every call,
            // resumed steps included, before any junction query below.
            streetQueryHelper.Initialize(TrackingHelper.GetBoundingBox(this.SourceTracking));
            OnProgressChanged(100);
            OnMessageAnnounced("MapMatching ausführen");

            if (state == null)
            {
                state = new MarchalImprovedMapMatchingState();
            }
            else
            {
                // A finished state is returned unchanged, so calling again after completion does
                // no further work.
                if (state.MatchingCompleted)
                {
                    return state;
                }

                // The candidate list is left sorted best-first after each processed point, so its
                // first entry holds the best score to continue from.
                if (state.CurrentPaths.Count > 0)
                {
                    bestPathScore = state.CurrentPaths[0].PathScore;
                }
            }

            // Twenty seconds in ticks: 20 × 10,000,000 = 200,000,000.
            long maxTimePointDifference = TimeSpan.TicksPerSecond * SECONDS_BETWEEN_POINTS_TO_SPLIT;

            List<Zalnetec.MapMatching.Domain.Path> extendedPathList = new List<Zalnetec.MapMatching.Domain.Path>();
            // On a fresh start the first point serves as its own predecessor, so the first
            // distance is 0; on resume the point before NextWaypoint is used.
            IMapMatchingTimePoint lastPoint = (IMapMatchingTimePoint)(state.NextWaypoint > 0 ? SourceTracking[state.NextWaypoint - 1] : SourceTracking[0]);

            IMapMatchingTimePoint actPoint;

            // Points met while no candidate path exists; they are attached to every path, matched
            // to themselves, once paths exist again.
            List<IMapMatchingPoint> nullPathPoints = new List<IMapMatchingPoint>();

            double distanceFromPathStart = 0;
            // The distance bound is checked only at the loop head, so the point that pushes the
            // sum past maxMatchingDistance is still fully processed: with a limit of 500 and
            // points 200 apart, the loop stops after three points (600).
            for (int j = state.NextWaypoint; j < this.SourceTracking.Count - 1 && distanceFromPathStart <= maxMatchingDistance; j++)
            {
                // NextWaypoint still points at this index here, so a resumed call processes this
                // point again.
                if (Abort)
                {
                    return state;
                }

                OnProgressChanged(j, SourceTracking.Count);

                // Advanced before the work on the point so a later call continues after it, both
                // when the distance bound ends the loop and at the completion check.
                state.NextWaypoint = j + 1;

                actPoint = (IMapMatchingTimePoint)this.SourceTracking[j];

                // With no candidates, new ones are seeded from the links within
                // MAX_DISTANCE_TO_LINK of this point; this can still yield none.
                if (state.CurrentPaths.Count == 0)
                {
                    state.CurrentPaths.AddRange(mmHelper.GetInitializationPathList(actPoint.Position, MAX_DISTANCE_TO_LINK));
                }

                double distanceFromLastPoint = actPoint.Position.QuickDistanceTo(lastPoint.Position);

                distanceFromPathStart += distanceFromLastPoint;

                // The sort puts the lowest score first, with fewer links breaking ties, before the
                // best path of the closed segment is stored in BestPaths; matching then restarts
                // from candidates around this point.
                if (actPoint.Time.Ticks - lastPoint.Time.Ticks > maxTimePointDifference && distanceFromLastPoint > MAX_DISTANCE_BETWEEN_POINTS)
                {
                    //Break path here
                    state.CurrentPaths = state.CurrentPaths.OrderBy(path => path.PathScore).ThenBy(path => path.StreetLinks.Count).ToList();
                    if (state.CurrentPaths.Count > 0)
                    {
                        state.BestPaths.Add(mmHelper.GetPathWithBestPerformance(state.CurrentPaths));
                    }

                    state.CurrentPaths.Clear();
                    state.CurrentPaths.AddRange(mmHelper.GetInitializationPathList(actPoint.Position, MAX_DISTANCE_TO_LINK));
                    
                    // The new segment starts from a zero best score and the off-course average
                    // falls back to the state's total average.
                    bestPathScore = 0;
                    state.AvgOffCourseFailure = state.TotalAvgOffCourseFailure;
                }

                // Nothing within reach of this point: it is queued and skipped, but lastPoint
                // still moves on so the next gap is measured from here.
                if (state.CurrentPaths.Count < 1)
                {
                    //There are no paths to extend, so this point didn't match any street link
                    nullPathPoints.Add(actPoint);
                    lastPoint = actPoint;
                    continue;
                }
                else if (nullPathPoints.Count > 0)
                {
                    //Set the point pairs for the paths, that had no possible link to extend
                    foreach (Zalnetec.MapMatching.Domain.Path path in state.CurrentPaths)
                    {
                        foreach (IMapMatchingPoint nullPathPoint in nullPathPoints)
                        {
                            // A queued point is stored with itself as its match, on the link each
                            // path ended on.
                            path.MMResult.AddPointPair(nullPathPoint, nullPathPoint, path.LastStreetLink);
                        }
                    }
                    nullPathPoints.Clear();
                }

                // Only paths present before this point are walked here; branches go into
                // extendedPathList and join CurrentPaths after this loop. The original path stays
                // a candidate next to its branches.
                for (int pathNum = 0; pathNum < state.CurrentPaths.Count; pathNum++)
                {
                    Zalnetec.MapMatching.Domain.Path currentPath = state.CurrentPaths[pathNum];
                    IMapMatchingLink lastSlg = currentPath.LastStreetLink;

                    //Calculate distance to last junction point or already matched match-point, and determine next junction-point
                    LatLon currentJunctionPoint = new LatLon();
                    double currentBearingAtJunctionPoint = 0;
                    // Finds the end of the last link the path is heading toward and the bearing
                    // from it back along the link, which orients the junction box.
                    currentJunctionPoint = GetNextJunction(currentPath, lastSlg, out currentBearingAtJunctionPoint);

                    //Calculate the match-Point on the last link
                    int nextSegmentIndex = StreetLinkHelper.GetNearestStreetSegment(lastSlg, actPoint.Position);
                    // Projects the point onto the segment of the last link nearest to it; the link
                    // needs at least two points.
                    LatLon matchPoint = MathUtil.ClosestPoint(actPoint.Position, lastSlg.Points[nextSegmentIndex], lastSlg.Points[nextSegmentIndex + 1]);
                    double distanceToLastJunctionPoint = 0;
                    LatLon lastJunctionPoint = currentPath.LastMapMatchedPoint;
                    // Progress along the link is measured from the previous match on it, or, when
                    // LastMapMatchedPoint is LatLon.Empty, from the junction where the path
                    // entered the link.
                    if (lastJunctionPoint.Equals(LatLon.Empty))
                    {
                        lastJunctionPoint = currentPath.LastJunctionPoint;
                        distanceToLastJunctionPoint = lastJunctionPoint.QuickDistanceTo(matchPoint);
                    }
                    else
                    {
                        lastJunctionPoint = currentPath.LastMapMatchedPoint;
                        distanceToLastJunctionPoint = lastJunctionPoint.QuickDistanceTo(matchPoint);
                    }

                    // The accumulated distance is what the MATCHED_PERCENTAGE_FOR_NEW_LINK test
                    // below compares with the link length.
                    currentPath.MatchedDistanceToLastLink += distanceToLastJunctionPoint;
                    currentPath.LastMapMatchedPoint = matchPoint;

                    // Branching happens when any of three tests holds: the point lies in the box
                    // around the junction ahead, more than 70 % of the last link has been matched,
                    // or the projection falls exactly on the junction.
                    if (mmHelper.BuildBoundingBoxAroundJunctionPoint(currentJunctionPoint, currentBearingAtJunctionPoint, JUNCTION_BB_HALF_PARALLEL_WIDTH, JUNCTION_BB_HALF_ORTHOGONAL_WIDTH).Contains(actPoint.Position) || currentPath.MatchedDistanceToLastLink > MATCHED_PERCENTAGE_FOR_NEW_LINK * currentPath.LastStreetLink.Length || matchPoint.Equals(currentJunctionPoint))
                    {
                        //Wayt junction end is reached, now extend path to next link
                        foreach (IMapMatchingLink nextSlg in streetQueryHelper.GetStreetGroupsForJunction(currentJunctionPoint))
                        {
                            // Every link at the junction except the one the path is on yields a
                            // branch.
                            if (!nextSlg.Equals(currentPath.LastStreetLink))
                            {
                                // Branches are copies, so the current path keeps its own links and
                                // score.
                                Zalnetec.MapMatching.Domain.Path extendedCurrentPath = currentPath.CreateExtendedCopy(nextSlg);
                                extendedPathList.Add(extendedCurrentPath);

                                Zalnetec.MapMatching.Domain.Path oppositeExtendedCurrentPath = extendedCurrentPath.CreateExtendedCopy(nextSlg);
                                extendedPathList.Add(oppositeExtendedCurrentPath);

                                // Links beyond a very short next link are added in this same step,
                                // because the next point may already lie past it.
                                BridgeTooShortLinks(extendedPathList, currentJunctionPoint, nextSlg, extendedCurrentPath, 1);
                            }
                        }
                    }

                    //Calculate current path performance
                    currentPath.UpdateScore(matchPoint.QuickDistanceTo(actPoint.Position));

                    //Add point pair to result
                    IMapMatchingPoint matchedPoint = actPoint.CreateCopy();
                    // The matched point is a copy of the track point moved to its projection,
                    // paired with the original on the link it was matched to.
                    matchedPoint.Position = matchPoint;
                    currentPath.MMResult.AddPointPair(actPoint, matchedPoint, lastSlg);
                }

                //Calculate all new point pairs and extend the path
                foreach (Zalnetec.MapMatching.Domain.Path pathToAdd in extendedPathList)
                {
                    //Calculate match-Point on extended link
                    int nextSegmentIndex = StreetLinkHelper.GetNearestStreetSegment(pathToAdd.LastStreetLink, actPoint.Position);
                    // Each new branch is projected and scored against its newly appended link for
                    // the same point.
                    LatLon matchPoint = MathUtil.ClosestPoint(actPoint.Position, pathToAdd.LastStreetLink.Points[nextSegmentIndex], pathToAdd.LastStreetLink.Points[nextSegmentIndex + 1]);

                    //Calculate the path performance
                    pathToAdd.UpdateScore(matchPoint.QuickDistanceTo(actPoint.Position));

                    //Add the point pair to result
                    IMapMatchingPoint matchedPoint = actPoint.CreateCopy();
                    matchedPoint.Position = matchPoint;
                    pathToAdd.MMResult.AddPointPair(actPoint, matchedPoint, pathToAdd.LastStreetLink);

                    //Add all new paths to the list of current paths
                    if (!state.CurrentPaths.Contains(pathToAdd))
                    {
                        // The Contains check stops a path from appearing twice in CurrentPaths.
                        state.CurrentPaths.Add(pathToAdd);
                    }

                }

                // Cleared so branches of this point are not processed again with the next one.
                extendedPathList.Clear();

                if (state.CurrentPaths.Count > 0)
                {
                    // Lower scores count as better, and among equal scores fewer links win; the
                    // first entry is the best path from here on.
                    state.CurrentPaths = state.CurrentPaths.OrderBy(path => path.PathScore).ThenBy(path => path.StreetLinks.Count).ToList();
                    // Averages the previous value with this point's rise in the best score,
                    // weighting both halves equally: from 4 with a rise from 10 to 16 (6), the new
                    // value is (4 + 6) / 2 = 5.
                    state.AvgOffCourseFailure += (state.CurrentPaths.First().PathScore - bestPathScore);
                    state.AvgOffCourseFailure /= 2;
                    bestPathScore = state.CurrentPaths.First().PathScore;
                }

                // Pruning happens only above 300 candidates and then leaves at most 100.
                if (state.CurrentPaths.Count > MAX_PATH_LIST_SIZE)
                {
                    //Clean up the list of paths
                    state.CurrentPaths = CleanUpPathList(state.CurrentPaths, DEFAULT_PATH_LIST_SIZE, 5);
                }

                lastPoint = actPoint;
            }
            // Points still queued when the step ends are attached to every remaining path the same
            // way.
            if (nullPathPoints.Count > 0)
            {
                //Set the point pairs for the paths, that had no possible link to extend
                foreach (Zalnetec.MapMatching.Domain.Path path in state.CurrentPaths)
                {
                    foreach (IMapMatchingPoint nullPathPoint in nullPathPoints)
                    {
                        path.MMResult.AddPointPair(nullPathPoint, nullPathPoint, path.LastStreetLink);
                    }
                }
                nullPathPoints.Clear();
            }

            // Completion is reached once NextWaypoint has reached the final index; the best path
            // of the last segment is then added and the results of all segments are joined in
            // order.
            if (state.NextWaypoint >= this.SourceTracking.Count - 1)
            {
                //Matching finished, result onwards
                state.CurrentPaths = state.CurrentPaths.OrderBy(path => path.PathScore).ThenBy(path => path.StreetLinks.Count).ToList();
                if (state.CurrentPaths.Count > 0)
                {
                    state.BestPaths.Add(mmHelper.GetPathWithBestPerformance(state.CurrentPaths));
                }

                //Union results
                this.MatchingResult = new MapMatchingResult();
                this.MatchingResult.Links = new List<IMapMatchingLink>();
                foreach (Zalnetec.MapMatching.Domain.Path path in state.BestPaths)
                {
                    this.MatchingResult.Combine(path.MMResult);
                    this.MatchingResult.Links.AddRange(path.StreetLinks);
                }
                // The combined result is cleaned up once, after all segments are joined.
                this.MatchingResult.RemoveFalseStreetLinks();

                state.MatchingCompleted = true;
            }

            return state;
        }

        /// <summary>
        /// Decides which end of the path's last link is the junction ahead: the end opposite the
        /// one recorded as the path's LastJunctionPoint, unless that end has at most one link (a
        /// dead end), in which case the entry end is used and the path turns back there. The
        /// bearing points from the chosen end to its neighbouring vertex on the link, so the link
        /// needs at least two points.
        /// </summary>
        private LatLon GetNextJunction(Zalnetec.MapMatching.Domain.Path path, IMapMatchingLink lastStreetLink, out double bearing)
        {
            LatLon currentJunctionPoint = new LatLon();
            // The path entered at the first point, so the last point is normally the one ahead.
            if (lastStreetLink.FirstPoint.Equals(path.LastJunctionPoint)) //Last link was extended from first endpoint
            {
                // One link or fewer at the far end means only this link meets there, so nothing
                // can follow it.
                if (streetQueryHelper.GetStreetGroupsForJunction(lastStreetLink.LastPoint).Count <= 1)
                {
                    //End of road reached, path is not extendable at this point
                    //We then phantom jump the path back to the start of the link

                    //use current endpoint
                    currentJunctionPoint = lastStreetLink.FirstPoint;
                    //Calulate headnig of next point of link
                    bearing = MathUtil.GetHeading(currentJunctionPoint, lastStreetLink.Points[1]);
                }
                else
                {
                    //now look for reaches at last point of link
                    currentJunctionPoint = lastStreetLink.LastPoint;
                    //Calulate headnig of preceding point of link
                    bearing = MathUtil.GetHeading(currentJunctionPoint, lastStreetLink.Points[lastStreetLink.Points.Count - 2]);
                }
            }
            else if (lastStreetLink.LastPoint.Equals(path.LastJunctionPoint)) //Last link was extended from last endpoint
            {
                // Mirror case: the path entered at the last point, so the first point is normally
                // ahead unless it is a dead end.
                if (streetQueryHelper.GetStreetGroupsForJunction(lastStreetLink.FirstPoint).Count <= 1)
                {
                    //End of road reached, path is not extendable at this point
                    //We then phantom jump the path back to the start of the link

                    //use current endpoint
                    currentJunctionPoint = lastStreetLink.LastPoint;
                    //Calulate headnig of preceding point of link
                    bearing = MathUtil.GetHeading(currentJunctionPoint, lastStreetLink.Points[lastStreetLink.Points.Count - 2]);
                }
                else
                {
                    //now look for reaches at first point of link
                    currentJunctionPoint = lastStreetLink.FirstPoint;
                    //Calulate headnig of next point of link
                    bearing = MathUtil.GetHeading(currentJunctionPoint, lastStreetLink.Points[1]);
                }
            }
            else
            {
                // The path's recorded junction must be one of the link's two ends; otherwise the
                // direction cannot be determined.
                throw new Exception("[MatchStep]: The Last StreetLink isn't connected to the last junction point!");
            }

            return currentJunctionPoint;
        }

        /// <summary>
        /// Road-network variant of MatchStep: links come from RoadNetwork and are treated as
        /// directed, so the junction ahead is always the last point of the last link. The loop has
        /// no distance bound and walks every remaining point; it also splits the track when the
        /// best score rises sharply between two points, and it does not queue points without
        /// candidates.
        /// </summary>
        private MarchalImprovedMapMatchingState MatchStepRoadNetwork(MarchalImprovedMapMatchingState state, double maxMatchingDistance)
        {
            if (this.SourceTracking == null)
            {
                return null;
            }

            if (state == null)
            {
                state = new MarchalImprovedMapMatchingState();
            }
            else
            {
                if (state.MatchingCompleted)
                {
                    return state;
                }

                if (state.CurrentPaths.Count > 0)
                {
                    bestPathScore = state.CurrentPaths[0].PathScore;
                }
            }
            // Twenty seconds in ticks, as in MatchStep.
            long maxTimePointDifference = TimeSpan.TicksPerSecond * SECONDS_BETWEEN_POINTS_TO_SPLIT;

            List<Zalnetec.MapMatching.Domain.Path> extendedPathList = new List<Zalnetec.MapMatching.Domain.Path>();
            // On a fresh start the first point serves as its own predecessor; on resume the point
            // before NextWaypoint is used.
            IMapMatchingTimePoint lastPoint = (IMapMatchingTimePoint)(state.NextWaypoint > 0 ? SourceTracking[state.NextWaypoint - 1] : SourceTracking[0]);

            // NextWaypoint is not advanced inside this loop, so an aborted run resumes from the
            // same index it started at.
            for (int j = state.NextWaypoint; j < this.SourceTracking.Count - 1; j++)
            {

                // Aborting here also announces the end of matching before the state is returned.
                if (Abort)
                {
                    OnFinished("Map-Matching abgebrochen!");
                    return state;
                }

                OnProgressChanged(j, SourceTracking.Count);

                IMapMatchingTimePoint actPoint = (IMapMatchingTimePoint)this.SourceTracking[j];

                // With no candidates the list is seeded from the road network near this point; if
                // none are found, the path loop below does nothing for this point.
                if (state.CurrentPaths.Count == 0)
                {
                    state.CurrentPaths.AddRange(mmHelper.GetInitializationPathList(actPoint.Position, MAX_DISTANCE_TO_LINK, RoadNetwork));
                }


                // As in MatchStep, only a time gap over 20 seconds together with a jump over 100
                // splits the track.
                if (actPoint.Time.Ticks - lastPoint.Time.Ticks > maxTimePointDifference)
                {
                    if (actPoint.Position.QuickDistanceTo(lastPoint.Position) > MAX_DISTANCE_BETWEEN_POINTS)
                    {
                        //Break path here
                        state.CurrentPaths = state.CurrentPaths.OrderBy(path => path.PathScore).ThenBy(path => path.StreetLinks.Count).ToList();
                        if (state.CurrentPaths.Count > 0)
                        {
                            state.BestPaths.Add(mmHelper.GetPathWithBestPerformance(state.CurrentPaths));
                        }

                        //Start a new list of possible pathes at that point
                        state.CurrentPaths.Clear();
                        state.CurrentPaths.AddRange(mmHelper.GetInitializationPathList(actPoint.Position, MAX_DISTANCE_TO_LINK, RoadNetwork));
                    }
                }

                // Only paths present before this point are walked; branches join CurrentPaths
                // after this loop, and the original path stays a candidate.
                for (int pathNum = 0; pathNum < state.CurrentPaths.Count; pathNum++)
                {
                    Zalnetec.MapMatching.Domain.Path currentPath = state.CurrentPaths[pathNum];
                    IMapMatchingLink lastSlg = currentPath.LastStreetLink;

                    //Calculate distance to last junction point or already matched match-point, and determine next junction-point
                    LatLon currentJunctionPoint = new LatLon();
                    // Directed links are only followed forward, so the junction ahead is the
                    // link's last point and the bearing looks back to the vertex before it.
                    currentJunctionPoint = lastSlg.LastPoint;
                    double currentBearingAtJunctionPoint = MathUtil.GetHeading(currentJunctionPoint, lastSlg.Points[lastSlg.Points.Count - 2]);
                    // A NaN bearing, for instance from two coincident points, falls back to 0 so
                    // the box can still be built.
                    if (Double.IsNaN(currentBearingAtJunctionPoint)) currentBearingAtJunctionPoint = 0;
                    

                    //Calculate the match-Point on the last link
                    int nextSegmentIndex = StreetLinkHelper.GetNearestStreetSegment(lastSlg, actPoint.Position);
                    LatLon matchPoint = MathUtil.ClosestPoint(actPoint.Position, lastSlg.Points[nextSegmentIndex], lastSlg.Points[nextSegmentIndex + 1]);
                    double distanceToLastJunctionPoint = 0;
                    LatLon lastJunctionPoint = currentPath.LastMapMatchedPoint;
                    // Progress along the link is measured from the previous match, or from the
                    // entry junction when LastMapMatchedPoint is LatLon.Empty.
                    if (lastJunctionPoint.Equals(LatLon.Empty))
                    {
                        lastJunctionPoint = currentPath.LastJunctionPoint;
                        distanceToLastJunctionPoint = lastJunctionPoint.QuickDistanceTo(matchPoint);
                    }
                    else
                    {
                        lastJunctionPoint = currentPath.LastMapMatchedPoint;
                        distanceToLastJunctionPoint = lastJunctionPoint.QuickDistanceTo(matchPoint);
                    }

                    currentPath.MatchedDistanceToLastLink += distanceToLastJunctionPoint;
                    // The previous match is kept before it is overwritten, for the junction test
                    // that follows.
                    LatLon lastMatchedPoint = currentPath.LastMapMatchedPoint;
                    currentPath.LastMapMatchedPoint = matchPoint;

                    // Since && binds tighter than ||, a path branches when the point is in the
                    // junction box, or when its projection lands on the junction while the
                    // previous match was elsewhere; a path held at the junction over several
                    // points branches only once by the second test.
                    if (mmHelper.BuildBoundingBoxAroundJunctionPoint(currentJunctionPoint, currentBearingAtJunctionPoint, JUNCTION_BB_HALF_PARALLEL_WIDTH, JUNCTION_BB_HALF_ORTHOGONAL_WIDTH).Contains(actPoint.Position) || currentJunctionPoint.Equals(matchPoint) && !lastMatchedPoint.Equals(currentJunctionPoint))
                    {
                        //Wayt junction end is reached, now extend path to next link
                        foreach (IMapMatchingLink nextSlg in streetQueryHelper.GetStreetGroupsForJunction(currentJunctionPoint, RoadNetwork))
                        {
                            //Dont extend the path, if the next link Group is the preceding one
                            if (currentPath.StreetLinks.Count <= 1 || !currentPath.StreetLinks[currentPath.StreetLinks.Count - 2].Equals(nextSlg))
                            {
                                // A link equal to the path's link before the current one is
                                // skipped, so the path does not step straight back; paths with one
                                // link accept every link.
                                Zalnetec.MapMatching.Domain.Path extendedCurrentPath = currentPath.CreateExtendedCopy(nextSlg);
                                extendedPathList.Add(extendedCurrentPath);

                                //Add the opposite StreetLinkGroup
                                if (nextSlg.ReverseEdge != null && !currentPath.StreetLinks.Last().Equals(nextSlg.ReverseEdge))
                                {
                                    // When the next link has a reverse edge that differs from the
                                    // path's current link, a further copy appends that reverse
                                    // edge after the next link.
                                    Zalnetec.MapMatching.Domain.Path oppositeExtendedCurrentPath = extendedCurrentPath.CreateExtendedCopy(nextSlg.ReverseEdge);
                                    extendedPathList.Add(oppositeExtendedCurrentPath);
                                }

                                // Only the forward branch is bridged across short links.
                                BridgeTooShortLinks(extendedPathList, currentJunctionPoint, nextSlg, extendedCurrentPath, 1);
                            }
                        }
                    }

                    //Calculate current path performance
                    currentPath.UpdateScore(matchPoint.QuickDistanceTo(actPoint.Position));

                    //Add point pair to result
                    IMapMatchingPoint matchedPoint = actPoint.CreateCopy();
                    matchedPoint.Position = matchPoint;
                    currentPath.MMResult.AddPointPair(actPoint, matchedPoint, lastSlg);
                }

                //Calculate all new point pairs and extend the path
                foreach (Zalnetec.MapMatching.Domain.Path pathToAdd in extendedPathList)
                {
                    //Calculate match-Point on extended link
                    int nextSegmentIndex = StreetLinkHelper.GetNearestStreetSegment(pathToAdd.LastStreetLink, actPoint.Position);
                    LatLon matchPoint = MathUtil.ClosestPoint(actPoint.Position, pathToAdd.LastStreetLink.Points[nextSegmentIndex], pathToAdd.LastStreetLink.Points[nextSegmentIndex + 1]);

                    //Calculate the path performance
                    pathToAdd.UpdateScore(matchPoint.QuickDistanceTo(actPoint.Position));

                    //Add the point pair to result
                    IMapMatchingPoint matchedPoint = actPoint.CreateCopy();
                    matchedPoint.Position = matchPoint;
                    pathToAdd.MMResult.AddPointPair(actPoint, matchedPoint, pathToAdd.LastStreetLink);

                    //Add all new paths to the list of current paths
                    if (!state.CurrentPaths.Contains(pathToAdd))
                    {
                        state.CurrentPaths.Add(pathToAdd);
                    }

                }

                extendedPathList.Clear();

                if (state.CurrentPaths.Count > 0)
                {
                    //Sort state.CurrentPath by path score
                    state.CurrentPaths = state.CurrentPaths.OrderBy(path => path.PathScore).ThenBy(path => path.StreetLinks.Count).ToList();
                    // The rise of the best score caused by this point; it feeds the average and
                    // decides the split below.
                    double offCourseFailure = state.CurrentPaths.First().PathScore - bestPathScore;
                    state.AvgOffCourseFailure += offCourseFailure;
                    state.AvgOffCourseFailure /= 2;
                    bestPathScore = state.CurrentPaths.First().PathScore;

                    //Check, if we have to end the path here and start with a new path
                    
                    if (offCourseFailure >= MAX_DISTANCE_TO_LINK)
                    {
                        if (state.CurrentPaths.Count > 0)
                        {
                            // When the best score rose by at least MAX_DISTANCE_TO_LINK for this
                            // one point, the segment is closed with its best path and matching
                            // restarts from candidates around this point: a rise from 30 to 52
                            // (22) splits, one to 49 (19) does not.
                            state.BestPaths.Add(mmHelper.GetPathWithBestPerformance(state.CurrentPaths));
                        }

                        //Start a new list of possible pathes at that point
                        state.CurrentPaths.Clear();
                        state.CurrentPaths.AddRange(mmHelper.GetInitializationPathList(actPoint.Position, MAX_DISTANCE_TO_LINK, RoadNetwork));
                        bestPathScore = 0;
                        state.AvgOffCourseFailure = state.TotalAvgOffCourseFailure;
                    }
                }

                // Pruning happens only above 300 candidates and then leaves at most 100.
                if (state.CurrentPaths.Count > MAX_PATH_LIST_SIZE)
                {
                    //Clean up the list of paths
                    state.CurrentPaths = CleanUpPathList(state.CurrentPaths, DEFAULT_PATH_LIST_SIZE, 5);
                }

                lastPoint = actPoint;
            }

            // Set to the track length after the loop, so the completion block below runs whenever
            // the loop ends without an abort.
            state.NextWaypoint = this.SourceTracking.Count;

            // The best path of the last segment is added and all segments' results are joined in
            // order.
            if (state.NextWaypoint >= this.SourceTracking.Count - 1)
            {
                //Matching finished, result onwards
                state.CurrentPaths = new List<Zalnetec.MapMatching.Domain.Path>(state.CurrentPaths.OrderBy(path => path.PathScore).ThenBy(path => path.StreetLinks.Count).ToList());
                if (state.CurrentPaths.Count > 0)
                {
                    state.BestPaths.Add(mmHelper.GetPathWithBestPerformance(state.CurrentPaths));
                }

                //Union results
                this.MatchingResult = new MapMatchingResult();
                this.MatchingResult.Links = new List<IMapMatchingLink>();
                foreach (Zalnetec.MapMatching.Domain.Path path in state.BestPaths)
                {
                    this.MatchingResult.Combine(path.MMResult);
                    this.MatchingResult.Links.AddRange(path.StreetLinks);
                }
                // The combined result is cleaned up once, after all segments are joined.
                this.MatchingResult.RemoveFalseStreetLinks();

                state.MatchingCompleted = true;
            }

            return state;
        }

        /// <summary>
        /// Returns at most maxListSize paths sorted by score, then by link count, while trimming
        /// runs of equal score to maxNumberOfPathesWithSameScore. pathList must not be empty, as
        /// its first entry is read.
        /// </summary>
        private List<Zalnetec.MapMatching.Domain.Path> CleanUpPathList(List<Zalnetec.MapMatching.Domain.Path> pathList, int maxListSize, int maxNumberOfPathesWithSameScore)
        {
            List<Zalnetec.MapMatching.Domain.Path> orderedPathList = pathList.OrderBy(path => path.PathScore).ThenBy(path => path.StreetLinks.Count).ToList();

            // actPath and actPosition track the score and start index of the run of equal scores
            // being scanned.
            Zalnetec.MapMatching.Domain.Path actPath = orderedPathList[0];

            int actPosition = 0;

            // The scan advances two entries at a time and ends at maxListSize, since nothing past
            // that survives the final Take.
            for (int i = 1; i < orderedPathList.Count - 1 && i < maxListSize; i += 2)
            {
                Zalnetec.MapMatching.Domain.Path nextPath = orderedPathList[i];

                if (nextPath.PathScore != actPath.PathScore)
                {
                    // The run that just ended is too long: seven paths of equal score at indices 0
                    // to 6 followed by a new score at index 7 give 7 − 0 > 5.
                    if (i - actPosition > maxNumberOfPathesWithSameScore)
                    {
                        // Removes the run's entries beyond the first five, which have the fewest
                        // links because of the sort: in the example, indices 5 and 6.
                        orderedPathList.RemoveRange(actPosition + maxNumberOfPathesWithSameScore, i - actPosition - maxNumberOfPathesWithSameScore);
                        // Moves i to the first entry after the kept run, which is now the path
                        // that started the new score (index 5 in the example).
                        i = actPosition + maxNumberOfPathesWithSameScore;
                    }

                    actPosition = i;
                }

                actPath = nextPath;
            }

            // Cuts the list to maxListSize after trimming.
            return orderedPathList.Take(maxListSize).ToList();
        }

        /// <summary>
        /// For a newly appended link no longer than MIN_STREETLINK_LENGTH, finds its end away from
        /// the junction and adds to newPaths a copy of currentPath extended by each other link
        /// meeting there, then repeats for those links. A 30 long link is bridged; a 50 long one is
        /// not.
        /// </summary>
        private void BridgeTooShortLinks(List<Zalnetec.MapMatching.Domain.Path> newPaths, LatLon currentJunctionPoint, IMapMatchingLink extendedSlg, Zalnetec.MapMatching.Domain.Path currentPath, int depth)
        {
            // Depth grows with each recursive call, and once it exceeds MAX_BRIDGE_DEPTH nothing
            // more is added.
            if (extendedSlg.Length <= MIN_STREETLINK_LENGTH && depth <= MAX_BRIDGE_DEPTH)
            {
                LatLon nextJunctionPoint = LatLon.Empty;
                // The far end is whichever end of the short link is not the junction it was
                // entered from; a link touching neither end is an error.
                if (extendedSlg.FirstPoint.Equals(currentJunctionPoint))
                {
                    nextJunctionPoint = extendedSlg.LastPoint;
                }
                else if (extendedSlg.LastPoint.Equals(currentJunctionPoint))
                {
                    nextJunctionPoint = extendedSlg.FirstPoint;
                }
                else
                {
                    throw new Exception("[BridgeTooShortLinks]: The Last StreetLink isn't connected to the last junction point!");
                }

                List<IMapMatchingLink> linksAtNextJunction = null;
                // The links at the far end come from the same source as the matching variant in
                // use.
                if (MatchToRoadNetwork)
                {
                    linksAtNextJunction = streetQueryHelper.GetStreetGroupsForJunction(nextJunctionPoint, RoadNetwork);
                }
                else
                {
                    linksAtNextJunction = streetQueryHelper.GetStreetGroupsForJunction(nextJunctionPoint);
                }

                foreach (IMapMatchingLink twinSlg in linksAtNextJunction)
                {
                    // The short link itself is skipped so the bridge does not turn back onto it.
                    if (!extendedSlg.Equals(twinSlg))
                    {
                        Zalnetec.MapMatching.Domain.Path extendedTwinPath = currentPath.CreateExtendedCopy(twinSlg);
                        newPaths.Add(extendedTwinPath);
                        // Each bridged path is itself checked for a short next link, starting from
                        // the far end just reached.
                        BridgeTooShortLinks(newPaths, nextJunctionPoint, twinSlg, extendedTwinPath, ++depth);
                    }
                }
            }
        }
    }
}
