/*
 * Locates the segment of a link that a position belongs to. IsOrthogonalMatchable tests whether
 * the position falls between a segment's ends, GetBestStreetSegment picks the closest such segment
 * with a special case at bends, and GetNearestStreetSegment uses distance alone.
 */
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.GIS
{
    public class StreetLinkHelper
    {
        public static bool IsOrthogonalMatchable(IMapMatchingLink slg, int streetSegmentIndex, LatLon position)
        {
            LatLon p1 = slg.Points[streetSegmentIndex];
            LatLon p2 = slg.Points[streetSegmentIndex + 1];

            double heading = MathUtil.GetHeading(p1, p2);

            // Both tests must hold. Seen from p1, the position is within 90 degrees of the
            // segment's heading, and seen from p2 it is within 90 degrees of the reversed heading.
            // It therefore sits in the band perpendicular to the segment between its ends.
            if ((System.Math.Abs(MathUtil.HeadingDiff(heading, MathUtil.GetHeading(p1, position))) <= 90 &&
                System.Math.Abs(MathUtil.HeadingDiff(MathHelper.RevertAngle(heading), MathUtil.GetHeading(p2, position))) <= 90))
            {
                return true;
            }
            return false;
        }

        public static int GetBestStreetSegment(IMapMatchingLink sl, LatLon position)
        {
            // Returns -1 when no segment passes the orthogonal test and the bend case never fires.
            int bestStreetSegmentIndex = -1;
            double minDist = double.MaxValue;
            double minDist2 = double.MaxValue;

            LatLon pp = LatLon.Empty;
            LatLon p = LatLon.Empty;

            double previousDiff1 = 0;
            double previousDiff2 = 0;

            for (int j = 0; j < sl.Points.Count - 1; j++)
            {
                pp = sl.Points[j];
                p = sl.Points[j + 1];

                double heading = MathUtil.GetHeading(pp, p);

                double diff1 = System.Math.Abs(MathUtil.HeadingDiff(heading, MathUtil.GetHeading(pp, position)));
                double diff2 = System.Math.Abs(MathUtil.HeadingDiff(MathHelper.RevertAngle(heading), MathUtil.GetHeading(p, position)));

                if (diff1 <= 90 && diff2 <= 90)
                {
                    minDist2 = MathUtil.DistanceFromPointToLine(position, pp, p, DistanceUnit.Feet);
                    if (minDist2 < minDist)
                    {
                        bestStreetSegmentIndex = j;
                        minDist = minDist2;
                    }
                }
                else
                {
                    // The position lies past the end of segment j - 1 and before the start of
                    // segment j, in the outer wedge of the bend at their shared vertex. j - 1 is
                    // returned at once, whatever candidates were found before.
                    if (j > 0 && previousDiff1 <= 90 && diff2 <= 90 && previousDiff2 > 90 && diff1 > 90)
                    {
                        return j - 1;
                    }
                }

                previousDiff1 = diff1;
                previousDiff2 = diff2;
            }

            return bestStreetSegmentIndex;
        }

        /// <summary>
        /// Finds the nearest street segment without any angle check. Only distance is used.
        /// </summary>
        /// <param name="slg"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static int GetNearestStreetSegment(IMapMatchingLink slg, LatLon position)
        {
            // Starts at 0, so a link with one segment, or with fewer than two points, yields 0;
            // ties keep the earliest segment.
            int nearestStreetSegmentIndex = 0;
            double minDist = double.MaxValue;
            double minDist2 = double.MaxValue;

            LatLon pp = LatLon.Empty;
            LatLon p = LatLon.Empty;

            for (int j = 0; j < slg.Points.Count - 1; j++)
            {
                pp = slg.Points[j];
                p = slg.Points[j + 1];

                minDist2 = MathUtil.DistanceFromPointToLine(position, pp, p, DistanceUnit.Feet);
                if (minDist2 < minDist)
                {
                    nearestStreetSegmentIndex = j;
                    minDist = minDist2;
                }
            }

            return nearestStreetSegmentIndex;
        }
    }
}
