/*
 * Matches a query string against a tree of query nodes, scoring each step with an incremental
 * edit-distance state and returning the resulting text matches. FindCandidates filters the
 * starting span, turns on abbreviations and missing numbers, and hands off to MatchCandidates.
 * MatchCandidates builds or extends the edit-distance state, then consumes the current node's text
 * through AdvanceState and MatchPrefix. It then either descends through FindMatches with cloned
 * options or gathers final results through CollectMatches. GetSubstitutedPairs separately lists a
 * node group's postcode substitute children, each with a span aimed at it.
 */
namespace NativeInterop
{
    internal partial class AddressMatcher
    {
        /// <summary>
        /// Resets partialMatch and, only when trackChain is set, starts a chain at the span's node
        /// with no parent link; otherwise the chain stays null for the whole search.
        /// </summary>
        public System.Collections.Generic.List<TextMatch> FindCandidates(string query, EditDistance.IncrementalState state, NodeSpan span, SubstituteKind substituteKind, SubstituteKind allowedKinds, MatchOptions options, BindOptions bindOptions, bool trackChain, out bool partialMatch, out bool filtered, StreetAddress address, AddressGroup group)
        {
            partialMatch = false;
            ChainLink chain = null;
            if (trackChain)
            {
                chain = new ChainLink(span.NodeIndex, null);
            }

            return FindCandidates(query, state, span, substituteKind, allowedKinds, options, bindOptions, chain, out partialMatch, out filtered, address, group);
        }

        private System.Collections.Generic.List<TextMatch> FindCandidates(string query, EditDistance.IncrementalState state, NodeSpan span, SubstituteKind substituteKind, SubstituteKind allowedKinds, MatchOptions options, BindOptions bindOptions, ChainLink chain, out bool partialMatch, out bool filtered, StreetAddress address, AddressGroup group)
        {
            partialMatch = false;

            // The punctuation argument is true only when options keep punctuation and allowedKinds
            // includes Flag7; a false return ends the search with an empty list, leaving
            // partialMatch and filtered as ApplyNodeFilter set them.
            if (!ApplyNodeFilter(ref span, options.KeepPunctuation && (allowedKinds & SubstituteKind.Flag7) > 0, ref partialMatch, out filtered))
            {
                return new System.Collections.Generic.List<TextMatch>();
            }

            // Both settings are written before matching, so every search through this path allows
            // abbreviations and missing numbers; the latter lets MatchCandidates collect results
            // while query text remains, as long as PrefixLength2 is positive.
            options.AllowAbbreviations = true;
            options.AllowMissingNumber = true;

            System.Collections.Generic.List<TextMatch> results = MatchCandidates(query, state, span, substituteKind, allowedKinds, chain, options, bindOptions, ref partialMatch, out filtered, address, group, null);

            foreach (TextMatch result in results)
            {
                // The unmatched length can never be more than the query's length.
                result.UnmatchedLength = System.Math.Min(result.UnmatchedLength, query.Length);
            }

            return results;
        }

        /// <summary>
        /// Yields one pair per child of the span's node group whose SubstituteType has Flag3 and
        /// whose ExtraData is a PostcodeQuery; the list is empty when the span has no node or the
        /// node has no group.
        /// </summary>
        public System.Collections.Generic.List<Zennetia.SyraLor.Pair<AutocompleteQuery.PostcodeQuery, NodeSpan>> GetSubstitutedPairs(NodeSpan span)
        {
            System.Collections.Generic.List<Zennetia.SyraLor.Pair<AutocompleteQuery.PostcodeQuery, NodeSpan>> pairs = new System.Collections.Generic.List<Zennetia.SyraLor.Pair<AutocompleteQuery.PostcodeQuery, NodeSpan>>();
            if (span.HasNode)
            {
                NodeGroup nodeGroup = Nodes[span.NodeIndex].Group;
                if (nodeGroup != null)
                {
                    foreach (QueryNode child in nodeGroup.Children)
                    {
                        if ((child.SubstituteType & SubstituteKind.Flag3) > 0)
                        {
                            AutocompleteQuery.PostcodeQuery postcode = child.ExtraData as AutocompleteQuery.PostcodeQuery;
                            if (postcode != null)
                            {
                                NodeSpan childSpan = span;
                                // With offset 10, group width 3 and a child query of length 4, the
                                // child span gets offset 17 and length 4; UpdateSearchFlags then
                                // recomputes its flags for the new node.
                                childSpan.Offset += nodeGroup.Width + child.Query.Length;
                                childSpan.NodeIndex = child.NodeIndex;
                                childSpan.Length = child.Query.Length;
                                UpdateSearchFlags(ref childSpan);
                                pairs.Add(new Zennetia.SyraLor.Pair<AutocompleteQuery.PostcodeQuery, NodeSpan>(postcode, childSpan));
                            }
                        }
                    }
                }
            }

            return pairs;
        }

