/*
 * Builds clusters on demand for a viewport by querying a point data source, clustering the
 * features and tagging each cluster with a summary and an image id, with no cluster cache kept
 * between calls. BeginGetClusters chains two asynchronous steps: the data source query, then
 * clustering inside its callback, which completes the outer result. Images come straight from the
 * visualization, and a refresh only raises OnClustersChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.DataSources;

namespace Zennetia.SyraLor.Clustering
{
	public class TransientClusterLayer : IClusterLayer
	{
		private bool disposed;
		private IClusteringAlgorithm algorithm;
		private IPointFeatureSource datasource;
		private IClusterVisualization visualization;
		private ClusterSummaryDelegate summaryDel;
		
		public event ClustersUpdatedDelegate OnClustersChanged;
		
		public TransientClusterLayer(IClusteringAlgorithm algorithm, IPointFeatureSource datasource, ClusterSummaryDelegate summaryDel, IClusterVisualization visualization)
		{
			if (algorithm == null)
				throw new ArgumentNullException("algorithm");
		    if (datasource == null)
		        throw new ArgumentNullException("datasource");
            if (visualization == null)
                throw new ArgumentNullException("visualization");

            Internal.SyraLorLicense.RequireClustering();

			this.algorithm = algorithm;
		    this.datasource = datasource;
			// May be null, in which case clusters are returned without a summary.
			this.summaryDel = summaryDel; 
			this.visualization = visualization;
		}
		


        #region Dispose
        ~TransientClusterLayer()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only records disposal; repeated calls return early.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;

		    disposed = true;
		}
		#endregion

		public IAsyncResult BeginGetClusters(int worldWidthPx, BoundingBox viewport, AsyncCallback callback, object state)
        {
            return AsyncResult<ClusterSet>.Begin(callback, state, delegate(AsyncResult<ClusterSet> result)
            {
#pragma warning disable 612,618
                // A square map, worldWidthPx on each side, centered at 0,0 and not projected,
                // gives the algorithm the pixel scale to cluster at.
                var map = new Map(new LatLon(0, 0), worldWidthPx, worldWidthPx, ZoomLevel.World){Projected = false};
#pragma warning restore 612,618
				// The algorithm decides the area to query, which can differ from the viewport
				// itself.
				BoundingBox boundsToQuery = algorithm.GetQueryBounds(map, viewport, visualization);
                datasource.BeginQuery(boundsToQuery, delegate(IAsyncResult ar2)
                {
                    var features = new List<IPointFeature>(datasource.EndQuery(ar2));
                    // Features the source returns outside the queried bounds are dropped before
                    // clustering.
                    features.RemoveAll(delegate(IPointFeature feat) { return !boundsToQuery.Contains(feat.Location); });

                    var clusters = new List<Cluster>(algorithm.CalculateClusters(map, features, visualization));
                    // Clusters are computed over the whole query area, but only those whose
                    // bounding box intersects the viewport are returned.
                    clusters.RemoveAll(delegate(Cluster c) { return !c.BoundingBox.Intersects(viewport); });

                    if (summaryDel != null)
                        foreach (var cluster in clusters)
                            cluster.Summary = summaryDel(cluster.Features);
                    
                    foreach (var cluster in clusters)
                        cluster.ImageId = visualization.GetImageId(cluster);

                    // Completing the outer result here, inside the query callback, is what
                    // finishes the asynchronous operation; ExpiresAfter carries the source's
                    // refresh rate.
                    result.SetResult(new ClusterSet{Clusters = clusters.ToArray(), ExpiresAfter = datasource.RefreshRate});
                }, null);
            });
        }

        public ClusterSet EndGetClusters(IAsyncResult result)
        {
            // Throws InvalidCastException if given a result not produced by BeginGetClusters.
            return ((AsyncResult<ClusterSet>)result).Result;
        }

        public IAsyncResult BeginGetImage(string imageId, AsyncCallback callback, object state)
        {
            // The image is fetched synchronously, so the returned result wraps an already known
            // value.
            var getImageResult = visualization.GetImage(imageId);
            return new SyncResult<Image>(callback, state, getImageResult);
        }

        public Image EndGetImage(IAsyncResult result)
        {
            return ((SyncResult<Image>)result).Result;
        }

        public IAsyncResult BeginRefresh(AsyncCallback callback, object state)
        {
            // Copying the delegate first keeps the null check and the call on the same subscriber
            // list.
            var handler = OnClustersChanged;
            if (handler != null)
                handler();

            return new SyncResult<object>(callback, state, null);
        }

        /// <summary>
        /// Nothing to finish, since BeginRefresh does all its work before returning.
        /// </summary>
        public void EndRefresh(IAsyncResult result)
        {
        }
    }
}
