/*
 * Groups the cells of a FeatureGrid into ClusterCell regions, where a region is a CellRange of
 * inclusive cell indices. IsRegionFree checks a region. CreateCluster or AssignCellsToCluster set
 * each cell's Parent, creating empty cells where none exist, and then set the cluster's pixel
 * rectangle and center. TryMoveCluster grows a cluster by one row or column when that strip is
 * free. The grid is shared and changed here, and Clusters lists the created clusters in creation
 * order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Zennetia.SyraLor.Clustering;
using Zennetia.SyraLor.DataSources;
namespace NativeInterop
{
  internal class ClusterBuilder
  {
    private FeatureGrid grid;
    private int sizeMultiplier;
    private Size scaledGroupSize;
    private ClusterSettings settings;
    private List<ClusterCell> clusters = new List<ClusterCell>();
    internal ClusterBuilder(FeatureGrid grid, int sizeMultiplier, ClusterSettings settings)
    {
      this.grid = grid;
      this.settings = settings;
      this.SizeMultiplier = sizeMultiplier;
      scaledGroupSize = new Size(settings.FeatureGroupSize.Width * this.SizeMultiplier, settings.FeatureGroupSize.Height * this.SizeMultiplier);
    }
    internal int SizeMultiplier
    {
      get
      {
        return sizeMultiplier;
      }
      
      private set
      {
        sizeMultiplier = value;
      }
    }
    internal List<ClusterCell> Clusters
    {
      get
      {
        return clusters;
      }
    }
    /// <summary>
    /// Reads the owning cluster of a cell, which may be null. The grid's dictionary throws if no
    /// cell exists at that index, so check HasClusterAt first.
    /// </summary>
    internal ClusterCell this[Point cellIndex]
    {
      get
      {
        return this.grid[cellIndex].Parent;
      }
    }
    internal bool HasClusterAt(Point cellIndex)
    {
      if (!this.grid.ContainsCell(cellIndex))
      {
        return false;
      }

      return this.grid[cellIndex].HasParent();
    }

    /// <summary>
    /// Example with SizeMultiplier 4: (9, 8) snaps to (8, 8), and because group 8 / 4 = 2 is even
    /// and 8 % 4 is 0, Y becomes 7. (9, 10) gives (8, 9), and (5, 10), in the odd group 1, stays
    /// (4, 8).
    /// </summary>
    internal Point SnapToGrid(Point point)
    {
      Point snapped;
      snapped = default(Point);
      snapped.X = ClusterBuilder.SnapToMultiple(point.X, this.SizeMultiplier);
      snapped.Y = ClusterBuilder.SnapToMultiple(point.Y, this.SizeMultiplier);
      if (this.IsEvenGroupIndex(snapped.X))
      {
        if ((point.Y % this.SizeMultiplier) == 0)
        {
          snapped.Y--;
          return snapped;
        }

        snapped.Y++;
        return snapped;
      }

      return snapped;
    }

    internal bool IsEvenGroupIndex(int value)
    {
      int snapped = ClusterBuilder.SnapToMultiple(value, this.SizeMultiplier);
      return ((snapped / this.SizeMultiplier) % 2) == 0;
    }

    /// <summary>
    /// Integer division truncates toward zero, so 17 and 4 give 16 while -5 and 4 give -4, not -8.
    /// </summary>
    internal static int SnapToMultiple(int value, int multiple)
    {
      return multiple * (value / multiple);
    }

    /// <summary>
    /// Converts a pixel rectangle with exclusive right and bottom edges into inclusive cell
    /// indices, the inverse of FeatureGrid.GetCellBounds. With groups 40 wide, X 80 to 160 gives
    /// cells 2 to 3.
    /// </summary>
    internal CellRange GetCellRange(ClusterCell cluster)
    {
      CellRange range = new CellRange();
      range.BottomLeftX = cluster.Rectangle.BottomLeftX / settings.FeatureGroupSize.Width;
      range.TopRightY = cluster.Rectangle.TopRightY / settings.FeatureGroupSize.Height;
      range.TopRightX = (cluster.Rectangle.TopRightX / settings.FeatureGroupSize.Width) - 1;
      range.BottomLeftY = (cluster.Rectangle.BottomLeftY / settings.FeatureGroupSize.Height) - 1;
      return range;
    }

    /// <summary>
    /// A cell fails if it already has a parent or lies outside the grid's bounds, while cells not
    /// yet in the grid count as free. A range whose low end exceeds its high end loops zero times
    /// and counts as free.
    /// </summary>
    internal bool IsRegionFree(CellRange range)
    {
      Point cell;
      cell = default(Point);
      cell.X = range.BottomLeftX;
      while (cell.X <= range.TopRightX)
      {
        cell.Y = range.TopRightY;
        while (cell.Y <= range.BottomLeftY)
        {
          if (this.HasClusterAt(cell))
          {
            return false;
          }

          if (!this.grid.IsInBounds(cell))
          {
            return false;
          }

          cell.Y++;
        }

        cell.X++;
      }

      return true;
    }

    /// <summary>
    /// The region is not checked here; TryCreateCluster does that first.
    /// </summary>
    internal ClusterCell CreateCluster(CellRange range)
    {
      ClusterCell cluster = new ClusterCell(settings);
      clusters.Add(cluster);
      this.AssignCellsToCluster(cluster, range);
      return cluster;
    }

    internal void AssignCellsToCluster(ClusterCell cluster, CellRange range)
    {
      Point index;
      index = default(Point);
      index.X = range.BottomLeftX;
      while (index.X <= range.TopRightX)
      {
        index.Y = range.TopRightY;
        while (index.Y <= range.BottomLeftY)
        {
          GridCell cell;
          if (this.grid.ContainsCell(index))
          {
            cell = this.grid[index];
          }
          else
          {
            // Missing cells are created unpinned, so every cell in the range ends up with this
            // cluster as Parent.
            cell = new GridCell(index, this.grid.GetCellOrigin(index), this.settings, false);
            this.grid.AddCell(index, cell);
          }

          cluster.AddGridCell(cell);
          cell.Parent = cluster;
          index.Y++;
        }

        index.X++;
      }

      // The rectangle is rebuilt from the range alone; TryMoveCluster widens it afterwards so it
      // also covers the cells the cluster kept.
      CellRange bounds = this.grid.GetCellBounds(range);
      cluster.Rectangle.CopyFrom(bounds);
      cluster.UpdateCenterOfGravity();
    }

    internal bool TryCreateCluster(CellRange range)
    {
      if (this.IsRegionFree(range))
      {
        this.CreateCluster(range);
        return true;
      }

      return false;
    }

    /// <summary>
    /// The target is a one-cell-thick strip next to the current range. Example: cells X 2 to 3, Y 5
    /// to 6 moving Right give X 4 to 4, Y 5 to 6. On success the cluster keeps its old cells and
    /// its rectangle covers X 2 to 4; on failure nothing changes.
    /// </summary>
    internal bool TryMoveCluster(ClusterCell cluster, Direction direction)
    {
      CellRange current = this.GetCellRange(cluster);
      CellRange target = new CellRange(current.TopLeft, current.BottomRight);
      switch (direction)
      {
        case Direction.Up:
          target.TopRightY--;
          target.BottomLeftY = target.TopRightY;
          break;
        case Direction.Down:
          target.BottomLeftY++;
          target.TopRightY = target.BottomLeftY;
          break;
        case Direction.Left:
          target.BottomLeftX--;
          target.TopRightX = target.BottomLeftX;
          break;
        case Direction.Right:
          target.TopRightX++;
          target.BottomLeftX = target.TopRightX;
          break;
      }

      if (this.IsRegionFree(target))
      {
        this.AssignCellsToCluster(cluster, target);
        CellRange combined = new CellRange(current.TopLeft, current.BottomRight);
        combined.BottomLeftX = Math.Min(current.BottomLeftX, target.BottomLeftX);
        combined.TopRightX = Math.Max(current.TopRightX, target.TopRightX);
        combined.TopRightY = Math.Min(current.TopRightY, target.TopRightY);
        combined.BottomLeftY = Math.Max(current.BottomLeftY, target.BottomLeftY);
        cluster.Rectangle.CopyFrom(this.grid.GetCellBounds(combined));
        cluster.UpdateCenterOfGravity();
        return true;
      }

      return false;
    }
  }
}
