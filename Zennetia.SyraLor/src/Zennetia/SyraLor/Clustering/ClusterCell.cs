using System.Collections.Generic;
using System.Drawing;
using Zennetia.SyraLor.DataSources;

namespace NativeInterop
{
    /// <summary>
    /// A cluster being built: a block of grid cells whose features are drawn as one cluster.
    /// </summary>
    internal class ClusterCell : ClusterBase
    {
        private readonly List<GridCell> gridCells = new List<GridCell>();

        internal ClusterCell(ClusterSettings settings)
            : base(settings)
        {
            Rectangle = new CellRange();
        }

        internal override int NumberOfFeatures
        {
            get
            {
                int count = 0;
                foreach (GridCell cell in gridCells)
                    count += cell.NumberOfFeatures;
                return count;
            }
        }

        internal void AddGridCell(GridCell cell)
        {
            // A cell moved from another cluster leaves it.
            if (cell.Parent != null && cell.Parent != this)
                cell.Parent.gridCells.Remove(cell);
            if (!gridCells.Contains(cell))
            {
                gridCells.Add(cell);
                if (cell.NumberOfFeatures > 0)
                {
                    FeaturesBoundingBox.Add(cell.FeaturesBoundingBox.P1);
                    FeaturesBoundingBox.Add(cell.FeaturesBoundingBox.P2);
                }
            }
        }

        /// <summary>
        /// The center of gravity is the mean position of all features of all cells.
        /// </summary>
        internal override void UpdateCenterOfGravity()
        {
            long sumX = 0;
            long sumY = 0;
            int count = 0;
            foreach (GridCell cell in gridCells)
            {
                foreach (PositionedFeature entry in cell.FeatureEntries)
                {
                    sumX += entry.Position.X;
                    sumY += entry.Position.Y;
                    count++;
                }
            }
            if (count > 0)
                CenterOfGravity = new Point((int)(sumX / count), (int)(sumY / count));
        }

        internal override IPointFeature[] GetFeatures()
        {
            List<IPointFeature> features = new List<IPointFeature>();
            foreach (GridCell cell in gridCells)
                features.AddRange(cell.GetFeatures());
            return features.ToArray();
        }

        /// <summary>
        /// Brings the center of gravity up to date and moves the cluster back into the map when
        /// the map wraps around at wrapWidth pixels (int.MaxValue: no wrap).
        /// </summary>
        internal void InitClusterDims(int wrapWidth)
        {
            UpdateCenterOfGravity();
            if (wrapWidth <= 0 || wrapWidth == int.MaxValue)
                return;
            int shift = 0;
            while (CenterOfGravity.X + shift >= wrapWidth)
                shift -= wrapWidth;
            while (CenterOfGravity.X + shift < 0)
                shift += wrapWidth;
            if (shift != 0)
            {
                CenterOfGravity = new Point(CenterOfGravity.X + shift, CenterOfGravity.Y);
                Rectangle.BottomLeftX += shift;
                Rectangle.TopRightX += shift;
            }
        }
    }

    /// <summary>
    /// A feature and its position on the screen.
    /// </summary>
    internal class PositionedFeature
    {
        internal Point Position;
        internal IPointFeature Feature;
    }
}