        private System.Collections.Generic.List<TextMatch> MatchCandidates(string query, EditDistance.IncrementalState state, NodeSpan span, SubstituteKind substituteKind, SubstituteKind allowedKinds, ChainLink chain, MatchOptions options, BindOptions bindOptions, ref bool partialMatch, out bool filtered, StreetAddress address = null, AddressGroup group = null, System.Collections.Generic.List<MatchScore> scores = null)
        {
            // A valid existing state is extended by the query with no distance flags, an invalid
            // one is passed on unchanged, and only a null state is built fresh with options.Limit.
            if (state != null)
            {
                if (state.IsValid)
                {
                    state = EditDistance.ComputeIncremental(query, string.Empty, StrictEditOptions, Zennetia.SyraLor.MathUtil.EditDistanceFlags.None, state);
                }
            }
            else
            {
                state = EditDistance.ComputeIncremental(query, string.Empty, StrictEditOptions, options.Limit);
            }

            return MatchCandidates(state, span, ErrorBudget.Empty, substituteKind, allowedKinds, chain, options, bindOptions, false, ref partialMatch, out filtered, address, group, scores);
        }

        private System.Collections.Generic.List<TextMatch> MatchCandidates(EditDistance.IncrementalState state, NodeSpan span, ErrorBudget budget, SubstituteKind substituteKind, SubstituteKind allowedKinds, ChainLink chain, MatchOptions options, BindOptions bindOptions, bool advanced, ref bool partialMatch, out bool filtered, StreetAddress address, AddressGroup group, System.Collections.Generic.List<MatchScore> scores = null)
        {
            // allowEntry can also be set by AdvanceState at a postcode split; when true, a
            // negative cursor cost no longer ends the match.
            bool allowEntry = options.RequireStreetType;
            filtered = false;

            QueryNode node = Nodes[span.NodeIndex];
            options.IgnoreCase |= (node.SubstituteType & SubstituteKind.MaskLow) > 0;

            // Because && binds before ||, partial holds whenever IgnoreCase is set, including when
            // a MaskLow substitute node has just set it above, or when partial matching is allowed
            // on an optional span.
            bool partial = options.AllowPartialMatch && span.IsOptional || options.IgnoreCase;
            int startOffset = span.Offset;

            span = AdvanceState(node, span, ref state, ref allowEntry);

            if (state.CursorCost < 0 && !allowEntry)
            {
                return new System.Collections.Generic.List<TextMatch>();
            }

            bool hasOriginalChild = node.Group != null && node.Group.HasOriginalChild;
            // This test runs before Third is added below, so Fourth follows only from a Third
            // passed in by the caller, not from this node's own advance.
            if (span.IsOptional && hasOriginalChild && (bindOptions & BindOptions.Third) > 0)
            {
                bindOptions |= BindOptions.Fourth;
            }

            // Third is added whenever AdvanceState moved the span past its starting offset.
            if (startOffset < span.Offset)
            {
                bindOptions |= BindOptions.Third;
            }

            // Descends into child nodes only while query text remains and this node is either
            // incomplete or allows a partial, non-final match. An optional node with an original
            // child is not descended under BindOptions.First.
            bool matchRest = state.TailLength1 > 0 && (partial && !span.IsFinal || !span.IsComplete) && !((bindOptions & BindOptions.First) > 0 && span.IsOptional && hasOriginalChild);
            if (matchRest)
            {
                // The descent works on a clone, so the AllowPartialMatch and SkipNoise values set
                // here apply to the child search and not to options.
                MatchOptions childOptions = options.Clone();
                childOptions.AllowPartialMatch = partial;

                if (span.Length > 0)
                {
                    childOptions.SkipNoise = false;
                }

                // Once any earlier level has advanced, advanced stays true for every deeper call.
                advanced = advanced || span.Offset > startOffset;
                return FindMatches(span, node, state, budget, substituteKind, allowedKinds, childOptions, bindOptions, advanced, chain, ref partialMatch, out filtered, address, group, allowEntry, scores);
            }

            int tailLength = state.TailLength1;

            // Results are collected when the query is fully consumed or when missing numbers are
            // allowed and PrefixLength2 is positive; leftover query text with no descent yields
            // nothing.
            if ((options.AllowMissingNumber && state.PrefixLength2 > 0) || tailLength == 0)
            {
                return new System.Collections.Generic.List<TextMatch>(CollectMatches(span, budget, state, chain, substituteKind, allowedKinds, options, bindOptions, tailLength, false, allowEntry, address, group, scores));
            }

            return new System.Collections.Generic.List<TextMatch>();
        }


