/*
 * Matches address text against a graph of query nodes held in Nodes, where a NodeSpan points at
 * one node by NodeIndex and each node's Group lists the child nodes reachable from it. Cursor
 * helpers follow chains of pure-substitution children, moving each span's Offset on by the group's
 * Width, and TryFindBestLeg picks the cheapest such chain. MatchText splits the input into words
 * and keeps a frontier of TextMatch results, feeding every survivor of one word into
 * FindCandidates for the next. Error budgets add up along the way, and partial matches can be kept
 * as fallbacks. MatchCharacter, MatchAddress and MatchWords are thin entry points that fill in
 * options and forward to MatchCandidates or FindCandidates.
 */
namespace NativeInterop {
    internal partial class AddressMatcher {
        /// <summary>
        /// Returns the leaf spans reached by following, depth first, only targets that are pure
        /// substitutions with no edits; a target whose own expansion yields nothing is returned
        /// itself, and the starting span is never in the result.
        /// </summary>
        private System.Collections.Generic.List<NodeSpan> ExpandCursors(NodeSpan span, System.Func<NodeGroup, System.Collections.Generic.List<QueryNode>> selectTargets) {
            System.Collections.Generic.List<NodeSpan> results = new System.Collections.Generic.List<NodeSpan>();
            if (!span.HasNode) {
                return results;
            }
            QueryNode node = this.Nodes[span.NodeIndex];
            NodeGroup group = node.Group;
            if (group != null) {
                System.Collections.Generic.List<QueryNode> targets = selectTargets(group);
                foreach (QueryNode target in targets) {
                    if (target.IsPureSubstitution && target.Edits.Count == 0) {
                        NodeSpan branch = span;
                        branch.NodeIndex = target.NodeIndex;
                        // Each hop moves the cursor past the current group's width and starts it
                        // with zero length, so after two hops over groups of width 3 and 2 the
                        // offset has grown by 5.
                        branch.Offset += node.Group.Width;
                        branch.Length = 0;
                        this.UpdateSearchFlags(ref branch);
                        System.Collections.Generic.List<NodeSpan> expanded = this.ExpandCursors(branch, selectTargets);
                        if (expanded.Count == 0) {
                            expanded.Add(branch);
                        }
                        results.AddRange(expanded);
                    }
                }
            }
            return results;
        }
        public bool HasOutgoingEdge(NodeSpan span) {
            QueryNode node = this.Nodes[span.NodeIndex];
            if (node.Group != null) {
                // The predicate is created once and cached in DelegateCache, so later calls reuse
                // the same delegate instead of allocating one.
                return node.Group.Children.Exists(DelegateCache.HasStreetAddressPredicate ?? (DelegateCache.HasStreetAddressPredicate = new System.Predicate<QueryNode>(DelegateCache.Instance.HasStreetAddress)));
            }
            return false;
        }
        /// <summary>
        /// The closure carries this matcher and isStart so that IsValidNode can decide, through
        /// TryWalk, whether a span is acceptable.
        /// </summary>
        public bool TryAdvance(ref NodeSpan span, bool isStart) {
            SearchClosure closure = new SearchClosure();
            closure.Route = this;
            closure.IsStart = isStart;
            return this.TryWalk(ref span, new ObjectFilter<NodeSpan>(closure.IsValidNode));
        }
        public bool TryAdvanceDefault(ref NodeSpan span) {
            return this.TryWalk(ref span, DelegateCache.IsFinalFilter ?? (DelegateCache.IsFinalFilter = new ObjectFilter<NodeSpan>(DelegateCache.Instance.IsFinal)));
        }
        /// <summary>
        /// Tries the filter on the span as given first; only if that fails and the span has a node
        /// does it run SeekExact on a copy and return the filter's verdict on that copy.
        /// </summary>
        private bool TryWalk(ref NodeSpan span, ObjectFilter<NodeSpan> filter) {
            if (filter(ref span)) {
                return true;
            }
            if (span.HasNode) {
                NodeSpan exact = span;
                this.SeekExact(ref exact);
                return filter(ref exact);
            }
            return false;
        }
        /// <summary>
        /// Recursively picks the cheapest path of pure-substitution children from this span down to
        /// a final span. It returns false when no path reaches one, and on success span points to
        /// the chosen child's endpoint.
        /// </summary>
        internal bool TryFindBestLeg(ref NodeSpan span, out int cost, out System.Collections.Generic.List<MatchScore> edits, bool excludeSecond = false) {
            cost = 0;
            edits = new System.Collections.Generic.List<MatchScore>();
            QueryNode node = this.Nodes[span.NodeIndex];
            // A span that is already final ends the recursion with zero cost and no edits.
            if (span.IsFinal) {
                return true;
            }
            if (node.Group != null) {
                System.Collections.Generic.List<Candidate> candidates = new System.Collections.Generic.List<Candidate>();
                // Once a compound group is met, excludeSecond stays set for the whole rest of the
                // descent, because it is passed into every recursive call.
                excludeSecond |= node.Group.IsCompound;
                foreach (QueryNode child in node.Group.Children) {
                    // Children in the Second component position are skipped only while
                    // excludeSecond is set.
                    bool skip = child.Profile == Zennetia.SyraLor.Normalization.NormalizationProfile.ComponentPosition.Second & excludeSecond;
                    if (child.IsPureSubstitution && !skip) {
                        int childCost;
                        System.Collections.Generic.List<MatchScore> childEdits;
                        NodeSpan next = new NodeSpan {
                            NodeIndex = child.NodeIndex,
                            Offset = span.Offset + node.Group.Width,
                            Length = 0
                        };
                        this.UpdateSearchFlags(ref next);
                        // A child's total is the best cost below it plus its own TotalCost, and
                        // its own substitute edits are appended after those found deeper.
                        if (this.TryFindBestLeg(ref next, out childCost, out childEdits, excludeSecond)) {
                            childEdits.AddRange(child.EditsWithSubstitute);
                            candidates.Add(new Candidate {
                                Token = next,
                                Position = childCost + child.TotalCost,
                                Results = childEdits
                            });
                        }
                    }
                }
                if (candidates.Count > 0) {
                    // Keeps the lowest total. Because the test is strict, the first of equally
                    // cheap candidates wins: totals of 3, 4 and 3 select the first 3.
                    int best = MaxIndex;
                    foreach (Candidate candidate in candidates) {
                        if (candidate.Position < best) {
                            span = candidate.Token;
                            best = candidate.Position;
                            edits = candidate.Results;
                        }
                    }
                    cost = best;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches a single character as text, with every substitute kind allowed, default options
        /// and the chain extended by the current node. The found and complete outputs are
        /// discarded.
        /// </summary>
        private System.Collections.Generic.List<TextMatch> MatchCharacter(char character, NodeSpan span, ChainLink chain, System.Collections.Generic.List<MatchScore> edits, SubstituteKind kind) {
            bool found = false;
            MatchOptions options = new MatchOptions();
            bool complete;
            return this.MatchCandidates(character.ToString(), null, span, SubstituteKind.AllBits, kind, ChainLink.Extend(span.NodeIndex, chain), options, BindOptions.None, ref found, out complete, null, null, edits);
        }
        /// <summary>
        /// Matches an empty string with options that allow partial, prefix and number-less matches,
        /// so the result depends on the address, group and format flags passed in.
        /// </summary>
        public System.Collections.Generic.List<TextMatch> MatchAddress(NodeSpan span, SubstituteKind allowedKinds, SubstituteKind kind, Zennetia.SyraLor.Normalization.AddressFormatFlags formatFlags, StreetAddress address, AddressGroup group) {
            bool found = false;
            MatchOptions options = new MatchOptions {
                AllowPartialMatch = true,
                AllowMissingNumber = true,
                TreatAsPrefix = true,
                FormatFlags = formatFlags,
                SkipNoise = false
            };
            bool complete;
            return this.MatchCandidates(string.Empty, null, span, allowedKinds, kind, null, options, BindOptions.None, ref found, out complete, address, group, null);
        }
        /// <summary>
        /// Runs the words of text through FindCandidates one at a time. Each word is matched from
        /// every result of the previous word, and unless requireComplete is set, the results that
        /// stalled partway are added back at the end.
        /// </summary>
        public System.Collections.Generic.List<TextMatch> MatchText(string text, EditDistance.IncrementalState state, NodeSpan span, int offset, SubstituteKind allowedKinds, SubstituteKind kind, MatchOptions options, BindOptions bindOptions, bool continueChain, bool requireComplete, out bool anyPartial, out bool anyTruncated, StreetAddress address = null, AddressGroup group = null) {
            anyTruncated = false;
            string matchedText = string.Empty;
            anyPartial = false;
            // The frontier starts as one match at the given span with an empty error budget.
            System.Collections.Generic.List<TextMatch> current = new System.Collections.Generic.List<TextMatch> { new TextMatch(span, ErrorBudget.Empty, state, null, 0, false, options.RequireStreetType, address, group, options.UseLocalityHints, options.StrictOrder, bindOptions, false, null)};
            System.Collections.Generic.List<TextMatch> fallback = new System.Collections.Generic.List<TextMatch>();
            bool partial, truncated;
            string[] words = AddressMatcher.SplitWords(text);
            for (int index = 0; index < words.Length; index++) {
                string word = words[index];
                System.Collections.Generic.List<TextMatch> next = new System.Collections.Generic.List<TextMatch>();
                // Flag13 is added to every word that does not begin the whole input, meaning any
                // word after the first, or the first one when offset is above zero.
                SubstituteKind wordKind = ((index > 0) || (offset > 0)) ? (kind | SubstituteKind.Flag13) : kind;
                if (index > 0) {
                    // Clearing Flag7 (bit 6, value 64) makes that kind bit apply only to the first
                    // word.
                    wordKind &= ~SubstituteKind.Flag7;
                }
                foreach (TextMatch result in current) {
                    MatchEntry entry = new MatchEntry();
                    entry.Reference = result;
                    // Results that already carry unmatched text are not extended further, but they
                    // can still be kept as fallbacks below.
                    if (!entry.Reference.HasUnmatchedText) {
                        // Street-type and locality-hint requirements are taken per result from the
                        // match being extended, not from the caller.
                        options.RequireStreetType = entry.Reference.IsBounded;
                        options.UseLocalityHints = entry.Reference.IsCompleteWord;
                        if (index != 0) {
                            options.IgnoreCase = false;
                        }
                        System.Collections.Generic.List<TextMatch> found;
                        // On the first word, or when chains are not continued, the boolean
                        // overload is used; later words pass the previous result's path so the
                        // chain carries on.
                        if ((index == 0) || (!continueChain)) {
                            found = this.FindCandidates(word, entry.Reference.Window, entry.Reference.Target, allowedKinds, wordKind, options, entry.Reference.Rules, continueChain, out partial, out truncated, entry.Reference.Address, entry.Reference.Group);
                        } else {
                            found = this.FindCandidates(word, entry.Reference.Window, entry.Reference.Target, allowedKinds, wordKind, options, entry.Reference.Rules, entry.Reference.Path, out partial, out truncated, entry.Reference.Address, entry.Reference.Group);
                        }
                        anyTruncated = anyTruncated | truncated;
                        anyPartial = anyPartial | partial;
                        // A found match inherits the errors of the match it extended, so budgets
                        // sum along the word chain.
                        if (!entry.Reference.Budget.HasNoErrors) {
                            foreach (TextMatch item in found) {
                                item.Budget = item.Budget.Plus(entry.Reference.Budget);
                            }
                        }
                        next.AddRange(found);
                    }
                    // matchedText holds the words already consumed, so this only runs from the
                    // second word on. A result that reached this point but was not carried into
                    // next is kept as a fallback, with UnmatchedLength raised by the length of text
                    // still unmatched.
                    if ((matchedText.Length > 0) && (!requireComplete)) {
                        entry.Reference.UnmatchedLength += text.Length - matchedText.Length;
                        if (!Zennetia.SyraLor.ArrayUtils.Exists(next, new System.Predicate<TextMatch>(entry.MatchesReference))) {
                            fallback.Add(entry.Reference);
                        }
                    }
                }
                if (next.Count > 0) {
                    current = next;
                } else {
                    // If no fallback exists after at least one word matched, the current results
                    // are kept, marked with the length still unmatched; otherwise the frontier is
                    // emptied and only fallbacks can survive.
                    if ((matchedText.Length > 0) && (fallback.Count == 0)) {
                        foreach (TextMatch remaining in current) {
                            remaining.UnmatchedLength = text.Length - matchedText.Length;
                        }
                        break;
                    }
                    current = new System.Collections.Generic.List<TextMatch>();
                    break;
                }
                // Words keep their leading space, so matchedText.Length counts exactly the
                // characters consumed: for "12 Main St", after "12" it is 2 and 8 characters
                // remain.
                matchedText += word;
            }
            // With requireComplete, only unrestricted results are kept and fallbacks are dropped.
            if (requireComplete) {
                current = current.FindAll(DelegateCache.IsUnrestrictedPredicate ?? (DelegateCache.IsUnrestrictedPredicate = new System.Predicate<TextMatch>(DelegateCache.Instance.IsUnrestricted)));
            } else {
                current.AddRange(fallback);
            }
            return current;
        }
        /// <summary>
        /// Splits on spaces while keeping each space at the front of the following word, so the
        /// pieces join back to the original text: "12 Main St" gives "12", " Main" and " St".
        /// </summary>
        public static string[] SplitWords(string text) {
            System.Collections.Generic.List<string> words = new System.Collections.Generic.List<string>();
            int start = 0;
            // The search starts at index 1, so a leading space stays inside the first word instead
            // of producing an empty one.
            for (int space = text.Length > 0 ? text.IndexOf( ' ', 1) : -1; space > 0; space = text.IndexOf(' ', space + 1)) {
                words.Add(text.Substring(start, space - start));
                start = space;
            }
            // The tail after the last space is always added, so an empty string yields one empty
            // word and "a  b" yields "a", " " and " b".
            words.Add(text.Substring(start));
            return words.ToArray();
        }
        /// <summary>
        /// Matches one word with punctuation kept, forwarding to FindCandidates and discarding its
        /// partial and truncated flags.
        /// </summary>
        public System.Collections.Generic.List<TextMatch> MatchWords(string word, EditDistance.IncrementalState state, NodeSpan span, SubstituteKind allowedKinds, SubstituteKind kind, MatchOptions options, BindOptions bindOptions, bool continueChain, StreetAddress address = null, AddressGroup group = null) {
            options.KeepPunctuation = true;
            bool partial, truncated;
            return this.FindCandidates(word, state, span, allowedKinds, kind, options, bindOptions, continueChain, out partial, out truncated, address, group);
        }
    }
}
