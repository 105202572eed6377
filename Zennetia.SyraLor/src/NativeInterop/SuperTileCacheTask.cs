/*
 * Runs as a pooled work item that fills the tile cache from one super tile: it slices every
 * sub-tile, then stores each produced image with Tile.CacheTile and marks the super tile as
 * cached. The super tile is held only weakly, so if it has been collected before the job runs, the
 * work is skipped with a warning. Cleanup then drops the super tile from the super-tile cache, at
 * once when caching finished or after thirty seconds otherwise.
 */
using System;
using System.Threading;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop{
	internal class SuperTileCacheTask : WorkerPoolTask {
		private string superTileKey;
		/// <summary>
		/// Weak so the queued task does not keep the super tile alive; the key is copied in the
		/// constructor so logging still works after collection.
		/// </summary>
		private WeakReference superTileRef;
		private bool cleanedUp;
		private bool cached;

		internal SuperTileCacheTask(SuperTile superTile)
			: base (WorkerPoolType.WorkIntensive, GeoStreamSettings.GeoStreamLog, taskTimeout) {
			superTileKey = superTile.CacheKey;
			superTileRef = new WeakReference(superTile);
		}
		private static readonly TimeSpan taskTimeout = TimeSpan.FromSeconds(300);

		public override string RequestKey {
			get {return string.Format("SuperTileCacheTask_{0}",  superTileKey);}
		}

		public override void DoJob() {
			var superTile = (SuperTile)superTileRef.Target;
			if(superTile == null) {
				Logger.Warn("SuperTile {0} had been finalized and wasn't cached", superTileKey);
				return;
			}
			// Skipped when the super tile is already cached, which leaves cached false so Cleanup
			// takes the delayed-removal path.
			if(!superTile.IsCached) {
				SliceSuperTile(superTile);
				CacheSuperTile(superTile);
				cached = true;
				superTile.IsCached = true;
			}
		}

		public override void Cleanup() {
			cleanedUp = true;
			var superTile = (SuperTile)superTileRef.Target;
			if(superTile != null) {
				if(cached)
					Tile.superTileCache.SoftRemove(superTile);
				else {
					var delay = TimeSpan.FromSeconds(30);
					ScheduleRemoval(delay);
				}
			}
		}

		private void ScheduleRemoval(TimeSpan delay) {
			Timer expiryTimer = null;
			expiryTimer = new Timer(
				state => {
					expiryTimer.Dispose();
					var superTile = (SuperTile)superTileRef.Target;
					if(superTile != null)
						Tile.superTileCache.SoftRemove(superTile);
				});

			// The timer is created without a due time and started only here, after expiryTimer is
			// assigned, so the callback can dispose it; the -1 ms period makes it fire once.
			expiryTimer.Change(delay, TimeSpan.FromMilliseconds(-1));
		}

		private void SliceSuperTile(SuperTile superTile) {
			WorkerPool.DoForCurrentTask(
				task => task.Status = RequestStatus.SlicingSuperTile);

			ForEachSubTile(superTile);
		}

		private void CacheSuperTile(SuperTile superTile) {
			WorkerPool.DoForCurrentTask(
				task => {
						task.WorkerPoolType = WorkerPoolType.WaitIntensive;
						task.Status = RequestStatus.CachingSuperTile;
					});

			// This second pass calls GetTile again for each sub-tile and stores only non-null
			// images, keyed by the super tile key and the sub-tile position.
			ForEachSubTile(superTile, (subTile, image) => {
					Tile.CacheTile(
						Tile.BuildTileKey(superTile.CacheKey, subTile.X, subTile.Y), subTile.BasemapLayer,
						superTile.CreationTime, image, superTile.StoreInMemory, superTile.StoreOnDisk);
					subTile.HasPersistentCacheEntry = true;
				});
		}

		private void ForEachSubTile(SuperTile superTile, Action<SubTile, ITileImage> action = null) {
			foreach(var subTile in superTile.SubTiles) {
				bool created;
				var image = superTile.GetTile(subTile, out created);
				if(image != null && action != null)
					action(subTile, image);
			}
		}
	}
}
