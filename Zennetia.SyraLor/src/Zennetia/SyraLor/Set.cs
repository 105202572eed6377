using System.Collections.Generic;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// An unordered collection of distinct items.
    /// </summary>
    public class Set<T> : HashSet<T>
    {
        public Set()
        {
        }

        public Set(IEnumerable<T> items)
            : base(items)
        {
        }

        public Set(IEqualityComparer<T> comparer)
            : base(comparer)
        {
        }

        /// <summary>
        /// Adds every item of <paramref name="items"/>; items already present are skipped.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            UnionWith(items);
        }

        /// <summary>
        /// Some item of the set (the first enumerated); the default value when it is empty.
        /// </summary>
        public T Any()
        {
            foreach (var item in this)
                return item;
            return default(T);
        }

        /// <summary>
        /// True when the set and <paramref name="items"/> share an item.
        /// </summary>
        public bool Intersects(IEnumerable<T> items)
        {
            return Overlaps(items);
        }

        /// <summary>
        /// A new set of the items both hold.
        /// </summary>
        public Set<T> IntersectionWith(IEnumerable<T> items)
        {
            var result = new Set<T>(this);
            result.IntersectWith(items);
            return result;
        }

        /// <summary>
        /// True when every item of <paramref name="items"/> is in the set.
        /// </summary>
        public bool HasSubset(IEnumerable<T> items)
        {
            return IsSupersetOf(items);
        }

        public T[] ToArray()
        {
            var result = new T[Count];
            CopyTo(result);
            return result;
        }
    }
}
