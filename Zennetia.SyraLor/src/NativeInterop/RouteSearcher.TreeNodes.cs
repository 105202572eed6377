/*
 * Creates child search states for an address route search over a location trie and schedules them
 * on a shared priority queue. SeedTreeNode builds a child AddressMatch from its parent and drops
 * the child if its total cost exceeds the configured maximum. InsertInHeap queues the children. In
 * forward searches it groups them by BaseIndex plus StartIndex and holds pending children in a
 * NodeGroup while tree nodes attached to that group are still active. Each group counts its active
 * members in ActiveCount, and OnSearchTermination decrements that count and releases the held
 * nodes when it reaches zero. CheckTreeNodeForMatches reads a child's trie node, expands its
 * references and turns its leaves into further states.
 */
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    internal partial class RouteSearcher
    {
        /// <summary>
        /// Returns the new child, or null when its TotalCost exceeds options.BaseMaxOperationCost,
        /// so callers must check for null before queueing.
        /// </summary>
        private AddressMatch SeedTreeNode(AddressMatch parent, EntryKind kind, uint offset, int matchStringLength,
            bool reverse, AddressMatcher.TextMatch search,
            ref AddressMatcher.NodeSpan span,
            ref AddressMatcher.NodeSpan innerSpan,
            int keyPosition, int groupKey, int edgeScore, AddressMatcher.ErrorBudget budget,
            int startIndex, int endIndex, int prefix, EditDistance.IncrementalState window, string stringFromToken,
            LocationTrieReader.NameComponentKind components, LocationTrieReader.NameComponentKind secondaryComponents)
        {
            // A reverse search keeps the parent's text unchanged, while a forward search appends
            // the token string to it.
            var parentDescription = reverse ? parent.Text : parent.Text + stringFromToken;
            // Staying in the parent's kind advances the position by the matched length; a change
            // of kind restarts from the search's unmatched length.
            var position = kind == parent.Kind ? parent.Position + matchStringLength : search.UnmatchedLength;
            // This list is the parent's own list, so each branch below copies it before adding
            // scores and the parent's scores are never changed.
            List<MatchScore> scores = parent.Scores;
            if (kind == EntryKind.NoLeftTurn && edgeScore > 0)
            {
                scores = scores == null ? new List<MatchScore>() : new List<MatchScore>(scores);
                scores.Add(new MatchScore(Rank.Rank2, edgeScore));
            }
            // In a forward search, errors recorded in the search budget are moved into score
            // candidates, and the budget is then rebuilt from the fuzzy errors of the budget that
            // was passed in.
            if (!reverse && !search.Budget.HasNoErrors)
            {
                scores = scores == null ? new List<MatchScore>() : new List<MatchScore>(scores);
                scores.AddRange(search.Budget.BuildCandidates(8));
                budget = AddressMatcher.ErrorBudget.Empty.AddFuzzy(budget.FuzzyErrors);
            }
            // KindStart follows the same rule as position. If the parent has Position 5,
            // matchStringLength is 3 and the kind changes, KindStart becomes 8. RegionMask keeps
            // only the bits shared by the parent and the graph node, for example 0b0110 & 0b0011
            // gives 0b0010.
            var child = new AddressMatch
            {
                Offset = offset,
                Span = span,
                KeyPosition = keyPosition,
                GroupKey = groupKey,
                StartIndex = startIndex,
                Budget = budget,
                EndIndex = endIndex,
                Prefix = prefix,
                Position = position,
                KindStart = kind == parent.Kind ? parent.KindStart : parent.Position + matchStringLength,
                Origin = parent.Origin,
                Kind = kind,
                InnerSpan = innerSpan,
                Context = parent.Context,
                Window = window,
                IsCompleteWord = search.IsCompleteWord,
                IsReversed = search.IsReversed,
                RegionMask = (ushort)(parent.RegionMask & graph.Nodes[span.NodeIndex].RegionMask),
                Rules = search.Rules,
                Text = parentDescription,
                EdgeScore = edgeScore,
                Scores = scores,
                Charset = search.Address,
                Mode = search.Group,
                Optional = search.IsOptional,
                ComponentMask = components,
                SecondaryComponents = secondaryComponents
            };

            if (child.TotalCost <= options.BaseMaxOperationCost)
            {
                // A Mode that differs from the parent's is recorded in options.Edges once, and
                // only for children that pass the cost check.
                if (child.Mode != null && !ReferenceEquals(child.Mode, parent.Mode) && !options.Edges.Contains(child.Mode))
                {
                    options.Edges.Add(child.Mode);
                }

                // IsBounded is set only on an accepted child, because rejected children are
                // discarded anyway.
                child.IsBounded = search.IsBounded;

                return child;
            }

            return null;
        }

        /// <summary>
        /// Queues the children produced from one expanded node. pendingNodes and treeNodes are the
        /// two kinds of child passed in, and child is the node whose expansion produced them.
        /// </summary>
        private void InsertInHeap(PriorityQueue<AddressMatch> seeds, AddressMatch child, bool reverse,
            List<AddressMatch> pendingNodes, List<AddressMatch> treeNodes)
        {
            // In a reverse search no grouping or holding back is done; everything is queued straight
            // away.
            if (reverse)
            {
                foreach (var n in pendingNodes)
                {
                    seeds.Enqueue(n);
                }

                foreach (var t in treeNodes)
                {
                    seeds.Enqueue(t);
                }
            }
            else
            {
                // Each key maps to a pair whose first list holds the pending children and whose
                // second list holds the tree children with that key.
                var groupedChildren = new Dictionary<int, Pair<List<AddressMatch>, List<AddressMatch>>>();
                GroupChildren(pendingNodes, groupedChildren, true);
                GroupChildren(treeNodes, groupedChildren, false);

                // Loop through each group.
                foreach (var searchType in groupedChildren.Keys)
                {
                    var searchTypePair = groupedChildren[searchType];
                    InsertInHeap(seeds, child, reverse, searchTypePair.first, searchTypePair.second, searchType);
                }

                // The expanded node is released from its own group only after its children have
                // joined. If that group is reused, the new members raise ActiveCount before this
                // decrement, so the group is not released too early.
                OnSearchTermination(seeds, child);
            }
        }

        /// <summary>
        /// Puts each child into the group for its key and creates the group on first use. pending
        /// chooses which list of the pair receives the child.
        /// </summary>
        private void GroupChildren(List<AddressMatch> children, Dictionary<int, Pair<List<AddressMatch>, List<AddressMatch>>> groups, bool pending)
        {
            foreach (var child in children)
            {
                // For example, a child with BaseIndex 10 and StartIndex 2 shares key 12 with a
                // child that has BaseIndex 7 and StartIndex 5.
                var key = child.BaseIndex + child.StartIndex;
                Pair<List<AddressMatch>, List<AddressMatch>> group;

                if (!groups.ContainsKey(key))
                {
                    group = new Pair<List<AddressMatch>, List<AddressMatch>>(new List<AddressMatch>(), new List<AddressMatch>());
                    groups[key] = group;
                }
                else
                {
                    group = groups[key];
                }

                if (pending)
                {
                    group.first.Add(child);
                }
                else
                {
                    group.second.Add(child);
                }
            }
        }

        /// <summary>
        /// Handles one key group. Pending nodes are held back while tree nodes of the same key are
        /// active, and are queued directly otherwise.
        /// </summary>
        private void InsertInHeap(PriorityQueue<AddressMatch> seeds, AddressMatch child, bool reverse,
            List<AddressMatch> pendingNodes, List<AddressMatch> treeNodes, int searchType)
        {
            NodeGroup group = child.PendingGroup;

            // The expanded node's group is reused only when it belongs to this same key.
            if (group != null && group.GroupKey != searchType)
            {
                group = null;
            }

            if (pendingNodes.Count > 0)
            {
                // A node already held in the reused group is flagged IsDuplicate when any new
                // pending node passes its IsNamedAfter check. In CheckTreeNodeForMatches this flag
                // turns off outward reading.
                if (group != null)
                {
                    foreach (var groupNode in group.Nodes)
                    {
                        var checker = new ConnectedChecker();
                        checker.Reference = groupNode;

                        if (ArrayUtils.Exists<AddressMatch>(pendingNodes, checker.IsNamedAfter))
                        {
                            checker.Reference.IsDuplicate = true;
                        }
                    }
                }

                // When tree nodes exist, the pending nodes are passed to the group's Gather
                // instead of being queued, and a group is created if none is reused.
                if (treeNodes.Count > 0)
                {
                    group = group ?? new NodeGroup();
                    group.Gather(pendingNodes);
                }
                else
                {
                    foreach (var n in pendingNodes)
                    {
                        seeds.Enqueue(n);
                    }
                }
            }

            // Insert the rest.
            foreach (var n in treeNodes)
            {
                // Each tree node that survives EliminateChild joins the group, raising
                // ActiveCount, and is queued at once.
                if (!EliminateChild(n, treeNodes))
                {
                    if (group != null)
                    {
                        n.PendingGroup = group;
                        group.ActiveCount++;
                    }

                    seeds.Enqueue(n);
                }
            }

            // If no sibling joined the group, nothing would release it later, so its nodes are
            // queued now.
            if (group != null && group.ActiveCount == 0)
            {
                foreach (var pNode in group.Nodes)
                {
                    seeds.Enqueue(pNode);
                }
            }
        }

        /// <summary>
        /// Returns true to drop a candidate when all of these hold: its span is complete, its node
        /// group is not terminal, all the group's children are flagged, and the group has exactly
        /// one usable link whose target some sibling matches. A node without a group is always
        /// kept.
        /// </summary>
        private bool EliminateChild(AddressMatch candidate, List<AddressMatch> siblings)
        {
            var filter = new EdgeFilter();
            AddressMatcher.NodeGroup nodeGroup = Network.Nodes[candidate.Span.NodeIndex].Group;

            if (nodeGroup == null)
            {
                return false;
            }

            filter.Targets = nodeGroup.Children.FindAll(CachedPredicates.Instance.IsUsableLink);

            bool allFlagged = nodeGroup.Children.TrueForAll(CachedPredicates.Instance.IsFlagged);

            bool singleTarget = filter.Targets.Count == 1 && siblings.Exists(filter.MatchesTarget);

            // The non-short-circuit & has no effect on the result here, because every operand has
            // already been computed.
            return (candidate.Span.IsComplete && !nodeGroup.IsTerminal) & allFlagged & singleTarget;
        }

        /// <summary>
        /// Called once a grouped node's own children are queued. The last active member to finish
        /// releases the held pending nodes.
        /// </summary>
        private void OnSearchTermination(PriorityQueue<AddressMatch> seeds, AddressMatch child)
        {
            var group = child.PendingGroup;

            if (group != null)
            {
                group.ActiveCount--;

                if (group.ActiveCount == 0)
                {
                    foreach (var pNode in group.Nodes)
                    {
                        seeds.Enqueue(pNode);
                    }
                }
            }
        }

        /// <summary>
        /// Expands one dequeued child. subtrie marks expansion inside a side trie and is passed on
        /// to ExpandState and AddLeafStates.
        /// </summary>
        private void CheckTreeNodeForMatches(PriorityQueue<AddressMatch> seeds, AddressMatch child, bool subtrie)
        {
            // A child flagged as a duplicate is read without outward references, and side
            // transitions are read only when IncludeSide is set and the child does not skip sides.
            bool outward = !child.IsDuplicate;
            bool transition = !child.SkipSide && IncludeSide;

            LocationTrieReader.TrieNode trieNode = trieReader.ReadTrieNode(child.Offset, outward, true, transition);

            foreach (LocationTrieReader.TrieReference reference in trieNode.References)
            {
                // Only references whose name component overlaps the child's component mask are
                // expanded.
                if ((reference.NameComponent & child.ComponentMask) > 0)
                {
                    ExpandState(reference, seeds, child, subtrie);
                }
            }

            if (trieNode.Leaves.Count > 0)
            {
                AddressMatcher.SubstituteKind kinds = AddressMatcher.SubstituteKind.Flag4 |
                                                      AddressMatcher.SubstituteKind.Flag5 |
                                                      AddressMatcher.SubstituteKind.Flag7;

                // Flag10 substitutions are searched only outside side tries.
                if (!subtrie) kinds |= AddressMatcher.SubstituteKind.Flag10;

                // Leaves are examined only when the graph holds matches of these substitution
                // kinds for the child's span.
                List<AddressMatcher.QueryMatch> matches = graph.FindMatches(child.Span, kinds);

                if (matches.Count > 0)
                {
                    bool covered = false;

                    foreach (LocationTrieReader.TrieLeaf leaf in trieNode.Leaves)
                    {
                        if (!IsPhantomDuplicate(leaf, trieNode))
                        {
                            // AddLeafStates runs for every leaf that is not a phantom duplicate,
                            // and covered records whether any of those calls returned true.
                            covered = AddLeafStates(seeds, child, matches, leaf, subtrie, 0) | covered;
                        }
                    }

                    // Only a NoLeftTurn child whose leaves produced a result is passed to
                    // fallbackSource.
                    if (covered && fallbackSource != null &&
                        child.Kind == EntryKind.NoLeftTurn)
                    {
                        fallbackSource.AddSegment(child);
                    }
                }
            }
        }

        /// <summary>
        /// A leaf is skipped when partial matching is allowed, the leaf has a skip cost, and its
        /// node has more leaves than PhantomLeafCountLimit.
        /// </summary>
        private bool IsPhantomDuplicate(LocationTrieReader.TrieLeaf leaf, LocationTrieReader.TrieNode trieNode)
        {
            return AllowPartial && leaf.HasSkipCost && trieNode.Leaves.Count > PhantomLeafCountLimit;
        }
    }
}
