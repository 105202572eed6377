using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding.LocationTrieWriting;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    internal class TrieBranch
    {
        public List<StreetNameNode> Edges;
        public List<Pair<RegionNode, bool>> Terminals;
        public uint FileOffset;

        public TrieBranch()
        {
            Edges = new List<StreetNameNode>();
            Terminals = new List<Pair<RegionNode, bool>>();
        }

        /// <summary>
        /// Adds a location to its corresponding Name node
        /// </summary>
        public void AddEntry(StreetNameRecord locRef, int letterPos = 0)
        {
            // Drops the first letterPos characters already consumed by the edges above this
            // branch.
            StreetNameInformation nameInfo = locRef.nameInfo.TruncateToLength(letterPos);

            // Nothing is left to match, so the region ends here as a terminal.
            if (nameInfo.IsEmpty)
            {
                PairWithLocationType(locRef.parentNode, locRef.isPartialMatch);
                return;
            }

            // Edges are kept in alphabetic order
            string searchPrefix = nameInfo.GetNameComponent(nameInfo.FirstNonEmptyComponent);
            char firstLetter = searchPrefix[0];

            if (Edges.Count == 0)
            {
                AddToList(0, nameInfo, locRef);
                return;
            }

            for (int i = 0; i < Edges.Count; i++)
            {
                string sch = Edges[i].name;
                // Ordinal char comparison: a positive value means the edge sorts after the new
                // letter.
                int firstLetterDiff = sch[0].CompareTo(firstLetter);

                // More checks are needed if firstLetter is the same as 
                // the first letter of the edge name.
                if (firstLetterDiff == 0)
                {
                    // Among edges with the same first letter, the name component decides the
                    // order.
                    int totalCaretDiff = nameInfo.FirstNonEmptyComponent - Edges[i].component;
                    bool lookingChildIsLast = i == Edges.Count - 1 || Edges[i + 1].name[0].CompareTo(firstLetter) != 0;

                    // Equal amount of caret position. Caret is on the same component
                    if (totalCaretDiff == 0)
                    {
                        // Checking if the edge name is a prefix of our search string
                        if (searchPrefix.StartsWith(sch, StringComparison.Ordinal))
                        {
                            // The edge name is fully consumed, so the caret moves past it into the
                            // edge's child.
                            Edges[i].Merge(locRef, letterPos + sch.Length);
                            break;
                        }
                        else
                        {
                            // Only part of the edge name is shared, branch off at the common prefix
                            SplitFromExistingChild(i, searchPrefix, locRef, letterPos);
                            break;
                        }
                    }
                    // Caret has moved along from last check or are on the last child
                    else if (totalCaretDiff > 0 || lookingChildIsLast)
                    {
                        AddLocationToChild(totalCaretDiff, i, nameInfo, locRef);
                        break;
                    }
                }
                else if (firstLetterDiff > 0 || i == Edges.Count - 1)
                {
                    AddLocationToChild(firstLetterDiff, i, nameInfo, locRef);
                    break;
                }
            }
        }

        /// <summary>
        /// When we're prefix matching we want to go to the correct position.
        /// </summary>
        private void AddLocationToChild(int caretcompare, int childIterator, StreetNameInformation nameInfo, StreetNameRecord locRef)
        {
            // Added before or after current index
            int posAddition = caretcompare > 0 ? childIterator : childIterator + 1;
            AddToList(posAddition, nameInfo, locRef);
        }

        /// <summary>
        /// Adds a new name node at the given position and continues the chain with the rest of the name
        /// </summary>
        private void AddToList(int index, StreetNameInformation nameInfo, StreetNameRecord locRef)
        {
            StreetNameInformation.NameComponent nameType = nameInfo.FirstNonEmptyComponent;
            // The remainder holds the components after nameType and is continued in a fresh child
            // chain.
            StreetNameInformation nameInfoRemainder = nameInfo.ClearComponentsThrough(nameType);
            string newCurrentPrefix = nameInfo.GetNameComponent(nameType);
            TrieBranch childBranch = new TrieBranch();

            // >255 is an edge case but it must be handled
            bool nameNodeTooLarge = newCurrentPrefix.Length > 255;
            // Get at most first 255 chars to store on the name node
            string locNodePrefix = nameNodeTooLarge ? newCurrentPrefix.Substring(0, 255) : newCurrentPrefix;

            if (!nameNodeTooLarge)
            {
                if (!nameInfoRemainder.IsEmpty)
                {
                    // Index 0 is right because the child branch is new and empty.
                    childBranch.AddToList(0, nameInfoRemainder, locRef);
                }
                else
                {
                    childBranch.PairWithLocationType(locRef.parentNode, locRef.isPartialMatch);
                }
            }
            else
            {
                // Keep the leftover string for the next name node in the chain
                nameInfoRemainder.SetNameComponentPreservingSpacing(nameType, newCurrentPrefix.Substring(255));
                childBranch.AddToList(0, nameInfoRemainder, locRef);
            }

            StreetNameNode child = new StreetNameNode();
            child.childNode = childBranch;
            child.name = locNodePrefix;
            child.components = new OriginPoint[] { locRef.Origin };
            child.MinLevel = locRef.MinLevel;
            child.MaxLevel = locRef.MaxLevel;
            child.component = nameType;
            Edges.Insert(index, child);
        }

        /// <summary>
        /// Pairs a region with whether it is only a partial match; full matches take precedence
        /// </summary>
        private void PairWithLocationType(RegionNode region, bool isPartialMatch)
        {
            // Each region appears at most once; partial matches sit at the front and full matches
            // at the back.
            int existingIndex = Terminals.FindIndex(p => p.first == region);

            if (existingIndex >= 0)
            {
                // Upgrading partial to full moves the pair to the end, keeping partial entries
                // before full ones.
                if (Terminals[existingIndex].second && !isPartialMatch)
                {
                    Pair<RegionNode, bool> existing = Terminals[existingIndex];
                    existing.second = false;
                    Terminals.RemoveAt(existingIndex);
                    Terminals.Add(existing);
                }

                return;
            }

            Pair<RegionNode, bool> pair = new Pair<RegionNode, bool>(region, isPartialMatch);

            if (isPartialMatch)
            {
                Terminals.Insert(0, pair);
            }
            else
            {
                Terminals.Add(pair);
            }
        }

        /// <summary>
        /// Splits an existing name node at the prefix it shares with the new search string
        /// and adds the location below the shared part
        /// </summary>
        private void SplitFromExistingChild(int childIterator, string newPrefixString, StreetNameRecord locRef, int prefixStart)
        {
            string oldPrefix = Edges[childIterator].name;
            string commonPrefix = ComputeLargestCommonPrefix(newPrefixString, oldPrefix);

            StreetNameNode splitOldNode = Edges[childIterator];
            TrieBranch newBranch = new TrieBranch();
            StreetNameNode newSearchNode = new StreetNameNode();
            newSearchNode.childNode = newBranch;
            newSearchNode.name = commonPrefix;
            // The shared node covers the tiles and level range of both the old edge and the new
            // location.
            newSearchNode.components = MergeTiles(locRef.Origin, splitOldNode.components);
            newSearchNode.MinLevel = Math.Min(locRef.MinLevel, splitOldNode.MinLevel);
            newSearchNode.MaxLevel = Math.Max(locRef.MaxLevel, splitOldNode.MaxLevel);
            // The split only happens when the old edge and the new name are on the same component.
            newSearchNode.component = splitOldNode.component;

            // Modify old node
            splitOldNode.name = splitOldNode.name.Substring(commonPrefix.Length);

            newBranch.Edges.Add(splitOldNode);

            // Set to start adding after the prefix
            newBranch.AddEntry(locRef, prefixStart + commonPrefix.Length);

            // Replace the original node in this position
            Edges[childIterator] = newSearchNode;
        }

        /// <summary>
        /// The largest common prefix between two strings
        /// </summary>
        private string ComputeLargestCommonPrefix(string st1, string st2)
        {
            int compareCount = Math.Min(st1.Length, st2.Length);

            for (int i = 0; i < compareCount; i++)
            {
                if (st1[i] != st2[i])
                {
                    return st1.Substring(0, i);
                }
            }

            // One string is a prefix of the other (or the same)
            return st1.Substring(0, compareCount);
        }

        /// <summary>
        /// Adds a tile to a set of tiles, collapsing them into their common ancestor when they cover enough of it
        /// </summary>
        public static OriginPoint[] MergeTiles(OriginPoint tile, OriginPoint[] tiles)
        {
            // tiles must hold at least one element; an empty array throws here.
            OriginPoint merged = tiles[0];

            for (int i = 1; i < tiles.Length; i++)
            {
                merged = merged.CommonAncestor(tiles[i]);
            }

            OriginPoint combined = merged.CommonAncestor(tile);
            List<OriginPoint> result;

            // The new tile lies outside the ancestor of the existing tiles, so that ancestor
            // stands in for all of them.
            if (merged.Depth > combined.Depth)
            {
                result = new List<OriginPoint> { merged, tile };
            }
            else
            {
                result = new List<OriginPoint>(tiles);

                for (int i = 0; i < result.Count; i++)
                {
                    OriginPoint ancestor = tile.CommonAncestor(result[i]);

                    // The tile shares a deeper ancestor with this entry, so the two are replaced
                    // by that ancestor; an entry that already contains the tile returns the input
                    // unchanged.
                    if (ancestor.Depth > combined.Depth)
                    {
                        if (result[i].Equals(ancestor))
                        {
                            return tiles;
                        }

                        result[i] = ancestor;
                        break;
                    }

                    if (i == result.Count - 1)
                    {
                        result.Add(tile);
                        break;
                    }
                }
            }

            // Fraction of the combined tile covered by the result tiles
            double coverage = 0d;

            for (int i = 0; i < result.Count; i++)
            {
                // Each tile covers 1/4^depthDiff of the combined tile; for example, two tiles two
                // levels deeper give 2/16 = 0.125.
                coverage += 1d / Math.Pow(4d, (double)(result[i].Depth - combined.Depth));
            }

            // Above 5% coverage the set collapses to the single combined tile; for example, 0.125
            // collapses and 0.0625 at three levels deeper does not.
            if (coverage > 0.05)
            {
                return new OriginPoint[] { combined };
            }

            return result.ToArray();
        }

        public void BuildTrie(LocationTrie trie)
        {
            Edges.Capacity = Edges.Count;
            Terminals.Capacity = Terminals.Count;

            foreach (StreetNameNode child in Edges)
            {
                child.childNode.BuildTrie(trie);
            }

            foreach (Pair<RegionNode, bool> area in Terminals)
            {
                area.first.BuildTrie(trie);
            }
        }
    }
}
