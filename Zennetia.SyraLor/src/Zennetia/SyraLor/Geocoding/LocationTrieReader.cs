using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geocoding
{
    /// <summary>
    /// Reader type for reading strongly typed data from a location trie
    /// </summary>
    [Unobfuscated]
    internal class LocationTrieReader
    {
        /// <summary>
        /// Characteristic flags for the index in the reader's stream
        /// </summary>
        public class TrieFlags
        {
            public int MajorVersion;
            public int MinorVersion;

            public bool HasTopLevelSubtries;
            public bool HasSubtreeSubtries;
            public bool HasReferenceExtents;
            public bool HasLeafOffsetMarks;
            public bool LeafOffsetsAreTagged;
            public bool HasNameComponents;

            /// <summary>
            /// Whether the trie has side tries that the search can step into.
            /// </summary>
            public bool IsAccessible
            {
                get { return HasTopLevelSubtries || HasSubtreeSubtries; }
            }
        }

        [Flags]
        internal enum NameComponentKind
        {
            None = 0,
            Level1 = 0x01,
            Level2 = 0x02,
            Level3 = 0x04,
            Level4 = 0x08,
            Level5 = 0x10,
            All = Level1 | Level2 | Level3 | Level4 | Level5,
            Deepest = Level4 | Level5,
        }

        /// <summary>
        /// Only major version 0 is accepted; any newer major version is rejected in ReadFlags,
        /// while the minor version is stored but never checked.
        /// </summary>
        private const int MaxSupportedMajorVersion = 0;
        private Stream _stream;
        private TrieFlags _flags;

        /// <summary>
        /// Constructs a new reader using the specified file stream
        /// </summary>
        /// <param name="stream"></param>
        public LocationTrieReader(Stream stream)
        {
            _stream = stream;
            _flags = ReadFlags();
        }

        /// <summary>
        /// Header layout: byte 0 is the major version, byte 1 the minor version, bytes 2-5 the root
        /// node offset (see RootNodeOffset), and bytes 6-7 the flag word.
        /// </summary>
        private TrieFlags ReadFlags()
        {
            TrieFlags flags = new TrieFlags();
            _stream.Seek(0, SeekOrigin.Begin);

            flags.MajorVersion = _stream.ReadByte();
            flags.MinorVersion = _stream.ReadByte();

            if (flags.MajorVersion > MaxSupportedMajorVersion)
            {
                throw new NotSupportedException("The search indexes in an included GBFS file are not supported by this version of SyraLor. " + 
                    "Please update to a newer version of SyraLor to use this file.");
            }

            // Skips the 4-byte root offset so the flag word is read from byte 6.
            _stream.Seek(4, SeekOrigin.Current);
            ushort flagWord = ReadUShort();

            flags.HasTopLevelSubtries = (flagWord & 1) != 0;
            flags.HasSubtreeSubtries = (flagWord & 2) != 0;
            flags.HasReferenceExtents = (flagWord & 4) != 0;
            flags.HasLeafOffsetMarks = (flagWord & 8) != 0;
            // This bit has the opposite meaning to the others: when it is set, leaf offsets are
            // not tagged.
            flags.LeafOffsetsAreTagged = (flagWord & 16) == 0;
            flags.HasNameComponents = (flagWord & 32) != 0;

            return flags;
        }

        /// <summary>
        /// Gets the byte offset within the file which indicates the location of the root node
        /// </summary>
        public uint RootNodeOffset
        {
            get
            {
                // Seeks on every access, so reading this property moves the shared stream
                // position.
                _stream.Seek(2, SeekOrigin.Begin);
                return ReadUInt();
            }
        }

        /// <summary>
        /// Gets the characteristic flags for this index
        /// </summary>
        public TrieFlags Flags
        {
            get { return _flags; }
        }
        
        /// <summary>
        /// Reads a trie node at the specified offset
        /// </summary>
        /// <param name="offset">The file offset of the trie node. RootNodeOffset gives the valid offset of the root node.</param>
        /// <param name="readReferences">If true, references will be read and returned</param>
        /// <param name="readLeaves">If true, leaves will be read and returned</param>
        /// <param name="readLeavesWithSkipCost">If readLeaves is true, then this determines whether leaves with a skip cost will be read and returned</param>
        /// <returns>The trie node at the given offset</returns>
        public TrieNode ReadTrieNode(uint offset, bool readReferences, bool readLeaves, bool readLeavesWithSkipCost)
        {
            // Node layout is a header word, then ChildCount references, then the leaf list, so
            // leaves can only be reached by passing over every reference first.
            _stream.Seek(offset, SeekOrigin.Begin);

            bool nodeHasLeaves, allLeavesHaveSkipCost;
            TrieNode node = new TrieNode();
            node.ChildCount = ReadTrieNodeChildCount(out nodeHasLeaves, out allLeavesHaveSkipCost);

            // A node whose header says it has no leaves never reads a leaf list, whatever the
            // caller asked for.
            readLeaves &= nodeHasLeaves;

            node.References = new List<TrieReference>();

            for (int i = 0; i < node.ChildCount; i++)
            {
                if (readReferences)
                {
                    node.References.Add(ReadReference());
                }
                else if (readLeaves)
                {
                    ReadPastReference();
                }
                else break;
            }

            if (readLeaves) node.Leaves = ReadTrieLeaves(allLeavesHaveSkipCost, readLeavesWithSkipCost);
            else node.Leaves = new List<TrieLeaf>();

            return node;
        }

        internal class TrieReference
        {
            public uint Offset;
            public string Label;
            public ushort ExtraFirst;
            public ushort ExtraSecond;
            public uint[] ChildOffsets;
            public NameComponentKind NameComponent;
        }

        internal class TrieLeaf
        {
            public uint Offset;
            public bool HasSkipCost;

            public TrieLeaf(uint offset, bool hasSkipCost)
            {
                Offset = offset;
                HasSkipCost = hasSkipCost;
            }
        }

        internal class TrieNode
        {
            public ushort ChildCount;
            public List<TrieReference> References;
            public List<TrieLeaf> Leaves;
        }

        internal class TrieLeafHeader
        {
            public uint SkipCost;
            public uint DataPosition;
        }

        internal class LocationTreeNode
        {
            public List<LocationTreeEntry> Entries;
            public List<uint> Offsets;
        }

        private TrieReference ReadReference()
        {
            // Flag word bits: 0x01 means a location tree pair follows, 0x02 means an inline label,
            // 0x0C holds the inline label byte count, 0xC0 holds the child count minus one, and
            // 0x0700 holds the name component.
            ushort flagWord = ReadUShort();

            string label = ReadReferenceLabel(flagWord, false);
            uint theLeaf = ReadUInt();

            bool hasLocationTree = (flagWord & 1) != 0;
            ushort locationTreeIndex = 0;
            ushort locationTreeCount = 0;

            if (hasLocationTree)
            {
                locationTreeIndex = ReadUShort();
                locationTreeCount = ReadUShort();
            }

            // Two bits give 1 to 4 child offsets; for example, 0xC0 gives (3) + 1 = 4.
            int childCount = ((flagWord & 192) >> 6) + 1;

            uint[] childOffsets = new uint[childCount];

            for (int i = 0; i < childCount; i++)
            {
                childOffsets[i] = ReadUInt();
            }

            NameComponentKind component = ReadNameComponent(flagWord);

            return new TrieReference()
            {
                Offset = theLeaf,
                ExtraFirst = locationTreeIndex,
                ExtraSecond = locationTreeCount,
                Label = label,
                ChildOffsets = childOffsets,
                NameComponent = component
            };
        }
        
        private NameComponentKind ReadNameComponent(ushort flags)
        {
            if (!_flags.HasNameComponents) return NameComponentKind.All;
            // The codes do not follow level order: 0 means Level3, 3 means Level4 and 4 means
            // Level5. Codes 5 to 7 fall back to All.
            switch (flags & 0x0700)
            {
                case 0x100: return NameComponentKind.Level1;
                case 0x200: return NameComponentKind.Level2;
                case 0x300: return NameComponentKind.Level4;
                case 0x400: return NameComponentKind.Level5;
                case 0x000: return NameComponentKind.Level3;
                default: return NameComponentKind.All;
            }
        }

        private void ReadPastReference()
        {
            // This must consume exactly the bytes ReadReference does: the label, a 4-byte leaf
            // offset, an optional 4-byte location tree pair, and 4 bytes per child.
            ushort flagWord = ReadUShort();
            ReadReferenceLabel(flagWord, true);

            long readVolume = 4;

            bool hasLocationTree = (flagWord & 1) != 0;

            if (hasLocationTree) readVolume += 4;

            int childCount = ((flagWord & 192) >> 6) + 1;
            readVolume += childCount*4;

            _stream.Seek(readVolume, SeekOrigin.Current);
        }

        private string ReadReferenceLabel(ushort flags, bool skip)
        {
            bool alphabetChar = (flags & 2) != 0;

            // An inline label always takes 2 bytes in the stream, and only the first utf8length of
            // them are decoded.
            if (alphabetChar)
            {
                int utf8length = (flags & 12) >> 2;
                byte[] utf8Bytes = new byte[2];
                _stream.Read(utf8Bytes, 0, 2);
                return skip ? null : System.Text.Encoding.UTF8.GetString(utf8Bytes, 0, utf8length);
            }

            uint labelOffset = ReadUInt();

            if (skip) return null;

            // The high 8 bits hold the byte length and the low 24 bits hold the absolute offset;
            // for example, 0x05001234 means 5 bytes at 0x1234. Labels must therefore lie within
            // the first 16 MB.
            uint offset = (labelOffset & 0x00FFFFFF);
            int length = (int)((labelOffset & 0xFF000000) >> 24);

            long position = _stream.Position;
            _stream.Position = offset;
            byte[] labelBytes = new byte[length];
            _stream.Read(labelBytes, 0, length);
            // Restores the position so reading continues right after the 4-byte label pointer.
            _stream.Position = position;

            return System.Text.Encoding.UTF8.GetString(labelBytes, 0, length);
        }

        /// <summary>
        /// Reads the header word for a trie node. The count of childs in the node is returned.
        /// </summary>
        /// <returns>The child count</returns>
        private ushort ReadTrieNodeChildCount(out bool nodeHasLeaves, out bool allLeavesHaveSkipCost)
        {
            ushort flags = ReadUShort();

            // A clear top bit means the node has leaves. The low 14 bits give a child count of at
            // most 16383.
            nodeHasLeaves = (flags & 0x8000) == 0;
            allLeavesHaveSkipCost = (flags & 0x4000) > 0;

            flags &= 0x3FFF;

            return flags;
        }

        private List<TrieLeaf> ReadTrieLeaves(bool allLeavesHaveSkipCost, bool allowLeavesWithSkipCost)
        {
            List<TrieLeaf> leaves = new List<TrieLeaf>();

            // A continuation flag: a leaf whose high bit is clear is
            // still added, and then the list ends. A zero word ends the list without adding a
            // leaf.
            bool moreLeavesFollow = true;

            while (moreLeavesFollow)
            {
                uint offsetAndFlag = ReadUInt();

                if (offsetAndFlag == 0) break;

                bool hasSkipCost = (offsetAndFlag & 0x80000000) != 0;

                if (hasSkipCost)
                {
                    offsetAndFlag = offsetAndFlag ^ 0x80000000;
                }

                moreLeavesFollow = hasSkipCost;
                // The node-wide flag marks a leaf as having a skip cost, but it does not extend
                // the list; only the per-leaf bit does that.
                hasSkipCost = hasSkipCost || allLeavesHaveSkipCost;

                TrieLeaf leaf = new TrieLeaf(offsetAndFlag, hasSkipCost);

                // Leaves without a skip cost are put at the front in reverse order of reading, so
                // they always come before leaves that have one.
                if (!leaf.HasSkipCost) leaves.Insert(0, leaf);
                else if (allowLeavesWithSkipCost) leaves.Add(leaf);
            }

            return leaves;
        }

        /// <summary>
        /// Gets information about the trie leaf stored at the specified offset
        /// </summary>
        /// <param name="leafOffset">The file offset of the leaf to obtain.</param>
        /// <param name="isSubtree">Specifies whether the leaf is special leaf belonging to a Subtrie node. Set to false if the index doesn't have subtrees.</param>
        /// <returns>A trie leaf object with informtion about the leaf</returns>
        public TrieLeafHeader ReadTrieLeaf(uint leafOffset, bool isSubtree)
        {
            bool leafCouldHaveSubtrie = TrieCouldHaveSubtrie(isSubtree);
            bool hasSubtrie = leafCouldHaveSubtrie;

            if (_flags.LeafOffsetsAreTagged)
            {
                // When offsets are tagged, bit 30 set means this leaf has no subtrie. The bit is
                // cleared before seeking, leaving the real offset.
                hasSubtrie = hasSubtrie && ((leafOffset & 0x40000000) == 0);
                leafOffset &= 0xBFFFFFFF;
            }

            TrieLeafHeader info = new TrieLeafHeader();

            _stream.Seek(leafOffset, SeekOrigin.Begin);
            // A leaf with a subtrie starts with a 4-byte skip cost; DataPosition always points
            // past it, or at the leaf start when there is none.
            info.SkipCost = hasSubtrie ? ReadUInt() : 0;
            info.DataPosition = (uint)(_stream.Position);
            return info;
        }

        /// <summary>
        /// Gets the locations stored at the specified location tree
        /// </summary>
        /// <param name="nodeOffset">The file offset of the constant location tree</param>
        /// <returns>A list of location nodes stored in the location tree</returns>
        public LocationTreeNode ReadLocationTreeNode(uint nodeOffset)
        {
            List<uint> extraLeaves = new List<uint>();

            var leafList = ReadLocationTreeNode(nodeOffset, (leaf, skipCost) =>
            {
                // Collects every child offset. Returning false never stops the scan, so it runs to
                // the terminator unless a marked candidate is found first.
                extraLeaves.Add(leaf);
                return false;
            });

            return new LocationTreeNode() { Entries = leafList, Offsets = extraLeaves };
        }

        internal class LocationTreeEntry
        {
            public uint DataOffset;
            public uint Key;
            public bool HasExtra;
            public ushort ExtraFirst;
            public ushort ExtraSecond;
        }

        /// <summary>
        /// Gets the locations stored at the specified location tree
        /// </summary>
        /// <param name="nodeOffset">The file offset of the constant location tree</param>
        /// <returns>A list of location nodes stored in the location tree</returns>
        public List<LocationTreeEntry> ReadLocationTreeNode(uint nodeOffset, Func<uint, bool, bool> candidateFunc)
        {
            List<LocationTreeEntry> locations = new List<LocationTreeEntry>();
            _stream.Seek(nodeOffset, SeekOrigin.Begin);

            uint next = ReadUInt();
            bool isCandidate = false;
            bool keepReading = false;
            
            // A list of 32-bit words ends with 0xFFFFFFFF. A word with bit 31 set is an entry
            // followed by its data, and any other word is a child offset passed to candidateFunc.
            while (next != 0xFFFFFFFF)
            {
                if (_flags.LeafOffsetsAreTagged && _flags.HasLeafOffsetMarks)
                {
                    // Top-two-bit marks 01 and 10 both flag a candidate. Only mark 01 is cleared,
                    // so a 10-marked word keeps bit 31 and is read as an entry.
                    uint flags = next & 0xC0000000;
                    isCandidate = flags == 0x40000000 || flags == 0x80000000;

                    if (flags == 0x40000000) next &= 0xBFFFFFFF;
                }

                if ((next & 0x80000000) != 0)
                {
                    LocationTreeEntry node = new LocationTreeEntry();
                    // Key keeps bit 31 set.
                    node.Key = next;
                    node.HasExtra = _flags.HasReferenceExtents;
                    if (node.HasExtra)
                    {
                        node.ExtraFirst = ReadUShort();
                        node.ExtraSecond = ReadUShort();
                    }

                    node.DataOffset = ReadUInt();
                    locations.Add(node);
                }
                else
                {
                    // The callback may read elsewhere in the stream, so the position is restored
                    // before the next word is read.
                    long streamPos = _stream.Position;
                    keepReading = candidateFunc(next, isCandidate);
                    _stream.Seek(streamPos, SeekOrigin.Begin);
                }

                // Reading stops right after a candidate word or when the callback returns true, so
                // any remaining entries are not returned.
                if (isCandidate || keepReading) break;

                next = ReadUInt();
            }

            return locations;
        }

        /// <summary>
        /// Determines whether the trie portion of the flat graph file would have a subtrie at the specified leaf
        /// </summary>
        /// <param name="isSubtree">Determines whether the node is a leaf node of a subtrie</param>
        /// <returns>Should the trie portion of the flat graph file have a subtrie at this location?</returns>
        public bool TrieCouldHaveSubtrie(bool isSubtree)
        {
            return isSubtree ? _flags.HasSubtreeSubtries : _flags.HasTopLevelSubtries;
        }

        /// <summary>
        /// Gets the stream position of the underlying stream being read
        /// </summary>
        public long StreamPosition
        {
            get { return _stream.Position; }
        }

        /// <summary>
        /// Performs a reading action, such as reading a trie node, and then moves the stream position back to where it was prior to the executation of the action
        /// </summary>
        /// <param name="action">The read action</param>
        public void PerformWithoutMovingReader(Action action)
        {
            long position = _stream.Position;
            action();
            // Restores the position even when the action seeks elsewhere, but it is not restored
            // if the action throws.
            _stream.Position = position;
        }

        /// <summary>
        /// Reads a 32-bit integer from the underlying stream, and advances the read position of the underlying stream by 4 bytes.
        /// </summary>
        /// <returns>The unsigned integer read from the current position of the underlying stream</returns>
        private uint ReadUInt()
        {
            byte[] bytes = new byte[4];
            _stream.Read(bytes, 0, 4);
            // BitConverter uses the machine's byte order, so these values come out little-endian
            // only on little-endian hosts.
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Reads a 16-bit integer from the underlying stream, and advances the read position of the underlying stream by 2 bytes.
        /// </summary>
        /// <returns>The unsigned integer read from the current position of the underlying stream</returns>
        private ushort ReadUShort()
        {
            byte[] bytes = new byte[2];
            _stream.Read(bytes, 0, 2);
            return BitConverter.ToUInt16(bytes, 0);
        }
    }
}
