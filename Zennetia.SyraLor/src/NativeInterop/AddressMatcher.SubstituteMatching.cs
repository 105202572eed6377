/*
 * Decides which substitute children of a query node may extend the current address match, and
 * passes each accepted child on for deeper matching with its own budget, bind flags and options.
 * FindMatches first calls AppendSubstitutes. For a terminal group, that step moves the span past
 * the group, may mark a name as matched, may add fuzzy matches straight to the results, and cuts
 * the edit-distance state down to a suffix. FindMatches then filters each child with
 * PassesProfileFilter, TryGetCandidates and the substitute-kind masks, builds a new address
 * through CloneResult when needed, and sends the child to MatchCandidates or CollectMatches. The
 * span, state, budget, nameMatched, useLocality and filterApplied values pass between these steps
 * by reference, so the order of the steps matters.
 */
namespace NativeInterop
{
    using System;
    using System.Collections.Generic;
    using System.Security.Permissions;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Addresses;
    using Zennetia.SyraLor.Normalization;

    internal partial class AddressMatcher
    {
        /// <summary>
        /// True for a Flag3 node whose ExtraData, read as a PostcodeQuery, has no leading zero;
        /// ExtraData is read only when Flag3 is set, because the &amp;&amp; stops early.
        /// </summary>
        private bool ShouldSkipNode(QueryNode node)
        {
            return (node.SubstituteType & SubstituteKind.Flag3) > 0
                   && !(node.ExtraData as AutocompleteQuery.PostcodeQuery).HasLeadingZero;
        }

