namespace Zennetia.SyraLor.Clustering
{
    using System;
    using System.Drawing;
    using System.Xml.Serialization;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Clustering;
    using Zennetia.SyraLor.GeoStream;
    using Zennetia.SyraLor.ImageUtils;
    using Zennetia.SyraLor.Serialization;
    using Zennetia.SyraLor.Internal;
    
    /// <summary>
    ///   Contains a tillable set of clusters with a validity period.
    /// </summary>
    [JSONSerializable]
    public class ClusterSet
    {
        /// <summary>
        ///   The clusters within the view.
        /// </summary>
        [Serialize]
        public Cluster[] Clusters { get; set; }

        /// <summary>
        ///   The time after which the collection of clusters is no longer valid.
        /// </summary>
        [Serialize]
        public TimeSpan ExpiresAfter { get; set; }

        /// <summary>
        ///   This user object will be roundtripped back up in SyraLor.RequestClusters
        /// </summary>
        [Serialize]
        public JSONObject UserObject { get; set; }
    }
    
    /// <summary>
    ///   An easier-to-implement version of SyraLor.ClusterVisualization,
    ///   which also correctly allows for multiple requests at once
    ///   to be handled at once.
    /// </summary>
    public abstract class ClusterVisualization : IClusterVisualization
    {
        private Size size;
        private Image image;
        private Point anchor;


        /// <summary>
        ///   Creates a cluster visualization with default parameters.
        /// </summary>
        public ClusterVisualization() : this(48, 48) { }

        /// <summary>
        ///   Creates a cluster visualization with the given minimum cluster width.
        /// </summary>
        public ClusterVisualization(int minimumClusterWidth, int minimumClusterHeight)
        {
            // The parameterless constructor gives a 48 by 48 minimum.
            MinimumClusterSize = new Size(minimumClusterWidth, minimumClusterHeight);
            // By default the feature uses a cached icon anchored at its centre; SetFeatureImage
            // replaces both the image and the anchor.
            FeatureImage = IconCache.GetIcon(31);
            FeatureImageAnchor = new Point(
                FeatureImage.Size.Width / 2,
                FeatureImage.Size.Height / 2);
        }


        /// <summary>
        ///   The minimum size of a cluster (in pixels).
        /// </summary>
        public virtual Size MinimumClusterSize
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        ///   The maximum size of a feature (in pixels).
        ///   If no feature is present, defaults to MinimumClusterSize.
        /// </summary>
        public virtual Size FeatureSize
        {
            get
            {
                if (FeatureImage != null)
                {
                    // The extents are measured from the anchor, so FeatureSize is doubled to give
                    // a box centred on the anchor. For example, a 20 by 10 image anchored at (5,
                    // 5) spans x from -5 to 15 and y from -5 to 5, which gives 30 by 10.
                    int minX = -FeatureImageAnchor.X;
                    int maxX = minX + FeatureImage.Size.Width;
                    int minY = -FeatureImageAnchor.Y;
                    int maxY = minY + FeatureImage.Size.Height;
                    return new Size((2 * Math.Max(Math.Abs(minX), Math.Abs(maxX))),
                        (2 * Math.Max(Math.Abs(minY), Math.Abs(maxY))));
                }
                // With no feature image the minimum cluster size is used instead.
                return MinimumClusterSize;
            }
        }

        /// <summary>
        ///   The feature image used when clustering individual units.
        /// </summary>
        public Image FeatureImage
        {
            get { return image; }
            protected set { image = value; }
        }

        /// <summary>
        ///   Indicates where on the feature image the unit is.
        /// </summary>
        public Point FeatureImageAnchor
        {
            get { return anchor; }
            protected set { anchor = value; }
        }

        /// <summary>
        ///   Sets the feature image.
        /// </summary>
        public void SetFeatureImage(Image image, Point anchor)
        {
            // Image and anchor are set together because FeatureSize depends on both.
            FeatureImage = image;
            FeatureImageAnchor = anchor;
        }

        /// <summary>
        ///   Gets an image ID for a given cluster. This image ID (string) is
        ///   then returned to the Flex/JS based code, and then this string is
        ///   passed back into GetImage.
        /// </summary>
        public abstract string GetImageId(Cluster cluster);

        /// <summary>
        ///   Gets the image associated with an image ID.
        /// </summary>
        public abstract Image GetImage(string imageId);
    }
}
