/*
 * Holds the features that fall in one grid cell together with their pixel positions, and can
 * belong to one ClusterCell through Parent. Its feature count and center of gravity both derive
 * from the stored entries.
 */
using System.Collections.Generic;
using System.Drawing;
using Zennetia.SyraLor.DataSources;
namespace NativeInterop
{
  internal class GridCell : ClusterBase
  {
    private Point index;
    private ClusterCell parent;
    internal List<PositionedFeature> FeatureEntries = new List<PositionedFeature>();
    internal GridCell(Point index, Point origin, ClusterSettings settings, bool isPinned = false) : base(settings)
    {
      this.Rectangle = new CellRange(origin, settings.FeatureGroupSize);
      this.Index = index;
      this.IsPinned = isPinned;
    }

    internal Point Index
    {
      get
      {
        return index;
      }
      
      set
      {
        index = value;
      }
    }
    internal ClusterCell Parent
    {
      get
      {
        return parent;
      }
      
      set
      {
        parent = value;
      }
    }
    internal override int NumberOfFeatures
    {
      get
      {
        return FeatureEntries.Count;
      }
    }
    internal void AddFeature(IPointFeature feature, Point position)
    {
      // The bounding box grows by the feature's Location, while the entry keeps the pixel position
      // used for the center.
      this.FeaturesBoundingBox.Add(feature.Location);
      FeatureEntries.Add(new PositionedFeature(){Position = position, Feature = feature});
    }

    /// <summary>
    /// Sums in long to avoid overflowing int, and division truncates, so (10, 0) and (11, 3) give
    /// (10, 1). With no features the previous center is kept.
    /// </summary>
    internal override void UpdateCenterOfGravity()
    {
      if (!this.HasNoFeatures())
      {
        long sumX = 0;
        long sumY = 0;
        foreach (PositionedFeature entry in FeatureEntries)
        {
          sumX += entry.Position.X;
          sumY += entry.Position.Y;
        }

        CenterOfGravity = new Point((int)(sumX / this.NumberOfFeatures), (int)(sumY / this.NumberOfFeatures));
      }
    }

    internal override IPointFeature[] GetFeatures()
    {
      return FeatureEntries.ConvertAll<IPointFeature>(entry => entry.Feature).ToArray();
    }

    internal bool HasParent()
    {
      return this.Parent != null;
    }

    /// <summary>
    /// True for a cell that holds features but belongs to no cluster.
    /// </summary>
    internal bool IsDetached()
    {
      if (this.HasParent())
      {
        return false;
      }

      return !this.HasNoFeatures();
    }
  }
}
