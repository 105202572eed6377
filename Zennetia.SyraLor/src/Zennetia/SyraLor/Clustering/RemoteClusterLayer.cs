using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Internal;
using System.IO;
using System.Web;
using System.Collections.Specialized;
using NativeInterop;

namespace Zennetia.SyraLor.Clustering
{
	/// <summary>
	/// Cluster layer that gets clusters using the clusters HTTP API.
	/// </summary>
	public class RemoteClusterLayer : IClusterLayer, IDisposable
	{
		private readonly TimeSpan clusterRefreshPeriod = TimeSpan.FromSeconds(60);
		private readonly TimeSpan minCacheExpiryTime = TimeSpan.FromSeconds(5);
		private readonly double clusterPrefetchFactor = 1.2;
		private readonly double tilePrefetchFactor = 1.8;

		private readonly ReaderWriterLock clusterLayerLock;
		private readonly Uri serviceUri;
		private Timer clusterQueryTimer;
		private bool fetchImages;
		private int currentServiceWorldWidth;
		private BoundingBox currentCachedArea;
		private bool disposed;
		private bool queryInProgress;
		private int updateSequence;
		private DateTime currentExpiryDate;
		private Cluster[] clusters;
		private JSONObject userObject;
		private Dictionary<string, Image> icons;
		private Dictionary<string, Image> lastIcons;
		private readonly Deferred waitForNextFetch;

		private ClustersUpdatedDelegate onClustersChanged;


		public RemoteClusterLayer(Uri uri)
		{
			this.clusterLayerLock = new ReaderWriterLock();
			this.serviceUri = uri;
			this.fetchImages = true;
			this.waitForNextFetch = new Deferred();
			this.icons = new Dictionary<string, Image>();
			this.lastIcons = new Dictionary<string, Image>();
			// The first tick is immediate, and later ticks run every 60 s.
			this.clusterQueryTimer = new Timer(ClusterQueryCallback, null, TimeSpan.Zero, clusterRefreshPeriod);
		}

		/// <summary>
		/// Clusters have been updated.
		/// </summary>
		public event ClustersUpdatedDelegate OnClustersChanged
		{
			
			add
			{
				// The delegate is swapped without a lock. If another thread changed it between the
				// read and the exchange, the loop retries with the new value.
				ClustersUpdatedDelegate a = onClustersChanged;
				ClustersUpdatedDelegate b;
				do
				{
					b = a;
					ClustersUpdatedDelegate c = (ClustersUpdatedDelegate) Delegate.Combine(b, value);
					a = Interlocked.CompareExchange(ref onClustersChanged, c, b);
				}
				while (a != b);
			}
			remove
			{
				ClustersUpdatedDelegate a = onClustersChanged;
				ClustersUpdatedDelegate b;
				do
				{
					b = a;
					ClustersUpdatedDelegate c = (ClustersUpdatedDelegate) Delegate.Remove(b, value);
					a = Interlocked.CompareExchange(ref onClustersChanged, c, b);
				}
				while (a != b);
			}
		}


		~RemoteClusterLayer()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			using (new ReaderLockScope(clusterLayerLock))
			{
				// Disposal happens only once, and only while not already disposed.
				if (LockHelpers.TryUpgradeLock(clusterLayerLock, () => !disposed))
				{
					// The timer is disposed only from Dispose(), not from the finalizer.
					if (disposing && this.clusterQueryTimer != null)
					{
						this.clusterQueryTimer.Dispose();
						this.clusterQueryTimer = null;
					}
					this.disposed = true;
				}
			}
		}


		/// <summary>
		/// Set this flag to false if you don't wish to fetch any icons.
		/// </summary>
		public bool FetchImages
		{
			get 
			{
				using (new ReaderLockScope(clusterLayerLock))
				{
					clusterLayerLock.AcquireReaderLock(Timeout.Infinite);
					return fetchImages;
				}
			}
			set 
			{
				using (new ReaderLockScope(clusterLayerLock))
				{
					clusterLayerLock.AcquireWriterLock(Timeout.Infinite);
					fetchImages = value;
				}
			}
		}

		#region Cluster Layer Querying
		
		/// <summary>
		/// Query the SyraLor streaming service.
		/// </summary>
		private void ClusterQueryCallback(object state)
		{
			DoQueryCallback();
		}


