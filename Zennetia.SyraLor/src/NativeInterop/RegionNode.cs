/*
 * Groups street-name records by region and splits a region into one child per name string once it
 * holds enough distinct names or is forced to. AddEntry widens the bounds and, on collecting
 * nodes, keeps the record and a capped set of joined name strings. BuildTrie then does the split,
 * merges children whose bounds hold identical locations, enters each record's names into a
 * TrieBranch that points at its region, and recurses into the children. After BuildTrie only the
 * bounds, branch and children remain.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding.LocationTrieWriting;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    internal class RegionNode
    {
        public LocationTreeNode Bounds;
        public TrieBranch Branch;
        public List<RegionNode> Children;
        public Set<string> NameSet;
        public List<StreetNameRecord> Records;
        public bool IsCollecting;
        /// <summary>
        /// When set, BuildTrie splits a collecting node even when its distinct-name count is below
        /// the threshold.
        /// </summary>
        public bool ForceSplit;
        public uint FileOffset;
        public uint BranchOffset;
        /// <summary>
        /// Set by BuildTrie to the children not merged into another child, so each distinct set of
        /// locations appears once.
        /// </summary>
        public List<RegionNode> LeafNodes;
        /// <summary>
        /// Child holding the same locations as this one, set during the merge pass of the parent's
        /// BuildTrie; records pointing at this node are redirected to it.
        /// </summary>
        private RegionNode mergedInto;

        public RegionNode(bool isCollecting)
        {
            Bounds = new LocationTreeNode(OriginPoint.Empty, 0, 0);
            // Only collecting nodes keep records and names; children made by a split are built
            // non-collecting and only widen their bounds.
            NameSet = isCollecting ? new Set<string>() : null;
            Records = isCollecting ? new List<StreetNameRecord>() : null;
            IsCollecting = isCollecting;
        }

        /// <summary>
        /// Adds a location to this node and updates its bounds.
        /// </summary>
        public void AddEntry(StreetNameRecord locRef, int prefixLength)
        {
            Bounds.Include(locRef.Id, locRef.Origin, locRef.MinLevel, locRef.MaxLevel);

            if (Records != null)
            {
                // The set stops growing at prefixLength entries, which is enough for the split
                // test: with 16, a seventeenth distinct joined string is not kept and the count
                // stays 16, still meeting the >= 16 check. Duplicate strings never raise the
                // count.
                if (NameSet.Count < prefixLength)
                {
                    NameSet.Add(string.Join(",", locRef.locationData));
                }

                Records.Add(locRef);
            }
        }

        /// <summary>
        /// Call this when you're done adding locations to finish up and prepare to write.
        /// </summary>
        public void BuildTrie(LocationTrie trie)
        {
            if (Records != null)
            {
                if (ForceSplit || NameSet.Count >= trie.RegionTreeRegionCountThreshold)
                {
                    Branch = new TrieBranch();
                    Children = new List<RegionNode>();
                    Dictionary<string, RegionNode> possibleNodes = new Dictionary<string, RegionNode>();
                    List<List<StreetNameRecord>> locationsSplitByNameInfo = new List<List<StreetNameRecord>>();

                    foreach (StreetNameRecord locRef in Records)
                    {
                        List<StreetNameRecord> locationSubset = new List<StreetNameRecord>();

                        // Each search string of a record yields its own clone, with that string as
                        // base name and no further location data, placed under the child keyed by
                        // that string. Two records sharing a string land in the same child.
                        foreach (string searchString in locRef.locationData)
                        {
                            StreetNameRecord result = locRef.CloneRef();
                            StreetNameInformation nameInfo = new StreetNameInformation();
                            nameInfo.SetNameComponentWithSeparator(StreetNameInformation.NameComponent.Basename, searchString);

                            result.nameInfo = nameInfo;
                            result.locationData = new string[0];
                            result.parentNode = GetOrCreateChildNodeFromTargetDictionary(possibleNodes, searchString);
                            result.parentNode.AddEntry(result, trie.RegionTreeRegionCountThreshold);
                            locationSubset.Add(result);
                        }

                        locationsSplitByNameInfo.Add(locationSubset);
                    }

                    // Going through each list, merging equivalent nodes and adding the name variations to the branch
                    foreach (List<StreetNameRecord> locationSubset in locationsSplitByNameInfo)
                    {
                        List<RegionNode> locationSubsetKnownNodes = new List<RegionNode>();

                        foreach (StreetNameRecord locRef in locationSubset)
                        {
                            // A child already merged in an earlier subset is followed directly;
                            // otherwise it is compared only with children already seen in this
                            // record's own subset.
                            bool foundNode = locRef.parentNode.mergedInto != null;

                            if (!foundNode)
                            {
                                foreach (RegionNode knownNode in locationSubsetKnownNodes)
                                {
                                    if (knownNode != locRef.parentNode && locRef.parentNode.CanMergeWith(knownNode))
                                    {
                                        locRef.parentNode.mergedInto = knownNode;
                                        foundNode = true;
                                        break;
                                    }
                                }
                            }

                            if (!foundNode)
                            {
                                locationSubsetKnownNodes.Add(locRef.parentNode);
                            }
                            else
                            {
                                locRef.parentNode = locRef.parentNode.mergedInto;
                            }

                            StreetNameInformation addVariation = new StreetNameInformation(locRef.nameInfo);

                            foreach (StreetNameInformation addVariationCombination in LocationTrie.CreateSearchStringsFromNameInfo(addVariation, false))
                            {
                                locRef.nameInfo = addVariationCombination;
                                // Variations other than the full name are marked partial, so the
                                // branch can tell full matches from partial ones.
                                locRef.isPartialMatch = !addVariationCombination.Equals(addVariation);
                                Branch.AddEntry(locRef, 0);
                            }
                        }
                    }

                    LeafNodes = new List<RegionNode>(possibleNodes.Values);

                    // Prune nodes that were merged into others
                    LeafNodes = LeafNodes.FindAll(p => p.mergedInto == null);

                    Children.Capacity = Children.Count;

                    // Merged children are still built here, because Children keeps every child the
                    // split created.
                    foreach (RegionNode child in Children)
                    {
                        child.BuildTrie(trie);
                    }
                }
            }

            // We no longer need old data, let Garbage Collector handle it
            Records = null;
            NameSet = null;
            // The bounds are built in every case, whether or not the node was split.
            Bounds.BuildTrie(trie);
        }

        private RegionNode GetOrCreateChildNodeFromTargetDictionary(Dictionary<string, RegionNode> dictToSearch, string searchString)
        {
            // Children must already exist; BuildTrie creates it before the first call.
            if (!dictToSearch.ContainsKey(searchString))
            {
                RegionNode newNode = new RegionNode(false);
                Children.Add(newNode);
                dictToSearch.Add(searchString, newNode);
            }

            return dictToSearch[searchString];
        }

        /// <summary>
        /// Used when checking other regions while merging
        /// </summary>
        public bool CanMergeWith(RegionNode other)
        {
            LocationTreeNode bounds = Bounds;
            LocationTreeNode otherBounds = other.Bounds;

            // The cheap checks come first (identical levels, origin and location count), before
            // any id sets are built.
            if (bounds.MinLevel != otherBounds.MinLevel || bounds.MaxLevel != otherBounds.MaxLevel || !bounds.Origin.Equals(otherBounds.Origin) || bounds.Locations.Count != otherBounds.Locations.Count)
                return false;

            Set<uint> setA = new Set<uint>(bounds.LocationIds);
            Set<uint> setB = new Set<uint>(otherBounds.LocationIds);

            // Duplicate ids make the distinct counts differ even when the location counts match.
            // With equal counts, the subset test compares the two id sets as wholes.
            if (setA.Count != setB.Count)
                return false;

            return setA.HasSubset(setB);
        }
    }
}
