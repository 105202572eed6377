/*
 * Expands a regex anchored as ^...$ into a list of anchored regexes: the pattern itself, plus
 * versions cut off earlier in the pattern, including cuts inside groups. ExpandPattern removes the
 * anchors and passes the body to ExpandAlternatives. ExpandAlternatives splits the body on
 * top-level '|' and hands each branch to ExpandBranch. ExpandBranch walks the branch from right to
 * left, takes shorter and shorter prefixes, and calls ExpandGroup for each closing parenthesis;
 * ExpandGroup calls back into ExpandAlternatives for the group's inner text. The scans share
 * IsEscaped, FindOpeningBracket and the Quantifier parser. The only shared state is the two static
 * read-only regexes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Util;

namespace NativeInterop{
	class RegexExpander {
		public RegexExpander() {
		}
		
		/// <summary>
		/// Matches a named-group marker such as "?&lt;name&gt;", where the name is ASCII letters
		/// only and may be empty.
		/// </summary>
		private static readonly Regex NamedGroupRegex = new Regex(@"\?\<[a-zA-Z]*\>", Repository.DefaultRegexOptions);
		/// <summary>
		/// The same marker, but only at the start of the text; it is built by joining "^" with the
		/// pattern text of NamedGroupRegex.
		/// </summary>
		private static readonly Regex LeadingNamedGroupRegex = new Regex(@"^" + NamedGroupRegex, Repository.DefaultRegexOptions);
		
		/// <summary>
		/// Throws unless the pattern text starts with '^' and ends with '$'. For "^ab$" the result
		/// is "^ab$" and "^a$". Duplicate variants are dropped before each one is compiled with the
		/// source's options.
		/// </summary>
		public static Regex[] ExpandPattern(Regex source) {
			var pattern = source.ToString();
			if (!pattern.StartsWith("^", StringComparison.Ordinal) || !pattern.EndsWith("$", StringComparison.Ordinal)) {
				throw new ArgumentException("Expected regex that matches an entire string (ie, of the form ^{regex}$)");
			}
			pattern = pattern.Substring(1, pattern.Length - 2);
			var variants = ExpandAlternatives(pattern, true);
			AnchorAll(variants);
			var regexes = ArrayUtils.ConvertAll(ArrayUtils.Distinct(variants), variant => new Regex(variant, source.Options));
			return regexes;
		}
		/// <summary>
		/// Returns the variants of every top-level alternative, joined into one list. When
		/// includeWhole is false, a branch's full text is added only if it ends in a braced
		/// quantifier.
		/// </summary>
		private static List<string> ExpandAlternatives(string pattern, bool includeWhole = true) {
			var results = new List<string>();
			var alternatives = SplitAlternatives(pattern);
			foreach (var alternative in alternatives) {
				results.AddRange(ExpandBranch(alternative, includeWhole));
			}
			return results;
		}
		/// <summary>
		/// Scans from the end and skips escaped characters and any bracketed span, so only a
		/// top-level '|' splits the text. Alternatives are collected last-first: "a|b(c|d)" gives
		/// "b(c|d)", then "a".
		/// </summary>
		private static List<string> SplitAlternatives(string pattern) {
			int i = pattern.Length - 1;
			int j = i + 1;
			var alternatives = new List<string>();
			while (i >= 0) {
				if (IsEscaped(pattern, i)) {
					i -= 2;
					continue;
				}
				else {
					if (pattern[i] == ')' || pattern[i] == ']') {
						i = FindOpeningBracket(pattern, i) - 1;
					}
					else {
						if (pattern[i] == '|') {
							alternatives.Add(pattern.Substring(i + 1, j - i - 1));
							j = i;
						}
						i--;
					}
				}
			}
			// Whatever lies before the leftmost top-level '|' is the final alternative; with no
			// '|' it is the whole text.
			alternatives.Add(pattern.Substring(0, j));
			return alternatives;
		}
		/// <summary>
		/// Returns the branch followed by each shorter prefix, working leftward one element at a
		/// time. For "ab" this gives "ab", "a"; the empty prefix is never added because the loop
		/// only adds text when i &gt;= 0.
		/// </summary>
		private static List<string> ExpandBranch(string pattern, bool includeWhole) {
			var prefixMatch = LeadingNamedGroupRegex.Match(pattern);
			// A leading named-group marker is removed so that the scan sees only the body;
			// ApplyGroupPrefix later wraps each variant back into "(?<name>...)".
			pattern = LeadingNamedGroupRegex.Replace(pattern, match => "");
			var results = new List<string>();
			var i = pattern.Length - 1;
			var quantifier = Quantifier.TryCreate(pattern, i);
			if (includeWhole || (quantifier != null && quantifier.IsBraced)) {
				results.Add(ApplyGroupPrefix(pattern, prefixMatch));
			}
			while (i >= 0) {
				if (IsEscaped(pattern, i)) {
					i -= 2;
				}
				else {
					if (quantifier != null) {
						// The tracked quantifier belongs to the element ending at i, so the scan
						// jumps to the last character of the element it quantifies.
						i = quantifier.StartIndex - 1;
					}
					if (IsEscaped(pattern, i)) {
						i -= 2;
					}
					else if (pattern[i] == ')') {
						var groupStart = FindOpeningBracket(pattern, i) + 1;
						var groupVariants = ExpandGroup(pattern, quantifier, groupStart, i);
						// Moves to the character just before the group's '(' so that the next
						// prefix excludes the whole group.
						i = groupStart - 2;
						var prefixed = ArrayUtils.ConvertAll(groupVariants, variant => ApplyGroupPrefix(variant, prefixMatch));
						results.AddRange(prefixed);
					}
					else {
						if (pattern[i] == ']') {
							i = FindOpeningBracket(pattern, i) - 1;
						}
						else { i--; }
					}
				}
				if (i >= 0) {
					var previous = Quantifier.TryCreate(pattern, i);
					// A pattern whose last element is optional already matches everything its
					// shorter prefix matches, so that prefix is skipped unless the element before
					// it carries a braced quantifier. For "ab?" only "ab?" is produced, not "a".
					var skip = quantifier != null && !quantifier.IsRequired && (previous == null || !previous.IsBraced);
					if (!skip) {
						pattern = pattern.Substring(0, i + 1);
						results.Add(ApplyGroupPrefix(pattern, prefixMatch));
					}
					quantifier = previous;
				}
			}
			return NormalizeAll(results);
		}
		private static string ApplyGroupPrefix(string pattern, Match prefixMatch) {
			if (prefixMatch.Success) { return WrapInGroup(prefixMatch.Value + pattern); }
			return pattern;
		}
		private static string WrapInGroup(string pattern) {
			return string.Concat("(", pattern, ")");
		}
		/// <summary>
		/// Builds variants that end inside the group: the text before '(' followed by each prefix
		/// of the inner text. When the quantifier allows repeats, a copy of the full group with a
		/// reduced count is placed in front of the prefix. For example, "a(bc)*" yields "a(bc)*b".
		/// </summary>
		private static string[] ExpandGroup(string pattern, Quantifier quantifier, int groupStart, int groupEnd) {
			var inner = pattern.Substring(groupStart, groupEnd - groupStart);
			var head = pattern.Substring(0, groupStart - 1);
			var namedMatch = NamedGroupRegex.Match(inner);
			var hasName = namedMatch.Success;
			var innerVariants = ExpandAlternatives(inner, false);
			if (quantifier != null && quantifier.AllowsRepeat) {
				quantifier = ReduceQuantifier(quantifier, hasName);
				var grouped = head + string.Format("({0}){1}", inner, quantifier.ToString());
				if (!hasName) {
					return PrependPrefix(grouped, innerVariants);
				}
				var results = new List<string>();
				// With a named group, the repeated full copies drop the name, so the capture name
				// appears only in the partial copy. Variants with zero full copies are added
				// separately, because the reduced minimum here is 1.
				var unnamed = NamedGroupRegex.Replace(inner, match => "");
				var unnamedVariants = ExpandAlternatives(unnamed, false);
				grouped = head + string.Format("({0}){1}", unnamed, quantifier.ToString());
				results.AddRange(PrependPrefix(grouped, unnamedVariants));
				results.AddRange(PrependPrefix(head, innerVariants));
				return results.ToArray();
			}
			else {
				return PrependPrefix(head, innerVariants);
			}
		}
		private static string[] PrependPrefix(string prefix, List<string> variants) {
			return ArrayUtils.ConvertAll(variants, variant => prefix + variant);
		}
		/// <summary>
		/// Works on a copy, so the caller's quantifier is unchanged. The minimum becomes 1 for
		/// named groups and 0 otherwise.
		/// </summary>
		private static Quantifier ReduceQuantifier(Quantifier quantifier, bool hasName) {
			var reduced = new Quantifier(quantifier);
			reduced.Minimum = hasName ? 1 : 0;
			if (reduced.Maximum != int.MaxValue) {
				// This is used to get rid of the group matching making a second variant of regex which doesn't have a lookup for the group.
				// But we can only do this if the amount is not infinite which would make the results null and cause an infinite recursion
				reduced.Maximum--;
			}
			return reduced;
		}
		/// <summary>
		/// Walks left from a ')', ']' or '}', counting nested brackets of the same kind and
		/// skipping escaped characters together with their backslash. Returns -1 if no matching
		/// opener is found.
		/// </summary>
		private static int FindOpeningBracket(string pattern, int closeIndex) {
			var close = pattern[closeIndex];
			var open = close == ')' ? '(' : (close == ']' ? '[' : (close == '}' ? '{' : '\0'));
			var index = closeIndex - 1;
			var depth = 1;
			while (index >= 0) {
				if (IsEscaped(pattern, index)) {
					index--;
				}
				else if (pattern[index] == close) {
					depth++;
				}
				else {
					if (pattern[index] == open) {
						depth--;
						if (depth == 0) {
							return index;
						}
					}
				}
				index--;
			}
			return -1;
		}
		private static List<string> NormalizeAll(List<string> patterns) {
			var results = new List<string>();
			foreach (var pattern in patterns) {
				results.AddRange(Normalize(pattern));
			}
			return results;
		}
		/// <summary>
		/// Returns a single pattern whose trailing valid brace quantifier has its minimum capped at
		/// 1, looking inside one enclosing named group if present. For example, "a{3,5}" becomes
		/// "a{1,5}" and "a{3}" becomes "a{1,3}".
		/// </summary>
		private static List<string> Normalize(string pattern) {
			var results = new List<string>();
			var wrapped = false;
			if (IsWrappedNamedGroup(pattern)) {
				pattern = pattern.Substring(1, pattern.Length - 2);
				wrapped = true;
			}
			var quantifier = Quantifier.TryCreate(pattern, pattern.Length - 1);
			if (quantifier != null && quantifier.IsBraceQuantifier && quantifier.IsValid) {
				quantifier.Minimum = Math.Min(1, quantifier.Minimum);
				pattern = pattern.Substring(0, quantifier.StartIndex) + quantifier.ToString();
			}
			if (wrapped) {
				pattern = WrapInGroup(pattern);
			}
			results.Add(pattern);
			return results;
		}
		/// <summary>
		/// True only when a single pair of parentheses encloses the whole text and the text after
		/// the '(' starts with a named-group marker.
		/// </summary>
		private static bool IsWrappedNamedGroup(string pattern) {
			if (string.IsNullOrEmpty(pattern)) { return false; }
			var match = LeadingNamedGroupRegex.Match(pattern.Substring(1));
			return pattern[pattern.Length - 1] == ')' && FindOpeningBracket(pattern, pattern.Length - 1) == 0 && match.Success;
		}
		private static void AnchorAll(List<string> patterns) {
			for (int i = 0; i < patterns.Count; i++) {
				patterns[i] = string.Format("^{0}$", patterns[i]);
			}
		}
		
		/// <summary>
		/// A character is escaped when an odd number of backslashes come directly before it. In
		/// "a\\|" the '|' follows two backslashes, so it is not escaped.
		/// </summary>
		private static bool IsEscaped(string pattern, int index) {
			var i = index - 1;
			for (; i >= 0; i--) {
				if (pattern[i] != '\\') {
					break;
				}
			}
			var backslashes = index - i - 1;
			return backslashes % 2 == 1;
		}
		
		/// <summary>
		/// Parses the quantifier that ends at a given index into a count range, Minimum to Maximum,
		/// with int.MaxValue meaning unbounded. StartIndex is the quantifier's first character.
		/// </summary>
		class Quantifier {
			const char LazyMarker = '?';
			char symbol;
			public int Minimum;
			public int Maximum;
			public int StartIndex;
			public bool IsLazy;
			public Quantifier(string pattern, int index) {
				// A '?' that follows another quantifier character marks it as lazy, as in "*?", so
				// parsing continues one character to the left.
				if (IsLazyMarkerAt(pattern, index)) {
					IsLazy = true;
					index--;
				}
				symbol = pattern[index];
				if (IsBraceQuantifier) {
					StartIndex = FindOpeningBracket(pattern, index);
					if (StartIndex >= 0) {
						var body = pattern.Substring(StartIndex + 1, index - StartIndex - 1);
						var comma = body.IndexOf(',');
						if (comma >= 0) {
							// A missing or unparsable upper bound, as in "{2,}", means unbounded.
							// An unparsable minimum is left at 0 by TryParse.
							int.TryParse(body.Substring(0, comma).Trim(), out Minimum);
							if (!int.TryParse(body.Substring(comma + 1).Trim(), out Maximum)) {
								Maximum = int.MaxValue;
							}
						}
						else {
							int.TryParse(body.Trim(), out Minimum);
							Maximum = Minimum;
						}
					}
				}
				else {
					// '+' is 1 to unbounded, '*' is 0 to unbounded, and '?' is 0 to 1.
					Maximum = (symbol == '+' || symbol == '*') ? int.MaxValue : 1;
					Minimum = symbol == '+' ? 1 : 0;
					StartIndex = index;
				}
			}
			public Quantifier(Quantifier other) {
				symbol = other.symbol;
				Minimum = other.Minimum;
				Maximum = other.Maximum;
				StartIndex = other.StartIndex;
				IsLazy = other.IsLazy;
			}
			private static readonly char[] QuantifierChars = new[] { '?', '*', '+', '}' };
			public static Quantifier TryCreate(string pattern, int index) {
				if (!IsQuantifierAt(pattern, index)) { return null; }
				return new Quantifier(pattern, index);
			}
			public static bool IsQuantifierAt(string pattern, int index) {
				return index >= 0 && !RegexExpander.IsEscaped(pattern, index) && ArrayUtils.Contains(QuantifierChars, pattern[index]);
			}
			public static bool IsLazyMarkerAt(string pattern, int index) {
				return pattern[index] == '?' && IsQuantifierAt(pattern, index - 1);
			}
			/// <summary>
			/// False when no '{' was found (StartIndex is -1) or when the maximum is 0.
			/// </summary>
			public bool IsValid { get { return StartIndex >= 0 && Maximum > 0; } }
			public bool IsBraced { get { return IsBraceQuantifier; } }
			public bool IsBraceQuantifier { get { return symbol == '}'; } }
			public bool AllowsRepeat { get { return Maximum > 1; } }
			public bool IsRequired { get { return Minimum > 0; } }
			/// <summary>
			/// Writes the shortest form of the range: 2..5 gives "{2,5}", 2..unbounded gives
			/// "{2,}", and 3..3 gives "{3}". The range 1..1 gives an empty string with no lazy
			/// marker.
			/// </summary>
			public override string ToString() {
				string result;
				if (Minimum == 1 && Maximum == 1) {
					return string.Empty;
				}
				else {
					if (Minimum == 1 && Maximum == int.MaxValue) {
						result = "+";
					}
					else {
						if (Minimum == 0 && Maximum == int.MaxValue) {
							result = "*";
						}
						else {
							if (Minimum == 0 && Maximum == 1) {
								result = "?";
							}
							else {
								var comma = Minimum < Maximum ? "," : string.Empty;
								var upper = Maximum == int.MaxValue || Maximum == Minimum ? string.Empty : Maximum.ToString();
								result = string.Format("{{{0}{1}{2}}}", Minimum, comma, upper);
							}
						}
					} 
				}
				return result + (IsLazy ? '?'.ToString() : string.Empty);
			}
		}
	}
}
