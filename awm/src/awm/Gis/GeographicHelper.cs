/*
 * Geometric helpers for ordered point lists in degrees and for compass headings. Fill, Shift and
 * Straighten change the positions of the given points in place, and Fill also inserts new points,
 * placing each one with GetShiftedCoordinate. GetWeightedBearing averages segment headings around
 * the candidate nearest to a coordinate, found with GetNearest from GisExtensions. GetTurnType
 * reduces two headings to a left, right or straight result through NormalizeHeadingTo180.
 * LineIntersection tests two segments in the plane of the coordinates' x and y.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using Zennetia.SyraLor;
using Zalnetec.Library;
using Zalnetec.Library.Logging;
using Vector = System.Windows.Vector;

namespace zalnetec.awm.Gis
{
    public static class GeographicHelper
    {
        /// <summary>
        /// Inserts points until no two neighbours are more than maxNodeDistance meters apart. After
        /// an insert at i + 1 the loop moves on to the new point, so a long gap is filled step by
        /// step. For example, two points 250 m apart along a meridian with a limit of 100 get new
        /// points at about 100 and 200 m, and the last 50 m pass the test.
        /// </summary>
        public static void Fill<T>(IList<T> points, int maxNodeDistance) where T : PointObject
        {
            int i = 0;
            if (points.Count < 2)
            {
                return;
            }
            // points.Count is read again on every pass, so inserted points are checked as well.
            for (; i < points.Count - 1; i++)
            {
                if (points[i].Position.QuickDistanceTo(points[i + 1].Position, DistanceUnit.Meters) > maxNodeDistance)
                {
                    // Summierten Vektor der Richtung momentaner Punkt -> nächster Punkt bestimmen
                    Vector summedVector = new Vector(points[i + 1].Position.Lon - points[i].Position.Lon, points[i + 1].Position.Lat - points[i].Position.Lat);

                    // Längenänderung durchführen (Vektor umrechnen in Meter)
                    summedVector = Vector.Multiply(111319.49079327358 /* length of 1° Laengengrad at the equator in meter */, summedVector);

                    // T needs a public parameterless constructor or Activator.CreateInstance
                    // throws; only the new point's Position is set here.
                    T newPoint = Activator.CreateInstance<T>();

                    // The step is laid out in a plane where both degree axes are scaled by the
                    // same meters-per-degree factor. The new point lies maxNodeDistance from
                    // points[i] in the direction of points[i + 1].
                    newPoint.Position = GetShiftedCoordinate(summedVector, points[i].Position, maxNodeDistance);
                    points.Insert(i + 1, newPoint);
                }
            }
        }

        /// <summary>
        /// Moves every point after the first sideways by shift meters, to the right of the segment
        /// that leads into it when shift is positive and to the left when it is negative. A point
        /// reached heading north moves east, and one reached heading east moves south. Directions
        /// come from the unshifted positions, because previousPoint holds the copy taken before the
        /// shift.
        /// </summary>
        public static void Shift<T>(IList<T> points, double shift) where T : PointObject
        {
            if (points.Count <= 1)
            {
                return;
            }
            Vector vect = new Vector();

            // Direction of the last usable segment, reused when a segment has zero length or a NaN
            // part.
            Vector oldVector = new Vector(0, 0);
            LatLon previousPoint = new LatLon(points[0].Position);
            for (int index = 1; index < points.Count; index++)
            {
                LatLon current = new LatLon(points[index].Position);
                // Degree differences become meters on a sphere of radius EARTH_RADIUS. Only the
                // direction survives Normalize, so the factor matters just for the zero and NaN
                // checks.
                vect.X = (current.Lon - previousPoint.Lon) * Constants.EARTH_RADIUS / 180 * Math.PI;
                vect.Y = (current.Lat - previousPoint.Lat) * Constants.EARTH_RADIUS / 180 * Math.PI;
                bool shifted = false;
                if (!(double.IsNaN(vect.X) || double.IsNaN(vect.Y)))
                {
                    if (vect.X != 0 || vect.Y != 0)
                    {
                        vect.Normalize();
                        // The offset adds -x to latitude and y to longitude, which turns the unit
                        // direction a quarter clockwise. It is converted from meters to degrees
                        // with one factor for both axes.
                        points[index].Position = new LatLon(
                            points[index].Position.Lat + -vect.X * shift / Constants.EARTH_RADIUS / Math.PI * 180,
                            points[index].Position.Lon + vect.Y * shift / Constants.EARTH_RADIUS / Math.PI * 180);
                        oldVector = new Vector(vect.X, vect.Y);
                        shifted = true;
                    }
                }
                // A repeated point, or one giving NaN, takes the previous segment's direction. If
                // no segment so far had length, the point stays where it is and only a log entry
                // is written.
                if (!shifted)
                {
                    if (oldVector.X != 0 || oldVector.Y != 0)
                    {
                        points[index].Position = new LatLon(
                            points[index].Position.Lat + -oldVector.X * shift / Constants.EARTH_RADIUS / Math.PI * 180,
                            points[index].Position.Lon + oldVector.Y * shift / Constants.EARTH_RADIUS / Math.PI * 180);
                    }
                    else
                    {
                        typeof(GeographicHelper).GetLogger().Info(">>> Kein alter Vektor ist verfügbar um eine Verschiebung der Reverse Kante zu ermöglichen");
                    }
                }
                previousPoint = current;
            }
        }

        /// <summary>
        /// Returns the point shiftDistance meters from startPoint along directionVector. Both
        /// longitude and latitude are scaled by meters per degree at the equator, and the sum is
        /// scaled back by the inverse factor. The vector's X is longitude and Y is latitude; its
        /// length only sets the direction and must not be zero, which Fill meets because it calls
        /// this only for gaps longer than its limit.
        /// </summary>
        public static LatLon GetShiftedCoordinate(Vector directionVector, LatLon startPoint, double shiftDistance)
        {
            Vector direction = Vector.Multiply(directionVector, shiftDistance / directionVector.Length);
            Vector startVector = Vector.Multiply(111319.49079327357 /* length of 1° Laengengrad at the equator in meter */, new Vector(startPoint.Lon, startPoint.Lat));
            Vector resultVector = Vector.Add(direction, startVector);

            Vector newVector = Vector.Multiply(8.983152841195214E-06 /* length of 1m in ° */, resultVector);

            // Y holds latitude, so it goes first into LatLon.
            return new LatLon(newVector.Y, newVector.X);
        }

        /// <summary>
        /// Moves every point, ends included, onto the straight line through the first and last
        /// points by orthogonal projection in a meter plane centred on the first point; the ends
        /// project onto themselves. With the first point at (0, 0), the last at (100, 0) and a
        /// point at (40, 30) m, projection is 4000 and LengthSquared is 10000, so the point lands
        /// at (40, 0). The list must not be empty.
        /// </summary>
        public static void Straighten<T>(IList<T> points) where T : PointObject
        {
            Vector origin = new Vector(points[0].Position.Lon * Constants.PI_180 * Constants.EARTH_RADIUS, points[0].Position.Lat * Constants.PI_180 * Constants.EARTH_RADIUS);
            Vector startOffset = Vector.Subtract(origin, origin);
            Vector endOffset = Vector.Subtract(new Vector(points.Last().Position.Lon * Constants.PI_180 * Constants.EARTH_RADIUS, points.Last().Position.Lat * Constants.PI_180 * Constants.EARTH_RADIUS), origin);
            Vector direction = new Vector(endOffset.X - startOffset.X, endOffset.Y - startOffset.Y);
            Vector normal = new Vector(endOffset.Y - startOffset.Y, startOffset.X - endOffset.X);
            double normalOffset = Vector.Multiply(startOffset, normal);
            foreach (T point in points)
            {
                Vector pointOffset = Vector.Subtract(new Vector(point.Position.Lon * Constants.PI_180 * Constants.EARTH_RADIUS, point.Position.Lat * Constants.PI_180 * Constants.EARTH_RADIUS), origin);
                // Vector.Multiply of two vectors is the dot product, so this is the point's offset
                // measured along the line direction, still scaled by that direction's length.
                double projection = Vector.Multiply(pointOffset, direction);
                double x = ((normalOffset * direction.Y) + (projection * direction.X)) / direction.LengthSquared;
                // Both coordinates are divided by direction.LengthSquared, so a line of constant
                // latitude is handled as well.
                double y = ((projection * direction.Y) - (normalOffset * direction.X)) / direction.LengthSquared;
                point.Position = new LatLon(((y + origin.Y) / Constants.EARTH_RADIUS) * 180 / Math.PI, ((x + origin.X) / Constants.EARTH_RADIUS) * 180 / Math.PI);
                point.SetDirty();
            }
        }

        /// <summary>
        /// Returns a heading in [0, 360) taken near the candidate closest to coordinate. The two
        /// segments meeting at that candidate count twice, and the next outer segments count once
        /// when two more points exist on each side. The nearest candidate must sit at index 2 or
        /// later and have a successor; otherwise, and for an empty list, the result is 0 and a
        /// message is printed.
        /// </summary>
        public static double GetWeightedBearing(LatLon coordinate, IList<LatLon> candidates)
        {
            var nearest = coordinate.GetNearest(candidates);
            var idx = candidates.IndexOf(nearest);
            var result = 0.0;
            var count = 0;
            if (idx > 1 && idx + 1 < candidates.Count)
            {
                var inner1 = MathUtil.GetHeading(candidates[idx - 1], candidates[idx]) * Math.PI / 180;
                var inner2 = MathUtil.GetHeading(candidates[idx], candidates[idx + 1]) * Math.PI / 180;
                // For example, inner headings 90 and 90 with outer headings 0 and 180 give sinSum
                // 4, cosSum 0 and count 6, so the result is 90.
                double sinSum = Math.Sin(inner1) * 2 + Math.Sin(inner2) * 2;
                double cosSum = Math.Cos(inner1) * 2 + Math.Cos(inner2) * 2;
                count = 4;
                if (idx > 2 && idx + 2 < candidates.Count)
                {
                    var outer1 = MathUtil.GetHeading(candidates[idx - 2], candidates[idx - 1]) * Math.PI / 180;
                    var outer2 = MathUtil.GetHeading(candidates[idx + 1], candidates[idx + 2]) * Math.PI / 180;
                    sinSum += Math.Sin(outer1) + Math.Sin(outer2);
                    cosSum += Math.Cos(outer1) + Math.Cos(outer2);
                    count += 2;
                }
                // The headings are averaged as unit vectors, so headings on either side of north,
                // such as 350 and 10, average to 0.
                result = Math.Atan2(sinSum / count, cosSum / count) * 180 / Math.PI;
                // Atan2 returns values from -180 to 180, so negative results are moved into 0 to
                // 360.
                if (result < 0)
                {
                    result += 360;
                }
            }
            else
            {
                Console.WriteLine("Not enough points to calculate weighted bearing");
            }
            return result;
        }

        /// <summary>
        /// Folds headings above 180 back around 180, so 270 gives 90 and 350 gives 10. Values of
        /// 180 and below, negatives included, come back unchanged.
        /// </summary>
        public static double GetDirectedHeading(double heading)
        {
            if (heading > 180)
            {
                return 180 - (heading - 180);
            }
            return heading;
        }

        // logic to normalize heading to [-180, 180] degrees (binding in  (-180, 180])
        public static double NormalizeHeadingTo180(double heading)
        {
            // theoretically, we could start with [0,360] but there are indeed negative angles ...
            while (heading > 180)
            {
                heading -= 360;
            }
            // For example, 540 becomes 180 and -540 becomes -180, so both ends can come out.
            while (heading < -180)
            {
                heading += 360;
            }

            return heading;
        }

        /// <summary>
        /// Classifies the turn from heading1 to heading2. A negative difference gives LEFT and a
        /// positive one gives RIGHT. STRAIGHT_AHEAD comes back when either heading is NaN or the
        /// size of the difference is at most straightHeadingThreshold, so with the default of 0
        /// only equal headings count as straight.
        /// </summary>
        public static zalnetec.awm.Transport.TurnType GetTurnType(double heading1, double heading2, double straightHeadingThreshold = 0)
        {
            if (double.IsNaN(heading1))
            {
                return zalnetec.awm.Transport.TurnType.STRAIGHT_AHEAD;
            }
            if (double.IsNaN(heading2))
            {
                return zalnetec.awm.Transport.TurnType.STRAIGHT_AHEAD;
            }

            // this gives us in [-180, 180]
            var normHeading1 = NormalizeHeadingTo180(heading1);
            // this still gives us in [-360, 360]
            var angle = NormalizeHeadingTo180(heading2);
            // For example, from 350 to 10, heading 350 becomes -10 and the difference is 20, so
            // the turn is RIGHT.
            angle = angle - normHeading1;

            // this brings it back to in [-180, 180]
            angle = NormalizeHeadingTo180(angle);

            if (Math.Abs(angle) <= straightHeadingThreshold)
            {
                return zalnetec.awm.Transport.TurnType.STRAIGHT_AHEAD;
            }

            // A difference of exactly 180 stays 180 and gives RIGHT, while -180 stays -180 and
            // gives LEFT, so a U-turn depends on the sign the subtraction produced.
            if (angle < 0)
            {
                return zalnetec.awm.Transport.TurnType.LEFT;
            }
            else
            {
                return zalnetec.awm.Transport.TurnType.RIGHT;
            }
        }

        /// <summary>
        /// See http://stackoverflow.com/a/9997374/1752788
        /// </summary>
        public static bool LineIntersection(LatLon start1, LatLon end1, LatLon start2, LatLon end2, out LatLon intersectionPoint)
        {
            // On any false return intersectionPoint stays LatLon.Empty.
            intersectionPoint = LatLon.Empty;

            double denominator = ((end1.x - start1.x) * (end2.y - start2.y)) - ((end1.y - start1.y) * (end2.x - start2.x));
            // Zero means the segments are parallel or collinear, which counts as no intersection
            // even when they overlap.
            if (denominator == 0)
            {
                return false;
            }
            double numerator1 = ((start1.y - start2.y) * (end2.x - start2.x)) - ((start1.x - start2.x) * (end2.y - start2.y));
            double numerator2 = ((start1.y - start2.y) * (end1.x - start1.x)) - ((start1.x - start2.x) * (end1.y - start1.y));


            // UA and UB are the fractions along the first and second segment where the lines
            // cross. Both must lie in [0, 1], ends included, for the segments themselves to meet.
            // For (0,0)-(2,2) and (0,2)-(2,0) the denominator is -8 and both numerators are -4, so
            // UA and UB are 0.5 and the point is (1, 1).
            double UA = numerator1 / denominator;
            double UB = numerator2 / denominator;

            if (UA < 0 || UA > 1 || UB < 0 || UB > 1)
            {
                return false;
            }

            // LatLon takes y as its first argument and x as its second.
            intersectionPoint = new LatLon(
                            start1.y + (UA * (end1.y - start1.y)),
                            start1.x + (UA * (end1.x - start1.x))
                            );

            return true;
        }
    }
}
