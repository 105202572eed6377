/*
 * Models one node of an expanded address query and the state of a text match that runs over those
 * nodes. A QueryNode holds its query text, the group it is pending in, the parent group and a list
 * of MatchScore edits; its substitution flags and extra data decide the extra charge that
 * EditsWithSubstitute and TotalCost add on top of those edits. QueryMatch pairs a NodeSpan with an
 * ErrorBudget. TextMatch carries a match in progress and rebuilds the recent query text by walking
 * its ChainLink path back through the matcher's Nodes by level. ErrorBudget keeps one error count
 * per rank, taken from explicit counts, copied from another budget, or summed from a list of
 * MatchScore edits.
 */
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Normalization;

namespace NativeInterop
{
    internal partial class AddressMatcher
    {
        #region QueryNode
        internal class QueryNode
        {
            public string Query
            {
                get { return query; }
                set { query = value; }
            }
            public int NodeIndex
            {
                get { return nodeIndex; }
                set { nodeIndex = value; }
            }
            /// <summary>
            /// The setter keeps group membership in step: it calls Remove on the old group's
            /// Pending and Add on the new one's, so assigning null detaches the node; the
            /// ReferenceEquals check stops a reassignment of the same group from removing and
            /// re-adding it.
            /// </summary>
            public NodeGroup Group
            {
                get { return nodeGroup; }
                set
                {
                    if (ReferenceEquals(nodeGroup, value))
                        return;

                    if (nodeGroup != null)
                        nodeGroup.Pending.Remove(this);

                    if (value != null)
                        value.Pending.Add(this);

                    nodeGroup = value;
                }
            }

            /// <summary>
            /// BuildQueryText places this group's string form between this node's query and the
            /// query of the node before it.
            /// </summary>
            public NodeGroup ParentNodeInfo
            {
                get { return parentGroup; }
                set { parentGroup = value; }    
            }
            public bool IsOriginalPath
            {
                get { return isOriginalPath; }
                set { isOriginalPath = value; }
            }
            /// <summary>
            /// True when no edit is Rank7 or Rank8; an empty edit list gives true.
            /// </summary>
            public bool HasNoDuplicateOrSkip
            {
                get { return !Edits.Exists(delegate(MatchScore c) { return c.Method == Rank.Rank7 || c.Method == Rank.Rank8; }); }
            }
            public void AddEdits(List<MatchScore> additionalEdits)
            {
                editList.AddRange(additionalEdits);
            }
            /// <summary>
            /// Returns the live list, so callers that change it change this node's edits.
            /// </summary>
            public List<MatchScore> Edits { get { return editList; } }
            /// <summary>
            /// Builds a new list each call, so adding to the result leaves editList alone. It
            /// appends one Rank3 edit of distance 1 when extended, otherwise one Rank5 edit of
            /// distance 1 when marker data is present; for example two edits plus IsExtended gives
            /// three entries. An ErrorBudget built from this list counts that extra edit under
            /// NeighbourErrors or OptionalTokenErrors.
            /// </summary>
            public List<MatchScore> EditsWithSubstitute
            {
                get
                {
                    List<MatchScore> costs = new List<MatchScore>(Edits);
                    if (IsExtended)
                        costs.Add(new MatchScore(Rank.Rank3, 1));
                    else if (HasMarkerData)
                        costs.Add(new MatchScore(Rank.Rank5, 1));
                    return costs;
                }
            }

