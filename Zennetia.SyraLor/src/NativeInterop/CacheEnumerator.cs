/*
 * Wraps the enumerator of a dictionary whose values are CacheNode objects so that callers see the
 * stored payload instead of the node. Key, MoveNext and Reset pass straight through to the wrapped
 * enumerator, and only Entry and Value unwrap the node.
 */
namespace NativeInterop
{
    using System.Collections;

    internal class CacheEnumerator : IDictionaryEnumerator, IEnumerator
    {
        private IDictionaryEnumerator inner;

        internal CacheEnumerator(IDictionaryEnumerator enumerator)
        {
            this.inner = enumerator;
        }

        public DictionaryEntry Entry
        {
            get
            {
                DictionaryEntry entry = this.inner.Entry;
                // Rebuilds the entry with the node's payload so the linked-list fields never reach
                // the caller; the cast throws if a value is not a CacheNode.
                return new DictionaryEntry(entry.Key, ((CacheNode) entry.Value).Value);
            }
        }

        public object Key
        {
            get
            {
                return this.inner.Key;
            }
        }

        public object Value
        {
            get
            {
                return ((CacheNode) this.inner.Value).Value;
            }
        }

        public object Current
        {
            get
            {
                return this.Entry;
            }
        }

        public bool MoveNext()
        {
            return this.inner.MoveNext();
        }

        public void Reset()
        {
            this.inner.Reset();
        }
    }
}
