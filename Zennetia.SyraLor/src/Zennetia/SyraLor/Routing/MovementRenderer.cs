using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using NativeInterop;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// Renders movements onto the map.
    /// </summary>
    public class MovementRenderer : IDisposable, IMapRenderer
    {
        private Movement _movement;

        private static readonly Color _defaultFillColor   = Color.FromArgb(182, 255, 0);
        private static readonly Color _defaultShadeColor  = Color.FromArgb(91,  127, 0);
        private static readonly Color _defaultOutlineColor = Color.Black;
        private SolidBrush _fill;
        private SolidBrush _shade;
        private Pen _outline;
        const float _defaultOutlineWidth = 2f;
        const double _defaultInboundLength = 80;
        const double _defaultOutboundLength = 60;
        const double _defaultWidth = 5;
        const double _defaultHeight = 0;

        /// <summary>
        /// Creates a <see cref="MovementRenderer"/> with no <see cref="Movement"/>.
        /// </summary>
        public MovementRenderer() : this(null)
        {
        }

        /// <summary>
        /// Creates a <see cref="MovementRenderer"/> for the specified <see cref="Movement"/>.
        /// </summary>
        public MovementRenderer(Movement mvmt)
        {
            _movement = mvmt;
            _fill   = new SolidBrush(_defaultFillColor);
            _shade  = new SolidBrush(_defaultShadeColor);
            setOutline(_defaultOutlineColor, _defaultOutlineWidth);

            InboundLength = _defaultInboundLength;
            OutboundLength = _defaultOutboundLength;
            Width = _defaultWidth;
            Height = _defaultHeight;
            Visible = true;
        }

        private void setOutline(Color outlineColor, float width)
        {
            _outline = new Pen(outlineColor, width);
            _outline.LineJoin = LineJoin.Round;
            _outline.SetLineCap(LineCap.Round, LineCap.Round, DashCap.Round);
        }

        /// <summary>
        /// Gets or sets the <see cref="Movement"/> to use.
        /// </summary>
        public Movement Movement
        {
            get { return _movement; }
            set { _movement = value; }
        }
        /// <summary>
        /// Gets or sets the fill colour of the movement marker.
        /// </summary>
        public Color FillColor
        {
            get { return _fill.Color; }
            // Forces full opacity, so any alpha in the given colour is dropped.
            set { _fill.Dispose(); _fill = new SolidBrush(Color.FromArgb(255, value)); }
        }
        /// <summary>
        /// Gets or sets the shade colour of the movement marker.
        /// </summary>
        /// <remarks>
        /// The shade is drawn when <see cref="Height"/> is greater than zero and
        /// the parent <see cref="IMapRenderControl"/> is set to
        /// <see cref="MapPerspective.TwoPointFiveD"/>.
        /// </remarks>
        public Color ShadeColor
        {
            get { return _shade.Color; }
            // Forces full opacity, so any alpha in the given colour is dropped.
            set { _shade.Dispose(); _shade = new SolidBrush(Color.FromArgb(255, value)); }
        }
        /// <summary>
        /// Gets or sets the outline colour of the movement marker.
        /// </summary>
        /// <remarks>
        /// The outline is drawn to provide a contrasting line around the movement marker.
        /// </remarks>
        public Color OutlineColor
        {
            get { return _outline.Color; }
            // Keeps the current pen width while replacing the pen.
            set { float w = _outline.Width; _outline.Dispose(); setOutline(Color.FromArgb(255, value), w); }
        }
        /// <summary>
        /// Gets or sets the width of the outine.
        /// </summary>
        /// <remarks>
        /// The outline is drawn to provide a contrasting line around the movement marker.
        /// Negative values are treated as zero.
        /// </remarks>
        public float OutlineWidth
        {
            // The pen is twice as wide as the visible outline because the fill covers its inner
            // half. For example, an OutlineWidth of 3 gives a 6-pixel pen. The constructor's
            // default pen width of 2 reads back here as 1.
            get { return _outline.Width / 2f; }
            // Keeps the current colour while rebuilding the pen, because a pen's width is set when
            // it is created.
            set { Color t = _outline.Color; _outline.Dispose(); setOutline(t, Math.Max(0f, value) * 2); }
        }

        /// <summary>
        /// Gets or sets the length of the inbound blade of the directional marker for this movement, in metres.
        /// </summary>
        public double InboundLength
        {
            get { return _inboundLength; }
            set { _inboundLength = value; }
        }

        double _inboundLength;
        /// <summary>
        /// Gets or sets the length of the outbound blade of the directional marker for this movement, in metres.
        /// </summary>
        public double OutboundLength
        {
            get { return _outboundLength; }
            set { _outboundLength = value; }
        }

        double _outboundLength;
        /// <summary>
        /// Gets or sets the width between the centre line of the movement and the edge of the marker, in metres.
        /// </summary>
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        double _width;
        /// <summary>
        /// Gets or sets the height of the marker above the map, in metres.
        /// </summary>
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        double _height;
        /// <summary>
        /// Gets or sets whether this renderer will draw.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        bool _visible;
        /// <summary>
        /// Gets or sets the Font to use when drawing the nodes name.
        /// </summary>
        [Obsolete]
        public Font NoteFont { get; set; }

        /// <summary>
        /// Gets the required <see cref="RenderMode"/>. 
        /// </summary>
        /// <value>Gets <see cref="RenderMode.Labelling"/>.</value>
        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.Labelling; }
        }
        /// <summary>
        /// Renders the movement on top of one or more routes.
        /// </summary>
        /// <param name="g">The target drawing surface</param>
        /// <param name="rc">The <see cref="RenderContext"/>.</param>
        public void Render(Graphics g, RenderContext rc)
        {
            // Draws only in the labelling pass, matching RequiredRendermodes.
            if (rc.Mode != RenderMode.Labelling)
                return;

            // Departure movements get no marker.
            if (_movement == null || !Visible || (_movement.MovementType & MovementType.Depart) != 0)
                return;

            // The zoom level where this markers start becomes too large to be visually appealing:
            if (rc.Map.Zoom >= .6d)
                return;

            // Make the marker go away as it gets too small.
            // Being obscured by lines is not the problem here
            // because that is the intent of the rendering order
            // as the lines are drawn before the stops.
            // Instead, as the zoom gets smaller, the marker is just
            // drawing out to over a pixel or so.
            double zoomFade;
            // Smaller zoom values give a larger factor. For example, a zoom of 0.3 gives 0.6, and
            // anything from 0.4 up to 0.6 gives 0.5.
            if (rc.Map.Zoom < 0.1d)
                zoomFade = 1d;
            else if (rc.Map.Zoom < .2d)
                zoomFade = 0.75d;
            else if (rc.Map.Zoom < .4d)
                zoomFade = 0.6d;
            else
                zoomFade = .5d;

            MovementOutlineRenderer mmp = new MovementOutlineRenderer(_movement, rc, InboundLength, OutboundLength, Width, Height, zoomFade);

            System.Collections.Generic.List<Point[]> mvmt = mmp.GetPolygons();
            // At least two polygons are needed: the first is the direction marker and the rest are
            // the blades.
            if (mvmt == null || mvmt.Count < 2)
                return;
            // Shading needs both a positive height and the 2.5D perspective; otherwise the marker
            // is drawn flat.
            if (Height > 0.0 && rc.Map.Perspective == MapPerspective.TwoPointFiveD)
            {
                // Winding fill makes overlapping blade polygons fill as one solid shape.
                using (GraphicsPath p = new GraphicsPath(FillMode.Winding))
                {
                    foreach (Point[] pts in mvmt)
                        p.AddPolygon(pts);
                    // The shade is filled at ground level before the same point arrays are raised
                    // in place. The outline and fill drawn below then use the raised points.
                    g.FillPath(_shade, p);
                    // raise the movement.
                    foreach (Point[] pts in mvmt)
                        for (int i = 0; i < pts.Length; i++)
                            pts[i] = mmp.ApplyPerspective(pts[i]);
                }
            }
            using (GraphicsPath gp = new GraphicsPath(FillMode.Winding))
            {
                // Adds the polygons from last down to index 1; the direction polygon at index 0 is
                // drawn separately on top.
                for (int i = mvmt.Count - 1; i != 0; i--)
                    gp.AddPolygon(mvmt[i]);
                // The outline is stroked before the fill, so the fill covers the inner half of the
                // pen and only the outer half stays visible.
                g.DrawPath(_outline, gp);
                g.FillPath(_fill, gp);
            }
            Point[] dir = mvmt[0];
            Point start  = dir[0];
            // Draws the direction outline as an open run of segments, without a closing segment
            // from the last point back to the first.
            for (int i = 1; i < dir.Length; i++)
            {
                Point end  = dir[i];
                g.DrawLine(_outline, start, end);
                start  = end;
            }
            // The direction polygon is filled after its outline, so it sits above the blades and
            // hides the inner half of its own stroke.
            g.FillPolygon(_fill, dir);
        }

        /// <summary>
        /// Releases all resources held by this <see cref="MovementRenderer"/> instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases the unmanaged resources and optionally releases the managed resources
        /// held by this <see cref="MovementRenderer"/> instance.
        /// </summary>
        /// <param name="disposing"><c>true</c> to also release managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Brushes and pens are only released on an explicit Dispose; the finalizer passes
            // false and releases nothing.
            if (disposing)
            {
                _fill.Dispose();
                _outline.Dispose();
                _shade.Dispose();
            }
        }
        /// <summary>
        /// Finalises the <see cref="MovementRenderer"/> instance.
        /// </summary>
        ~MovementRenderer()
        {
            Dispose(false);
        }
    }
}
