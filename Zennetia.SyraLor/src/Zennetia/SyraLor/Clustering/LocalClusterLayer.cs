/*
 * Keeps an in-memory set of point features, clusters them per requested world width and answers
 * bounding-box queries from the cached clusters. A timer starts a world-wide query against the
 * data source every refresh period. The query's continuation replaces the feature array, empties
 * the per-width cache, sets fetchCompletedDeferred and notifies OnClustersChanged subscribers.
 * BeginGetClusters wraps its work in that deferred, then either builds a ClusterIndex for a width
 * not yet cached or queries the existing one. State shared between timer threads and callers is
 * guarded by one reader-writer lock, and readers upgrade to writers only to change it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using NativeInterop;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.DataSources;
using Zennetia.SyraLor.Indexes;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Util;


namespace Zennetia.SyraLor.Clustering
{
	public class LocalClusterLayer : IClusterLayer, IDisposable
	{
		private readonly IClusteringAlgorithm ClusteringAlgorithm;
		private readonly IPointFeatureSource datasource;
		private readonly IClusterVisualization visualization;
		private readonly ClusterSummaryDelegate summaryDelegate;
		private IPointFeature[] features = new IPointFeature[0];
		/// <summary>
		/// Keyed by world width in pixels; each entry holds the clusters computed from the current
		/// features at that width, and the whole cache is cleared whenever new features arrive.
		/// </summary>
		private readonly Dictionary<int,ClusterIndex> clusterCache = new Dictionary<int,ClusterIndex>();

		private Timer RefreshTimer;

		private bool disposed = false;
		/// <summary>
		/// Set while a data-source query is in flight so that overlapping timer ticks do not start
		/// a second query; cleared in both the success and failure paths of the continuation.
		/// </summary>
		private bool refreshing = false;
		private readonly Deferred fetchCompletedDeferred = new Deferred();
		private readonly ReaderWriterLock readerWriterLock = new ReaderWriterLock();

		public LocalClusterLayer (IClusteringAlgorithm algorithm, IPointFeatureSource datasource, ClusterSummaryDelegate summaryDel,IClusterVisualization visualization)
		{
			if (algorithm == null) {
				throw new ArgumentNullException ("algorithm");
			}

			if (datasource == null) {
				throw new ArgumentNullException ("datasource");
			}

			if (visualization == null) {
				throw new ArgumentNullException ("visualization");
			}

			SyraLorLicense.RequireClustering ();

			ClusteringAlgorithm = algorithm;
			this.datasource = datasource;
			this.summaryDelegate = summaryDel;
			this.visualization = visualization;

			// A due time of zero starts the first query at once; later ticks follow the data
			// source's RefreshRate.
			RefreshTimer = new Timer (RefreshTimerElapsed, null, TimeSpan.Zero, this.datasource.RefreshRate);
		}

		~LocalClusterLayer ()
		{
			// The finalizer passes false, so the timer is left alone and only the disposed flag is
			// set.
			Dispose (false);
		}

		private void RefreshTimerElapsed (object unused)
		{
			StartPerformClustering ();
		}

		private void StartPerformClustering ()
		{
			bool startQuery = false;
			using (new ReaderLockScope (readerWriterLock)) {
				// Testing and setting refreshing under the writer lock makes the check atomic
				// between concurrent timer ticks.
				if (LockHelpers.TryUpgradeLock (readerWriterLock, () => !disposed && !refreshing)) {
					refreshing = true;
					startQuery = true;
				}
			}

			if (startQuery) {
				// Queries the whole world so that clusters for any bbox can later be served from
				// memory.
				datasource.BeginQuery (BoundingBox.WorldBounds, ContinuationClusterResultsUpdate, null);
			}
		}
		
		#region IClusterLayer Members

		public event ClustersUpdatedDelegate OnClustersChanged;

		public IAsyncResult BeginGetClusters (int worldWidthPx, BoundingBox bbox, AsyncCallback callback, object state)
		{
			if (!bbox.IsValid) {
				throw new ArgumentOutOfRangeException ("bbox", "Not a valid bounding box");
			}

			// A width of 256 passes and becomes both the width and height of the world map used
			// for clustering; 1 or less is rejected.
			if (worldWidthPx <= 1) {
				throw new ArgumentOutOfRangeException ("worldWidthPx","Must be greater than 1");	
			}
			
			return AsyncResult<ClusterSet>.Begin (callback, state, (ar) => {
				fetchCompletedDeferred.Defer (ar.SetException, () => {
				
					LocalClusterLayer.ClusterIndex existingEntries = null;
					LockCookie cookie = default(LockCookie);
					using (new ReaderLockScope (readerWriterLock)) {
						// The predicate does the cache lookup, and the lock is upgraded only when
						// no index exists yet for this width.
						if (LockHelpers.TryUpgradeLock (readerWriterLock, () => {
							clusterCache.TryGetValue (worldWidthPx, out existingEntries);
							return existingEntries == null;
						}, ref cookie)) {
							// Publishing the empty index before clustering lets a concurrent
							// request for the same width take the FetchNow branch and query this
							// index instead of clustering again. The lock is then downgraded so
							// other readers are not blocked while clustering runs.
							clusterCache [worldWidthPx] = existingEntries = new ClusterIndex ();
							readerWriterLock.DowngradeFromWriterLock (ref cookie);
							ClusterNow (ar, existingEntries, worldWidthPx, bbox);
						} else {
							// The width is already cached, for example a second request at 256
							// after a first at 256, so only the spatial query runs; a request at
							// 512 would build its own index.
							FetchNow (ar, existingEntries, bbox);
						}
					}
				});
				
			});

		}

		//called once the PointFeature cache has been updated
		void ClusterNow (AsyncResult<ClusterSet> asyncResult, ClusterIndex clusters, int worldWidthPx, BoundingBox bbox)
		{
			// An unprojected square map, worldWidthPx on each side, centred on 0,0 at world zoom,
			// gives the algorithm the pixel scale at which features are grouped.
			Map map = new Map (new LatLon (0, 0), worldWidthPx, worldWidthPx, ZoomLevel.World) { Projected = false };
			using (map) {
				IEnumerable<Cluster> clustered = ClusteringAlgorithm.CalculateClusters (map, features, visualization);

				if (summaryDelegate != null) {
					foreach (Cluster c in clustered) {
						// The summary is optional; without a delegate, clusters keep whatever
						// Summary the algorithm set.
						c.Summary = summaryDelegate (c.Features);
					}
				}
				foreach (Cluster c in clustered) {
					c.ImageId = visualization.GetImageId (c);
				}	

				// AddClusters also sets the index's own deferred, which BeginQueryClusters wraps
				// its lookup in.
				clusters.AddClusters (new List<Cluster>(clustered).ToArray ());
				
			}

			FetchNow (asyncResult, clusters, bbox);
		}

		void FetchNow (AsyncResult<ClusterSet> asyncResult, ClusterIndex clusters, BoundingBox bbox)
		{
			clusters.BeginQueryClusters (bbox, delegate(IAsyncResult ar) {
				Cluster[] cla = clusters.EndQueryClusters (ar);
				ClusterSet set;
				// Callers are told the set expires after one refresh period, matching the timer's
				// query interval.
				set = new ClusterSet { Clusters = cla, ExpiresAfter = datasource.RefreshRate };

				asyncResult.SetResult (set);

			}, null);
		}

		public ClusterSet EndGetClusters (IAsyncResult result)
		{
			return ((AsyncResult<ClusterSet>)result).Result;
		}

		public IAsyncResult BeginGetImage (string imageId, AsyncCallback callback, object state)
		{
			Image image = visualization.GetImage (imageId);
			return new SyncResult<Image> (callback, state, image);
		}

		public Image EndGetImage (IAsyncResult result)
		{
			return ((SyncResult<Image>)result).Result;
		}

		public IAsyncResult BeginRefresh (AsyncCallback callback, object state)
		{
			return AsyncResult<object>.Begin (callback, state, delegate(AsyncResult<object> ar) {

				using (new ReaderLockScope (readerWriterLock)) {
					// A timeout of -1 waits without limit for the writer lock.
					LockCookie cookie = readerWriterLock.UpgradeToWriterLock (-1);
					try {
						// Resetting the due time to zero forces an immediate query and restarts
						// the period.
						RefreshTimer.Change (TimeSpan.Zero, datasource.RefreshRate);
						
						// The refresh result is completed through the same deferred that the query
						// continuation sets.
						fetchCompletedDeferred.DeferAlways (ar.SetException, () => ar.SetResult (null));
					} finally {
						readerWriterLock.DowngradeFromWriterLock (ref cookie);
					}
				}
			});
		}
		
		public void EndRefresh (IAsyncResult result)
		{
			((AsyncResult<object>)result).AsyncWaitHandle.WaitOne ();
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}
		

		protected virtual void Dispose (bool disposing)
		{
			using (new ReaderLockScope (readerWriterLock)) {
				// Only the first call passes the !disposed check, so repeated Dispose calls do
				// nothing.
				if (LockHelpers.TryUpgradeLock (readerWriterLock, () => !disposed)) {
					if (disposing && RefreshTimer != null) {
						RefreshTimer.Dispose();
						RefreshTimer = null;
					}
		
					disposed = true;
				}
			}
		}

		#endregion

		private void ContinuationClusterResultsUpdate (IAsyncResult queryResult)
		{
			IEnumerable<IPointFeature> features;
			try {
				features = datasource.EndQuery (queryResult);
			} catch (Exception) {
				// The current features are kept, and the next timer tick can query again.
				using (new ReaderLockScope (readerWriterLock)) {
					LockCookie cookie = readerWriterLock.UpgradeToWriterLock (-1);
					refreshing = false;
					readerWriterLock.DowngradeFromWriterLock (ref cookie);
				}
				fetchCompletedDeferred.Set ();
				return;
			}
			// A null result becomes an empty array; otherwise the sequence is copied into an array
			// once so clustering can read it repeatedly.
			IPointFeature[] featurecache = features == null ? new IPointFeature[0] : new List<IPointFeature> (features).ToArray ();
			ClustersUpdatedDelegate del = null;


			using (new ReaderLockScope (readerWriterLock)) {
				// After disposal the new features are dropped and no subscribers are notified.
				if (LockHelpers.TryUpgradeLock (readerWriterLock, () => !disposed)) {
					this.features = featurecache;
					del = OnClustersChanged;

					// Clearing the cache makes every width re-cluster from the new features on its
					// next request.
					this.clusterCache.Clear ();

					refreshing = false;
				}
			}

			// Set outside the lock, after the features and cache have been replaced.
			fetchCompletedDeferred.Set ();

			if (del != null) {

				//use the OnClustersChanged.GetInvocationList() to invoke each delegate individually so it can
				//be done in an asynchronous fashion
				foreach (ClustersUpdatedDelegate method in del.GetInvocationList ()) {
					//use the delegate.BeginInvoke method to execute the delegates asynchronously
					ClustersUpdatedDelegate handler = method;
					// handler is a per-iteration copy, so each callback ends the invocation it
					// started; the layer is passed as the async state.
					handler.BeginInvoke (delegate(IAsyncResult result) {
						handler.EndInvoke (result);
					}, this);
				}
			}

		}


		//Holds the clusters calculated for one world width to avoid re-calculating
		internal class ClusterIndex
		{
			/// <summary>
			/// Stores each cluster under its bounding box, so GetClusters returns the clusters the
			/// rtree query reports for a requested bbox.
			/// </summary>
			private readonly RTree rtree;
			private readonly Deferred fetchCompletedDeferred;

			internal ClusterIndex()
			{
				rtree = new RTree ();
				fetchCompletedDeferred = new Deferred ();
			}
			
			//puts the clusters in the index
			internal void AddClusters (Cluster[] clusters)
			{
				foreach (Cluster c in clusters) {
					rtree.Insert (new RTreeRect (c.BoundingBox), c);
				}		
				fetchCompletedDeferred.Set ();
			}

			internal IAsyncResult BeginQueryClusters(BoundingBox bbox, AsyncCallback callback, object state)
			{
				return AsyncResult<Cluster[]>.Begin (callback, state, 
					(result) => fetchCompletedDeferred.Defer(result.SetException, () => result.SetResult(GetClusters(bbox))));
			}

			internal Cluster[] EndQueryClusters(IAsyncResult result)
			{
				return ((AsyncResult<Cluster[]>)result).Result;
			}

			//fetch clusters
			private Cluster[] GetClusters (BoundingBox bbox)
			{
				List<Cluster> clusters = new List<Cluster> ();

				// The rtree yields container items; each cluster is read from the data field and
				// cast back.
				rtree.Query (new RTreeRect (bbox), item => clusters.Add ((Cluster)((RTreeContainer)item).data));

				return clusters.ToArray ();
			}
		}
	}
}