            /// <summary>
            /// Weighted error sum used for ranking. Extended substitution and marker data are
            /// charged once and exclusively. Rank6, Rank7, Rank8 and Rank2 edits are scaled by
            /// their error cost, and Rank1 counts its bare distance. Any other rank, Rank3 and
            /// Rank5 among them, adds nothing here, so an edit of those kinds in Edits is ignored.
            /// For example, two Rank1 edits of distance 1 plus one Rank7 edit of distance 2 cost 2
            /// + 2 * DuplicateErrorCost.
            /// </summary>
            public int TotalCost
            {
                get
                {
                    int errors = 0;
                    // The extended check comes first, so a node that is both extended and has
                    // marker data is charged NeighbourErrorCost only.
                    if (IsExtended)
                        errors += NeighbourErrorCost;
                    else if (HasMarkerData)
                        errors += OptionalTokenErrorCost;
                    foreach (MatchScore addition in editList)
                    {
                        if (addition.Method == Rank.Rank6)
                            errors += ApproximateSubstituteErrorCost * addition.Distance;
                        else if (addition.Method == Rank.Rank7)
                            errors += DuplicateErrorCost * addition.Distance;
                        else if (addition.Method == Rank.Rank8)
                            errors += SkipErrorCost * addition.Distance;
                        else if (addition.Method == Rank.Rank2)
                            errors += FuzzyErrorCost * addition.Distance;
                        else if (addition.Method == Rank.Rank1)
                            errors += addition.Distance;
                    }
                    return errors;
                }
            }

            public SubstituteKind SubstituteType
            {
                get { return substituteType; }
                set { substituteType = value; }
            }
            public object ExtraData
            {
                get { return extraData; }
                set { extraData = value; }
            }
            public bool IsPureSubstitution
            {
                // Needs empty query text and at least one substitute bit; then either no bit of
                // MaskMid is set or there is no extra data.
                get { return Query.Length == 0 && SubstituteType != 0 && 
                    ((SubstituteType & SubstituteKind.MaskMid) == 0 || ExtraData == null); }
            }
            public bool IsExtended { get { return (SubstituteType & SubstituteKind.Flag7) > 0; } }
            public bool HasMarkerData
            {
                get
                {
                    if (ExtraData == null)
                        return false;
                    return ExtraData is AutocompleteQuery.ExclusionMatch;
                }
            }
            public bool HasSkipEdit
            {
                get
                {
                    return ArrayUtils.Any<MatchScore>(Edits, delegate(MatchScore c)
                                         {
                                             return c.Method == Rank.Rank8;
                                         });
                }
            }

            /// <summary>
            /// The kind is multiplied by 1024, which moves its bits ten places up, and those bits
            /// are tested in SubstituteType; a kind value of 2 therefore tests bit 2048. Nodes on
            /// the original path can never substitute.
            /// </summary>
            public bool CanSubstitute(SubstituteKind kind)
            {
                return !IsOriginalPath && ((int)SubstituteType & (int)kind * 1024) == 0;
            }

            private NodeGroup nodeGroup;
            public bool IsMarked;
            public NormalizationProfile.ComponentPosition Profile;
            /// <summary>
            /// Owned by this node; the copy constructor fills its own list rather than sharing this
            /// one.
            /// </summary>
            List<MatchScore> editList = new List<MatchScore>();
            /// <summary>
            /// All 16 bits set by default, so a new node matches every region level until the mask
            /// is narrowed.
            /// </summary>
            public ushort RegionMask = ushort.MaxValue;
            /// <summary>
            /// GetRegionLevelMask gives 1 &lt;&lt; region for regions 0 to 15 and 0xFFFF otherwise;
            /// region 3 tests bit 8, and an out of range region matches unless RegionMask is zero.
            /// </summary>
            internal bool MatchesRegionLevel(int region)
            {
                ushort levelMask = NormalizationProfile.GetRegionLevelMask(region);
                return (RegionMask & levelMask) > 0;
            }

