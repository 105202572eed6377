/*
 * Dictionary addressed by two keys, which every member here packs into a Tuple, so a pair finds
 * the same entry only when both parts are equal.
 */
using System;
using System.Collections.Generic;

namespace Zalnetec.Library.Data.Collections
{
    public class TwoKeyDictionary<TKey1, TKey2, TValue> : Dictionary<Tuple<TKey1, TKey2>, TValue> 
    {
        public TValue this[TKey1 key1, TKey2 key2]
        {
            // A missing pair throws just like the base indexer, and Add throws when the pair is
            // already present.
            get { return base[Tuple.Create(key1, key2)]; }
            set { base[Tuple.Create(key1, key2)] = value; }
        }

        public void Add(TKey1 key1, TKey2 key2, TValue value)
        {
            base.Add(Tuple.Create(key1, key2), value);
        }

        public bool ContainsKey(TKey1 key1, TKey2 key2)
        {
            return base.ContainsKey(Tuple.Create(key1, key2));
        }

        public bool TryGetValue(TKey1 key1, TKey2 key2, out TValue value)
        {
            return base.TryGetValue(Tuple.Create(key1, key2), out value);
        }
    }
}
