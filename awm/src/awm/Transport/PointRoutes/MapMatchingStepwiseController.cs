using zalnetec.awm.Configuration;
using zalnetec.awm.Gis;
using Zalnetec.MapMatching;
using Zalnetec.MapMatching.Algorithm;
using Zalnetec.MapMatching.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Corrects a point route piece by piece: from StartMatchingPointIndex on, the points within the
    /// preview distance are matched to the streets, the best path is shown as a proposal, and the
    /// user accepts it (the points move onto the street), asks for an alternative path or undoes an
    /// accepted correction.
    /// </summary>
    public class MapMatchingStepwiseController
    {
        private const double PreviewDistanceStep = 100;
        private const double MinPreviewDistance = 100;

        private int currentPathIndex;
        private readonly Stack<Correction> corrections = new Stack<Correction>();

        /// <summary>One accepted step: the old position and type of each changed point and the old start.</summary>
        private class Correction
        {
            public int StartIndex;
            public List<Tuple<PointRoutePoint, LatLon, PointBaseType>> Points = new List<Tuple<PointRoutePoint, LatLon, PointBaseType>>();
        }

        public PointRoute Route { get; set; }

        /// <summary>Index of the first route point of the next step.</summary>
        public int StartMatchingPointIndex { get; set; }

        /// <summary>False after the route changed; the next Execute matches again.</summary>
        public bool PathsAreUpToDate { get; set; }

        /// <summary>Execute matches again even when the paths are up to date.</summary>
        public bool JustRematch { get; set; }

        /// <summary>Route distance in metres matched per step.</summary>
        public double PreviewDistance { get; private set; } = 300;

        public bool CalculateTurningPoints { get; set; }

        /// <summary>Street width in metres; with MatchToSideOfStreet points move half of it to the right.</summary>
        public int StreetWidth { get; set; }

        public bool MatchToSideOfStreet { get; set; }

        /// <summary>When false, collection points keep their position.</summary>
        public bool MatchCollectionPoints { get; set; }

        public MarchalImprovedMapMatchingState MapMatchingState { get; private set; }

        /// <summary>The corrected points of the current path, in route order (copies).</summary>
        public List<PointRoutePoint> MatchingProposal { get; private set; } = new List<PointRoutePoint>();

        public void IncreasePreviewDistance()
        {
            PreviewDistance += PreviewDistanceStep;
            PathsAreUpToDate = false;
        }

        /// <summary>Returns false when the preview is already at its minimum.</summary>
        public bool DecreasePreviewDistance()
        {
            if (PreviewDistance - PreviewDistanceStep < MinPreviewDistance)
                return false;
            PreviewDistance -= PreviewDistanceStep;
            PathsAreUpToDate = false;
            return true;
        }

        /// <summary>
        /// Matches the next step when needed and shows the proposal of the current path.
        /// </summary>
        public void Execute()
        {
            if (Route == null)
                throw new InvalidOperationException("Es wurde keine Route angegeben.");

            if (MapMatchingState == null || !PathsAreUpToDate || JustRematch)
            {
                var points = Route.Skip(Math.Max(0, StartMatchingPointIndex)).Cast<IMapMatchingPoint>().ToList();
                MapMatchingState = null;
                currentPathIndex = 0;
                if (points.Count > 1)
                {
                    var algorithm = new MarchalImprovedPointRouteAlgorithm { SourceTracking = points, MatchToRoadNetwork = false };
                    MapMatchingState = algorithm.MatchStepByStep(null, PreviewDistance) as MarchalImprovedMapMatchingState;
                }
                PathsAreUpToDate = true;
                JustRematch = false;
            }
            UpdateProposal();
        }

        /// <summary>Shows the next of the found paths (after the last, the first again).</summary>
        public void NextMatchingPath()
        {
            if (MapMatchingState != null && MapMatchingState.CurrentPaths.Count > 0)
            {
                currentPathIndex = (currentPathIndex + 1) % MapMatchingState.CurrentPaths.Count;
                UpdateProposal();
            }
        }

        /// <summary>
        /// Moves the matched points onto the proposal and continues from the last of them.
        /// </summary>
        public void AcceptCurrentPath()
        {
            var path = CurrentPath;
            if (path == null || MatchingProposal.Count == 0)
                return;

            var correction = new Correction { StartIndex = StartMatchingPointIndex };
            var originals = path.MMResult.Waypoints.Keys.OfType<PointRoutePoint>().ToList();
            for (int i = 0; i < originals.Count && i < MatchingProposal.Count; i++)
            {
                var original = originals[i];
                correction.Points.Add(Tuple.Create(original, original.Position, original.Type));
                original.Position = MatchingProposal[i].Position;
                original.Type = MatchingProposal[i].Type;
            }
            corrections.Push(correction);

            int last = Route.IndexOf(originals.Last());
            if (last > StartMatchingPointIndex)
                StartMatchingPointIndex = last;
            PathsAreUpToDate = false;
        }

        /// <summary>Restores the points of the last accepted step; false when there is none.</summary>
        public bool UndoCorrection()
        {
            if (corrections.Count == 0)
                return false;
            var correction = corrections.Pop();
            foreach (var point in correction.Points)
            {
                point.Item1.Position = point.Item2;
                point.Item1.Type = point.Item3;
            }
            StartMatchingPointIndex = correction.StartIndex;
            PathsAreUpToDate = false;
            return true;
        }

        /// <summary>Drops the current matching and its proposal; accepted corrections stay undoable.</summary>
        public void ResetController()
        {
            MapMatchingState = null;
            currentPathIndex = 0;
            MatchingProposal = new List<PointRoutePoint>();
            PathsAreUpToDate = false;
            Impl.Instance?.RenderingService?.ClearHighlightedLines(this);
        }

        private Path CurrentPath => MapMatchingState != null && currentPathIndex < MapMatchingState.CurrentPaths.Count
            ? MapMatchingState.CurrentPaths[currentPathIndex]
            : null;

        private void UpdateProposal()
        {
            var proposal = new List<PointRoutePoint>();
            var path = CurrentPath;
            if (path != null)
            {
                foreach (var pair in path.MMResult.Waypoints)
                {
                    var original = pair.Key as PointRoutePoint;
                    if (original == null) continue;
                    var point = new PointRoutePoint(original);
                    if (MatchCollectionPoints || !original.IsCollectionPoint)
                    {
                        point.Position = new LatLon(pair.Value.Position);
                    }
                    proposal.Add(point);
                }
                if (MatchToSideOfStreet && StreetWidth > 0)
                {
                    GeographicHelper.Shift(proposal, StreetWidth / 2d);
                }
                if (CalculateTurningPoints)
                {
                    SetTurningPoints(proposal);
                }
            }
            MatchingProposal = proposal;

            var renderingService = Impl.Instance?.RenderingService;
            if (renderingService != null)
            {
                renderingService.ClearHighlightedLines(this);
                if (proposal.Count > 1)
                {
                    renderingService.SetHighlightedLines(this, new[] { PointRoute.CreateWaypointCopy(proposal) }, System.Drawing.Color.Orange,
                        PrisatraLibraryConfiguration.Instance.PointRoutes.LineThickness + 2);
                }
            }
        }

        /// <summary>
        /// Marks plain waypoints where the heading changes by more than 45 degrees as turns.
        /// </summary>
        private static void SetTurningPoints(List<PointRoutePoint> points)
        {
            for (int i = 1; i < points.Count - 1; i++)
            {
                if (points[i].Type != PointBaseType.WEGPUNKT) continue;
                double headingIn = MathUtil.GetHeading(points[i - 1].Position, points[i].Position);
                double headingOut = MathUtil.GetHeading(points[i].Position, points[i + 1].Position);
                points[i].Type = GeographicHelper.GetTurnType(headingIn, headingOut, 45).ConvertToPointBaseType();
            }
        }
    }
}
