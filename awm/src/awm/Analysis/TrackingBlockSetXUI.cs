using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using zalnetec.awm.Analysis.Trackings.Blocks.Drawing;

namespace zalnetec.awm.Analysis
{
    /// <summary>
    /// Draws the blocks of a tracking as a vertical bar, one coloured rectangle per block (see
    /// <see cref="DrawableTrackingBlockFactory"/>), and a line at the marked waypoint.
    /// </summary>
    public class TrackingBlockSetXUI : UserControl
    {
        private IEnumerable<DrawableTrackingBlock> blocks = new List<DrawableTrackingBlock>();
        private int markerPosition = -1;

        public TrackingBlockSetXUI()
        {
            // A background makes the whole bar clickable, also where no block is drawn.
            Background = Brushes.Transparent;
        }

        /// <summary>
        /// The blocks to draw, already scaled to the size of this control.
        /// </summary>
        public IEnumerable<DrawableTrackingBlock> Blocks
        {
            get { return blocks; }
            set
            {
                blocks = value ?? new List<DrawableTrackingBlock>();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Index of the marked waypoint; -1 marks none.
        /// </summary>
        public int MarkerPosition
        {
            get { return markerPosition; }
            set
            {
                markerPosition = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            foreach (var block in blocks)
            {
                drawingContext.DrawRectangle(new SolidColorBrush(block.Color), null, new Rect(block.X, block.Y, block.Width, block.Height));
            }

            // The marker lies inside the block holding the waypoint, in proportion to its index there.
            var marked = blocks.FirstOrDefault(b => markerPosition >= b.WaypointsSequenceStart && markerPosition < b.WaypointsSequenceStop);
            if (marked != null)
            {
                double y = marked.Y + marked.Height * (markerPosition - marked.WaypointsSequenceStart) / marked.TotalWaypoints;
                drawingContext.DrawLine(new Pen(Brushes.Black, 2), new Point(0, y), new Point(ActualWidth, y));
            }
        }
    }
}
