using System;
using System.Collections.Generic;
using Zennetia.SyraLor;

namespace NativeInterop {
    /// internal class RouteSearcher
    internal partial class RouteSearcher {
        /// public enum SearchPolicy
        public enum SearchPolicy {
            /// Forward
            Forward = 0,
            /// Reverse
            Reverse = 1,
        }

        /// internal class SearchOptions
        internal partial class SearchOptions : IRetryPolicy {
            public int TotalCost {
                get {
                    // An empty queue reports int.MaxValue so any real cost compares as cheaper.
                    // The handicap is not added here, which keeps this branch clear of overflow.
                    if (candidates.Count <= 0) return int.MaxValue;

                    // Cost of the cheapest waiting candidate plus the fixed handicap, for example
                    // 120 + 30 = 150. Peek assumes the queue orders by TotalCost and leaves the
                    // queue unchanged. A head cost near int.MaxValue with a positive handicap
                    // wraps negative.
                    return candidates.Peek().TotalCost + CostHandicap;
                }
            }

            /// internal sealed class CostComparer
            [System.Serializable]
            internal sealed class CostComparer {
                /// public static BinaryOperation<int, AddressMatch, AddressMatch> CostSelector
                public static BinaryOperation<int, RouteSearcher.AddressMatch, RouteSearcher.AddressMatch> CostSelector;
                /// public static readonly CostComparer Instance
                public static readonly RouteSearcher.SearchOptions.CostComparer Instance =
                    new RouteSearcher.SearchOptions.CostComparer();
                /// internal int CompareCost(AddressMatch first, AddressMatch second)
                internal int CompareCost(RouteSearcher.AddressMatch first, RouteSearcher.AddressMatch second) {
                    // Ascending by TotalCost, so the lower cost sorts first; equal costs compare
                    // as 0 and keep no defined order.
                    return first.TotalCost.CompareTo(second.TotalCost);
                }
            }
        }

        /// internal delegate Zennetia.SyraLor.LatLon[] GeometryCallback(uint candidate, bool linkEndsOnly, out int streetFlags, out bool isRoundabout)
        internal delegate Zennetia.SyraLor.LatLon[] GeometryCallback(
            uint candidate,
            bool linkEndsOnly,
            out int streetFlags,
            out bool isRoundabout);

        /// internal class ExpansionContext
        internal class ExpansionContext {
            /// public ushort Rank
            public ushort Rank;
            /// public int Weight
            public int Weight;
            /// public Step Limits
            public Step Limits;
            /// public Zennetia.SyraLor.BoundingBox Bounds
            public Zennetia.SyraLor.BoundingBox Bounds;
            /// public bool IsOneWay
            public bool IsOneWay;
            /// public bool IsLocked
            public bool IsLocked;
            /// public System.Collections.Generic.List<RouteSearcher.ExpansionContext> Children
            public System.Collections.Generic.List<RouteSearcher.ExpansionContext> Children =
                new System.Collections.Generic.List<RouteSearcher.ExpansionContext>();
            /// public ExpansionContext Clone()
            public ExpansionContext Clone() {
                // MemberwiseClone copies the value fields and the Limits and Bounds members as
                // they stand. Only the child list is replaced below.
                var value = MemberwiseClone() as RouteSearcher.ExpansionContext;
                // A new list holding the same child objects, so adding or removing children on the
                // clone leaves the source list alone. The child contexts themselves are shared.
                value.Children = new System.Collections.Generic.List<RouteSearcher.ExpansionContext>(Children);
                return value;
            }
        }
        /// internal delegate RouteSearcher.CandidateResult PassageCallback(RouteSearcher.ExpansionContext verificationDetails)
        internal delegate CandidateResult PassageCallback(RouteSearcher.ExpansionContext verificationDetails);
        /// internal delegate void CandidateCallback(CacheRecord candidate, out bool shouldContinueSearching, out bool skippedLazyLoadingNodes, RouteSearcher.PassageCallback verificationFunc)
        internal delegate void CandidateCallback(
            CacheRecord candidate,
            out bool shouldContinueSearching,
            out bool skippedLazyLoadingNodes,
            PassageCallback verificationFunc);
        /// internal class CandidateResult
        internal class CandidateResult {
            /// public bool IsValid
            public bool IsValid;
            /// public int Penalty
            public int Penalty;
        }

