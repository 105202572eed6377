/*
 * Builds autocomplete query graphs and searches them against a name trie for one repository and
 * one country. The constructor turns the repository into a file number, loads the normalization
 * profile and the two name detectors, merges the repository's bounding boxes, derives the three
 * index file names and creates the postcode lookup. ExpandQuery adds postcodes, street numbers,
 * units, primary-query matches, exclusions, variants and cross streets to a query's graph, one
 * after another. FindBestMatch then walks the trie and the graph together, using a priority queue
 * of SearchNode states ordered on Cost. It returns the token path of the first leaf node it can
 * finish, and hands postcode and fallback expansion to delegates supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
	internal class AutocompleteCore
	{
		/// <summary>
		/// Trie data version for both trie files opened below; the regions file uses
		/// RegionsDataVersion instead.
		/// </summary>
		private const int TrieDataVersion = 256;
		private const int RegionsDataVersion = 64;
		private const int IndexCacheSize = 50;
		/// <summary>
		/// Result cap passed to every SearchOptions built by CreateSearchLimitProvider.
		/// </summary>
		internal const int DefaultMaxResults = 120;
		internal const int MinimumSearchCount = 1;

		/// <summary>
		/// The three index file names are set once in the constructor from the country restriction.
		/// </summary>
		private string FileNameLocationTrie;
		private string FileNameLocationTrieRegions;
		private string FileNameLocationTrieRegionsOther;

		private SimpleRepository _Repository;
		private BoundingBox _GeocoderBoundingBox;
		private uint _FileNo;
		private Country _Country;

		internal NormalizationProfile NormalizationProfile;

		private NameIndex _TypeBeforeDetector;
		private NameLookup _TypeAfterDetector;
		private global::NativeInterop.PostcodeLookup _Postcoder;

		/// <summary>
		/// AddCrossStreets chooses one of these limits from the search depth: High gives 10000, Low
		/// gives 250, and any other depth gives 1500.
		/// </summary>
		internal const int ShortSearchLimit = 250;
		internal const int MediumSearchLimit = 1500;
		internal const int LongSearchLimit = 10000;

		/// <summary>
		/// Shared per-core cache of integer arrays keyed by string, built with a bound of
		/// IndexCacheSize (50).
		/// </summary>
		internal BoundedCache<string, int[]> IndexCache = new BoundedCache<string, int[]>(IndexCacheSize);

		public AutocompleteCore(SimpleRepository simpleRepository, Country countryRestriction)
		{
			// A null repository becomes -1 cast to uint, which is uint.MaxValue (4294967295).
			// LoadDetectors and ComputeBoundingBox look up the repository by this number.
			FileNo = (uint)(simpleRepository == null ? -1 : (int)simpleRepository.Id);
			Country = countryRestriction;
			// LoadDetectors builds the detectors from the FileNo and Country properties, so both
			// must be assigned before this call.
			LoadDetectors(FileNo, countryRestriction);
			// The bounding box comes from the repository found by FileNo, not from the
			// simpleRepository argument.
			GeocoderBoundingBox = ComputeBoundingBox();
			FileNameLocationTrie = GetTrieFileName(countryRestriction);
			FileNameLocationTrieRegions = GetTrieRegionsFileName(countryRestriction);
			FileNameLocationTrieRegionsOther = GetRegionsFileName(countryRestriction);
			Repository = simpleRepository;
			// Here the missing-repository case is passed as a signed -1, not the uint form stored
			// in FileNo.
			Postcoder = CreatePostcoder(Repository == null ? -1 : (int)Repository.Id, countryRestriction);
		}

		/// <summary>
		/// Factory hook so a subclass can supply its own postcode lookup; the constructor calls it
		/// last, after Repository has been set.
		/// </summary>
		protected virtual global::NativeInterop.PostcodeLookup CreatePostcoder(int sourceId, Country countryRestriction)
		{
			return new global::NativeInterop.PostcodeLookup(sourceId, countryRestriction);
		}

		public virtual AutocompleteSession CreateQueryGraph()
		{
			return new AutocompleteSession(this);
		}

		public virtual LocationAutocompleteSession CreateQueryContext(AutocompleteGeocoder.SearchDepth searchDepth)
		{
			return new LocationAutocompleteSession(this, searchDepth);
		}

		internal SimpleRepository Repository
		{
			get { return _Repository; }
			private set { _Repository = value; }
		}

		/// <summary>
		/// Trie file names differ only by the regions infix and share the .lidx extension; the
		/// regions file uses .lreg.
		/// </summary>
		public static string GetTrieFileName(Country defaultCountry)
		{
			return "ddgc_locationtrie_" + CountryToString.GetRawName(defaultCountry) + ".lidx";
		}

		public static string GetTrieRegionsFileName(Country defaultCountry)
		{
			return "ddgc_locationtrie_regions_" + CountryToString.GetRawName(defaultCountry) + ".lidx";
		}

		public static string GetRegionsFileName(Country defaultCountry)
		{
			return "ddgc_regions_" + CountryToString.GetRawName(defaultCountry) + ".lreg";
		}

		/// <summary>
		/// All three stream openers go through Repository, so they need a core built with a
		/// non-null repository.
		/// </summary>
		internal virtual System.IO.Stream OpenTrieStream()
		{
			return Repository.OpenFileStream(FileNameLocationTrie, TrieDataVersion);
		}

		internal virtual System.IO.Stream OpenTrieRegionsStream()
		{
			return Repository.OpenFileStream(FileNameLocationTrieRegions, TrieDataVersion);
		}

		internal virtual System.IO.Stream OpenRegionsStream()
		{
			return Repository.OpenFileStream(FileNameLocationTrieRegionsOther, RegionsDataVersion);
		}

		public BoundingBox GeocoderBoundingBox
		{
			get { return _GeocoderBoundingBox; }
			private set { _GeocoderBoundingBox = value; }
		}

		public uint FileNo
		{
			get { return _FileNo; }
			private set { _FileNo = value; }
		}

		public Country Country
		{
			get { return _Country; }
			private set { _Country = value; }
		}

		protected NameIndex TypeBeforeDetector
		{
			get { return _TypeBeforeDetector; }
			set { _TypeBeforeDetector = value; }
		}

		protected NameLookup TypeAfterDetector
		{
			get { return _TypeAfterDetector; }
			set { _TypeAfterDetector = value; }
		}

		/// <summary>
		/// Intializes type detectors, sets normalization profile, and file no/country id to instance members
		/// </summary>
		/// <param name="fileNo"></param>
		/// <param name="countryRestriction"></param>
		protected virtual void LoadDetectors(uint fileNo, Country countryRestriction)
		{
			// The profile is taken from the fileNo argument, but the detectors below read the
			// FileNo and Country properties. The constructor passes the same values for both.
			NormalizationProfile = SimpleRepository.GetById(fileNo).GetNormalizationProfile(countryRestriction);
			TypeBeforeDetector = new NameIndex(FileNo, Country);
			TypeAfterDetector = new NameLookup(FileNo, Country);
		}

		protected virtual BoundingBox ComputeBoundingBox()
		{
			// Locks on the instance while the repository's box list is merged.
			lock (this)
			{
				SimpleRepository repo = SimpleRepository.GetById(FileNo);
				BoundingBox boundingBox = null;
				// The first non-null box seeds a new BoundingBox and each later non-null box is
				// added to it. Null entries are skipped, and an empty or all-null list returns
				// null.
				foreach (BoundingBox newBounding in repo.BoundingBoxes)
				{
					if (boundingBox == null && newBounding != null)
						boundingBox = new BoundingBox(newBounding);
					else if(newBounding != null)
						boundingBox.Add(newBounding);
				}
				return boundingBox;
			}
		}

		internal global::NativeInterop.PostcodeLookup Postcoder
		{
			get { return _Postcoder; }
			private set { _Postcoder = value; }
		}

		internal List<string> GetCountryNames()
		{
			// Always a one-element list holding the lower-case name of the restricted country.
			return new List<string>() { CountryToString.GetLowerCaseName(Country) };
		}

		internal void ExpandQuery(AutocompleteQuery query, AutocompleteGeocoder.SearchDepth searchDepth, AutocompleteGeocoder.AllowedMatches allowedMatches)
		{
			// The prefix flag is computed once and shared by the primary-query and variant steps.
			int prefixFlag = ToPrefixFlag(allowedMatches);
			// Each step adds to the same query.QueryGraph. Links are built first, only when
			// partial matches are allowed. Cross streets come last and take a size limit from
			// searchDepth.
			BuildLinks(query, allowedMatches);
			AddPostcodes(query);
			AddStreetNumbersAndUnits(query);
			AddPrimaryQueries(query, prefixFlag);
			AddExclusions(query);
			AddVariants(query, prefixFlag);
			AddCrossStreets(query, searchDepth);
		}

		internal static int ToPrefixFlag(AutocompleteGeocoder.AllowedMatches allowedMatches)
		{
			// Returns 1 only when the PrefixSearch bit is set. For example, PrefixSearch |
			// PartialMatches gives 1, and PartialMatches alone gives 0.
			if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.PrefixSearch) == 0)
				return 0;
			return 1;
		}

		private static void BuildLinks(AutocompleteQuery query, AutocompleteGeocoder.AllowedMatches allowedMatches)
		{
			if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.PartialMatches) != 0)
				query.QueryGraph.BuildLinks();
		}

		private static void AddPostcodes(AutocompleteQuery query)
		{
			// Only the last candidate, found by reference, may be matched as a prefix; earlier
			// candidates must be valid postcodes. A candidate that fails as a whole is retried
			// word by word.
			AutocompleteQuery.QueryCandidate lastPostcode = ArrayUtils.LastOrNull(query.PossiblePostcodes.ToArray());
			foreach (AutocompleteQuery.QueryCandidate postcode in query.PossiblePostcodes)
			{
				bool isLast = ReferenceEquals(postcode, lastPostcode);
				if (!TryAddWholePostcode(query, postcode, isLast))
					AddPostcodeParts(query, postcode, isLast);
			}
		}

		private static bool TryAddWholePostcode(AutocompleteQuery query, AutocompleteQuery.QueryCandidate postcode, bool allowPrefix)
		{
			return TryAddPostcode(query, postcode.Value, postcode.Index, allowPrefix);
		}

		/// <summary>
		/// Tries each suffix that starts at a word boundary, with leading spaces skipped. When a
		/// suffix fails, its word-bounded prefixes are tried without prefix matching. Trace for
		/// "AB1 2CD X": try "AB1 2CD X", then "AB1 2CD" and "AB1"; then "2CD X" and "2CD"; then
		/// "X".
		/// </summary>
		private static void AddPostcodeParts(AutocompleteQuery query, AutocompleteQuery.QueryCandidate postcode, bool allowPrefix)
		{
			string text = postcode.Value;
			int offset = 0;
			while (offset >= 0)
			{
				string remaining = text.Substring(offset).TrimStart();
				// Counts the spaces TrimStart removed, so offset lands on the first character of
				// remaining and the index passed on stays aligned with the candidate text.
				int skipped = text.Length - remaining.Length - offset;
				offset += skipped;
				if (!TryAddPostcode(query, remaining, postcode.Index + offset, allowPrefix))
				{
					// Shortens from the right one word at a time. The next search starts inside
					// the trimmed part, so runs of spaces do not produce the same part twice.
					int space = remaining.LastIndexOf(' ', remaining.Length - 1);
					while (space >= 0)
					{
						string part = remaining.Substring(0, space).Trim();
						TryAddPostcode(query, part, postcode.Index + offset, false);
						space = remaining.LastIndexOf(' ', part.Length - 1);
					}
				}
				// Moves to the next space, or ends the loop with -1 when no space follows.
				offset = text.IndexOf(' ', offset);
			}
		}

		private static bool TryAddPostcode(AutocompleteQuery query, string text, int index, bool allowPrefix)
		{
			// Prefix matching accepts a partially typed postcode; otherwise the text must be a
			// full valid postcode.
			Func<string, bool> isMatch = allowPrefix
				? new Func<string, bool>(query.CurrentPostcoder.MatchesPrefix)
				: new Func<string, bool>(query.CurrentPostcoder.IsValidPostcode);
			bool added = false;
			if (isMatch(text))
			{
				var postcode = new AutocompleteQuery.PostcodeQuery(text, text, query.CurrentPostcoder, query.Country);
				AddPostcodeEntry(query, postcode, index);
				added = true;
			}
			// When the postcoder accepts a leading zero, "0" + text is tried as well. For example,
			// "1234" is also tried as "01234" and keeps "1234" as its source text. Both forms can
			// be added, and the method returns true if either was added.
			if (query.CurrentPostcoder.AcceptsZeroPrefix)
			{
				string padded = "0" + text;
				if (isMatch(padded))
				{
					var postcode = new AutocompleteQuery.PostcodeQuery(padded, text, query.CurrentPostcoder, query.Country);
					// The padded entry is kept only when its Prefix is empty or has a valid
					// format.
					if (string.IsNullOrEmpty(postcode.Prefix) || query.CurrentPostcoder.IsValidFormat(postcode.Prefix))
					{
						AddPostcodeEntry(query, postcode, index);
						added = true;
					}
				}
			}
			return added;
		}

		private static void AddPostcodeEntry(AutocompleteQuery query, AutocompleteQuery.PostcodeQuery postcode, int index)
		{
			query.QueryGraph.AddNormalizedEntry(index, postcode);
		}

		private void AddStreetNumbersAndUnits(AutocompleteQuery query)
		{
			// Street numbers are added as plain entries and units as address entries, each over
			// its start and length in the query.
			foreach (AutocompleteQuery.StreetNumberCandidate streetNumber in query.PossibleStreetNumbers)
			{
				query.QueryGraph.AddEntry(streetNumber.Start, streetNumber.Length, streetNumber.StreetNumber);
			}
			foreach (AddressUnitDetector.UnitMatch unit in query.PossibleUnits)
			{
				query.QueryGraph.AddAddress(unit.Start, unit.Length, unit.Unit);
			}
		}

		private void AddPrimaryQueries(AutocompleteQuery query, int prefixFlag)
		{
			// Candidates are first gathered with the before-type detector, then refined per word
			// prefix with the after-type detector.
			List<AddressCandidate> candidates = CollectMatches(query, prefixFlag);
			ApplyFlags(query, candidates, prefixFlag);
		}

		private List<AddressCandidate> CollectMatches(AutocompleteQuery query, int prefixFlag)
		{
			return query.QueryGraph.CollectMatches(query.PossiblePrimaryQueries, TypeBeforeDetector, prefixFlag);
		}

		private void ApplyFlags(AutocompleteQuery query, List<AddressCandidate> candidates, int prefixFlag)
		{
			var matches = new List<AddressCandidate>();
			// Matches from every primary query and every word prefix are pooled and applied in one
			// ApplyFlags call.
			foreach (AutocompleteQuery.QueryCandidate primaryQuery in query.PossiblePrimaryQueries)
			{
				List<string> prefixes = GetWordPrefixes(primaryQuery.Value);
				for (int i = 0; i < prefixes.Count; i++)
				{
					bool isLast = i == prefixes.Count - 1;
					bool asPrefix = false;
					// Only the full text, which is the last prefix, is matched as a prefix, and
					// only when the query is marked as a prefix. For "main st north", only "main
					// st north" gets asPrefix; "main" and "main st" do not.
					if (isLast && query.IsPrefix)
						asPrefix = true;
					matches.AddRange(query.QueryGraph.QueryMatches(prefixes[i], primaryQuery.Index, candidates, TypeAfterDetector, asPrefix, prefixFlag));
				}
			}
			query.QueryGraph.ApplyFlags(matches, query.PossiblePrimaryQueries);
		}

		private static void AddExclusions(AutocompleteQuery query)
		{
			foreach (AutocompleteQuery.ExclusionMatch exclusion in query.ExclusionRegexMatches)
			{
				// Each exclusion takes its category and weight from its profile and carries the
				// match itself.
				query.QueryGraph.AddExclusion(exclusion.Start, exclusion.Length, exclusion.Profile.Category, exclusion.Profile.Weight, exclusion);
			}
		}

		private void AddVariants(AutocompleteQuery query, int prefixFlag)
		{
			// Variants are generated from the graph's full query with this core's normalization
			// profile and inserted one by one.
			List<AddressCandidate> variants = AddressCandidate.GenerateVariants(query.QueryGraph.FullQuery, NormalizationProfile, prefixFlag);
			foreach (AddressCandidate variant in variants)
			{
				query.QueryGraph.Insert(variant);
			}
		}

		private static void AddCrossStreets(AutocompleteQuery query, AutocompleteGeocoder.SearchDepth searchDepth)
		{
			int searchLimit;
			switch (searchDepth)
			{
				case AutocompleteGeocoder.SearchDepth.High:
					searchLimit = LongSearchLimit;
					break;
				case AutocompleteGeocoder.SearchDepth.Low:
					searchLimit = ShortSearchLimit;
					break;
				default:
					searchLimit = MediumSearchLimit;
					break;
			}
			foreach (AutocompleteQuery.CrossStreetMatch crossStreet in query.CrossStreets)
			{
				// Each cross street gets a sub-index over the graph range of its group, capped by
				// the depth-based limit.
				query.QueryGraph.AddSubIndex(crossStreet.Start, crossStreet.Length, query.QueryGraph.ExtractRange(crossStreet.GroupStart, crossStreet.GroupLength), searchLimit);
			}
		}

		private List<string> GetWordPrefixes(string text)
		{
			var prefixes = new List<string>();
			// Stops at a space at index 0, so text with a leading space yields only itself. "a b
			// c" gives "a", "a b" and "a b c"; an empty string gives a single "".
			for (int space = text.IndexOf(' '); space > 0; space = text.IndexOf(' ', space + 1))
			{
				prefixes.Add(text.Substring(0, space));
			}
			prefixes.Add(text);
			return prefixes;
		}

		public IRetryPolicy CreateSearchLimitProvider(AutocompleteGeocoder.SearchDepth searchDepth)
		{
			// High depth passes an extra argument of 1800 to SearchOptions; all other depths use
			// only the result cap.
			if (searchDepth == AutocompleteGeocoder.SearchDepth.High)
				return new RouteSearcher.SearchOptions(DefaultMaxResults, 1800);
			return new RouteSearcher.SearchOptions(DefaultMaxResults);
		}

		internal MatchResult FindBestMatch(NameTrieBuilder trie, AutocompleteQuery query, ref AddressMatcher.NodeSpan start, string text, PostcodeLookup postcodeLookup, FrontierExpander expander, int limit, bool keepPunctuation, AutocompleteGeocoder.AllowedMatches allowedMatches, out RouteState routeState, out AutocompleteQuery.PostcodeQuery postcode, out bool partialFound, out bool limitReached)
		{
			// Every out value is set up front, so a null return still leaves them defined.
			partialFound = false;
			limitReached = false;
			routeState = new RouteState();
			postcode = new AutocompleteQuery.PostcodeQuery();
			// The comparison looks only at Cost. It returns 1 when the second node is cheaper and
			// 0 otherwise.
			var frontier = new PriorityQueue<SearchNode>((first, second) => second.Cost < first.Cost ? 1 : 0);

			// The search starts from the given span and from every cursor the graph reports for
			// it. Each root is either expanded through postcodes or queued as it is.
			var startSpans = new List<AddressMatcher.NodeSpan>() { start };
			startSpans.AddRange(query.QueryGraph.GetAllCursors(ref start));
			foreach (AddressMatcher.NodeSpan startSpan in startSpans)
			{
				var rootNode = new SearchNode(startSpan, trie.RootNodes, NormalizationProfile.CountryRegionLevel);
				if (!TryExpandPostcodes(query, rootNode, frontier, postcodeLookup, expander))
					frontier.Enqueue(rootNode);
			}

			while (frontier.Count > 0)
			{
				SearchNode current = frontier.Dequeue();
				int legCost;
				var scores = new List<MatchScore>();
				// A leaf node finishes when it is already marked finished or when TryFindBestLeg
				// succeeds. A leaf that fails both is dropped, because it has no children to
				// expand.
				if (current.Children.Count == 0)
				{
					if (current.IsFinished || query.QueryGraph.TryFindBestLeg(ref current.Token, out legCost, out scores, false))
					{
						// New leg scores add cost, so the node is marked finished and requeued to
						// compete again. When a finished node comes back, scores is empty because
						// TryFindBestLeg is skipped, and it is returned.
						if (scores.Count > 0)
						{
							current.Data.Segments.AddRange(scores);
							current.AddErrors(scores);
							current.IsFinished = true;
							frontier.Enqueue(current);
							continue;
						}
						routeState = current.Data;
						postcode = current.SourceCandidate ?? new AutocompleteQuery.PostcodeQuery();
						Pair<string[], string[]> tokens = BuildTokenPair(current, trie, current.Children.Count > 0 ? current.Children[0] : null);
						return new MatchResult() { PrimaryTokens = tokens.first, SecondaryTokens = tokens.second };
					}
				}

				foreach (NameTrieBuilder.NameTrieNode child in current.Children)
				{
					string normalizedText = child.NormalizedText;
					if (!string.IsNullOrEmpty(normalizedText))
					{
						AddressMatcher.SubstituteKind substituteKind = AddressMatcher.SubstituteKind.Flag2;
						if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.PartialMatches) != 0)
							substituteKind |= AddressMatcher.SubstituteKind.Flag10;
						// Flag7 is added only at the starting node and only when the raw text
						// looks address-like. Flag10 is added when partial matches are allowed.
						if (current.Token.NodeIndex == start.NodeIndex && RouteSearcher.IsAddressLike(text))
							substituteKind |= AddressMatcher.SubstituteKind.Flag7;

						var options = new AddressMatcher.MatchOptions() { Limit = limit, AllowPartialMatch = true, KeepPunctuation = keepPunctuation };
						bool partial = false;
						bool limited = false;
						var spans = new List<AddressMatcher.NodeSpan>() { current.Token };
						spans.AddRange(query.QueryGraph.GetAllCursors(ref current.Token));
						// Under the Ferry strategy, incomplete spans are removed before matching.
						if (query.Strategy == RouteSearcher.FlagSet.Ferry)
							ArrayUtils.Remove(spans, span => !span.IsComplete);

						var results = new List<AddressMatcher.TextMatch>();
						foreach (AddressMatcher.NodeSpan span in spans)
						{
							if (!span.IsFinal)
							{
								// The shared options object is changed on each call, and the
								// child's trie level becomes the result cap. The partial and limit
								// flags are ORed across all calls and all nodes.
								options.MaxResults = child.Level;
								results.AddRange(query.QueryGraph.MatchText(normalizedText, null, span, 0, AddressMatcher.SubstituteKind.Flag2, substituteKind, options, AddressMatcher.BindOptions.None, true, false, out partial, out limited, null, null));
								partialFound = partialFound | partial;
								limitReached = limitReached | limited;
							}
						}

						foreach (AddressMatcher.TextMatch result in results)
						{
							// A result with no unmatched text on a required token is replaced by
							// substitute matches. Fuzzy errors are cleared from the carried budget
							// first. Each substitute then has the original result's budget and
							// path added back before it is queued.
							if (!result.HasUnmatchedText && !result.Target.IsOptional)
							{
								AddressMatcher.ErrorBudget budget = result.Budget.Plus(current.Errors);
								budget = budget.AddFuzzy(-budget.FuzzyErrors);
								List<AddressMatcher.TextMatch> substituted = query.QueryGraph.FindSubstitutedMatches(result.Target, result.Window, budget, substituteKind, result.Address, result.Group, result.IsCompleteWord);
								foreach (AddressMatcher.TextMatch substitute in substituted)
								{
									substitute.Budget = substitute.Budget.Plus(result.Budget);
									substitute.Path = result.Path;
									EnqueueMatch(frontier, substitute, query, current, child, postcodeLookup, expander);
								}
								continue;
							}
							EnqueueMatch(frontier, result, query, current, child, postcodeLookup, expander);
						}
					}
					// A child with children is also queued as a deeper trie step costing
					// PrefixPenalty, whether or not its own text matched.
					if (child.Children != null)
					{
						frontier.Enqueue(new SearchNode(current, child.Children, child.Text, true, NormalizationProfile.CountryRegionLevel));
					}
				}
			}
			// The frontier ran empty without a finished leaf.
			return null;
		}

		private void EnqueueMatch(PriorityQueue<SearchNode> frontier, AddressMatcher.TextMatch match, AutocompleteQuery query, SearchNode parent, NameTrieBuilder.NameTrieNode child, PostcodeLookup postcodeLookup, FrontierExpander expander)
		{
			// Matches that still have pending errors within a window shallower than 3 are dropped.
			bool tooShort = match.Window.PendingErrors > 0 && match.Window.Depth < 3;
			if (tooShort)
				return;

			AddressMatcher.NodeSpan span = match.Target;
			int level = child.Level;
			string normalizedText = child.NormalizedText;
			// The index where the unmatched tail begins. With "main street" and 6 characters
			// unmatched, position is 5, which is a space, so the match counts as ending on a word.
			int position = normalizedText.Length - match.UnmatchedLength;
			bool advanced = !match.IsReversed && query.QueryGraph.TryAdvanceDefault(ref span);
			bool atWordEnd = advanced || match.HasUnmatchedText && normalizedText[position] == ' ';
			int nextSpace = normalizedText.IndexOf(' ', position);
			int remaining = nextSpace < 0 ? match.UnmatchedLength : nextSpace - position;
			// A partly matched last word is absorbed as fuzzy errors if the budget allows. For
			// "main street north" with 14 characters unmatched, position is 3 and the next space
			// is at 4, so 1 fuzzy error is added and 13 characters stay unmatched.
			if (match.HasUnmatchedText && !atWordEnd && match.Window.PendingErrors + remaining <= match.Window.MaxErrors)
			{
				match.Budget = match.Budget.AddFuzzy(remaining);
				match.UnmatchedLength -= remaining;
				atWordEnd = true;
			}
			// Only a match that ends on a word and leaves an optional span is queued. If the path
			// has a preferred marker, its words must also follow in the trie.
			if ((!match.HasUnmatchedText || atWordEnd) && span.IsOptional)
			{
				AddressMatcher.PreferredMatchMarker marker = FindPreferredMarker(match, query.QueryGraph, parent.Token.IsOptional);
				if (MatchesPreferredWords(marker, child, match))
				{
					var node = new SearchNode(parent, span, level, BuildScores(level, match, marker), child.Children, child, Step.Step10, -1, NormalizationProfile.CountryRegionLevel);
					// An advanced span is queued directly; otherwise postcode expansion is tried
					// first, and the node is queued only if nothing was expanded.
					if (advanced || !TryExpandPostcodes(query, node, frontier, postcodeLookup, expander))
						frontier.Enqueue(node);
				}
			}
		}

		private static bool MatchesPreferredWords(AddressMatcher.PreferredMatchMarker marker, NameTrieBuilder.NameTrieNode child, AddressMatcher.TextMatch match)
		{
			if (marker != null)
			{
				// With a marker, the match must be exact: no unmatched text and no fuzzy errors.
				// Each marker word must then be found as a child text, one trie level after
				// another.
				if (match.HasUnmatchedText || match.Budget.FuzzyErrors > 0)
					return false;
				string[] words = marker.Words;
				for (int i = 0; i < words.Length; i++)
				{
					string word = words[i];
					child = child.Children.Find(node => node.Text == word);
					if (child == null)
						return false;
				}
			}
			return true;
		}

		private static AddressMatcher.PreferredMatchMarker FindPreferredMarker(AddressMatcher.TextMatch match, AddressMatcher queryGraph, bool skipRoot)
		{
			// Walks from the match's path link toward the root and returns the marker closest to
			// the match. With skipRoot, the parentless link is not inspected.
			for (AddressMatcher.ChainLink link = match.Path; link != null && (!skipRoot || link.Parent != null); link = link.Parent)
			{
				AddressMatcher.QueryNode node = queryGraph.Nodes[link.Level];
				var marker = node.ExtraData as AddressMatcher.PreferredMatchMarker;
				if (marker != null)
					return marker;
			}
			return null;
		}

		/// <summary>
		/// One score is added for each error kind present, each with its own rank. Pending window
		/// errors are counted with the fuzzy errors. Unmatched length and prefix errors share Rank1. Any
		/// marker segments are appended last.
		/// </summary>
		private static IEnumerable<MatchScore> BuildScores(int level, AddressMatcher.TextMatch match, AddressMatcher.PreferredMatchMarker marker)
		{
			var scores = new List<MatchScore>();
			// For example, 1 fuzzy error plus 2 pending window errors give one Rank2 score with
			// count 3.
			int fuzzyErrors = match.Budget.FuzzyErrors + match.Window.PendingErrors;
			if (fuzzyErrors > 0)
				scores.Add(new MatchScore(level, Rank.Rank2, fuzzyErrors));
			if (match.Budget.NeighbourErrors > 0)
				scores.Add(new MatchScore(level, Rank.Rank3, match.Budget.NeighbourErrors));
			if (match.Budget.OptionalTokenErrors > 0)
				scores.Add(new MatchScore(level, Rank.Rank5, match.Budget.OptionalTokenErrors));
			if (match.Budget.ApproximateSubstituteErrors > 0)
				scores.Add(new MatchScore(level, Rank.Rank6, match.Budget.ApproximateSubstituteErrors));
			if (match.Budget.DuplicateErrors > 0)
				scores.Add(new MatchScore(level, Rank.Rank7, match.Budget.DuplicateErrors));
			if (match.Budget.SkipErrors > 0)
				scores.Add(new MatchScore(level, Rank.Rank8, match.Budget.SkipErrors));
			if (match.HasUnmatchedText || match.Budget.PrefixErrors > 0)
				scores.Add(new MatchScore(level, Rank.Rank1, match.UnmatchedLength + match.Budget.PrefixErrors));
			if (marker != null)
				scores.AddRange(marker.Segments);
			return scores;
		}

		private static Pair<string[], string[]> BuildTokenPair(SearchNode node, NameTrieBuilder trie, NameTrieBuilder.NameTrieNode firstChild)
		{
			// Appends to the node's own TokenPath list. The first trie.Prefix tokens become
			// primary and the next trie.Suffix become secondary; any further tokens are dropped.
			// GetRange throws if fewer tokens exist.
			List<string> tokens = node.TokenPath;
			NameTrieBuilder.NameTrieNode current = firstChild;
			while (current != null)
			{
				tokens.Add(current.Text);
				current = current.Children.Count > 0 ? current.Children[0] : null;
			}
			return new Pair<string[], string[]>(tokens.GetRange(0, trie.Prefix).ToArray(), tokens.GetRange(trie.Prefix, trie.Suffix).ToArray());
		}

		private bool TryExpandPostcodes(AutocompleteQuery query, SearchNode node, PriorityQueue<SearchNode> frontier, PostcodeLookup postcodeLookup, FrontierExpander expander)
		{
			bool expanded = false;
			// Only a node with no postcode yet is expanded, so a node carries at most one source
			// postcode down its descendants.
			if (!node.HasSourceCandidate)
			{
				List<Pair<AutocompleteQuery.PostcodeQuery, AddressMatcher.NodeSpan>> pairs = query.QueryGraph.GetSubstitutedPairs(node.Token);
				foreach (Pair<AutocompleteQuery.PostcodeQuery, AddressMatcher.NodeSpan> pair in pairs)
				{
					AutocompleteQuery.PostcodeQuery postcode = pair.first;
					AddressMatcher.NodeSpan span = pair.second;
					int locationNumber;
					// The lookup returns Step9 for pairs it rejects; any other step queues a
					// RootDepth node that carries the postcode and the location number.
					Step step = postcodeLookup(postcode, span.IsFinal, out locationNumber);
					if (step != Step.Step9)
					{
						frontier.Enqueue(new SearchNode(node, span, SearchNode.RootDepth, null, node.Children, null, step, locationNumber, NormalizationProfile.CountryRegionLevel) { SourceCandidate = postcode });
						expanded = true;
					}
				}
				// With no substituted pairs and an inactive postcoder, the expander decides. If it
				// returns false, the caller queues the node itself, just as when all pairs
				// returned Step9.
				if (pairs.Count == 0 && !query.IsPostcoderActive)
					return expander(query, node, frontier);
			}
			return expanded;
		}

		internal static AddressMatcher.ErrorBudget CombineErrors(List<MatchScore> scores, RouteState routeState)
		{
			// Combines the given scores with the route's segments into one budget; null segments
			// are ignored.
			var allScores = new List<MatchScore>(scores);
			if (routeState.Segments != null)
				allScores.AddRange(routeState.Segments);
			return new AddressMatcher.ErrorBudget(allScores);
		}

		/// <summary>
		/// One search state. It holds the graph position in Token, the trie children still to
		/// match, the trie texts taken so far, the accumulated errors and route data, and the Cost
		/// that orders the frontier.
		/// </summary>
		internal class SearchNode
		{
			/// <summary>
			/// Sentinel level that marks a postcode-step node rather than a trie-level node.
			/// </summary>
			internal const int RootDepth = 999;
			/// <summary>
			/// Cost of each trie descent, also used as the full weight of a level cost.
			/// </summary>
			internal const double PrefixPenalty = 0.2;

			public AddressMatcher.NodeSpan Token;
			public AddressMatcher.ErrorBudget Errors;
			public double Cost;
			public AutocompleteQuery.PostcodeQuery SourceCandidate;
			public List<NameTrieBuilder.NameTrieNode> Children;
			public List<string> TokenPath;
			public RouteState Data;
			public bool IsFinished;
			private int regionLevel;

			public SearchNode(AddressMatcher.NodeSpan token, List<NameTrieBuilder.NameTrieNode> children, int regionLevel)
			{
				Token = token;
				Children = children;
				Data = new RouteState();
				TokenPath = new List<string>();
				Errors = AddressMatcher.ErrorBudget.Empty;
				this.regionLevel = regionLevel;
			}

			/// <summary>
			/// A RootDepth node swaps step costs: it removes the cost of the parent's profile step
			/// and adds the cost of the new step. Any other level appends its scores to the route
			/// data and adds a level cost. Either way, score weights are added first, and the
			/// child's ids restrict the route.
			/// </summary>
			public SearchNode(SearchNode parent, AddressMatcher.NodeSpan token, int level, IEnumerable<MatchScore> scores, List<NameTrieBuilder.NameTrieNode> children, NameTrieBuilder.NameTrieNode child, Step step, int currentIndex, int regionLevel)
			{
				this.regionLevel = regionLevel;
				Token = token;
				Cost = parent.Cost;
				Errors = AddressMatcher.ErrorBudget.Empty;
				AddErrors(scores);
				Children = children;
				Data = new RouteState(parent.Data);
				if (level != RootDepth)
				{
					Data.Append(level, scores);
					Cost += GetLevelCost(level);
				}
				else
				{
					Cost -= GetStepCost(Data.Profile);
					Data.Profile = step;
					Data.CurrentIndex = currentIndex;
					Cost += GetStepCost(step);
				}
				TokenPath = new List<string>(parent.TokenPath);
				if (child != null)
				{
					TokenPath.Add(child.Text);
					Data.Restrict(child.Ids);
				}
				SourceCandidate = parent.SourceCandidate;
			}

			/// <summary>
			/// Chains to the root constructor, then replaces its fresh state with copies taken from
			/// the parent.
			/// </summary>
			public SearchNode(SearchNode parent, List<NameTrieBuilder.NameTrieNode> children, string text, bool isPrefix, int regionLevel)
				: this(parent.Token, children, regionLevel)
			{
				Data = new RouteState(parent.Data);
				Cost = parent.Cost + (isPrefix ? PrefixPenalty : 0d);
				Errors = parent.Errors;
				SourceCandidate = parent.SourceCandidate;
				TokenPath = new List<string>(parent.TokenPath);
				if (text != null)
					TokenPath.Add(text);
			}

			public void AddErrors(IEnumerable<MatchScore> scores)
			{
				// Null scores are ignored. Otherwise each score's weight is added to Cost, and a
				// budget built from the same scores is merged into Errors.
				if (scores != null)
				{
					foreach (MatchScore score in scores)
					{
						Cost += score.Weight;
					}
					var budget = new AddressMatcher.ErrorBudget(scores);
					Errors = Errors.Plus(budget);
				}
			}

			private double GetLevelCost(int level)
			{
				// A level at MaxDistance from the region level costs 0, and a level at distance 0
				// costs the full 0.2. Half of MaxDistance costs 0.1.
				return (1d - (double)SuggestionSorter.LevelDistance.Compute(level, regionLevel) / SuggestionSorter.LevelDistance.MaxDistance) * PrefixPenalty;
			}

			private double GetStepCost(Step step)
			{
				// Step10 is free. Other steps cost 0.25 times their integer value, one less from 6
				// upward, so values 5 and 6 both cost 1.25 and 8 costs 1.75.
				if (step == Step.Step10)
					return 0d;
				int weight = (int)step;
				if (weight >= 6)
					weight--;
				return 0.25 * weight;
			}

			public bool HasSourceCandidate
			{
				get { return SourceCandidate != null; }
			}
		}

		/// <summary>
		/// Token split produced by BuildTokenPair: first the trie's prefix count, then its suffix
		/// count.
		/// </summary>
		internal class MatchResult
		{
			internal string[] PrimaryTokens;
			internal string[] SecondaryTokens;
		}

		/// <summary>
		/// Fallback used by TryExpandPostcodes when no substituted pairs exist and the postcoder is
		/// inactive. It returns true only when it has queued nodes itself.
		/// </summary>
		internal delegate bool FrontierExpander(AutocompleteQuery query, SearchNode node, PriorityQueue<SearchNode> frontierNodes);

		/// <summary>
		/// Receives whether the span is final as allowPrefixMatch. A Step9 result means the
		/// postcode is not used; any other step and the out number become the new node's profile
		/// and CurrentIndex.
		/// </summary>
		internal delegate Step PostcodeLookup(AutocompleteQuery.PostcodeQuery postCodeData, bool allowPrefixMatch, out int numberToUseForLocation);
	}
}
