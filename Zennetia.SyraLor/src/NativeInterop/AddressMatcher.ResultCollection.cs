/*
 * Walks a tree of query nodes, where each node holds a query string and an optional group of child
 * nodes, and turns positions in that tree into match results. CollectMatches yields either one
 * TextMatch for the current span or, when missing numbers are allowed, one per entry from
 * CollectSubstitutions, which recurses through children whose query is empty. UpdateSearchFlags
 * derives a span's state flags from its node, and MoveToNode and CollectSubstitutions call it
 * after moving the span. FindNodes first records nodes whose query starts the full query, then
 * resolves the rest by peeling matching tails off the preceding text. AddNode chains new nodes
 * under the previous group, and ApplyMapper fills in groups on remapped nodes that lack them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.SyraLor;

namespace NativeInterop
{
    internal partial class AddressMatcher
    {
        // Return true if matches (either found or rejected)
        private bool ApplyNodeFilter(ref NodeSpan span,
                                     bool canEvaluate, ref bool needsEvaluation, out bool isRejected)
        {
            // Cleared first so every early return leaves the out value defined.
            isRejected = false;
            var node = Nodes[span.NodeIndex];
            var wordSets = node.ExtraData as NodeFilter;
            if (wordSets == null)
            {
                return true; // Don't need to check as no word sets to check for.
            }
            // The filter's cached flags are shared by every span that reaches this node, so later
            // calls read IsRejected instead of running Condition again.
            if (wordSets.IsEvaluated == false)
            {
                if (canEvaluate == false)
                {
                    // The caller is told to retry with evaluation allowed; returning false here is
                    // not a rejection, since isRejected stays false.
                    needsEvaluation = true;
                    return false;
                }
                // The result of Condition is worked out once per node. Setting IsEvaluated below
                // stops later calls from running it again, so a rejection seen here is kept
                // and reported on later visits.
                isRejected = !wordSets.Condition(this, span);
                wordSets.IsRejected = isRejected;
                wordSets.IsEvaluated = true; // Internally computed and stored in cache.
            }
            else
            {
                isRejected = wordSets.IsRejected;
            }
            // A node without a group is a leaf, so a filter that passed or was rejected on a leaf
            // still returns false.
            return node.Group != null; // if there is children in spelling index then check is hit
        }

        private IEnumerable<TextMatch> CollectMatches(NodeSpan span,
                                                          ErrorBudget budget,
                                                          EditDistance.IncrementalState state, ChainLink chain,
                                                          SubstituteKind requiredKind, SubstituteKind acceptedKind,
                                                          MatchOptions options, BindOptions bindOptions,
                                                          int unmatchedLength, bool isReversed, bool allowEntry, StreetAddress address, AddressGroup group,
                                                          List<MatchScore> scores)
        {
            // Spelling index matches. We are done. Create intermediate result set for this.
            if (options.AllowMissingNumber
                && span.HasNode)
            {
                // Same gate as in CollectSubstitutions: an optional span yields substitutions only
                // when the options treat it as a prefix.
                if (!span.IsOptional || options.TreatAsPrefix)
                {
                    // Each substitution entry supplies its own span, errors, address and flags,
                    // while state, chain, group and scores are shared by every resulting match.
                    var hits = Zennetia.SyraLor.ArrayUtils.ConvertAll(CollectSubstitutions
                                                                         (span, requiredKind, acceptedKind,
                                                                         options, address, budget),
                                                                     delegate (SubstitutionEntry pseudoHit)
                                                                         {
                                                                             return new TextMatch(pseudoHit.Token,
                                                                                                      pseudoHit.Errors,
                                                                                                      state, chain, unmatchedLength,
                                                                                                      isReversed, allowEntry, pseudoHit.Context, group,
                                                                                                      options.UseLocalityHints, pseudoHit.IsComplete,
                                                                                                      bindOptions, pseudoHit.IsExact, scores);
                                                                         }
                        );
                    return hits;
                }
            }

            // Fallback for every other case: one match built straight from the span, with the
            // options' Verbose and StrictOrder passed through.
            return new List<TextMatch>() {new TextMatch(span, budget,
                                                                state, chain, unmatchedLength,
                                                                isReversed, allowEntry, address, group,
                                                                options.UseLocalityHints, options.StrictOrder,
                                                                bindOptions, options.Verbose, scores)};
        }

        private IEnumerable<SubstitutionEntry> CollectSubstitutions(NodeSpan span, SubstituteKind requiredKind, SubstituteKind acceptedKind,
                                                              MatchOptions options, StreetAddress address, ErrorBudget budget)
        {
            // The current span is always the first entry, so the result is never empty even when
            // no child qualifies.
            var output = new List<SubstitutionEntry>() {new SubstitutionEntry()
                                                      {
                                                          Token = span,
                                                          Context = address,
                                                          Errors = budget,
                                                          IsExact = options.Verbose,
                                                          IsComplete = options.StrictOrder
                                                      }};

            // A final span has no group, so only non-final spans have children to walk.
            if (!span.IsFinal)
            {
                var node = Nodes[span.NodeIndex];
                var group = node.Group; // Spelling index which matched UnEscapedQuery.
                foreach (var childNode in group.Children)
                {
                    var childType = childNode.SubstituteType;
                    // With IgnoreCase, a child with no MaskMid or Flag10 bits and no filter is
                    // treated as MaskLow for the accepted-kind test below only; the later tests
                    // still read the child's own SubstituteType.
                    if (options.IgnoreCase
                        && (childType & SubstituteKind.MaskMid) == 0
                        && childNode.ExtraData == null
                        && (childType & SubstituteKind.Flag10) == 0)
                    {
                        childType = SubstituteKind.MaskLow;
                    }
                    // Only children with an empty query are followed, because they can be entered
                    // without consuming any more text.
                    if (childNode.Query.Length == 0 /*Exhausted*/
                        && (childType & acceptedKind) > 0)
                    {
                        // With locality hints on, only nodes marked by AddNode as lying on the
                        // original path are followed.
                        if (!options.UseLocalityHints || childNode.IsOriginalPath)
                        {
                            // Length 0 equals the empty child query, so UpdateSearchFlags then
                            // sets HasNode for the child.
                            span.NodeIndex = childNode.NodeIndex;
                            span.Length = 0;
                            // The child's cost is added to the budget carried into the recursion
                            // or the entry.
                            var tail = budget.Plus(childNode);
                            UpdateSearchFlags(ref span);
                            var hasPostfix = options.Verbose || !childNode.HasNoDuplicateOrSkip;
                            if (!span.IsOptional || options.TreatAsPrefix)
                            {
                                var childAddress = address;

                                if ((childNode.SubstituteType & SubstituteKind.MaskLow) > 0) // Intersection type substitution
                                {
                                    // A null clone drops this child entirely, with neither an
                                    // entry nor a recursion.
                                    childAddress = CloneResult(childAddress, childNode, options);
                                    if (childAddress == null)
                                    {
                                        continue;
                                    }
                                }
                                // A copy is changed here so the caller's options keep their values
                                // for the remaining children.
                                var childOptions = options.Clone();
                                childOptions.Verbose = hasPostfix;
                                childOptions.IgnoreCase |= (childNode.SubstituteType & SubstituteKind.MaskLow) > 0 && !span.IsOptional;
                                childOptions.StrictOrder |= childNode.CanSubstitute(requiredKind);
                                output.AddRange(CollectSubstitutions(span,
                                                                     requiredKind,
                                                                     acceptedKind,
                                                                     childOptions,
                                                                     childAddress, tail));
                            }
                            else
                            {
                                // An optional span that isn't treated as a prefix ends the walk
                                // here with one entry and keeps the parent's address.
                                output.Add(new SubstitutionEntry() { Token = span,
                                                               Context = address,
                                                               Errors = tail,
                                                               IsExact = hasPostfix,
                                                               IsComplete =
                                                                   options.
                                                                   StrictOrder });
                            }
                        }
                    }
                }
            }
            return output;
        }

        internal NodeSpan MoveToNode(NodeSpan span, int nodeIndex, bool exact)
        {
            span.NodeIndex = nodeIndex;
            // With exact set the span covers the whole node query, so HasNode is true; otherwise
            // HasNode holds only for a node whose query is empty.
            span.Length = exact ? Nodes[nodeIndex].Query.Length : 0;
            // Work out conditions for matching
            UpdateSearchFlags(ref span);
            return span;
        }

        // For some conditions require ending to be reached. e.g search for "firsty exact=false" would otherwise
        // match too early on. i.e. exact state would respond true to "first street" not just "first"
        // but would only match "firsty str", not "firsty street"
        private void UpdateSearchFlags(ref NodeSpan span)
        {
            var node = Nodes[span.NodeIndex];
            // HasNode is true only when the span has consumed the whole node query, e.g. query
            // "first" (5) with span length 5; at length 3 all four flags are false.
            span.HasNode = node.Query.Length == span.Length;
            span.IsFinal = span.HasNode && node.Group == null;
            // The short-circuit matters: Group is read only when HasNode is true and IsFinal is
            // false, which means Group is not null.
            span.IsOptional = span.HasNode && (span.IsFinal || node.Group.IsTerminal);
            // E.g. a node with a terminal, non-compound group gives IsOptional true and IsComplete
            // false, while a leaf gives both true.
            span.IsComplete = span.HasNode && (span.IsFinal || node.Group.IsCompound);
        }

        public Set<int> FindNodes(string unescapedFullQuery)
        {
            // Order matters: prefix matching fills pendingList and returns the splits that
            // ResolveSuffixMatches then consumes into the same set.
            var spellTree = ExpandEmptyNodes();
            var pendingList = new Set<int>();
            var pathSplits = FindPrefixMatches(spellTree, unescapedFullQuery, pendingList);
            ResolveSuffixMatches(pathSplits, pendingList);
            return pendingList;
        }

        private List<QueryNode> ExpandEmptyNodes()
        {
            // Empty queries are left out here; an empty query would be found by IndexOf in
            // FindPrefixMatches at every start position.
            var spellTree = Nodes.FindAll(candidate => candidate.Query.Length != 0);

            for (var i = spellTree.Count - 1; i >= 0; i--)
            {
                var node = spellTree[i];
                if (node.Query.Length == 0)
                {
                    spellTree.RemoveAt(i);
                    if (node.ParentNodeInfo != null)
                    {
                        spellTree.InsertRange(i, node.ParentNodeInfo.Pending);
                        i += node.ParentNodeInfo.Pending.Count;
                    }
                }
            }
            return spellTree;
        }

        // Create initial list of pendings
        private List<Pair<QueryNode, string>> FindPrefixMatches(List<QueryNode> spellTree, string unescapedFullQuery,
                                                                Set<int> pendingList)
        {
            var pendingSplits = new List<Pair<QueryNode, string>>();

            foreach (var leafNode in spellTree)
            {
                // Ordinal search, so case and culture rules don't apply.
                var matchIdx = unescapedFullQuery.IndexOf(leafNode.Query, StringComparison.Ordinal);
                while (matchIdx >= 0)
                {
                    // A match not at the start records the text before it for suffix resolution,
                    // e.g. node "st" in "firstst" gives "fir" at index 3 and then "first" at index
                    // 5.
                    if (matchIdx > 0)
                    {
                        // Need to split into a sequence.
                        pendingSplits.Add(new Pair<QueryNode, string>(leafNode, unescapedFullQuery.Substring(0, matchIdx)));
                        // Loop around and check for more (overlapping) matches in string
                    }
                    else
                    {
                        // A match at index 0 means this node's query begins the full query, so the
                        // node is a direct hit.
                        pendingList.Add(leafNode.NodeIndex);
                    }
                    // Restarting one past the last hit finds overlapping occurrences too.
                    matchIdx = unescapedFullQuery.IndexOf(leafNode.Query, matchIdx + 1, StringComparison.Ordinal);
                }
            }
            return pendingSplits;
        }

        // Keep substituting all pending items.
        private void ResolveSuffixMatches(List<Pair<QueryNode, string>> pendingSplits, Set<int> pendingList)
        {
            // Used as a stack: new splits are pushed at the end and taken from the end, so the
            // list can grow while it is drained.
            while (pendingSplits.Count > 0)
            {
                // Remove last element (avoid enumerable changed exception.)
                var lastIdx = pendingSplits.Count - 1;
                var pending = pendingSplits[lastIdx];
                pendingSplits.RemoveAt(lastIdx);

                // Process item
                var parentNode = pending.first.ParentNodeInfo;
                // Splits whose node has no parent info are dropped without a result.
                if (parentNode != null)
                {
                    var remainingUnescapedQuery = pending.second;
                    var childPath = new StringBuilder();
                    foreach (var sibling in parentNode.Pending)
                    {
                        childPath.Clear();
                        childPath.Append(sibling.Query);
                        // This appends the parent info object's string form after the sibling's
                        // query, and the whole string is matched against the end of the remaining
                        // text.
                        childPath.Append(parentNode);
                        var pendingPathLen = childPath.Length;

                        if (remainingUnescapedQuery.EndsWith(childPath.ToString(), StringComparison.Ordinal))
                        {
                            // The remaining text equal to the path means nothing is left before
                            // it, so the sibling is a hit.
                            if (remainingUnescapedQuery.Length == pendingPathLen)
                            {
                                // Perfect match, terminating hit.
                                pendingList.Add(sibling.NodeIndex);
                            }
                            else
                            {
                                // Matched tail of substitute, reiterate with reduced query.
                                var newPending = remainingUnescapedQuery.Substring(0, remainingUnescapedQuery.Length - pendingPathLen);
                                // The pushed text has the matched tail cut off, e.g. "abcd" with
                                // path "cd" pushes "ab" for the sibling.
                                pendingSplits.Add(new Pair<QueryNode, string>(sibling, newPending));
                            }
                        }
                    }
                }
            }
        }

        private QueryNode AddNode(string word, AddressComponent component, bool isLastComponent, bool isLastWord, ref NodeGroup previousGroup)
        {
            // The last word of the last component gets no group, so it becomes a leaf. Every other
            // node gets a terminal group that is marked compound when the word ends its component.
            var group = !(isLastComponent && isLastWord)
                                ? new NodeGroup()
                                {
                                    IsTerminal = true,
                                    IsCompound = isLastWord
                                }
                                : null;
            // The node is linked to the previous group as its parent before it is added as that
            // group's child.
            var node = new QueryNode(word, group, previousGroup, component.SubstituteType);
            node.ExtraData = component.ExtraData;
            // Marks nodes built here as the original path, which CollectSubstitutions checks when
            // locality hints are on.
            node.IsOriginalPath = true;
            if (previousGroup != null)
            {
                previousGroup.AddChild(node);
            }
            // Nodes keeps insertion order, and the spans elsewhere look nodes up by NodeIndex.
            Nodes.Add(node);
            // The caller's group advances to this node's group, so the next call chains under it;
            // after the last word of the last component it becomes null.
            previousGroup = node.Group;
            return node;
        }

        private Func<QueryNode, QueryNode> CreateMapper(List<QueryNode> originalNodes, Dictionary<int, QueryNode> lookup)
        {
            // The lookup is keyed by the original node index. A missing key throws
            // KeyNotFoundException.
            Func<QueryNode, QueryNode> translate = x => lookup[x.NodeIndex];
            // The mapping is applied before it is returned, so every original node must already
            // have an entry in the lookup.
            ApplyMapper(originalNodes, translate);
            return translate;
        }

        private void ApplyMapper(List<QueryNode> originalNodes,
                                 Func<QueryNode, QueryNode> newNodeMap)
        {
            foreach (var originalNode in originalNodes)
            {
                var matchingNode = newNodeMap(originalNode);
                // A node that has children in the original but none in its mapped copy has the
                // original group copied across by CloneEdge through the same mapping.
                if (originalNode.Group != null && matchingNode.Group == null) // Knock down leaf stem.
                {
                    var branches = originalNode.Group;
                    CloneEdge(branches, true, false, newNodeMap);
                }
            }
        }

    }
}
