/*
 * Defines the shared scale and perspective arithmetic for map projections, while subclasses supply
 * the pixel and latitude/longitude conversions, the map size, the query and the view size.
 * ComputeMetersPerPixel and ComputeStepMeters convert distances between points from LocateNearest
 * and ReadCoordinates into ground metres, storing them in metersPerPixel and stepMeters. Both only
 * work once the subclass conversions work for the current map. ApplyPerspective also writes its
 * fixed angle and shift into the query before using them, so query and viewSize must be set before
 * it is called.
 */
using System;
using System.Drawing;
using Zennetia.SyraLor;

namespace NativeInterop
{
    /// <summary>
    /// Provides scale and perspective calculations for a map view.
    /// </summary>
    internal abstract class PerspectiveProjection : IMapProjection
    {
        protected MapQuery query;
        protected Size viewSize;

        protected const double QuarterPi = Math.PI / 4.0;
        protected const double DefaultShift = 0.25;
        protected const int SampleSteps = 10;
        /// <summary>
        /// Filled by ComputeMetersPerPixel and ComputeStepMeters; rotationAngle is only read here,
        /// through RotationAngle.
        /// </summary>
        protected double metersPerPixel, stepMeters, rotationAngle;

        #region Abstract members

        public abstract void ReadCoordinates(out int x, out int y, bool clip, LatLon location);
        public abstract void ReadCoordinates(out int x, out int y, LatLon location);
        public abstract void ToCellFromCoords(out int x, out int y, double lat, double lon);
        public abstract void ToCellFromCoords(out int x, out int y, bool clip, double lat, double lon);
        public abstract LatLon LocateNearest(int x, int y);
        public abstract void LocateNearest(int x, int y, out double lat, out double lon);

        /// <summary>
        /// The size, in pixels, of the map.
        /// </summary>
        public abstract Size MapSize { get; }

        /// <summary>
        /// Returns a new MapQuery.
        /// </summary>
        /// <returns>The new MapQuery.</returns>
        public abstract MapQuery CreateMapQuery();

        public abstract double MetersPerPixel { get; }
        public abstract double StepMeters { get; }

        #endregion

        #region Perspective calculation
        /// <summary>
        /// Measures from the left edge to the centre along the middle row. For an 800-pixel-wide
        /// map, the distance from x 0 to x 400 is divided by 400. A width below 2 makes the integer
        /// divisor 0, so the result is infinite or NaN rather than an exception.
        /// </summary>
        protected void ComputeMetersPerPixel()
        {
            LatLon a = LocateNearest(0, MapSize.Height / 2);
            LatLon b = LocateNearest(MapSize.Width / 2, MapSize.Height / 2);
            metersPerPixel = a.DistanceTo(b, DistanceUnit.METERS) / (MapSize.Width / 2);
        }

        /// <summary>
        /// Samples scale near latitude 0, longitude 0: it finds that point's pixel, steps
        /// SampleSteps (10) pixels right, and divides the ground distance back to the origin by 10.
        /// </summary>
        protected void ComputeStepMeters()
        {
            int x, y;
            LatLon zero = new LatLon(0, 0);

            ReadCoordinates(out x, out y, zero);

            LatLon second = LocateNearest(x + SampleSteps, y);

            stepMeters = second.DistanceTo(zero, DistanceUnit.METERS) / SampleSteps;
        }

        /// <summary>
        /// Modifies given x and y shifts using the perspective.
        /// </summary>
        /// <param name="xShift">X shift.</param>
        /// <param name="yShift">Y shift.</param>
        protected void ApplyPerspective(ref double xShift, ref double yShift)
        {
            // Overwrites any angle and shift already on the query with pi/4 and 0.25, so the
            // subclass's query values are never used here.
            query.perspectiveAngle = QuarterPi;
            query.perspectiveShift = DefaultShift;

            double c = Math.Cos(query.perspectiveAngle);
            double s = Math.Sin(query.perspectiveAngle);
            // Worked example with viewSize.Height 100, yShift 0 and xShift 10. c and s are about
            // 0.7071, so z = -88.39 / -70.71 = 1.25 and xShift becomes 12.5. yShift goes 0, then
            // 25, then 35.36, then 10.36.
            double z = -viewSize.Height*(c + s*query.perspectiveShift);
            z = z/(-(viewSize.Height*c) + (yShift*s));

            yShift *= z;
            xShift *= z;

            yShift += query.perspectiveShift*viewSize.Height;
            yShift = yShift/c;
            yShift -= query.perspectiveShift*viewSize.Height;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns rotationAngle.
        /// </summary>
        public double RotationAngle
        {
            get { return rotationAngle; }
        }

        #endregion
    }
}
