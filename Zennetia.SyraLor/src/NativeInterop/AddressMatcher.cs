/*
 * Builds a graph of query nodes from address text and walks it with NodeSpan cursors. A cursor
 * holds a node index, how much of that node's text is consumed, and a running offset. The text can
 * come from a free-text query (primary plus region queries), a list of paths, or structured
 * components split into words. The matching methods descend through each node's group and add each
 * child taken to an ErrorBudget. They choose children by a selector, by substitute-kind flags, or
 * by extending an incremental edit-distance state through the text not yet consumed. Every method
 * reads the shared Nodes list through the cursor's NodeIndex.
 */
namespace NativeInterop
{
    using System;
    using System.Collections.Generic;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Util;
    using static Zennetia.SyraLor.MathUtil;
    using Zennetia.SyraLor.Geocoding;

    internal partial class AddressMatcher
    {
        /// <summary>
        /// Differs from PrefixEditOptions only by also requiring digit matches.
        /// FindSubstitutedMatches uses it when extending the edit state through a node's remaining
        /// text.
        /// </summary>
        internal const  EditDistanceOptions             StrictEditOptions   = 
            EditDistanceOptions.AllowTranspositions | 
            EditDistanceOptions.RequireFirstCharacterMatch |
            EditDistanceOptions.RequireDigitMatches ;
        internal const  EditDistanceOptions             PrefixEditOptions   = 
            EditDistanceOptions.AllowTranspositions | 
            EditDistanceOptions.RequireFirstCharacterMatch;
        internal const int MinimumTokenLength                                = 3;
        internal const int NeighbourErrorCost                                = 200;
        internal const int OptionalTokenErrorCost                            = 150;
        internal const int FuzzyErrorCost                                    = 250;
        internal const int ApproximateSubstituteErrorCost                    = 180;
        internal const int DuplicateErrorCost                                = 300;
        internal const int SkipErrorCost                                     = 340;
        internal const int ExactMatchWeight                                  = 2;
        internal const int PartialMatchWeight                                = 3;
        internal const int MinimumResultCount                                = 1;
        private const int MaxIndex                                           = int.MaxValue;
        internal bool                                   HasRegionQueries;
        /// <summary>
        /// A span's NodeIndex is a position in this list, so reordering or removing nodes changes
        /// which node existing spans point at.
        /// </summary>
        internal List<QueryNode>      Nodes         = 
                                                                                            new List<QueryNode>();
        internal List<QueryNode>      TerminalNodes         = 
                                                                                            new List<QueryNode>();
        internal readonly List<GraftRecord>                        Grafts               = new List<GraftRecord>();

        #region Constructors
        public AddressMatcher(  FreeTextAddressQuery        query                           )
        {
            // The primary query always goes first and the region queries follow in order, so the
            // primary text is the first path handed to BuildFromPaths.
            List<string> queries = new List<string>();
            queries.Add(query.PrimaryQuery.Value);
            queries.AddRange(ArrayUtils.ConvertAll(query.RegionQueries, 
                                                            _ => _.Value));

            // Uses the same normalization level as the structured-components constructor, so both
            // build from comparably normalized text.
            queries = queries.ConvertAll(
                _ => AutocompleteGeocoder.NormalizeQueryString(_,
                AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieQueryTreeFinalization));
            
            BuildFromPaths(
                    queries, 
                    SubstituteKind.AllBits);
        }

        public AddressMatcher(
                List<string> paths)
        {
            BuildFromPaths(paths, 
                                               SubstituteKind.AllBits);
        }

        public AddressMatcher(  AddressMatcher      source                           )
        {
            // ConvertAll with an identity mapping gives a new list holding the same node objects.
            // Adding or removing entries in the copy leaves the source list alone, but edits to a
            // node are seen by both. TerminalNodes and Grafts start empty from their initializers.
            this.Nodes 
                = source.Nodes.ConvertAll(_ => _);

            ApplyMapper(source.Nodes, 
                                   GetNode);
        }
        #endregion