        /// <summary>
        /// Consumes the node's remaining text against the query, one segment per pass, moving
        /// span.Offset and span.Length together until either the node text or the query tail runs
        /// out.
        /// </summary>
        private NodeSpan AdvanceState(QueryNode node, NodeSpan span, ref EditDistance.IncrementalState state, ref bool allowEntry)
        {
            if (span.Length < node.Query.Length)
            {
                while (state.TailLength1 > 0 && span.Length < node.Query.Length)
                {
                    // The segment is capped at the query tail: for node text "MAIN", span length 1
                    // and a tail of 2, it becomes "AI".
                    string segment = node.Query.Substring(span.Length);
                    if (segment.Length > state.TailLength1)
                    {
                        segment = segment.Substring(0, state.TailLength1);
                    }

                    bool skip = ShouldSkipNode(node);
                    // Postcode-like nodes use PrefixEditOptions, without RequireDigitMatches, so their
                    // comparison is looser than the StrictEditOptions of ordinary nodes.
                    Zennetia.SyraLor.MathUtil.EditDistanceOptions distanceOptions = skip ? PrefixEditOptions : StrictEditOptions;
                    int half = 0;
                    int splitAt = 0;

                    // For a postcode prefix of length 5, half is 2 and splitAt is 3; a segment
                    // crossing position 3 is scored in two parts, so the state can be checked
                    // exactly at the split.
                    if (skip && state.MaxDistance > 0)
                    {
                        AutocompleteQuery.PostcodeQuery postcode = node.ExtraData as AutocompleteQuery.PostcodeQuery;
                        if (!string.IsNullOrEmpty(postcode.Prefix))
                        {
                            half = postcode.Prefix.Length / 2;
                            splitAt = postcode.Prefix.Length - half;
                        }

                        if (half > 0 && span.Length < splitAt && span.Length + segment.Length > splitAt)
                        {
                            int headLength = splitAt - span.Length;
                            state = EditDistance.ComputeIncremental(string.Empty, segment.Substring(0, headLength), distanceOptions, SelectDistanceMode(node), state);
                            span.Offset += headLength;
                            span.Length += headLength;
                            segment = segment.Substring(headLength);
                        }

                        // An exact match up to the split sets allowEntry, which stops MatchPrefix
                        // from trimming and keeps MatchCandidates going despite a later negative
                        // cursor cost.
                        if (half > 0 && span.Length == splitAt && state.CursorCost == 0)
                        {
                            allowEntry = true;
                        }
                    }

                    // With an invalid state the segment is not scored, but the span still advances
                    // by it.
                    if (state.IsValid)
                    {
                        state = MatchPrefix(state, ref segment, distanceOptions, SelectDistanceMode(node), allowEntry);
                    }

                    // The segment is never empty here: the head split leaves at least one
                    // character, and MatchPrefix keeps at least one, so the loop always makes
                    // progress.
                    span.Offset += segment.Length;
                    span.Length += segment.Length;
                }
            }

            UpdateSearchFlags(ref span);
            return span;
        }

        /// <summary>
        /// Scores the whole text and, if that leaves a negative cursor cost, retries with shorter
        /// prefixes of text, returning the trimmed text through the ref parameter so the caller
        /// advances the span only by what was consumed.
        /// </summary>
        private EditDistance.IncrementalState MatchPrefix(EditDistance.IncrementalState state, ref string text, Zennetia.SyraLor.MathUtil.EditDistanceOptions distanceOptions, Zennetia.SyraLor.MathUtil.EditDistanceFlags mode, bool allowEntry)
        {
            EditDistance.IncrementalState full = EditDistance.ComputeIncremental(string.Empty, text, distanceOptions, mode, state);
            EditDistance.IncrementalState best = full;

            // optimise so we don't try the whole thing
            int maxTrim = System.Math.Min(full.MaxDistance, text.Length - 1);
            int trimmed = 0;
            // Each retry starts again from the incoming state with one more trailing character
            // dropped; trimming stops on a non-negative cursor cost, a negative minimum cost, or
            // when allowEntry is set.
            while (best.CursorCost < 0 && best.MinimumCost >= 0 && !allowEntry)
            {
                // For text length 5 and MaxDistance 2, lengths 4 and 3 are tried; if neither
                // succeeds, the full-length result and the untrimmed text are kept.
                if (trimmed == maxTrim)
                {
                    best = full;
                    trimmed = 0;
                    break;
                }

                trimmed++;
                best = EditDistance.ComputeIncremental(string.Empty, text.Substring(0, text.Length - trimmed), distanceOptions, mode, state);
            }

            if (trimmed > 0)
            {
                text = text.Substring(0, text.Length - trimmed);
            }

            return best;
        }

        /// <summary>
        /// Only nodes that are neither on the original path nor skipped postcode-like nodes are
        /// scored with NoPrefixSearch; all others use no distance flags.
        /// </summary>
        private Zennetia.SyraLor.MathUtil.EditDistanceFlags SelectDistanceMode(QueryNode node)
        {
            if (!node.IsOriginalPath && !ShouldSkipNode(node))
            {
                return Zennetia.SyraLor.MathUtil.EditDistanceFlags.NoPrefixSearch;
            }

            return Zennetia.SyraLor.MathUtil.EditDistanceFlags.None;
        }
    }
}
