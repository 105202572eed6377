using System;
using System.Collections.Generic;
using System.Drawing;
using Zennetia.SyraLor.DataSources;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Clustering
{
    /// <summary>
    /// Summarizes the features of a cluster.
    /// </summary>
    public delegate JSONObject ClusterSummaryDelegate(IList<IPointFeature> features);

    /// <summary>
    /// Called when the clusters have been updated.
    /// </summary>
    public delegate void ClustersUpdatedDelegate();

    /// <exclude/>
    enum Direction
    {
        /// <summary>
        /// Only four directions; nothing here allows diagonal moves.
        /// </summary>
        Up,
        Down,
        Left,
        Right,
    }

    /// <summary>
    /// A layer of clustered point features.
    /// </summary>
    public interface IClusterLayer : IDisposable
    {
        /// <summary>
        /// Begins getting the clusters within a bounding box.
        /// </summary>
        IAsyncResult BeginGetClusters(int worldWidthPx, BoundingBox bbox, AsyncCallback callback, object state);
        /// <summary>
        /// Ends getting the clusters.
        /// </summary>
        ClusterSet EndGetClusters(IAsyncResult result);
        /// <summary>
        /// Begins getting the image of a visual.
        /// </summary>
        IAsyncResult BeginGetImage(string visual, AsyncCallback callback, object state);
        /// <summary>
        /// Ends getting the image.
        /// </summary>
        Image EndGetImage(IAsyncResult result);
        /// <summary>
        /// Begins refreshing the layer.
        /// </summary>
        IAsyncResult BeginRefresh(AsyncCallback callback, object state);
        /// <summary>
        /// Ends refreshing the layer.
        /// </summary>
        void EndRefresh(IAsyncResult result);
        /// <summary>
        /// Raised when the clusters change.
        /// </summary>
        event ClustersUpdatedDelegate OnClustersChanged;
    }

    /// <summary>
    /// Defines how clusters are drawn.
    /// </summary>
    public interface IClusterVisualization
    {
        /// <summary>
        /// Gets the id of the image for a cluster.
        /// </summary>
        string GetImageId(Cluster cluster);
        /// <summary>
        /// Gets the image with the given id.
        /// </summary>
        Image GetImage(string imageId);
        /// <summary>
        /// The minimum size of a cluster.
        /// </summary>
        Size MinimumClusterSize { get; }
        /// <summary>
        /// The size of a single feature.
        /// </summary>
        Size FeatureSize { get; }
    }

    /// <summary>
    /// Groups point features into clusters.
    /// </summary>
    public interface IClusteringAlgorithm
    {
        /// <summary>
        /// Calculates the clusters of the features.
        /// </summary>
        IEnumerable<Cluster> CalculateClusters(IMap map, IEnumerable<IPointFeature> features, IClusterVisualization visualization);
        /// <summary>
        /// Gets the bounds to query for features.
        /// </summary>
        BoundingBox GetQueryBounds(IMap map, BoundingBox viewport, IClusterVisualization visualization);
    }

    /// <summary>
    /// Creates a pie chart from a cluster summary.
    /// </summary>
    public delegate PieChart PieChartDelegate(JSONObject summary, int clusterCount);
}
