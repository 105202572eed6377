using Zalnetec.Library.Data.Layers;
using System.Collections.Generic;
using System.Linq;

namespace Zalnetec.Library.Data
{
    /// <summary>
    /// Erstellt einen cache von objekten des angegebenen typen.
    /// </summary>
    /// <typeparam name="T">Cached-Objekt-Typ. Es muss die Schnittstelle ICachable implementiert werden.</typeparam>
    public class IdCache<T> : IIdCache where T : class, ICachable
    {
        /// <summary>
        /// Keyed by database ID. The NoId key is always present and maps to null, so Get(NoId)
        /// returns null, All() contains a null entry and Count is at least 1.
        /// </summary>
        private Dictionary<int, T> cache = new Dictionary<int, T>();

        /// <summary>
        /// Konstruktor
        /// </summary>
        public IdCache()
        {
            // Placeholder entry for NoId. Clear restores it.
            cache.Add(LayerObject.NoId, default(T));
        }
        #region Events

        public delegate void ItemsAddedEventHandler(IReadOnlyCollection<T> items);
        public delegate void ItemsRemovedEventHandler(IReadOnlyCollection<T> items);

        public event ItemsAddedEventHandler ItemsAdded;
        public event ItemsRemovedEventHandler ItemsRemoved;

        #endregion

        #region Eventhändler

        protected void OnItemsAdded(IReadOnlyCollection<T> items)
        {
            ItemsAdded?.Invoke(items);
        }

        protected void OnItemsRemoved(IReadOnlyCollection<T> items)
        {
            ItemsRemoved?.Invoke(items);
        }

        #endregion

        /// <summary>
        /// Ermittelt ein Objekt aus dem Cache
        /// </summary>
        /// <param name="id">Die Datenbank-ID</param>
        /// <returns></returns>
        public T Get(int id)
        {
            lock (cache)
            {
                if (cache.ContainsKey(id))
                {
                    return cache[id];
                }
            }

            return default(T);
        }

        /// <summary>
        /// Returns a snapshot copy, including the null placeholder, which callers must filter.
        /// </summary>
        public List<T> All()
        {
            lock (cache)
            {
                return new List<T>(cache.Values);
            }
        }

        /// <summary>
        /// Fügt ein Objekt dem Cache hinzu.
        /// </summary>
        /// <param name="obj">Objekt</param>
        public void Add(T obj) {
          // Wraps the single object so the ItemsAdded event is raised the same way as for a batch.
          Add(new List<T>() { obj });
        }

        /// <summary>
        /// Fügt mehrere Objekte dem Cache hinzu.
        /// </summary>
        /// <param name="objs">Objekte</param>
        public void Add(IEnumerable<T> objs)
        {
            List<T> addedObjects = new List<T>();

            lock (cache)
            {
                // A null sequence returns without raising an event.
                if (objs == null)
                {
                    return;
                }
                foreach (var obj in objs)
                {
                    // An object whose ID is already cached is skipped, not replaced. An object
                    // with NoId is never stored, because the placeholder holds that key.
                    if (!cache.ContainsKey(obj.Id))
                    {
                        cache.Add(obj.Id, obj);
                        addedObjects.Add(obj);
                    }
                }
            }

            // ItemsAdded is raised outside the lock and only with the objects that were actually
            // inserted.
            if (addedObjects.Count > 0)
            {
                OnItemsAdded(addedObjects);
            }
        }

        /// <summary>
        /// Entfernt mehrere Elemente aus dem Cache
        /// </summary>
        /// <param name="objs"></param>
        public void Remove(IEnumerable<T> objs)
        {
            List<T> removedObjects = new List<T>();

            lock (cache)
            {
                if (objs == null)
                {
                    return;
                }
                foreach (var obj in objs)
                {
                    // Matching is by ID only. The event reports the objects passed in, which need
                    // not be the cached instances.
                    if (obj.Id != LayerObject.NoId && cache.ContainsKey(obj.Id))
                    {
                        cache.Remove(obj.Id);
                        removedObjects.Add(obj);
                    }
                }
            }

            if (removedObjects.Count > 0)
            {
                OnItemsRemoved(removedObjects);
            }
        }

        public void Remove(IEnumerable<LayerObject> objs) {
          // Cast<T> throws InvalidCastException during enumeration if an element is not a T.
          Remove(objs.Cast<T>());
        }

        /// <summary>
        /// Entfernt ein Element aus dem Cache.
        /// </summary>
        /// <param name="item">Element</param>
        public void Remove(T item)
        {
          Remove(new List<T>() { item });
        }

        /// <summary>
        /// Entfernt mehrere Schlüssel aus dem Cache
        /// </summary>
        /// <param name="keys"></param>
        public void Remove(IEnumerable<int> keys)
        {
            List<T> removedObjects = new List<T>();
            // Keys are first mapped to the cached instances, then removed through the object
            // overload so that ItemsRemoved is raised.
            lock (cache)
            {
                foreach (int key in keys)
                {
                    if (key != LayerObject.NoId && cache.ContainsKey(key))
                    {
                      removedObjects.Add(cache[key]);
                    }
                }
            }
            Remove(removedObjects);
        }

        /// <summary>
        /// Überprüft, ob der Schlüssel im Cache existiert
        /// </summary>
        /// <param name="id">Schlüssel</param>
        /// <returns>True, wenn der Schlüssel im Cache existiert. Andernfalls false.</returns>
        public bool IsCached(int id)
        {
            lock (cache)
            {
                return cache.ContainsKey(id);
            }
        }

        /// <summary>
        /// Löschen aller im Cache abgelegten Objekte
        /// </summary>
        public void Clear()
        {
            List<T> removedObjects = new List<T>();

            lock (cache)
            {
                foreach (var item in cache.Values)
                {
                    // The null placeholder is left out of the ItemsRemoved event.
                    if (item != null)
                    {
                        removedObjects.Add(item);
                    }
                }
                cache.Clear();
                cache.Add(LayerObject.NoId, default(T));
            }
            if (removedObjects.Count > 0)
            {
                OnItemsRemoved(removedObjects);
            }
        }

        /// <summary>
        /// Anzahl der abgelegten Objekte
        /// </summary>
        public int Count
        {
            get
            {
                // Includes the NoId placeholder, so an empty cache reports 1.
                return cache.Count;
            }
        }
    }
}
