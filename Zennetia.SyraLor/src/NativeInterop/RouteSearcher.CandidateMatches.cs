/*
 * Turns text matches found in the address graph into new search entries for the route searcher's
 * tree. QueryCandidates runs the graph's text matcher from a source entry's window and start span.
 * CollectCandidates takes one such match and may absorb the next whole word of the remaining query
 * into it. It then checks that the graph can go on from the match's span and hands off to
 * BuildMatches. BuildMatches either re-expands the match through the graph's address matcher in
 * strict forward searches or wraps a new match built from it, then seeds one tree node per
 * surviving candidate through SeedTreeNode. MatchSingle seeds a single node directly, and
 * IsAddressLike is a standalone text test.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    internal partial class RouteSearcher
    {
        /// <summary>
        /// Returns the entries seeded for one text match, or an empty list when the graph cannot
        /// continue from the span or the window still holds an unfinished short prefix. The out
        /// flag found reports only whether the span advanced, has an outgoing edge or met the
        /// optional-span rule. It stays false for a fallback match even though entries are
        /// returned, and it can be true while the returned list is empty.
        /// </summary>
        private List<RouteSearcher.AddressMatch>
        CollectCandidates(
            ref AddressMatcher.NodeSpan span,
            RouteSearcher.AddressMatch source,
            AddressMatcher.TextMatch result,
            uint trieOffset,
            bool reverse,
            int offset,
            string matchedText,
            string remainingText,
            int matchedLength,
            AddressMatcher.SubstituteKind substituteKind,
            int score,
            int baseScore,
            int cost,
            int maxCost,
            AddressMatcher.ErrorBudget budget,
            int level,
            int limit,
            LocationTrieReader.NameComponentKind componentKind,
            bool isContinued,
            out bool found)
        {
            EditDistance.IncrementalState state = result.Window;
            int count = result.UnmatchedLength;
            // Extending is tried only for scores of at least 1801, with query text left and a
            // window whose prefix reached at least three characters.
            bool canExtend = (score >= 1801) && (remainingText.Length > 0) && (state.MaxPrefixLength >= 3);
            AddressMatcher.SubstituteKind substitute;
            if (canExtend)
            {
                // The next word runs up to the first space, or is the whole remainder when there
                // is no space. A leading space gives an empty word, so nothing is absorbed. For
                // remainingText "main st", wordEnd is 4, the word is "main" and rest is " st",
                // keeping its leading space.
                int wordEnd = remainingText.IndexOf(' ');
                if (wordEnd < 0)
                {
                    wordEnd = remainingText.Length;
                }
                if (wordEnd > 0)
                {
                    int extendedLength = state.CursorCost + wordEnd;
                    // The absorbed word plus the window's cursor cost must fit within Priority,
                    // the same limit QueryCandidates passes to the matcher.
                    if (extendedLength <= this.Priority)
                    {
                        string rest;
                        rest = remainingText.Substring(wordEnd);
                        // Score and cost are recomputed from their bases, so the values passed in
                        // are replaced rather than added to; ScoreRemainder may also change
                        // isContinued.
                        score = baseScore
                            + ScoreRemainder(
                                rest, componentKind,
                                source.NameState, 0,
                                source.WordIndex + offset,
                                span.IsFinal, reverse, ref isContinued);
                        cost = source.BaseCost +
                            GetMatchCost(result) +
                            ScaleCost(wordEnd);
                        matchedText += remainingText.Substring(0, wordEnd);
                        matchedLength += wordEnd;
                        // The absorbed characters now count as matched, so they leave the
                        // outstanding unmatched count.
                        count -= wordEnd;
                    }
                }
            }
            // The substitute kind is multiplied by 1024 and bit 512 is set, so kind 1 gives a mask
            // of 1536. noSubstitute is true when the current node's SubstituteType shares none of
            // those bits.
            substitute = (AddressMatcher.SubstituteKind)
                (((int)substituteKind) * 1024 | 512);
            bool noSubstitute = (graph.Nodes[span.NodeIndex]
                .SubstituteType & substitute) == 0;
            // TryAdvance may move span; the outgoing-edge check runs only when it fails, against
            // the span as it stands after that call.
            found = this.graph.TryAdvance(ref span, reverse)
                                                || this.graph.HasOutgoingEdge(span);
            bool isFallback = false;
            if (!found)
            {
                // The relaxed rules apply only with no search flags, or in reverse with exactly
                // the Ramp flag.
                if (this.SearchFlags == default(RouteSearcher.FlagSet)
                    ||
                    ((reverse
                      &&
                      this.SearchFlags ==
                      RouteSearcher.FlagSet
                      .Ramp)))
                {
                    // An optional span still counts as found if the node accepts the substitute
                    // and the match itself is not optional.
                    found = (span.IsOptional && !noSubstitute &&
                                                         !result.IsOptional);
                    // Otherwise a forward match on an original-path node that takes no substitute
                    // becomes a fallback once the source and new matched text together reach four
                    // characters. Its entries are later marked weak and needing confirmation.
                    if (!found && noSubstitute && !reverse
                        && this.graph.Nodes[span.NodeIndex].IsOriginalPath
                        && source.MatchedText.Length + matchedText.Length >= 4)
                    {
                        isFallback = true;
                    }
                }
            }
            if (found || isFallback)
            {
                // A window with cursor cost but a prefix under three characters is treated as
                // unfinished and yields no entries.
                bool isIncomplete = state.CursorCost > 0 && state.MaxPrefixLength < 3;
                if (!isIncomplete)
                {
                    // The cursor cost is charged only while the window is not exceeded, and it is
                    // added to the length only in forward searches.
                    int totalCost = cost
                               + (result.IsWindowExceeded
                                      ? 0
                                      : ScaleCost(state.CursorCost));
                    int totalLength = matchedLength +
                               (reverse ? 0 : state.CursorCost);
                    // A trailing space is dropped from the matched text when the window still has
                    // minimum cost, a tail limit and second text without a trailing space. That
                    // space goes back into the unmatched count.
                    if (matchedText.EndsWith(" ", StringComparison.Ordinal)
                        && (state.MinimumCost > 0 && !state.Text2.EndsWith(" ", StringComparison.Ordinal) &&
                            state.TailLimit > 0))
                    {
                        matchedText = matchedText.Substring(0, matchedText.Length - 1);
                        ++count;
                    }
                    var list = this.BuildMatches(
                        source,
                        reverse, matchedText,
                        result,
                        offset, trieOffset,
                        score,
                        totalCost,
                        totalLength,
                        budget,
                        maxCost,
                        level,
                        limit,
                        componentKind,
                        count,
                        isContinued);
                    // Fallback marking overrides the weak flag that BuildMatches computed for each
                    // entry.
                    if (isFallback)
                    {
                        foreach (var match in list)
                        {
                            match.IsWeak = true;
                            match.NeedsConfirmation = true;
                        }
                    }
                    return list;
                }
            }
            return new List<AddressMatch>();
        }

        /// <summary>
        /// True for non-empty text that contains a space or does not start with a digit. "12" gives
        /// false, "12 Main" and "A1" give true, and null or empty text gives false.
        /// </summary>
        internal static bool IsAddressLike(string text)
        {
            return !string.IsNullOrEmpty(text)
                   && (text.IndexOf(" ", StringComparison.Ordinal) >= 0 ||
                       !char.IsDigit(text[0]));
        }

        private List<AddressMatcher.TextMatch> QueryCandidates(AddressMatch source,
            string text,
            AddressMatcher.SubstituteKind substituteKind,
            AddressMatcher.SubstituteKind secondaryKind)
        {
            // Options come from the searcher's Priority and FormatFlags and from the source entry.
            // Noise is skipped only at word 0, and partial matches are disabled.
            AddressMatcher.MatchOptions options = new AddressMatcher.MatchOptions
            {
                Limit = this.Priority,
                AllowPartialMatch = false,
                FormatFlags = this.FormatFlags,
                SkipNoise = (source.WordIndex == 0),
                KeepPunctuation = (this.ShouldExpandState(source)),
                RequireStreetType = (source).RequireStreetType,
                UseLocalityHints = (source.UseLocalityHints),
                StrictOrder = (source.StrictOrder)
            };
            bool reachedEnd;
            bool hasPartial;
            List<AddressMatcher.TextMatch> list =
                this.graph.MatchText(text,
                    source.Window, source.StartSpan,
                    source.WordIndex, substituteKind, secondaryKind, options,
                    source.Rules, false, false, out hasPartial, out reachedEnd,
                    source.Charset, source.Mode);
            // When the matcher reached the end and the source's current span has a nonzero offset,
            // the source's visited segments are recorded before the matches are returned.
            if (reachedEnd && source.CurrentSpan.Offset > 0)
            {
                this.RegisterVisitedSegments(source);
            }
            return list;
        }

        /// <summary>
        /// Seeds one tree node from a text match without the per-candidate checks of BuildMatches,
        /// passing the window state and both the source's and the given component kinds. It returns
        /// whatever SeedTreeNode returns.
        /// </summary>
        private AddressMatch MatchSingle(AddressMatch
            source,
            bool reverse,
            string matchedText,
            AddressMatcher.TextMatch result,
            int offset,
            uint trieOffset,
            int score,
            int cost,
            int length,
            AddressMatcher.ErrorBudget budget,
            int maxCost,
            int level,
            int limit,
            bool allowUTurn,
            EditDistance.IncrementalState
                state,
            LocationTrieReader.NameComponentKind
                componentKind)
        {
            // The entry kind is the raw enum value 2 in reverse and 0 forward. A reverse step that
            // does not allow a U-turn uses NoUTurn instead.
            EntryKind kind = (EntryKind)(reverse ? 2 : 0);
            if (reverse && !allowUTurn)
            {
                kind = EntryKind.NoUTurn;
            }
            return this.SeedTreeNode(
                                            source, kind,
                                            trieOffset,
                                            offset, reverse, result,
                                            ref result.Target,
                                            ref source.CurrentSpan,
                                            score, cost, length,
                                            budget,
                                            maxCost, level, limit,
                                            state,
                                            matchedText,
                                            source.ComponentKind,
                                            componentKind);
        }

        /// <summary>
        /// Turns one text match into seeded tree nodes, dropping candidates whose span cannot be
        /// entered and any for which SeedTreeNode returns null. Unlike MatchSingle, it passes no
        /// window state and uses the raw entry kind 4 in reverse and 1 forward.
        /// </summary>
        private List<RouteSearcher.AddressMatch>
            BuildMatches(RouteSearcher.AddressMatch source,
            bool reverse,
            string matchedText,
            AddressMatcher.TextMatch result,
            int offset,
            uint trieOffset,
            int score,
            int cost,
            int length,
            AddressMatcher.ErrorBudget budget,
            int maxCost,
            int level,
            int limit,
            LocationTrieReader.NameComponentKind componentKind,
            int unmatchedLength,
            bool isContinued)
        {
            // Reverse searches keep the source's current span for every candidate, while forward
            // ones replace it for each candidate below.
            AddressMatcher.NodeSpan
                span = source.CurrentSpan;
            RouteSearcher.EntryKind kind =
                (RouteSearcher.EntryKind)
                (reverse ? 4 : 1);
            LocationTrieReader.NameComponentKind componentFilter =
                LocationTrieReader.NameComponentKind.All;
            // Narrowing applies only to forward searches with the Refining cost table and a
            // component kind that is neither All nor includes Level5. The filter is then Level5,
            // plus Level4 when the kind lacks it. A Level4-only kind gives Level5, and a kind with
            // neither gives Level5 and Level4.
            bool narrowComponents = (!reverse &&
                         Costs ==
                         RouteSearcher.CostTable.Refining
                         && componentKind !=
                         LocationTrieReader.NameComponentKind.All &&
                         (componentKind &
                          LocationTrieReader.NameComponentKind.Level5) == 0);
            if (narrowComponents)
            {
                componentFilter =
                    LocationTrieReader.NameComponentKind
                        .Level5;
                bool addLevel4 = (componentKind &
                              LocationTrieReader.NameComponentKind
                                  .Level4) == 0;
                if (addLevel4)
                {
                    componentFilter |=
                        LocationTrieReader.NameComponentKind.Level4;
                }
            }
            // Strict forward searches re-expand the target through the address matcher, using the
            // searcher's name filter and the match's address and group. Otherwise a single
            // candidate built from the result is used.
            bool useAddressMatch = !reverse && this.IsStrict;
            List<AddressMatcher.TextMatch> list;
            if (useAddressMatch)
            {
                list = graph.MatchAddress(
                    (result.Target),
                        this.nameFilter,
                        AddressMatcher.SubstituteKind.MaskLow,
                            this.FormatFlags, result.Address,
                    result.Group)
                    ;
            }
            else
            {
                list =
                        new List<AddressMatcher.TextMatch>
                        {
                            new AddressMatcher.TextMatch(result)
                        };
            }
            List<RouteSearcher.AddressMatch> matches =
                new List<RouteSearcher.AddressMatch>();
            foreach (AddressMatcher.TextMatch candidate in list)
            {
                // Every candidate takes the adjusted unmatched length and the reversal flag of the
                // originating result.
                candidate.UnmatchedLength = unmatchedLength;
                candidate.IsReversed =
                    result.IsReversed;
                AddressMatcher.NodeSpan target = candidate.Target;
                // Forward candidates are kept only if an optional span is found. The span after
                // SeekPartial is used when it is optional, else the target itself if it is
                // optional; otherwise the candidate is skipped.
                if (!reverse)
                {
                    span = target;
                    this.graph.SeekPartial(ref span);
                    if (!span.IsOptional)
                    {
                        if (!target.IsOptional)
                        {
                            continue;
                        }
                        span = target;
                    }
                }
                int wordIndex = source.WordIndex + offset;
                // A match is weak when it sits at word 0 on an incomplete target, or when it has a
                // group and lies within the first three words.
                bool isWeak = (wordIndex < 1 && !target
                                                                  .IsComplete) ||
                                                         (candidate.Group !=
                                                          null && wordIndex < 3);
                AddressMatch match = this.SeedTreeNode(
                    source,
                    kind, trieOffset,
                    offset,
                    reverse, candidate, ref target, ref span,
                    score, cost,
                    length,
                    budget, maxCost, level,
                    limit, null, matchedText, componentFilter, componentKind);
                if (match != null)
                {
                    match.IsWeak = isWeak;
                    match.IsContinued = isContinued;
                    // The new entry no longer requires a street type, and it carries the
                    // continuation flag passed in, which CollectCandidates may have changed
                    // through ScoreRemainder.
                    match.RequireStreetType = false;
                    // Matches shorter than six characters with any errors need confirmation; this
                    // code only ever sets the flag and never clears it.
                    if (match.MatchedText.Length < 6 &&
                        match.ErrorCount > 0)
                    {
                        match.NeedsConfirmation = true;
                    }
                    // StrictOrder mirrors whether the candidate was optional.
                    match.StrictOrder = candidate.IsOptional;
                    matches.Add(match);
                }
            }
            return matches;
        }
    }
}
