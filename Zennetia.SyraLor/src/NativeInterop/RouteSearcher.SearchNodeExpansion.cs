using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
    partial class RouteSearcher
    {
        internal bool FindRoute(uint streetId, uint offset, RouteSearcher.AddressMatch origin, RouteSearcher.AddressMatch target, StreetType primaryType, StreetType secondaryType, List<GeocodeResult> nodes)
        {
            StreetSet nextStop = new StreetSet
            {
                Id = streetId,
                Name = origin.Key,
                Markers = origin.Items,
                Nodes = nodes,
                Options = origin,
                PrimaryType = primaryType,
                SecondaryType = secondaryType
            };

            bool restricted;

            uint segmentRef = PackSegmentRef(ref target.Segment);

            return ExpandSearchNodeFromParent(offset, segmentRef, Candidates, target, nextStop, true, out restricted);
        }

        private bool ExpandSearchNode(uint offset, PriorityQueue<RouteSearcher.AddressMatch> queue, RouteSearcher.AddressMatch match, bool isDirect, out bool restricted)
        {
            restricted = false;

            uint segmentRef = PackSegmentRef(ref match.Segment);

            // The key packs the segment ref into the high 32 bits and the offset into the low 32,
            // so a state is identified by segment, offset and direction together.
            ulong key = BuildSearchKey(segmentRef, offset,
                match.IsReversed);

            Set<string> keys;
            // A state is skipped only when this exact match key has already reached it; other keys
            // arriving at the same state are still expanded.
            if (options.VisitedKeys.TryGetValue(key, out keys) && keys.Contains(match.Key))
            {
                // Returning true here treats an already visited state as found, so duplicates add
                // no new work.
                return true;
            }
            if (keys == null)
            {
                keys = new Set<string>();
                options.VisitedKeys[key] = keys;
            }
            keys.Add(match.Key);

            if (HasFallbackNode(match))
            {
                restricted = IsRestricted(match);

                bool found = true;
                if (!restricted)
                {
                    if (match.Observer != null)
                    {
                        found =
                            match.Observer.TryFindForward(
                                offset, match, this,
                                segmentRef, GetSegmentIds(ref match.Segment));
                    }
                    else
                    {
                        found = fallbackSource.MatchBackward(offset,
                            match);
                    }
                }
                return found;
            }
            return ExpandSearchNodeFromParent(offset, segmentRef, queue, match, null,
                isDirect, out restricted);
        }

        private bool ExpandSearchNodeFromParent(uint offset, uint parentRef, PriorityQueue<RouteSearcher.AddressMatch> queue, RouteSearcher.AddressMatch match, StreetSet streetSet, bool isDirect, out bool restricted)
        {
            SearchStep step = new SearchStep();
            step.Network = this;
            step.Offset = offset;
            step.Options = streetSet;
            step.Subject = match;

            restricted = false;

            step.result = null;

            bool found;
            bool fuzzyConnectToStreet;
            CandidateFunc(
                new CacheRecord
                {
                    Revision = step.Offset,
                    Source = step.Subject.Segment,
                    Length = parentRef,
                    Key = step.Subject.Key,
                    Metadata = step.Subject.Metadata,
                    Items = step.Subject.Items,
                    Owner = step.Options,
                    IsEnabled = isDirect,
                    Priority = step.Subject.Priority
                },
                out found,
                out fuzzyConnectToStreet,
                new PassageCallback(step.Evaluate));

            if (ShouldExpandState(step.Subject))
            {
                restricted = CountPassage(step.Subject, step.result, parentRef);
            }
            // A transfer is queued only off the direct path, when fuzzy connection was reported,
            // no result was produced, and the passage is not restricted.
            if (!isDirect && fuzzyConnectToStreet && ShouldExpandState(step.Subject) && step.result == null && !restricted)
            {
                EnqueueCandidate(queue, step.Subject, step.Offset);
            }

            return found;
        }

        private bool CountPassage(RouteSearcher.AddressMatch match, RouteSearcher.CandidateResult result, uint parentRef)
        {
            bool reached = HasFallbackNode(match);
            if (!reached)
            {
                // A parent ref with no entry yet starts at zero passages.
                uint count =
                        (options.PassageCounts.ContainsKey(parentRef)
                            ? options.PassageCounts[parentRef]
                            : 0);

                if (count != uint.MaxValue)
                {
                    // Once a result exists or the count hits 25, the counter is pinned at
                    // uint.MaxValue, and the check above stops it from ever changing again.
                    count = result != null || count == 25 ? uint.MaxValue : count + 1;
                    options.PassageCounts[parentRef] = count;
                }
                // This is true only on the pass that takes the count from 24 to 25, so the cap
                // restricts a passage once rather than on every later visit.
                reached = count == 25 && count != uint.MaxValue;
            }
            // Reaching the cap alone is not enough; the node must also pass the restriction load.
            return reached && IsRestricted(match);
        }

        private bool IsRestricted(RouteSearcher.AddressMatch match)
        {
            CandidateLoader loader = new CandidateLoader();
            loader.Network = this;
            loader.Subject = match;

            // Nodes in the exclusion set are never restricted, whatever their group holds.
            if (options.ExcludedNodes.Contains(loader.Subject.Origin.NodeIndex))
            {
                return false;
            }

            loader.IsLoaded = false;

            AddressMatcher.QueryNode node = graph.Nodes[loader.Subject.Segment.NodeIndex];
            if (node.Group != null)
            {
                // The restriction load runs only when no child of the group is substitutable, and
                // without moving the trie reader.
                if (!node.Group.Children.Exists(CachedPredicates.Instance.IsSubstitutable))
                {
                    trieReader.PerformWithoutMovingReader(new Action(loader.LoadIfNeeded));
                }
            }

            return loader.IsLoaded;
        }

        private bool RegisterVisitedSegments(RouteSearcher.AddressMatch match)
        {
            AddressMatcher.QueryNode node = graph.Nodes[match.Segment.NodeIndex];
            if (node.Group != null)
            {
                // A group with any substitutable-only child marks no segments and reports false.
                if (node.Group.Children.Exists(CachedPredicates.Instance.IsSubstitutableOnly))
                {
                    return false;
                }
            }

            foreach (uint segmentId in GetSegmentIds(ref match.Segment, true))
            {
                options.VisitedSegments.Add(segmentId);
            }
            return true;
        }

        private void EnqueueCandidate(PriorityQueue<RouteSearcher.AddressMatch> queue, RouteSearcher.AddressMatch match, uint offset)
        {
            RouteSearcher.AddressMatch copy = match.Clone();
            copy.Offset = offset;
            copy.Kind = EntryKind.Transfer;
            // Queued transfers are always marked reversed, so their visited keys fall in the
            // reversed key space.
            copy.IsReversed = true;
            // Copies whose total cost is already over the limit are dropped here rather than
            // expanded later.
            if (copy.TotalCost <= options.BaseMaxOperationCost)
            {
                queue.Enqueue(copy);
            }
        }

        private CandidateResult EvaluateCandidate(RouteSearcher.ExpansionContext context, uint offset, StreetSet streetSet, RouteSearcher.AddressMatch match)
        {
            if (context.IsOneWay)
            {
                // One-way contexts record their segments as visited before the lock check, so
                // locked candidates are still marked.
                RegisterVisitedSegments(match);
                if (context.IsLocked)
                {
                    return
                        new RouteSearcher.CandidateResult {IsValid = false};
                }
            }
            int cost = match.ComputeCost(context, this);
            RouteSearcher.CandidateResult result = new RouteSearcher.CandidateResult
            {
                IsValid = true,
                Penalty = cost + options.CostHandicap
            };

            // When Enabled is set, a cost above the current limit rejects the candidate and leaves
            // the limit unchanged.
            if (Enabled && cost > options.BaseMaxOperationCost)
            {
                result.IsValid = false;
            }
            else if (Enabled)
            {
                int matchHandicap = 0;
                int optionsHandicap = 0;
                int bound = Math.Max(match.ComputeBound(context, this, out matchHandicap),
                    streetSet != null
                        ? streetSet.Options.ComputeBound(context,
                            this, out optionsHandicap) : 0);
                int handicap = Math.Max(matchHandicap, optionsHandicap);
                // The new bound keeps a margin of at least 50 over the computed bound and never
                // drops below the largest handicap plus MaxCostHandicap. For example, with bound
                // 400 and handicap 100 it becomes max(100 + MaxCostHandicap, 450).
                bound = Math.Max(handicap + MaxCostHandicap, bound + 50);
                // The limit only ever tightens, so later candidates are judged against the best
                // bound found so far.
                if (bound < options.BaseMaxOperationCost)
                {
                    options.BaseMaxOperationCost = bound;
                }
            }

            return result;
        }

        private ulong[] ToSearchKeys(ref AddressMatcher.NodeSpan span, uint baseId, bool useHighBits)
        {
            IdResolver resolver = new IdResolver();
            resolver.BaseId = baseId;
            resolver.UseHighBits = useHighBits;

            uint[] segmentIds = GetSegmentIds(ref span, true);

            return ArrayUtils.ConvertAll<uint, ulong>(segmentIds, new Function<ulong, uint>(resolver.ComputeKey));
        }

        internal uint[] GetSegmentIds(ref AddressMatcher.NodeSpan span, bool allowSelf = false)
        {
            NodeSkipFilter filter = new NodeSkipFilter();
            filter.Network = this;
            filter.AllowSelf = allowSelf;

            // A span without a node yields either nothing or, when self is allowed, just its own
            // packed ref.
            if (!span.HasNode)
            {
                if (!filter.AllowSelf)
                {
                    return new uint[0];
                }
                return new[] {PackSegmentRef(ref span)};
            }

            filter.TargetIndex = span.NodeIndex;
            List<AddressMatcher.QueryNode> list;
            if (graph.Nodes[span.NodeIndex].Group == null)
            {
                list = graph.TerminalNodes.FindAll(filter.IsCandidateAllowed);
            }
            else
            {
                AddressMatcher.NodeGroup group = graph.Nodes[span.NodeIndex].Group;
                list = group.Pending.FindAll(filter.IsNodeAllowed);
            }

            return list.ConvertAll<uint>(GetNodeId).ToArray();
        }

        internal static uint PackSegmentRef(ref AddressMatcher.NodeSpan span)
        {
            // Both values are truncated to 16 bits, so a node index or length above 65535 wraps
            // and can collide with another span.
            return PackUInt16Pair((ushort) span.NodeIndex, (ushort) span.Length);
        }

        private static uint PackUInt16Pair(ushort high, ushort low)
        {
            uint result = ((uint) high) << 16;
            result = result | low;
            return result;
        }

        private static ulong BuildSearchKey(uint high, uint low, bool reversed)
        {
            if (reversed)
            {
                // Setting the top bit puts reversed traversals in their own key space, so the same
                // segment and offset seen forward and reversed count as distinct states.
                high = high | uint.MaxValue/2 + 1;
            }
            return BuildPairKey(high, low);
        }

        private static ulong BuildPairKey(uint high, uint low)
        {
            ulong result = ((ulong) high) << 32;
            result = result | low;
            return result;
        }

        private static int GetMatchCost(AddressMatcher.TextMatch searchResult)
        {
            if (!searchResult.IsWindowExceeded)
            {
                return ScaleCost(searchResult.Budget.FuzzyErrors);
            }

            // When the window is exceeded, a fixed cost of 300 replaces the per-error cost, which
            // is higher from two fuzzy errors on (500).
            return 300;
        }

        private static int ScaleCost(int fuzzyErrors)
        {
            // Each fuzzy error costs 250; for example, 2 errors cost 500.
            return AddressMatcher.FuzzyErrorCost*fuzzyErrors;
        }

        public static int GetRoadClassCost(Step step)
        {
            switch (step)
            {
                case Step.Step3:
                case Step.Step4:
                case Step.Step7:
                    return 250;

                case Step.Step5:
                case Step.Step6:
                    return 300;

                case Step.Step8:
                case Step.Step9:
                    return CountrySearchRadius;
            }

            // Steps not listed add no road-class cost.
            return 0;
        }
    }
}
