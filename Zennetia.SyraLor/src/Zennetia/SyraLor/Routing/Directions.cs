/*
 * Holds a computed route as a doubly linked chain of DirectionLink objects plus a read-only list
 * of Direction entries, and draws that route on a map. Building code appends links through
 * AddLink, AddWaypoint or Append, which move m_Current and record the links per leg in
 * serializedDirectionLinks. Optimise then runs a DirectionBuilder over the chain to fill the
 * directs list. The flattened point array and the per-point times are rebuilt lazily from the
 * chain and dropped whenever the chain changes. Render derives per-point simplification levels
 * from that array once per rebuild, and reads and rebuilds through points_cache lock on the
 * instance.
 */
#region Usings

using System;
using System.Collections;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geometry;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Internationalization;
using Zennetia.SyraLor.Navigation;
using System.IO;
using System.Drawing;
using System.Data;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Zennetia.SyraLor.Exceptions;
using NativeInterop;


#endregion

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// Stores and Renders Directions
    /// </summary>
    [JSONSerializable]
    [IncludeAllMembers(AllMembers = true)]
    [Unobfuscated]
    public class Directions : IMapRenderer, IList, IList<Direction>
    {
        /// <summary>
        /// Chains to the bundle constructor with null, so MessagesBundleEffectiveValue falls back
        /// to Settings.MessagesBundle until a bundle is set.
        /// </summary>
        public Directions()
            : this(null)
        {
        }

        /// <summary>
        /// Directions constructor  
        /// </summary>
        public Directions(MessagesBundle messagesBundle)
        {
            _messagesBundle = messagesBundle;

            m_legDistances = new List<double>();
            m_legTimes = new List<TimeSpan>();
            // The per-leg link list starts with one empty leg, so the m_Current setter always has
            // a last list to append to before any AddLegForDirLinks call.
            serializedDirectionLinks = new List<List<DirectionLink>> {new List<DirectionLink>()};
            // Starts empty; CreateIntersectionDescriptionForDirections adds the first set on
            // demand and Optimise adds one per run.
            strongRefInterDescs = new List<Set<IntersectionDescription>>();
        }
        
        /// <summary>
        /// The arrow getters and setters below read and write this struct directly, so a change
        /// takes effect on the next Render; it is passed by ref to the native line renderer and
        /// converted for the GDI arrow painter.
        /// </summary>
        private NativeArrowProperties _arrowProperties = new NativeArrowProperties {
                                                                                        Color = Color.Blue.ToArgb(),
                                                                                        Length = 0,
                                                                                        Spacing = 30,
                                                                                        Width = 30
                                                                                    };

        Pen _renderPen;
        /// <summary>
        /// Pen used to render the polyline of these Directions
        /// </summary>
        public Pen RenderPen
        {
            get
            {
                if (_renderPen == null)
                {
                    // Created on first read; the OR replaces the alpha byte of the ARGB value with
                    // 0xa0 while keeping blue's RGB bits, so the 15-wide line is partly
                    // transparent.
                    _renderPen = new Pen(Color.FromArgb(unchecked((int)0xa0000000 | (Color.Blue.ToArgb() & 0xFFFFFF))), 15.0f);
                }
                return _renderPen;
            }

            set
            {
                _renderPen = value;
            }
        }

        Pen _renderPenSmall;
        /// <summary>
        /// Pen used to render the polyline of these Directions At a small zoom level
        /// </summary>
        public Pen RenderPenSmall
        {
            get
            {
                if (_renderPenSmall == null)
                {
                    // Same colour rule as RenderPen but width 7; Render picks this pen when
                    // map.Zoom is 2.5 or more, and the non-GDI path takes its width unless the
                    // perspective is SYRALOR.
                    _renderPenSmall = new Pen(Color.FromArgb(unchecked((int)0xa0000000 | (Color.Blue.ToArgb() & 0xFFFFFF))), 7.0f);
                }
                return _renderPenSmall;
            }

            set
            {
                _renderPenSmall = value;
            }
        }

        /// <summary>
        /// Color used to render the polyline of these Directions
        /// </summary>
        public Color RenderColor
        {
            set { 
                // Setting a colour replaces both pens with new ones of widths 15 and 7 and the
                // same forced alpha, so any custom pen assigned earlier, and its width, is
                // discarded.
                RenderPen = new Pen(Color.FromArgb(unchecked((int)0xa0000000 | (value.ToArgb() & 0xFFFFFF))), 15.0f); 
                RenderPenSmall = new Pen(Color.FromArgb(unchecked((int)0xa0000000 | (value.ToArgb() & 0xFFFFFF))), 7.0f); 
            }
        }

        /// <summary>
        /// Get or Set the length of arrow to render if more than 0
        /// </summary>
        /// <value>
        /// Returns 0 otherwise
        /// </value>
        public int RenderArrowLength
        {
            get { return _arrowProperties.Length; }
            set { _arrowProperties.Length = value; }
        }

        /// <summary>
        /// Render Arrow Spacing in meters
        /// </summary>
        public int RenderArrowSpacing
        {
            get { return _arrowProperties.Spacing; }
            set { _arrowProperties.Spacing = value; }
        }

        /// <summary>
        /// Render Arrow Width in meters
        /// </summary>
        public int RenderArrowWidth
        {
            get { return _arrowProperties.Width; }
            set { _arrowProperties.Width = value; }
        }

        /// <summary>
        /// Color used to render the Render Arrow of these Directions
        /// </summary>
        public Color RenderArrowColor
        {
            // Write-only; the colour is stored as its ARGB integer in the shared arrow struct.
            set { _arrowProperties.Color = value.ToArgb(); }
        }

        public RenderMode RequiredRendermodes
        {
            // Render does work only in this mode, so this asks the map to call it just for the
            // pre-labelling pass.
            get { return RenderMode.PreLabelling;  }
        }

        /// <summary>
        /// Used internally by <see cref="Zennetia.SyraLor.Map"/> class, Call 
        /// <see cref="Zennetia.SyraLor.Map.Refresh()"/> of 
        /// <see cref="Zennetia.SyraLor.Map"/> to Render Directions onto the Map.
        /// </summary>
        /// <param name="graphics"> The <see cref="Zennetia.SyraLor.IMap"/> implementation calls this 
        /// method to Paint a Direction onto the Map
        /// </param>
        public void Render(Graphics graphics, RenderContext rc)
        {
            // Locking on the instance keeps drawing apart from Append and cache resets, which take
            // the same lock before replacing points_cache.
            lock (this)
            {
                if (rc.Mode == RenderMode.PreLabelling)
                {
                    // Builds reductionMarkers only when they are null, that is after a cache
                    // reset; later frames reuse them.
                    buildReductionArray();
                    if (rc is GdiRenderContext)
                    {
                        IMap map = rc.Map;

                        // Cap and join styles are written onto the pens on each frame, so a pen
                        // supplied through RenderPen is modified as well.
                        RenderPen.StartCap = RenderPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                        RenderPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        
                        RenderPenSmall.StartCap = RenderPenSmall.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                        RenderPenSmall.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        
                        // getLevel maps metres per pixel to a level index; only points marked at
                        // or above it are drawn, so zooming out thins the line.
                        int mapLevel = getLevel(map.PixelSizeMeters);
                        
                        Rectangle rect = MapQueryFactory.GetDrawableBounds(map);
                        
                        var pen = map.Zoom >= 2.5 ? RenderPenSmall : RenderPen;

                        ArrayList drawList = new ArrayList();
                        // -1 matches no outcode, so the first kept point is always added to
                        // drawList.
                        int lastOutCode = -1;
                        LatLon lastPoint = default(LatLon);

                        for (int i = 0; i < pointsArray.Length; i++)
                        {
                            // Both ends carry the top level and are always kept; marking gives
                            // each point a level no higher than the two points it was measured
                            // against, so a kept point's anchors are kept too.
                            if (reductionMarkers[i] >= mapLevel)
                            {
                                int p1OutCode = getOutCode(pointsArray[i], rect);
                                // A kept point is emitted when it lies inside the drawable
                                // rectangle or its outcode differs from the previous kept point.
                                // For outcodes 8, 8, 8, 0 the first 8 is emitted, the middle two
                                // are skipped, and when the 0 arrives the third 8 is emitted
                                // before it, so runs beyond one side collapse to their ends.
                                if (p1OutCode == 0 || p1OutCode != lastOutCode)
                                {
                                    // Re-adds the previous off-screen point so the segment
                                    // entering the view starts from its true position rather than
                                    // from the earlier emitted point of the run.
                                    if (lastOutCode != 0 && lastPoint.IsValid)
                                    {
                                        int x, y;
                                        map.LatLontoXY(out x, out y, lastPoint);
                                        drawList.Add(new Point(x, y));
                                    }
                                    int px, py;
                                    map.LatLontoXY(out px, out py, pointsArray[i]);
                                    drawList.Add(new Point(px, py));
                                }
                                // lastPoint tracks every kept point, emitted or not, which is what
                                // lets the re-add step above restore a skipped exit point.
                                lastPoint = pointsArray[i];
                                lastOutCode = p1OutCode;
                            }
                        }
                        // DrawLines needs at least two points; with fewer, neither the line nor
                        // the arrows are drawn.
                        if (drawList.Count > 1)
                        {
                            var pts = (Point[])drawList.ToArray(typeof(Point));
                            graphics.DrawLines(pen, pts);

                            // Render Arrows
                            var arrows = new ArrowPathPainter(ArrowProperties.FromNative(_arrowProperties));
                            // Arrows are painted on the same screen polyline after the line, so
                            // they sit on top of it.
                            arrows.Draw(graphics, pts);
                        }
                    }
                    else
                    {
                        // In the non-GDI path, the small pen's width is used unless the
                        // perspective is SYRALOR. Colour always comes from RenderPen.
                        float penWidth = RenderPenSmall.Width;
                        if (rc.Map.Perspective == PerspectiveList.SYRALOR)
                        {
                            penWidth = RenderPen.Width;
                        }
                        // This path hands the full pointsArray to the native renderer without the
                        // level filter or clipping; the renderer is created per frame and deleted
                        // afterwards, also when no local raster map is returned.
                        IntPtr polyline = NativeMethods2.MakeNativeLineRenderer(pointsArray, pointsArray.Length, RenderPen.Color.ToArgb(), penWidth, ref _arrowProperties);
                        RasterMap dp = rc.GetLocalMap();
                        if (dp != null)
                        {
                            dp.RenderPolyline(graphics, null, polyline, null, false);
                        }
                        NativeMethods2.DeleteNativeLineRenderer(polyline);
                    }

                    // The highlighted direction draws after the route line in either path, so it
                    // appears above it.
                    if (Selected != null)
                    {
                        Selected.Render(graphics, rc);
                    }
                }
            }
        }

        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        int selIndex = -1;
        /// <summary>
        /// Selected Index In Directions for Highlighting purposes. 
        /// </summary>
        public int SelectedIndex
        {
            get { return selIndex; }
            set
            {
                // Accepts -1 through Count - 1; assigning -1 clears the selection.
                if (value >= Count || value < -1)
                {
                    throw new IndexOutOfRangeException();
                }
                selIndex = value;
            }
        }

        /// <summary>
        /// Selected Direction in Directions for Highlighting purposes.
        /// </summary>
        public Direction Selected
        {
            get
            {
                if (selIndex == -1)
                {
                    return null;
                }
                return (Direction)this[selIndex];
            }
            set
            {
                // Null passes this check; IndexOf(null) then returns -1 for a list with no null
                // entries, which clears the selection.
                if (value != null && IndexOf(value) == -1)
                {
                    throw new ValueNotFoundException("The specified Direction wasn't found in these Directions");
                }
                selIndex = IndexOf(value);
            }
        }

        /// <summary>
        /// Returns the angle at p between the rays to pa and pb in degrees, from the dot product
        /// divided by both lengths and passed to Acos. For pa (1,0), p (0,0) and pb (0,1) the dot
        /// product is 0, so the result is 90; for pa and pb on opposite sides in a straight line it
        /// is 180.
        /// </summary>
        internal static double AngleBetween(Point pa, Point p, Point pb)
        {
            double dx1 = pa.X - p.X;
            double dy1 = pa.Y - p.Y;
            double dx2 = pb.X - p.X;
            double dy2 = pb.Y - p.Y;
            double dotproduct = dx1 * dx2 + dy1 * dy2;
            double l1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
            double l2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
            double cosine = dotproduct / l1 / l2;
            double angle = Math.Acos(cosine);

            return angle * 180 / Math.PI;
        }

        #region Internal Variables and functions

        /// <summary>
        /// Serialized form of the flattened route points; reading fills the cache from the link
        /// chain when it is null.
        /// </summary>
        [Serialize]
        protected LatLon[] points_cache
        {
            get
            {
                lock (this)
                {
                    populatePointsCache();
                    return _pointsCache;
                }
            }
            set
            {
                lock (this)
                {
                    // Any assignment, null included, discards reductionMarkers and pointsArray, so
                    // the next Render re-runs simplification against the new points.
                    _pointsCache = value;
                    reductionMarkers = null;
                    pointsArray = null;
                }
            }
        }

        [Serialize(StartAtVersion="4.78.0.0")]
        protected uint[] point_to_point_time_cache
        {
            get
            {
                lock (this)
                {
                    // Reading the time cache builds both caches together when the point cache is
                    // missing; assigning it alone leaves the points untouched.
                    populatePointsCache();
                    return _pointToPointTimeCache;
                }
            }
            set
            {
                lock (this)
                {
                    _pointToPointTimeCache = value;
                }
            }
        }

        LatLon[] _pointsCache;
        uint[] _pointToPointTimeCache;

        /// <summary>
        /// Walks the chain from m_Start and builds, in one pass, the point list and a matching time
        /// per point, then sets each link's ToAppearance.LocationIndex to the index of the last
        /// point listed at that link's end. It does nothing while the point cache exists, so
        /// ClearPointsCache is what forces a rebuild.
        /// </summary>
        internal void populatePointsCache()
        {
            if (_pointsCache == null)
            {
                List<LatLon> points = new List<LatLon>();
                List<uint> point_times = new List<uint>();
                LatLon lastPoint = LatLon.Empty;
                uint lastTime = 0;

                for (DirectionLink link = m_Start; link != null; link = link.Next)
                {
                    uint thisTime = link.Time;
                    // Spreads the link's time span evenly over its points. With lastTime 100,
                    // link.Time 160 and three points, deltaTime is 20 and the points get 120, 140
                    // and 160.
                    double deltaTime = (double)(thisTime - lastTime) / link.Points.Length;

                    uint i = 1;
                    foreach (LatLon p in link.points)
                    {
                        // Consecutive duplicate points, compared without height, are dropped so a
                        // link starting where the previous one ended does not repeat the shared
                        // point; i still advances, so the remaining points keep their interpolated
                        // times.
                        if (!lastPoint.EqualsNoZ(p))
                        {
                            points.Add(p);
                            lastPoint = p;
                            point_times.Add((uint)(deltaTime * i) + lastTime);
                        }
                        i++;
                    }
                    // A link that added no new points gets the same index as the link before it.
                    link.ToAppearance.LocationIndex = points.Count - 1;
                    lastTime = thisTime;
                }

                _pointsCache = points.ToArray();
                _pointToPointTimeCache = point_times.ToArray();
            }
        }

        internal ulong[] LinkIds
        {
            get;
            set;
        }

        internal string[] FunctionalClasses
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a copy of the cached points, built on first access, so changes made by callers
        /// reach neither the cache nor the simplification.
        /// </summary>
        public LatLon[] Points
        {
            get
            {
                lock (this)
                {
                    if (points_cache == null)
                    {
                        return null;
                    }
                    var ret = new LatLon[points_cache.Length];
                    points_cache.CopyTo(ret, 0);
                    return ret;
                }
            }
        }

        /// <summary>
        /// Returns a copy of the per-point times, which line up index for index with Points.
        /// </summary>
        internal uint[] PointToPointTime
        {
            get
            {
                lock (this)
                {
                    if (point_to_point_time_cache == null)
                    {
                        return null;
                    }
                    var ret = new uint[point_to_point_time_cache.Length];
                    point_to_point_time_cache.CopyTo(ret, 0);
                    return ret;
                }
            }
        }

        /// <summary>
        /// Squared chord length above which simplification splits a span at its middle index
        /// instead of measuring deviation.
        /// </summary>
        const double MAX_REDUCTION_DIST_SQR = 400000000;
                
        //used in the simplification routines
        const double simplificationFactor = 1.0;

        /// <summary>
        /// Level count, matching levelDist's length; getLevel stops at NUM_LEVELS - 1.
        /// </summary>
        const int NUM_LEVELS = 64;

        /// <summary>
        /// Ascending thresholds indexed by level, compared with the map's metres per pixel in
        /// getLevel and with a span's deviation from its chord in markSimplificationLevels.
        /// </summary>
        private static double[] levelDist = new double[] {
				0.25,
				0.30,
				0.37,
				0.44,
				0.54,
				0.65,
				0.78,
				0.95,
				1.15,
				1.39,
				1.68,
				2.04,
				2.46,
				2.98,
				3.61,
				4.36,
				5.28,
				6.39,
				7.73,
				9.35,
				11.31,
				13.69,
				16.57,
				20.04,
				24.25,
				29.35,
				35.51,
				42.97,
				51.99,
				62.91,
				76.12,
				92.11,
				111.45,
				134.85,
				163.17,
				197.44,
				238.9,
				289.07,
				349.77,
				423.22,
				512.1,
				619.64,
				749.77,
				907.22,
				1097.73,
				1328.26,
				1607.19,
				1944.7,
				2353.09,
				2847.23,
				3445.15,
				4168.64,
				5044.05,
				6103.3,
				7384.99,
				8935.84,
				10812.37,
				13082.96,
				15830.39,
				19154.77,
				23177.27,
				28044.49,
				33933.84,
				41059.94
			}; 

        /// <summary>
        /// reductionMarkers[i] is the highest level at which pointsArray[i] is drawn; null means
        /// the markers have not been built for the current points.
        /// </summary>
        int[] reductionMarkers;
        LatLon[] pointsArray;

        /// <summary>
        /// Recursive chord simplification over interior indexes from through to - 1, anchored by
        /// pointsArray[from - 1] and pointsArray[to]. Each call marks one point and recurses on
        /// both sides of it, so every interior index ends up marked.
        /// </summary>
        void markSimplificationLevels(int from, int to)
        {
            if (to - from <= 0)
            {
                return;
            }

            int index = -1;
            // A split point can never rank above the weaker of its two anchors.
            int maxLevel = System.Math.Min(reductionMarkers[from - 1], reductionMarkers[to]);
            LatLon start = pointsArray[from - 1], end = pointsArray[to];
            
            double dist = MathUtil.DistSqr(start, end);
			int newMaxLevel;
			// Long chords are split at the middle index, which takes the anchors' level unchanged
			// without any deviation check.
			if (dist > MAX_REDUCTION_DIST_SQR) {
				index = (from + to) / 2;
				newMaxLevel = maxLevel;
			} else {
	            // find the point that's the furthest from the line connecting the points
	            double maxLineDist = -1;
	            // Samples at most 50 positions. For from 1 and to 5, count is 4 and increment is
	            // (5 - 0.9999 - 1) / 4 = 0.775, giving i = 1, 1.775, 2.55, 3.325, 4.1 and j = 1,
	            // 1, 2, 3, 4; the break at j >= to - 1 stops after index 4, the range's last
	            // interior point.
	            int count = Math.Min(50, to - from);
	            double increment = ((to - 0.9999) - from) / count;
	
	            for (double i = from; i < to; i += increment)
	            {
	                int j = (int)i;
	                LatLon pt = pointsArray[j];
	                double lineDist = MathUtil.DistToLineSqr(pt, start, end);
	
	                if (maxLineDist < lineDist)
	                {
	                    maxLineDist = lineDist;
	                    index = j;
	                }
	                if (j >= to - 1)
	                {
	                    break;
	                }
	            }
	
	            // Squared distances were compared while searching; the root is what gets compared
	            // with levelDist.
	            maxLineDist = Math.Sqrt(maxLineDist);
	
	            // measure how accurate this results in
	            newMaxLevel = maxLevel;
	
				// Find minimum level
	            for (; newMaxLevel >= 0; --newMaxLevel)
	            {
	                if (maxLineDist / simplificationFactor > levelDist[newMaxLevel])
	                    break;
	            }	
			}
            
			// set the point with a simplifactionmarker
            reductionMarkers[index] = newMaxLevel;
            // keep going until all points are marked with a simple level
            markSimplificationLevels(from, index);
            // index + 1 skips the point just marked, which becomes the left anchor of the right
            // half.
            markSimplificationLevels(index + 1, to);
        }

        /// <summary>
        /// Allocates one marker per point; an empty point array leaves an empty marker array and
        /// Render then draws nothing.
        /// </summary>
        void initSimplificationLevels()
        {
            //array size needs to be cached for speed
            int length = pointsArray.Length;
            reductionMarkers = new int[length];
            if (length == 0)
            {
                return;
            }

            // the ends are required
            reductionMarkers[0] = levelDist.Length - 1;
            // Both ends get the top level so they show at every zoom and anchor the first split.
            // With a single point both assignments hit index 0 and markSimplificationLevels(1, 0)
            // returns at once.
            reductionMarkers[length - 1] = levelDist.Length - 1;

            // all elements should start as unused
            for (int i = 1; i < length - 1; i++)
            {
                // -1 marks points not yet reached by the recursion.
                reductionMarkers[i] = -1;
            }

            // init the internal points
            markSimplificationLevels(1, length - 1);
        }

        /// <summary>
        /// Returns the first c at which psm no longer exceeds levelDist[c + 1], capped at
        /// NUM_LEVELS - 1. For psm 0.5 it passes 0.30, 0.37 and 0.44 but not 0.54, so the result is
        /// 3; psm at or below 0.30 gives 0, and psm above the last threshold gives 63.
        /// </summary>
        static int getLevel(double psm)
        {
            int c = 0;
            for (; c < NUM_LEVELS - 1 && psm > levelDist[c + 1]; ++c) { }
            return c;
        }

        /// <summary>
        /// Takes the current points, rebuilding them from the chain if needed, and marks levels
        /// once; the null check keeps later frames cheap until points_cache is reassigned.
        /// </summary>
        internal void buildReductionArray()
        {
            lock (this)
            {
                if (reductionMarkers != null) return;
                pointsArray = points_cache;
                initSimplificationLevels();
            }
        }

        /// <summary>
        /// Bit flags combined by getOutCode; 0 means inside the rectangle.
        /// </summary>
        const int OUT_LEFT = 1;
        const int OUT_RIGHT = 2;
        const int OUT_TOP = 4;
        const int OUT_BOTTOM = 8;

        /// <summary>
        /// Classifies a point against the drawable rectangle's raw coordinates: y at or past y2
        /// sets OUT_BOTTOM and y under y1 sets OUT_TOP. When x1 &lt;= x2, an x at or beyond either
        /// edge is placed on a wrapping unsigned scale, with the half range just after the midpoint
        /// counted as right and the rest as left. For x1 100 and x2 200 the midpoint is 150, so x
        /// 300 is right and x 50 is left.
        /// </summary>
        private int getOutCode(LatLon p, Rectangle rect)
        {
            int code = 0;

            if (p._y >= rect.y2)
            {
                code |= OUT_BOTTOM;
            }
            else if (p._y < rect.y1)
            {
                code |= OUT_TOP;
            }

            if (rect.x1 > rect.x2)
            { //Normal case
                if (p._x <= rect.x2 && p._x >= rect.x1)
                {
                    uint midPoint = unchecked(rect.x1 / 2 + rect.x2 / 2);
                    if (p._x < midPoint)
                    {
                        code |= OUT_RIGHT;
                    }
                    else
                    {
                        code |= OUT_LEFT;
                    }
                }
            }
            else
            {
                if (p._x <= rect.x1 || p._x >= rect.x2)
                {
                    uint midPoint;
                    // Halving each bound before adding keeps the sum inside the uint range.
                    midPoint = unchecked(rect.x1 / 2 + rect.x2 / 2);
                    // Close to half the uint range, so adding it to or subtracting it from
                    // midPoint reaches the opposite side of the wrapping scale.
                    uint biggish = unchecked((uint)(Int32.MaxValue - 127));
                    if (midPoint < biggish)
                    {
                        uint pp2 = unchecked(midPoint + biggish);
                        if (p._x > midPoint && p._x < pp2)
                        {
                            code |= OUT_RIGHT;
                        }
                        else
                        {
                            code |= OUT_LEFT;
                        }
                    }
                    else
                    {
                        // For a midpoint in the upper half, the half range below it counts as left
                        // and everything else as right.
                        uint pp2 = unchecked(midPoint - biggish);
                        if (p._x >= pp2 && p._x <= midPoint)
                        {
                            code |= OUT_LEFT;
                        }
                        else
                        {
                            code |= OUT_RIGHT;
                        }
                    }
                }
            }
            return code;
        }

        private IntersectionAppearance _startAppearance;
        internal IntersectionAppearance StartAppearance
        {
            get
            {
                return _startAppearance;
            }
            set
            {
                _startAppearance = value;
            }
        }

        private IntersectionAppearance _finalAppearance;
        internal IntersectionAppearance FinalAppearance
        {
            get
            {
                return _finalAppearance;
            }
            set
            {
                _finalAppearance = value;
            }
        }

        /// <summary>
        /// Set internally; once true, the Units setter refuses further changes.
        /// </summary>
        private bool remote;
        public bool Remote
        {
            get { return remote; }
            internal set { remote = value; }
        }

        [Serialize(StartAtVersion="3.7.0.100")]
        private UnitSystem? units;
        public UnitSystem? Units
        {
            internal get { return units; }
            set
            {
                if (Remote)
                {
                    throw new NotSupportedException("When in GeoStream mode cannot set Units once route has been generated.");
                }
                units = value;
            }
        }

        public UnitSystem UnitsEffectiveValue
        {
            // Falls back to the global Settings value when no units were set on this route.
            get { return Units ?? Settings.Units; }
        }

        private MessagesBundle _messagesBundle;
        public MessagesBundle MessagesBundle
        {
            internal get { return _messagesBundle; }
            set { _messagesBundle = value; }
        }

        /// <summary>
        /// Falls back to the global Settings bundle when none was set on this route.
        /// </summary>
        internal MessagesBundle MessagesBundleEffectiveValue { get { return MessagesBundle ?? Settings.MessagesBundle; } }

        /// <summary>
        /// Replaces the bundle with one read from lang.xml under the languages folder for that
        /// culture; an unknown culture name makes GetCultureInfo throw CultureNotFoundException.
        /// </summary>
        internal void SetCulture(string culture)
        {
            var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(culture);
            MessagesBundle = new DirectoryMessagesBundle(Settings.GetLangsPath(), "lang.xml", cultureInfo, false);
        }

        [Serialize(OnlyIf = GeoStreamMode.Navigation)]
        private Network _routingNetwork;
        [Serialize(OnlyIf = GeoStreamMode.Navigation)]
        private IRoutingSession _iRouting;

        internal ConstraintLinks[][] legToLegViolations;
        [Serialize]
        internal ConstraintLinks[] m_Violations;
        internal ConstraintLinks[] m_allViolations;

        [OptionalMember]
        [Serialize(StartAtVersion = "4.26.0.0")]
        internal StopIdxAndDiscardedAccessPathIdxs[] _discardedAPs;

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public ConstraintLinks[] Violations
        {
            get
            {
                return m_Violations;
            }
        }

        internal StopIdxAndDiscardedAccessPathIdxs[] DiscardedAccessPaths
        {
            get
            {
                return _discardedAPs;
            }
        }

        /// <summary>
        /// Held in radians: UpdateTimesAndDistances converts into radians and the readers convert
        /// back to the caller's unit.
        /// </summary>
        List<double> m_legDistances; // Delta distances!
        List<TimeSpan> m_legTimes;

        /// <summary>
        /// Sum of leg distances in radians; GetTotalDistance may overwrite it with a value measured
        /// from the points.
        /// </summary>
        [Serialize]
        double totalDistance = 0;

        [Serialize]
        TimeSpan totalTime = new TimeSpan();
        #endregion

        public void ZoomTo(IMap aMap)
        {
            ZoomTo(aMap, 30);
        }
        
        /// <summary>
        /// Fits the map to the bounding box of every route point after resetting the heading to 0,
        /// so the box is fitted in an unrotated view; buffer goes straight to ZoomToBoundingBox.
        /// </summary>
        public void ZoomTo(IMap aMap, int buffer)
        {
            var bb = new BoundingBox();

            lock (this)
            {
                for (int i = 0; i < points_cache.Length; i++)
                {
                    bb.Add(points_cache[i]);
                }
            }
            aMap.Heading = 0;
            aMap.ZoomToBoundingBox(bb, buffer);
        }

        #region Leg Times And Distances

        /// <summary>
        /// Serialized as an array; the setter replaces the list with a new list built from the
        /// incoming array.
        /// </summary>
        [Serialize(StartAtVersion = "3.8.0.0")]
        private double[] LegDistances
        {
            get
            {
                return m_legDistances.ToArray();
            }
            set
            {
                if (m_legDistances != null)
                {
                    m_legDistances.Clear();
                }
                m_legDistances = new List<double>(value);
            }
        }

        [Serialize(StartAtVersion = "3.8.0.0")]
        private TimeSpan[] LegTimes
        {
            get
            {
                return m_legTimes.ToArray();
            }
            set
            {
                if (m_legTimes != null)
                {
                    m_legTimes.Clear();
                }
                m_legTimes = new List<TimeSpan>(value);
            }
        }

        /// <summary>
        /// Inserts rather than replaces at legIndex, so legIndex must lie between 0 and the current
        /// count or List.Insert throws. The distance is converted from du into radians first, and
        /// both totals grow by the inserted amounts.
        /// </summary>
        internal void UpdateTimesAndDistances(int legIndex, TimeSpan time, double dist, DistanceUnit du)
        {
            if (m_legDistances == null)
            {
                m_legDistances = new List<double>();
            }

            if (m_legTimes == null)
            {
                m_legTimes = new List<TimeSpan>();
            }

            m_legTimes.Insert(legIndex, time);
            double radians = MathUtil.ConvertUnits(dist, du, DistanceUnit.RADIANS);
            m_legDistances.Insert(legIndex, radians);
            totalTime += time;
            totalDistance += radians;
        }

        /// <summary>
        /// Resets both per-leg lists and both totals together, so the sums stay consistent with the
        /// lists.
        /// </summary>
        internal void ClearTimesAndDistances()
        {
            m_legTimes.Clear();
            m_legDistances.Clear();
            totalTime = TimeSpan.Zero;
            totalDistance = 0;
        }

        #region ETA Hints

        [Obsolete("No longer supported. Included for backwards compatibility only.")]
        [Unobfuscated, Internal.Serialize(StartAtVersion="3.8.0.3", StopAtVersion="4.0.0.0")]
        internal Hashtable EtaHints { get; set; }

        #endregion

        #endregion

        #region Public Get methods

        /// <summary>
        /// When directions exist, or nothing has been accumulated, the total is measured again from
        /// the route points and stored; otherwise the accumulated leg sum is used. Either way the
        /// radians value is converted into du.
        /// </summary>
        public double GetTotalDistance(DistanceUnit du)
        {
            if (directs.Count != 0 || totalDistance == 0)
            {
                var meter = new DistanceMeter();
                lock (this)
                {
                    for (int i = 0; i < points_cache.Length; i++)
                    {
                        meter.Add(points_cache[i]);
                    }
                }
                totalDistance = meter.Distance(DistanceUnit.RADIANS);
            }
            return MathUtil.DistToUnits(totalDistance, du);
        }

        /// <summary>
        /// Without directions the accumulated total is returned. With directions each arrival adds
        /// one leg: its link's Time read as tens of milliseconds, so a Time of 1500 adds 15
        /// seconds, or the stored leg time for that arrival's position when no link is attached.
        /// </summary>
        public TimeSpan GetTotalTime()
        {
            if (directs.Count == 0)
                return this.totalTime;
            var totalTime = new TimeSpan(0);
            int legIndex = 0;
            foreach (Direction d in this)
            {
                if (d.IsArrival)
                {
                    if (d.Dir != null && d.Dir.LastLink != null)
                    {
                        #region Net Time
                        totalTime += TimeSpan.FromMilliseconds(d.Dir.LastLink.Time * 10.0);
                        #endregion
                    }
                    else
                    {
                        #region Directions Time
                        totalTime += m_legTimes[legIndex];
                        #endregion
                    }
                    ++legIndex;
                }
            }

            return totalTime;
        }

        /// <summary>
        /// Without directions the stored leg distances are converted to units. With directions each
        /// arrival yields one entry, measured along the point cache from the previous arrival's
        /// point index to its own while arrival indexes keep moving forward; from the first arrival
        /// that cannot be measured that way, it and all later entries use stored leg distances.
        /// </summary>
        public double[] GetStopToStopDistances(DistanceUnit units)
        {
            List<double> ret = new List<double>();
            if (directs.Count == 0)
            {
                for (int i = 0; i < m_legDistances.Count; ++i)
                {
                    ret.Add(MathUtil.DistToUnits(m_legDistances[i], units));
                }
            }
            else
            {
                int previousIndex = 0, legIndex = 0;
                bool inArrivalRun = true;

                populatePointsCache();

                foreach (Direction d in this)
                {
                    if (d.IsArrival)
                    {
                        // If still in initial run of arrival movements we can create this info from the Net
                        // Otherwise any leg that passes through another leg can only be estimated using stock distances
                        if (inArrivalRun && d.Dir != null && d.Dir.LastLink != null && d.Dir.LastLink.ToAppearance != null
                            && d.Dir.LastLink.ToAppearance.LocationIndex > previousIndex)
                        {
                            int thisIndex = d.Dir.LastLink.ToAppearance.LocationIndex;
                            // The slice includes both ends, so consecutive legs share their
                            // boundary point and the pieces add up to the whole path;
                            // previousIndex 0 and thisIndex 4 copy five points.
                            LatLon[] pathPoints = new LatLon[thisIndex - previousIndex + 1];
                            Array.Copy(points_cache, previousIndex, pathPoints, 0, thisIndex - previousIndex + 1);
                            DistanceMeter dist = new DistanceMeter();
                            dist.AddPoints(pathPoints);
                            ret.Add(dist.Distance(units));
                            previousIndex = thisIndex;
                        }
                        else
                        {
                            ret.Add(MathUtil.DistToUnits(m_legDistances[legIndex], units));
                            inArrivalRun = false;
                        }

                        ++legIndex;
                    }
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Same per-arrival rule as GetTotalTime; without directions the stored leg times are
        /// returned as a new array.
        /// </summary>
        public TimeSpan[] GetStopToStopTimes()
        {
            List<TimeSpan> ret = new List<TimeSpan>();
            if (directs.Count == 0)
            {
                ret = m_legTimes;
            }
            else
            {
                int legIndex = 0;
                foreach (Direction d in this)
                {
                    if (d.IsArrival)
                    {
                        if (d.Dir != null && d.Dir.LastLink != null)
                        {
                            #region Net Time
                            ret.Add(TimeSpan.FromMilliseconds(d.Dir.LastLink.Time * 10.0));
                            #endregion
                        }
                        else
                        {
                            #region Directions Time
                            ret.Add(m_legTimes[legIndex]);
                            #endregion
                        }

                        ++legIndex;
                    }
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Every call clears SourceLink on links whose LinkId is 0; waypoint links are left out of
        /// the result but stay in the chain.
        /// </summary>
        public DirectionLink[] GetDirectionLinks()
        {
            List<DirectionLink> ret = new List<DirectionLink>();
            for (DirectionLink link = m_Start; link != null; link = link.Next)
            {
                //remove sources from url queries.
                if (link.LinkId == 0)
                {
                    link.SourceLink = null;
                }
                if (!(link is WayPointLink))
                {
                    ret.Add(link);
                }
            }

            return ret.ToArray();
        }
        #endregion

        #region Internal machinery

        DirectionLink _m_Start;
        /// <summary>
        /// Setting the start resets the per-leg lists to one leg holding the new start, and takes
        /// the routing network and routing session from that link.
        /// </summary>
        internal DirectionLink m_Start
        {
            get
            {
                return _m_Start;
            }
            set
            {
                _m_Start = value;
                serializedDirectionLinks.Clear();
                if (value != null)
                {
                    serializedDirectionLinks.Add(new List<DirectionLink> { value });
                }
                else
                {
                    serializedDirectionLinks.Add(new List<DirectionLink>());
                }
                _routingNetwork = value.RoutingNetwork;
                _iRouting = value.SourceLink.Other.routing;
            }
        }

        internal Network RoutingNetwork { get { return _routingNetwork; } }

        /// <summary>
        /// One list per leg of the links touched while building, flattened for serialization.
        /// </summary>
        List<List<DirectionLink>> serializedDirectionLinks;
        [OptionalMember, Serialize(OnlyIf = GeoStreamMode.Navigation)]
        internal DirectionLink[] SerializedDirectionLinks
        {
            get
            {
                List<DirectionLink> ret = new List<DirectionLink>();
                foreach (List<DirectionLink> dirList in serializedDirectionLinks)
                {
                    ret.AddRange(dirList);
                }
                return ret.ToArray();
            }
            // Rebuilds Prev and Next pointers in array order and makes the first element the
            // start; the per-leg grouping collapses into one list.
            set
            {
                DirectionLink last = null;
                for (int i = 0; i < value.Length; i++)
                {
                    if (last != null)
                    {
                        last.Next = value[i];
                        value[i].Prev = last;
                    }
                    last = value[i];
                }
                m_Start = value[0];


                serializedDirectionLinks = new List<List<DirectionLink>> {new List<DirectionLink>(value)};
            }
        }

        /// <summary>
        /// One set per optimisation run, keeping that run's intersection descriptions reachable.
        /// </summary>
        List<Set<IntersectionDescription>> strongRefInterDescs;

        /// <summary>
        /// Drops the latest leg's list; with no legs, List.RemoveAt(-1) throws.
        /// </summary>
        internal void ClearLastLegDirLinks()
        {
            serializedDirectionLinks.RemoveAt(serializedDirectionLinks.Count - 1);
        }
        internal void AddLegForDirLinks()
        {
            // Starts a new leg only when the current one already holds links, so repeated calls do
            // not stack empty legs.
            if (serializedDirectionLinks.Count == 0 || serializedDirectionLinks[serializedDirectionLinks.Count - 1].Count != 0)
            {
                serializedDirectionLinks.Add(new List<DirectionLink>());
            }
        }

        /// <summary>
        /// Creates a description chained after last and keeps it in the latest run's set, creating
        /// the first set if there is none.
        /// </summary>
        internal IntersectionDescription CreateIntersectionDescriptionForDirections(IntersectionDescription last, IntersectionAppearance underlying)
        {
            var newInter = new IntersectionDescription(last, underlying);
            if (strongRefInterDescs.Count == 0)
            {
                strongRefInterDescs.Add(new Set<IntersectionDescription>());
            }
            strongRefInterDescs[strongRefInterDescs.Count - 1].Add(newInter);
            return newInter;
        }

        internal void RemoveReferencesToIntersectionDescriptionsForLastKnownRun()
        {
            if (strongRefInterDescs.Count > 0)
            {
                strongRefInterDescs.RemoveAt(strongRefInterDescs.Count - 1);
            }
        }

        [OptionalMember, Serialize(OnlyIf = GeoStreamMode.Navigation)]
        internal IntersectionDescription[] SerializedIntersectionDescription
        {
            // Walks the description chain from the first movement's intersection, so it needs at
            // least one Movement in the list.
            get
            {
                var ret = new List<IntersectionDescription>();
                for (IntersectionDescription inter = GetFirstMovement().Dir.inter; inter != null; inter = inter.next)
                {
                    ret.Add(inter);
                }
                return ret.ToArray();
            }
            // Re-links the array in order and replaces all runs' sets with one set holding these
            // descriptions.
            set
            {
                //Rebuild Collection
                IntersectionDescription last = null;
                for (int i = 0; i < value.Length; i++)
                {
                    if (last != null)
                    {
                        last.m_next = value[i];
                        value[i].m_last = last;
                    }
                    last = value[i];
                }
                strongRefInterDescs = new List<Set<IntersectionDescription>> { new Set<IntersectionDescription>(value) };
            }
        }

        internal Movement GetFirstMovement()
        {
            for (int i = 0; i < directs.Count; i++)
            {
                Movement d = directs[i] as Movement;
                if (d != null)
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when the last entry is an ArrivalMovement; an empty list counts as incomplete.
        /// </summary>
        internal bool IsComplete
        {
            get
            {
                if (directs.Count <= 0)
                    return false;
                return directs[directs.Count - 1] is ArrivalMovement;
            }
        }

        DirectionLink _m_current;
        /// <summary>
        /// Besides moving the cursor, records the new link and its successor in the latest leg's
        /// list, checking the last and second-last entries so a link already added as a successor
        /// is not listed twice. After link A with successor B the list ends A, B; setting the
        /// cursor to B finds B last and adds only B's successor.
        /// </summary>
        internal DirectionLink m_Current
        {
            get
            {
                return _m_current;
            }
            set
            {
                _m_current = value;
                if (value != null)
                {
                    List<DirectionLink> dirList = serializedDirectionLinks[serializedDirectionLinks.Count - 1];
                    DirectionLink listLastEntry = dirList.Count > 0 ? dirList[dirList.Count - 1] : null;
                    DirectionLink listSecondLastEntry = dirList.Count > 1 ? dirList[dirList.Count - 2] : null;
                    if (!ReferenceEquals(listLastEntry, value) && !ReferenceEquals(listSecondLastEntry, value))
                    {
                        dirList.Add(value);
                    }
                    DirectionLink valueNext = value.Next;
                    if (valueNext != null && !ReferenceEquals(listLastEntry, valueNext))
                    {
                        dirList.Add(valueNext);
                    }
                }
            }
        }

        /// <summary>
        /// Counts appended links and waypoints; Optimise uses it to pace progress reports.
        /// </summary>
        int wp_count = 0;

        /// <summary>
        /// Appends a waypoint marker link after the cursor and moves the cursor to it; on an empty
        /// chain it also becomes the start.
        /// </summary>
        internal void AddWaypoint(RouteStop at, AddressEx addr, IntersectionAppearance interApp, IntersectionAppearance interAppNext)
        {
            ++wp_count;
            var link = new WayPointLink(at, interApp, interAppNext, addr);
            if (m_Current != null)
            {
                m_Current.Next = link;
                link.Prev = m_Current;
                m_Current = link;
            }
            else
            {
                m_Start = m_Current = link;
            }
        }

        /// <summary>
        /// On an empty chain a new DirectionLink becomes both start and cursor; otherwise the
        /// current link creates and returns the next one.
        /// </summary>
        internal void AddLink(LatLon[] points, AddressEx addr, IntersectionAppearance interApp, IntersectionAppearance interApp1, Intersection.Link link)
        {
            ++wp_count;
            if (m_Current == null)
            {
                m_Current = new DirectionLink(points, addr, interApp, interApp1, link);
                m_Start = m_Current;
            }
            else
            {
                m_Current = m_Current.AddLink(points, addr, interApp, interApp1, link);
            }
        }

        /// <summary>
        /// Attaches a prepared link; wp_count grows only when the chain was already non-empty.
        /// </summary>
        internal void AddLink(DirectionLink link)
        {
            if (m_Current == null)
            {
                m_Start = m_Current = link;
            }
            else
            {
                ++wp_count;
                m_Current = m_Current.AddLink(link);
            }
        }

        internal DirectionBuilder Generator { get; private set; }
        internal bool Optimised { get; set; }

        /// <summary>
        /// Replaces the directions list with a new empty one for the builder to fill, starting from
        /// m_Start with a full completion request.
        /// </summary>
        internal DirectionBuilder BeginGenerator(IRoutingSession routing, TimeSpan startTimeOffset)
        {
            directs = new ArrayList();
            Generator = new DirectionBuilder(routing, m_Start, directs, this, startTimeOffset, DirectionsCompletionRequest.Full);

            return Generator;
        }

        /// <summary>
        /// Matches the intersection's LocationWithOverlay against the expected next stop and, on a
        /// match, moves the expectation to the following stop; with no stop list every intersection
        /// is accepted.
        /// </summary>
        internal bool CheckIsNextStop(Intersection stop)
        {
            if (_stops == null)
            {
                return true;
            }
            if (stop.LocationWithOverlay == _stops[_nextStopIndex].Stop.Location)
            {
                ++_nextStopIndex;
                return true;
            }
            return false;
        }

        internal bool Optimise(IRoutingSession routing, TimeSpan startTimeOffset, RouteProgress rp, DirectionLink startLink, string progressString,
                               bool bMustSucceed, IAsyncDirectionsHandler handler, int startLegIndex, RouteStopMarshaler[] stops)
        {
            return Optimise(routing, startTimeOffset, rp, startLink, progressString, bMustSucceed, handler, startLegIndex,
                            stops, DirectionsCompletionRequest.Full, new CancellationToken());
        }

        /// <summary>
        /// Runs the builder one step at a time from startLink or the chain start, reporting
        /// progress, checking cancellation and notifying handler whenever the list grows. Returns
        /// true when bMustSucceed is set or the illegal-U-turn pass succeeds; driving-event
        /// references are cleared however it exits.
        /// </summary>
        internal bool Optimise(IRoutingSession routing, TimeSpan startTimeOffset, RouteProgress rp, DirectionLink startLink, string progressString,
                               bool bMustSucceed, IAsyncDirectionsHandler handler, int startLegIndex, RouteStopMarshaler[] stops, 
                               DirectionsCompletionRequest dcr, CancellationToken cancelToken)
        {
            cancelToken = cancelToken ?? new CancellationToken();
            // Opens a fresh set for this run's intersection descriptions.
            strongRefInterDescs.Add(new Set<IntersectionDescription>());
            _stops = stops;
            // The stop at startLegIndex is where this run starts, so the first stop to match is
            // the one after it.
            _nextStopIndex = startLegIndex + 1;
            AsyncDirectionsEventArgs e = null;
            if (handler != null)
            {
                // UncommittedIndex records where this run's new entries begin in the list.
                e = new AsyncDirectionsEventArgs {Directions = this, UncommittedIndex = directs.Count};
                ClearPointsCache();
            }
            ClearPointsCache();
            // Rebuilds the point and time caches from the current chain before building, which
            // also sets each link's LocationIndex.
            populatePointsCache();

            Generator = new DirectionBuilder(routing, startLink ?? m_Start, directs, this, startTimeOffset, dcr);
            try
            {

                int interval = wp_count / 10;
                // The progress interval divides by wp_count. If there are no waypoints, one is
                // assumed. For example, 25 waypoints give progress every 2 steps, and 4 waypoints
                // give progress every 2 steps (10 / 4).
                if (wp_count < 10)
                    interval = 10 / Math.Max(wp_count, 1);
                int i = 0;

                Generator.MustSucceed = bMustSucceed;
                int currentCount = directs.Count;
                while (Generator.TryAdvance())
                {
                    ++i;
                    if (rp != null && i % interval == 0)
                    {
                        // Maps the step count onto routing's share of overall progress: offset
                        // plus weight times the fraction of wp_count done. With offset 0.2, weight
                        // 0.5 and 10 of 40 steps, the reported value is 0.325.
                        rp((routing.ProgressOffset + routing.SegmentWeight * ((double)i / wp_count)), progressString);
                    }
                    // Checked after every step, so cancellation takes effect within one step and
                    // leaves the entries already added in place.
                    if (cancelToken.IsCancellationRequested)
                    {
                        throw new RouteCanceledException();
                    }

                    // The handler fires only on steps that added entries; setting IsAborted on the
                    // event args stops the run by exception.
                    if (handler != null && currentCount != directs.Count)
                    {
                        handler.OnDirectionsAppended(e);
                        if (e.IsAborted)
                        {
                            throw new DirectionsCalculationAbortedException();
                        }
                        currentCount = directs.Count;
                    }

                }
                bool done = Generator.TryRememberIllegalUturns();

                Optimised = true;
                return bMustSucceed || done;
            }
            finally
            {
                ClearStrongRefEvents();
            }
        }

        /// <summary>
        /// Splices the other route's link objects onto this chain, so both instances then share
        /// those links; its violations, discarded access paths and directions are appended after
        /// this route's.
        /// </summary>
        internal void Append(TimeSpan timeOnSite, Directions directions)
        {
            for (DirectionLink link = directions.m_Start; link != null; link = link.Next)
            {
                ++wp_count;
                if (m_Current != null)
                {
                    m_Current.Next = link;
                    link.Prev = m_Current;
                    m_Current = link;
                }
                else
                {
                    m_Start = m_Current = link;
                }
            }

            if (m_Violations == null)
            {
                m_Violations = directions.m_Violations;
            }
            else if (directions.m_Violations != null)
            {
                var newViolationsList = new List<ConstraintLinks>(m_Violations);
                newViolationsList.AddRange(directions.m_Violations);
                m_Violations = newViolationsList.ToArray();
            }

            if (_discardedAPs == null)
            {
                _discardedAPs = directions._discardedAPs;
            }
            else if (directions._discardedAPs != null)
            {
                var newList = new List<StopIdxAndDiscardedAccessPathIdxs>(_discardedAPs);
                newList.AddRange(directions._discardedAPs);
                _discardedAPs = newList.ToArray();
            }

            if (directions.directs != null && directions.directs.Count > 0)
            {
                // When joining onto existing directions, the departure that starts the appended
                // part takes timeOnSite, in seconds, as its time.
                if (directs.Count > 0 && directions.directs[0] is Movement && ((Movement) directions.directs[0]).Dir is DepartureMovementEvent)
                {
                    var departureMovementEvent = (DepartureMovementEvent) ((Movement) directions.directs[0]).Dir;
                    departureMovementEvent.Time = timeOnSite.TotalSeconds;
                }

                foreach (Direction d in directions.directs)
                {
                    // Each moved direction's event points back to this route through a weak
                    // reference.
                    d.Dir.weakDirsRef = new WeakReference(this);
                    directs.Add(d);
                }
            }

            lock (this)
            {
                // Dropping the point cache also drops the simplification markers, so the next read
                // and the next Render cover the combined route.
                points_cache = null;
            }
            totalDistance += directions.totalDistance;
            totalTime = totalTime.Add(directions.totalTime);
            // The combined route counts as optimised only if both parts were.
            Optimised = Optimised && directions.Optimised;

            // The old builder was bound to the list before the append, so it is dropped.
            Generator = null;
        }

        /// <summary>
        /// Keeps only violations with a zero time penalty.
        /// </summary>
        internal void RemoveTimePenaltyViolations()
        {
            var constraints = new List<ConstraintLinks>();
            foreach (ConstraintLinks constraint in m_Violations)
            {
                if (constraint.TimePenalty == TimeSpan.Zero)
                {
                    constraints.Add(constraint);
                }
            }

            m_Violations = constraints.ToArray();
        }

        #endregion

        #region IList implementation
        /// <summary>
        /// Entries come from the builder and from Append; every IList member that would change the
        /// list throws NotSupportedException.
        /// </summary>
        public bool IsReadOnly { get { return true; } }

        [Serialize]
        internal ArrayList directs = new ArrayList();

        public object this[int index]
        {
            get
            {
                return directs[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Attaches a tag to the first movement at or beyond the given point index, storing as its
        /// distance the path length in radians from that point to the movement's intersection
        /// point, both included. Returns the movement's index in the list.
        /// </summary>
        public int AddTag(int tagPointIndex, object tagObject)
        {
            if (tagPointIndex < 0 || tagPointIndex > points_cache.Length)
            {
                throw new ArgumentOutOfRangeException("tagPointIndex for Directions.Add method");
            }
            int directIndex = FindMovementAheadOfPoint(tagPointIndex);
            //build up a cumulative sum -> distance to direction point
            var meter = new DistanceMeter();
            int endPoint = ((Movement)directs[directIndex]).Dir.inter.LocationIndex;
            //we need to add the point beyond for tangential cases (point on the 'corner' used for direction) 
            for (int i = tagPointIndex; i <= endPoint; i++)
            {
                meter.Add(points_cache[i]);
            }
            var tag = new MovementTag(tagObject, meter.Distance(DistanceUnit.RADIANS));
            ((Movement)directs[directIndex]).AddTag(tag);
            return directIndex;
        }

        /// <summary>
        /// Returns the index of the first Movement whose intersection point index is at or past
        /// pointIndex, and throws when there is none.
        /// </summary>
        int FindMovementAheadOfPoint(int pointIndex)
        {
            int retVal = -1;
            for (int i = 0; i < directs.Count && retVal < 0; i++)
            {
                if (directs[i] is Movement && ((Movement)directs[i]).Dir.inter.LocationIndex >= pointIndex)
                {
                    retVal = i;
                }
            }
            if (retVal < 0)
            {
                throw new ArgumentOutOfRangeException("No Movement found after tag point");
            }
            return retVal;
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)
        {
            return directs.Contains(value);
        }

        public void Clear()
        {
            if (_iRouting != null)
            {
                _iRouting = null;
            }
            throw new NotSupportedException();
        }

        public int IndexOf(object value)
        {
            return directs.IndexOf(value);
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize { get { return true; } }

        public int IndexOf(Direction value)
        {
            return directs.IndexOf(value);
        }

        public void Insert(int index, Direction value)
        {
            throw new NotSupportedException();
        }

        Direction IList<Direction>.this[int index]
        {
            get
            {
                return (Direction)directs[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void Add(Direction item)
        {
            throw new NotSupportedException();
        }

        public bool Contains(Direction value)
        {
            return directs.Contains(value);
        }

        public void CopyTo(Direction[] array, int arrayIndex)
        {
            directs.CopyTo(array, arrayIndex);
        }

        public bool Remove(Direction value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enumerates the entries cast to Direction.
        /// </summary>
        public IEnumerator<Direction> GetEnumerator()
        {
            return ((IEnumerable<Direction>)ArrayUtils.Cast<Direction>((IList) directs)).GetEnumerator();
        }

        // ICollection
        public bool IsSynchronized
        {
            get { return directs.IsSynchronized; }
        }

        public int Count
        {
            get { return directs.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            directs.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return directs.SyncRoot; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return directs.GetEnumerator();
        }

        // Serialising to streams
        public void Serialize(System.IO.Stream outputStream)
        {
            // Writes the members marked for serialization through StreamSerializer; Deserialize
            // reads them back into a new instance.
            StreamSerializer.SerializeToStream(outputStream, this);
        }

        public static Directions Deserialize(System.IO.Stream inputStream)
        {
            return StreamSerializer.DeserializeFromStream<Directions>(inputStream);
        }
        #endregion

        /// <summary>
        /// Resets both caches; the next access rebuilds them from the link chain and Render
        /// simplifies again.
        /// </summary>
        internal void ClearPointsCache()
        {
            points_cache = null;
            point_to_point_time_cache = null;
        }

        #region Strong references to directions events

        // Strongly hold references to events, so that the weak event hashes within the events can
        // be resolved and used after the event has been serialised and deserialised again.

        private List<DrivingEvent> _strongRefDrivingEvents = new List<DrivingEvent>();

        /// <summary>
        /// Called when every Optimise run ends, whether it returns or throws.
        /// </summary>
        internal void ClearStrongRefEvents()
        {
            _strongRefDrivingEvents.Clear();
        }

        internal void AddEventStrongRef(DrivingEvent drivingEvent)
        {
            _strongRefDrivingEvents.Add(drivingEvent);
        }

        /// <summary>
        /// Stops expected during the current Optimise run, and the index of the one CheckIsNextStop
        /// compares next.
        /// </summary>
        private RouteStopMarshaler[] _stops = null;
        private int _nextStopIndex = 0;
        #endregion


        /// <summary>
        /// Per stop, the access paths dropped on approach and on departure, each with its reason.
        /// </summary>
        [JSONSerializable]
        internal class StopIdxAndDiscardedAccessPathIdxs
        {
            [Serialize] public int StopIdx;
            [Serialize] public AccessPathFailure[] DiscardedApproachIdxAndReasons;
            [Serialize] public AccessPathFailure[] DiscardedDepartureIdxAndReasons;
        }
        
        /// <summary>
        /// One dropped path: its index, error code and message.
        /// </summary>
        [JSONSerializable]
        internal struct AccessPathFailure
        {
            [Serialize] public int PathIdx;
            [Serialize] public GBError Reason;
            [Serialize] public string Message;
        }
    }
}
