/*
 * Converts between latitude/longitude and screen pixels using Lambert azimuthal equal-area
 * formulas, centred on the projection centre, or on the map centre when that is invalid. The
 * constructor fills the inherited query with trig terms, view size, plane scale and rotation, and
 * hands it by reference to native methods that map lat/lon to pixels. The reverse direction stays
 * in managed code: LocateNearest undoes perspective, rotation and recentring, then scales the
 * pixel into the plane and inverts the projection. Fields read by LocateNearest must be set before
 * the corner points are computed.
 */
using System;
using System.Drawing;
using Zennetia.SyraLor;
namespace NativeInterop
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal class LambertAzimuthalProjection : PerspectiveProjection
    {
        // Map Projection to Equal-Area projection and Back
        private const double DegToRad = 0.017453292519943295;
        private const double RadToDeg = 57.29577951308232;
        private readonly double cosPhi1;
        private readonly double lambda0;
        private readonly double phi1;
        private readonly double sinPhi1;
        private readonly int recenterX;
        private readonly int recenterY;
        /// <summary>
        /// Multiplies the span in degrees to give the plane distance that half the view covers in
        /// LocateNearest; e.g. a 10 degree longitude span gives rel_proj_x 0.13, so the right edge
        /// maps to east 0.13.
        /// </summary>
        private const double RelativeProjectionFactor = 0.013;
        public LambertAzimuthalProjection(
            Zennetia.SyraLor.LatLon span,
            Size size,
            Zennetia.SyraLor.LatLon center,
            LatLon projectionCenter,
            double rotation,
            MapPerspective perspective)
        {
            // The rotation angle is used as radians by Cos/Sin, and
            // LocateNearest undoes it with the negated angle.
            rotationAngle = rotation;
            viewSize = size;
            // IsValid is false when latitude leaves ±90 or longitude leaves ±180, and then the map
            // centre becomes the projection centre.
            if (projectionCenter.IsValid)
            {
                phi1 = projectionCenter.Lat * DegToRad;
                lambda0 = projectionCenter.Lon * DegToRad;
            }
            else
            {
                phi1 = center.Lat * DegToRad;
                lambda0 = center.Lon * DegToRad;
            }
            cosPhi1 = System.Math.Cos(phi1);
            sinPhi1 = System.Math.Sin(phi1);
            // LocateNearest reads perspective back from the query to decide whether to call
            // ApplyPerspective.
            query.perspective = perspective;
            query.cos_phi1 = cosPhi1;
            query.lambda0 = lambda0;
            // A negative width or height would wrap to a large value here.
            query.mapSize._x = (uint)viewSize.Width;
            query.mapSize._y = (uint)viewSize.Height;
            query.phi1 = phi1;
            query.rel_proj_x = span.Lon * RelativeProjectionFactor;
            query.rel_proj_y = span.Lat * RelativeProjectionFactor;
            query.sin_phi1 = sinPhi1;
            query.rotation = rotationAngle;
            query.projected = 1;
            query.CosRotation = System.Math.Cos(rotationAngle);
            query.SinRotation = System.Math.Sin(rotationAngle);
            // ReadCoordinates runs before recenter_x and recenter_y are written into the query.
            // The difference is the pixel offset of the projection centre from the view centre;
            // e.g. (400,300) and (410,290) give recenterX 10 and recenterY -10.
            if (projectionCenter.IsValid)
            {
                int x1;
                int y1;
                ReadCoordinates(out x1, out y1, center);
                int x2;
                int y2;
                ReadCoordinates(out x2, out y2,
                                                              projectionCenter);
                recenterX = x2 - x1;
                recenterY = y2 - y1;
            }
            // The query factory receives this object only after all projection terms above are
            // stored.
            query.query = MapQueryFactory.CreateQuery(this);
            ComputeMetersPerPixel();
            ComputeStepMeters();
            // PerspectiveScale copies metersPerPixel, so it must follow ComputeMetersPerPixel.
            query.PerspectiveScale = metersPerPixel;
            query.recenter_x = recenterX;
            query.recenter_y = recenterY;
            query.context = System.IntPtr.Zero;
            // The corner and edge points use LocateNearest, which needs rel_proj and the recenter
            // offsets already set. Integer halving means a width of 801 gives a centre column of
            // 400.
            query.topleft = LocateNearest(0, 0);
            query.topright = LocateNearest(viewSize.Width, 0);
            query.bottomleft = LocateNearest(0, viewSize.Height);
            query.bottomright = LocateNearest(viewSize.Width,
                                                       viewSize.Height);
            query.topcenter = LocateNearest(viewSize.Width/2,
                                                        0);
            query.bottomcenter = LocateNearest(viewSize.Width/2,
                                                           viewSize.Height);
            query.leftcenter = LocateNearest(0,
                                                         viewSize.Height/2);
            query.rightcenter = LocateNearest(viewSize.Width,
                                                          viewSize.Height/2);
            query.center = new Zennetia.SyraLor.LatLon(center);
        }

        public override Size MapSize
        {
            get { return viewSize; }
        }

        /// <summary>
        /// The metres per pixel worked out in the constructor.
        /// </summary>
        public override double MetersPerPixel
        {
            get { return metersPerPixel; }
        }

        /// <summary>
        /// The step in metres worked out in the constructor.
        /// </summary>
        public override double StepMeters
        {
            get { return stepMeters; }
        }

        /// <summary>
        /// Dereferences the pointer as an int, so it must point at four or more readable bytes.
        /// </summary>
        private unsafe int ReadInt32(System.IntPtr pointer)
        {
            int* a = (int*) pointer.ToPointer();
            return *a;
        }


        /// <summary>
        /// Returns the query built in the constructor, not a fresh one.
        /// </summary>
        public override MapQuery CreateMapQuery()
        {
            return query;
        }

        public void ToPlane(double lat, double lon,
                                                      ref double north, ref double east)
        {
            double lonRad;
            //**** project *********

            double latRad;
            // Latitudes below -89.999999 are replaced by a fixed radian value instead of being
            // converted.
            if (lat < -89.999999)
                latRad = -1.5707963093416042; //lat in radians
            else
                latRad = lat*DegToRad;

            lonRad = lon*DegToRad;

            double cosLat = System.Math.Cos(latRad);
            double sinLat = System.Math.Sin(latRad);
            double cosDeltaLon = System.Math.Cos(lonRad - lambda0);
            double sinDeltaLon = System.Math.Sin(lonRad - lambda0);
            // At the projection centre the denominator is 1 + sin²φ1 + cos²φ1 = 2, so k = 1 and
            // north = east = 0. At the point opposite the centre the denominator is 0 and k
            // becomes infinite.
            double k = System.Math.Sqrt(2.0/(1.0 + sinPhi1*sinLat + cosPhi1*cosLat*cosDeltaLon));

            north = k*
            (cosPhi1*sinLat -
             sinPhi1*cosLat*cosDeltaLon);
            east = k*cosLat*sinDeltaLon;
            //**** end projection **
        }


        public Zennetia.SyraLor.LatLon PlaneToLatLon(double north, double east)
        {
            return PlaneToLatLon(north, east,
                                                     false);
        }

        /// <summary>
        /// This is the inverse of ToPlane. A rho above 2 makes Asin return NaN, and rho 0 returns
        /// the centre itself.
        /// </summary>
        public Zennetia.SyraLor.LatLon PlaneToLatLon(double north, double east,
                                                                        bool flip)
        {
            double x = east; //east-west
            double y = north; //north-south

            double rho = System.Math.Sqrt(x*x +
                                                                        y*y);
            double c = 2.0*System.Math.Asin(rho/2.0);

            double cosC = System.Math.Cos(c);
            double sinC = System.Math.Sin(c);

            double latRad = System.Math.Asin(cosC*sinPhi1 +
                                                                        (rho == 0.0
                                                                             ? 0.0
                                                                             : y*sinC*cosPhi1/rho));
            double lonOffset;
            if (rho == 0.0)
                lonOffset = 0.0;
            else
            {
                // Atan only covers -π/2 to π/2. When flip is set, the result moves by π into the
                // opposite half-plane, toward zero, so it stays within ±π.
                lonOffset = System.Math.Atan(
                    x*sinC/
                    (rho*cosPhi1*cosC -
                     y*sinPhi1*sinC));
                if (flip)
                {
                    if (lonOffset < 0)
                        lonOffset += System.Math.PI;
                    else
                        lonOffset -= System.Math.PI;
                }
            }
            // The sum is not wrapped here, but the Lon setter's from_real wraps it into ±180
            // degrees and rounds it to the packed grid.
            double lon = lambda0 + lonOffset;
            return new LatLon {Lon = lon*RadToDeg, Lat = latRad*RadToDeg};
        }

        public override void ReadCoordinates(out int x, out int y,
                                                              LatLon location)
        {
            ReadCoordinates(out x, out y, true, location);
        }


        public override void ToCellFromCoords(out int x, out int y,
                                                              double lat, double lon)
        {
            ToCellFromCoords(out x, out y, true, lat,
                                    lon);
        }


        public override void ReadCoordinates(out int x, out int y,
                                                              bool clip, LatLon location)
        {
            NativePoint point;
            // The packed uint fields go to native code unconverted, latitude (_y) first. The
            // projection state travels by reference in the query.
            NativeMethods2.LatLontoXY(out point,
                                                                                  location._y,
                                                                                  location._x, clip,
                                                                                  ref query);
            x = point.X;
            y = point.Y;
        }

        public override void ToCellFromCoords(out int x, out int y,
                                                              bool clip, double lat, double lon)
        {
            NativePoint point;
            // This form passes plain degrees instead of packed values; the clip flag is forwarded
            // unchanged.
            NativeMethods2.LatLonDegreesToXY(out point,
                                                                                  lat,
                                                                                  lon, clip,
                                                                                  ref query);
            x = point.X;
            y = point.Y;
        }

        public override LatLon LocateNearest(int x,
                                                                 int y)
        {
            // The pixel is made relative to the view centre with y pointing up, then rotated by
            // the negated angle. The result goes back to screen pixels, truncated to int, before
            // the recenter offsets are taken off.
            double dx = x - viewSize.Width/2.0;
            double dy = viewSize.Height/2.0 - y;
            if (query.perspective == MapPerspective.TwoPointFiveD)
            {
                ApplyPerspective(ref dx, ref dy);
            }
            double rotx = System.Math.Cos(-rotationAngle);
            double roty = System.Math.Sin(-rotationAngle);
            double trx = dx*rotx - dy*roty;
            double trz = dx*roty + dy*rotx;
            x = (int) (trx + viewSize.Width/2.0);
            y = (int) (viewSize.Height/2.0 - trz);
            x -= recenterX;
            y -= recenterY;
            // Each axis is normalised to -1..1 over the half-view and scaled by rel_proj. E.g.
            // width 800, x = 800, no rotation or recentring: tmp_x = 1, so east = rel_proj_x.
            double tmp_x = ((double) x - viewSize.Width/2.0)/(viewSize.Width/2.0);
            double tmp_y = ((double) viewSize.Height/2.0 - y)/(viewSize.Height/2.0);
            return PlaneToLatLon(tmp_y*query.rel_proj_y, tmp_x*query.rel_proj_x);
        }

        /// <summary>
        /// The out-parameter form unpacks the result of the LatLon overload.
        /// </summary>
        public override void LocateNearest(int x, int y, out double lat,
                                          out double lon)
        {
            LatLon ll = LocateNearest(x, y);
            lat = ll.Lat;
            lon = ll.Lon;
        }
    }
}
