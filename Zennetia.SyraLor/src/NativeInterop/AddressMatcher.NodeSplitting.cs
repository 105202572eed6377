/*
 * Builds and reshapes a graph of query nodes, where each node holds a fragment of query text and
 * points through Group to a NodeGroup of following nodes, while ParentNodeInfo points back to the
 * group that holds it. SplitNode is the core step: it cuts a node's text in two and puts a fresh
 * group between the halves. ResolvePath, InsertSplitNode, EnsureTerminal, the wrapper helpers and
 * AppendChild use that group or insert empty-text nodes to attach, wrap or terminate paths. Every
 * node these methods create is registered in the shared Nodes list. SplitSegments builds new
 * chains from text, and MergeSubstitution ORs match results back into the nodes of a chain.
 */
namespace NativeInterop {
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    
    internal partial class AddressMatcher {

        /// <summary>
        /// Returns the group that should continue the path at span within node: an existing group,
        /// or a new one made by splitting node and filling it with the nodes named by childSpans,
        /// made terminal if ensureTerminal asks for it.
        /// </summary>
        private AddressMatcher.NodeGroup ResolvePath(AddressMatcher.NodeSpan span, AddressMatcher.NodeSpan[] childSpans, AddressMatcher.QueryNode node, AddressMatcher.NodeGroup group, bool ensureTerminal, bool forceSplit, AddressMatcher.SubstituteKind substituteType) {
            AddressMatcher.MatchState state = new AddressMatcher.MatchState();
            state.Node = node;
            bool wasTerminal;
            // Taken before group can be replaced, so a group that was already terminal on entry is
            // never wrapped again below.
            wasTerminal = ((group != null) 
                        && group.IsTerminal);
            // When a pure-substitution node's non-terminal parent group passes HasParentAt for
            // every child span, that parent group is reused and the spans are dropped, so no split
            // is needed for them.
            if (((state.Node.IsPureSubstitution 
                        && (state.Node.ParentNodeInfo != null)) 
                        && (!state.Node.ParentNodeInfo.IsTerminal 
                        && ((0 != childSpans.Length) 
                        && Zennetia.SyraLor.ArrayUtils.All<AddressMatcher.NodeSpan>(childSpans, new System.Predicate<AddressMatcher.NodeSpan>(state.HasParentAt)))))) {
                childSpans = new AddressMatcher.NodeSpan[0];
                group = state.Node.ParentNodeInfo;
            }

            bool isTerminal;
            // A split happens when forced, when the span lands on no node, or when child spans
            // remain to be attached; otherwise the incoming group is kept as is.
            if ((forceSplit 
                        || (!span.HasNode 
                        || (0 != childSpans.Length)))) {
                group = this.SplitNode(state.Node, span);
                foreach (AddressMatcher.NodeSpan childSpan in childSpans) {
                    group.AddChild(this.Nodes[childSpan.NodeIndex]);
                }
            }
            isTerminal = ((group != null) 
                        && group.IsTerminal);
            // Terminal status is added only when it was missing both before and after the split.
            if (((ensureTerminal && !wasTerminal) 
                        && !isTerminal)) {
                group = this.EnsureTerminal(group, substituteType);
            }
            return group;
        }

        private Zennetia.SyraLor.Set<int> GetNodeIndices(AddressMatcher.QueryNode node) {
            Zennetia.SyraLor.Set<int> indices = new Zennetia.SyraLor.Set<int>();
            this.CollectIndices(node, indices);
            return indices;
        }

        /// <summary>
        /// Adds the NodeIndex of every reachable child to result. A node with no group adds the
        /// sentinel MaxIndex instead, marking the end of a path.
        /// </summary>
        private void CollectIndices(AddressMatcher.QueryNode node, Zennetia.SyraLor.Set<int> result) {
            if ((node.Group 
                        == null)) {
                result.Add(AddressMatcher.MaxIndex);
                return;
            }
            foreach (AddressMatcher.QueryNode child in node.Group.Children) {
                // Empty children with no MaskMid substitution bits and no edits are passed
                // through: the search recurses into their groups, so only nodes that carry text or
                // changes are recorded.
                if ((((child.Query.Length == 0) 
                            && ((child.SubstituteType & AddressMatcher.SubstituteKind.MaskMid) 
                            == 0)) 
                            && (child.Edits.Count == 0))) {
                    this.CollectIndices(child, result);
                } else {
                    result.Add(child.NodeIndex);
                }
            }
        }

