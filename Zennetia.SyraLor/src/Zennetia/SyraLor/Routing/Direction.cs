using System;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Collections;
using Zennetia.SyraLor.Internal;
using NativeInterop;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// The superclass of all directions returned by the router.
    /// </summary>
    /// 
    [Unobfuscated, JSONSerializable]
    [IncludeAllMembers(AllMembers = true)]
    public abstract class Direction : IMapRenderer
    {
        #region Static variables

        static Font font = new Font("Arial", 8, FontStyle.Regular);
        static Pen defaultRenderPen = null;
        static Font fontStopNumber = new Font("Arial", 10);

        #endregion

        #region Member variables

        Pen renderPen;

        #endregion

        #region Protected abstract members

        internal abstract DrivingEvent Dir { get; }
        protected internal abstract string XmlDirectionId { get; }

        #endregion

        #region Public properties
        /// <summary>
        /// The Pen used when rendering this events Points
        /// </summary>
        public Pen RenderPen
        {
            get
            {
                if (renderPen == null)
                {
                    // One default pen is created lazily and shared by every Direction without its
                    // own pen. Changing or disposing it would affect all of them.
                    if (defaultRenderPen == null)
                    {
                        defaultRenderPen = new Pen(System.Drawing.Color.GreenYellow, 8);
                        defaultRenderPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                        defaultRenderPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        // Round caps and joins keep the thick 8-pixel line from showing gaps or
                        // spikes at bends.
                        defaultRenderPen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor; //Makes the line end go to the very end 
                    }

                    return defaultRenderPen;
                }
                else
                    return renderPen;
            }
            set { renderPen = value; }
        }

        /// <summary>
        /// Gets the required rendermodes as an enum - for this class Labelling
        /// </summary>
        public RenderMode RequiredRendermodes
        {
            // Tells the map this renderer should be drawn in the labelling pass.
            get { return RenderMode.Labelling; }
        }

        #endregion

        #region private Methods
        /// <summary>
        /// Check if two points are closer to one another than a given distance
        /// </summary>
        private bool PointsCloserThan(double distance, Point p1, Point p2)
        {
            //Square the distance since we're using x^2+y^2=r^2
            double squaredistance = distance * distance;
            double x = p1.X - p2.X;
            double y = p1.Y - p2.Y;

            double distancebetween = x * x + y * y;
            // Compares squared values so no square root is needed. The check is strict, so points
            // exactly at the distance do not count as closer.
            return distancebetween < squaredistance;

        }

        /// <summary>
        /// Shifts a point a certaint distance in a given heading
        /// </summary>
        /// <param name="original">The point you want to shift</param>
        /// <param name="distanceToShift">The distance you want to shift it</param>
        /// <param name="heading">The heading you want to shift it in</param>
        private Point ShiftPoint(Point original, double distanceToShift, double heading)
        {
            // Heading is in degrees clockwise from north. Screen Y grows downward, so the cosine
            // is subtracted. For example, heading 90 with distance 5 moves the point 5 pixels
            // right.
            return new Point
            {
                X = (int)(original.X + distanceToShift * Math.Sin(heading * Math.PI / 180)),
                Y = (int)(original.Y - distanceToShift * Math.Cos(heading * Math.PI / 180))
            };
        }

        #endregion

        #region IMapRenderer Members
        /// <summary>
        /// Renders itself onto a Graphics object
        /// When zoomed in, draws a 'bolded' route line
        /// When zoomed out, draws a small text label
        /// Requires Points
        /// </summary>
        /// <param name="graphics">The Graphics Object to draw on</param>
        /// <param name="aMap">The render context giving the map to get the current Lat/Lons and scale</param>
        public virtual void Render(Graphics graphics, RenderContext aMap)
        {
            #region Start Drawing A Stop Number
            Movement m;
            int cX;
            int cY;
            // Only Movement steps carry a route stop. Other direction types skip the stop marker
            // and draw just the line or label.
            if (this is Movement)
            {
                m = (Movement)this;
                if (m.RouteStop != null)
                {
                    aMap.Map.LatLontoXY(out cX, out cY, m.RouteStop.Location);
                    // Draws a 21-pixel circle offset by 10, which centres it on the stop's screen
                    // position. The number is written below-right of the circle rather than inside
                    // it.
                    graphics.DrawEllipse(Pens.Blue, cX - 10, cY - 10, 21, 21);
                    graphics.DrawString(m.RouteStop.StopNumber.ToString(), fontStopNumber, Brushes.Blue, cX + 10, cY + 10);
                }
            }
            #endregion
            #region Get Points ready for drawing code

            //First filter out identical points that appear next to one another
            var points = new System.Collections.Generic.List<LatLon>(Points);
            // Compares only neighbouring points, so a point repeated later in the list is kept.
            // EqualsNoZ ignores altitude, so points differing only in Z also collapse.
            for (int l = 0; l < points.Count - 1; l++)
            {
                var current = points[l];
                if (current.EqualsNoZ(points[l + 1]))
                {
                    // When a run of duplicates is removed, the last copy in each run is the one
                    // that stays.
                    points.RemoveAt(l);
                    l--; //Needed so we don't skip over a point when this one's removed
                }
            }

            #endregion

            #region Draw route line from A to B
            int i, j;
            //Only draw a real line if zoomed in; else draw letter+arrow
            if (points.Count > 1 && aMap.Map.Zoom <= 20)
            {

                // Holds one entry per filtered point, so it has at least two entries and the
                // [Length - 2] lookups below are in range.
                Point[] screenPoints = new Point[points.Count];

                for (int k = 0; k < screenPoints.Length; k++)
                {
                    aMap.Map.LatLontoXY(out j, out i, points[k]);
                    screenPoints[k] = new Point(j, i);
                }

                //If there's a "divide by zero" problem we get a string of (0,0)'s
                //Just calculate a point 5 feet distant from it - enough to rule out zero division errors and not enough to distort the line
                if (screenPoints[screenPoints.Length - 1] == screenPoints[screenPoints.Length - 2])
                {
                    // Uses Points rather than the filtered list: the heading comes from the last
                    // two raw points. It must be taken from geographic coordinates, because the
                    // two screen points are equal here and give no direction.
                    double heading = MathUtil.GetHeading(Points[Points.Length - 2], Points[Points.Length - 1]);
                    // Pushes the last point 5 pixels along the step's heading, so DrawLines never
                    // ends on two identical points.
                    screenPoints[screenPoints.Length - 1] = ShiftPoint(screenPoints[screenPoints.Length - 2], 5, heading);
                }

                //Workaround for a GDI+ bug in DrawLines or the rendering methods
                //If the last point is <shape size> distance away from the second to last point, a bug appears with the last point being in the wrong place entirely
                double minDistanceMultiplier = 1.8; //Add some wiggle room for the shape size so it doesn't flip back and forth when the point is very close

                // Compares against pen width times 1.8. With the default 8-pixel pen, a last point
                // nearer than 14.4 pixels is moved out to exactly that distance.
                if (PointsCloserThan(RenderPen.Width * minDistanceMultiplier, screenPoints[screenPoints.Length - 2], screenPoints[screenPoints.Length - 1]))
                {
                    double heading = MathUtil.GetHeading(Points[Points.Length - 2], Points[Points.Length - 1]); //Gets the heading of the two LatLons
                    // Keeps the line's direction and only lengthens the final segment. Its arrow
                    // cap then lands where the route actually heads.
                    screenPoints[screenPoints.Length - 1] = ShiftPoint(screenPoints[screenPoints.Length - 2], RenderPen.Width * minDistanceMultiplier, heading);
                }

                graphics.DrawLines(RenderPen, screenPoints);
            }

            #endregion

            #region Draw Letter Label + Arrow
            else
            {
                float radius = 7;
                // Anchors the label at the step's first raw point, taken from Points rather than
                // the filtered list. Points must therefore hold at least one entry, or this
                // throws.
                var max = Points[0];
                aMap.Map.LatLontoXY(out j, out i, max);
                // Uses a 2-pixel pen in the route colour, so the marker matches the line shown
                // when zoomed in. The using block disposes the pen after each draw.
                using (Pen thisPen = new Pen(RenderPen.Color, 2))
                    graphics.DrawEllipse(thisPen, (int)(j - (float)(radius)), (int)(i - (float)(radius)),
                          (int)radius * 2, (int)(radius * 2));
                var size = graphics.MeasureString(Instructions, font);
                // The white fill starts one pixel right of the border and is one pixel shorter.
                // This keeps the black outline drawn next from being covered by the fill.
                graphics.FillRectangle(Brushes.White,
                    (int)(j + radius + 1), (int)(i + radius),
                    (int)size.Width, (int)(size.Height));
                graphics.DrawRectangle(Pens.Black,
                     (int)(j + radius), (int)(i + (radius - 1)),
                     (int)size.Width + 2, (int)(size.Height + 1));
                graphics.DrawString(Instructions,
                      font, Brushes.Black,
                      (float)j + radius,
                      (float)i + radius);
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Convert the Direction to a string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the localised instruction text, so the result depends on the messages
            // bundle.
            return Instructions;
        }

        /// <summary>
        /// Represents the compass directions.
        /// </summary>
        public enum CompassDirection { NORTH, NORTHEAST, EAST, SOUTHEAST, SOUTH, SOUTHWEST, WEST, NORTHWEST, NONE };

        /// <summary>
        /// Gets the location of this direction.
        /// </summary>
        public LatLon Location
        {

            get { return Dir.location; }
        }

        /// <summary>
        /// Gets the distance of this movement in the supplied units.
        /// </summary>
        /// <param name="units"></param>
        /// <returns></returns>
        public double GetDistance(DistanceUnit units)
        {
            return MathUtil.DistToUnits(Dir.distance, units);
        }

        /// <summary>
        /// Gets the human readable instruction that describes this direction.
        /// </summary>
        public string Instructions { get { return Dir.GetTextDirections(); } }

        /// <summary>
        /// Looks up the text under this type's XmlDirectionId in the "Directions" section, passing
        /// this Direction as the argument for the message.
        /// </summary>
        internal string GetTextDirections()
        {
            return Dir.MessagesBundle.GetString("Directions", XmlDirectionId, this);
        }

        internal virtual IntersectionAppearance BeginAppearance
        {
            get { return Dir.inter.IntersectionAppearance; }
        }

        internal virtual IntersectionAppearance EndAppearance
        {
            get { return Dir.inter.IntersectionAppearance; }
        }

        /// <summary>
        /// Time when this direction begins.
        /// </summary>
        public TimeSpan Time { get { return TimeSpan.FromSeconds(Dir.Time); } }

        /// <summary>
        /// Time this instruction takes.
        /// </summary>
        public TimeSpan Duration { get { return TimeSpan.FromSeconds(Dir.Duration); } }

        /// <summary>
        /// Gets the compass heading the vehicle enters when it commences this direction.
        /// </summary>
        public CompassDirection Heading
        {
            get
            {
                // Normalising first keeps the sector checks correct for headings outside the usual
                // range, such as negative values.
                double heading = MathUtil.NormalizeHeading(Dir.heading);

                // Splits the compass into eight 45-degree sectors centred on each direction. For
                // example, 100 degrees falls in 67.5 to 112.5 and returns EAST.
                if (heading < 22.5) return CompassDirection.NORTH;
                if (heading < 67.5) return CompassDirection.NORTHEAST;
                if (heading < 112.5) return CompassDirection.EAST;
                if (heading < 157.5) return CompassDirection.SOUTHEAST;
                if (heading < 202.5) return CompassDirection.SOUTH;
                if (heading < 247.5) return CompassDirection.SOUTHWEST;
                if (heading < 292.5) return CompassDirection.WEST;
                if (heading < 337.5) return CompassDirection.NORTHWEST;
                // Headings from 337.5 up to 360 wrap back to NORTH, matching the first sector
                // below 22.5.
                return CompassDirection.NORTH;
            }
        }

        /// <summary>
        /// Retrieve the kilometeres, miles, feet, meters, and time for this direction
        /// </summary>
        /// <returns>The distance value for this direction</returns>
        public DistanceValue Distance
        {
            get { return Dir.Distance; }
        }


        /// <summary>
        ///Describes the heading generally instead of an instruction.
        /// </summary>
        /// <returns>string describing the heading</returns>
        public string HeadingString
        {
            get { return Dir.MessagesBundle.GetString("Strings", "gb_compass_heading", this); }
        }

        /// <summary>
        /// Gets a list of notes describing the supplied side information(bridges, tolls, etc...)
        /// </summary>
        public ArrayList Notes
        {
            get { return Dir.GetNotes(); }
        }

        /// <summary>
        /// Gets the street that this instruction drives along(can be null)
        /// </summary>
        public string Street
        {
            get { return Dir.TargetStreet; }
        }

        /// <summary>
        /// Zooms to where this movement occurrs in a map. 
        /// If this AutoZoom is off and no magnification is set then this returns without affecting the given IMap.
        /// </summary>
        /// <param name="aMap">map to adjust</param>
        public void ZoomTo(IMap aMap) { Dir.ZoomTo(aMap, false); }

        /// <summary>
        /// Zooms to where this movement occurrs in a map. 
        /// If this AutoZoom is off and no magnification is set then this returns without affecting the given IMap.
        /// </summary>
        /// <param name="aMap">map to adjust</param>
        /// <param name="force">Whether to force zoom to a specified magnification</param>
        public void ZoomTo(IMap aMap, bool force) { Dir.ZoomTo(aMap, force); }


        /// <summary>
        /// Whether this direction is an arrival
        /// </summary>
        public bool IsArrival { get { return Dir is ArrivalMovementEvent; } }

        /// <summary>
        /// Whether this direction is a departure
        /// </summary>
        public bool IsDeparture { get { return Dir is DepartureMovementEvent; } }

        /// <summary>
        /// Gets the points that make up this direction.
        /// </summary>
        public LatLon[] Points { get { return Dir.Points; } }
    }
}
