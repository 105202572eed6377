/*
 * One entry in a doubly linked list, holding its key, its payload and the time after which the
 * owning dictionary treats it as expired.
 */
namespace NativeInterop
{
    using System;

    internal class CacheNode
    {
        public CacheNode Previous;
        public CacheNode Next;
        public DateTime Expiry;
        public object Key;
        public object Value;

        public CacheNode(object key, object value, DateTime expiry)
        {
            this.Key = key;
            this.Value = value;
            this.Expiry = expiry;
        }
    }
}