        public AddressMatcher(StructuredAddressComponents components)
        {
            this.Nodes = new List<QueryNode>();
            this.TerminalNodes = new List<QueryNode>();
            this.Grafts = new List<GraftRecord>();
    
            // Passed by ref and never reset between components, so whatever AddNode leaves here
            // flows from the last word of one component into the first word of the next. It is
            // null only for the very first word.
            NodeGroup previousGroup = null;
            for(int componentIndex = 0; componentIndex < components.Count; componentIndex++)
            {
                // isLast marks the final component, and isLastWord marks the final word within a
                // component. For components normalizing to "a b" and "c", the calls get
                // (a,false,false), (b,false,true) and (c,true,true).
                var isLast = componentIndex == components.Count - 1;
                var normalizedQuery = AutocompleteGeocoder.NormalizeQueryString(components[componentIndex].Value,
                    AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieQueryTreeFinalization);
                // Splits on single spaces, so an empty normalized value still yields one empty
                // word, and two adjacent spaces yield an empty word between them.
                var words = normalizedQuery.Split(' ');
                for(int wordIndex = 0; wordIndex < words.Length; wordIndex++)
                {
                    var isLastWord = wordIndex == words.Length - 1;
                    AddNode(
                        words[wordIndex],
                        components[componentIndex],
                        isLast,
                        isLastWord,
                        ref previousGroup);
                }
            }
            
            // Runs once, after every word of every component has been added.
            IndexNodes();
        }

        internal AddressMatcher()
        {
            // Only Nodes is replaced here; TerminalNodes and Grafts keep their initializer lists,
            // and HasRegionQueries stays false.
            this.Nodes = new List<QueryNode>();
        }

        #region Properties

        public AddressMatcher.NodeSpan Root
        {
            get
            {
                // Starts at the first node with nothing consumed and a zero offset;
                // UpdateSearchFlags fills in the flags before the span is returned.
                var  span  = new NodeSpan{NodeIndex=0,Length=0,Offset=0};
                UpdateSearchFlags(ref span);
                return span;
            }
        }

        #endregion

        #region Methods

        public AddressMatcher.NodeSpan ResolveCursor(AddressMatcher.NodeSpan span)
        {
            // If the node has a group, returns the Target of the first match found along
            // FirstNodes. If there is no group, or no match, it falls back to ConsumeNode.
            var node = this.Nodes[span.NodeIndex];
            var group = node.Group;
            if(group != null)
            {
                var matches = CollectMatches(
                    span,
                    ErrorBudget.Empty,
                    _ => _.FirstNodes);
                if(matches.Count > 0)
                {
                    return matches[0].Target;
                }
            }
            return this.ConsumeNode(span);
        }

        public List<QueryMatch> FindMatches(AddressMatcher.NodeSpan span,
                                                                       SubstituteKind flags)
        {
            // Keeps only children whose substitute kind passes the given flags.
            var filter = new PathFilter();
            filter.Flags = flags;
            
            var matches = CollectMatches(
                span,
                ErrorBudget.Empty,
                filter.FilterBySubstitute);
            if(matches.Count > 0)
            {
                return matches;
            }
            
            // Fallback when no child qualifies: TryAdvanceDefault may move the span, and only when
            // it returns true is one fully consumed match added, with an empty budget. Otherwise
            // the empty list is returned.
            if(TryAdvanceDefault(ref span))
            {
                var consumed = ConsumeNode(span);
                matches.Add(new QueryMatch(ref consumed, ErrorBudget.Empty));
            }
            
            return matches;
        }

        internal AddressMatcher.NodeSpan ConsumeNode(AddressMatcher.NodeSpan span)
        {
            var node = this.Nodes[span.NodeIndex];
            // Setting Length to the full query length marks the whole node as read; Offset is left
            // unchanged.
            span.Length = node.Query.Length;
            UpdateSearchFlags(ref span);
            return span;
        }

        private List<QueryMatch> CollectMatches(AddressMatcher.NodeSpan span,
                                                ErrorBudget budget,
                                                Func<NodeGroup, List<QueryNode>> selector)
        {
            var node = this.Nodes[span.NodeIndex];
            // Advances Offset past the unread rest of this node. For example, a 6-character query
            // with Length 2 adds 4.
            span.Offset += node.Query.Length - span.Length;
            var group = node.Group;
            if(group != null)
            {
                // Entering the group: the child starts with nothing consumed, and the group's
                // Width is added to the offset.
                span.Length = 0;
                span.Offset += group.Width;
                var children = selector(group);
                var matches = new List<QueryMatch>();
                // In a terminal group, children become matches directly, without recursion. The
                // checks short-circuit, so TryAdvanceDefault runs only when HasOriginalChild is
                // false. Because it takes span by ref, any change it makes carries into later
                // children.
                if(group.IsTerminal)
                {
                    foreach(var child in children)
                    {
                        if(group.HasOriginalChild || TryAdvanceDefault(ref span) || ReachesFinalNode(child, selector))
                        {
                            span.NodeIndex = child.NodeIndex;
                            UpdateSearchFlags(ref span);
                            matches.Add(new QueryMatch(ref span, budget.Plus(child)));
                        }
                    }
                    return matches;
                }
                foreach(var child in children)
                {
                    span.NodeIndex = child.NodeIndex;
                    // Each recursive call receives the budget plus this child, so costs accumulate
                    // along the whole path from the starting node.
                    matches.AddRange(CollectMatches(span, budget.Plus(child), selector));
                }
                return matches;
            }
            // With no group, the result is one match with the node fully consumed and the budget
            // unchanged.
            span.Length = node.Query.Length;
            UpdateSearchFlags(ref span);
            return new List<QueryMatch> { new QueryMatch(ref span, budget) };
        }