        /// private sealed class ConnectedChecker
        private sealed class ConnectedChecker {
            /// public RouteSearcher.AddressMatch Reference
            public RouteSearcher.AddressMatch Reference;
            /// internal bool IsNamedAfter(RouteSearcher.AddressMatch match)
            internal bool IsNamedAfter(RouteSearcher.AddressMatch match) {
                // The trailing space restricts matches to whole-word extensions: for the key
                // "Main", "Main St" matches but "Mainline" does not. Ordinal comparison ignores
                // culture, and an identical key never matches.
                return match.Key.StartsWith(Reference.Key + " ", System.StringComparison.Ordinal);
            }
        }
        /// private sealed class EdgeFilter
        private sealed class EdgeFilter {
            /// public System.Collections.Generic.List<AddressMatcher.QueryNode> Targets
            public System.Collections.Generic.List<AddressMatcher.QueryNode> Targets;
            /// internal bool MatchesTarget(RouteSearcher.AddressMatch match)
            internal bool MatchesTarget(RouteSearcher.AddressMatch match) {
                // Only the first target is checked, and only at sub-index 0, so Targets must hold
                // at least one node.
                return match.Location.NodeIndex == Targets[0].NodeIndex &&
                   match.Location.SubIndex == 0;
            }
        }
        /// private sealed class CachedPredicates
        [System.Serializable]
        private sealed class CachedPredicates {
            /// public static readonly RouteSearcher.CachedPredicates Instance
            public static readonly RouteSearcher.CachedPredicates Instance =
                new RouteSearcher.CachedPredicates();
            /// public static System.Predicate<AddressMatcher.QueryNode> IsUsable
            public static System.Predicate<AddressMatcher.QueryNode> IsUsable;
            /// public static System.Predicate<AddressMatcher.QueryNode> IsBlocked
            public static System.Predicate<AddressMatcher.QueryNode> IsBlocked;
            /// public static System.Predicate<AddressMatcher.QueryNode> IsPassable
            public static System.Predicate<AddressMatcher.QueryNode> IsPassable;
            /// public static System.Predicate<AddressMatcher.QueryNode> IsAccessible
            public static System.Predicate<AddressMatcher.QueryNode> IsAccessible;
            /// internal bool IsUsableLink(AddressMatcher.QueryNode node)
            internal bool IsUsableLink(AddressMatcher.QueryNode node) {
                // Usable only for a pure substitution that carries no skip edit.
                return node.IsPureSubstitution && !node.HasSkipEdit;
            }

            /// internal bool IsFlagged(AddressMatcher.QueryNode node)
            internal bool IsFlagged(AddressMatcher.QueryNode node) {
                return node.IsPureSubstitution;
            }
            /// internal bool IsSubstitutable(AddressMatcher.QueryNode node)
            internal bool IsSubstitutable(AddressMatcher.QueryNode node) {
                // Tests bit value 4 of the substitute type; any other bits set alongside it do not
                // matter.
                return (node.SubstituteType & AddressMatcher.SubstituteKind.Flag3) > 0;
            }
            /// internal bool IsSubstitutableOnly(AddressMatcher.QueryNode node)
            internal bool IsSubstitutableOnly(AddressMatcher.QueryNode node) {
                // Same bit test as IsSubstitutable, so the two currently return the same result
                // for every node.
                return (node.SubstituteType & AddressMatcher.SubstituteKind.Flag3) > 0;
            }
        }

        /// private sealed class ExclusionFilter
        private sealed class ExclusionFilter {
            /// public AddressMatcher.QueryNode Origin
            public AddressMatcher.QueryNode Origin;
            /// internal bool IsOtherLinkFlagged(AddressMatcher.QueryNode node)
            internal bool IsOtherLinkFlagged(AddressMatcher.QueryNode node) {
                // Reference comparison, so only the exact Origin instance is excluded; bit value
                // 64 marks the node as flagged.
                return node != Origin && (node.SubstituteType & AddressMatcher.SubstituteKind.Flag7) > 0;
            }
        }

        /// private sealed class NodeSkipFilter
        private sealed class NodeSkipFilter {
            /// public int TargetIndex
            public int TargetIndex;
            /// public bool AllowSelf
            public bool AllowSelf;
            /// public RouteSearcher Network
            public RouteSearcher Network;
            /// internal bool IsCandidateAllowed(AddressMatcher.QueryNode node)
            internal bool IsCandidateAllowed(AddressMatcher.QueryNode node) {
                // Operator precedence: & binds tighter than |, so this reads as (index differs) |
                // (AllowSelf && both mid masks clear). A node that differs from the target always
                // passes, whatever its own or the target's mid substitution bits hold. Only when
                // the indexes match do AllowSelf and the mask checks decide. Both sides of | are
                // always evaluated, so graph.Nodes[TargetIndex] is read on every call and
                // TargetIndex must be a valid index.
                return !(node.NodeIndex == TargetIndex) |
                   AllowSelf &&
                   (node.SubstituteType & AddressMatcher.SubstituteKind.MaskMid) == 0 &&
                   (Network.graph.Nodes[TargetIndex].SubstituteType &
                   AddressMatcher.SubstituteKind.MaskMid) == 0;
            }

