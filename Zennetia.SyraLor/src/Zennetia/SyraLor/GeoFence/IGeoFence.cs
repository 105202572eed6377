using System.Drawing;

namespace Zennetia.SyraLor.GeoFence
{
    /// <summary>
    /// A geo-fence area that can be tested for containment and drawn with its own pen and brush.
    /// </summary>
    public interface IGeoFence
    {
        /// <summary>
        /// The pen used to render the GeoFence when DrawOutline is called
        /// </summary>
        Pen RenderPen { get; set; }
        /// <summary>
        /// The Brush used to render the GeoFence when DrawFill is called
        /// </summary>
        Brush RenderBrush { get; set; }
        /// <summary>
        /// Tests whether is point is contained by the geo-fence.
        /// </summary>
        /// <param name="point">The point to test</param>
        /// <returns>True if the provided point is contained by the geo-fence, otherwise false.</returns>
        bool Contains(LatLon point);
        /// <summary>
        /// Gets the bounding box for this geo-fence
        /// </summary>
        BoundingBox BoundingBox { get; }
    }
}