            private string query;
            private int nodeIndex;
            private NodeGroup parentGroup;
            private bool isOriginalPath;
            private SubstituteKind substituteType;
            private object extraData;
            /// <summary>
            /// A new node starts off the original path, with SubstituteKind.AllBits, no extra data,
            /// no group or parent and no edits.
            /// </summary>
            public QueryNode(string query)
            {
                Query = query;
                IsOriginalPath = false;
                SubstituteType = SubstituteKind.AllBits;
                ExtraData = null;
            }
            /// <summary>
            /// Chains to the one-argument constructor and then replaces its AllBits default with
            /// substituteType; setting Group also adds the node to linkInfo.Pending.
            /// </summary>
            public QueryNode(string query, NodeGroup linkInfo, NodeGroup parent, SubstituteKind substituteType)
                : this(query)
            {
                Group = linkInfo;
                ParentNodeInfo = parent;
                SubstituteType = substituteType;
            }
            /// <summary>
            /// Copies query, path flag, substitute flags, extra data, index and edits, but not
            /// Group, ParentNodeInfo, IsMarked, Profile or RegionMask, which keep their defaults,
            /// so the clone is in no group's Pending list.
            /// </summary>
            public QueryNode(QueryNode clone)
            {
                Query = clone.Query;
                IsOriginalPath = clone.IsOriginalPath;
                SubstituteType = clone.SubstituteType;
                ExtraData = clone.ExtraData;
                NodeIndex = clone.NodeIndex;
                AddEdits(clone.Edits);
            }
        }
        #endregion

        #region QueryMatch
        internal class QueryMatch
        {
            public NodeSpan Target;
            public ErrorBudget Budget;

            public QueryMatch(ref NodeSpan target, ErrorBudget budget)
            {
                Target = target;
                Budget = budget;
            }
        }
        #endregion

        #region TextMatch
        internal class TextMatch
        {
            public NodeSpan Target;
            public ErrorBudget Budget;
            public ChainLink Path;
            public int UnmatchedLength;
            public StreetAddress Address;
            public AddressGroup Group;
            public bool IsExact;
            public bool IsBounded;
            public bool IsCompleteWord;
            public BindOptions Rules;
            public bool IsReversed;
            public List<MatchScore> Edits;
            public bool IsOptional;
            public EditDistance.IncrementalState Window;

            /// <summary>
            /// Passes other.Edits itself, so the copy and the original share one Edits list.
            /// </summary>
            public TextMatch(TextMatch other)
                : this(other.Target, other.Budget, other.Window, other.Path, other.UnmatchedLength,
                other.IsExact, other.IsBounded, other.Address, other.Group, other.IsCompleteWord,
                other.IsOptional, other.Rules, other.IsReversed, other.Edits)
            {
            }

            public TextMatch(NodeSpan target, ErrorBudget budget, EditDistance.IncrementalState window,
                ChainLink path, int unmatchedLength, bool isExact, bool isBounded, StreetAddress address,
                AddressGroup group, bool isCompleteWord, bool isOptional, BindOptions rules,
                bool isReversed, List<MatchScore> edits)
            {
                Target = target;
                Budget = budget;
                Window = window;
                Path = path;
                UnmatchedLength = unmatchedLength;
                IsExact = isExact;
                IsBounded = isBounded;
                Address = address;
                Group = group;
                IsCompleteWord = isCompleteWord;
                IsOptional = isOptional;
                Rules = rules;
                IsReversed = isReversed;
                Edits = edits;
            }

            public bool HasUnmatchedText
            {
                get { return UnmatchedLength > 0; }
            }

            /// <summary>
            /// Only a bounded match can exceed its window, and it does so when the window's cursor
            /// cost has gone negative.
            /// </summary>
            public bool IsWindowExceeded
            {
                get { return IsBounded && Window.CursorCost < 0; }
            }

