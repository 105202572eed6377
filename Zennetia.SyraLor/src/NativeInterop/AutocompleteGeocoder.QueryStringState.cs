/*
 * Holds one reading of an autocomplete query string: the country, repository, address format flags
 * and postcode lookup it was resolved against, plus lists of candidate spans found in the text
 * (units, primary queries, cross streets, street numbers, regions, postcodes and exclusion
 * matches). Protected setters leave filling this state to derived classes, which also supply
 * Resolve, Duplicate, priority, query text and strategy. The copy constructor shares the candidate
 * lists by reference rather than copying them. ParseStreetNumbers splits the text into space- or
 * comma-delimited tokens and drops positions the format flags rule out. It then peels slash unit
 * prefixes and keeps tokens that pass street-number validation or the repository's point-address
 * check. MatchRegexSpans turns a regex's "first" group into spans, rescanning after masking a
 * "split" group.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.PointAddressData;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
	internal abstract class AutocompleteQuery
	{
		/// <summary>
		/// Position of one token within the text given to SplitTokens, with flags describing its
		/// neighbours; built only by SplitTokens.
		/// </summary>
		private class TokenSpan
		{
			public int Start;

			public int Length;

			/// <summary>
			/// True when the character two before Start is a comma, i.e. a comma plus one
			/// separator: in "a, 12" the token at 3 sees the comma at 1, while in "a,12" the token
			/// at 2 sees 'a' at 0 and stays false.
			/// </summary>
			public bool HasPrecedingComma;

			/// <summary>
			/// True only when the character right after the token is a comma, so "12, Main" sets it
			/// but "12 , Main" does not.
			/// </summary>
			public bool HasFollowingComma;

			/// <summary>
			/// Set when the token begins at offset 0; leading separators push the first token past
			/// 0, so then no token is flagged.
			/// </summary>
			public bool IsAtStart;

			/// <summary>
			/// Set when the token ends on the last character; with a trailing space or comma no
			/// token gets this flag.
			/// </summary>
			public bool IsAtEnd;
		}

		/// <summary>
		/// Start and Length cover a whole regex match and GroupStart and GroupLength its "first"
		/// group, as offsets into the caller's text, since masking in MatchRegexSpans keeps lengths
		/// unchanged.
		/// </summary>
		internal class CrossStreetMatch
		{
			public int Start;

			public int Length;

			public int GroupStart;

			public int GroupLength;
		}

		internal class ExclusionMatch
		{
			public NormalizationProfile.ExclusionPattern Profile;

			public int Start;

			public int Length;
		}

		internal class QueryCandidate
		{
			public string Value;

			/// <summary>
			/// The candidate text without leading and trailing spaces.
			/// </summary>
			public string TrimmedWholeString
			{
				get { return Value == null ? string.Empty : Value.Trim(); }
			}

			public int Index;
		}

		/// <summary>
		/// Start and Length give the span in the parsed text; for a unit form like "4/12" there can
		/// be one candidate for the whole token and one for just "12".
		/// </summary>
		internal class StreetNumberCandidate
		{
			public StreetAddress StreetNumber;

			public int Start;

			public int Length;
		}

		internal class PostcodeQuery
		{
			public bool IsFullyMatched;

			public bool HasLeadingZero;

			public string Code = string.Empty;

			public string Remainder = string.Empty;

			public string Prefix = string.Empty;

			public string Original = string.Empty;

			public LatLon Location = LatLon.Empty;

			public PostcodeQuery()
			{
			}

			/// <summary>
			/// HasLeadingZero is set when text is longer than code and begins with '0', so code
			/// "123" with text "0123" gives true. On an empty or failed parse Remainder is reset to
			/// empty, discarding whatever the out parameter left, and Location stays Empty.
			/// </summary>
			public PostcodeQuery(string text, string code, PostcodeLookup postcoder, Country country)
			{
				Code = code;
				HasLeadingZero = text.Length > code.Length && text.StartsWith("0", StringComparison.Ordinal);
				if (!string.IsNullOrEmpty(text) && postcoder.TryParsePostcode(text, country, out Remainder, out IsFullyMatched, out Original))
				{
					ResolveLocation(postcoder);
				}
				else
				{
					Remainder = string.Empty;
				}
			}

			/// <summary>
			/// Builds a query from an already known postcode without parsing: Original mirrors
			/// code, Remainder takes postcode, and the location is resolved at once.
			/// </summary>
			public PostcodeQuery(string code, string postcode, PostcodeLookup postcoder)
			{
				Code = code;
				Original = code;
				Remainder = postcode;
				HasLeadingZero = false;
				ResolveLocation(postcoder);
			}

			/// <summary>
			/// Looks up the full Remainder first; only when that gives no valid location and Prefix
			/// is strictly shorter does it retry with the prefix, so a full code absent from the
			/// data can still land on its area. When the prefix is the whole remainder the retry is
			/// skipped, as it would repeat the first lookup.
			/// </summary>
			private void ResolveLocation(PostcodeLookup postcoder)
			{
				string suffix;
				postcoder.SplitPostcode(Remainder, out Prefix, out suffix);
				Location = postcoder.GetLatLon(Remainder);
				if (!Location.IsValid && Remainder.Length > Prefix.Length)
				{
					Location = postcoder.GetLatLon(Prefix);
				}
			}

			/// <summary>
			/// Equality rests on Code and Remainder only; Prefix, Original, Location and both flags
			/// play no part.
			/// </summary>
			public override bool Equals(object obj)
			{
				PostcodeQuery other = obj as PostcodeQuery;
				if ((object)other == null)
				{
					return false;
				}
				return Code == other.Code && Remainder == other.Remainder && Code == other.Code;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Field-by-field copy; reassigning a field on the copy leaves the original's field as
			/// it was.
			/// </summary>
			public PostcodeQuery Clone()
			{
				return (PostcodeQuery)MemberwiseClone();
			}
		}

		/// <summary>
		/// -1 marks no mile marker; any other value makes HasMileMarker true, which turns off
		/// street-number parsing.
		/// </summary>
		public double MileMarker = -1.0;

		protected AutocompleteGeocoder.ExcludedResults ExcludedResultSet;

		private Country country;

		private LocalRepository currentRepository;

		private AddressFormatFlags addressFormatFlags;

		private AddressMatcher queryGraph;

		private bool isPrefix;

		private PostcodeLookup currentPostcoder;

		private List<AddressUnitDetector.UnitMatch> possibleUnits;

		private List<AutocompleteQuery.QueryCandidate> possiblePrimaryQueries;

		private List<AutocompleteQuery.CrossStreetMatch> crossStreets;

		private List<AutocompleteQuery.StreetNumberCandidate> possibleStreetNumbers;

		private List<AutocompleteQuery.QueryCandidate> regionQueries;

		private List<AutocompleteQuery.QueryCandidate> possiblePostcodes;

		private List<AutocompleteQuery.ExclusionMatch> exclusionRegexMatches;

		/// <summary>
		/// A regular expression to deal with unit/number street numbers
		/// </summary>
		private static readonly Regex UnitNumberRegex = new Regex("(?<unit>[a-z0-9]*)/(?<number>\\d+[a-z]*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// The base class reports None here; the property is not virtual, so derived classes can
		/// only hide it.
		/// </summary>
		public AutocompleteGeocoder.ResultType ResultType => AutocompleteGeocoder.ResultType.None;

		public abstract AutocompleteQuery Duplicate();

		public abstract void Resolve(LocalRepository repository, Country country, uint? postcoderIndex, NormalizationProfile profile);

		public Country Country
		{
			get
			{
				return country;
			}
			protected set
			{
				country = value;
			}
		}

		public LocalRepository CurrentRepository
		{
			get
			{
				return currentRepository;
			}
			protected set
			{
				currentRepository = value;
			}
		}

		public AddressFormatFlags AddressFormatFlags
		{
			get
			{
				return addressFormatFlags;
			}
			protected set
			{
				addressFormatFlags = value;
			}
		}

		public AddressMatcher QueryGraph
		{
			get
			{
				return queryGraph;
			}
			protected set
			{
				queryGraph = value;
			}
		}

		public bool IsPrefix
		{
			get
			{
				return isPrefix;
			}
			protected set
			{
				isPrefix = value;
			}
		}

		public PostcodeLookup CurrentPostcoder
		{
			get
			{
				return currentPostcoder;
			}
			protected set
			{
				currentPostcoder = value;
			}
		}

		/// <summary>
		/// True only when a postcoder exists and has prefix regexes; a null postcoder gives false.
		/// </summary>
		public bool IsPostcoderActive
		{
			get
			{
				if (CurrentPostcoder != null)
				{
					return CurrentPostcoder.HasPrefixRegexes;
				}
				return false;
			}
		}

		/// <summary>
		/// -1 is the "no mile marker" value, so any other value, including 0, counts as a set mile marker.
		/// </summary>
		public bool HasMileMarker => MileMarker != -1.0;

		public abstract int Priority
		{
			get;
		}

		public abstract QueryCandidate PrimaryQuery
		{
			get;
			protected set;
		}

		/// <summary>
		/// Zero without a primary query; otherwise the untrimmed length of its Value, surrounding
		/// spaces included.
		/// </summary>
		public int PrimaryQueryLength
		{
			get
			{
				if (PrimaryQuery == null)
				{
					return 0;
				}
				return PrimaryQuery.Value.Length;
			}
		}

		public abstract string QueryText
		{
			get;
		}

		public abstract bool IsComplete
		{
			get;
		}

		public List<AddressUnitDetector.UnitMatch> PossibleUnits
		{
			get
			{
				return possibleUnits;
			}
			protected set
			{
				possibleUnits = value;
			}
		}

		public List<QueryCandidate> PossiblePrimaryQueries
		{
			get
			{
				return possiblePrimaryQueries;
			}
			protected set
			{
				possiblePrimaryQueries = value;
			}
		}

		public List<CrossStreetMatch> CrossStreets
		{
			get
			{
				return crossStreets;
			}
			protected set
			{
				crossStreets = value;
			}
		}

		public List<StreetNumberCandidate> PossibleStreetNumbers
		{
			get
			{
				return possibleStreetNumbers;
			}
			protected set
			{
				possibleStreetNumbers = value;
			}
		}

		public List<QueryCandidate> RegionQueries
		{
			get
			{
				return regionQueries;
			}
			protected set
			{
				regionQueries = value;
			}
		}

		public abstract PostcodeQuery PrimaryQueryPostcode
		{
			get;
			protected set;
		}

		public List<QueryCandidate> PossiblePostcodes
		{
			get
			{
				return possiblePostcodes;
			}
			protected set
			{
				possiblePostcodes = value;
			}
		}

		public List<ExclusionMatch> ExclusionRegexMatches
		{
			get
			{
				return exclusionRegexMatches;
			}
			protected set
			{
				exclusionRegexMatches = value;
			}
		}

		internal abstract RouteSearcher.FlagSet Strategy
		{
			get;
		}

		/// <summary>
		/// Starts six candidate lists empty; PossibleStreetNumbers is not created here.
		/// </summary>
		public AutocompleteQuery()
		{
			PossibleUnits = new List<AddressUnitDetector.UnitMatch>();
			PossiblePrimaryQueries = new List<QueryCandidate>();
			CrossStreets = new List<CrossStreetMatch>();
			RegionQueries = new List<QueryCandidate>();
			PossiblePostcodes = new List<QueryCandidate>();
			ExclusionRegexMatches = new List<ExclusionMatch>();
		}

		/// <summary>
		/// The lists are shared, not copied, so adding a candidate through either query shows up in
		/// both. PrimaryQuery and PrimaryQueryPostcode go through abstract setters, so the derived
		/// override runs before the derived constructor body.
		/// </summary>
		public AutocompleteQuery(AutocompleteQuery other)
		{
			MileMarker = other.MileMarker;
			ExcludedResultSet = other.ExcludedResultSet;
			Country = other.Country;
			CurrentRepository = other.CurrentRepository;
			AddressFormatFlags = other.AddressFormatFlags;
			QueryGraph = other.QueryGraph;
			IsPrefix = other.IsPrefix;
			CurrentPostcoder = other.CurrentPostcoder;
			PossibleUnits = other.PossibleUnits;
			PossiblePrimaryQueries = other.PossiblePrimaryQueries;
			CrossStreets = other.CrossStreets;
			RegionQueries = other.RegionQueries;
			PossiblePostcodes = other.PossiblePostcodes;
			ExclusionRegexMatches = other.ExclusionRegexMatches;
			PrimaryQuery = other.PrimaryQuery;
			PossibleStreetNumbers = other.PossibleStreetNumbers;
			PrimaryQueryPostcode = other.PrimaryQueryPostcode;
		}

		/// <summary>
		/// With an index the lookup is built from that index cast to int; without one only the
		/// country is passed.
		/// </summary>
		protected virtual void CreatePostcoder(uint? postcoderIndex, Country country)
		{
			CurrentPostcoder = ((!postcoderIndex.HasValue) ? new PostcodeLookup(country) : new PostcodeLookup((int)postcoderIndex.Value, country));
		}

		/// <summary>
		/// Uses CurrentPostcoder, so CreatePostcoder must have set it first.
		/// </summary>
		public PostcodeQuery CreatePostcodeQuery(string code, string postcode)
		{
			return new PostcodeQuery(code, postcode, CurrentPostcoder);
		}

		/// <summary>
		/// Candidates come back in token order, and a unit form yields up to two per token, the
		/// whole token first. For "Main St 4/12" with the number last, "Main" is skipped as the
		/// first token, "St" stays only if validation accepts it, and "4/12" gives a whole-token
		/// try at 8 and "12" at 10.
		/// </summary>
		protected List<StreetNumberCandidate> ParseStreetNumbers(string text)
		{
			List<StreetNumberCandidate> candidates = new List<StreetNumberCandidate>();
			// A set mile marker turns off street-number parsing, and an empty candidates is returned.
			if (!HasMileMarker)
			{
				// AllowStreetNumberComma allows a street number to sit next to a comma.
				// StreetNumFirst puts the number before the street. Together they decide which token
				// positions may hold a number.
				bool allowsCommaSeparation = (AddressFormatFlags & AddressFormatFlags.AllowStreetNumberComma) > 0;
				bool streetNumberFirst = (AddressFormatFlags & AddressFormatFlags.StreetNumFirst) > 0;
				foreach (TokenSpan token in SplitTokens(text))
				{
					// With the number first the last token cannot be the number; with it last the
					// first token cannot.
					if (streetNumberFirst && token.IsAtEnd)
					{
						continue;
					}
					if (!streetNumberFirst && token.IsAtStart)
					{
						continue;
					}
					// Without the comma flag, a comma between number and street rules the token
					// out: right after it for number-first, as ", " before it for number-last.
					if (!allowsCommaSeparation && ((streetNumberFirst && token.HasFollowingComma) || (!streetNumberFirst && token.HasPrecedingComma)))
					{
						continue;
					}
					int numberOffset;
					// numberOffset is where the number begins inside the token, so token.Start
					// plus numberOffset locates it in text.
					string number = SplitUnitNumber(text.Substring(token.Start, token.Length), out numberOffset);
					// Only for unit forms: the whole token, such as "4/12", is also tried as a
					// street number.
					if (numberOffset > 0)
					{
						StreetNumberCandidate fullCandidate = CreateStreetNumberCandidate(text.Substring(token.Start, token.Length), token.Start);
						if (fullCandidate != null)
						{
							candidates.Add(fullCandidate);
						}
					}
					StreetNumberCandidate candidate = CreateStreetNumberCandidate(number, token.Start + numberOffset);
					if (candidate != null)
					{
						candidates.Add(candidate);
					}
				}
			}
			return candidates;
		}

		/// <summary>
		/// Yields one span per maximal run of characters other than space and comma; runs of
		/// separators yield nothing. For "12 Main, St" it gives (0,2), (3,4) with
		/// HasFollowingComma, and (9,2) with HasPrecedingComma and IsAtEnd.
		/// </summary>
		private IEnumerable<TokenSpan> SplitTokens(string text)
		{
			int start = 0;
			int length = 0;
			int index = 0;
			while (true)
			{
				if (index < text.Length)
				{
					char c = text[index];
					bool isLast = index + 1 == text.Length;
					// Looks one character ahead so a token is emitted on its last character; the
					// isLast test guards the read at index + 1.
					bool atTokenEnd = isLast || IsSeparator(text[index + 1]);
					if (IsSeparator(c))
					{
						length = 0;
						start = index + 1;
					}
					else
					{
						length++;
					}
					if (atTokenEnd && length > 0)
					{
						yield return new TokenSpan
						{
							Start = start,
							Length = length,
							HasPrecedingComma = IsPrecededByComma(text, start),
							HasFollowingComma = IsFollowedByComma(text, start, length),
							IsAtStart = (index + 1 - length == 0),
							IsAtEnd = isLast
						};
					}
					index++;
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// Only space and comma separate tokens; tabs and other punctuation stay inside tokens.
		/// </summary>
		private bool IsSeparator(char c)
		{
			if (c != ',')
			{
				return c == ' ';
			}
			return true;
		}

		private bool IsPrecededByComma(string text, int start)
		{
			if (start >= 2)
			{
				return text[start - 2] == ',';
			}
			return false;
		}

		private bool IsFollowedByComma(string text, int start, int length)
		{
			int end = start + length;
			if (end < text.Length)
			{
				return text[end] == ',';
			}
			return false;
		}

		/// <summary>
		/// For "4/12b" the regex gives unit "4" and number "12b" at index 2, so "12b" is returned
		/// with offset 2; "/12" also matches, with an empty unit and offset 1. Without a match the
		/// whole token returns with offset 0. The match is not anchored, so characters may precede
		/// the unit.
		/// </summary>
		private string SplitUnitNumber(string token, out int numberIndex)
		{
			Match match = UnitNumberRegex.Match(token);
			if (match.Success)
			{
				numberIndex = match.Groups["number"].Index;
				return token.Substring(numberIndex);
			}
			numberIndex = 0;
			return token;
		}

		/// <summary>
		/// A valid number returns at once, lower-cased. A hyphen range keeps its first part as the
		/// number and the whole token for display, so "10-14" becomes number "10" shown as "10-14".
		/// Then, if the repository's point-address data accepts the normalized token, that token
		/// replaces the number. Returns null when no route matched; Start and Length always span
		/// the raw token.
		/// </summary>
		protected StreetNumberCandidate CreateStreetNumberCandidate(string token, int start)
		{
			int length = token.Length;
			StreetNumberCandidate candidate = new StreetNumberCandidate
			{
				Start = start,
				Length = length
			};
			if (StreetAddress.IsValidStreetNumber(token))
			{
				candidate.StreetNumber = new StreetAddress
				{
					StreetNumber = token.ToLower(),
					DisplayStreetNumber = token.ToLower()
				};
				return candidate;
			}
			if (token.IndexOf('-') != -1)
			{
				// With more than two parts only the first and last are checked, so "2-4-6" is
				// tested as "2" and "6".
				string[] rangeParts = token.Split('-');
				string rangeStart = rangeParts[0];
				string rangeEnd = ArrayUtils.LastOrNull(rangeParts);
				if (StreetAddress.IsValidStreetNumber(rangeStart) && StreetAddress.IsValidStreetNumber(rangeEnd))
				{
					candidate.StreetNumber = new StreetAddress
					{
						StreetNumber = rangeStart.ToLower(),
						DisplayStreetNumber = token.ToLower()
					};
				}
			}
			string normalizedToken = AutocompleteGeocoder.NormalizeQueryString(token, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieQueryTreeFinalization);
			// Skipped when there is no repository or its native handle is zero, leaving only the
			// first two routes.
			if (CurrentRepository != null && CurrentRepository.Native != IntPtr.Zero && BinaryPointAddressData.IsPossibleStreetNumber(CurrentRepository, normalizedToken))
			{
				if (candidate.StreetNumber == null)
				{
					candidate.StreetNumber = new StreetAddress();
				}
				candidate.StreetNumber.StreetNumber = normalizedToken;
				candidate.StreetNumber.DisplayStreetNumber = token.ToLower();
			}
			if (candidate.StreetNumber == null)
			{
				return null;
			}
			return candidate;
		}

		/// <summary>
		/// Matches are kept only when their "first" group captured at least one character.
		/// </summary>
		internal static List<CrossStreetMatch> MatchRegexSpans(string text, Regex regex)
		{
			List<CrossStreetMatch> spans = new List<CrossStreetMatch>();
			MatchCollection matchCollection = regex.Matches(text);
			while (true)
			{
				foreach (Match item in matchCollection)
				{
					Group group = item.Groups["first"];
					if (group.Length > 0)
					{
						spans.Add(new CrossStreetMatch
						{
							Start = item.Index,
							Length = item.Length,
							GroupStart = group.Index,
							GroupLength = group.Length
						});
					}
				}
				// Rescans only while exactly one match is found. Zero or several matches end the
				// loop, and so does a single match whose "split" group did not take part. Each
				// rescan adds spans from the changed text, so a span can appear more than once in
				// the spans.
				if (matchCollection.Count != 1)
				{
					break;
				}
				Match match = matchCollection[0];
				Group splitGroup = match.Groups["split"];
				if (splitGroup != null && splitGroup.Success)
				{
					// The split text is replaced by an equal-length run of 'a' characters, so
					// offsets in spans from the rescan still line up with the caller's text.
					string newValue = new string('a', splitGroup.Length);
					text = text.Substring(0, splitGroup.Index) + newValue + text.Substring(splitGroup.Index + splitGroup.Length);
					matchCollection = regex.Matches(text);
					continue;
				}
				break;
			}
			return spans;
		}
	}
}
