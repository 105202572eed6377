using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace Zennetia.SyraLor.Navigation
{
    public class VehicleMarker : IMapRenderer
    {
        private Navigator _nav;
        LinearGradientBrush _brush;
        LinearGradientBrush _offCourseBrush;
        GraphicsPath _path;

        protected enum CircleMode
        {
            Off,
            On
        }

        private Pen _circlePen;
        private Pen _arrowPen;
        private Pen _pen;
        private bool _drawOffCourseMarker;
        private bool _drawActual = true;

        private Color _color = Color.Red;
        private Color _offCourseColor = Color.Gray;
        private int _size = 20;
        private int _offThreshold = 35;

        public VehicleMarker(Navigator nav)
        {
            _nav = nav;
            _circlePen = new Pen(Color.Blue);
            _circlePen.DashStyle = DashStyle.Custom;
            _circlePen.DashPattern = new[] { 5.0f, 5.0f };
            _circlePen.Width = 1.5f;
            _pen = new Pen(Color.Black);
            _pen.DashStyle = DashStyle.Dot;
            _arrowPen = new Pen(Color.Black);
            _arrowPen.EndCap = LineCap.ArrowAnchor;
            _arrowPen.Width = 2;
            // Setting Size through the property builds the brushes and path; Render relies on them
            // being non-null.
            Size = 30;
        }

        /// <summary>
        /// The triangle renderer requires a navigator object to reference the position of the vehicle and route data, such as
        /// directions and destination points.
        /// </summary>
        public Navigator Navigator
        {
            get { return _nav; }
            set { _nav = value;  }
        }

        /// <summary>
        /// Marker around vehicle
        /// </summary>
        public Color CircleColor
        {
            get { return _circlePen.Color; }
            set { _circlePen.Color = value; }
        }


        public DashStyle CircleDashStyle
        {
            get { return _circlePen.DashStyle; }
            set { _circlePen.DashStyle = value; }
        }


        public float[] CircleDashPattern
        {
            get { return _circlePen.DashPattern; }
            set { _circlePen.DashPattern = value; }
        }

        /// <summary>
        /// Rebuilds the gradient brushes and arrow path from the current size and colours,
        /// disposing the old GDI+ objects first. The gradient runs from half-brightness colour at
        /// -size/2 to full colour at the centre.
        /// </summary>
        private void UpdateBrushes()
        {
            if (_brush != null)
                _brush.Dispose();
            if (_offCourseBrush != null)
                _offCourseBrush.Dispose();
            if (_path != null)
                _path.Dispose();
            _brush = new LinearGradientBrush(
                        new Point(-_size / 2, 0),
                        new Point(0, 0),
            Color.FromArgb(_color.R / 2, _color.G / 2, _color.B / 2),
            _color
                    );
            _offCourseBrush = new LinearGradientBrush(
                new Point(-_size / 2, 0),
                new Point(0, 0),
            Color.FromArgb(_offCourseColor.R / 2, _offCourseColor.G / 2, _offCourseColor.B / 2),
            _offCourseColor
                    );
            _path = new GraphicsPath();
            // Closed arrow outline pointing up (negative y) with a notch at the tail, so a heading
            // rotation turns it to face the direction of travel.
            _path.AddLines
                    (new[]
                         {
                             new PointF(0.5f, -_size),
                             new PointF(-_size/2.0f, _size*0.86f),
                             new PointF(0.5f, _size/2.0f),
                             new PointF(_size/2.0f, _size*0.86f),
                             new PointF(0.5f, -_size)
                         });
        }

        /// <summary>
        /// Gets or sets a value indicating whether the vehicle should be rendered with an alternate symbol for the actual unsnapped location
        /// of the vehicle, when it's off the route. Defaults to True. Highly reccomended  when snapping to map.
        /// </summary>
        public bool DrawActual
        {
            get { return _drawActual; }
            set { _drawActual = value; }
        }

        /// <summary>
        /// Sets the color of the vehicle marker, defaults to red
        /// </summary>
        public Color Color
        {
            get { return _color; }
            set { _color = value; UpdateBrushes(); }
        }

        /// <summary>
        /// Sets the color of the vehicle marker when the vehicle is off course. Defaults to Gray.
        /// </summary>
        public Color OffCourseColor
        {
            get { return _offCourseColor; }
            set { _offCourseColor = value; UpdateBrushes(); }
        }

        /// <summary>
        /// Sets the size of the vehicle marker, defaults to 30
        /// </summary>
        public int Size
        {
            get { return _size; }
            set { _size = value; UpdateBrushes(); }
        }

        /// <summary>
        /// Distance in which to switch renderer to off course, default is 35 pixels
        /// </summary>
        public int OffCourseThreshold
        {
            get { return _offThreshold; }
            set { _offThreshold = value; UpdateBrushes(); }
        }

        /// <summary>
        /// If True, an alternate symbol is used to show the user is off course.
        /// </summary>
        public bool DrawOffCourseMarker
        {
            get { return _drawOffCourseMarker; }
            set { _drawOffCourseMarker = value; UpdateBrushes(); }
        }

        /// <summary>
        /// Required render mode of this IMapRenderer, PostLabelling renders this over the text
        /// to avoid the text overlapping the vehicle's symbol
        /// </summary>
        public virtual RenderMode RequiredRendermodes
        {
            get
            {
                return RenderMode.PostLabelling;
            }
        }

        public virtual void Render(Graphics graphics, RenderContext rc)
        {
            RenderMode mode = rc.Mode;

            if (_nav.Gps == null)
                return;

            Position position = _nav.Gps.Position;
            // Elapsed time since the fix, in seconds, capped at 1 so a stale fix moves the marker
            // at most one second of travel ahead. For example, 2500 ms old gives 1, 400 ms gives
            // 0.4.
            double _tickdif = Math.Min((Environment.TickCount - position.TickCount) / 1000.0, 1);

            // Distance the vehicle is assumed to have covered since the fix, in meters; only used
            // to project the marker forward when DrawActual is false.
            double _distmove = MathUtil.ConvertUnits(position.speed, position.units, SpeedUnit.MetersPerSecond) * _tickdif;

            LatLon vehicleActual = position.location;
            if (!vehicleActual.IsValid)
                return;

            // With DrawActual off the raw fix is dead-reckoned along the heading so the marker
            // does not lag behind between GPS updates.
            if (!DrawActual)
                vehicleActual = MathUtil.MoveAhead(vehicleActual, position.heading, _distmove, DistanceUnit.METERS);

            int x, y;
            rc.Map.LatLontoXY(out x, out y, vehicleActual);

            // Snapping uses the possibly projected location, so the snapped point and the
            // off-course test both follow the dead-reckoned position.
            LatLon snapped = _nav.SnapPoint(vehicleActual);

            // An invalid fix is always drawn at the unsnapped point with the off-course brush,
            // regardless of DrawOffCourseMarker.
            if (position.quality.Mode == GpsFixType.FixNone)
            {
                DrawIcon(x, y, position.heading, _size, VehicleMarker.CircleMode.On, _offCourseBrush, graphics, rc);
                return;
            }

            if (_nav.Directions != null && snapped.IsValid)
            {
                int xs, ys;
                rc.Map.LatLontoXY(out xs, out ys, snapped);
                int dx = x - xs;
                int dy = y - ys;
                // Squared pixel distances avoid a square root; with the default threshold of 35
                // the snapped point is used while dx²+dy² is at most 1225 and the navigator does
                // not report off course.
                if (!_nav.IsOffCourse && (dx * dx + dy * dy) <= _offThreshold * _offThreshold)
                {
                    DrawIcon(xs, ys, position.heading, _size, CircleMode.On, _brush, graphics, rc);
                }
                else
                {
                    // Off course or too far from the route: draw at the raw position, grey only
                    // when DrawOffCourseMarker is set.
                    DrawIcon(x, y, position.heading, _size, CircleMode.On, _drawOffCourseMarker ? _offCourseBrush : _brush, graphics, rc);
                }
            }
            else
            {
                DrawIcon(x, y, position.heading, _size, CircleMode.On, _brush, graphics, rc);
            }
        }

        protected virtual void DrawIcon(int x, int y, double heading, int size, CircleMode circle, Brush brush, Graphics graphics, RenderContext rc)
        {
            // Heading is made relative to the map rotation so the arrow points the right way on a
            // rotated map.
            heading -= rc.Map.Heading;

            // In 2.5D the arrow and its circle are squashed vertically by 0.707 to match the
            // tilted ground plane.
            float sy = rc.Map.Perspective == MapPerspective.TwoPointFiveD ? 0.707f : 1;
            
            graphics.TranslateTransform(x, y);
            graphics.RotateTransform((float) heading);
            if (rc.Map.Perspective == MapPerspective.TwoPointFiveD)
                graphics.ScaleTransform(1.0f, sy);
            graphics.DrawPath(Pens.Black, _path);
            graphics.FillPath(brush, _path);
            // The transform is reset before the circle is drawn, so the ellipse is placed in
            // screen pixels around x, y and its vertical size is scaled by sy by hand.
            graphics.ResetTransform();
            if (circle == CircleMode.On)
                graphics.DrawEllipse(_circlePen, x - size * 1.2f, y - size * 1.2f * sy, size * 1.2f * 2, size * 1.2f * 2 * sy);
        }
    }
}