            /// <summary>
            /// Walks Path towards the root, prepending each node's Query until recentLength
            /// characters are collected, and keeps only the tail. With recentLength 3 and a first
            /// node whose query is "street", recent becomes "street", is longer than 3, and is cut
            /// to "eet", which ends the loop. A recentLength of zero or less returns an empty
            /// string.
            /// </summary>
            public string BuildQueryText(AddressMatcher profile, NodeSpan lastState)
            {
                int recentLength = Target.Offset - lastState.Offset;
                string recent = string.Empty;
                ChainLink state = Path;
                bool empty = false;
                while (recent.Length < recentLength && state != null && !empty)
                {
                    QueryNode node = profile.Nodes[state.Level];
                    state = state.Parent;

                    recent = node.Query + recent;
                    // Stops once the path runs out or reaches the node level of lastState, when
                    // lastState has a node.
                    empty = state == null || (state.Level == lastState.NodeIndex && lastState.HasNode);
                    // The separator goes only between two nodes, so none is prepended after the
                    // last node collected.
                    if (recent.Length < recentLength && !empty)
                        recent = node.ParentNodeInfo.ToString() + recent;

                    if (recent.Length > recentLength)
                        recent = recent.Substring(recent.Length - recentLength);
                }
                return recent;
            }
        }
        #endregion

        #region ErrorBudget
        internal partial class ErrorBudget
        {
            /// <summary>
            /// One count per rank of edit; the constructors set each through its property.
            /// </summary>
            private int fuzzyErrorCount;
            private int neighbourErrorCount;
            private int optionalTokenErrorCount;
            private int approximateSubstituteErrorCount;
            private int duplicateErrorCount;
            private int skipErrorCount;
            private int prefixErrorCount;

            /// <summary>
            /// Copies every count from another budget, so changing the copy leaves the source
            /// unchanged.
            /// </summary>
            public ErrorBudget(ErrorBudget profileErrors)
                : this(profileErrors.FuzzyErrors, profileErrors.NeighbourErrors,
                profileErrors.OptionalTokenErrors, profileErrors.ApproximateSubstituteErrors,
                profileErrors.DuplicateErrors, profileErrors.SkipErrors, profileErrors.PrefixErrors)
            {
            }
            public ErrorBudget(int fuzzyErrors, int neighbourErrors,
                int optionalTokenErrors, int approximateSubstituteErrors,
                int duplicateErrors, int skipErrors, int prefixErrors)
            {
                FuzzyErrors = fuzzyErrors;
                NeighbourErrors = neighbourErrors;
                OptionalTokenErrors = optionalTokenErrors;
                ApproximateSubstituteErrors = approximateSubstituteErrors;
                DuplicateErrors = duplicateErrors;
                SkipErrors = skipErrors;
                PrefixErrors = prefixErrors;
            }
            /// <summary>
            /// A null list gives an all-zero budget. Otherwise each edit's distance is added to the
            /// count of its rank, and ranks not listed below are ignored; two Rank2 edits of
            /// distance 1 and one Rank8 edit of distance 1 give FuzzyErrors 2 and SkipErrors 1.
            /// </summary>
            public ErrorBudget(IEnumerable<MatchScore> costs)
            {
                FuzzyErrors = 0;
                NeighbourErrors = 0;
                OptionalTokenErrors = 0;
                ApproximateSubstituteErrors = 0;
                DuplicateErrors = 0;
                SkipErrors = 0;
                PrefixErrors = 0;
                if (costs != null)
                {
                    foreach (MatchScore cost in costs)
                    {
                        if (cost.Method == Rank.Rank3)
                            NeighbourErrors += cost.Distance;
                        else if (cost.Method == Rank.Rank2)
                            FuzzyErrors += cost.Distance;
                        else if (cost.Method == Rank.Rank5)
                            OptionalTokenErrors += cost.Distance;
                        else if (cost.Method == Rank.Rank6)
                            ApproximateSubstituteErrors += cost.Distance;
                        else if(cost.Method == Rank.Rank7)
                            DuplicateErrors += cost.Distance;
                        else if (cost.Method == Rank.Rank8)
                            SkipErrors += cost.Distance;
                        else if (cost.Method == Rank.Rank1)
                            PrefixErrors += cost.Distance;
                    }
                }
            }

            /// <summary>
            /// A single all-zero budget shared by the whole class.
            /// </summary>
            private static ErrorBudget empty = new ErrorBudget(0, 0, 0, 0, 0, 0, 0);
        }
        #endregion

    }
}
