/*
 * Plain data types for cells on a Hilbert curve. HilbertQuad stores a cell's integer X/Y extent,
 * level and curve key. From these it derives the span of keys the cell covers and its corners as
 * latitude/longitude. QuadNode links cells into a four-way tree: it holds four QuadSlot entries,
 * each pairing a prefix with a child node.
 */
namespace NativeInterop
{

    #region structs & classes

    class HilbertQuad
    {
        internal QuadNode Children;
        internal uint MinX;
        internal uint MinY;
        internal uint MaxX;
        internal uint MaxY;
        internal int Level;
        internal ulong Key;

        internal ulong Start { get { return Key; } }
        /// <summary>
        /// Covers 4^Level keys starting at Key: Level 3 gives span 63, so Key 128 ends at 191; at
        /// Level 32 or more the span is the whole ulong range.
        /// </summary>
        internal ulong End
        {
            get
            {
                var span = Level * 2 >= 64 ? ulong.MaxValue : (1ul << (Level * 2)) - 1;
                var v = Key + span;
                // A sum below Key can only come from wrapping past the top, so it becomes
                // ulong.MaxValue.
                return v < Key ? ulong.MaxValue : v;
            }
        }
        /// <summary>
        /// Reads only the low eight bits of Key, so keys 0x105 and 0x5 both yield 5.
        /// </summary>
        public int Quadrant { get { return (int)(Key & 0xFF); } }
        internal Zennetia.SyraLor.BoundingBox Bounds
        {
            get
            {
                return new Zennetia.SyraLor.BoundingBox
                       {
                          P1 = Zennetia.SyraLor.LatLon.FromXY(MinX, MinY),
                          P2 = Zennetia.SyraLor.LatLon.FromXY(MaxX, MaxY)
                       };
            }
        }
    }

    struct QuadSlot
    {
        internal readonly uint Prefix;
        internal readonly QuadNode Child;

        internal QuadSlot(uint prefix, QuadNode child)
        {
            Prefix = prefix;
            Child = child;
        }
    }

    class QuadNode
    {
        internal readonly QuadSlot[] Slots = new QuadSlot[4];

        /// <summary>
        /// Copies exactly the first four entries; a shorter array throws IndexOutOfRangeException
        /// and any extra entries are ignored.
        /// </summary>
        internal void SetSlots(params QuadSlot[] slots)
        {
            for (uint i = 0; i < 4; i++)
            {
                Slots[i] = slots[i];
            }
        }
    }

    #endregion
}
