/*
 * Holds the shared state of a rectangular group of features: a pixel cell range with Y growing
 * downward, a center of gravity, a geographic bounding box, a pinned flag and the settings that
 * size a drawn cluster. Subclasses supply the feature list and how the center is computed.
 * IsOnEdge compares the drawn cluster size around that center with the rectangle. ToCluster turns
 * the state into a Cluster result and converts the center through the map.
 */
using System;
using System.Drawing;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Clustering;
using Zennetia.SyraLor.DataSources;
namespace NativeInterop
{
  internal abstract class ClusterBase
  {
    private CellRange rectangle;
    private BoundingBox featuresBoundingBox;
    internal Point CenterOfGravity;
    private int numberOfFeatures;
    protected internal bool IsPinned;
    private ClusterSettings settings;
    /// <summary>
    /// Scales half the cluster size to two thirds, so a center counts as near an edge before the
    /// full drawn size would cross it.
    /// </summary>
    private const float EdgeFactor = 0.6666667f;
    internal abstract void UpdateCenterOfGravity();
    internal abstract IPointFeature[] GetFeatures();
    internal ClusterBase(ClusterSettings settings)
    {
      this.FeaturesBoundingBox = new BoundingBox();
      this.settings = settings;
    }

    internal CellRange Rectangle
    {
      get
      {
        return rectangle;
      }
      
      set
      {
        rectangle = value;
      }
    }
    internal BoundingBox FeaturesBoundingBox
    {
      get
      {
        return featuresBoundingBox;
      }
      
      set
      {
        featuresBoundingBox = value;
      }
    }
    internal virtual int NumberOfFeatures
    {
      get
      {
        return numberOfFeatures;
      }
      
      set
      {
        numberOfFeatures = value;
      }
    }
    internal bool HasNoFeatures()
    {
      return this.NumberOfFeatures == 0;
    }

    internal bool IsOnEdge()
    {
      foreach (Direction direction in Enum.GetValues(typeof(Direction)))
      {
        if (this.IsOnEdge(direction))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Example: a cluster size 60 high gives 30 * 0.667 = 20. With the center at Y 90 and the
    /// rectangle bottom at 100, 110 &gt; 100 and Down returns true. A Direction value with no case
    /// returns false.
    /// </summary>
    internal bool IsOnEdge(Direction direction)
    {
      Size size = settings.GetClusterSize(this.NumberOfFeatures);
      switch (direction)
      {
        case Direction.Down:
          return (this.CenterOfGravity.Y + ((size.Height / 2f) * ClusterBase.EdgeFactor)) > this.Rectangle.BottomLeftY;
        case Direction.Up:
          return (this.CenterOfGravity.Y - ((size.Height / 2f) * ClusterBase.EdgeFactor)) < this.Rectangle.TopRightY;
        case Direction.Left:
          // Pinned cells report a left edge whatever their center.
          if (this.IsPinned)
          {
            return true;
          }

          return (this.CenterOfGravity.X - ((size.Width / 2f) * ClusterBase.EdgeFactor)) < this.Rectangle.BottomLeftX;
        case Direction.Right:
          return (this.CenterOfGravity.X + ((size.Width / 2f) * ClusterBase.EdgeFactor)) > this.Rectangle.TopRightX;
      }

      return false;
    }

    internal Cluster ToCluster(IMap map)
    {
      // A single feature gets a rectangle of SingleFeatureSize centered on its center, and this
      // changes the stored Rectangle. Halves use integer division, so a width of 21 spans center -
      // 10 to center + 10.
      if (this.NumberOfFeatures == 1)
      {
        this.Rectangle.BottomLeftX = this.CenterOfGravity.X - (this.settings.SingleFeatureSize.Width / 2);
        this.Rectangle.TopRightX = this.CenterOfGravity.X + (this.settings.SingleFeatureSize.Width / 2);
        this.Rectangle.TopRightY = this.CenterOfGravity.Y - (this.settings.SingleFeatureSize.Height / 2);
        this.Rectangle.BottomLeftY = this.CenterOfGravity.Y + (this.settings.SingleFeatureSize.Height / 2);
      }

      // The offset is the center relative to the rectangle's top-left corner, and Count and
      // Features come from the subclass's data.
      Cluster cluster = new Cluster()
      {
        Rectangle = System.Drawing.Rectangle.FromLTRB(this.Rectangle.BottomLeftX, this.Rectangle.TopRightY, this.Rectangle.TopRightX, this.Rectangle.BottomLeftY), CenterOfGravityOffset = new Point(this.CenterOfGravity.X - this.Rectangle.BottomLeftX, this.CenterOfGravity.Y - this.Rectangle.TopRightY), BoundingBox = this.FeaturesBoundingBox, CenterOfGravityLatLon = map.XYtoLatLon(this.CenterOfGravity.X, this.CenterOfGravity.Y), Count = this.NumberOfFeatures, Features = this.GetFeatures()
      };
      return cluster;
    }
  }
}
