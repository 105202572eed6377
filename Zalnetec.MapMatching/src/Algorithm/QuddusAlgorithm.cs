/*
 * Matches a GPS tracking to road links one point at a time, keeping a single current link in a
 * QuddusMapMatchingState. Match runs the whole tracking in one call, while MatchStepByStep checks
 * the state type and step size and resumes from state.NextWaypoint. The first call projects point
 * 0 onto a link near the nearest junction. Each later point is then projected onto the current
 * link, unless a turn, a heading change or the point's position relative to the link's ends forces
 * a new link search. Pairs collect in TemporaryMapMatchingResult, which becomes MatchingResult
 * only once the end of the tracking is reached.
 */
using System;
using System.Linq;
using Zennetia.SyraLor;
using Zalnetec.MapMatching.Domain;
using Zalnetec.MapMatching.GIS;


namespace Zalnetec.MapMatching.Algorithm
{
    /// <summary>
    /// Implementation of the algorithm described P. Quddus.
    /// </summary>
    public class QuddusAlgorithm : MapMatchingAlgorithm
    {
        private double MAX_DISTANCE_TO_NEAREST_JUNCTION = 50;
        private double MAX_CHANGE_FOR_ANGLE = 45.0;
        /// <summary>
        /// The same limit is applied from both link ends, so a point counts as beside the link only
        /// while it lies within this angle of the link direction seen from each end.
        /// </summary>
        private double MAX_ANGLE_BETWEEN_WP_AND_SL = 90; // correct value between 90° and 60°

        public QuddusAlgorithm() : base("Quddus") { }

        protected override void Match()
        {
            // Completion is only announced here, not after single steps.
            MatchStep(null, Double.PositiveInfinity /* really need full matching without interruption */);
            // OnFinished is reached even when MatchStep returned early because Abort was set.
            OnFinished("Map-Matching abgeschlossen!");
        }

        public override MapMatchingState MatchStepByStep(MapMatchingState matchingState, double stepSize)
        {
            if (matchingState != null && !(matchingState is QuddusMapMatchingState)) throw new ArgumentException("Given MapMatchingState is not of type QuddusMapMatchingState", "matchingState");
            if (stepSize <= 0) throw new ArgumentException("Given stepSize isn't a valid distance value", "stepSize");

            return MatchStep(matchingState as QuddusMapMatchingState, stepSize);
        }

