/*
 * Adds address candidate text to the matcher's tree of query nodes, reusing whatever part of the
 * tree already matches. The public Insert overloads wrap their arguments in an AddressCandidate
 * with a MatchInfo. The offset-based path turns Start and Length into node spans from Root. The
 * core Insert matches an existing prefix and lets FindNode detect a path that already covers the
 * candidate. It then narrows the substitute kind along the span, splits the unmatched tail into
 * new nodes, attaches them and reindexes. LinkNode separately joins a node to the group found at a
 * span, adding an empty node when terminal or compound flags disagree.
 */
namespace NativeInterop {

	using Zennetia.SyraLor;
	using Zennetia.SyraLor.Geocoding;
	using System;
	using System.Collections.Generic;
	using System.Linq;

internal partial class AddressMatcher
{
	/// <summary>
	/// A non-optional span with positive length splits the current node to get the group.
	/// Otherwise, unless the span is final, an optional span takes the node's Group and a
	/// zero-length span takes its ParentNodeInfo, and the flags inherit from that group; reset then
	/// clears both flags.
	/// </summary>
	private void LinkNode(ref AddressMatcher.NodeSpan span, AddressMatcher.QueryNode node, bool isTerminal, bool isCompound, bool reset)
	{
		AddressMatcher.QueryNode current = Nodes[span.NodeIndex];
		AddressMatcher.NodeGroup group = null;
		if (!span.IsOptional && span.Length > 0) {
			group = this.SplitNode(current, span);
		} else if (!span.IsFinal) {
			if (span.IsOptional) {
				group = current.Group;
			} else if (span.Length == 0) {
				group = current.ParentNodeInfo;
			}
			isTerminal = isTerminal || (group != null && group.IsTerminal);
			isCompound = isCompound || (group != null && group.IsCompound);
		}
		if (reset) {
			isTerminal = false;
			isCompound = false;
		}
		if (group != null) {
			AddressMatcher.QueryNode target = node;
			if (isTerminal || isCompound) {
				// When the requested flags differ from the group's, node gets a new group holding
				// those flags with an empty-query child, and that child, not node, takes the
				// shared group.
				if (isTerminal != group.IsTerminal || isCompound != group.IsCompound) {
					target = new AddressMatcher.QueryNode(string.Empty);
					Nodes.Add(target);
					node.Group = new AddressMatcher.NodeGroup() {
						IsTerminal = isTerminal,
						IsCompound = isCompound
					};
					node.Group.AddChild(target);
					target.ParentNodeInfo = node.Group;
				}
			}
			if (group.IsTerminal || group.IsCompound) {
				if (isTerminal != group.IsTerminal || isCompound != group.IsCompound) {
					this.CreateWrapperNode(group, true);
				}
			}
			target.Group = group;
		}
		// Reindexing runs after every structural change so that later spans resolve against the
		// current node list.
		this.IndexNodes();
	}
	public void SearchWithFilter(AddressMatcher.NodeSpan start, global::System.Func<AddressMatcher, AddressMatcher.NodeSpan, bool> condition)
	{
		var filter = new AddressMatcher.NodeFilter(); filter.Condition = condition;
		// An end NodeIndex of -1 makes FindNode skip its lookup and return a null group; the
		// NodeFilter holding the condition travels as the source.
		this.Insert(start, new AddressMatcher.NodeSpan() { NodeIndex = -1 }, string.Empty, new AddressMatcher.NodeSpan[0], new AddressMatcher.NodeSpan[0], AddressMatcher.SubstituteKind.Flag7, filter);
	}
	public void Insert(AddressMatcher.NodeSpan start, AddressMatcher.NodeSpan end, string text, List<MatchScore> segments, string[] words)
	{
		var marker = new AddressMatcher.PreferredMatchMarker();
		marker.Segments = segments; marker.Words = words;
		// The text is normalized at the ACGCLocationTrie level before matching, and the marker
		// carrying segments and words becomes the source.
		text = global::Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizeQueryString(text, global::Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
		this.Insert(start, end, text, new AddressMatcher.NodeSpan[0], new AddressMatcher.NodeSpan[0], AddressMatcher.SubstituteKind.Flag2 | AddressMatcher.SubstituteKind.Flag6 | AddressMatcher.SubstituteKind.Flag12, marker);
	}
	private void Insert(AddressMatcher.NodeSpan start, AddressMatcher.NodeSpan end, string text, AddressMatcher.NodeSpan[] startPath, AddressMatcher.NodeSpan[] endPath, AddressMatcher.SubstituteKind mode, object source)
	{
		this.Insert(start, end, startPath, endPath, new AddressCandidate(){
			Text = text,
			Options = new AddressMatcher.MatchInfo(){
				Mode = mode,
				Source = source,
			}
		}
);
	}
	public void Insert(int start, int length, string text, AddressMatcher.SubstituteKind mode)
	{
		this.Insert(start, length, text, new AddressMatcher.MatchInfo(){
			Mode = mode
	}
);
	}
	private void Insert(int start, int length, string text, AddressMatcher.SubstituteKind mode, object source)
	{
		this.Insert(start, length, text, new AddressMatcher.MatchInfo(){
			Mode = mode,
			Source = source,
		}
);
	}
	internal void Insert(int start, int length, string text, AddressMatcher.MatchInfo options)
	{
		this.Insert(new AddressCandidate(){
			Start = start,
			Length = length,
			Text = text,
			Options = options,
	}
);
	}
	internal void Insert(AddressCandidate candidate)
	{
		AddressMatcher.NodeSpan[] startPath;
		// Start counts characters from Root, Length counts onward from the start span, and only
		// leaf spans of the end path are kept.
		AddressMatcher.NodeSpan start = this.AdvanceSpan(this.Root, candidate.Start, out startPath);
		AddressMatcher.NodeSpan[] endPath;
		AddressMatcher.NodeSpan end = this.AdvanceSpan(start, candidate.Length, out endPath);
		endPath = global::Zennetia.SyraLor.ArrayUtils.FindAll<AddressMatcher.NodeSpan>(endPath, new Predicate<AddressMatcher.NodeSpan>(this.IsLeafSpan));
		Insert(start, end, startPath, endPath, candidate);
	}
	private void Insert(AddressMatcher.NodeSpan start, AddressMatcher.NodeSpan end, AddressMatcher.NodeSpan[] startPath, AddressMatcher.NodeSpan[] endPath, AddressCandidate candidate)
	{
		AddressMatcher.MatchInfo info = candidate.Options;
		int consumed;
		AddressMatcher.ChainLink link;
		bool isEmpty;
		List<MatchScore> segments;
		// consumed is the number of leading characters of candidate.Text already present in the
		// tree, and matchEnd is where that match stops.
		AddressMatcher.NodeSpan matchEnd = this.MatchPrefix(candidate, start, end, startPath, out consumed, out link, out isEmpty, out segments);
		bool found;
		AddressMatcher.NodeGroup group = this.FindNode(matchEnd, end, endPath, consumed, candidate, link, out found);
		// The candidate is already represented; FindNode has merged its options, so nothing is
		// added.
		if (found) {
			return;
		}
		AddressMatcher.QueryNode node = Nodes[matchEnd.NodeIndex];
		AddressMatcher.SubstituteKind kind = ResolveMatchOptions(info, ref start, ref end);
		// A zero kind means every flag was cleared by nodes between start and end, so the
		// candidate is dropped.
		if (kind == 0) {
			return;
		}
		bool split;
		List<MatchScore> scores = segments ?? new List<MatchScore>();
		// Only the unmatched tail is split, and the source goes to the new nodes only when nothing
		// was consumed.
		AddressMatcher.QueryNode[] created = SplitSegments(candidate.Text.Substring(consumed), group, consumed > 0 ? null : info.Source, out split, isEmpty, info, kind, scores);
		this.Nodes.AddRange(created);
		AddressMatcher.QueryNode first = created[0];
		if (matchEnd.Length > 0) {
			AddressMatcher.NodeGroup existing = node.Group;
			// Joining the existing group needs the match to cover the whole query, a non-terminal
			// group, distinct start and end nodes and a group other than the resolved one;
			// otherwise the node is split at matchEnd.
			if (existing != null && matchEnd.Length == node.Query.Length && !existing.IsTerminal && start.NodeIndex != end.NodeIndex && !object.ReferenceEquals(existing, group)) {
				existing.AddChild(first);
				first.ParentNodeInfo = existing;
			} else {
				this.InsertSplitNode(node, matchEnd, first, split);
			}
		} else {
			this.AppendChild(node, first);
		}
		this.MergeSubstitution(link, info);
		this.IndexNodes();
	}
	/// <summary>
	/// Starting at the start node, each node's SubstituteType is merged in, following the first
	/// child of each group until the end node or a node without a group.
	/// </summary>
	private AddressMatcher.SubstituteKind ResolveMatchOptions(AddressMatcher.MatchInfo options, ref AddressMatcher.NodeSpan start, ref AddressMatcher.NodeSpan end)
	{
		AddressMatcher.SubstituteKind kind = options.Mode;
		AddressMatcher.QueryNode node = this.Nodes[start.NodeIndex];
		while (true) {
			kind = this.MergeOptions(kind, node.SubstituteType);
			if (node.NodeIndex == end.NodeIndex || node.Group == null) {
				break;
			}
			node = node.Group.FirstChild;
		}
		return kind;
	}
	private AddressMatcher.SubstituteKind MergeOptions(AddressMatcher.SubstituteKind current, AddressMatcher.SubstituteKind other)
	{
		AddressMatcher.SubstituteKind result = current;
		if (other != AddressMatcher.SubstituteKind.Flag7) {
			// Bits inside the mask survive only if other also has them, and bits outside it pass
			// through; Flag7 changes nothing. For example, with two mask bits in current and only
			// one in other, only that one remains.
			AddressMatcher.SubstituteKind cleared = (AddressMatcher.SubstituteKind)2147466275 & ~other;
			result &= ~cleared;
		}
		return result;
	}
	private AddressMatcher.NodeSpan MatchPrefix(AddressCandidate candidate, AddressMatcher.NodeSpan start, AddressMatcher.NodeSpan end, AddressMatcher.NodeSpan[] startPath, out int consumed, out AddressMatcher.ChainLink link, out bool isEmpty, out List<MatchScore> segments)
	{
		// Any mode bit in this mask skips prefix matching: the start span is returned with nothing
		// consumed, isEmpty set and segments taken from Results.
		if ((candidate.Options.Mode & (AddressMatcher.SubstituteKind)988) > 0) {
			isEmpty = true;
			consumed = 0;
			link = null;
			segments = candidate.Options.Results;
			return start;
		}
		return this.MatchQuery(start, end, candidate.Text, startPath, candidate.Options, out consumed, out link, out isEmpty, out segments);
	}
	private AddressMatcher.NodeGroup FindNode(AddressMatcher.NodeSpan matchEnd, AddressMatcher.NodeSpan end, AddressMatcher.NodeSpan[] endPath, int consumed, AddressCandidate candidate, AddressMatcher.ChainLink link, out bool found)
	{
		// A negative end index means there is no end node, giving a null group and found false.
		AddressMatcher.QueryNode node = end.NodeIndex >= 0 ? Nodes[end.NodeIndex] : null;
		AddressMatcher.NodeGroup group = null;
		found = false;
		if (node != null) {
			group = node.Group;
			if (consumed >= candidate.Text.Length && matchEnd.HasNode) {
				int index = int.MinValue;
				// The index to look for is the end node's first child, or MaxIndex without one,
				// when end has a node and the group is null or its first child is on the original
				// path. It is the end node itself when end has zero length.
				if (end.HasNode && (group == null || group.FirstChild.IsOriginalPath)) {
					AddressMatcher.QueryNode child = this.GetFirstChild(node);
					index = ((child != null) ? child.NodeIndex : MaxIndex);
				} else if (end.Length == 0) {
					index = node.NodeIndex;
				}
				if (index != int.MinValue && this.GetNodeIndices(Nodes[matchEnd.NodeIndex]).Contains(index)) {
					this.MergeSubstitution(link, candidate.Options);
					found = true;
					return group;
				}
			}
			// With no existing match, ResolvePath chooses the group that the new nodes will lead
			// into.
			group = this.ResolvePath(end, endPath, node, group, candidate.IsComplete, candidate.IsPartial, candidate.Options.Mode);
		}
		return group;
	}
}
}