		/// <summary>
		/// Contains the main logic for querying.
		/// </summary>
		private void DoQueryCallback()
		{
			using (new ReaderLockScope(clusterLayerLock))
			{
				DateTime queryStart = DateTime.Now;
				LockCookie cookie = new LockCookie();
				// Only one query runs at a time. A tick that finds queryInProgress already set
				// returns here without querying.
				if (!LockHelpers.TryUpgradeLock(clusterLayerLock, () => !queryInProgress, ref cookie)) return;
				// Until BeginGetClusters has stored an area and a world width there is nothing to
				// ask for, so the timer's first tick after construction ends here.
				if (disposed || currentCachedArea == null || currentServiceWorldWidth == 0) return;
				queryInProgress = true;
				clusterLayerLock.DowngradeFromWriterLock(ref cookie);

				Uri myServiceUri = this.serviceUri;
				BoundingBox cachedArea = this.currentCachedArea;
				int cachedWorldWidthPx = this.currentServiceWorldWidth;
				bool fetchImages = this.fetchImages;
				// The lock is released for the HTTP request and icon downloads so that readers are
				// not blocked on the network. The copies above are what the query uses.
				clusterLayerLock.ReleaseLock();

				ClusterSet clusterSet;
				try
				{
					clusterSet = DoGetClustersSync(myServiceUri, cachedArea, cachedWorldWidthPx);
				}
				catch (Exception)
				{
					// A failed request keeps the last clusters; the flag is cleared so that the next
					// tick queries again and releases the waiting callers.
					clusterLayerLock.AcquireWriterLock(Timeout.Infinite);
					queryInProgress = false;
					return;
				}
				Dictionary<string, Image> newImages = new Dictionary<string, Image>();

				if (fetchImages)
				{
					List<WaitHandle> waits = new List<WaitHandle>();

					clusterLayerLock.AcquireReaderLock(Timeout.Infinite);
					foreach (Cluster cluster in clusterSet.Clusters)
					{						
						Image image;
						// Icons from the current or the previous fetch are reused, and only
						// unknown ones are downloaded. An icon is therefore kept only while one of
						// the last two fetches referenced it.
						if (!icons.TryGetValue(cluster.ImageId, out image) && !lastIcons.TryGetValue(cluster.ImageId, out image))
						{
							waits.Add(GetImageAsync(myServiceUri, cluster, newImages));
						}
						if (image != null)
						{
							// Download callbacks write to newImages from other threads, so every
							// write takes this lock.
							lock (newImages)
							{
								newImages[cluster.ImageId] = image;
							}
						}
					}
					clusterLayerLock.ReleaseLock();

					foreach (WaitHandle wait in waits)
					{
						wait.WaitOne();
					}
				}
				clusterLayerLock.AcquireWriterLock(Timeout.Infinite);
				if (disposed) return;
				TimeSpan requestTimespan = DateTime.Now - queryStart;
				this.clusters = clusterSet.Clusters;
				this.userObject = clusterSet.UserObject;
				// The previous icon set becomes the fallback generation, and anything older is
				// dropped.
				this.lastIcons = this.icons;
				this.icons = newImages;
				// For example, ExpiresAfter of 30 s, a request that took 2 s and the 5 s minimum
				// give an expiry 37 s from now.
				this.currentExpiryDate = DateTime.Now + clusterSet.ExpiresAfter + requestTimespan + minCacheExpiryTime;
				// The next query is timed by the server's expiry, and after that it repeats every
				// 60 s. A view that moved to another area or zoom during the query is asked for at once.
				bool areaChanged = this.currentCachedArea != cachedArea || this.currentServiceWorldWidth != cachedWorldWidthPx;
				this.clusterQueryTimer.Change(areaChanged ? TimeSpan.Zero : clusterSet.ExpiresAfter, clusterRefreshPeriod);
				this.updateSequence++;
				this.queryInProgress = false;
				ClustersUpdatedDelegate onClustersChanged = this.onClustersChanged;
				// The listener is read under the lock but invoked after the lock is released.
				clusterLayerLock.ReleaseLock();

				// Deferred BeginGetClusters and BeginRefresh callers are released once the new
				// data is stored.
				waitForNextFetch.Set();
				if (onClustersChanged != null) onClustersChanged();
			}
		}


		/// <summary>
		/// Synchronously queries the cluster server.
		/// </summary>
		private static ClusterSet DoGetClustersSync(Uri serviceUri, BoundingBox boundingBox, int worldWidthPx)
		{
			// it's just easier to construct the query through HttpUtility.ParseQueryString due to awkward escaping.
			NameValueCollection q = HttpUtility.ParseQueryString(serviceUri.Query);

			q["r"] = "clusters";
			q["p1"] = boundingBox.P1.ToString();
			q["p2"] = boundingBox.P2.ToString();
			q["worldpx"] = worldWidthPx.ToString();
			// Parameters already in the service URI are kept, and same-named ones are overwritten.
			serviceUri = new Uri(serviceUri.GetLeftPart(UriPartial.Path) + "?" + q.ToString());

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUri);