            /// internal bool IsNodeAllowed(AddressMatcher.QueryNode node)
            internal bool IsNodeAllowed(AddressMatcher.QueryNode node) {
                // True for every node except the one at TargetIndex, which passes only when
                // AllowSelf is set. Non-short-circuit | has no side effect here because both
                // operands are plain field reads.
                return !(node.NodeIndex == TargetIndex) | AllowSelf;
            }
        }
        /// internal enum EntryKind
        internal enum EntryKind {
            /// None
            None,
            /// NoLeftTurn
            NoLeftTurn,
            /// NoRightTurn
            NoRightTurn,
            /// NoUTurn
            NoUTurn,
            /// NoStraight
            NoStraight,
            /// Toll
            Toll,
            /// Closed
            Closed,
            /// <summary>
            /// The names the search steps use for the kinds: a label walk (Expand, ExpandSide in a
            /// subtrie), a leaf's location tree (Complete), a skip that goes on matching roads
            /// (Skip) and a reversed transfer (Transfer).
            /// </summary>
            Expand = NoLeftTurn,
            ExpandSide = NoStraight,
            Complete = Toll,
            Skip = NoRightTurn,
            Transfer = NoUTurn,
        }
        /// private sealed class CandidateEvaluator
        private sealed class CandidateEvaluator {
            /// public RouteSearcher.AddressMatch Subject
            public RouteSearcher.AddressMatch Subject;
            /// public PriorityQueue<RouteSearcher.AddressMatch> Queue
            public PriorityQueue<RouteSearcher.AddressMatch> Queue;
            /// public RouteSearcher Network
            public RouteSearcher Network;
            /// internal bool TryEvaluate(uint offset, bool skipRequeue)
            internal bool TryEvaluate(uint offset, bool skipRequeue) {
                // Recorded before expansion so the options know the cost of the candidate being
                // expanded, even if expansion stops partway.
                Network.options.CostForLastCandidate = Subject.TotalCost;
                bool result;
                // ExpandSearchNode returning false stops the whole search, not just this
                // candidate. The subject is then kept for resumption, and true is reported so the
                // caller treats the step as handled.
                if (!Network.ExpandSearchNode(offset, Queue, Subject, false, out result)) {
                    Network.stopped = true;

                    if (!skipRequeue) {
                        // The stream position is captured after the failed expansion, so a
                        // requeued subject resumes from where the reader stopped rather than from
                        // the original offset.
                        Subject.StreamOffset = (uint)Network.trieReader.StreamPosition;
                        // Record against our attempted edge that we went to there and failed
                        Queue.Enqueue(Subject);
                    }

                    // Overrides whatever ExpandSearchNode wrote to result; a stopped search always
                    // yields true.
                    result = true;
                }
                return result;
            }
        }
        /// private sealed class SearchStep
        private sealed class SearchStep {
            /// public RouteSearcher.CandidateResult result
            public RouteSearcher.CandidateResult result;
            /// public uint Offset
            public uint Offset;
            /// public StreetSet Options
            public StreetSet Options;
            /// public RouteSearcher.AddressMatch Subject
            public RouteSearcher.AddressMatch Subject;
            /// public RouteSearcher Network
            public RouteSearcher Network;

            /// internal RouteSearcher.CandidateResult Evaluate(RouteSearcher.ExpansionContext context)
            internal RouteSearcher.CandidateResult Evaluate(RouteSearcher.ExpansionContext context) {
                // The result is stored as well as returned, so the step keeps the outcome of its
                // most recent evaluation.
                result = Network.EvaluateCandidate(context, Offset, Options, Subject);

                return result;
            }
        }
        /// private sealed class CandidateLoader
        private sealed class CandidateLoader {
            /// public RouteSearcher.AddressMatch Subject
            public RouteSearcher.AddressMatch Subject;
            /// public bool IsLoaded
            public bool IsLoaded;
            /// public RouteSearcher Network
            public RouteSearcher Network;
            /// internal void LoadIfNeeded()
            internal void LoadIfNeeded() {
                // Segments are registered only when the graph holds a node matching the subject.
                // Otherwise IsLoaded keeps its prior value.
                if (Network.graph.HasMatchingNode(Subject.Node)) {
                    IsLoaded = Network.RegisterVisitedSegments(Subject);
                }
            }
        }

        /// private sealed class IdResolver
        private sealed class IdResolver {
            /// public uint BaseId
            public uint BaseId;
            /// public bool UseHighBits
            public bool UseHighBits;
            /// internal ulong ComputeKey(uint id)
            internal ulong ComputeKey(uint id) {
                // The resolver holds the fixed base id and high-bit choice, so callers supply only
                // the varying id.
                return BuildSearchKey(id, BaseId, UseHighBits);
            }
        }
        /// public enum FlagSet
        public enum FlagSet {
            /// Standard
            Standard = 0,
            /// Ramp
            Ramp = 1,
            /// Ferry
            Ferry = 2,
        }
        /// public enum CostTable
        public enum CostTable {
            /// Initial
            Initial = 0,
            /// Expanding
            Expanding = 1,
            /// Refining
            Refining = 2,
            /// Finished
            Finished = 3,
            /// <summary>
            /// The tables a child search of a fallback node uses: Accessible for tries with side
            /// tries, Standard otherwise.
            /// </summary>
            Standard = Initial,
            Accessible = Expanding,
        }
    }
}
