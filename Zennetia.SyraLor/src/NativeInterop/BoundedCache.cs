/*
 * Keeps at most a fixed number of key/value pairs and drops the least recently used one when a new
 * key arrives at a full cache. A linked list holds the pairs from most to least recently used. A
 * dictionary maps each key to its list node, so lookups and eviction avoid scanning. Each mutation
 * updates both structures together, and reads through TryGetValue or the indexer getter move the
 * entry to the front.
 */
namespace NativeInterop
{
    using System.Collections;
    using System.Collections.Generic;
    
    internal class BoundedCache<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Maximum entry count; eviction happens when Count equals it.
        /// </summary>
        private readonly int capacity;
        /// <summary>
        /// The front is the most recently used entry, and the back is the next one evicted.
        /// </summary>
        private readonly LinkedList<KeyValuePair<TKey, TValue>> order;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> nodes;
        
        public BoundedCache(int capacity)
        {
            this.capacity = capacity;
            order = new LinkedList<KeyValuePair<TKey, TValue>>();
            nodes = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(capacity);
        }
        
        private void MoveToFront(LinkedListNode<KeyValuePair<TKey, TValue>> node)
        {
            order.Remove(node);
            order.AddFirst(node);
        }
        
        public void Add(TKey key, TValue value)
        {
            if (nodes.ContainsKey(key))
            {
                throw new System.ArgumentException("An item with the same key has already been added.", "key");
            }

            // Example: with capacity 2 holding A then B (B at front), adding C evicts A from the
            // back and leaves C, B.
            if ((nodes.Count == capacity))
            {
                    // The key is read from the tail before the node is unlinked, so its dictionary
                    // entry can be dropped first.
                    nodes.Remove(order.Last.Value.Key);
                    order.RemoveLast();
            }

            nodes.Add(key, order.AddFirst(
                new KeyValuePair<TKey, TValue>(key, value)));
        }
        
        public bool ContainsKey(TKey key)
        {
            // Checking membership does not refresh recency.
            return nodes.ContainsKey(key);
        }
        
        public ICollection<TKey> Keys
        {
            get
            {
                // The order comes from the dictionary, so it need not match the recency order of
                // Values.
                return nodes.Keys;
            }
        }
        
        public bool Remove(TKey key)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (nodes.TryGetValue(key, out node))
            {
                // Find scans the list for an equal pair; because keys are unique, it lands on this
                // key's node.
                order.Remove(order.Find(node.Value));
                nodes.Remove(key);
                return true;
            }
            
            return false;
        }
        
        public bool TryGetValue(TKey key, out TValue value)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (nodes.TryGetValue(key, out node))
            {
                MoveToFront(node);
                value = node.Value.Value;
                return true;
            }
            
            value = default(TValue);
            return false;
        }
        
        public ICollection<TValue> Values
        {
            get
            {
                var values = new TValue[nodes.Count];
                var i = 0;

                foreach (var kvp in order) 
                {
                    values[i++] = kvp.Value;
                }

                return values;
            }
        }
        
        public TValue this[TKey key]
        {
            get
            {
                // A missing key throws from the dictionary; a hit becomes the most recent entry.
                var node = nodes[key];
                MoveToFront(node);
                return node.Value.Value;
            }
            set
            {
                LinkedListNode<KeyValuePair<TKey, TValue>> node;
                // An existing key is unlinked and forgotten first, so Add neither rejects it as a
                // duplicate nor evicts another entry, and the new pair lands at the front.
                if (nodes.TryGetValue(key, out node))
                {
                    order.Remove(node);
                    nodes.Remove(key);
                    Add(key, value);
                }
                else
                {
                    Add(key, value);
                }
            }
        }
        
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }
        
        public void Clear()
        {
            nodes.Clear();
            order.Clear();
        }
        
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Matches by key alone and ignores the pair's value.
            return nodes.ContainsKey(item.Key);
        }
        
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Entries are written most recent first, starting at arrayIndex.
            foreach (var kvp in order) 
            {
                array[arrayIndex++] = kvp;
            }
        }
        
        public int Count
        {
            get
            {
                return nodes.Count;
            }
        }
        
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Remove(item.Key);
        }
        
        /// <summary>
        /// Enumeration walks from most to least recently used and does not reorder entries.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return order.GetEnumerator();
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return order.GetEnumerator();
        }
    }
}