		    using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
		    {
                Stream responseStream = response.GetResponseStream();
                var formatter = new InternalJSONFormatter();
                JSONResponse jsonResponse = (JSONResponse)formatter.Deserialize(responseStream);

                if (jsonResponse.errorInfo != null)
                {
                    // An error reported in the JSON body is rethrown as an exception rather than
                    // returned as a result.
                    throw new GeoStreamRPCException("An exception was thrown by the RPC method", jsonResponse.errorInfo.GetRPCException());
                }

                return (ClusterSet)jsonResponse.result;
		    }
		}

		/// <summary>
		/// Asynchronously downloads the icon of a cluster.
		/// </summary>
		private WaitHandle GetImageAsync(Uri serviceUri, Cluster cluster, Dictionary<string, Image> newIcons)
		{
			ManualResetEvent wait = new ManualResetEvent(false);
			NameValueCollection q = HttpUtility.ParseQueryString(serviceUri.Query);

			q["r"] = "image";
			q["imageid"] = cluster.ImageId;
			serviceUri = new Uri( serviceUri.GetLeftPart(UriPartial.Path) + "?" + q.ToString());

			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(serviceUri);
			request.BeginGetResponse(ar =>
				{
					try
					{
						using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(ar))
						{
							// GDI+ may read the image from its stream again when it is drawn, so the icon
							// gets a copy of the data that outlives the response.
							MemoryStream iconData = new MemoryStream();
							response.GetResponseStream().CopyTo(iconData);
							Image image = Image.FromStream(iconData);
							lock (newIcons)
							{
								newIcons[cluster.ImageId] = image;
							}
						}
					}
					catch (Exception)
					{
						// An icon that fails to download is left out; BeginGetImage answers it with an empty image.
					}
					// Signalled after the icon is stored or left out, so the waiter sees it in newIcons.
					wait.Set();
				}, null);
			return wait;
		}



		/// <summary>
		/// Asynchronously get clusters.
		/// </summary>
		/// <param name="bbox">Area to get clusters in.</param>
		public IAsyncResult BeginGetClusters(int worldWidthPx, BoundingBox bbox, AsyncCallback callback, object state)
		{
			return AsyncResult<ClusterSet>.Begin(callback, state, requestCompleted =>
			{
				var cachedArea = bbox.Clone();
				// The view is grown by two factors. The smaller one decides whether the cached
				// area still covers the view. The larger one is what gets downloaded, so small
				// pans stay inside the cache without a new query.
				cachedArea.InflateBy(clusterPrefetchFactor);
				BoundingBox downloadArea = bbox.Clone();
				downloadArea.InflateBy(tilePrefetchFactor);

				LockCookie cookie = new LockCookie();
				if (LockHelpers.TryUpgradeLock(clusterLayerLock, ()=>
                    {
                        // A new query is needed when the zoom (world width) changes or when the
                        // slightly inflated view leaves the cached area.
                        return !disposed && (worldWidthPx != this.currentServiceWorldWidth || !this.currentCachedArea.Contains(cachedArea));
                    }, ref cookie))
				{
					this.currentCachedArea = downloadArea;
					this.currentServiceWorldWidth = worldWidthPx;
					// Fires the query at once instead of waiting for the next period.
					this.clusterQueryTimer.Change(TimeSpan.Zero, clusterRefreshPeriod);
					clusterLayerLock.DowngradeFromWriterLock(ref cookie);
				}
				// TryUpgradeLock leaves the reader lock held either way; the query's writer waits for it.
				clusterLayerLock.ReleaseLock();
				waitForNextFetch.Defer(requestCompleted.SetException, () =>
				{
					using (new ReaderLockScope(clusterLayerLock))
					{
						clusterLayerLock.AcquireReaderLock(Timeout.Infinite);
						// For example, an expiry 2 s away is reported as 5 s.
						TimeSpan validFor = currentExpiryDate - DateTime.Now;
						// Make sure we don't return 0 time, that means infinity instead.
						validFor = TimeSpan.FromSeconds(Math.Max(validFor.TotalSeconds, minCacheExpiryTime.TotalSeconds));
						// return result
						requestCompleted.SetResult(new ClusterSet
                            {
								Clusters = clusters, 
								ExpiresAfter = validFor, 
								UserObject = userObject
							});
					}
				});
			});
		}
		#endregion

		/// <summary>
		/// Get the result from a BeginGetClusters call.
		/// </summary>
		public ClusterSet EndGetClusters(IAsyncResult result)
		{
			return ((AsyncResult<ClusterSet>)result).Result;
		}

		/// <summary>
		/// Get the icon for the specified <paramref name="imageId" />.
		/// </summary>
		public IAsyncResult BeginGetImage(string imageId, AsyncCallback callback, object state)
		{
            using (new ReaderLockScope(clusterLayerLock))
            {
                clusterLayerLock.AcquireReaderLock(Timeout.Infinite);

                Image image;
                if (!icons.TryGetValue(imageId, out image) && !lastIcons.TryGetValue(imageId, out image))
                {
                    // return empty image.
                    image = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                }

                // The icon is answered synchronously from the two cached generations.
                return new SyncResult<Image>(callback, state, image);
            }
		}

		/// <summary>
		/// Get the result from a BeginGetImage call.
		/// </summary>
		public Image EndGetImage(IAsyncResult result)
		{
			return ((SyncResult<Image>)result).Result;
		}

		public IAsyncResult BeginRefresh(AsyncCallback callback, object state)
		{
			return AsyncResult<object>.Begin(callback, state, result =>
			{
				using (new ReaderLockScope(clusterLayerLock))
				{
					clusterLayerLock.AcquireWriterLock(Timeout.Infinite);
					waitForNextFetch.DeferAlways(result.SetException, () => result.SetResult(null));
					clusterQueryTimer.Change(TimeSpan.Zero, clusterRefreshPeriod);
				}
			});
		}

		public void EndRefresh(IAsyncResult result)
		{
			result.AsyncWaitHandle.WaitOne();
		}
	}
}