        /// <summary>
        /// Follows FirstChild down through empty-query nodes and returns the first node with text.
        /// It returns null if any node on the way has no group or a group has no first child.
        /// </summary>
        private AddressMatcher.QueryNode GetFirstChild(AddressMatcher.QueryNode node) {
            AddressMatcher.QueryNode current;
            if ((node.Group == null)) {
                return null;
            }
            current = node.Group.FirstChild;
            while (((current != null) 
                        && (0 == current.Query.Length))) {
                AddressMatcher.NodeGroup group = current.Group;
                if ((group == null)) {
                    return null;
                }
                current = group.FirstChild;
            }
            return current;
        }

        /// <summary>
        /// Returns group unchanged if it is already terminal; otherwise it returns a new terminal
        /// group holding one empty node.
        /// </summary>
        private AddressMatcher.NodeGroup EnsureTerminal(AddressMatcher.NodeGroup group, AddressMatcher.SubstituteKind substituteType) {
            if (((group != null) 
                        && group.IsTerminal)) {
                return group;
            }
            AddressMatcher.NodeGroup terminalGroup = new AddressMatcher.NodeGroup();
            terminalGroup.IsTerminal = true;
            // The empty node is built with the old group and the new terminal group, in the same
            // argument order SplitNode uses for its tail node, and it carries substituteType.
            AddressMatcher.QueryNode emptyNode = new AddressMatcher.QueryNode(string.Empty, group, terminalGroup, substituteType);
            terminalGroup.AddChild(emptyNode);
            this.Nodes.Add(emptyNode);
            return terminalGroup;
        }

        /// <summary>
        /// Splits target at span and hangs child (or a terminal wrapper around it) under the new
        /// group; when wrapping, the wrapper rather than child is the node added.
        /// </summary>
        private void InsertSplitNode(AddressMatcher.QueryNode target, AddressMatcher.NodeSpan span, AddressMatcher.QueryNode child, bool wrap) {
            AddressMatcher.NodeGroup group = this.SplitNode(target, span);
            if (wrap) {
                child = this.WrapChildNode(child);
            }
            group.AddChild(child);
            child.ParentNodeInfo = group;
        }

        /// <summary>
        /// Example: query "mainst" with span.Length 4 leaves node as "main" and creates tail "st".
        /// The tail takes over node's old Group, region mask, profile and original-path flag, and
        /// node now points only at the new group. A span longer than the query makes Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private AddressMatcher.NodeGroup SplitNode(AddressMatcher.QueryNode node, AddressMatcher.NodeSpan span) {
            string query = node.Query;
            AddressMatcher.NodeGroup group = new AddressMatcher.NodeGroup();
            AddressMatcher.QueryNode tail = new AddressMatcher.QueryNode(query.Substring(span.Length), node.Group, group, node.SubstituteType);
            tail.RegionMask = node.RegionMask;
            tail.Profile = node.Profile;
            tail.IsOriginalPath = node.IsOriginalPath;
            this.Nodes.Add(tail);
            group.AddChild(tail);
            node.Query = query.Substring(0, span.Length);
            node.Group = group;
            // For nodes with MaskMid bits, a split on an existing node remaps the tail's type. A
            // zero-length split with no node remaps the now-empty head instead and moves ExtraData
            // onto the tail.
            if ((((node.SubstituteType & AddressMatcher.SubstituteKind.MaskMid) 
                        > 0) 
                        && ((span.HasNode 
                        || (0 == span.Length))))) {
                if (span.HasNode) {
                    tail.SubstituteType = this.MapSubstituteType(node.SubstituteType);
                } else {
                    node.SubstituteType = this.MapSubstituteType(node.SubstituteType);
                    tail.ExtraData = node.ExtraData;
                    node.ExtraData = null;
                }
            }
            return group;
        }

