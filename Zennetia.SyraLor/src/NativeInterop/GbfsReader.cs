/*
 * Reads a binary hierarchical place index from a seekable stream: a four-byte header, a table of
 * per-level start offsets, then variable-length node records that point to their parent, a
 * NUL-terminated UTF-8 name and optional location, link and child offset lists. Searches either
 * scan one level's contiguous records in sequence or walk child lists depth first from a given
 * node, filtering by level and name. After construction, each seek-and-read sequence on the shared
 * stream runs under a single lock. Levels are stored relative to the header's level offset, and
 * the tree walks assume each parent sits one level above its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zennetia.SyraLor;
using System.IO;
using NativeInterop;

namespace NativeInterop
{
    class GbfsReader
    {
        /// <summary>
        /// One decoded node record. Level is the stored three-bit level minus the header's level
        /// offset, Tier is -1 when the record has none, and Links and Children stay null unless the
        /// read that produced the node asked for them.
        /// </summary>
        internal class IndexNode
        {
            public uint Offset;
            public uint ParentOffset;
            public string Name;
            public int Level;
            public BoundingBox Bounds;
            public LatLon Location;
            public int Tier;
            public List<uint> Links;
            public List<uint> Children;
        }

        private const int SupportedFormatVersion = 0;
        private Stream stream;
        private int formatVersion;
        private int levelOffset;
        private int maxLevel;
        /// <summary>
        /// Start offset of each stored level, indexed by relative level plus levelOffset. A final
        /// extra slot holds the stream length, so the range of index k runs from levelStarts[k] up
        /// to levelStarts[k + 1].
        /// </summary>
        private uint[] levelStarts;
        /// <summary>
        /// Guards the shared stream position so that a seek and the reads that follow it are not
        /// interleaved with another thread's.
        /// </summary>
        private object syncRoot = new object();

        public GbfsReader(Stream source)
        {
            this.stream = source;
            source.Seek(0L, SeekOrigin.Begin);
            this.formatVersion = this.stream.ReadByte();
            // The second header byte is skipped.
            this.stream.ReadByte();
            this.levelOffset = this.stream.ReadByte();
            this.maxLevel = this.stream.ReadByte();
            if (this.formatVersion > 0)
            {
                throw new NotSupportedException("The search indexes in an included GBFS file are not supported by this version of SyraLor. Please update to a newer version of SyraLor to use this file.");
            }
            // With levelOffset 2 and maxLevel 3, five start offsets are read for relative levels
            // -2 through 2 at indices 0 to 4, and index 5 receives the stream length as the end
            // sentinel.
            this.levelStarts = new uint[this.levelOffset + this.maxLevel + 1];
            for (int i = 0; i < this.levelOffset + this.maxLevel; i++)
            {
                this.levelStarts[i] = this.ReadUInt32();
            }
            this.levelStarts[this.levelOffset + this.maxLevel] = (uint)stream.Length;
        }

        internal int LevelOffset
        {
            get
            {
                return this.levelOffset;
            }
        }

        internal int MaxLevel
        {
            get
            {
                return this.maxLevel;
            }
        }

        /// <summary>
        /// Walks up the parent chain from the node at offset and collects each name, starting with
        /// the node's own, until a parent offset of zero is reached. The seek skips the two-byte
        /// flags word to land on the parent and name offsets, which are masked as in ReadNode.
        /// </summary>
        public string[] ReadStrings(uint offset)
        {
            List<string> list = new List<string>();
            while (offset > 0u)
            {
                string text;
                lock (this.syncRoot)
                {
                    this.stream.Seek((long)((ulong)(offset + 2u)), SeekOrigin.Begin);
                    offset = this.ReadUInt32() & 1073741823u;
                    uint nameOffset = this.ReadUInt32() & 536870911u;
                    text = this.ReadString(nameOffset);
                }
                list.Add(text);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Reads the start node with its child list (links are skipped, not kept) and returns
        /// matching descendants in depth-first order; the start node itself is not included.
        /// </summary>
        public List<GbfsReader.IndexNode> CollectNodes(uint offset, int fromLevel, int toLevel, uint maxResults, string name, DetailLevel detailLevel, GeocodingCancellation.CancelToken cancelToken)
        {
            List<GbfsReader.IndexNode> list = new List<GbfsReader.IndexNode>();
            uint nextOffset;
            GbfsReader.IndexNode c = this.ReadNode(offset, false, true, out nextOffset);
            this.CollectNodes(c, fromLevel, toLevel, maxResults, name, detailLevel, cancelToken, list);
            return list;
        }

        /// <summary>
        /// Adds each child whose level lies within fromLevel..toLevel and whose name matches. It
        /// descends only while the child's level is above fromLevel, because that child's own
        /// children lie lower; children below fromLevel are neither added nor descended into.
        /// Cancellation ends the loop at this depth, and each caller higher up checks the token
        /// again before its next child.
        /// </summary>
        private void CollectNodes(GbfsReader.IndexNode parent, int fromLevel, int toLevel, uint maxResults, string name, DetailLevel detailLevel, GeocodingCancellation.CancelToken cancelToken, List<GbfsReader.IndexNode> results)
        {
            foreach (uint current in parent.Children)
            {
                if (cancelToken.IsCancelled)
                {
                    break;
                }
                GbfsReader.IndexNode c = this.ReadNodeFull(current);
                if (c.Level >= fromLevel)
                {
                    if (c.Level <= toLevel && this.MatchesName(c, name, detailLevel))
                    {
                        results.Add(c);
                    }
                    if (c.Level > fromLevel)
                    {
                        this.CollectNodes(c, fromLevel, toLevel, maxResults, name, detailLevel, cancelToken, results);
                    }
                }
            }
        }

        /// <summary>
        /// True when ancestor is a proper ancestor of node. It steps up ancestor.Level - node.Level
        /// - 1 parents and then compares the last parent offset. With node at level 1 and ancestor
        /// at level 4, it reads two parents (levels 2 and 3) and checks that the level-3 node's
        /// parent is ancestor.
        /// </summary>
        public bool IsAncestorOf(GbfsReader.IndexNode node, GbfsReader.IndexNode ancestor)
        {
            if (node.Level >= ancestor.Level)
            {
                return false;
            }
            for (int i = node.Level; i < ancestor.Level - 1; i++)
            {
                node = this.ReadNode(node.ParentOffset);
            }
            return node.ParentOffset == ancestor.Offset;
        }

        public List<GbfsReader.IndexNode> Search(int level, uint maxResults, string name, DetailLevel detailLevel, GeocodingCancellation.CancelToken cancelToken)
        {
            return this.SearchLevels(level, level, maxResults, name, detailLevel, cancelToken);
        }

        /// <summary>
        /// Scans levels from toLevel down to fromLevel, reading each level's records back to back
        /// from its start offset up to the next level's start. It stops once maxResults nodes are
        /// collected or the token is cancelled. A level is skipped when its table index would be
        /// negative or when it is at or above maxLevel.
        /// </summary>
        public List<GbfsReader.IndexNode> SearchLevels(int fromLevel, int toLevel, uint maxResults, string name, DetailLevel detailLevel, GeocodingCancellation.CancelToken cancelToken)
        {
            List<GbfsReader.IndexNode> list = new List<GbfsReader.IndexNode>();
            for (int i = toLevel; i >= fromLevel; i--)
            {
                if (list.Count >= maxResults)
                {
                    break;
                }
                if (cancelToken.IsCancelled)
                {
                    break;
                }
                int levelIndex = i + this.levelOffset;
                if (levelIndex >= 0 && i < this.maxLevel)
                {
                    uint nodeOffset = this.levelStarts[levelIndex];
                    uint levelEnd = this.levelStarts[levelIndex + 1];
                    while (nodeOffset < levelEnd && list.Count < maxResults && !cancelToken.IsCancelled)
                    {
                        // The out argument moves nodeOffset past this whole record, including its
                        // link and child lists, onto the next record of the level.
                        GbfsReader.IndexNode c = this.ReadNode(nodeOffset, true, true, out nodeOffset);
                        if (this.MatchesName(c, name, detailLevel))
                        {
                            list.Add(c);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// A null or empty name matches every node. Level1 requires the normalized node name to
        /// start with name using ordinal comparison, Level2 requires equality, and any other detail
        /// level matches everything. name is compared as given, so it must already be normalized to
        /// match.
        /// </summary>
        private bool MatchesName(GbfsReader.IndexNode node, string name, DetailLevel detailLevel)
        {
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }
            if (detailLevel == DetailLevel.Level1)
            {
                return StringUtil.Normalize(node.Name).StartsWith(name, StringComparison.Ordinal);
            }
            return detailLevel != DetailLevel.Level2 || StringUtil.Normalize(node.Name) == name;
        }

        public GbfsReader.IndexNode ReadNode(uint offset)
        {
            uint nextOffset;
            return this.ReadNode(offset, false, false, out nextOffset);
        }

        public GbfsReader.IndexNode ReadNodeWithLinks(uint offset)
        {
            uint nextOffset;
            return this.ReadNode(offset, true, false, out nextOffset);
        }

        public GbfsReader.IndexNode ReadNodeFull(uint offset)
        {
            uint nextOffset;
            return this.ReadNode(offset, true, true, out nextOffset);
        }

        /// <summary>
        /// Decodes the record at offset, or returns null for offset zero. The 16-bit flags word
        /// uses bits 0-2 for the level, bit 7 for tier present, bits 4-6 for the tier, bit 8 for
        /// location present, bit 9 for a child list and bit 10 for a link list. It is followed by
        /// the parent offset (low 30 bits), the name offset (low 29 bits), two bound corners, then
        /// the optional location, links and children in that order.
        /// </summary>
        private GbfsReader.IndexNode ReadNode(uint offset, bool withLinks, bool withChildren, out uint nextOffset)
        {
            if (offset == 0u)
            {
                nextOffset = 0u;
                return null;
            }
            GbfsReader.IndexNode node = new GbfsReader.IndexNode();
            node.Offset = offset;
            lock (this.syncRoot)
            {
                this.stream.Seek((long)((ulong)offset), SeekOrigin.Begin);
                ushort flags = this.ReadUInt16();
                node.Level = (flags & 7);
                node.Level -= this.levelOffset;
                node.ParentOffset = (this.ReadUInt32() & 1073741823u);
                uint nameOffset = this.ReadUInt32() & 536870911u;
                ulong p1 = this.ReadUInt64();
                ulong p2 = this.ReadUInt64();
                node.Bounds = new BoundingBox
                {
                    P1 = new LatLon(p1),
                    P2 = new LatLon(p2)
                };
                if ((flags & 256) > 0)
                {
                    node.Location = new LatLon(this.ReadUInt64());
                }
                node.Tier = -1;
                if ((flags & 128) > 0)
                {
                    node.Tier = (flags & 112) >> 4;
                }
                bool hasLinks = (flags & 1024) > 0;
                bool hasChildren = (flags & 512) > 0;

                // When children are wanted, the link list must still be read even if it is
                // discarded, because the child list follows it in the record.
                if (hasLinks && (withLinks || withChildren))
                {
                    List<uint> list = this.ReadOffsetList();
                    if (withLinks)
                    {
                        node.Links = list;
                    }
                }
                else if (withLinks)
                {
                    node.Links = new List<uint>();
                }

                if (withChildren)
                {
                    if (hasChildren)
                    {
                        node.Children = this.ReadOffsetList();
                    }
                    else
                    {
                        node.Children = new List<uint>();
                    }
                }

                // Captured before the name is read, because ReadString seeks elsewhere in the
                // stream.
                nextOffset = (uint)this.stream.Position;
                node.Name = this.ReadString(nameOffset);
            }
            return node;
        }

        /// <summary>
        /// Reads 32-bit entries until one whose top two bits are 10, which is kept as the last
        /// entry, or until fewer than four bytes remain. Each entry is stored with its top two bits
        /// cleared.
        /// </summary>
        private List<uint> ReadOffsetList()
        {
            List<uint> list = new List<uint>();
            bool done = false;
            while (!done && this.stream.Position + 4L <= this.stream.Length)
            {
                uint entry = this.ReadUInt32();
                if ((entry & 3221225472u) == 2147483648u)
                {
                    done = true;
                }
                entry &= 1073741823u;
                list.Add(entry);
            }
            return list;
        }

        /// <summary>
        /// Reads bytes up to a zero byte or the end of the stream and decodes them as UTF-8; the
        /// terminator is not included.
        /// </summary>
        private string ReadString(uint offset)
        {
            this.stream.Seek((long)((ulong)offset), SeekOrigin.Begin);
            List<byte> list = new List<byte>();
            while (true)
            {
                int value = this.stream.ReadByte();
                if (value <= 0)
                {
                    break;
                }
                list.Add((byte)value);
            }
            return Encoding.UTF8.GetString(list.ToArray(), 0, list.Count);
        }

        /// <summary>
        /// BitConverter decodes in the host's byte order, so stored values are interpreted in that
        /// order.
        /// </summary>
        private ushort ReadUInt16()
        {
            byte[] array = new byte[2];
            stream.Read(array, 0, 2);
            return BitConverter.ToUInt16(array, 0);
        }

        private uint ReadUInt32()
        {
            byte[] array = new byte[4];
            stream.Read(array, 0, 4);
            return BitConverter.ToUInt32(array, 0);
        }

        private ulong ReadUInt64()
        {
            byte[] array = new byte[8];
            stream.Read(array, 0, 8);
            return BitConverter.ToUInt64(array, 0);
        }
    }
}
