/*
 * Generic mutable two-field pair with value equality through IEquatable and a hash built from both
 * fields, usable as a dictionary key while its fields stay unchanged.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zennetia.SyraLor
{
    public class Pair<T1, T2> : IEquatable<Pair<T1, T2>>
    {
        public T1 first;
        public T2 second;

        public Pair(T1 a, T2 b)
        {
            this.first = a;
            this.second = b;
        }

        public bool Equals(Pair<T1, T2> other)
        {
            if (other == null)
            {
                return false;
            }

            // A null field equals only null; when this field is set, its own Equals decides,
            // including against null.
            if ((first == null && other.first != null) ||
                (second == null && other.second != null))
            {
                return false;
            }

            return (first == null || first.Equals(other.first)) && (second == null || second.Equals(other.second));
        }

        public override int GetHashCode()
        {
            // XOR gives (a, b) and (b, a) the same hash when types match, and two equal values
            // hash to 0.
            return (first == null ? 0 : first.GetHashCode()) ^ (second == null ? 0 : second.GetHashCode());
        }
    }
}
