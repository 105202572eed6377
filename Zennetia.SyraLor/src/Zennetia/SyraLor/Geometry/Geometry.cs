using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geometry
{
    /// <summary>
    /// The base of the geometric shapes (line strings, polygons).
    /// </summary>
    [JSONSerializable]
    public abstract class Geometry
    {
        /// <summary>
        /// The shape as well-known text.
        /// </summary>
        public abstract string WKT { get; }

        /// <summary>
        /// The smallest box that contains the shape.
        /// </summary>
        public abstract BoundingBox BoundingBox { get; }
    }
}
