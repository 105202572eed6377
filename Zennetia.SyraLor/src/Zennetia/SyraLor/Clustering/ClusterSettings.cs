using System;
using System.Drawing;

namespace NativeInterop
{
    /// <summary>
    /// The sizes the clustering works with: a grid cell is as big as the smallest cluster, and a
    /// cluster of one feature is as big as the feature's symbol.
    /// </summary>
    internal class ClusterSettings
    {
        private readonly Size minimumClusterSize;
        private readonly Size singleFeatureSize;

        internal ClusterSettings(Size minimumClusterSize, Size featureSize)
        {
            this.minimumClusterSize = new Size(Math.Max(1, minimumClusterSize.Width), Math.Max(1, minimumClusterSize.Height));
            this.singleFeatureSize = featureSize;
        }

        /// <summary>
        /// The size of a grid cell in pixels.
        /// </summary>
        internal Size FeatureGroupSize
        {
            get { return minimumClusterSize; }
        }

        /// <summary>
        /// The size of a cluster holding one feature.
        /// </summary>
        internal Size SingleFeatureSize
        {
            get { return singleFeatureSize; }
        }

        /// <summary>
        /// The size of the symbol of a cluster with the given number of features.
        /// </summary>
        internal Size GetClusterSize(int numberOfFeatures)
        {
            return numberOfFeatures == 1 ? singleFeatureSize : minimumClusterSize;
        }
    }
}
