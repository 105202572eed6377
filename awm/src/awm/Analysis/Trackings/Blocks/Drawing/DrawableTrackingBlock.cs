using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Markers;
using Zalnetec.Library.Visuals.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Zennetia.SyraLor;

namespace zalnetec.awm.Analysis.Trackings.Blocks.Drawing
{
    /// <summary>
    /// Drawable representation of a <see cref="TrackingBlock"/>.
    /// </summary>
    public class DrawableTrackingBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrawableTrackingBlock"/> class.
        /// </summary>
        public DrawableTrackingBlock()
        {
        }

        /// <summary>
        /// Gets or sets the index position of the original block's first <see cref="TrackingWaypoint"/>.
        /// </summary>
        /// <value>
        /// The waypoints sequence start.
        /// </value>
        public int WaypointsSequenceStart
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the index position of the original block's last <see cref="TrackingWaypoint"/>.
        /// </summary>
        /// <value>
        /// The waypoints sequence stop.
        /// </value>
        public int WaypointsSequenceStop
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the total number of waypoints in the original block.
        /// </summary>
        /// <value>
        /// The total waypoints.
        /// </value>
        public Int32 TotalWaypoints
        {
            get
            {
                // The stop index is exclusive, so this value is the number of waypoints in the
                // block.
                return this.WaypointsSequenceStop - this.WaypointsSequenceStart;
            }
        }

        /// <summary>
        /// Gets or sets the color that represents the original block (respective to the type).
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        public System.Windows.Media.Color Color
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the x position of the drawable block.
        /// </summary>
        /// <value>
        /// The x.
        /// </value>
        public double X 
        { 
            get; 
            set;
        }
        
        /// <summary>
        /// Gets or sets the y position of the drawable block.
        /// </summary>
        /// <value>
        /// The y.
        /// </value>
        public double Y
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the height of the drawable block.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public double Height 
        { 
            get; 
            set; 
        }
        
        /// <summary>
        /// Gets or sets the width of the drawable block.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public double Width 
        { 
            get; 
            set; 
        }        
    }

    /// <summary>
    /// Convert a sequence of <see cref="TrackingBlock"/>s to a <see cref="DrawableTrackingBlock"/> collection.
    /// </summary>
    public class DrawableTrackingBlockFactory
    {
        /// <summary>
        /// Creates a sequence of drawable blocks from the given set. The drawing representation will be scaled to the
        /// given dimensions automatically.
        /// </summary>
        /// <param name="set">The tracking set.</param>
        /// <param name="width">The maximum width in pixel.</param>
        /// <param name="height">The maximum height in pixel.</param>
        /// <returns>Drawable representation of <see cref="TrackingBlock"/>s.</returns>
        public IEnumerable<DrawableTrackingBlock> Create(TrackingBlockSet set, double width, double height)
        {
            var drawable = new List<DrawableTrackingBlock>();           
            DrawableTrackingBlock drawableBlock;
            var wholeHeight = height;
            var wholeWidth = width;
            double distance = set.GetDistance(DistanceUnit.Mile);            
            double positionY = 0;
            var start = 0;

            foreach (TrackingBlock block in set)
            {
                drawableBlock = new DrawableTrackingBlock();

                drawableBlock.Color = block.Type.Color.Convert(); 

                // The start and stop indexes are kept continuous across blocks, so together the
                // blocks cover the tracking's waypoints in order.
                drawableBlock.WaypointsSequenceStart = start;
                drawableBlock.WaypointsSequenceStop = start + block.Sequence.Count;
                start += block.Sequence.Count;

                drawableBlock.Width = wholeWidth;
                drawableBlock.Y = positionY;
                // The height relies on each block's Distance already being calculated and on a
                // total distance greater than zero.
                drawableBlock.Height = block.Distance / distance * wholeHeight;
                positionY += drawableBlock.Height;
                
                drawable.Add(drawableBlock);
            }

            return drawable;
        }
    }
}
