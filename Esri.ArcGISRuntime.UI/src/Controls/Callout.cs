/*
 * Draws a speech-bubble border around content shown over a map view and keeps its leader pointed
 * at an anchor screen point. The hosting overlay panel calls ArrangeOverlay on each arrange with
 * the viewport size, the anchor's screen position and its location visibility. UpdateVisibility
 * collapses or shows the control and switches visual states, and UpdateAlignment records the
 * viewport and anchor before calling CheckAlignment. CheckAlignment picks the side the leader sits
 * on, computes shifts that slide the body along that side to stay on screen, and calls
 * RebuildBorder when anything changed. RebuildBorder builds a closed path for PART_Border and sets
 * Margin so the leader tip lands on the anchor; the shifts, current side and last viewport are
 * shared state between these steps.
 */
namespace Esri.ArcGISRuntime.UI.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Esri.ArcGISRuntime.UI;

    /// <summary>
    /// Represents a <see cref="ContentControl"/> control which can be used to diplay callout information.
    /// </summary>
    public class Callout : ContentControl, IViewOverlay
    {
        /// <summary>
        /// Defines the <see cref="Callout.LeaderPosition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LeaderPositionProperty =
            DependencyProperty.Register("LeaderPosition", typeof(CalloutLeaderPosition),
            typeof(Callout), new PropertyMetadata(CalloutLeaderPosition.Undefined, OnLeaderPositionPropertyChanged));

        /// <summary>
        /// Defines the <see cref="Callout.LeaderOffsetX"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LeaderOffsetXProperty =
            DependencyProperty.Register("LeaderOffsetX", typeof(double),
            typeof(Callout), new PropertyMetadata(0.0, OnLeaderPositionPropertyChanged));

        /// <summary>
        /// Defines the <see cref="Callout.LeaderOffsetY"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LeaderOffsetYProperty =
            DependencyProperty.Register("LeaderOffsetY", typeof(double),
            typeof(Callout), new PropertyMetadata(0.0, OnLeaderPositionPropertyChanged));

        /// <summary>
        /// Corner radius in device-independent pixels; RebuildBorder shrinks a corner below this
        /// when the leader base comes closer to it than this distance.
        /// </summary>
        private const double _radius = 2;
        private const double _leaderWidth = 30;
        /// <summary>
        /// How far the leader tip sticks out from the body; it is also half the width of the leader
        /// base (origin ± this value) and the extra room CheckAlignment reserves on the leader
        /// side.
        /// </summary>
        private const double _leaderHeight = 15;

        /// <summary>
        /// Side RebuildBorder draws the leader on; only CheckAlignment changes it, so any border
        /// built before the first check has its leader at the bottom.
        /// </summary>
        private CalloutLeaderPosition _currentPosition = CalloutLeaderPosition.Bottom;
        /// <summary>
        /// Last value passed to UpdateVisibility, starting at the enum's default value, so visual
        /// states change only on a transition.
        /// </summary>
        private LocationVisibility _currentVisiblity;
        /// <summary>
        /// Offsets of the leader centre from the middle of its edge, in pixels; CheckAlignment
        /// writes them and RebuildBorder reads them.
        /// </summary>
        private double _verticalShift;
        private double _horizontalShift;
        /// <summary>
        /// Viewport size and anchor from the last UpdateAlignment; the SizeChanged and property
        /// callbacks call CheckAlignment with no arguments and rely on these, and a zero width or
        /// height keeps CheckAlignment idle.
        /// </summary>
        private double _lastViewWidth;
        private double _lastViewHeight;
        private Point _lastAnchor;

        /// <summary>
        /// Initializes a new instance of the <see cref="Callout"/> class.
        /// </summary>
        public Callout()
        {
            // The overlay panel subtracts a Left/Top-aligned child's full desired width and height
            // from the anchor point, so the control's box ends at the anchor; the Margin set in
            // RebuildBorder moves the bubble from there.
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            // The template is looked up by this type; without a PART_Border part RebuildBorder
            // returns early, and without PART_ContentArea sizes come from the control itself.
            DefaultStyleKey = typeof(Callout);
        }

        public override void OnApplyTemplate()
        {
            // Content growth or shrinkage changes the border size, so a size change of the content
            // area forces a rebuild.
            if (GetTemplateChild("PART_ContentArea") is FrameworkElement ce)
            {
                ce.SizeChanged += ContentArea_SizeChanged;
            }

            base.OnApplyTemplate();
        }

        private void ContentArea_SizeChanged(object sender, SizeChangedEventArgs e) => CheckAlignment(true);

        /// <summary>
        /// Returns the content area's rendered size, falling back to DesiredSize only when
        /// RenderSize is Size.Empty; the control itself stands in when the template has no
        /// PART_ContentArea.
        /// </summary>
        private Size GetContentSize()
        {
            var ce = GetTemplateChild("PART_ContentArea") as FrameworkElement
                ?? this;
            if (!ce.RenderSize.IsEmpty)
            {
                return ce.RenderSize;
            }
            else
            {
                return ce.DesiredSize;
            }
        }

        /// <summary>
        /// A new style can bring a new template with different sizes, so the border is rebuilt
        /// regardless of position changes.
        /// </summary>
        protected override void OnStyleChanged(Style oldStyle, Style newStyle)
        {
            base.OnStyleChanged(oldStyle, newStyle);
            CheckAlignment(true);
        }

        /// <summary>
        /// Gets or sets the horizontal position of the callout leader tip relative to the anchor point.
        /// </summary>
        public double LeaderOffsetX
        {
            get { return (double)GetValue(LeaderOffsetXProperty); }
            set { SetValue(LeaderOffsetXProperty, value); }
        }

        /// <summary>
        /// Gets or sets the vertical position of the callout leader tip relative to the anchor point.
        /// </summary>
        public double LeaderOffsetY
        {
            get { return (double)GetValue(LeaderOffsetYProperty); }
            set { SetValue(LeaderOffsetYProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the position of the callout leader tip relative to the anchor point.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <see cref="LeaderPosition"/> is a bit flag combining values defining horizontal alignment with
        /// <see cref="CalloutLeaderPosition.LeftAlignedHorizontally"/>, <see cref="CalloutLeaderPosition.CenteredHorizontally"/> or
        /// <see cref="CalloutLeaderPosition.RightAlignedHorizontally"/>; with values defining vertical alignment,
        /// <see cref="CalloutLeaderPosition.TopAlignedVertically"/>, <see cref="CalloutLeaderPosition.CenteredVertically"/> or
        /// <see cref="CalloutLeaderPosition.BottomAlignedVertically"/>; or with values defining cardinal alignment,
        /// <see cref="CalloutLeaderPosition.Top"/>, <see cref="CalloutLeaderPosition.Right"/>, <see cref="CalloutLeaderPosition.Bottom"/>,
        /// <see cref="CalloutLeaderPosition.Left"/>.
        /// </para>
        /// <para>
        /// If <see cref="LeaderPosition"/> is set to the default value of <see cref="CalloutLeaderPosition.Undefined"/> then
        /// all cardinal alignments are used and the final position is chosen to alter being located outside of the view port.
        /// Setting <see cref="LeaderPosition"/> to <see cref="CalloutLeaderPosition.TopAlignedVertically"/> alone disables horizontal alignment
        /// changes and similarly, setting <see cref="LeaderPosition"/> to <see cref="CalloutLeaderPosition.LeftAlignedHorizontally"/>
        /// alone disables vertical alignment changes.
        /// </para>
        /// </remarks>
        public CalloutLeaderPosition LeaderPosition
        {
            get { return (CalloutLeaderPosition)GetValue(LeaderPositionProperty); }
            set { SetValue(LeaderPositionProperty, value); }
        }

        /// <summary>
        /// Shared by all three dependency properties, so any change to the side or offsets
        /// recomputes alignment and forces a rebuild.
        /// </summary>
        private static void OnLeaderPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((Callout)d).CheckAlignment(true);

        private void RebuildBorder()
        {
            var cs = GetContentSize();
            // Body size is the content size clamped up to MinWidth and MinHeight.
            var fs = new Size(Math.Max(MinWidth, cs.Width), Math.Max(MinHeight, cs.Height));

            var border = GetTemplateChild("PART_Border") as Path;
            // Before the template is applied there is nothing to draw into.
            if (border is null)
            {
                return;
            }

            // For a single cardinal side exactly one flag is true; for the enum's default value
            // none is, and the figure is a plain rounded rectangle.
            var pos = _currentPosition;
            var leaderOnNorth = pos == CalloutLeaderPosition.Top;
            var leaderOnEast = pos == CalloutLeaderPosition.Right;
            var leaderOnSouth = pos == CalloutLeaderPosition.Bottom;
            var leaderOnWest = pos == CalloutLeaderPosition.Left;

            // Body rectangle in path coordinates; on north or west it is pushed down or right by
            // the leader height so the tip stays at zero rather than negative coordinates.
            var xs = 0.0;
            var ys = 0.0;
            var xe = fs.Width;
            var ye = fs.Height;

            if (leaderOnNorth)
            {
                ys += _leaderHeight;
                ye += _leaderHeight;
            }
            else if (leaderOnWest)
            {
                xs += _leaderHeight;
                xe += _leaderHeight;
            }

            // origin is the leader centre along its edge, and ozs..oze is that edge's extent,
            // vertical for west/east and horizontal otherwise.
            double origin, ozs, oze;
            if (leaderOnWest || leaderOnEast)
            {
                origin = fs.Height / 2.0 + _verticalShift;
                ozs = ys;
                oze = ye;
            }
            else
            {
                origin = fs.Width / 2.0 + _horizontalShift;
                ozs = xs;
                oze = xe;
            }

            // The leader base is clipped to the edge; for example a 200 wide body with a top
            // leader and a horizontal shift of -95 gives origin 5, base 0..20.
            var originStart = Math.Max(ozs, origin - _leaderHeight);
            var originEnd = Math.Min(oze, origin + _leaderHeight);

            var figure = new PathFigure();

            // start at Nw
            var nwSweep = leaderOnNorth || leaderOnWest ? Math.Max(0, Math.Min(_radius, originStart - ozs)) : _radius;
            // The figure is traced clockwise from the north-west corner; a corner next to the
            // leader gets radius min(_radius, gap to the leader base), so in the example above
            // originStart - ozs = 0 makes the NW corner square.
            figure.StartPoint = new Point(xs, ys + nwSweep);
            figure.Segments.Add(new ArcSegment { Point = new Point(xs + nwSweep, ys), Size = new Size(nwSweep, nwSweep), RotationAngle = 90.0, SweepDirection = SweepDirection.Clockwise });

            // top and Ne
            if (leaderOnNorth)
            {
                // Leader triangle: base start, tip _leaderHeight outside the edge, base end.
                figure.Segments.Add(new LineSegment { Point = new Point(originStart, ys) });
                figure.Segments.Add(new LineSegment { Point = new Point(origin, ys - _leaderHeight) });
                figure.Segments.Add(new LineSegment { Point = new Point(originEnd, ys) });
            }

            // On north the NE corner sits after the base end; on east the right edge is walked
            // downward, so the NE corner sits before the base start.
            var neSweep = leaderOnNorth ? Math.Max(0, Math.Min(_radius, oze - originEnd)) :
                leaderOnEast ? Math.Max(0, Math.Min(_radius, originStart - ozs)) :
                _radius;
            figure.Segments.Add(new LineSegment { Point = new Point(xe - neSweep, ys) });
            figure.Segments.Add(new ArcSegment { Point = new Point(xe, ys + neSweep), Size = new Size(neSweep, neSweep), RotationAngle = 90.0, SweepDirection = SweepDirection.Clockwise });

            // Right and Se
            if (leaderOnEast)
            {
                // The right edge is walked top to bottom, so the base start comes first.
                figure.Segments.Add(new LineSegment { Point = new Point(xe, originStart) });
                figure.Segments.Add(new LineSegment { Point = new Point(xe + _leaderHeight, origin) });
                figure.Segments.Add(new LineSegment { Point = new Point(xe, originEnd) });
            }

            // Both the south and east leaders end their base closest to the SE corner, so the gap
            // is measured from originEnd to the edge end.
            var seSweep = leaderOnSouth || leaderOnEast ? Math.Max(0, Math.Min(_radius, oze - originEnd)) : _radius;
            figure.Segments.Add(new LineSegment { Point = new Point(xe, ye - seSweep) });
            figure.Segments.Add(new ArcSegment { Point = new Point(xe - seSweep, ye), Size = new Size(seSweep, seSweep), RotationAngle = 90.0, SweepDirection = SweepDirection.Clockwise });

            // bottom and Sw
            if (leaderOnSouth)
            {
                // The bottom edge is walked right to left, so the base end is reached first.
                figure.Segments.Add(new LineSegment { Point = new Point(originEnd, ye) });
                figure.Segments.Add(new LineSegment { Point = new Point(origin, ye + _leaderHeight) });
                figure.Segments.Add(new LineSegment { Point = new Point(originStart, ye) });
            }

            // On south the SW corner follows the base start; on west the left edge is walked
            // upward, so the SW corner precedes the base end.
            var swSweep = leaderOnSouth ? Math.Max(0, Math.Min(_radius, originStart - xs)) :
                leaderOnWest ? Math.Max(0, Math.Min(_radius, oze - originEnd)) :
                _radius;
            figure.Segments.Add(new LineSegment { Point = new Point(xs + swSweep, ye) });
            figure.Segments.Add(new ArcSegment { Point = new Point(xs, ye - swSweep), Size = new Size(swSweep, swSweep), RotationAngle = 90.0, SweepDirection = SweepDirection.Clockwise });

            // left
            if (leaderOnWest)
            {
                // The left edge is walked bottom to top; closing the figure joins the last point
                // back to the NW start.
                figure.Segments.Add(new LineSegment { Point = new Point(xs, originEnd) });
                figure.Segments.Add(new LineSegment { Point = new Point(xs - _leaderHeight, origin) });
                figure.Segments.Add(new LineSegment { Point = new Point(xs, originStart) });
            }

            figure.IsClosed = true;

            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            border.Data = geometry;

            // A negative margin on the leader side moves the path outward by the leader height, so
            // the body part of the geometry lines up with the content and the leader sticks out
            // past it.
            border.Margin = new Thickness(leaderOnWest ? -_leaderHeight : 0, leaderOnNorth ? -_leaderHeight : 0, leaderOnEast ? -_leaderHeight : 0, leaderOnSouth ? -_leaderHeight : 0);

            // The control's own margin moves it so the leader tip lands on the anchor; for a
            // bottom leader with a 200×100 body and no shift, origin 100 gives (-100, -115, -100,
            // 15).
            var centeringMargin = new Thickness(0);
            if (leaderOnWest)
            {
                centeringMargin = new Thickness(_leaderHeight, -origin, -fs.Width - _leaderHeight, -origin);
            }
            else if (leaderOnEast)
            {
                centeringMargin = new Thickness(-fs.Width - _leaderHeight, -origin, _leaderHeight, -origin);
            }
            else if (leaderOnNorth)
            {
                centeringMargin = new Thickness(-origin, _leaderHeight, -origin, -fs.Height - _leaderHeight);
            }
            else if (leaderOnSouth)
            {
                centeringMargin = new Thickness(-origin, -fs.Height - _leaderHeight, -(fs.Width - origin), _leaderHeight);
            }
            else if (pos == default(CalloutLeaderPosition))
            {
                // With no leader the body is centred on the anchor horizontally by origin and
                // vertically by half its height.
                centeringMargin = new Thickness(-origin, fs.Height * -0.5, -origin, fs.Height * -0.5);
            }

            // Positive LeaderOffsetX moves the callout right and positive LeaderOffsetY moves it
            // up; an offset Y of 10 subtracts 10 from the top margin and adds 10 to the bottom.
            if (LeaderOffsetY != 0 || LeaderOffsetX != 0)
            {
                centeringMargin = new Thickness(
                    centeringMargin.Left + LeaderOffsetX,
                    centeringMargin.Top - LeaderOffsetY,
                    centeringMargin.Right - LeaderOffsetX,
                    centeringMargin.Bottom + LeaderOffsetY);
            }

            Margin = centeringMargin;
        }

        internal void StartShowVisualState()
        {
            VisualStateManager.GoToState(this, "Show", true);
            // The border is rebuilt on show so it matches the content size at that moment.
            RebuildBorder();
        }

        internal void StartHideVisualState()
        {
            VisualStateManager.GoToState(this, "Hide", true);
        }

        void IViewOverlay.ArrangeOverlay(ViewOverlayArrangeParameters parameters)
        {
            // Forwards to a virtual method so derived callouts can change how arrange parameters
            // are applied.
            OnArrangeOverlay(parameters);
        }

        /// <summary>
        /// Refresh UpdateVisibility and UpdateAlignment to position the callout.
        /// </summary>
        protected virtual void OnArrangeOverlay(ViewOverlayArrangeParameters parameters)
        {
            // Visibility goes first because CheckAlignment does nothing while the control is
            // collapsed.
            UpdateVisibility(parameters.Visibility);
            UpdateAlignment(parameters.ViewportSize.Width, parameters.ViewportSize.Height, parameters.OverlayAnchor);
        }

        internal void UpdateVisibility(LocationVisibility visibility)
        {
            // These two values collapse the callout whatever the previous state was.
            if (visibility == LocationVisibility.HiddenByScale || visibility == LocationVisibility.OutsideOfViewport)
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                Visibility = Visibility.Visible;
                // Visual states and rebuilds happen only when the value differs from the last
                // call.
                if (_currentVisiblity != visibility)
                {
                    if (visibility == LocationVisibility.HiddenByElevation)
                    {
                        VisualStateManager.GoToState(this, "HiddenByElevation", true);
                    }
                    else if (visibility == LocationVisibility.Unspecified || visibility == LocationVisibility.Unknown)
                    {
                        VisualStateManager.GoToState(this, "Visible", true);
                    }

                    // A rebuild is skipped when the previous value was Unspecified.
                    if (_currentVisiblity != LocationVisibility.Unspecified)
                    {
                        RebuildBorder();
                    }
                }
            }

            // Recorded in every branch, including the collapsed ones, so the next call compares
            // against the latest value.
            _currentVisiblity = visibility;
        }

        internal void UpdateAlignment(double viewWidth, double viewHeight, Point anchor)
        {
            // Stored so later parameterless CheckAlignment calls from size or property changes use
            // the latest viewport and anchor.
            _lastViewWidth = viewWidth;
            _lastViewHeight = viewHeight;
            _lastAnchor = anchor;

            // don't force the border got rebuild here. Although we know the content could be changed when we get parameter anchor,
            // the size of content could be still not be updated at the moment. Assume we are here having a stack callout content and
            // a new item is added. According to WPF layout system after finishing update layout for our content, the Callout should be
            // re-arranged via our panel (see MapOverlayPanel.ArrangeOverride). Here CheckAlignment return true if the re-arranged size
            // is different. Then because we don't force the border got rebuild, RebuildBorder won't be called while it still will be 
            // invoked after next arrange is called.
            CheckAlignment(false);
        }

        private void CheckAlignment(bool forceRebuildBorder = false)
        {
            var onScreenSize = RenderSize;
            // Nothing is computed until the control has been rendered, a viewport has been
            // recorded and the control is visible.
            if (onScreenSize.Width == 0 ||
                onScreenSize.Height == 0 ||
                _lastViewWidth == 0 ||
                _lastViewHeight == 0 ||
                Visibility == Visibility.Collapsed)
            {
                return;
            }

            // Only the four cardinal bits are kept; alignment bits play no part in choosing a
            // side.
            var move = LeaderPosition & (CalloutLeaderPosition.Bottom | CalloutLeaderPosition.Left | CalloutLeaderPosition.Top | CalloutLeaderPosition.Right);
            CalloutLeaderPosition position;
            // A single cardinal side, or none, is used as is; two or more sides fall through to
            // choosing the one with the least off-screen area.
            if (move == CalloutLeaderPosition.Left ||
                move == CalloutLeaderPosition.Right ||
                move == CalloutLeaderPosition.Bottom ||
                move == CalloutLeaderPosition.Top ||
                move == default(CalloutLeaderPosition))
            {
                position = move;
            }
            else
            {
                // we need to calculate the outside pixles, if the surface is put at specific position.
                double leftOutside = Math.Max(0, onScreenSize.Height - _lastViewHeight) * onScreenSize.Width +
                 Math.Max(0, onScreenSize.Width - (_lastViewWidth - _lastAnchor.X)) * Math.Min(onScreenSize.Height, _lastViewHeight);
                // Each estimate is the area off screen in the cross direction plus the overflow
                // along the leader axis times the visible cross size; for a bottom leader, a
                // 200×100 callout with anchor Y 80 in a wide view needs 115 pixels above the
                // anchor, giving 35 × 200 = 7000.
                double rightOutside =
                 Math.Max(0, onScreenSize.Height - _lastViewHeight) * onScreenSize.Width +
                 Math.Max(0, onScreenSize.Width + _leaderHeight - _lastAnchor.X) * Math.Min(onScreenSize.Height, _lastViewHeight);
                double bottomOutside =
                 Math.Max(0, onScreenSize.Width - _lastViewWidth) * onScreenSize.Height +
                 Math.Max(0, onScreenSize.Height + _leaderHeight - _lastAnchor.Y) * Math.Min(onScreenSize.Width, _lastViewWidth);
                double topOutside =
                 Math.Max(0, onScreenSize.Width - _lastViewWidth) * onScreenSize.Height +
                 Math.Max(0, onScreenSize.Height + _leaderHeight - (_lastViewHeight - _lastAnchor.Y)) * Math.Min(onScreenSize.Width, _lastViewWidth);

                // Candidates are tried in the order bottom, top, right, left with a strict
                // comparison, so on equal areas the earlier side wins.
                var minimalOutside = double.MaxValue;
                position = default(CalloutLeaderPosition);

                if (bottomOutside < minimalOutside &&
                    move.HasFlag(CalloutLeaderPosition.Bottom))
                {
                    minimalOutside = bottomOutside;
                    position = CalloutLeaderPosition.Bottom;
                }

                if (topOutside < minimalOutside &&
                    move.HasFlag(CalloutLeaderPosition.Top))
                {
                    minimalOutside = topOutside;
                    position = CalloutLeaderPosition.Top;
                }

                if (rightOutside < minimalOutside &&
                    move.HasFlag(CalloutLeaderPosition.Right))
                {
                    minimalOutside = rightOutside;
                    position = CalloutLeaderPosition.Right;
                }

                if (leftOutside < minimalOutside &&
                    move.HasFlag(CalloutLeaderPosition.Left))
                {
                    position = CalloutLeaderPosition.Left;
                }
            }

            // Captured before the shifts are recomputed, so dropping back to zero shift still
            // triggers a rebuild that recentres the leader.
            var wasShifted = _horizontalShift != 0.0 || _verticalShift != 0.0;

            // Shift is how far half the width overhangs the right edge minus how far it overhangs
            // the left; with view width 800, callout width 300 and anchor X 700 it is 50, moving
            // the leader right of centre so the body slides left.
            var overFlowedX = Math.Max(0, _lastAnchor.X + onScreenSize.Width * 0.5 - _lastViewWidth);
            var lessFlowedX = Math.Max(0, onScreenSize.Width * 0.5 - _lastAnchor.X);
            var shiftX = overFlowedX - lessFlowedX;
            // Horizontal shifting only applies to top and bottom leaders, and shifts of 0.5 pixels
            // or less are dropped to avoid rebuilds for sub-pixel movement.
            var shiftHorizontally = (position == CalloutLeaderPosition.Bottom ||
                    position == CalloutLeaderPosition.Top) &&
                    Math.Abs(shiftX) > 0.5;
            if (shiftHorizontally)
            {
                _horizontalShift = shiftX;
            }
            else
            {
                _horizontalShift = 0.0;
            }

            var overFlowedY = Math.Max(0, _lastAnchor.Y + onScreenSize.Height * 0.5 - _lastViewHeight);
            var lessFlowedY = Math.Max(0, onScreenSize.Height * 0.5 - _lastAnchor.Y);
            var shiftY = overFlowedY - lessFlowedY;
            // Vertical shifting only applies to left and right leaders, with the same 0.5 pixel
            // threshold.
            var shiftVertically = (position == CalloutLeaderPosition.Left ||
                position == CalloutLeaderPosition.Right) &&
                Math.Abs(shiftY) > 0.5;
            if (shiftVertically)
            {
                _verticalShift = shiftY;
            }
            else
            {
                _verticalShift = 0.0;
            }

            var needRebuldBorder = forceRebuildBorder ||
                position != _currentPosition || shiftHorizontally || shiftVertically ||
                wasShifted;

            if (needRebuldBorder)
            {
                // The side is stored only together with a rebuild, which always happens when it
                // changes, so the drawn border and _currentPosition stay in step.
                _currentPosition = position;
                RebuildBorder();
            }
        }
    }
}
