using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Normalization;
namespace NativeInterop
{
    internal partial class AddressMatcher
    {
        public List<AddressCandidate> CollectMatches(List<AutocompleteQuery.QueryCandidate> candidates, NameIndex nameIndex, int errorLimit)
        {
            var corrected = new List<AddressCandidate>();
            var exact = new List<AddressCandidate>();
            var combined = new List<AddressCandidate>();
            foreach (var candidate in candidates)
            {
                var matches = nameIndex.FindMatches(candidate.Value, true, errorLimit, candidate.Index);
                matches = FilterByPrefix(matches, candidate);
                foreach (var match in matches)
                {
                    // match.Start is a position in the whole query and candidate.Index is where
                    // candidate.Value begins, so the difference is the offset inside the typed
                    // fragment. A hit whose indexed text differs from that typed slice was found
                    // through error correction. Substring throws if the hit runs past the end of
                    // the fragment.
                    if (match.Text != candidate.Value.Substring(match.Start - candidate.Index, match.Length))
                    {
                        corrected.Add(match);
                    }
                    else
                    {
                        exact.Add(match);
                    }
                }
            }
            // Only corrected hits are inserted here; exact hits only take part in the flagging
            // below.
            foreach (var correctedMatch in corrected)
            {
                Insert(correctedMatch);
            }
            // combined refers to the same list as exact, so the AddRange below appends the
            // corrected hits into exact as well.
            combined = exact;
            combined.AddRange(corrected);
            // With no hits at all, minStart stays 0 and nothing is flagged. Otherwise the
            // earliest start among all hits is used; for example, hits
            // starting at 4, 2 and 2 flag both ranges that start at 2.
            var minStart = combined.Count > 0 ? ArrayUtils.Min(combined, delegate(AddressCandidate item)
            {
                return item.Start;
            }) : 0;
            foreach (var item in combined)
            {
                if (item.Start == minStart)
                {
                    ApplyRange(item.Start, item.Length, SubstituteKind.Flag11);
                }
            }
            return corrected;
        }
        /// <summary>
        /// Keeps only the hits that OverlapChecker.IsOverlapping accepts for this candidate.
        /// </summary>
        public List<AddressCandidate> FilterByPrefix(List<AddressCandidate> matches, AutocompleteQuery.QueryCandidate text)
        {
            var checker = new OverlapChecker();
            checker.Text = text;
            checker.Matches = matches;
            return checker.Matches.FindAll(
                new Predicate<AddressCandidate>(checker.IsOverlapping));
        }
        public List<AddressCandidate> QueryMatches(string text, int offset, List<AddressCandidate> matches, NameLookup lookup, bool partial, int errorLimit)
        {
            var filter = new NameMatchFilter();
            filter.Text = text;
            filter.Matches = matches;
            var results = lookup.FindMatches(filter.Text, partial, errorLimit, false);
            if (partial)
            {
                results = results.FindAll(
                    new Predicate<AddressCandidate>(filter.DoesNotStartWith));
            }
            if (filter.Matches != null)
            {
                results.RemoveAll(
                    new Predicate<AddressCandidate>(filter.HasMatch));
            }
            // Index hits are positioned relative to text; adding offset moves them into query
            // coordinates. The hit objects are changed in place.
            if (offset != 0)
            {
                foreach (var result in results)
                {
                    result.Start += offset;
                }
            }
            return results;
        }
        public void ApplyFlags(List<AddressCandidate> matches, List<AutocompleteQuery.QueryCandidate> candidates)
        {
            // Duplicates are removed before inserting so the same hit does not become two edges.
            RemoveDuplicates(matches);
            foreach (var match in matches)
            {
                var updater = new NodeUpdater();
                updater.Reference = match;
                updater.Reference.Options.Mode = SubstituteKind.Flag1 |
                    SubstituteKind.Flag11;
                // Flag13 is added only when some candidate matches this hit's node type. A null
                // candidate list never adds it.
                if (candidates != null && candidates.Exists(updater.MatchesNodeType))
                {
                    updater.Reference.Options.Mode |=
                        SubstituteKind.Flag13;
                }
                Insert(updater.Reference);
            }
        }
        /// <summary>
        /// Keeps the first of each set of equal entries. Walking i downward means RemoveAt(i) never
        /// shifts an entry that has not yet been checked. The cost is quadratic in the list length.
        /// </summary>
        private void RemoveDuplicates(List<AddressCandidate> list)
        {
            for (var i = list.Count - 1; i >= 0; i--)
            {
                for (var j = 0; j < i; j++)
                {
                    if (list[i].Equals(list[j]))
                    {
                        list.RemoveAt(i);
                        break;
                    }
                }
            }
        }
        public void AddNormalizedEntry(int start, AutocompleteQuery.PostcodeQuery postcode)
        {
            var original = AutocompleteGeocoder.NormalizeQueryString(postcode.Original,
                AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
            var code = AutocompleteGeocoder.NormalizeQueryString(postcode.Code,
                AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
            // The range length comes from the normalized code, while the stored text is the
            // normalized original.
            Insert(start, code.Length,
                original, SubstituteKind.Flag3,
                postcode);
        }
        public void AddEntry(int start, int length, StreetAddress address)
        {
            Insert(start, length, string.Empty,
                SubstituteKind.Flag4, address);
        }
        public void AddAddress(int start, int length, AddressUnit unit)
        {
            Insert(start, length, string.Empty,
                SubstituteKind.Flag5, unit);
        }
        /// <summary>
        /// Lets the excluded range be skipped; the skip costs the pattern's weight.
        /// </summary>
        public void AddExclusion(int start, int length, NormalizationProfile.ExclusionPattern.ExclusionFlags category, int weight, AutocompleteQuery.ExclusionMatch exclusion)
        {
            var options = new MatchInfo { Mode = SubstituteKind.Flag6, Source = exclusion };
            if (weight > 0)
                options.Results.Add(new MatchScore(length, Rank.Rank8, weight));
            Insert(start, length, string.Empty, options);
        }
        public void AddSubIndex(int start, int length, AddressMatcher subIndex, int offset)
        {
            // A null sub-index adds nothing.
            if (subIndex != null)
            {
                Insert(start, length, string.Empty,
                    SubstituteKind.Flag8,
                    new AddressGroup(subIndex, offset));
            }
        }
        public void BuildLinks()
        {
            var leaves = Nodes.FindAll(
                delegate(QueryNode node)
                {
                    return node.Group == null;
                });
            // Each key is a target node index paired with the number of matched segments, so every
            // shared-prefix link is added only once.
            var seen = new Set<Pair<int, int>>();
            for (int i = 0; i < leaves.Count - 1; i++)
            {
                var first = leaves[i];
                for (int j = i + 1; j < leaves.Count; j++)
                {
                    var second = leaves[j];
                    int count;
                    QueryNode last;
                    // A leaf with an empty query never starts a shared-prefix link and falls
                    // through to the skip-edge branch.
                    if (first.Query.Length > 0 &&
                    FindCommonPrefix(first, second, out count,
                        out last)
                    )
                    {
                        var key = new Pair<int, int>(second.NodeIndex, count);
                        if (!seen.Contains(key))
                        {
                            seen.Add(key);
                            var duplicateEdge = new AddressCandidate
                                {
                                    Text = string.Empty,
                                    IsPartial = true,
                                    Options =
                                        new MatchInfo()
                                            {
                                                Results = new List<MatchScore>()
                                                                                        {
                                                                                            new MatchScore(
                                                                                                Rank.Rank7,
                                                                                                1)
                                                                                        }
                                            }
                                };
                            LinkNodes(second, last, duplicateEdge);
                        }
                    }
                    else
                    {
                        // Skip edges are added only between leaves one or two places apart in the
                        // leaf list. A one-place skip costs 2 and a two-place skip costs 3 at
                        // Rank8. For i=3, j=5 and step 2, the source is leaves[4].
                        foreach (var step in new[] { 1, 2 })
                        {
                            // The skip is left out when a prefix link was already recorded under
                            // the key built from this step.
                            if (j - i == step &&
                                !seen.Contains(new Pair<int, int>(second.NodeIndex - step + 1, step)))
                            {
                                QueryNode source =
                                    leaves[j - step + 1];
                                var skipEdge = new AddressCandidate
                                    {
                                        Text = string.Empty,
                                        Options =
                                            new MatchInfo()
                                                {
                                                    Mode = SubstituteKind.Flag10,
                                                    Results = new List<MatchScore>()
                                                                                            {
                                                                                                new MatchScore(
                                                                                                    Rank.Rank8,
                                                                                                    step ==
                                                                                                    1 ? 2 : 3)
                                                                                            }
                                                },
                                    };
                                LinkNodes(source, second, skipEdge);
                            }
                        }
                    }
                }
            }
        }
        private void LinkNodes(QueryNode source, QueryNode target, AddressCandidate edge)
        {
            // The edge starts from the first ungrouped node pending under the source's parent.
            var origin = ArrayUtils.Find(source.ParentNodeInfo.Pending,
                                                                    delegate(QueryNode
                                                                             node)
                                                                    {
                                                                        return node.Group == null;
                                                                    });
            var fromSpan = new NodeSpan()
                {
                    NodeIndex = origin.NodeIndex, Length = origin.Query.Length
                };
            // Descends through non-terminal groups so the edge ends on the node where the matched
            // text is complete.
            while (
                target.Group != null &&
                target.Group.IsTerminal == false
                )
            {
                target = target.Group.FirstChild;
            }
            var toSpan = new NodeSpan()
                {
                    NodeIndex = target.NodeIndex,
                    Length = target.Query.Length
                };
            // Both spans are adjusted before the edge is inserted between them.
            UpdateSearchFlags(ref fromSpan);
            UpdateSearchFlags(ref toSpan);
            Insert(fromSpan, toSpan, new NodeSpan[] { },
                                         new NodeSpan[] { }, edge);
        }
        /// <summary>
        /// Walks both chains in step and counts segments whose full text is equal, and last is set
        /// to the right-hand node of the final equal segment. The walk stops when either side
        /// reaches the other's start node, so the two chains never run into each other.
        /// </summary>
        private bool FindCommonPrefix(QueryNode first, QueryNode second, out int count, out QueryNode last)
        {
            var left = first;
            var right = second;
            count = 0;
            last = null;

            while (
                !ReferenceEquals(left, second) &&
                !ReferenceEquals(right, first) && left != null &&
                right != null)
            {
                var leftText = left.Query;
                var rightText = right.Query;
                // A mismatch is ruled out early when neither text is a prefix of the other.
                if (!(leftText.StartsWith(rightText) ||
                      rightText.StartsWith(leftText)))
                {
                    break;
                }
                // Follows non-terminal groups and appends their text, so whole segments are
                // compared, not single node fragments.
                while (left.Group != null && !left.Group.IsTerminal)
                {
                    left = left.Group.FirstChild;
                    leftText += left.Query;
                }
                while (right.Group != null && !right.Group.IsTerminal)
                {
                    right = right.Group.FirstChild;
                    rightText += right.Query;
                }
                if (leftText != rightText)
                {
                    break;
                }
                count++;
                last = right;
                left = left.Group != null ? left.Group.FirstChild : null;
                right = right.Group != null ? right.Group.FirstChild : null;
            }
            // Returns false when not even the first segment matched.
            return count > 0 && last != null;
        }
        public void AddBranch(int start, int length, bool isTerminal, bool isCompound)
        {
            AddBranch(start, length, isTerminal, isCompound, null);
        }
        public void AddBranch(int start, int length, bool isTerminal, bool isCompound, object extraData)
        {
            NodeSpan[] startPath;
            var startSpan = AdvanceSpan(Root, start, out startPath);

            var node = new QueryNode(string.Empty);
            node.ExtraData = extraData;
            ExpandSpan(ref startSpan, node, ref isTerminal,
                                      ref isCompound);

            NodeSpan[] endPath;
            // The end is measured from the start span, so length is counted from start.
            var endSpan = AdvanceSpan(startSpan, length, out endPath);
            // The last argument tells LinkNode whether the branch began exactly on a node
            // boundary.
            LinkNode(ref endSpan, node, isTerminal, isCompound,
                            startSpan.Offset == 0);
        }
        private void ExpandSpan(ref NodeSpan span, QueryNode node, ref bool isTerminal, ref bool isCompound)
        {
            var current = Nodes[span.NodeIndex];
            var group = current.ParentNodeInfo;
            // A zero length means the span sits on a node boundary, so the node can be attached
            // without splitting.
            if (span.Length == 0)
            {
                if (group != null)
                {
                    // A terminal or compound parent group hands its flags to the new branch, and a
                    // wrapper node is created so the new node does not join that group.
                    if (group.IsTerminal || group.IsCompound)
                    {
                        isTerminal = isTerminal || group.IsTerminal;
                        isCompound = isCompound || group.IsCompound;
                        current = CreateWrapperNode(current.ParentNodeInfo, false);
                    }

                }

                AppendChild(current, node);
            }
            else
            {
                // A span inside a node's text needs that node split so the new node can attach at
                // the split point.
                InsertSplitNode(current, span, node, false);
            }
            Nodes.Add(node);
            // Nodes are reindexed after every addition so that node indexes match their list
            // positions.
            IndexNodes();
        }
    }
}