        /// <summary>
        /// Returns every match found below this node. filtered reports whether ApplyNodeFilter
        /// rejected any missing-number candidate. filterApplied is shared with the deeper calls, so
        /// a node filter applied anywhere on this path blocks further missing-number candidates.
        /// </summary>
        private List<TextMatch> FindMatches(NodeSpan span,
                                                QueryNode node,
                                                EditDistance.IncrementalState state,
                                                ErrorBudget budget,
                                                SubstituteKind requiredKinds,
                                                SubstituteKind allowedKinds,
                                                MatchOptions options,
                                                BindOptions bindOptions,
                                                bool nameMatched,
                                                ChainLink chain,
                                                ref bool filterApplied,
                                                out bool filtered,
                                                StreetAddress address,
                                                AddressGroup group,
                                                bool allowEntry,
                                                List<MatchScore> scores)
        {
            filtered = false;
            var results = new List<TextMatch>();
            // Starts from the caller's option but may be changed by AppendSubstitutes; when true,
            // only the original-path child is tried below.
            bool useLocality = options.UseLocalityHints;

            // On false, the results may already hold fuzzy matches that AppendSubstitutes added,
            // and they are returned without trying any child.
            if (!AppendSubstitutes(ref span, node, results,
                                   ref state,
                                   ref budget,
                                   requiredKinds, allowedKinds,
                                   options, bindOptions, ref nameMatched, chain,
                                   address, group, allowEntry, scores, ref useLocality))
            {
                return results;
            }

            // The span length is reset before the loop and the span is restored for each candidate,
            // so every candidate starts from the offset AppendSubstitutes left, not from the
            // previous candidate's state.
            span.Length = 0;
            NodeSpan baseSpan = span;

            foreach (var candidate in node.Group.Children)
            {
                span = baseSpan;
                // A child must pass the bind and region checks. While locality hints are on, it
                // must also be the original path.
                if (PassesProfileFilter(bindOptions, options.MaxResults, candidate)
                    && (candidate.IsOriginalPath || !useLocality))
                {
                    // A child with duplicates or skips is always handled as verbose, whatever the
                    // caller asked for.
                    bool verbose = options.Verbose || !candidate.HasNoDuplicateOrSkip;
                    // Non-verbose children always go on; verbose ones only when the state has a
                    // result distance of zero or more.
                    if (!verbose ||
                        state.ResultDistance >= 0)
                    {
                        List<MatchScore> remainingScores;
                        if (!TryGetCandidates(candidate,
                            options, scores, out remainingScores))
                        {
                            // A candidate whose required edits cannot be taken from the score
                            // list is skipped.
                            continue;
                        }

                        // True when the text matched so far is within the allowed distance and
                        // this node's group is terminal.
                        bool withinDistance =
                            state.ResultDistance <= state.MaxDistance &&
                            node.Group.IsTerminal;
                        // An abbreviation-only child is dropped only when every one of these
                        // holds: abbreviations are allowed, this is not node 0, the parent is not
                        // terminal, no name has matched, and the text is not yet within distance.
                        bool skipAbbreviation = options.AllowAbbreviations && candidate.IsPureSubstitution && node.NodeIndex != 0 && !node.ParentNodeInfo.IsTerminal &&
                                                !nameMatched && !withinDistance;

                        // The child must share at least one bit with allowedKinds. Its Flag13 bits
                        // are compared as numbers against the allowed Flag13 bits, not tested for
                        // overlap.
                        if (!skipAbbreviation &&
                            (candidate.SubstituteType & allowedKinds) != 0 &&
                            (candidate.SubstituteType & SubstituteKind.Flag13) <= (allowedKinds & SubstituteKind.Flag13))
                        {
                            // All three kind flags count only when AllowMissingNumber is set;
                            // without it, the child keeps the caller's address and group.
                            bool missingNumber = (candidate.SubstituteType & SubstituteKind.Flag7) > 0 && options.AllowMissingNumber;
                            bool needsAddress = (candidate.SubstituteType & SubstituteKind.MaskLow) > 0 && options.AllowMissingNumber;
                            bool hasGroup = (candidate.SubstituteType & SubstituteKind.Flag8) > 0 && options.AllowMissingNumber;
                            bool addressReplaced = false;

                            StreetAddress candidateAddress = address;
                            // A child that brings address data is dropped when a group is already
                            // bound. It is also dropped when CloneResult returns null, meaning the
                            // data clashes with the address built so far.
                            if (needsAddress)
                            {
                                if (group != null)
                                {
                                    continue;
                                }
                                candidateAddress = CloneResult(candidateAddress, candidate, options);
                                if (candidateAddress == null)
                                {
                                    continue;
                                }
                                // addressReplaced is recorded only when noise is not skipped; it
                                // later steers the choice between MatchCandidates and
                                // CollectMatches.
                                if (!options.SkipNoise)
                                {
                                    addressReplaced = true;
                                }
                            }

                            var candidateGroup = group;
                            if (hasGroup)
                            {
                                // The group carried by the child replaces the caller's group for
                                // this child only.
                                candidateGroup = candidate.ExtraData as AddressGroup;
                            }

                            // The span now points at the child, and its search flags are
                            // recomputed before IsComplete is read below.
                            span.NodeIndex = candidate.NodeIndex;
                            UpdateSearchFlags(ref span);

                            // At a terminal group with a complete span, a child goes on only if it
                            // has MaskMid bits or the result distance is exactly zero.
                            if (!node.Group.IsTerminal
                                || !span.IsComplete
                                || (candidate.SubstituteType & SubstituteKind.MaskMid) != 0
                                || state.ResultDistance == 0)
                            {
                                // The budget for each child is built from the budget as
                                // AppendSubstitutes left it, plus the child's own cost.
                                ErrorBudget candidateBudget = budget.Plus(candidate);
                                bool wasFiltered;

                                // A missing-number child is tried at most once per path: it is
                                // skipped once a filter has run or a name has matched. A failing
                                // filter adds its result to filtered.
                                if (missingNumber)
                                {
                                    if (filterApplied || nameMatched)
                                    {
                                        continue;
                                    }
                                    if (!ApplyNodeFilter(ref span, options.KeepPunctuation, ref filterApplied, out wasFiltered))
                                    {
                                        filtered |= wasFiltered;
                                        continue;
                                    }
                                }

                                // The chain records the child's node index so that deeper calls
                                // see the path taken.
                                ChainLink link = ChainLink.Extend(span.NodeIndex, chain);

                                BindOptions candidateBind =
                                    bindOptions;
                                // A third-position child binds Second, and a second-position child
                                // binds First. In deeper PassesProfileFilter calls, Second then
                                // admits only unmarked third-position components.
                                if (candidate.Profile == NormalizationProfile.ComponentPosition.Third)
                                {
                                    candidateBind |= BindOptions.Second;
                                }
                                if (candidate.Profile == NormalizationProfile.ComponentPosition.Second)
                                {
                                    candidateBind |= BindOptions.First;
                                }

                                // Settings for the deeper call go to a clone, while the loop keeps
                                // reading the caller's options for later children.
                                MatchOptions candidateOptions = options.Clone();
                                candidateOptions.Verbose = verbose;
                                // Strict order is set when the child can substitute the required
                                // kinds, or when the caller was strict and the child has an empty
                                // query.
                                candidateOptions.StrictOrder = candidate.CanSubstitute(requiredKinds) || (options.StrictOrder && (candidate.Query.Length == 0));

                                // If query text remains and no address was replaced, matching
                                // continues over that text with abbreviations and the street-type
                                // rule turned off. Otherwise the child is collected only when no
                                // text remains or a missing number is allowed. When text remains,
                                // the address was replaced and missing numbers are not allowed,
                                // the child adds nothing.
                                if (state.TailLength1 > 0 && !addressReplaced)
                                {
                                    candidateOptions.AllowAbbreviations = false;
                                    candidateOptions.AllowPartialMatch = node.HasMarkerData && !nameMatched;
                                    // Case is ignored for a node with MaskLow bits, or when the
                                    // caller ignores case and the child has an empty query under a
                                    // non-terminal group.
                                    candidateOptions.IgnoreCase = ((node.SubstituteType & SubstituteKind.MaskLow) > 0) || ((options.IgnoreCase) && (candidate.Query.Length == 0) && !node.Group.IsTerminal);
                                    candidateOptions.RequireStreetType = false;
                                    candidateOptions.UseLocalityHints = useLocality;
                                    results.AddRange(MatchCandidates(state, span,
                                                                     candidateBudget, requiredKinds, allowedKinds, link, candidateOptions, candidateBind, nameMatched,
                                                                     ref filterApplied, out wasFiltered, candidateAddress, candidateGroup, remainingScores));
                                    filtered |= wasFiltered;
                                }
                                else if (state.TailLength1 == 0 || options.AllowMissingNumber)
                                {
                                    candidateOptions.UseLocalityHints = useLocality;
                                    // The remaining tail length and addressReplaced are passed
                                    // through so that CollectMatches can account for unmatched
                                    // text.
                                    results.AddRange(CollectMatches(span,
                                                                    candidateBudget, state, link, requiredKinds, allowedKinds, candidateOptions, candidateBind,
                                                                    state.TailLength1,
                                                                    addressReplaced,
                                                                    allowEntry,
                                                                    candidateAddress, candidateGroup, remainingScores));
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// On success, remaining is the score list minus this node's edits. Each edit removes one
        /// equal entry, so a repeated edit needs a repeated score: with scores [a, b] and edits [a,
        /// a], the second removal fails and the result is false. The list is copied first, so the
        /// caller's list is left unchanged.
        /// </summary>
        private bool TryGetCandidates(QueryNode node,
                                      MatchOptions options, List<MatchScore> scores, out List<MatchScore> remaining)
        {
            remaining = scores;
            if (options.AllowMissingNumber)
            {
                return true;
            }
            if (ArrayUtils.IsNullOrEmpty(scores))
            {
                // With no scores to take from, a node succeeds only if it needs no edits.
                return node.Edits.Count == 0;
            }

            remaining = new List<MatchScore>(scores);
            foreach (MatchScore edit in node.Edits)
            {
                if (!remaining.Remove(edit))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// All checks must pass. A null maxResults skips the region check.
        /// </summary>
        private bool PassesProfileFilter(BindOptions bindOptions, int? maxResults,
                                         QueryNode node)
        {
            // BindOptions.Fourth rejects First components, and it rejects Third components unless
            // Second is already bound.
            if ((bindOptions & BindOptions.Fourth) > 0
                && (node.Profile == NormalizationProfile.ComponentPosition.First
                    || (node.Profile == NormalizationProfile.ComponentPosition.Third
                        && ((bindOptions & BindOptions.Second) == 0))
                    ))
            {
                return false;
            }

            // BindOptions.Second admits only unmarked third-position components.
            if ((bindOptions & BindOptions.Second) > 0)
            {
                if (node.Profile != NormalizationProfile.ComponentPosition.Third
                    || node.IsMarked)
                {
                    return false;
                }
            }

            // When a value is given, it is passed to MatchesRegionLevel, and a node that does not
            // match it is rejected.
            if(maxResults.HasValue && !node.MatchesRegionLevel(maxResults.Value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Acts only when the node's group is terminal and case is not ignored; in every other case
        /// it changes nothing and returns true. A false return tells FindMatches to stop without
        /// trying any child.
        /// </summary>
        private bool AppendSubstitutes(ref NodeSpan span,
                                       QueryNode node, List<TextMatch> results,
                                       ref EditDistance.IncrementalState state,
                                       ref ErrorBudget budget, SubstituteKind requiredKinds,
                                       SubstituteKind allowedKinds,
                                       MatchOptions options, BindOptions bindOptions,
                                       ref bool nameMatched, ChainLink chain, StreetAddress address,
                                       AddressGroup group, bool allowEntry,
                                       List<MatchScore> scores, ref bool useLocality)
        {
            int length = 0;
            if (node.Group.IsTerminal &&
                !options.IgnoreCase)
            {
                useLocality = false;
                // The span moves past the whole width of the terminal group.
                span.Offset += node.Group.Width;
                // A non-negative value marks where the match ends at a space; negative means no
                // complete word matched.
                length = state.LastSpaceIndex;
                if (!options.AllowPartialMatch)
                {
                    if (length >= 0)
                    {
                        nameMatched = true;
                    }
                    else
                    {
                        // With no complete word, a limit of zero or strict order ends the search
                        // at this node.
                        if (options.Limit == 0 || options.StrictOrder)
                        {
                            return false;
                        }

                        // The unmatched tail of the query. For example, with Text1 "12 main" and
                        // TailLength1 4, Substring(3) gives "main".
                        string remainder =
                            state.Text1.Substring(
                                state.Text1.Length - state.TailLength1);
                        if (remainder.Length > 0 && EditDistance.IsDigit(remainder[0]))
                        {
                            // don't substitute when the remaining query starts with a digit
                            return false;
                        }

                        // A single remaining word with a result distance of zero or more and a
                        // prefix of at least 3 characters is collected directly. Its budget is
                        // charged the result distance, and it is collected with a tail length of
                        // 0.
                        if (remainder.IndexOf(" ", StringComparison.Ordinal) < 0
                            && state.ResultDistance >= 0
                            && state.PrefixLength2 >= 3)
                        {
                            ErrorBudget substituteBudget = budget.AddFuzzy(state.ResultDistance);
                            results.AddRange(CollectMatches(span,
                                                            substituteBudget, state.CreateFromSuffix(0), chain, requiredKinds, allowedKinds, options, bindOptions,
                                                            0,
                                                            false, false, address, group, scores
                                                            ));
                        }


                        // The partial word then costs one more fuzzy error, and locality hints
                        // limit FindMatches to the original path.
                        budget = budget.AddFuzzy(1);
                        useLocality = true;
                    }
                }

                if (length < 0)
                {
                    // if we haven't found a complete match then we want to consider the entire length
                    length = state.TailLength1;
                }

                // Without allowEntry, a negative cursor cost, or any positive cost on a prefix
                // shorter than 3, rejects the node. Otherwise the cost is charged to the budget.
                if (!allowEntry)
                {
                    if (state.CursorCost < 0 ||
                        (state.MaxPrefixLength < 3 &&
                         state.CursorCost > 0))
                    {
                        return false;
                    }
                }

                if (!allowEntry)
                {
                    budget = budget.AddFuzzy(state.CursorCost);
                }

                // The state is replaced by its suffix of the chosen length, and FindMatches
                // continues from that state.
                state = state.CreateFromSuffix(length);
            }

            return true;
        }

        /// <summary>
        /// Returns a new address built from the given one, or null when this node's data cannot be
        /// added. Flag4 takes precedence over Flag5.
        /// </summary>
        private StreetAddress CloneResult(StreetAddress address,
                                           QueryNode node, MatchOptions
                                               options)
        {
            // A null address starts from an empty StreetAddress.
            StreetAddress result = address == null ? new StreetAddress() : new StreetAddress(address);

            if ((node.SubstituteType & SubstituteKind.Flag4) > 0)
            {
                // A street number can be added only once.
                if (result.StreetNumber != null)
                {
                    return null;
                }

                // Rejected when the format puts the street number first and noise is kept, or puts
                // it last and noise is skipped.
                if (((options.FormatFlags & AddressFormatFlags.StreetNumFirst) > 0 && !options.SkipNoise)
                    || ((options.FormatFlags & AddressFormatFlags.StreetNumLast) > 0 && options.SkipNoise))
                {
                    return null;
                }
                StreetAddress source = node.ExtraData as StreetAddress;

                // The units are kept aside so that the node's street address can replace the
                // result while the units already collected stay in a new list.
                var units = result.Units;
                result = new StreetAddress(source);
                result.Units = new List<AddressUnit>(units);
            }

            else if ((node.SubstituteType & SubstituteKind.Flag5) > 0)
            {
                var unit = node.ExtraData as AddressUnit;
                // Null when AddUnit refuses the unit.
                if (!result.AddUnit(unit))
                {
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Reports what ApplyNodeFilter sets for the original-path child of the span's node, using
        /// a local filter flag. Returns false when there is no such child.
        /// </summary>
        internal bool HasMatchingNode(NodeSpan span)
        {
            bool matched = false;
            QueryNode original =
                Nodes[span.NodeIndex].Group.Children.Find((candidate) => candidate.IsOriginalPath);
            if (original != null)
            {
                NodeSpan target = MoveToNode(span,
                                             original.
                                                 NodeIndex,
                                             false);
                bool filterApplied = false;
                ApplyNodeFilter(ref target, true, ref filterApplied, out matched);
            }

            return matched;
        }
    }
}
