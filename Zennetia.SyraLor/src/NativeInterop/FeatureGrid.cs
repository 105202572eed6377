/*
 * Stores GridCells in a dictionary keyed by cell index, where each cell is a FeatureGroupSize
 * block of pixel space. AddFeature creates cells on demand as it places features. ClusterBuilder
 * uses the index and pixel conversions here to map ranges to rectangles.
 */
using System.Collections.Generic;
using System.Drawing;
using Zennetia.SyraLor.DataSources;
namespace NativeInterop
{
  internal class FeatureGrid
  {
    private int maxColumn;
    private ClusterSettings settings;
    private Dictionary<Point, GridCell> cells = new Dictionary<Point, GridCell>();
    internal FeatureGrid(int width, ClusterSettings settings)
    {
      this.settings = settings;
      // Example: width 1000 with groups 40 wide gives last column 25; only X has an upper limit in
      // IsInBounds.
      maxColumn = this.GetCellIndex(new Point(width, 0)).X;
    }

    internal GridCell this[Point index]
    {
      get
      {
        return cells[index];
      }
    }
    internal void AddCell(Point index, GridCell cell)
    {
      cells.Add(index, cell);
    }

    internal bool ContainsCell(Point index)
    {
      return cells.ContainsKey(index);
    }

    internal bool IsInBounds(Point index)
    {
      if (index.X >= 0)
      {
        if (index.Y >= 0)
        {
          if (index.X > this.maxColumn)
          {
            return false;
          }

          return true;
        }

        return false;
      }

      return false;
    }

    internal void AddFeature(IPointFeature feature, Point position)
    {
      Point index = this.GetCellIndex(position);
      if (!ContainsCell(index))
      {
        bool isPinned = false;
        // Cells in the last column are pinned, so ClusterBase.IsOnEdge reports a left edge for
        // them.
        if (index.X == maxColumn)
        {
          isPinned = true;
        }

        this.AddCell(index, new GridCell(index, GetCellOrigin(index), settings, isPinned));
      }

      this[index].AddFeature(feature, position);
    }

    public Dictionary<Point, GridCell>.ValueCollection CellValues
    {
      get
      {
        return cells.Values;
      }
    }
    /// <summary>
    /// Negative positions truncate toward zero, so every X from -39 to 39 falls in column 0.
    /// </summary>
    internal Point GetCellIndex(Point position)
    {
      return new Point(position.X / settings.FeatureGroupSize.Width, position.Y / settings.FeatureGroupSize.Height);
    }

    internal Point GetCellOrigin(Point index)
    {
      return new Point(index.X * settings.FeatureGroupSize.Width, index.Y * settings.FeatureGroupSize.Height);
    }

    /// <summary>
    /// The far corner is the origin of cell (TopRightX + 1, BottomLeftY + 1), an exclusive edge.
    /// TopRightX 3 and BottomLeftY 5 with 40-pixel groups give (160, 240).
    /// </summary>
    internal CellRange GetCellBounds(CellRange range)
    {
      Point topLeft = this.GetCellOrigin(range.TopLeft);
      Point bottomRight = this.GetCellOrigin(new Point(range.TopRightX + 1, range.BottomLeftY + 1));
      return new CellRange(topLeft, bottomRight);
    }
  }
}