        /// <summary>
        /// Matches the points up to the one where the distance walked along the tracking passes
        /// maxMatchingDistance.
        /// </summary>
        private QuddusMapMatchingState MatchStep(QuddusMapMatchingState state, double maxMatchingDistance)
        {
            if (SourceTracking == null)
                return null;

            // A null state starts a new match; a completed state is returned unchanged, so extra
            // calls after the end do nothing.
            if (state == null)
                state = new QuddusMapMatchingState();
            else if (state.MatchingCompleted) return state;

            // pointIndex holds the segment chosen last within this call and is reused whenever a
            // link search finds nothing; on a resumed call it starts at 0.
            int pointIndex = 0;
            LatLon lastJunctionPoint = LatLon.Empty;

            if(state.NextWaypoint == 0)
            {
                // The first point is projected onto the best link near the nearest junction within
                // MAX_DISTANCE_TO_NEAREST_JUNCTION.
                var startStreetLinks = StreetQueryHelper.GetLinksWithNearestJunction(SourceTracking[0].Position, MAX_DISTANCE_TO_NEAREST_JUNCTION, RoadNetwork, out lastJunctionPoint);
                // The out index is a segment start, so pointIndex + 1 must be a valid point of the
                // chosen link.
                state.CurrentStreetLink = MapMatchingHelper.GetBestStreetLink(startStreetLinks, SourceTracking[0], out pointIndex);
                var projectedStartPoint = SourceTracking[0].CreateCopy();
                projectedStartPoint.Position = MathUtil.ClosestPoint(SourceTracking[0].Position, state.CurrentStreetLink.Points[pointIndex], state.CurrentStreetLink.Points[pointIndex + 1]);
                state.TemporaryMapMatchingResult.AddPointPair(SourceTracking[0], projectedStartPoint, state.CurrentStreetLink);
                // Starting the loop at 1 lets it read the point before each current point.
                state.NextWaypoint = 1;
            }

            // This pre-pass fixes the last point index of the step. Example: from NextWaypoint 1
            // with gaps of 40, 50 and 30 m and a limit of 80, walked goes 0 to 40 to 90 and stops,
            // so points 1 to 3 are matched. It never passes Count - 2.
            int currentMatchedPoints = state.NextWaypoint;
            for (double walked = 0; currentMatchedPoints < SourceTracking.Count - 2 && walked <= maxMatchingDistance; currentMatchedPoints++)
                walked += SourceTracking[currentMatchedPoints].Position.DistanceTo(SourceTracking[currentMatchedPoints + 1].Position, DistanceUnit.METERS);

            // Both i - 1 and i + 1 are read, so only points 1 to Count - 2 are matched; the last
            // tracking point never gets a pair.
            for (int i = state.NextWaypoint; i < SourceTracking.Count - 1 && i <= currentMatchedPoints; i++)
            {
                if (Abort)
                    return state;

                OnProgressChanged(i, SourceTracking.Count);
                var currentTrackingPoint = SourceTracking[i];
                var trackingPointBefore = SourceTracking[i - 1];
                var nextTrackingPoint = SourceTracking[i + 1];

                // Only the link's end points are used, so the direction of a curved link is its
                // straight chord.
                double angleOfLink = MathUtil.GetHeading(state.CurrentStreetLink.FirstPoint, state.CurrentStreetLink.LastPoint);

                // A new link is searched when the track turns more than 45°, the heading changes
                // more than 45°, or the point lies outside the angular span of the current link's
                // ends.
                if (Math.Abs(MathUtil.HeadingDiff(MathUtil.GetHeading(trackingPointBefore.Position, currentTrackingPoint.Position),
                    MathUtil.GetHeading(currentTrackingPoint.Position, nextTrackingPoint.Position))) > MAX_CHANGE_FOR_ANGLE ||
                    Math.Abs(MathUtil.HeadingDiff(trackingPointBefore.Heading, currentTrackingPoint.Heading)) > MAX_CHANGE_FOR_ANGLE ||
                    Math.Abs(MathUtil.HeadingDiff(angleOfLink, MathUtil.GetHeading(state.CurrentStreetLink.FirstPoint, currentTrackingPoint.Position))) > MAX_ANGLE_BETWEEN_WP_AND_SL ||
                    Math.Abs(MathUtil.HeadingDiff(MathHelper.RevertAngle(angleOfLink), MathUtil.GetHeading(state.CurrentStreetLink.LastPoint, currentTrackingPoint.Position))) > MAX_ANGLE_BETWEEN_WP_AND_SL)
                {
                    // The search result replaces CurrentStreetLink and is kept for the following
                    // points until the next search.
                    var streetLinks = StreetQueryHelper.GetLinksWithNearestJunction(currentTrackingPoint.Position, MAX_DISTANCE_TO_NEAREST_JUNCTION, RoadNetwork, out lastJunctionPoint);

                    // When no links are found, the previous link and segment index are reused.
                    if(streetLinks.Count > 0)
                    {
                        state.CurrentStreetLink = MapMatchingHelper.GetBestStreetLink(streetLinks, currentTrackingPoint, out pointIndex);
                    }
                    var projectedControlPoint = currentTrackingPoint.CreateCopy();
                    projectedControlPoint.Position = MathUtil.ClosestPoint(currentTrackingPoint.Position, state.CurrentStreetLink.Points[pointIndex], state.CurrentStreetLink.Points[pointIndex + 1]);
                    state.TemporaryMapMatchingResult.AddPointPair(currentTrackingPoint, projectedControlPoint, state.CurrentStreetLink);
                }
                else
                {
                    // A valid index lets the point stay on the current link without a new search.
                    int bestIndex = StreetLinkHelper.GetBestStreetSegment(state.CurrentStreetLink, currentTrackingPoint.Position);

                    // An out-of-range segment index means the point is beyond the current link, so
                    // a new link is searched.
                    if (bestIndex >= 0 && bestIndex < state.CurrentStreetLink.Points.Count - 1)
                    {
                        pointIndex = bestIndex;
                        var projectedControlPoint = currentTrackingPoint.CreateCopy();
                        projectedControlPoint.Position = MathUtil.ClosestPoint(currentTrackingPoint.Position, state.CurrentStreetLink.Points[pointIndex], state.CurrentStreetLink.Points[pointIndex + 1]);
                        state.TemporaryMapMatchingResult.AddPointPair(currentTrackingPoint, projectedControlPoint, state.CurrentStreetLink);
                    }
                    else
                    {
                        // Same search and fallback as in the branch above.
                        var streetLinks = StreetQueryHelper.GetLinksWithNearestJunction(currentTrackingPoint.Position, MAX_DISTANCE_TO_NEAREST_JUNCTION, RoadNetwork, out lastJunctionPoint);

                        if (streetLinks.Count > 0)
                        {
                            state.CurrentStreetLink = MapMatchingHelper.GetBestStreetLink(streetLinks, currentTrackingPoint, out pointIndex);
                        }
                        var projectedControlPoint = currentTrackingPoint.CreateCopy();
                        projectedControlPoint.Position = MathUtil.ClosestPoint(currentTrackingPoint.Position, state.CurrentStreetLink.Points[pointIndex], state.CurrentStreetLink.Points[pointIndex + 1]);
                        state.TemporaryMapMatchingResult.AddPointPair(currentTrackingPoint, projectedControlPoint, state.CurrentStreetLink);
                    }
                }
            }
            // NextWaypoint becomes one past the last matched index, so the next call resumes
            // without repeating a point. Example: with points 1 to 3 matched it becomes 4.
            state.NextWaypoint = currentMatchedPoints + 1;

            // The result is published only after the point before the last is reached.
            if (state.NextWaypoint >= SourceTracking.Count - 1)
                MatchingResult = state.TemporaryMapMatchingResult;

            return state;
        }
    }
}