        /// <summary>
        /// Matches exact values only, so any combination of flags other than the listed single
        /// values is returned unchanged.
        /// </summary>
        private AddressMatcher.SubstituteKind MapSubstituteType(AddressMatcher.SubstituteKind substituteType) {
            switch (substituteType) {
                case AddressMatcher.SubstituteKind.Flag4:
                case AddressMatcher.SubstituteKind.Flag5:
                case AddressMatcher.SubstituteKind.Flag8:
                    return (AddressMatcher.SubstituteKind.Flag1 
                                | AddressMatcher.SubstituteKind.Flag11);
                case AddressMatcher.SubstituteKind.Flag3:
                    return (AddressMatcher.SubstituteKind.Flag2 
                                | AddressMatcher.SubstituteKind.Flag12);
            }
            return substituteType;
        }

        /// <summary>
        /// Inserts a layer above source: an empty wrapper in a new group whose Group is source.
        /// With moveFlags, the terminal and compound flags move from source to the new group;
        /// without it, they stay on source and the new group gets false.
        /// </summary>
        private AddressMatcher.QueryNode CreateWrapperNode(AddressMatcher.NodeGroup source, bool moveFlags) {
            AddressMatcher.QueryNode wrapper = new AddressMatcher.QueryNode(string.Empty);
            wrapper.IsOriginalPath = source.HasOriginalChild;
            this.Nodes.Add(wrapper);
            AddressMatcher.NodeGroup group = new AddressMatcher.NodeGroup();
            group.IsTerminal = (moveFlags ? source.IsTerminal : false);
            group.IsCompound = (moveFlags ? source.IsCompound : false);
            group.HasOriginalChild = source.HasOriginalChild;
            source.IsTerminal = (!moveFlags ? source.IsTerminal : false);
            source.IsCompound = (!moveFlags ? source.IsCompound : false);
            group.AddChild(wrapper);
            wrapper.ParentNodeInfo = group;
            // Iterates a copy, so the loop is unaffected if reassigning Group changes
            // source.Pending. Every pending node is redirected to the new group in front of
            // source.
            System.Collections.Generic.List<AddressMatcher.QueryNode> pending = new System.Collections.Generic.List<AddressMatcher.QueryNode>(source.Pending);
            foreach (AddressMatcher.QueryNode pendingNode in pending)
                pendingNode.Group = group;
            
            wrapper.Group = source;
            return wrapper;
        }

        /// <summary>
        /// Returns an empty wrapper with child's substitute type whose terminal group holds child;
        /// the caller attaches the wrapper, not child.
        /// </summary>
        private AddressMatcher.QueryNode WrapChildNode(AddressMatcher.QueryNode child) {
            AddressMatcher.QueryNode wrapper = new AddressMatcher.QueryNode(string.Empty);
            wrapper.SubstituteType = child.SubstituteType;
            this.Nodes.Add(wrapper);
            AddressMatcher.NodeGroup group = new AddressMatcher.NodeGroup();
            group.IsTerminal = true;
            wrapper.Group = group;
            group.AddChild(child);
            child.ParentNodeInfo = group;
            return wrapper;
        }

        private void AppendChild(AddressMatcher.QueryNode target, AddressMatcher.QueryNode child) {
            // With Flag7, child becomes a child of target itself, in a group created on demand;
            // otherwise it becomes a sibling in target's parent group.
            if (((target.SubstituteType & AddressMatcher.SubstituteKind.Flag7) 
                        > 0)) {
                if ((target.Group 
                            == null)) {
                    target.Group = new AddressMatcher.NodeGroup();
                }
                target.Group.AddChild(child);
                child.ParentNodeInfo = target.Group;
                return;
            }
            // A parentless target gets a new group marked as having an original child, plus an
            // empty AllBits root node that leads into it. The root is inserted at position 0 of
            // Nodes, so it comes first and every other node's position moves up by one.
            if ((target.ParentNodeInfo == null)) {
                AddressMatcher.NodeGroup group = new AddressMatcher.NodeGroup();
                group.HasOriginalChild = true;
                group.AddChild(target);
                target.ParentNodeInfo = group;
                AddressMatcher.QueryNode root = new AddressMatcher.QueryNode(string.Empty, group, null, AddressMatcher.SubstituteKind.AllBits);
                root.IsOriginalPath = true;
                this.Nodes.Insert(0, root);
            }
            child.ParentNodeInfo = target.ParentNodeInfo;
            child.ParentNodeInfo.AddChild(child);
        }

