/*
 * A value key that names a feature by a file number and an offset inside that file. Equality,
 * hashing and the string form use only those two fields, so the third private field never affects
 * comparisons. Empty is all zeros and Unknown is uint.MaxValue in both fields.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Identifies a feature by its offset within a data file.
    /// </summary>
    [JSONSerializable]
    [Unobfuscated]
    internal struct FeatureInfo
    {
        [Unobfuscated]
        [Serialize(StopAtVersion = "3.6.0.0")]
        public uint offset;
        [Unobfuscated]
        [Serialize(StopAtVersion = "3.6.0.0")]
        public uint file;

        private uint MONO_WRONG_STRUCT_UNPACKING_WORKAROUND;

        public static readonly FeatureInfo Empty = new FeatureInfo() { file = 0, offset = 0 };
        public static readonly FeatureInfo Unknown = new FeatureInfo() { offset = uint.MaxValue, file = uint.MaxValue };

        public static bool operator ==(FeatureInfo l, FeatureInfo r)
        {
            return l.file == r.file && l.offset == r.offset;
        }

        public static bool operator !=(FeatureInfo l, FeatureInfo r)
        {
            return !(l == r);
        }

        public override int GetHashCode()
        {
            // XOR of the two fields: file 3 with offset 5 gives 6, and so does file 5 with offset
            // 3; equality still tells those apart.
            return (int)(file ^ offset);
        }

        public override bool Equals(object obj)
        {
            if (obj is FeatureInfo)
            {
                return this == (FeatureInfo)obj;
            }
            // Any other object, null included, goes to ValueType.Equals, which returns false for a
            // different type.
            return base.Equals(obj);
        }

        public override string ToString()
        {
            // Offset comes first: offset 7 in file 2 prints as "7_2".
            return offset + "_" + file;
        }
    }
}
