using System;
using System.Collections.Generic;

namespace Zalnetec.Library.Data {
	/// <summary>
	/// Cached Objekte nach dem Least Recently Used Prinzip
	/// </summary>
	public class DictionaryQueueCache<K, V> where V : class {
		/// <summary>
		/// cachedObjects holds the values and cache holds the same keys in recency order, most
		/// recently used first; both must always contain the same key set.
		/// </summary>
		private IDictionary<K, V> cachedObjects;
		private LinkedList<K> cache;

		private int maxSize;
		/// <summary>
		/// Ermittelt bzw. setzt die maximale Anzahl an Elementen des Caches
		/// </summary>
		public int MaxSize {
			get {
				return maxSize;
			}
			set {
				if (value <= 0) {
					throw new ArgumentOutOfRangeException("Die Größe des Caches muss größer als 0 sein");
				}
				
				maxSize = value; 
				while (cache.Count > maxSize) {
					CheckCacheSize();
				}
			}
		}

		public DictionaryQueueCache(int maxCacheSize) {
			if (maxCacheSize <= 0) {
				throw new ArgumentOutOfRangeException("Die Größe des Caches muss größer als 0 sein");
			}

			cachedObjects = new Dictionary<K,V>();
			cache = new LinkedList<K>();
			maxSize = maxCacheSize;
		}

		/// <summary>
		/// Fügt das Objekt zum übergebenen Schlüssel hinzu, wenn im Index der Schlüssel noch nicht enthalten ist.
		/// </summary>
		public void Add(K key, V value) {
			if (!cachedObjects.ContainsKey(key)) {
				// Eviction runs before insertion, so with MaxSize 3 and 3 entries the tail key is
				// dropped first and the count stays at 3. An existing key is neither replaced nor
				// moved to the front.
				CheckCacheSize();

				cache.AddFirst(key);
				cachedObjects.Add(key, value);
			}
		}

		/// <summary>
		/// Gibt das Objekt des angegebenen Schlüssels zurück, wenn der Schlüssel im Index enthalten ist, andernfalls null.
		/// </summary>
		public V Get(K key) {
			// A missing key yields null, because V is a reference type.
			V item = default(V);
			if (cachedObjects.ContainsKey(key)) {
				item = cachedObjects[key];

				// Moving the key to the front marks it most recently used. LinkedList.Remove
				// searches linearly.
				cache.Remove(key);
				cache.AddFirst(key);
			}

			return item;
		}

		/// <summary>
		/// Löscht alle im Cache enthaltenen Einträge
		/// </summary>
		public void Clear() {
			foreach (KeyValuePair<K, V> p in cachedObjects) {
				if (p.Value is IDisposable) {
					((IDisposable)p.Value).Dispose();
				}
			}
			cachedObjects.Clear();

			cache.Clear();
		}

		private void CheckCacheSize() {
			// Removes at most one entry per call, taken from the tail. An evicted value that
			// implements IDisposable is disposed.
			if (cache.Count >= maxSize) {
				// Wir müssen einen Eintrag löschen
				K key = cache.Last.Value;
				cache.RemoveLast();

				V item = cachedObjects[key];
				cachedObjects.Remove(key);
				if (item is IDisposable) {
					((IDisposable)item).Dispose();
				}
			}
		}
	}
}
