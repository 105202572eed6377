using System;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geocoding.LocationTrieWriting
{
    /// <summary>
    /// A location trie being built for writing: street names in a trie whose terminals are
    /// regions, each region holding a quad tree of the locations of the name.
    /// </summary>
    internal class LocationTrie
    {
        public LocationTrie()
        {
            RootNode = new TrieBranch();
            RegionTreeRegionCountThreshold = 16;
            FullLocationTreeOffsetCountThreshold = 64;
            MaxLocationTreeQuadrantDepth = OriginPoint.MaxDepth;
        }

        /// <summary>The root of the name trie.</summary>
        public TrieBranch RootNode { get; set; }

        /// <summary>The length of the written trie; set while writing.</summary>
        public uint DataLength { get; set; }

        /// <summary>The length of the data the location offsets point into.</summary>
        public long UnderlyingDataLength { get; set; }

        public bool IncludeNumberRangeInLocationTreeNodes { get; set; }
        public bool IncludesRegionTries { get; set; }
        public bool HasNameComponentInformation { get; set; }

        /// <summary>Location trees are written in full only down to this depth.</summary>
        public int MaxLocationTreeQuadrantDepth { get; set; }

        /// <summary>A region with this many distinct region names gets its own trie.</summary>
        public int RegionTreeRegionCountThreshold { get; set; }

        /// <summary>Regions with this many locations get a full location tree; negative: never.</summary>
        public int FullLocationTreeOffsetCountThreshold { get; set; }

        /// <summary>
        /// The regions the name trie ends at, each once, in trie order.
        /// </summary>
        public List<RegionNode> AllLeaves
        {
            get
            {
                List<RegionNode> leaves = new List<RegionNode>();
                Set<RegionNode> seen = new Set<RegionNode>();
                CollectLeaves(RootNode, leaves, seen);
                return leaves;
            }
        }

        private static void CollectLeaves(TrieBranch branch, List<RegionNode> leaves, Set<RegionNode> seen)
        {
            if (branch == null)
                return;
            foreach (Pair<RegionNode, bool> terminal in branch.Terminals)
            {
                if (seen.Add(terminal.first))
                    leaves.Add(terminal.first);
            }
            foreach (StreetNameNode edge in branch.Edges)
                CollectLeaves(edge.childNode, leaves, seen);
        }

        /// <summary>
        /// Builds the region tries and location trees of all regions.
        /// </summary>
        public void FinalizeForWriting()
        {
            foreach (RegionNode leaf in AllLeaves)
                leaf.BuildTrie(this);
        }

        /// <summary>
        /// Whether a region with this many locations gets a full location tree.
        /// </summary>
        public bool ShouldWriteFullLocationTree(int offsetCount)
        {
            return LocationTrieFileWriter.LeafWriter.ReachesFullTreeThreshold(offsetCount, this);
        }

        /// <summary>
        /// Stops writing: the trie cannot be written.
        /// </summary>
        public static void Abort(string message)
        {
            throw new InvalidOperationException(message);
        }

        /// <summary>
        /// The names a street can be searched by: the base name with every selection of the
        /// other components, in name order. With includeWithoutBasename, also the selections
        /// without the base name.
        /// </summary>
        public static IEnumerable<StreetNameInformation> CreateSearchStringsFromNameInfo(StreetNameInformation nameInfo, bool includeWithoutBasename)
        {
            List<StreetNameInformation.NameComponent> optional = new List<StreetNameInformation.NameComponent>();
            foreach (StreetNameInformation.NameComponent component in StreetNameInformation.OrderedComponents)
            {
                if (component != StreetNameInformation.NameComponent.Basename && nameInfo.GetNameComponent(component).Length > 0)
                    optional.Add(component);
            }
            bool hasBasename = nameInfo.GetNameComponent(StreetNameInformation.NameComponent.Basename).Length > 0;

            List<StreetNameInformation> result = new List<StreetNameInformation>();
            // The full set of components comes first.
            for (int mask = (1 << optional.Count) - 1; mask >= 0; mask--)
            {
                foreach (bool withBasename in new[] { true, false })
                {
                    if (!withBasename && (!includeWithoutBasename || mask == 0))
                        continue;
                    if (withBasename && !hasBasename && mask == 0)
                        continue;
                    StreetNameInformation variation = new StreetNameInformation();
                    for (int i = 0; i < optional.Count; i++)
                    {
                        if ((mask & (1 << i)) != 0)
                            variation.SetNameComponentPreservingSpacing(optional[i], nameInfo.GetNameComponent(optional[i]));
                    }
                    if (withBasename)
                        variation.SetNameComponentPreservingSpacing(StreetNameInformation.NameComponent.Basename, nameInfo.GetNameComponent(StreetNameInformation.NameComponent.Basename));
                    if (!variation.IsEmpty && !result.Contains(variation))
                        result.Add(variation);
                }
            }
            return result;
        }
    }
}
