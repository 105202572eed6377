/*
 * Supplies shared building blocks for the matching algorithms. It seeds candidate Paths around a
 * start point, rates how well a track point fits a street segment, and picks the best Path or link
 * from a candidate set. It also lays an oriented rectangle around a junction. The rating methods
 * are static and chain together: GetBestStreetLink rates each segment with CalculateQuddusScore
 * and hands the per-link maxima to GetBestRatedStreetLink. Only the first
 * GetInitializationPathList overload uses the StreetQueryHelper passed to the constructor, and
 * MapMatchingAlgorithm passes in its own instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.MapMatching.Domain;
using Zalnetec.MapMatching.GIS;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.Algorithm
{
    public class MapMatchingHelper
    {
        private StreetQueryHelper streetQueryHelper;


        

        public MapMatchingHelper(StreetQueryHelper streetQueryHelper)
        {
            this.streetQueryHelper = streetQueryHelper;
        }


        /// <summary>
        /// Each group key is a point touched by its links. A link starting at the key yields a
        /// forward Path, and a link ending there yields a reversed Path whose LastJunctionPoint is
        /// the link's last point. A link touching the key at neither end throws, so no partial list
        /// is returned.
        /// </summary>
        public List<Path> GetInitializationPathList(LatLon startPoint, double maxDistanceToLink)
        {
            List<Path> result = new List<Path>();
            var groups = streetQueryHelper.GetStreetLinkGroups(startPoint, maxDistanceToLink);
            foreach (var group in groups)
            {
                foreach (var sl in group.Value)
                {
                    if (sl.FirstPoint.Equals(group.Key))
                    {
                        Path path = new Path(sl, false);
                        result.Add(path);
                    }
                    else if (sl.LastPoint.Equals(group.Key))
                    {
                        Path path = new Path(sl, true);
                        result.Add(path);
                    }
                    else
                        throw new Exception("Kartenmaterial oder Streckennetz ist inkonsistent");
                }
            }
            return result;
        }

        /// <summary>
        /// Searches only the given candidate links. Every hit becomes a Path in default
        /// orientation, so its LastJunctionPoint is the link's FirstPoint and no end-point check is
        /// made.
        /// </summary>
        public List<Path> GetInitializationPathList(LatLon startPoint, double maxDistanceToLink, System.Collections.Generic.IReadOnlyCollection<IMapMatchingLink> candidateLinks)
        {
            List<Path> result = new List<Path>();
            var links = StreetQueryHelper.GetLinks(startPoint, maxDistanceToLink, candidateLinks);
            foreach (var link in links)
            {
                result.Add(new Path(link));
            }
            return result;
        }

        /// <summary>
        /// Sorts the caller's list in place by ascending PathScore. Among the paths whose score
        /// times ten truncates to the same integer as the lowest, it keeps the first with the
        /// fewest street links. Example: scores 1.23 (4 links), 1.27 (3 links) and 1.35 (2 links)
        /// give 12, 12 and 13; the second path wins, and the loop stops at 13 because 13 exceeds
        /// 12. An empty list returns null.
        /// </summary>
        public Path GetPathWithBestPerformance(List<Path> pathList)
        {
            Path bestPath = null;
            pathList.Sort();

            int bestScore = int.MaxValue;
            int beststreetlinks = int.MaxValue;

            foreach (Path path in pathList)
            {
                if ((int)(path.PathScore * 10) > bestScore)
                {
                    //no better or equal path possible anymore
                    break;
                }

                if (path.StreetLinks.Count < beststreetlinks)
                {
                    bestScore = (int)(path.PathScore * 10);
                    beststreetlinks = path.StreetLinks.Count;
                    bestPath = path;
                }
            }

            return bestPath;
        }

        /// <summary>
        /// Higher is better; the result is the sum of three parts. The first is 50·cos of the
        /// heading difference, using the smaller difference to either direction of the segment so
        /// travel direction does not matter. The second is 10 times a factor that is 1 below 5 m,
        /// drops 0.01 per metre from 5 to 100 m, and is −1 beyond 100 m. The third is 20·cos of the
        /// angle between the segment and the line from its start to the point. Example: equal
        /// heading, 20 m off, 60° from the start gives 50 + 8 + 10 = 68.
        /// </summary>
        public static double CalculateQuddusScore(IMapMatchingPoint wp, LatLon streetSegmentStart, LatLon streetSegmentEnd)
        {
            double baseWeight = 10;
            double headingWeight = baseWeight * 5;
            double positionWeight = baseWeight * 2;

            double orthogonalScore = 0;
            double parallelScore = 0;


            double pointHeading = wp.Heading;
            double streetSegmentHeading = MathUtil.GetHeading(streetSegmentStart, streetSegmentEnd);

            double headingDifference = Math.Min(
                Math.Abs(MathUtil.HeadingDiff(pointHeading, streetSegmentHeading)),
                Math.Abs(MathUtil.HeadingDiff(pointHeading, MathHelper.RevertAngle(streetSegmentHeading)))
                );


            double parallelAngleScore = headingWeight * Math.Cos(MathUtil.ToRadians(headingDifference));

            double absolutDistance = MathUtil.DistanceFromPointToLine(wp.Position, streetSegmentStart, streetSegmentEnd, DistanceUnit.METERS);
            double orthogonalDistanceFactor = 1.0;

            if (absolutDistance >= 5 && absolutDistance <= 100)
                orthogonalDistanceFactor -= 0.01 * absolutDistance;
            else if (absolutDistance > 100)
                orthogonalDistanceFactor = -1;

            orthogonalScore = baseWeight * orthogonalDistanceFactor;


            double secondHeadingDifference = MathUtil.HeadingDiff(streetSegmentHeading, MathUtil.GetHeading(streetSegmentStart, wp.Position));
            parallelScore = positionWeight * Math.Cos(MathUtil.ToRadians(secondHeadingDifference));


            return parallelAngleScore + orthogonalScore + parallelScore;
        }

        /// <summary>
        /// Sorts ascending by score and takes the last entry, so the highest score wins. On equal
        /// scores the chosen link is not fixed, because List.Sort is unstable. An empty dictionary
        /// makes Last throw.
        /// </summary>
        private static IMapMatchingLink GetBestRatedStreetLink(Dictionary<IMapMatchingLink, KeyValuePair<double, int>> candidates)
        {
            List<KeyValuePair<IMapMatchingLink, KeyValuePair<double, int>>> bestStreetlinks = candidates.ToList();
            bestStreetlinks.Sort((firstPair, nextPair) => { return firstPair.Value.Key.CompareTo(nextPair.Value.Key); });

            return bestStreetlinks.Last().Key;
        }

        /// <summary>
        /// Scores every consecutive point pair of each distinct candidate with
        /// CalculateQuddusScore, keeping each link's best score and segment index. Returns the link
        /// with the highest best score and reports that index through the out parameter. A link
        /// listed twice is scored once.
        /// </summary>
        public static IMapMatchingLink GetBestStreetLink(List<IMapMatchingLink> candidateLinks, IMapMatchingPoint waypoint, out int bestStreetSegmentIndex)
        {
            Dictionary<IMapMatchingLink, KeyValuePair<double, int>> candidates = new Dictionary<IMapMatchingLink, KeyValuePair<double, int>>();

            foreach (IMapMatchingLink candidateLink in candidateLinks)
            {
                //Candidatelink maybe already evaluated
                if (!candidates.ContainsKey(candidateLink))
                {
                    // Starting at 0 means a link whose segments all score 0 or less keeps score 0
                    // and segment index 0.
                    double bestScore = 0;
                    int bestStreetSegment = 0;

                    //For each line segment against the score and store the index - for later use in the algorithm
                    for (int j = 0; j < candidateLink.Points.Count - 1; j++)
                    {
                        LatLon streetSegmentStart = candidateLink.Points[j];
                        LatLon streetSegmentEnd = candidateLink.Points[j + 1];

                        double score = CalculateQuddusScore(waypoint, streetSegmentStart, streetSegmentEnd);

                        if (score > bestScore)
                        {
                            bestStreetSegment = j;
                            bestScore = score;
                        }
                    }

                    candidates.Add(candidateLink, new KeyValuePair<double, int>(bestScore, bestStreetSegment));
                }
            }

            IMapMatchingLink bestStreetlink = GetBestRatedStreetLink(candidates);

            bestStreetSegmentIndex = candidates[bestStreetlink].Value;
            return bestStreetlink;
        }



        /// <summary>
        /// Builds a BoundingBox around a junction point, oriented along the given bearing
        /// </summary>
        /// <param name="junctionPoint"></param>
        /// <param name="bearing"></param>
        /// <param name="halfParallelWidth"></param>
        /// <param name="halfOrthogonalWidth"></param>
        /// <returns></returns>
        public BoundingBox BuildBoundingBoxAroundJunctionPoint(LatLon junctionPoint, double bearing, double halfParallelWidth, double halfOrthogonalWidth)
        {
            // The centre is moved forward and backward by halfParallelWidth, then each end is
            // moved to both sides by halfOrthogonalWidth. The back bearing becomes bearing ± 180,
            // so 180 maps to 360. Example: bearing 90 gives back 270, sides 180 and 0, so the
            // corners run east-north, west-north, west-south, east-south around the box.
            LatLon backwards, forwardsOrthogonalMin, backwardsOrthogonalMin, forwards, forwardsOrthogonalPlus, backwardsOrthogonalPlus;
            double backbearing = bearing;
            double orthoPlusBearing = 0;
            double orthoMinBearing = 0;

            if (bearing > 180)
                backbearing -= 180;
            else
                backbearing += 180;

            orthoPlusBearing = bearing + 90;
            orthoMinBearing = bearing - 90;

            if (orthoPlusBearing > 360)
                orthoPlusBearing -= 360;

            if (orthoMinBearing < 0)
                orthoMinBearing += 360;

            forwards = MathUtil.MoveAhead(junctionPoint, bearing, halfParallelWidth, DistanceUnit.METERS);
            backwards = MathUtil.MoveAhead(junctionPoint, backbearing, halfParallelWidth, DistanceUnit.METERS);

            forwardsOrthogonalMin = MathUtil.MoveAhead(forwards, orthoMinBearing, halfOrthogonalWidth, DistanceUnit.METERS);
            backwardsOrthogonalMin = MathUtil.MoveAhead(backwards, orthoMinBearing, halfOrthogonalWidth, DistanceUnit.METERS);

            forwardsOrthogonalPlus = MathUtil.MoveAhead(forwards, orthoPlusBearing, halfOrthogonalWidth, DistanceUnit.METERS);
            backwardsOrthogonalPlus = MathUtil.MoveAhead(backwards, orthoPlusBearing, halfOrthogonalWidth, DistanceUnit.METERS);
            return new BoundingBox(new LatLon[] { forwardsOrthogonalMin, backwardsOrthogonalMin, backwardsOrthogonalPlus, forwardsOrthogonalPlus });

        }



    }
}
