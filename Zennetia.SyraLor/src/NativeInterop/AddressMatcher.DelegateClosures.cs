/*
 * Small closure classes nested in AddressMatcher that keep captured values in public fields and
 * expose methods used as predicates, converters, filters or actions over query nodes, node spans,
 * text matches and address candidates. DelegateCache holds one shared instance whose methods back
 * the static delegate fields, and FindSoleSubstitution stores its predicate in IsPassablePredicate
 * the first time it runs. Each other class needs its fields set by the caller before its method is
 * handed out as a delegate. OverlapChecker, NameMatchFilter and MatchState each build a second
 * closure per call (ContainedRangeFilter, NodeEqualityFilter, NodeIndexMatcher) to test one item
 * against a list.
 */
using System;
using System.Web;
using System.Collections.Generic;
namespace NativeInterop
{
	internal partial class AddressMatcher
	{
		private sealed partial class DelegateCache
		{
			// One shared instance and the delegates made from its methods, each created on first
			// use.
			internal static readonly DelegateCache Instance = new DelegateCache();
			internal static System.Predicate<AddressMatcher.QueryNode> IsPassablePredicate;
			internal static System.Predicate<AddressMatcher.QueryNode> HasStreetAddressPredicate;
			internal static ObjectFilter<AddressMatcher.NodeSpan> IsFinalFilter;
			internal static System.Predicate<AddressMatcher.TextMatch> IsUnrestrictedPredicate;
			internal static System.Action<AddressMatcher.QueryNode> NoOpAction;
			internal static System.Converter<AddressMatcher.QueryNode, string> ToText;
			internal static System.Converter<MatchScore, string> ToLabel;
			/// <summary>
			/// Gives a one-element list only when exactly one child of the group is a pure
			/// substitution. Zero or several such children give an empty list. For example,
			/// children flagged true, false, true give two hits, so the result is empty.
			/// </summary>
			internal System.Collections.Generic.List<AddressMatcher.QueryNode> FindSoleSubstitution(AddressMatcher.NodeGroup group)
			{
				// The first call stores the predicate in the static field through the ??= pattern,
				// and later calls reuse that delegate instead of creating a new one.
				AddressMatcher.QueryNode[] array = Zennetia.SyraLor.ArrayUtils.FindAll<AddressMatcher.QueryNode>(group.Children, AddressMatcher.DelegateCache.IsPassablePredicate ?? (AddressMatcher.DelegateCache.IsPassablePredicate = new System.Predicate<AddressMatcher.QueryNode>(AddressMatcher.DelegateCache.Instance.IsPassable)));
				if (array.Length == 1)
				{
					return new System.Collections.Generic.List<AddressMatcher.QueryNode>
					{
						array[0]
					};
				}
				return new System.Collections.Generic.List<AddressMatcher.QueryNode>();
			}
			internal bool IsPassable(AddressMatcher.QueryNode node)
			{
				return node.IsPureSubstitution;
			}
			internal System.Collections.Generic.List<AddressMatcher.QueryNode> GetNodes(AddressMatcher.NodeGroup group)
			{
				return group.Children;
			}
			internal bool HasStreetAddress(AddressMatcher.QueryNode node)
			{
				return node.ExtraData is StreetAddress;
			}
			internal bool IsFinal(ref AddressMatcher.NodeSpan span)
			{
				return span.IsFinal;
			}
			internal bool IsUnrestricted(AddressMatcher.TextMatch result)
			{
				// A match passes when no text is left unmatched. If text remains, it passes only
				// when its target span is final.
				return !result.HasUnmatchedText || result.Target.IsFinal;
			}
			internal bool HasSubstituteFlag(AddressMatcher.QueryNode node)
			{
				// True when the Flag7 bit is set in the node's SubstituteType, whatever other bits
				// are set.
				return (node.SubstituteType & AddressMatcher.SubstituteKind.Flag7) > 0;
			}
			internal bool HasNoParent(AddressMatcher.QueryNode node)
			{
				return node.Group == null;
			}
			internal string GetText(AutocompleteQuery.QueryCandidate candidate)
			{
				return candidate.Value;
			}
			internal string NormalizeQuery(string query)
			{
				return Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizeQueryString(query, Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieQueryTreeFinalization);
			}
			internal AddressMatcher.QueryNode CloneNode(AddressMatcher.QueryNode node)
			{
				return new AddressMatcher.QueryNode(node);
			}
			internal bool IsNotNull(AddressMatcher.QueryNode node)
			{
				return node != null;
			}
			internal int GetNodeIndex(AddressMatcher.QueryNode node)
			{
				return node.NodeIndex;
			}
			internal bool HasNoParentInfo(AddressMatcher.QueryNode node)
			{
				return node.Group == null;
			}
			internal int GetMatchStart(AddressCandidate candidate)
			{
				return candidate.Start;
			}
			internal bool IsOriginalRoot(AddressMatcher.QueryNode node)
			{
				// A node on the original path counts as a root when it has no parent info or when
				// its parent is terminal.
				return node.IsOriginalPath && (node.ParentNodeInfo == null || node.ParentNodeInfo.IsTerminal);
			}
			internal bool IsOriginal(AddressMatcher.QueryNode node)
			{
				return node.IsOriginalPath;
			}
			internal void NoOp(AddressMatcher.QueryNode node)
			{
			}
			internal string NodeIndexText(AddressMatcher.QueryNode node)
			{
				return node.NodeIndex.ToString();
			}
			internal string FirstCharOfKind(MatchScore score)
			{
				// Builds a one-character label from the first character of the score method's text
				// form.
				return score.Method.ToString().Substring(0, 1);
			}
		}
		private sealed class PathFilter
		{
			public AddressMatcher.SubstituteKind Flags;
			public System.Predicate<AddressMatcher.QueryNode> Predicate;
			public PathFilter()
			{
			}
			/// <summary>
			/// Keeps the children that share no SubstituteKind bit with Flags. If Flags is Flag7
			/// alone, a child typed Flag7 is dropped and a child with only other bits is kept. A
			/// Flags of zero keeps every child. The cached delegate reads this.Flags on each call,
			/// so a later change to Flags still applies.
			/// </summary>
			internal System.Collections.Generic.List<AddressMatcher.QueryNode> FilterBySubstitute(AddressMatcher.NodeGroup group)
			{
				return new System.Collections.Generic.List<AddressMatcher.QueryNode>(Zennetia.SyraLor.ArrayUtils.FindAll<AddressMatcher.QueryNode>(group.Children, this.Predicate ?? (this.Predicate = new System.Predicate<AddressMatcher.QueryNode>(this.MatchesSubstitute))));
			}
			internal bool MatchesSubstitute(AddressMatcher.QueryNode node)
			{
				return (this.Flags & node.SubstituteType) == 0;
			}
		}
		private sealed class SearchClosure
		{
			public bool IsStart;
			public AddressMatcher Route;
			public SearchClosure()
			{
			}
			internal bool IsValidNode(ref AddressMatcher.NodeSpan span)
			{
				// A span is kept only when complete. Outside the start position, and when the
				// route has region queries, the node at NodeIndex must have no group or a marked
				// group. Nodes must hold an entry at that index.
				return span.IsComplete && (this.IsStart || !this.Route.HasRegionQueries || (this.Route.Nodes[span.NodeIndex].Group == null || this.Route.Nodes[span.NodeIndex].Group.IsMarked));
			}
		}
		private sealed class MatchEntry
		{
			public AddressMatcher.TextMatch Reference;
			public MatchEntry()
			{
			}
			internal bool MatchesReference(AddressMatcher.TextMatch result)
			{
				// Matches are equivalent when unmatched length, unmatched text and skip errors are
				// equal. The cost only has to be no greater than the reference, so cheaper results
				// also match.
				return result.UnmatchedLength == this.Reference.UnmatchedLength && result.HasUnmatchedText == this.Reference.HasUnmatchedText && result.Window.MinimumCost <= this.Reference.Window.MinimumCost && result.Budget.SkipErrors == this.Reference.Budget.SkipErrors;
			}
		}
		private sealed class PathNodeFactory
		{
			public EditDistance.IncrementalState State;
			public AddressMatcher.ChainLink Chain;
			public int UnmatchedLength;
			public bool IsReversed;
			public bool AllowEntry;
			public AddressMatcher.AddressGroup Group;
			public AddressMatcher.MatchOptions Options;
			public AddressMatcher.BindOptions Rules;
			public System.Collections.Generic.List<MatchScore> Scores;
			public PathNodeFactory()
			{
			}
			/// <summary>
			/// Values that vary per entry (token, errors, context, completeness, exactness) come
			/// from the entry. The rest come from this factory's fields, which are set once before
			/// Create is used over many entries.
			/// </summary>
			internal AddressMatcher.TextMatch Create(AddressMatcher.SubstitutionEntry entry)
			{
				return new AddressMatcher.TextMatch(entry.Token, entry.Errors, this.State, this.Chain, this.UnmatchedLength, this.IsReversed, this.AllowEntry, entry.Context, this.Group, this.Options.UseLocalityHints, entry.IsComplete, this.Rules, entry.IsExact, this.Scores);
			}
		}
		private sealed class LookupClosure
		{
			public System.Collections.Generic.Dictionary<int, AddressMatcher.QueryNode> Nodes;
			public LookupClosure()
			{
			}
			/// <summary>
			/// Looks up the stored node with the same NodeIndex and returns null when none is
			/// stored. Nodes must be set before the first call.
			/// </summary>
			internal AddressMatcher.QueryNode Find(AddressMatcher.QueryNode node)
			{
				AddressMatcher.QueryNode result;
				if (!this.Nodes.TryGetValue(node.NodeIndex, out result))
				{
					return null;
				}
				return result;
			}
		}
		private sealed class NodeConverter
		{
			public System.Func<AddressMatcher.QueryNode, AddressMatcher.QueryNode> Mapper;
			public NodeConverter()
			{
			}
			/// <summary>
			/// Forwards to Mapper, so Mapper must be assigned before this method is used as a
			/// delegate.
			/// </summary>
			internal AddressMatcher.QueryNode Map(AddressMatcher.QueryNode node)
			{
				return this.Mapper(node);
			}
		}
		private sealed class NodeIndexSetFilter
		{
			public Zennetia.SyraLor.Set<int> Indices;
			public NodeIndexSetFilter()
			{
			}
			internal bool Contains(AddressMatcher.QueryNode node)
			{
				return this.Indices.Contains(node.NodeIndex);
			}
		}
		private sealed class OverlapChecker
		{
			public AutocompleteQuery.QueryCandidate Text;
			public System.Collections.Generic.List<AddressCandidate> Matches;
			public OverlapChecker()
			{
			}
			/// <summary>
			/// Keeps a candidate in three cases. It has no results, or the query text under its
			/// range contains its own text, or no match in Matches contains its range. The checks
			/// run in that order and stop at the first true one, so the containment scan runs only
			/// when both earlier checks fail.
			/// </summary>
			internal bool IsOverlapping(AddressCandidate candidate)
			{
				AddressMatcher.ContainedRangeFilter filter = new AddressMatcher.ContainedRangeFilter();
				filter.Candidate = candidate;
				// Start minus Text.Index turns the candidate's absolute position into an offset
				// within Text.Value. With Index 10, Start 14 and Length 3, the slice is
				// Substring(4, 3). The range must fall inside Value, or Substring throws.
				return filter.Candidate.Options.Results.Count == 0 || this.Text.Value.Substring(filter.Candidate.Start - this.Text.Index, filter.Candidate.Length).Contains(filter.Candidate.Text) || !this.Matches.Exists(new System.Predicate<AddressCandidate>(filter.IsContained));
			}
		}
		private sealed class ContainedRangeFilter
		{
			public AddressCandidate Candidate;
			public ContainedRangeFilter()
			{
			}
			internal bool IsContained(AddressCandidate other)
			{
				// The other candidate must cover this candidate's whole range, be strictly longer
				// and have no results. For example, other at Start 2 with Length 6 covers 2 to 8,
				// which contains this candidate at Start 3 with Length 4, covering 3 to 7. An
				// equal-length cover does not count.
				return other.Start <= this.Candidate.Start && other.Start + other.Length >= this.Candidate.Start + this.Candidate.Length && other.Length > this.Candidate.Length && other.Options.Results.Count == 0;
			}
		}
		private sealed class NameMatchFilter
		{
			public string Text;
			public System.Collections.Generic.List<AddressCandidate> Matches;
			public NameMatchFilter()
			{
			}
			internal bool DoesNotStartWith(AddressCandidate candidate)
			{
				// Unlike OverlapChecker, this indexes Text directly by candidate.Start with no
				// offset, so Text must start at position zero. The comparison is ordinal, so case
				// and culture are not folded. Returns true when the candidate's text does not
				// begin with its slice of the query.
				return !candidate.Text.StartsWith(this.Text.Substring(candidate.Start, candidate.Length), System.StringComparison.Ordinal);
			}
			internal bool HasMatch(AddressCandidate candidate)
			{
				AddressMatcher.NodeEqualityFilter filter = new AddressMatcher.NodeEqualityFilter();
				filter.Candidate = candidate;
				// Equality is decided by AddressCandidate.Equals, with the current candidate
				// captured in a fresh NodeEqualityFilter on each call.
				return Zennetia.SyraLor.ArrayUtils.Any<AddressCandidate>(this.Matches, new System.Predicate<AddressCandidate>(filter.IsSameAs));
			}
		}
		private sealed class NodeEqualityFilter
		{
			public AddressCandidate Candidate;
			public NodeEqualityFilter()
			{
			}
			internal bool IsSameAs(AddressCandidate other)
			{
				return other.Equals(this.Candidate);
			}
		}
		private sealed class NodeUpdater
		{
			public AddressCandidate Reference;
			public NodeUpdater()
			{
			}
			internal bool MatchesNodeType(AutocompleteQuery.QueryCandidate queryCandidate)
			{
				// Matches a query candidate whose Index equals the reference candidate's Start,
				// comparing start positions only.
				return queryCandidate.Index == this.Reference.Start;
			}
		}
		private sealed class MatchState
		{
			public AddressMatcher.QueryNode Node;
			public MatchState()
			{
			}
			internal bool HasParentAt(AddressMatcher.NodeSpan index)
			{
				AddressMatcher.NodeIndexMatcher matcher = new AddressMatcher.NodeIndexMatcher();
				matcher.Index = index;
				// Requires ParentNodeInfo to be set. It checks whether any sibling, including the
				// node itself, has the span's NodeIndex.
				return this.Node.ParentNodeInfo.Children.Exists(new System.Predicate<AddressMatcher.QueryNode>(matcher.MatchesIndex));
			}
		}
		private sealed class NodeIndexMatcher
		{
			public AddressMatcher.NodeSpan Index;
			public NodeIndexMatcher()
			{
			}
			internal bool MatchesIndex(AddressMatcher.QueryNode node)
			{
				return node.NodeIndex == this.Index.NodeIndex;
			}
		}
		private sealed class NodeFactory
		{
			public AddressMatcher.SubstituteKind Flags;
			public AddressMatcher.MatchInfo Options;
			public NodeFactory()
			{
			}
			/// <summary>
			/// The new node takes SubstituteType from Flags, Profile from Options.Profile and
			/// RegionMask from Options.BestScore. Options must be set before the first call.
			/// </summary>
			internal AddressMatcher.QueryNode CreateFromText(string text)
			{
				return new AddressMatcher.QueryNode(text)
				{
					SubstituteType = this.Flags,
					Profile = this.Options.Profile,
					RegionMask = this.Options.BestScore
				};
			}
		}
		private sealed partial class FilterContext
		{
			public AddressMatcher.NodeSpan Target;
			public AddressMatcher.MatchInfo Options;
			public AddressMatcher Route;
			public System.Predicate<AddressMatcher.TextMatch> Predicate;
			public FilterContext()
			{
			}
		}
	}
}