        private AddressMatcher.QueryNode[] SplitSegments(string text, AddressMatcher.NodeGroup group, object extraData, out bool leadingSpace, bool isMarked, AddressMatcher.MatchInfo options, AddressMatcher.SubstituteKind substituteType, System.Collections.Generic.List<MatchScore> edits) {
            AddressMatcher.NodeFactory factory = new AddressMatcher.NodeFactory();
            factory.Flags = substituteType;
            factory.Options = options;
            leadingSpace = false;
            string[] parts;
            // MaskWide text stays one segment and leadingSpace stays false. Other text is split on
            // whitespace with empty entries removed, so "12  main st" gives "12", "main", "st".
            if (((factory.Flags & AddressMatcher.SubstituteKind.MaskWide) 
                        > 0)) {
                parts = new string[] {
                        text};
            } else {
                if (text.StartsWith(" ", System.StringComparison.Ordinal)) {
                    leadingSpace = true;
                }
                parts = text.Split(new char[0], System.StringSplitOptions.RemoveEmptyEntries);
            }
            // Empty or all-whitespace text still yields one empty segment, so segments[0] below
            // always exists.
            if ((parts.Length == 0)) {
                parts = new string[] {
                        string.Empty};
            }
            AddressMatcher.QueryNode[] segments = Zennetia.SyraLor.ArrayUtils.ConvertAll<string, AddressMatcher.QueryNode>(parts, new Zennetia.SyraLor.Util.Function<AddressMatcher.QueryNode, string>(factory.CreateFromText));
            segments[0].ExtraData = extraData;
            segments[0].IsMarked = isMarked;
            segments[0].AddEdits(edits);
            // Links the segments into a chain in which each one leads, through its own terminal
            // group, to the next. Only the last segment points at the caller's group, and only the
            // first carries extraData, the mark and the edits.
            for (int i = 0; (i < (segments.Length - 1)); i = (i + 1)) {
                segments[i].Group = new AddressMatcher.NodeGroup();
                segments[i].Group.IsTerminal = true;
                segments[i].Group.AddChild(segments[(i + 1)]);
                segments[(i + 1)].ParentNodeInfo = segments[i].Group;
            }
            segments[(segments.Length - 1)].Group = group;
            return segments;
        }

        private void MergeSubstitution(AddressMatcher.ChainLink chain, AddressMatcher.MatchInfo info) {
            // Mode AllBits together with BestScore ushort.MaxValue is treated as nothing to merge.
            if (((info.Mode 
                        == AddressMatcher.SubstituteKind.AllBits) 
                        && (info.BestScore == ushort.MaxValue))) {
                return;
            }
            // Walks from the given link up through Parent to the root, ORing the mode into each
            // node's SubstituteType and the best score into its RegionMask.
            for (AddressMatcher.ChainLink link = chain; (link != null); link = link.Parent) {
                AddressMatcher.QueryNode node = this.Nodes[link.Level];
                node.SubstituteType |= info.Mode;
                node.RegionMask |= info.BestScore;
                // Sets the profile to Trailing only when info carries the default profile, and
                // never overwrites a node whose profile is Third.
                if (((node.Profile 
                            != Zennetia.SyraLor.Normalization.NormalizationProfile.ComponentPosition.Third) 
                            && (default(Zennetia.SyraLor.Normalization.NormalizationProfile.ComponentPosition) 
                            == info.Profile))) {
                    node.Profile = Zennetia.SyraLor.Normalization.NormalizationProfile.ComponentPosition.Trailing;
                }
            }
        }
    }
}
