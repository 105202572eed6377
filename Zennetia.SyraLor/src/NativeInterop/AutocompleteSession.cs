/*
 * Runs autocomplete street searches over a trie stream that is opened from the core when the
 * session is built, and checks each candidate street the route searcher reports. Search wraps the
 * per-candidate work in a CandidateVerifier closure and passes it to SearchCore. SearchCore builds
 * the RouteSearcher on its first call, reuses it on later calls, and runs it. For each record the
 * searcher reports, ProcessCandidate asks the street data to add it, with TryAcceptCandidate,
 * FindStreet and MatchesHouseNumberFormat deciding acceptance. VerifyCrossStreet then hands a
 * weighted expansion context back to the searcher through the passage callback. Accepted streets
 * collect in one list that goes to shouldContinue in batches and once more at the end, and Dispose
 * closes the trie stream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor;


namespace NativeInterop
{
    /// <summary>
    /// Holds the trie stream for its whole life, along with a RouteSearcher created lazily on the
    /// first search, so later searches run against the same searcher.
    /// </summary>
    class AutocompleteSession : IDisposable
    {
        /// <summary>
        /// Once the results list reaches this count, ProcessCandidate calls shouldContinue after
        /// every further added street, not only every tenth one, because this class never clears
        /// the list.
        /// </summary>
        const int ResultBatchSize = 10;

        /// <summary>
        /// Opened in the constructor, given to the RouteSearcher, and closed by Dispose3(true).
        /// </summary>
        System.IO.Stream trieStream;

        /// <summary>
        /// Stays null until the first SearchCore call. Later calls only swap its CandidateFunc, so
        /// the query graph, options, location and cancel token from the first call remain in use.
        /// </summary>
        RouteSearcher searcher;

        AutocompleteCore geocoderCore;

        /// <summary>
        /// Opens the trie stream right away, so a session holds an open stream from construction
        /// until it is disposed.
        /// </summary>
        public AutocompleteSession(AutocompleteCore core)
        {
            Geocoder = core;
            trieStream = Geocoder.OpenTrieStream();
        }

        /// <summary>
        /// Receives one cache record and the searcher's passage callback, and returns a StepResult
        /// whose counts and status SearchCore turns into the searcher's keepSearching flag.
        /// </summary>
        internal delegate StepResult CandidateVerifier(CacheRecord candidate, RouteSearcher.PassageCallback verificationFunc)
            ;

        /// <summary>
        /// Matches leading digits plus an optional lowercase letter: in "12b main" it matches
        /// "12b". Only the StreetNumFirst branch of MatchesHouseNumberFormat uses it.
        /// </summary>
        internal static readonly System.Text.RegularExpressions.Regex LeadingNumberRegex =
            new System.Text.RegularExpressions.Regex("^[0-9]+[a-z]?", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Matches trailing digits plus an optional lowercase letter: in "main 12b" it matches
        /// "12b". Only the StreetNumLast branch of MatchesHouseNumberFormat uses it.
        /// </summary>
        internal static readonly System.Text.RegularExpressions.Regex TrailingNumberRegex =
            new System.Text.RegularExpressions.Regex("[0-9]+[a-z]?$", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// The setter is private, and within this class it is assigned only by the constructor.
        /// </summary>
        internal AutocompleteCore Geocoder
        {
            get
            {
                return geocoderCore;
            }
            private set
            {
                geocoderCore = value;
            }
        }

        /// <summary>
        /// One side of a cross-street pair: its cost above the cheaper side, plus its own profile.
        /// VerifyCrossStreet turns each of these into a child expansion context.
        /// </summary>
        private class SideCandidate
        {
            public int CostDelta;
            public Step Side;
        }

        /// <summary>
        /// Returns SearchCore's status unchanged. Streets accepted along the way collect in a local
        /// list that only shouldContinue ever sees.
        /// </summary>
        public Zennetia.SyraLor.SearchResult Search(
           AutocompleteQuery query, Zennetia.SyraLor.LatLon location,
           Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.SearchDepth depth,
           Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.AllowedMatches allowedMatches, IRetryPolicy options,
           GeocodingCancellation.CancelToken cancel,
           Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.ExcludedResults exclusions, CachedStreetData streetData,
           int maxStreets, int maxLinks, int maxResults,
           Func<LocationAutocompleteSession> sessionFactory, Func<List<CachedStreetData>, bool> shouldContinue)
        {
            // This list will contain the results found to this point
            List<CachedStreetData> results = new List<CachedStreetData>();
            // Built once per search and called by the searcher once per candidate record. The
            // validator lambda decides acceptance, and the callback lambda gathers incompleteness
            // from every validated street into the shared incomplete local.
            CandidateVerifier createCandidateStep =
                (candidate, passage) =>
                {
                    // Reset for each candidate record, so incompleteness never carries over from
                    // one record to the next.
                    Boolean incomplete = false;
                    StepResult candidates =
                        ProcessCandidate(candidate,
                        query, cancel,
                        exclusions, streetData, results,
                        (CachedStreetData candidateStreet, String name, Boolean skipStreetSearch, Boolean allowApproximate, out Boolean streetFound, out Boolean isIncomplete, out CachedStreetData.MatchInfo matchInfo) =>
                            {
                                Boolean stopSearch;
                                // Passing out incomplete writes directly into the shared local. A
                                // later validator call for the same record overwrites it, and only
                                // the callback ORs values together.
                                var accepted =
                                TryAcceptCandidate(
                                    query, candidateStreet, ref candidate.Source,
                                    name, skipStreetSearch,
                                    allowApproximate, allowedMatches, out streetFound, out incomplete,
                                    out stopSearch);
                                isIncomplete = incomplete;
                                // Taken after TryAcceptCandidate, which may have replaced Group
                                // and Region, so the match info reflects the final state of the
                                // candidate.
                                matchInfo = new CachedStreetData.MatchInfo()
                                {
                                    Group = candidateStreet.Group,
                                    Region = candidateStreet.Region
                                };

                                // A rejected candidate whose street lookup set stopSearch sends a
                                // context with only IsOneWay and IsLocked set, with no weight or
                                // bounds. The passage result is ignored.
                                if (!accepted && stopSearch)
                                {
                                    //Stop searching
                                    passage(
                                        new RouteSearcher.ExpansionContext()
                                        {
                                            IsOneWay = true,
                                            IsLocked = true
                                        });
                                }

                                // Only an accepted candidate reaches the cross-street step.
                                // Streets flagged UsesCrossStreet are accepted without it, and all
                                // others must pass VerifyCrossStreet, which receives stopSearch as
                                // its one-way flag.
                                return accepted
                                    && (candidateStreet.UsesCrossStreet
                                      || VerifyCrossStreet(
                                          candidateStreet, candidate.Revision, stopSearch, passage));
                            },
                        (CachedStreetData candidateStreet, Boolean isIncomplete) =>
                        {
                            // The OR means a single incomplete validated street marks the whole
                            // candidate record incomplete.
                            incomplete |= isIncomplete;
                        }, shouldContinue);
                    // Set after ProcessCandidate returns so that SearchCore's callback can report
                    // it to the searcher as the incomplete out value.
                    candidates.IsIncomplete = incomplete;
                    return candidates;
                };


            // The street cap is measured on top of what streetData already holds: with 5 existing
            // streets and maxStreets 20, candidates keep the search going only while StreetCount
            // stays below 25.
            int streetLimit = streetData.NumberOfIndividualStreets + maxStreets;
            var searchResult = SearchCore(query, location, depth, allowedMatches, options,
                cancel, streetLimit, maxLinks, maxResults, sessionFactory, createCandidateStep);

            // Sends the full result list one last time, even when it holds fewer than
            // ResultBatchSize streets. The return value is ignored.
            shouldContinue(results);

            return searchResult;
        }

        /// <summary>
        /// Returns true when the street search is skipped, or when FindStreet returns true,
        /// provided the house-number format check also passes. Only then does it store a route and
        /// postcode on the candidate, or re-resolve the existing ones.
        /// </summary>
        internal bool TryAcceptCandidate(AutocompleteQuery query,
            CachedStreetData candidateStreet, ref AddressMatcher.NodeSpan span,
            string name, bool skipStreetSearch, bool allowApproximate, Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.AllowedMatches allowedMatches,
            out bool streetFound, out bool incomplete, out bool stopSearch)
        {
            // These stay null when skipStreetSearch short-circuits the FindStreet call below.
            RouteState street = null;
            var intersection = (AutocompleteQuery.PostcodeQuery)null;
            bool incompleteMatch = false;
            stopSearch = false;

            // The name is recorded on the candidate before any matching, whether or not the
            // candidate ends up accepted.
            candidateStreet.AddNames(new[] { name }, false);
            // Because of the negation, streetFound is true only when the street search ran and
            // FindStreet returned false. Acceptance below needs it to be false.
            streetFound =
                   !skipStreetSearch
                && !FindStreet(
                       query, span, candidateStreet,
                       allowApproximate, allowedMatches,
                       out street, out intersection, out incompleteMatch, out stopSearch);

            incomplete = incompleteMatch;


            // We didn't find a match nearby
            if (!streetFound
                && MatchesHouseNumberFormat(query, candidateStreet, name))
            {
                // After a street search, the route and postcode query that FindStreet produced
                // become the candidate's Group and Region.
                if (!skipStreetSearch)
                {
                    candidateStreet.Group = street;
                    candidateStreet.Region = intersection;
                }
                else
                {
                    // Without a street search, the name is resolved against the Region already on
                    // the candidate. Typo matching applies when the current profile is Step2 or
                    // Step7, Prefix applies under MustMatchSubstitutesOnly, and Proximity applies
                    // when any cross street is involved.
                    Step postcodeMatchHandling;
                    int matchCost;
                    Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions nameOptions = Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.None;
                    if ((candidateStreet.Group.Profile == Step.Step2) || (candidateStreet.Group.Profile == Step.Step7))
                    {
                        nameOptions |= Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.Typo;
                    }
                    if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.MustMatchSubstitutesOnly) > 0)
                    {
                        nameOptions |= Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.Prefix;
                    }
                    if ((candidateStreet.CrossStreet != null) || candidateStreet.UsesCrossStreet)
                    {
                        nameOptions |= Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.Proximity;
                    }
                    AutocompleteGeocoder.TryResolveName(candidateStreet.Region, candidateStreet, nameOptions, query.CurrentPostcoder, out postcodeMatchHandling, out matchCost);
                    // Only a changed step replaces Group, with a new RouteState built from the old
                    // one, so the previous RouteState object itself is not modified here.
                    // CurrentIndex takes the match cost.
                    if (postcodeMatchHandling != candidateStreet.Group.Profile)
                    {
                        candidateStreet.Group =
                            new RouteState(candidateStreet.Group);
                        candidateStreet.Group.Profile = postcodeMatchHandling;
                        candidateStreet.Group.CurrentIndex = matchCost;
                    }
                }
                // The skip path returns true whatever TryResolveName produced. Any change shows
                // only in the Group profile.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true unless the candidate has a Suffix, no valid location, a name that does not
        /// contain the lowercased suffix, and a format flag whose check fails. StreetNumFirst is
        /// checked before StreetNumLast, and with neither flag set the result stays true.
        /// </summary>
        private static bool MatchesHouseNumberFormat(AutocompleteQuery query,
            CachedStreetData candidateStreet, string name)
        {
            bool matches = true;
            if (candidateStreet.Suffix != null)
            {
                if (!candidateStreet.GetLocation().IsValid)
                {
                    var streetNumber = candidateStreet.Suffix.ToLower();
                    if (name != null && name.IndexOf(streetNumber, StringComparison.Ordinal) >= 0)
                    {
                        return true;
                    }
                    if ((query.AddressFormatFlags & Zennetia.SyraLor.Normalization.AddressFormatFlags.StreetNumFirst) > 0)
                    {
                        // The lowercased number is compared against the original Suffix. For
                        // Suffix "12", "12" starts with "12", so it matches. For Suffix "12B",
                        // "12b" does not start with "12B", so matches becomes false. For Suffix
                        // "Main", the regex fails, so matches stays true.
                        matches = !LeadingNumberRegex.Match(streetNumber).Success ||
                            streetNumber.StartsWith(candidateStreet.Suffix, StringComparison.Ordinal);
                    }
                    else
                    {
                        if ((query.AddressFormatFlags & Zennetia.SyraLor.Normalization.AddressFormatFlags.StreetNumLast) > 0)
                        {
                            // This is the mirror of the StreetNumFirst case, checking the end of
                            // the string with the trailing regex.
                            matches = !TrailingNumberRegex.Match(streetNumber).Success ||
                                streetNumber.EndsWith(candidateStreet.Suffix, StringComparison.Ordinal);
                        }
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Returns LoadZipData's result. A final span loads with no builder and returns freshly
        /// built, empty route and postcode objects. Otherwise FindBestMatch, run inside
        /// LoadZipData, fills the route, postcode, incomplete and stop flags.
        /// </summary>
        private bool FindStreet(AutocompleteQuery query,
            AddressMatcher.NodeSpan span, CachedStreetData candidateStreet,
            bool allowApproximate, Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.AllowedMatches allowedMatches,
            out RouteState route, out AutocompleteQuery.PostcodeQuery postcode,
            out bool incomplete, out bool stopSearch)
        {
            incomplete = false;
            stopSearch = false;
            // Callers always get non-null objects, including when the builder lambda is never
            // invoked.
            RouteState foundRoute = new RouteState();
            AutocompleteQuery.PostcodeQuery foundPostcode = new AutocompleteQuery.PostcodeQuery();

            if (span.IsFinal)
            {
                candidateStreet.LoadZipData(null);

                route = foundRoute;
                postcode = foundPostcode;
                return true;
            }
            else
            {
                bool hasCrossStreet = candidateStreet.UsesCrossStreet || candidateStreet.CrossStreet != null;
                var nameOptions = Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.None;
                // Unlike the skip path in TryAcceptCandidate, a cross street here forces Prefix as
                // well as Proximity.
                if (((allowedMatches & AutocompleteGeocoder.AllowedMatches.MustMatchSubstitutesOnly) > 0) || hasCrossStreet)
                {
                    nameOptions = nameOptions | Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.Prefix;
                }
                if (hasCrossStreet)
                {
                    nameOptions = nameOptions | Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.Proximity;
                }
                // This lambda changes the captured nameOptions on every call. The typo bit set or
                // cleared by one lookup stays in place for the next lookup, which sees it even
                // before its own allowTypo is applied.
                AutocompleteCore.PostcodeLookup postcodeLookup =
                    (AutocompleteQuery.PostcodeQuery postcodeQuery, bool allowTypo, out int nameCount) =>
                        {
                            if (allowTypo)
                            {
                                nameOptions |= Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.Typo;
                            }
                            else
                            {
                                nameOptions &= ~Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.Typo;
                            }
                            Step
                            postcodeMatchHandling;
                            Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.TryResolveName(postcodeQuery, candidateStreet, nameOptions, query.CurrentPostcoder, out postcodeMatchHandling, out nameCount);
                            return postcodeMatchHandling;
                        };

                // Binds the candidate street so that FindBestMatch can grow its frontier through
                // the candidate's postcodes.
                AutocompleteCore.FrontierExpander expander =
                      (expandQuery, node, queue) =>
                      {
                          return ExpandByPostcode(expandQuery, node,
                              candidateStreet, queue);
                      };
                // Passed to FindBestMatch as an integer: 1 when PO box street matches are allowed,
                // otherwise 0.
                int poBoxFlag = ((allowedMatches & AutocompleteGeocoder.AllowedMatches.AllowPoBoxStreetMatch) > 0 ? 1 : 0);
                bool incompleteMatch = false;
                bool stopMatch = false;
                // The out values are captured locals copied after loading, so they reflect the
                // last time the builder ran. If it never runs, they keep the values set above.
                bool loaded = candidateStreet.LoadZipData(
                    builder =>
                    {
                        AutocompleteCore.MatchResult result = Geocoder.FindBestMatch(builder, query,
                                ref span, candidateStreet.SearchedNames[0],
                                postcodeLookup, expander, poBoxFlag, allowApproximate, allowedMatches, out foundRoute, out foundPostcode, out incompleteMatch, out stopMatch);
                        return result;
                    });

                incomplete = incompleteMatch;
                stopSearch = stopMatch;
                route = foundRoute;
                postcode = foundPostcode;
                return loaded;
            }
        }

        /// <summary>
        /// Merges a cross-street pair into one candidate, then asks the searcher, through the
        /// passage callback, to score a context placed at the street's location. It returns false
        /// when the two profiles combine to Step9 or the searcher's result is invalid, and
        /// otherwise lowers MatchScore to the penalty.
        /// </summary>
        private bool VerifyCrossStreet(CachedStreetData candidateStreet, uint revision, bool isOneWay, RouteSearcher.PassageCallback passage)
        {
            ushort rank;
            Zennetia.SyraLor.LatLon location = GetStreetLocation(candidateStreet, revision, out rank);
            List<SideCandidate> sides = new List<SideCandidate>();

            if (candidateStreet.CrossStreet != null)
            {
                // Both sides are costed from their Group alone, using an empty score list, so the
                // comparison below ignores the candidate's Tags.
                int mainCost = AutocompleteCore.CombineErrors(new List<MatchScore>(), candidateStreet.Group).TotalCost;
                int crossCost = AutocompleteCore.CombineErrors(new List<MatchScore>(), candidateStreet.CrossStreet.Route.Group).TotalCost;
                int lowestCost = Math.Min(mainCost, crossCost);

                // Deltas are measured from the cheaper side. With mainCost 3 and crossCost 5, the
                // deltas are 0 and 2, and only the main street's zip counts are added below.
                sides.Add(new SideCandidate()
                {
                    CostDelta = mainCost - lowestCost,
                    Side = candidateStreet.Group.Profile
                });
                sides.Add(new SideCandidate()
                {
                    CostDelta = crossCost - lowestCost,
                    Side = candidateStreet.CrossStreet.Route.Group.Profile
                });

                Step combinedStep = CombineSteps(candidateStreet.Group.Profile, candidateStreet.CrossStreet.Route.Group.Profile);
                if (combinedStep == Step.Step9)
                {
                    return false;
                }

                // A cheaper cross street replaces the candidate's data. On a tie, such as 4 and 4,
                // the cross street's first street is added and both sides' zip counts are merged.
                if (crossCost < mainCost)
                {
                    candidateStreet.CopyFrom(candidateStreet.CrossStreet.Route);
                }
                else if (crossCost == mainCost)
                {
                    candidateStreet.AddStreet(candidateStreet.CrossStreet.Route.Streets[0]);
                }

                if (crossCost >= mainCost)
                {
                    candidateStreet.AddZipCounts(candidateStreet.Streets[0]);
                }
                if (crossCost <= mainCost)
                {
                    candidateStreet.AddZipCounts(candidateStreet.CrossStreet.Route.Streets[0]);
                }
                // This is set after any CopyFrom, so it applies to whichever Group the candidate
                // now holds.
                candidateStreet.Group.Profile = combinedStep;
            }

            // Unlike the side costs, the base weight includes the candidate's Tags.
            AddressMatcher.ErrorBudget budget = AutocompleteCore.CombineErrors(candidateStreet.Tags, candidateStreet.Group);
            RouteSearcher.ExpansionContext context = new RouteSearcher.ExpansionContext();
            context.Rank = rank;
            context.Weight = budget.TotalCost;
            context.Limits = candidateStreet.Group.Profile;
            // The bounds contain just the single street location.
            context.Bounds = new Zennetia.SyraLor.BoundingBox(new Zennetia.SyraLor.LatLon[] { location });
            context.IsOneWay = isOneWay;

            // With no cross street, sides is empty and the context carries no children.
            foreach (SideCandidate side in sides)
            {
                RouteSearcher.ExpansionContext sideContext = context.Clone();
                sideContext.Weight += side.CostDelta;
                sideContext.Limits = side.Side;
                context.Children.Add(sideContext);
            }

            RouteSearcher.CandidateResult candidateResult = passage(context);
            if (!candidateResult.IsValid)
            {
                return false;
            }
            // Keeps the lower of the existing score and the searcher's penalty.
            candidateStreet.MatchScore = Math.Min(candidateStreet.MatchScore, candidateResult.Penalty);
            return true;
        }

        /// <summary>
        /// Tries each postcode in sorted order against the words at the node's token. The first
        /// match whose name check returns anything other than Step9 enqueues one child node and
        /// ends the method with true. It returns false when no postcode yields such a match.
        /// </summary>
        private bool ExpandByPostcode(AutocompleteQuery query, AutocompleteCore.SearchNode node,
            CachedStreetData candidateStreet, PriorityQueue<AutocompleteCore.SearchNode> queue)
        {
            AddressMatcher.MatchOptions matchOptions = new AddressMatcher.MatchOptions() { AllowPartialMatch = true };
            foreach (string postcode in candidateStreet.SortedPostcodes)
            {
                List<AddressMatcher.TextMatch> matches = query.QueryGraph.MatchWords(postcode, (EditDistance.IncrementalState)null, node.Token,
                    AddressMatcher.SubstituteKind.Flag2, AddressMatcher.SubstituteKind.Flag2, matchOptions,
                    AddressMatcher.BindOptions.None, true, (StreetAddress)null, (AddressMatcher.AddressGroup)null);

                foreach (AddressMatcher.TextMatch match in matches)
                {
                    string queryText = match.BuildQueryText(query.QueryGraph, node.Token);
                    // Matches that build no query text are skipped, because a postcode query needs
                    // text.
                    if (string.IsNullOrEmpty(queryText))
                    {
                        continue;
                    }

                    AutocompleteQuery.PostcodeQuery postcodeQuery = query.CreatePostcodeQuery(queryText, postcode);
                    // This stays -1 unless MatchName actually invokes resolveName, because the out
                    // assignment happens only inside that lambda.
                    int nameCount = -1;
                    Func<string> resolveName = () => Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.ResolveSingleName(postcode, postcodeQuery, candidateStreet, out nameCount);
                    // Typo tolerance is added only when the match reaches a final node, while
                    // Prefix always applies.
                    Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions nameOptions =
                        Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.Prefix
                        | (match.Target.IsFinal
                            ? Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.Typo
                            : Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NameMatchOptions.None);

                    Step step = Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.MatchName(resolveName, postcode, postcodeQuery, nameOptions, null);
                    if (step != Step.Step9)
                    {
                        queue.Enqueue(new AutocompleteCore.SearchNode(node, match.Target, AutocompleteCore.SearchNode.RootDepth, (IEnumerable<MatchScore>)null, node.Children,
                            (NameTrieBuilder.NameTrieNode)null, step, nameCount, Geocoder.NormalizationProfile.CountryRegionLevel)
                        {
                            SourceCandidate = postcodeQuery
                        });
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the candidate to the street data through the validator, then reports status using
        /// streetData's current counts. It returns TooManyResults if shouldContinue declines a
        /// batch, then SearchCancelled if the token is cancelled, and otherwise Searching. A street
        /// added just before cancellation stays in the results.
        /// </summary>
        protected virtual StepResult ProcessCandidate(CacheRecord candidate,
              AutocompleteQuery query, GeocodingCancellation.CancelToken cancel,
              Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.ExcludedResults exclusions, CachedStreetData streetData, List<CachedStreetData> results,
              CachedStreetData.MatchValidator validator, CachedStreetData.ValidatedCallback validatedCallback, Func<List<CachedStreetData>, bool> shouldContinue)
        {
            // Points are included only when the candidate has a street number and the
            // IncludePoints bit is set in the exclusions flags.
            Boolean includePoints = candidate.Metadata != null
                && candidate.Metadata.StreetNumber != null
                && ((exclusions & Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.ExcludedResults.IncludePoints) > 0);

            CachedStreetData added = streetData.AddCrossStreet(candidate,
                includePoints, validator, validatedCallback);


            if (added != null)
            {
                results.Add(added);
                if (results.Count >= ResultBatchSize)
                {
                    if (!shouldContinue(results))
                    {
                        return new StepResult()
                        {
                            StreetCount = streetData.NumberOfIndividualStreets,
                            LinkCount = streetData.CrossStreetCountValue,
                            Result = Zennetia.SyraLor.SearchResult.TooManyResults
                        };
                    }
                }
            }
            if (cancel.IsCancelled)
            {
                return new StepResult()
                {
                    StreetCount = streetData.NumberOfIndividualStreets,
                    LinkCount = streetData.CrossStreetCountValue,
                    Result = Zennetia.SyraLor.SearchResult.SearchCancelled
                };

            }
            return new StepResult()
            {
                StreetCount = streetData.NumberOfIndividualStreets,
                LinkCount = streetData.CrossStreetCountValue,
                Result = Zennetia.SyraLor.SearchResult.Searching
            };
        }

        /// <summary>
        /// Carries the counts and status that SearchCore compares against its limits. IsIncomplete
        /// is filled in by Search's closure after ProcessCandidate returns.
        /// </summary>
        internal class StepResult
        {
            public int StreetCount, LinkCount;
            public Zennetia.SyraLor.SearchResult Result;
            public bool IsIncomplete;
        }

        /// <summary>
        /// Step6 acts as neutral: (Step6, Step2) gives Step2. Two Step6 values give Step9, which
        /// VerifyCrossStreet treats as rejection. Any other pair yields the step with the lower
        /// underlying value.
        /// </summary>
        private Step CombineSteps(Step first, Step second)
        {
            if ((first == Step.Step6) && (second == Step.Step6))
            {
                return Step.Step9;
            }
            if (first == Step.Step6)
            {
                return second;
            }
            if (second == Step.Step6)
            {
                return first;
            }
            return (Step)Math.Min((int)first, (int)second);
        }

        /// <summary>
        /// A cross street gives its first intersection with rank 0. Otherwise a valid house-number
        /// location gives a rank equal to the house number, capped at 65535, so 70000 becomes
        /// 65535. A house number of 0 leaves rank 0, so the midpoint is used instead.
        /// </summary>
        Zennetia.SyraLor.LatLon GetStreetLocation(CachedStreetData candidateStreet, uint revision, out ushort rank)
        {
            rank = 0;
            if (candidateStreet.CrossStreet != null)
            {
                return candidateStreet.CrossStreet.Intersections[0].Location;
            }
            else
            {
                Zennetia.SyraLor.LatLon loc = Zennetia.SyraLor.LatLon.Empty;
                if (candidateStreet.HouseNumber >= 0)
                {
                    loc = candidateStreet.GetLocation();
                    if (loc.IsValid)
                    {
                        rank = (ushort)Math.Min(candidateStreet.HouseNumber, (int)ushort.MaxValue);
                    }
                }
                if (rank == 0)
                {
                    loc = GetMidpoint(revision);
                }
                return loc;
            }
        }

        /// <summary>
        /// Takes the middle point of the full geometry: with 5 points that is index 2, and with 4
        /// points it is also index 2.
        /// </summary>
        Zennetia.SyraLor.LatLon GetMidpoint(uint revision)
        {
            int pointCount;
            bool isReversed;
            Zennetia.SyraLor.LatLon[] geometry = GetCandidateGeometry(
                 revision, false, out pointCount, out isReversed);
            return geometry[geometry.Length / 2];
        }

        /// <summary>
        /// Addresses the feature by the geocoder's file number and the given offset. The link-ends
        /// query leaves pointCount at 0 and isReversed false. SearchCore installs this method as
        /// the searcher's geometry callback.
        /// </summary>
        public Zennetia.SyraLor.LatLon[] GetCandidateGeometry(uint offset, Boolean linkEndsOnly,
            out int pointCount, out bool isReversed)
        {
            Zennetia.SyraLor.FeatureInfo feature = new Zennetia.SyraLor.FeatureInfo()
            {
                file = Geocoder.FileNo,
                offset = offset,
            };

            pointCount = 0;
            isReversed = false;
            if (!linkEndsOnly)
            {
                return Zennetia.SyraLor.GBMarshalHelper.QueryStreetPoints(feature, out pointCount,
                           out isReversed);
            }
            else
            {
                return Zennetia.SyraLor.GBMarshalHelper.QueryLinkEnds(feature);
            }
        }

        /// <summary>
        /// The searcher keeps going only while both counts stay under their limits and the step
        /// status is still Searching. The first call builds and configures the searcher, and later
        /// calls only swap its candidate callback. A true result from Run maps to TooManyResults
        /// and false to SearchCompleted, with cancellation taking precedence either way.
        /// </summary>
        internal virtual Zennetia.SyraLor.SearchResult SearchCore(
            AutocompleteQuery query, Zennetia.SyraLor.LatLon location,
           Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.SearchDepth depth,
            Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.AllowedMatches allowedMatches, IRetryPolicy options,
            GeocodingCancellation.CancelToken cancel, int streetLimit, int linkLimit, int resultLimit,
           Func<LocationAutocompleteSession> sessionFactory, CandidateVerifier candidateVerifier)
        {

            RouteSearcher.CandidateCallback verificationFunc =
                (CacheRecord record, out Boolean keepSearching, out Boolean incomplete, RouteSearcher.PassageCallback passage) =>
                {
                    var stepResult = candidateVerifier(record, passage);
                    keepSearching = stepResult.StreetCount < streetLimit &&
                        stepResult.LinkCount < linkLimit &&
                        stepResult.Result == Zennetia.SyraLor.SearchResult.Searching;
                    incomplete = stepResult.IsIncomplete;
                };

            // This is null when the options object is not a RouteSearcher.SearchOptions, and it is
            // passed on as is.
            RouteSearcher.SearchOptions searchOptions = options as RouteSearcher.SearchOptions;

            if (searcher == null)
            {
                // Substitute nodes are grafted before the searcher exists, and only when cascading
                // is allowed or the query has cross streets.
                if (((allowedMatches & AutocompleteGeocoder.AllowedMatches.CascadeSegmentsIfNoResults) > 0) || (query.CrossStreets != null))
                {
                    ExpandSubstitutes(query, location, allowedMatches, cancel, sessionFactory);
                }
                searcher = new RouteSearcher(
                    trieStream, query.QueryGraph, searchOptions, location, cancel,
                    AddressMatcher.SubstituteKind.Flag1, AddressMatcher.SubstituteKind.Flag2,
                    Geocoder.GetCountryNames(), query.QueryGraph.Root, verificationFunc);
                searcher.UseHeuristics = ((allowedMatches & AutocompleteGeocoder.AllowedMatches.CascadeSegmentsIfNoResults) > 0);
                searcher.Priority = AutocompleteCore.ToPrefixFlag(allowedMatches);
                // Both Enabled and AllowPartial are false only for High depth.
                searcher.Enabled = (depth != Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.SearchDepth.High);
                searcher.AllowPartial = (depth != Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.SearchDepth.High);
                searcher.IsStrict = true;
                searcher.FormatFlags = query.AddressFormatFlags;
                searcher.CandidateGeometryFunc = GetCandidateGeometry;
                searcher.SearchFlags = query.Strategy;
            }
            else
            {
                searcher.CandidateFunc = verificationFunc;
            }

            if (searcher.Run(resultLimit))
            {
                return ((cancel.IsCancelled) ? Zennetia.SyraLor.SearchResult.SearchCancelled : Zennetia.SyraLor.SearchResult.TooManyResults);
            }
            return ((cancel.IsCancelled) ? Zennetia.SyraLor.SearchResult.SearchCancelled : Zennetia.SyraLor.SearchResult.SearchCompleted);
        }

        /// <summary>
        /// Walks the query graph breadth-first from the root, deduplicating spans by their packed
        /// segment key, and grafts candidates for spans whose parent group has pending Flag11
        /// substitutes. Nothing happens when the session factory returns null.
        /// </summary>
        private void ExpandSubstitutes(AutocompleteQuery query, Zennetia.SyraLor.LatLon location, Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.AllowedMatches allowedMatches,
            GeocodingCancellation.CancelToken cancel, Func<LocationAutocompleteSession> sessionFactory)
        {
            AddressMatcher graph = query.QueryGraph;
            LocationAutocompleteSession cAddressStore = sessionFactory();
            if (cAddressStore != null)
            {
                Queue<AddressMatcher.NodeSpan> nodesToExplore = new Queue<AddressMatcher.NodeSpan>();
                nodesToExplore.Enqueue(graph.Root);
                Zennetia.SyraLor.Set<uint> exploredNodes = new Zennetia.SyraLor.Set<uint>();
                while (nodesToExplore.Count > 0)
                {
                    AddressMatcher.NodeSpan node = nodesToExplore.Dequeue();
                    uint nodeKey = RouteSearcher.PackSegmentRef(ref node);
                    if (!exploredNodes.Contains(nodeKey))
                    {
                        AddressMatcher.NodeGroup parentNode = graph.Nodes[node.NodeIndex].ParentNodeInfo;
                        // For a zero-length span, the same span under every child of the parent
                        // group is marked explored, so sibling nodes at that position are not
                        // walked again.
                        if (node.Length == 0 && parentNode != null)
                        {
                            foreach (AddressMatcher.QueryNode child in parentNode.Children)
                            {
                                AddressMatcher.NodeSpan convertedNode = node;
                                convertedNode.NodeIndex = child.NodeIndex;
                                exploredNodes.Add(RouteSearcher.PackSegmentRef(ref convertedNode));
                            }
                        }
                        else
                        {
                            exploredNodes.Add(nodeKey);
                        }
                        bool hasSubstitutes = parentNode != null && parentNode.Pending.Exists(
                            pending => (pending.SubstituteType & AddressMatcher.SubstituteKind.Flag11) != 0);
                        if (hasSubstitutes)
                        {
                            SearchSubstituteNode(query, node, location, allowedMatches, cancel, cAddressStore);
                        }

                        List<AddressMatcher.QueryMatch> matches = graph.FindMatches(node, AddressMatcher.SubstituteKind.MaskMid);

                        // Only non-final targets are queued, so final nodes end the walk along
                        // that path. Targets queued more than once are skipped by the explored
                        // check.
                        foreach (AddressMatcher.QueryMatch match in matches)
                        {
                            if (!match.Target.IsFinal)
                            {
                                nodesToExplore.Enqueue(match.Target);
                            }
                        }
                    }
                }
            }
        }

        private void SearchSubstituteNode(AutocompleteQuery query, AddressMatcher.NodeSpan node,
            Zennetia.SyraLor.LatLon location, Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.AllowedMatches allowedMatches,
            GeocodingCancellation.CancelToken cancel, LocationAutocompleteSession session)
        {
            // Each span the graph search reaches is passed to the session together with the
            // originating node. GraftCandidates' boolean becomes the filter's answer.
            Func<AddressMatcher, AddressMatcher.NodeSpan, bool> filter =
                (matcher, span) =>
                   session.GraftCandidates(query, node, matcher, span, location, allowedMatches, cancel);

            query.QueryGraph.SearchWithFilter(node, filter);
        }

        /// <summary>
        /// This is null until the first SearchCore call has run.
        /// </summary>
        internal RouteSearcher Index
        {
            get { return searcher; }
        }

        /// <summary>
        /// Closes the trie stream through Dispose3(true) and skips finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose3(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path closes the stream, which is the only resource this class holds.
        /// </summary>
        public void Dispose3(bool disposing)
        {
            if (disposing)
            {
                trieStream.Dispose();
            }
        }
    }
}
