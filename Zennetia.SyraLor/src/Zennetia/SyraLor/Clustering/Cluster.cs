using System.Drawing;
using Zennetia.SyraLor.DataSources;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Clustering
{
    /// <summary>
    /// A group of point features drawn as one symbol on the map.
    /// </summary>
    [JSONSerializable]
    public class Cluster
    {
        /// <summary>
        /// The screen rectangle of the cluster, in pixels of the map it was built for.
        /// </summary>
        [Serialize]
        public System.Drawing.Rectangle Rectangle { get; set; }

        /// <summary>
        /// The center of gravity of the features, relative to the top left of Rectangle.
        /// </summary>
        [Serialize]
        public Point CenterOfGravityOffset { get; set; }

        /// <summary>
        /// The center of gravity of the features.
        /// </summary>
        [Serialize]
        public LatLon CenterOfGravityLatLon { get; set; }

        /// <summary>
        /// The bounding box of the features.
        /// </summary>
        [Serialize]
        public BoundingBox BoundingBox { get; set; }

        /// <summary>
        /// The number of features.
        /// </summary>
        [Serialize]
        public int Count { get; set; }

        /// <summary>
        /// The id of the image that shows the cluster.
        /// </summary>
        [Serialize]
        public string ImageId { get; set; }

        /// <summary>
        /// A summary of the features, made by the layer's summary delegate.
        /// </summary>
        [OptionalMember]
        [Serialize]
        public JSONObject Summary { get; set; }

        /// <summary>
        /// The features of the cluster; not sent to clients.
        /// </summary>
        public IPointFeature[] Features { get; set; }
    }
}
