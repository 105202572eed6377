using System;
using Zennetia.SyraLor;

namespace NativeInterop
{
    /// <summary>
    /// A tile of a quad tree over the world, written as a location hash. The low 4 bits hold the
    /// depth, the bits above them the quadrant taken at each level (2 bits a level, the first
    /// level highest), so a hash fits in 30 bits and the top 2 bits stay free for markers.
    /// </summary>
    internal struct OriginPoint
    {
        /// <summary>
        /// The deepest level a tile can have.
        /// </summary>
        internal const int MaxDepth = 13;

        private const uint UnknownValue = 0x3FFFFFFFu;

        private readonly uint value;

        /// <summary>
        /// The root tile, covering the whole world.
        /// </summary>
        internal static readonly OriginPoint Empty = new OriginPoint(0u);

        /// <summary>
        /// The tile of a location that is not known.
        /// </summary>
        internal static readonly OriginPoint Unknown = new OriginPoint(UnknownValue);

        private OriginPoint(uint value)
        {
            this.value = value;
        }

        /// <summary>
        /// The deepest tile containing the location.
        /// </summary>
        internal OriginPoint(LatLon location)
        {
            double x = (location.Lon + 180.0) / 360.0;
            double y = (location.Lat + 90.0) / 180.0;
            uint path = 0;
            for (int level = 0; level < MaxDepth; level++)
            {
                x *= 2;
                y *= 2;
                uint xBit = x >= 1 ? 1u : 0u;
                uint yBit = y >= 1 ? 1u : 0u;
                x -= xBit;
                y -= yBit;
                path = (path << 2) | xBit | (yBit << 1);
            }
            value = (path << 4) | MaxDepth;
        }

        /// <summary>
        /// The hash as written to the trie file.
        /// </summary>
        internal uint Value
        {
            get { return value; }
        }

        internal int Depth
        {
            get { return value == UnknownValue ? 0 : (int)(value & 0xF); }
        }

        private uint Path
        {
            get { return value == UnknownValue ? 0 : value >> 4; }
        }

        /// <summary>
        /// The quadrant (0 to 3) taken at the given level, counted from 0 at the root.
        /// </summary>
        internal int QuadrantAt(int level)
        {
            return (int)((Path >> (2 * (Depth - level - 1))) & 3u);
        }

        /// <summary>
        /// The tile at the given depth that contains this one.
        /// </summary>
        internal OriginPoint AncestorAt(int depth)
        {
            if (depth >= Depth)
                return this;
            uint path = Path >> (2 * (Depth - depth));
            return new OriginPoint((path << 4) | (uint)depth);
        }

        /// <summary>
        /// The deepest tile containing both tiles.
        /// </summary>
        internal OriginPoint CommonAncestor(OriginPoint other)
        {
            if (value == UnknownValue || other.value == UnknownValue)
                return Empty;
            int depth = Math.Min(Depth, other.Depth);
            while (depth > 0 && AncestorAt(depth).value != other.AncestorAt(depth).value)
                depth--;
            return AncestorAt(depth);
        }

        public override bool Equals(object obj)
        {
            return obj is OriginPoint && ((OriginPoint)obj).value == value;
        }

        public override int GetHashCode()
        {
            return (int)value;
        }
    }
}
