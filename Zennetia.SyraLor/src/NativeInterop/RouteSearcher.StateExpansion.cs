/*
 * These methods turn one search state (an AddressMatch) into successor states and push them onto a
 * priority queue, discarding each primary successor whose TotalCost exceeds
 * options.BaseMaxOperationCost. ExpandState follows one trie edge label, adding that label's cost
 * and its length to the consumed text. AddLeafStates runs at a trie leaf and turns each query
 * match into a Complete or Skip state that starts a fresh label walk, and it can also queue an
 * alternative at a linked sibling node. ExpandLocationTree reads the entries of a location tree
 * node and queues them as Complete states. Before it does so, it calls MarkVisited, which records
 * search keys in the shared options.VisitedStates set so that a position that was already expanded
 * stops there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
namespace NativeInterop {
    internal partial class RouteSearcher {
        /// <summary>
        /// Builds the single successor for following trie edge reference from subject; subtrie
        /// selects ExpandSide rather than Expand and picks the subtrie extra base.
        /// </summary>
        private void ExpandState(
            LocationTrieReader.TrieReference reference,
            PriorityQueue<AddressMatch> queue,
            AddressMatch subject,
            bool subtrie) {
            // matchFlag is passed by ref to ComputeLabelCost and can be changed there, so it is
            // copied onto next after construction rather than in the initializer.
            var matchFlag = subject.MatchFlag;
            // The node counts as final only if its graph node has none of the MaskMid substitute
            // bits set; exact additionally needs the subject to be unsubstituted.
            var atFinalNode = subject.Node.IsFinal &&
                    (graph.Nodes[
                        subject.Node.NodeIndex].
                        SubstituteType & AddressMatcher.SubstituteKind.MaskMid) ==
                    0;
            var exact = atFinalNode && !subject.Substituted;
            var cost = subject.MatchCost +
                    ComputeLabelCost(
                        reference.Label,
                        reference.NameComponent,
                        subject.CurrentComponent,
                        subject.ConsumedLength,
                        subject.PreviousLength,
                        exact, subtrie,
                        ref matchFlag);
            // Most fields are copied from subject; Offset moves to the edge target, ConsumedLength
            // grows by the label length (e.g. 3 consumed plus a 4-character label gives 7), and
            // CurrentComponent becomes the edge's name component.
            var next =
                new AddressMatch {
                    Offset = reference.Offset,
                    Node = subject.Node,
                    MatchCost = cost,
                    Context = subject.Context,
                    QueryCost = subject.QueryCost,
                    Errors = subject.Errors,
                    LocationRank = ComputeRank(reference.ChildOffsets),
                    ExtraData =
                        CombineExtra(
                            reference.ExtraFirst,
                            reference.ExtraSecond,
                            subtrie
                                ? subject.SubtrieExtraBase
                                : subject.ExtraBase),
                    ConsumedLength =
                        subject.ConsumedLength +
                        reference.Label.Length,
                    PreviousLength = subject.PreviousLength,
                    Penalty = subject.Penalty,
                    Kind = subtrie ? EntryKind.ExpandSide : EntryKind.Expand,
                    Tag = subject.Tag,
                    State = subject.State,
                    RegionMask = subject.RegionMask,
                    Substituted = subject.Substituted,
                    Filter = subject.Filter,
                    Scores = subject.Scores,
                    Parent = subject.Parent,
                    FallbackNode = subject.FallbackNode,
                    AllowedComponents = subject.AllowedComponents,
                    CurrentComponent = reference.NameComponent
                };
            next.MatchFlag = matchFlag;
            // Successors over the operation budget are dropped silently.
            if (next.TotalCost <= options.BaseMaxOperationCost) {
                queue.Enqueue(next);
            }
        }

        /// <summary>
        /// Convenience overload that wraps one span in a list with an empty error budget; the bool
        /// result of the list overload is discarded.
        /// </summary>
        private void AddLeafStates(PriorityQueue<AddressMatch> queue, AddressMatch subject, AddressMatcher.NodeSpan span, LocationTrieReader.TrieLeaf leaf, bool subtrie, int extraCost) {
            AddLeafStates(queue, subject, new List<AddressMatcher.QueryMatch>() {new AddressMatcher.QueryMatch(ref span, AddressMatcher.ErrorBudget.Empty)}, leaf, subtrie, extraCost);
        }

        /// <summary>
        /// Returns true when at least one primary state was enqueued; alternatives alone never set
        /// it.
        /// </summary>
        private bool AddLeafStates(PriorityQueue<AddressMatch> queue, AddressMatch subject, List<AddressMatcher.QueryMatch> matches, LocationTrieReader.TrieLeaf leaf, bool subtrie, int extraCost) {
            var couldHaveSubtrie = trieReader.TrieCouldHaveSubtrie(subtrie);
            // The leaf header is read once and shared by every match in the list.
            var header = trieReader.ReadTrieLeaf(leaf.Offset, subtrie);
            var added = false;
            foreach (var match in matches) {
                var target = match.Target;
                var offset = 0u;
                EntryKind kind;
                var penalty = subject.Penalty;
                AddressMatcher.QueryNode link = null;
                List<MatchScore> scores;
                AddressMatcher.ErrorBudget errors;
                int queryCost;
                AddressMatch next;
                // A Complete state is chosen when the leaf has no skip cost, when the target is
                // final, or when its node index is listed in TerminalNodes; any other case
                // produces a Skip state.
                if (header.SkipCost == 0 || target.IsFinal || options.TerminalNodes.Contains(target.NodeIndex)) {
                    offset = header.DataPosition;
                    kind = EntryKind.Complete;
                    // TryAdvanceDefault moves this match's target node in place; a failed advance
                    // adds a fixed 20 to the penalty.
                    if (couldHaveSubtrie && !graph.TryAdvanceDefault(ref target)) {
                        penalty += 20;
                    }
                } else {
                    // For Skip states the header's SkipCost is stored as the offset.
                    offset = header.SkipCost;
                    kind = EntryKind.Skip;
                    // A link is looked up only when the ParentSubstitute flag is set, the target
                    // node has a parent, and the target length is zero; in every other case link
                    // stays null and no alternative is queued.
                    if ((nodeFlags & AddressMatcher.SubstituteKind.ParentSubstitute) > 0) {
                        var filter = new ExclusionFilter();
                        filter.Origin = graph.Nodes[target.NodeIndex];
                        if (filter.Origin.ParentNodeInfo != null && target.Length == 0) {
                            link = filter.Origin.ParentNodeInfo.Children.Find(filter.IsOtherLinkFlagged);
                        }
                    }
                }
                scores = subject.Scores;
                errors = subject.Errors;
                queryCost = subject.QueryCost;
                // A match that carries errors merges its budget with the subject's and adds its
                // weighted non-fuzzy cost to the query cost.
                if (!match.Budget.HasNoErrors) {
                    errors = match.Budget.Plus(subject.Errors);
                    queryCost += match.Budget.WeightedNonFuzzyCost;
                }
                // When leaving a label walk, the consumed length is recorded as a Rank1 score and
                // pending errors are turned into score candidates and reset to Empty, so they are
                // not carried forward again.
                if (subject.Kind == EntryKind.Expand) {
                    // A new list is made so that the subject's Scores, which may be shared with
                    // other states, is not mutated.
                    scores = scores == null ? new List<MatchScore>() : new List<MatchScore>(scores);
                    if (subject.ConsumedLength > 0) {
                        scores.Add(new MatchScore(Rank.Rank1, subject.ConsumedLength));
                    }
                    if (!errors.HasNoErrors) {
                        scores.AddRange(errors.BuildCandidates(8));
                        errors = AddressMatcher.ErrorBudget.Empty;
                    }
                }
                penalty += SkipPenalty(leaf.HasSkipCost);
                // The new state starts a fresh walk: ConsumedLength is 0, PreviousLength takes the
                // subject's consumed length, both component fields reset to All, and extraCost is
                // added to MatchCost.
                next =
                    new AddressMatch {
                        Offset = offset,
                        Node = target,
                        MatchCost = subject.MatchCost + extraCost,
                        Context = subject.Context,
                        QueryCost = queryCost,
                        Errors = errors,
                        LocationRank = subject.LocationRank,
                        ExtraData = subject.ExtraData,
                        ConsumedLength = 0,
                        PreviousLength = subject.ConsumedLength,
                        Penalty = penalty,
                        Kind = kind,
                        Tag = subject.Tag,
                        State = subject.State,
                        RegionMask = subject.RegionMask,
                        Filter = subject.Filter,
                        Scores = scores,
                        Parent = subject.Parent,
                        FallbackNode = subject.FallbackNode,
                        AllowedComponents = LocationTrieReader.NameComponentKind.All,
                        CurrentComponent = LocationTrieReader.NameComponentKind.All
                    };
                if (next.TotalCost <= options.BaseMaxOperationCost) {
                    queue.Enqueue(next);
                    added = true;
                    // The alternative copies next, moves to the linked node, and pays the link
                    // cost and one neighbour error; it is enqueued without a second budget check.
                    if (link != null && ShouldExpandState(subject)) {
                        var alternative = next.Clone();
                        alternative.Node = graph.MoveToNode(alternative.Node, link.NodeIndex, false);
                        alternative.QueryCost += link.TotalCost;
                        alternative.Errors = alternative.Errors.AddNeighbour(1);
                        queue.Enqueue(alternative);
                    }
                }
            }
            return added;
        }

        /// <summary>
        /// Alternatives are allowed when heuristics are on or when a fallback node is available.
        /// </summary>
        private bool ShouldExpandState(AddressMatch subject) {
            return UseHeuristics || HasFallbackNode(subject);
        }

        private bool HasFallbackNode(AddressMatch subject) {
            // Either the state's own fallback node or a class-level fallbackSource counts.
            return subject.FallbackNode != null || fallbackSource != null;
        }

        private void ExpandLocationTree(PriorityQueue<AddressMatch> queue, AddressMatch subject) {
            var evaluator = new CandidateEvaluator();
            evaluator.Network = this;
            evaluator.Subject = subject;
            evaluator.Queue = queue;
            // A subject whose search keys were already seen yields no successors.
            if (MarkVisited(evaluator.Subject, options.VisitedStates)) {
                return;
            }
            // The evaluator's TryEvaluate is handed to the reader as a callback, so evaluation
            // happens while the node is being read.
            var entries = trieReader.ReadLocationTreeNode(evaluator.Subject.Offset, evaluator.TryEvaluate);
            foreach (var entry in entries) {
                // Rank never drops along a path: a subject with rank 3 and an entry ranking 5
                // gives 5, while an entry ranking 2 keeps 3.
                var rank = Math.Max(evaluator.Subject.LocationRank, ComputeRank(new uint[] { entry.Key }));
                var next = new AddressMatch {
                    Offset = entry.DataOffset,
                    Node = evaluator.Subject.Node,
                    MatchCost = evaluator.Subject.MatchCost,
                    Context = evaluator.Subject.Context,
                    QueryCost = evaluator.Subject.QueryCost,
                    Errors = evaluator.Subject.Errors,
                    LocationRank = rank,
                    ExtraData =
                        entry.HasExtra
                            ? CombineExtra(entry.ExtraFirst, entry.ExtraSecond, evaluator.Subject.SubtrieExtraBase)
                            : evaluator.Subject.ExtraData,
                    ConsumedLength = evaluator.Subject.ConsumedLength + 1,
                    PreviousLength = evaluator.Subject.PreviousLength,
                    Penalty = evaluator.Subject.Penalty,
                    Kind = EntryKind.Complete,
                    Tag = evaluator.Subject.Tag,
                    State = evaluator.Subject.State,
                    RegionMask = evaluator.Subject.RegionMask,
                    Filter = evaluator.Subject.Filter,
                    Scores = evaluator.Subject.Scores,
                    Parent = evaluator.Subject.Parent,
                    FallbackNode = evaluator.Subject.FallbackNode,
                    AllowedComponents = evaluator.Subject.AllowedComponents,
                    CurrentComponent = LocationTrieReader.NameComponentKind.All
                };
                if (next.TotalCost <= options.BaseMaxOperationCost) {
                    evaluator.Queue.Enqueue(next);
                }
            }
        }

        /// <summary>
        /// Returns true when the state was already seen; when it was not, its keys are recorded as
        /// a side effect.
        /// </summary>
        private bool MarkVisited(AddressMatch subject, Set<ulong> visited) {
            // Only states that have consumed nothing or that sit inside a label walk are
            // deduplicated; Complete and Skip states with consumed text always pass through, so
            // the same trie position can be queued more than once by those kinds.
            if (subject.ConsumedLength == 0 || subject.Kind == EntryKind.Expand || subject.Kind == EntryKind.ExpandSide) {
                var keys = ToSearchKeys(ref subject.Node, subject.Offset, subject.IsSubtrie);
                // An overlap on any single key counts as visited; otherwise every key is added, so
                // a later state that shares any of them is rejected.
                if (visited.Intersects(keys)) {
                    return true;
                }
                visited.AddRange(keys);
            }
            return false;
        }
    }
}
