/*
 * Keeps rendered super tiles in memory under their cache keys, in a lookup map plus one of two
 * eviction structures chosen by how long each tile still has to live. Tiles with more than five
 * minutes left that are not yet cached go to an ordered queue and are also handed to a background
 * task. All other tiles go to a cache capped by size and age. Reads, removals and discards all
 * take the same lock, and DiscardOneSuperTile sheds tiles one at a time.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;

namespace NativeInterop
{
    class SuperTileCache : ISuperTileCache
    {
        private readonly LimitedCache<string, SuperTile> tileLookup;
        private readonly WeightCappedCache<string, SuperTile> shortLivedTiles;
        /// <summary>
        /// Ordered by Expiry, with equal expiries broken by the insertion counter so tiles that
        /// expire together keep their add order.
        /// </summary>
        private readonly PriorityQueue<Pair<int, SuperTile>> longLivedTiles;
        int insertionCounter;
        readonly TimeSpan minimumAge = TimeSpan.FromSeconds(0);
        readonly TimeSpan maximumAge = TimeSpan.FromMinutes(2);
        readonly TimeSpan longLivedThreshold = TimeSpan.FromMinutes(5);
        readonly int maxCacheSize = GeoStreamSettings.TrafficSuperTileMaxCacheSize;
        private readonly object syncRoot = new object();
        private readonly ILogger logger = GeoStreamSettings.GeoStreamLog;

        internal SuperTileCache()
        {
            tileLookup = new LimitedCache<string, SuperTile>();
            shortLivedTiles = CreateShortLivedCache();
            longLivedTiles =
                new PriorityQueue<Pair<int, SuperTile>>(
                    new BinaryOperation<int, Pair<int, SuperTile>, Pair<int, SuperTile>>((a, b) => a.second.Expiry == b.second.Expiry ? (b.first < a.first ? 1 : 0) : (b.second.Expiry < a.second.Expiry ? 1 : 0)));
        }

        private WeightCappedCache<string, SuperTile> CreateShortLivedCache()
        {
            // Every entry weighs 1, so maxCacheSize is a plain count of tiles; entries are aged by
            // local time between zero and two minutes.
            return new WeightCappedCache<string, SuperTile>(minimumAge, maximumAge,
                                                               maxCacheSize,
                                                               new BinaryOperation<int, string, SuperTile>(
                                                                   (a, b) => 1),
                                                               () => DateTime.Now);
        }

        public void Add(SuperTile superTile)
        {
            // Unrendered tiles are rejected with a plain Exception before any state is touched.
            if (!superTile.IsRendered)
                throw new Exception("Tried to add SuperTile to cache that hadn't been rendered");

            string key = superTile.CacheKey;
            // Classified outside the lock because it only reads the tile and the clock.
            bool isLongLived = IsLongLived(superTile);
            lock (syncRoot)
            {
                tileLookup.Set(key,
                                                             superTile);
                if (isLongLived)
                    longLivedTiles.Enqueue(
                        new Pair<int, SuperTile>(insertionCounter++, superTile));
                else
                    shortLivedTiles.Add(key, superTile);
            }

            // The background task is queued after the lock is released, so a busy WorkerPool does
            // not hold up other cache callers.
            if (isLongLived)
            {
                var task = new SuperTileCacheTask(superTile);
                try
                {
                    WorkerPool.AddBackgroundTask(task);
                }
                catch (GeoStreamServerBusyException)
                {
                    logger.Error("SuperTileCache task was rejected due to the background WorkerPool exceeding its maximum permitted queue size.");
                    // The rejection is counted; the tile stays in the cache
                    // either way.
                    GeoStreamStatistics.BackgroundTaskRejected();
                }
            }
        }

        public bool TryGetSuperTile(string key, out SuperTile superTile)
        {
            superTile = null;
            lock (syncRoot)
            {
                SuperTile cached;
                // tileLookup is checked first; shortLivedTiles is only consulted when the lookup
                // misses.
                if (tileLookup.TryGetValue(key, out cached)
                    ||
                    shortLivedTiles.TryGetValue(key, out cached))
                {
                    if (cached.IsStale)
                    {
                        // RemoveSuperTile takes syncRoot again; C# locks are re-entrant on the
                        // same thread, so this nested call does not block.
                        RemoveSuperTile(cached);
                        return false;
                    }
                    superTile = cached;
                    return true;
                }
            }
            return false;
        }

           public void SoftRemove(SuperTile superTile)
            {
                // Only the long-lived queue is touched; the tileLookup entry stays, so
                // TryGetSuperTile can still return the tile.
                lock (syncRoot)
                    longLivedTiles.RemoveAll(a => a.second == superTile);
            }
        private void RemoveSuperTile(SuperTile tile)
        {
            lock (syncRoot)
            {
                if (IsLongLived(tile))
                {
                    SoftRemove(tile);
                }
                else
                {
                    shortLivedTiles.Remove(tile.CacheKey);
                }

                tileLookup.Remove(tile.CacheKey);
            }
        }

        public bool DiscardOneSuperTile()
        {
            if (TryDiscardOne())
            {
                // The collection and finalizer wait run only after a tile was dropped, so a caller
                // looping until false pays nothing once the cache is empty.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                return true;
            }

            return false;
        }

        private bool TryDiscardOne()
        {
            SuperTile tile;
            lock (syncRoot)
            {
                // Long-lived tiles are drained first; the short-lived cache gives up its oldest
                // entry only when the queue is empty, and null means nothing was left.
                if (longLivedTiles.Count > 0)
                    tile = longLivedTiles.Dequeue().second;
                else
                    tile = shortLivedTiles.RemoveOldest();
                if (tile != null)
                    tileLookup.Remove(tile.CacheKey);
            }
            return tile != null;
        }

        private bool IsLongLived(SuperTile tile)
        {
            // Expiry is compared with UtcNow; a tile expiring in 10 minutes that is not IsCached
            // counts as long-lived, while one expiring in 4 minutes, or already cached, does not.
            var remaining = tile.Expiry - DateTime.UtcNow;
            return remaining > longLivedThreshold && !tile.IsCached;
        }
    }
}
