using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Geocoding.LocationTrieWriting;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    /// <summary>
    /// A quad tree over the locations of a region of the location trie. Each node is a tile; it
    /// keeps the offsets of the locations that go no deeper and up to four child tiles.
    /// </summary>
    internal class LocationTreeNode
    {
        /// <summary>
        /// A location held by the tree: its offset in the underlying data, its tile and its number
        /// range.
        /// </summary>
        internal struct LocationEntry
        {
            internal uint Id;
            internal OriginPoint Origin;
            internal ushort MinLevel;
            internal ushort MaxLevel;
        }

        /// <summary>The tile of this node.</summary>
        public OriginPoint Hash;
        /// <summary>The smallest tile holding all locations of the node.</summary>
        public OriginPoint Origin;
        public ushort MinLevel;
        public ushort MaxLevel;
        /// <summary>The offsets of the locations kept at this node.</summary>
        public List<uint> Offsets = new List<uint>();
        /// <summary>The child tiles, or null for a node that was not split.</summary>
        public List<LocationTreeNode> Children;
        /// <summary>The offset of the node in the written file.</summary>
        public uint FileOffset;
        /// <summary>All locations included in the node.</summary>
        public List<LocationEntry> Locations = new List<LocationEntry>();

        public LocationTreeNode(OriginPoint hash, ushort minLevel, ushort maxLevel)
        {
            Hash = hash;
            Origin = hash;
            MinLevel = minLevel;
            MaxLevel = maxLevel;
        }

        /// <summary>
        /// The offsets of all locations of the node.
        /// </summary>
        public IEnumerable<uint> LocationIds
        {
            get { return Locations.ConvertAll(location => location.Id); }
        }

        /// <summary>
        /// The number of locations of the node.
        /// </summary>
        public int OffsetCount
        {
            get { return Locations.Count; }
        }

        /// <summary>
        /// Adds a location.
        /// </summary>
        public void Include(uint id, OriginPoint origin, ushort minLevel, ushort maxLevel)
        {
            if (Locations.Count == 0)
            {
                Origin = origin;
                MinLevel = minLevel;
                MaxLevel = maxLevel;
            }
            else
            {
                Origin = Origin.CommonAncestor(origin);
                MinLevel = Math.Min(MinLevel, minLevel);
                MaxLevel = Math.Max(MaxLevel, maxLevel);
            }
            Locations.Add(new LocationEntry { Id = id, Origin = origin, MinLevel = minLevel, MaxLevel = maxLevel });
        }

        /// <summary>
        /// Splits the locations into the quad tree below this node.
        /// </summary>
        public void BuildTrie(LocationTrie trie)
        {
            Hash = Origin;
            Build(trie.MaxLocationTreeQuadrantDepth);
        }

        private void Build(int maxDepth)
        {
            Offsets = new List<uint>();
            Children = null;
            Dictionary<int, LocationTreeNode> quadrants = new Dictionary<int, LocationTreeNode>();
            foreach (LocationEntry location in Locations)
            {
                // Locations that go no deeper than this tile stay here.
                if (Hash.Depth >= maxDepth || location.Origin.Depth <= Hash.Depth)
                {
                    Offsets.Add(location.Id);
                    continue;
                }
                int quadrant = location.Origin.QuadrantAt(Hash.Depth);
                LocationTreeNode child;
                if (!quadrants.TryGetValue(quadrant, out child))
                {
                    OriginPoint tile = location.Origin.AncestorAt(Hash.Depth + 1);
                    quadrants[quadrant] = child = new LocationTreeNode(tile, location.MinLevel, location.MaxLevel);
                }
                child.Include(location.Id, location.Origin, location.MinLevel, location.MaxLevel);
            }
            if (quadrants.Count > 0)
            {
                Children = new List<LocationTreeNode>();
                for (int quadrant = 0; quadrant < 4; quadrant++)
                {
                    LocationTreeNode child;
                    if (quadrants.TryGetValue(quadrant, out child))
                    {
                        OriginPoint tile = child.Origin.AncestorAt(Hash.Depth + 1);
                        child.Hash = tile;
                        child.Build(maxDepth);
                        Children.Add(child);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A street name and the location it is found at, as it goes into the location trie.
    /// </summary>
    internal class StreetNameRecord
    {
        /// <summary>The offset of the location in the underlying data.</summary>
        public uint Id;
        public OriginPoint Origin;
        public ushort MinLevel;
        public ushort MaxLevel;
        /// <summary>The search strings of the regions the location lies in.</summary>
        public string[] locationData = new string[0];
        public StreetNameInformation nameInfo;
        /// <summary>Whether the name is a shortened variation of the full name.</summary>
        public bool isPartialMatch;
        /// <summary>The region node the record ends at.</summary>
        public RegionNode parentNode;

        public StreetNameRecord CloneRef()
        {
            return (StreetNameRecord)MemberwiseClone();
        }
    }
}
