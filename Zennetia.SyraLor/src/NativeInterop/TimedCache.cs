/*
 * Holds values by key together with the time each was stored, and treats an entry as absent once
 * Lifetime has passed since it was stored. Dictionary access happens under a lock on the
 * dictionary, while the callbacks run outside that lock.
 */
using System;
using System.Collections.Generic;

namespace NativeInterop
{
    class TimedCache<TKey, TValue>
    {
        Dictionary<TKey, CacheEntry> entries = new Dictionary<TKey, CacheEntry>();
        /// <summary>
        /// Expiry is computed at lookup time, so changing Lifetime also affects entries that are
        /// already stored.
        /// </summary>
        public TimeSpan Lifetime = new TimeSpan(24, 0, 0);

        public TimedCache() { }

        public void ClearAll()
        {
            lock (entries)
                entries.Clear();
        }

        /// <summary>
        /// Storing under an existing key replaces the entry and restarts its clock.
        /// </summary>
        public void Store(TKey key, TValue value)
        {
            CacheEntry entry = new CacheEntry() {
                Value = value,
                StoredAt = DateTimeOffset.UtcNow
            };
            lock (entries)
                entries[key] = entry;
        }

        /// <summary>
        /// Exactly one of the two callbacks runs. An expired entry is removed before onMiss is
        /// called.
        /// </summary>
        public void TryGet(TKey key, Action<TValue> onHit, Action onMiss)
        {
            bool found = false;
            CacheEntry entry = null;
            lock (entries)
                found = entries.TryGetValue(key, out entry);

            // The comparison uses >=, so an entry reaching exactly its Lifetime already counts as
            // expired.
            bool expired = found ? DateTimeOffset.UtcNow >= entry.StoredAt + Lifetime : true;
            bool valid = found && !expired;

            if (valid) {
                onHit(entry.Value);
                return;
            } else if (found) {
                lock (entries)                
                    entries.Remove(key);
            }
            onMiss();
        }

        class CacheEntry
        {
            public TValue Value;
            public DateTimeOffset StoredAt;
        }
    }
}