        private bool ReachesFinalNode(QueryNode start, Func<NodeGroup, List<QueryNode>> selector)
        {
            // A breadth-first search that expands only nodes whose query is empty and that have a
            // group. Nodes with text are dequeued and dropped, so a start node with text yields
            // false. The search returns true at the first such group with an original child.
            bool found = false;
            var queue = new Queue<QueryNode>();
            queue.Enqueue(start);
            while(queue.Count > 0)
            {
                var current = queue.Dequeue();
                if(current.Query.Length == 0 && current.Group != null)
                {
                    if(current.Group.HasOriginalChild)
                    {
                        found = true;
                        break;
                    }
                    foreach(var next in selector(current.Group))
                    {
                        queue.Enqueue(next);
                    }
                }
            }
            return found;
        }

        public List<TextMatch> FindSubstitutedMatches(AddressMatcher.NodeSpan span,
                                                          EditDistance.IncrementalState state,
                                                          ErrorBudget budget,
                                                          SubstituteKind kinds,
                                                          StreetAddress address,
                                                          AddressGroup cost,
                                                          bool originalOnly)
        {
            var node = this.Nodes[span.NodeIndex];
            // The unconsumed suffix; for query "main" with Length 1 it is "ain".
            string remaining = node.Query.Substring(span.Length);
            if(remaining.Length > 0 && state.IsValid)
            {
                // Feeds empty input against the remaining text into the edit state. This step is
                // skipped when nothing remains or the state is invalid, but the cost check below
                // runs either way.
                state = EditDistance.ComputeIncremental(string.Empty, remaining, StrictEditOptions, SelectDistanceMode(node), state);
            }
            if(state.CursorCost >= 0)
            {
                // Marks the node as fully read and advances Offset by the suffix length, 3 for
                // "ain".
                span.Length = node.Query.Length;
                span.Offset += remaining.Length;
                UpdateSearchFlags(ref span);
                // An optional span ends the search here with a single match, and its children are
                // not explored.
                if(span.IsOptional)
                {
                    return new List<TextMatch>
                    {
                        new TextMatch(span, budget, state, null, 0, false, false, address, cost, originalOnly, false, BindOptions.None, false, null)
                    };
                }
                var group = node.Group;
                var results = new List<TextMatch>();
                if(group == null)
                {
                    return results;
                }
                foreach(var child in group.Children)
                {
                    // With originalOnly set, only children on the original path qualify.
                    // SubstituteType must share at least one bit with kinds.
                    if((child.IsOriginalPath || !originalOnly) && (child.SubstituteType & kinds) != 0)
                    {
                        // The child starts with nothing consumed and continues from the same edit
                        // state reached at the end of this node.
                        var next = span;
                        next.NodeIndex = child.NodeIndex;
                        next.Length = 0;
                        UpdateSearchFlags(ref next);
                        var nextBudget = budget.Plus(child);
                        results.AddRange(FindSubstitutedMatches(next, state, nextBudget, kinds, address, cost, originalOnly));
                    }
                }
                return results;
            }
            // A negative CursorCost ends this path with no matches.
            return new List<TextMatch>();
        }

        public void SeekExact(ref AddressMatcher.NodeSpan span)
        {
            // Moves to the first span expanded through SoleSubstitutionNodes, leaving the span
            // unchanged if the expansion is empty.
            var spans = ExpandCursors(span, _ => _.SoleSubstitutionNodes);
            if(spans.Count > 0)
            {
                span =   spans[0];
            }
        }
        
        public void SeekPartial(ref AddressMatcher.NodeSpan span)
        {
            // Same as SeekExact but expands through AllNodes, a wider set of children.
            var spans = ExpandCursors(span, _ => _.AllNodes);
            if(spans.Count > 0)
            {
                span = spans[0];
            }
        }        
        
        /// <summary>
        ///  Provides list of nodes that through NextNodes traversal you can get to the intial query.
        /// </summary>
        public List<AddressMatcher.NodeSpan> GetAllCursors(
                ref AddressMatcher.NodeSpan span)
        {
            // Expands through each group's Nodes. The span is passed by ref but is not assigned
            // here.
            return ExpandCursors(span, _ => _.Nodes);
        }
        #endregion
    }
}
