/*
 * Maps keys to values through a hashtable of CacheNode objects that are also threaded onto a
 * doubly linked list ordered by use. The most recently used node sits next to the head sentinel
 * and the least recently used next to the tail sentinel. Adding or reading a key moves its node to
 * the front, RemoveOldest takes the node just before the tail, and reading an entry past its
 * expiry removes it and returns null. The hashtable object is the lock for list changes.
 */
namespace NativeInterop
{
    using System;
    using System.Collections;

    internal class ExpiringLruDictionary : IDictionary, ICollection, IEnumerable
    {
        private CacheNode head;
        private CacheNode tail;
        private IDictionary table = new Hashtable();

        public ExpiringLruDictionary()
        {
            // Head and tail are key-less sentinels, so inserting and unlinking never need a null
            // check on neighbours; the list is empty when head.Next is tail.
            this.head = new CacheNode(null, null, DateTime.MaxValue);
            this.tail = new CacheNode(null, null, DateTime.MaxValue);
            this.head.Next = this.tail;
            this.tail.Previous = this.head;
        }

        public void Add(object key, object value)
        {
            // Add uses a fixed 1000-day lifetime, so entries made through it practically never
            // expire by time.
            this.AddWithExpiry(key, value, TimeSpan.FromDays(1000.0));
        }

        public void AddWithExpiry(object key, object value, TimeSpan timeToLive)
        {
            lock (this.table)
            {
                // Expiry is taken from the local clock at insertion; for example, a 30-minute time
                // to live added at 10:00 counts as expired on a read after 10:30.
                CacheNode d = new CacheNode(key, value, DateTime.Now.Add(timeToLive));
                this.table[key] = d;
                // The new node is linked in right after head, which makes it the most recently
                // used entry.
                d.Next = this.head.Next;
                d.Previous = this.head;
                this.head.Next.Previous = d;
                this.head.Next = d;
            }
        }

        public void Clear()
        {
            this.table.Clear();
            this.head = new CacheNode(null, null, DateTime.MaxValue);
            this.tail = new CacheNode(null, null, DateTime.MaxValue);
            this.head.Next = this.tail;
            this.tail.Previous = this.head;
        }

        public bool Contains(object key)
        {
            return this.table.Contains(key);
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return new CacheEnumerator(this.table.GetEnumerator());
        }

        public bool IsFixedSize
        {
            get
            {
                return this.table.IsFixedSize;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.table.IsReadOnly;
            }
        }

        public ICollection Keys
        {
            get
            {
                return this.table.Keys;
            }
        }

        public void Remove(object key)
        {
            lock (this.table)
            {
                // The hashtable indexer returns null for a missing key, so removing an absent key
                // does nothing.
                CacheNode d = (CacheNode) this.table[key];
                if (d != null)
                {
                    d.Previous.Next = d.Next;
                    d.Next.Previous = d.Previous;
                    this.table.Remove(key);
                }
            }
        }

        public ICollection Values
        {
            get
            {
                // Builds a new list of payloads, so the result is a snapshot in hashtable order,
                // and no expiry is checked here.
                ArrayList list = new ArrayList(this.table.Count);
                foreach (CacheNode d in this.table.Values)
                {
                    list.Add(d.Value);
                }
                return list;
            }
        }

        public object this[object key]
        {
            get
            {
                CacheNode d = (CacheNode) this.table[key];
                if (d != null)
                {
                    // An expired entry is removed on read and reported exactly like a missing key,
                    // so callers cannot tell expiry from absence.
                    if (d.Expiry < DateTime.Now)
                    {
                        this.Remove(key);
                        return null;
                    }
                    // Unlinks the node and relinks it after head, marking it most recently used;
                    // this keeps RemoveOldest pointing at the entry least recently read or added.
                    lock (this.table)
                    {
                        d.Previous.Next = d.Next;
                        d.Next.Previous = d.Previous;
                        d.Next = this.head.Next;
                        d.Previous = this.head;
                        this.head.Next.Previous = d;
                        this.head.Next = d;
                    }
                    return d.Value;
                }
                return null;
            }
            set
            {
                // Setting an existing key only swaps the payload, leaving its expiry and list
                // position unchanged; a new key goes through Add with the 1000-day lifetime.
                if (this.table.Contains(key))
                {
                    ((CacheNode) this.table[key]).Value = value;
                }
                else
                {
                    this.Add(key, value);
                }
            }
        }

        public void CopyTo(Array array, int index)
        {
            IDictionaryEnumerator enumerator = this.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Each entry is written as a DictionaryEntry with its unwrapped value, in
                // hashtable order rather than recency order.
                array.SetValue(enumerator.Entry, index++);
            }
        }

        public int Count
        {
            get
            {
                return this.table.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return this.table.IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get
            {
                return this.table.SyncRoot;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new CacheEnumerator(this.table.GetEnumerator());
        }

        public object RemoveOldest()
        {
            object value = null;
            lock (this.table)
            {
                // Both checks detect an empty list, where the node before tail is the head
                // sentinel.
                if (this.tail.Previous != null && !ReferenceEquals(this.tail.Previous, this.head))
                {
                    value = this.tail.Previous.Value;
                    this.table.Remove(this.tail.Previous.Key);
                    // The victim's predecessor is linked to tail first, because the next line
                    // still reads the victim through tail.Previous to find that predecessor;
                    // swapping the two lines would link tail to the wrong node.
                    this.tail.Previous.Previous.Next = this.tail;
                    this.tail.Previous = this.tail.Previous.Previous;
                }
            }
            return value;
        }

        internal bool IsListConsistent()
        {
            // Walks forward from head and returns false at the first node whose successor does not
            // point back to it; it succeeds only if the walk ends at the current tail sentinel.
            CacheNode d = this.head;
            while (d.Next != null)
            {
                if (!ReferenceEquals(d.Next.Previous, d))
                {
                    return false;
                }
                d = d.Next;
            }
            return ReferenceEquals(d, this.tail);
        }
    }
}
