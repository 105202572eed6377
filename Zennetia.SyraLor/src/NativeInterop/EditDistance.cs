/*
 * Computes edit distances between strings, or between space-separated word lists, with options to
 * drop punctuation, require equal first characters, count adjacent swaps as one edit and, when the
 * IgnoreCase bit is set, allow ASCII digits only to match exactly. Compute picks a method: a full
 * two- or three-row dynamic-programming table, or a band of 2*max+1 diagonals when a limit is
 * given and string2 is long enough. The incremental path lets callers feed both strings in pieces.
 * Each call takes an IncrementalState and returns a new one; that state carries the band rows,
 * trailing text windows and a live window of band indices, and the returned state is passed to the
 * next call. LevenshteinDoMatch fills one band cell at a time and narrows the window when edge
 * cells exceed the limit.
 */
using System;
using System.Linq;
using Zennetia.SyraLor;

namespace NativeInterop
{
	internal partial class EditDistance
	{
		/// <summary>
		/// Costs at or above this mark a cell that cannot be reached. It equals
		/// floor(Int32.MaxValue / 2), so adding the small per-step costs to it cannot overflow;
		/// that is why tests use &gt;= rather than ==.
		/// </summary>
		private const int Infinity = 1073741823;

		/// <summary>
		/// Same value as the -1 that the methods here return when there is no match within the
		/// limit.
		/// </summary>
		internal const int NoMatch = -1;

		/// <summary>
		/// Passes -1 as the limit, which the overload below treats as no limit.
		/// </summary>
		public static int
		Compute(
			string string1,
			string string2,
			Zennetia.SyraLor.MathUtil.EditDistanceOptions options
		)
		{
			return
				Compute(
					string1,
					string2,
					options,
					-1
				)
			;
		} // End of Compute
		
		/// <summary>
		/// Calculates the edit distance (Levenshtein distance) of two strings.
		/// By default treats each character as equal. Specifing options allows one
		/// to ignore punctuation, require the first characters to match, and consider
		/// transpositions as a single error.
		/// </summary>
		/// <param name="string1">The source string</param>
		/// <param name="string2">The destination string</param>
		/// <param name="options">A set of options specifying how the edit distance is calculated.</param>
		/// <param name="maxEditDistance">The maximum number of operations that can be performed to make the 2 strings equal.</param>
		/// <returns>Returns the number of additions, subtractions, and transormations required
		/// to change string1 to string2, or -1 if no match within maxEditDistance is possible.</returns>		
		public static int
		Compute(
			string string1,
			string string2,
			Zennetia.SyraLor.MathUtil.EditDistanceOptions options,
			int maxEditDistance
		)
		{
			// Null is treated as empty, so neither string is ever dereferenced as null below.
			if (string1 == null)
				string1 = string.Empty;
			if(string2 == null)
				string2 = string.Empty;

			// Both strings keep only the characters for which char.IsPunctuation is false, so the
			// length and first-character checks below see the stripped strings.
			if ((options & Zennetia.SyraLor.MathUtil.EditDistanceOptions.IgnorePunctuation) != 0)
			{
				string1 = 
					new string(
						Zennetia.SyraLor.ArrayUtils.FindAll(
							string1.ToCharArray(),
							new Predicate<char>(
								delegate(char c)
								{
									return !char.IsPunctuation(c);
								}
							)
						)
					);
					
				string2 =
					new string(
						Zennetia.SyraLor.ArrayUtils.FindAll(
							string2.ToCharArray(),
							new Predicate<char>(
								delegate(char c)
								{
									return !char.IsPunctuation(c);
								}
							)
						)
					);
			}

			// Memory allocation is absolutely necessary so this is used to
			// return early without any unneccesary work if a match is not possible.
			if ((options & Zennetia.SyraLor.MathUtil.EditDistanceOptions.RequireFirstCharacterMatch) != 0)
			{
				// Two empty strings also fail this test, because there is no first character to
				// compare.
				if(
					string1.Length == 0
					|| string2.Length == 0
					|| string1[0] != string2[0]
				)
				{
					return -1;
				}
			}
			// Each insertion or deletion changes the length by one, so the length difference is a
			// lower bound. Example: "kitten" against "sit" with max 2 differs by 3 and returns -1
			// without allocating.
			if (maxEditDistance >= 0
				&& Math.Abs(string1.Length - string2.Length) > maxEditDistance)
			{
				return -1;
			}
			// This is reached only when the length test passed, so with a limit the other length
			// is already within it.
			if (string1.Length == 0)
				return string2.Length;
			if (string2.Length == 0)
				return string1.Length;

			// The IgnoreCase bit is what turns on strict digit handling in every method called
			// below.
			var strictDigits
				= ((Int32) options & (Int32) Zennetia.SyraLor.MathUtil.EditDistanceOptions.IgnoreCase) > 0;
			int distance = 0;
			// The band needs string2 to be at least 2*max+1 long, e.g. max 2 needs five
			// characters; otherwise a full table is used.
			if (maxEditDistance > 0
				&& maxEditDistance * 2 + 1 <= string2.Length)
			{
				if ((options & Zennetia.SyraLor.MathUtil.EditDistanceOptions.AllowTranspositions) != 0)
					distance = DamerauLevenshtein(string1, string2, maxEditDistance, strictDigits);
				else
					distance = Levenshtein(string1, string2, maxEditDistance, strictDigits);
			}
			else
			{
				// If maxError is zero, then we're just checking if the strings are equal.
				if (maxEditDistance == 0)
				{
					// Plain ordinal comparison, without the digit rules.
					if (string1 != string2)
						return -1;
					return 0;
				}

				if ((options & Zennetia.SyraLor.MathUtil.EditDistanceOptions.AllowTranspositions) != 0)
					distance = DamerauLevenshtein(string1, string2, strictDigits);
				else
					distance = Levenshtein(string1, string2, strictDigits);
			}
			// A -1 from the full Damerau-Levenshtein method passes through unchanged, since it is
			// below both tests. With a negative limit any finite distance is returned.
			if (distance >= Infinity
				|| (maxEditDistance > 0 && distance > maxEditDistance)
			)
			{
				return -1;
			}
			return distance;
		} // End of Compute

		/// <summary>
		/// Keeps two rows of n+1 cells, one row per string1 character and one column per string2
		/// character. d[oOffset + j] is the cost of turning the first il characters of string1 into
		/// the first j of string2. The last cell may be at or above Infinity when digits block
		/// every path; Compute maps that to -1.
		/// </summary>
		private static int
		Levenshtein(
			string string1,
			string string2,
			Boolean strictDigits
		)
		{
			var m = string1.Length;
			var n = string2.Length;
			var d = new Int32[(n + 1) * 2];

			for(var i = 1; i <= n; ++i)
			{
				// Row 0 costs j insertions. A digit in string2 cannot be inserted under strict
				// digits, so its cell and every later cell in the row (Infinity + 1, + 2, ...)
				// stay at or above Infinity.
				d[i] = !strictDigits || !IsDigit(string2[i - 1])
					? d[i - 1] + 1
					: Infinity
					;
			}

			Int32 dOffset = 0, oOffset = 0;

			// Start looping through the strings and evaluating the cost.
			for (var il = 1; il <= m; ++il)
			{
				// The two rows alternate: il = 1 writes at n+1 and reads row 0 at 0, and il = 2
				// writes at 0 and reads at n+1.
				dOffset = ((il + 1) & 1) * (n + 1);
				oOffset = (il & 1) * (n + 1);

				// Column 0 costs il deletions, blocked once a string1 digit must be deleted.
				d[oOffset] = !strictDigits || !IsDigit(string1[il - 1])
					? d[dOffset] + 1
					: Infinity
					;

				for (var jl = 1; jl <= n; ++jl)
				{
					// Digits can only be matched exactly.
					var shouldDoAltCalc = strictDigits
						&& 	(
								IsDigit(string1[il - 1])
								|| IsDigit(string2[jl - 1])
							)
						;

					var cost = 0;
					if (string1[il - 1] == string2[jl - 1])
					{
						// Equal digits must pair with each other, so the cell takes the diagonal
						// value alone.
						if (shouldDoAltCalc)
						{
							d[oOffset + jl] = d[dOffset + jl - 1];
							continue;
						}
						cost = 0;
					}
					else
					{
						// A mismatch involving a digit gets no substitution. Deleting the string1
						// character comes from the row above and inserting the string2 character
						// comes from the left; each is barred when that character is a digit. The
						// third argument only fills Min.
						if (shouldDoAltCalc)
						{
							d[oOffset + jl] = Min(
								IsDigit(string1[il - 1]) ? Infinity : d[dOffset + jl] + 1,
								IsDigit(string2[jl - 1]) ? Infinity : d[oOffset + jl - 1] + 1,
								Infinity
							);
							continue;
						}
						cost = 1;
					}
					
					d[oOffset + jl] = Min(
						d[dOffset + jl] + 1,
						d[oOffset + jl - 1] + 1,
						d[dOffset + jl - 1] + cost
					);
				}
			}

			return d[oOffset + n];
		}
		
		/// <summary>
		/// Stores only diagonals within maxEditDistance of the main one. In row il, band index
		/// newIndex stands for column jl = il - max + newIndex, so newIndex == max is the main
		/// diagonal. The above neighbour is newIndex + 1 in the previous row, the diagonal is
		/// newIndex, and the left is newIndex - 1 in the same row. Compute only calls this with a
		/// length difference of at most max and string2 at least 2*max+1 long.
		/// </summary>
		private static int
		Levenshtein(
			string string1,
			string string2,
			Int32 maxEditDistance,
			Boolean strictDigits
		)
		{
			// We're only interested in the difference between two strings across a max edit distance.
			// Therefore we need to calculate an upper band of 2*max+1 to check if the difference in any diagonal
			// is ever greater than max.
			var bandMax = maxEditDistance * 2 + 1;
			// Two rows of the band, used alternately as in the full method.
			var band = new Int32[bandMax * 2];

			// Initialize the first row
			for(var i = maxEditDistance + 1; i < bandMax; i++)
			{
				// Row 0 holds column i - max at index i. Index max is column 0 with cost 0, and
				// later indices add one insertion each. string2 is long enough for these reads.
				band[i] = !strictDigits || !IsDigit(string2[i - (maxEditDistance) - 1])
					? band[i - 1] + 1
					: Infinity
					;
			}
			var deltaHorizontal = string2.Length - string1.Length + maxEditDistance;
			Int32 dOffset = 0, oOffset = 0;

			// Start looping through the strings and evaluating the cost for each row.
			for (var il = 1; il <= string1.Length; ++il)
			{
				dOffset = ((il + 1) & 1) * bandMax;
				oOffset = (il & 1) * bandMax;

				// Adjust the position of the bottom left corner of the band based off it's position in the table
				var trueIndex = il - maxEditDistance;
				var trueIndexMax = il + maxEditDistance;
				// Column 0 stays inside the band only while il <= max, at index max - il. Example:
				// max 2, il 1 writes index 1 from index 2 of row 0, giving 1.
				if(il <= maxEditDistance)
				{
					band[oOffset + maxEditDistance - il] =
						!strictDigits || !IsDigit(string1[il - 1])
							? band[dOffset + maxEditDistance - il + 1] + 1
							: Infinity
							;
				}
				
				for (var jl = Math.Max(trueIndex, 1); jl <= Math.Min(trueIndexMax, string2.Length); ++jl)
				{
					// Example: max 1, il 3 visits jl 2 to 4 at band indices 0 to 2.
					var newIndex = jl - trueIndex;

					// Digits can only be matched exactly.
					var shouldDoAltCalc = 	strictDigits
											&& 	(
													IsDigit(string1[il - 1])
													|| IsDigit(string2[jl - 1])
												)
					;

					var cost = 0;
					if (string1[il - 1] == string2[jl - 1])
					{
						if (shouldDoAltCalc)
						{
							band[oOffset + newIndex] = band[dOffset + newIndex];
							continue;
						}
						cost = 0;
					}
					else
					{
						if (shouldDoAltCalc)
						{
							// Edge indices have no neighbour inside the band, so that path counts
							// as Infinity.
							band[oOffset + newIndex] = Min(
								newIndex == bandMax - 1 || IsDigit(string1[il - 1]) ? Infinity : band[dOffset + newIndex + 1] + 1,
								newIndex == 0 || IsDigit(string2[jl - 1]) ? Infinity : band[oOffset + newIndex - 1] + 1,
								Infinity
							);
							continue;
						}
						cost = 1;
					}

					// Index 0 has no left neighbour in the band and index bandMax - 1 has no
					// neighbour above, so each edge takes the minimum of two terms.
					if (newIndex == 0)
					{
						band[oOffset + newIndex] = Math.Min(band[dOffset + newIndex + 1] + 1, band[dOffset + newIndex] + cost);
					}
					else if (newIndex == bandMax - 1)
					{
						band[oOffset + newIndex] = Math.Min(band[oOffset + newIndex - 1] + 1, band[dOffset + newIndex] + cost);
					}
					else
					{
						band[oOffset + newIndex] = Min(
							band[dOffset + newIndex + 1] + 1,
							band[oOffset + newIndex - 1] + 1,
							band[dOffset + newIndex] + cost
						);
					}
				}
			}
			// deltaHorizontal is the band index of the cell for all of string1 against all of
			// string2. Example: m 5, n 6, max 2 gives 3.
			return band[oOffset + deltaHorizontal];
		}

		/// <summary>
		/// Same recurrence as Levenshtein plus an adjacent swap counted as one edit. It keeps three
		/// rows so the cell two rows back is available.
		/// </summary>
		private static int
		DamerauLevenshtein(
			string string1,
			string string2,
			Boolean strictDigits
		)
		{
			var m = string1.Length;
			var n = string2.Length;
			var d = new Int32[(n + 1) * 3];

			for(var i = 1; i <= n; ++i)
			{
				d[i] = !strictDigits || !IsDigit(string2[i - 1])
					? d[i - 1] + 1
					: Infinity
					;
			}

			// Row 0 sits at slot 0 and the first computed row is written to slot n+1.
			Int32 dOffset = 0, oOffset = n + 1;

			var previousMax = 0;

			// Start looping through the strings and evaluating the cost.
			for (var il = 1; il <= m; ++il)
			{
				d[oOffset] = !strictDigits || !IsDigit(string1[il - 1])
					? d[dOffset] + 1
					: Infinity
					;

				for (var jl = 1; jl <= n; ++jl)
				{
					// Digits can only be matched exactly.
					var shouldDoAltCalc = strictDigits
						&& 	(
								IsDigit(string1[il - 1])
								|| IsDigit(string2[jl - 1])
							)
						;

					var cost = 0;
					if (string1[il - 1] == string2[jl - 1])
					{
						if (shouldDoAltCalc)
						{
							d[oOffset + jl] = d[dOffset + jl - 1];
							continue;
						}
						cost = 0;
					}
					else
					{
						if (shouldDoAltCalc)
						{
							d[oOffset + jl] = Min(
								IsDigit(string1[il - 1]) ? Infinity : d[dOffset + jl] + 1,
								IsDigit(string2[jl - 1]) ? Infinity : d[oOffset + jl - 1] + 1,
								Infinity
							);
							continue;
						}
						cost = 1;
					}
					
					d[oOffset + jl] = Min(
						d[dOffset + jl] + 1,
						d[oOffset + jl - 1] + 1,
						d[dOffset + jl - 1] + cost
					);

					// DamerauLevenshtein transposition.
					if (	il > 1 && jl > 1 && string1[il - 1] == string2[jl - 2]
							&& string1[il - 2] == string2[jl - 1]
							&& cost != 0
					)
					{
						if (
							!strictDigits
	                    	|| (!IsDigit(string1[il - 1])
	                    		&& !IsDigit(string1[il - 2])
	                    		&& !IsDigit(string2[jl - 1])
	                    		&& !IsDigit(string2[jl - 2])
	                    		)
	                    	)
						{
							// previousMax is the row two back, so this reads cell (il - 2, jl -
							// 2); cost is 1 here. Example: "ab" against "ba" gives 1 instead of 2.
							d[oOffset + jl] = Math.Min(d[oOffset + jl], d[previousMax + jl - 2] + cost);
						}
					}
				}

				previousMax = dOffset;
				dOffset = oOffset;
				// The slots rotate: rows 1, 2, 3, 4 go to n+1, 2(n+1), 0, n+1, so the last three
				// rows are always kept.
				oOffset = (il % 3 == 2) ? 0 : oOffset + n + 1;
			}

			// After the rotation dOffset points at the last row written.
			var ret = d[dOffset + n];
			return ret < Infinity
				? ret
				: -1;
		}
		
		/// <summary>
		/// Banded form of the three-row method, with the same band indexing as the banded
		/// Levenshtein.
		/// </summary>
		private static int
		DamerauLevenshtein(
			string string1,
			string string2,
			Int32 maxEditDistance,
			Boolean strictDigits
		)
		{
			// We're only interested in the difference between two strings across a max edit distance.
			// Therefore we need to calculate an upper band of 2*max+1 to check if the difference in any diagonal
			// is ever greater than max.
			var bandMax = maxEditDistance * 2 + 1;
			var band = new Int32[bandMax * 3];

			// Initialize the first row
			for(var i = maxEditDistance + 1; i < bandMax; i++)
			{
				band[i] = !strictDigits || !IsDigit(string2[i - (maxEditDistance) - 1])
					? band[i - 1] + 1
					: Infinity
					;
			}
			var deltaHorizontal = string2.Length - string1.Length + maxEditDistance;
			Int32 dOffset = 0, oOffset = bandMax;

			var previousMax = 0;

			// Start looping through the strings and evaluating the cost for each row.
			for (var il = 1; il <= string1.Length; ++il)
			{
				// Adjust the position of the bottom left corner of the band based off it's position in the table
				var trueIndex = il - maxEditDistance;
				var trueIndexMax = il + maxEditDistance;
				if(il <= maxEditDistance)
				{
					band[oOffset + maxEditDistance - il] =
						!strictDigits || !IsDigit(string1[il - 1])
							? band[dOffset + maxEditDistance - il + 1] + 1
							: Infinity
							;
				}
				
				for (var jl = Math.Max(trueIndex, 1); jl <= Math.Min(trueIndexMax, string2.Length); ++jl)
				{
					var newIndex = jl - trueIndex;

					// Digits can only be matched exactly.
					var shouldDoAltCalc = 	strictDigits
											&& 	(
													IsDigit(string1[il - 1])
													|| IsDigit(string2[jl - 1])
												)
					;

					var cost = 0;
					if (string1[il - 1] == string2[jl - 1])
					{
						if (shouldDoAltCalc)
						{
							band[oOffset + newIndex] = band[dOffset + newIndex];
							continue;
						}
						cost = 0;
					}
					else
					{
						if (shouldDoAltCalc)
						{
							band[oOffset + newIndex] = Min(
								newIndex == bandMax - 1 || IsDigit(string1[il - 1]) ? Infinity : band[dOffset + newIndex + 1] + 1,
								newIndex == 0 || IsDigit(string2[jl - 1]) ? Infinity : band[oOffset + newIndex - 1] + 1,
								Infinity
							);
							continue;
						}
						cost = 1;
					}

					if (newIndex == 0)
					{
						band[oOffset + newIndex] = Math.Min(band[dOffset + newIndex + 1] + 1, band[dOffset + newIndex] + cost);
					}
					else if (newIndex == bandMax - 1)
					{
						band[oOffset + newIndex] = Math.Min(band[oOffset + newIndex - 1] + 1, band[dOffset + newIndex] + cost);
					}
					else
					{
						band[oOffset + newIndex] = Min(
							band[dOffset + newIndex + 1] + 1,
							band[oOffset + newIndex - 1] + 1,
							band[dOffset + newIndex] + cost
						);
					}
					
					// DamerauLevenshtein transposition.
					if (	il > 1
							&& jl > 1
							&& string1[il - 1] == string2[jl - 2]
							&& string1[il - 2] == string2[jl - 1]
							&& cost != 0
					)
					{
						if (
								!strictDigits
		                    	|| 	(
										!IsDigit(string1[il - 1])
		                    			&& !IsDigit(string1[il - 2])
		                    			&& !IsDigit(string2[jl - 1])
		                    			&& !IsDigit(string2[jl - 2])
		                    	)
		                    )
						{
							// Moving back two rows and two columns keeps the same band index, so
							// band[previousMax + newIndex] is cell (il - 2, jl - 2).
							band[oOffset + newIndex] = Math.Min(band[oOffset + newIndex], band[previousMax + newIndex] + cost);
						}
					}
				}

				previousMax = dOffset;
				dOffset = oOffset;
				oOffset = (il % 3 == 2) ? 0 : oOffset + bandMax;
			}
			// Unreachable cells are above the limit too, so they also return -1.
			var ret = band[dOffset + deltaHorizontal];
			return ret <= maxEditDistance
				? ret
				: -1;
		}
		
		/// <summary>
		/// The Damerau-Levenshtein (optimal string alignment) distance of two sequences, elements
		/// compared with Equals; -1 when it is above maxEditDistance (a negative maximum means no
		/// limit).
		/// </summary>
		private static Int32
		DamerauLevenshtein<T>(
			T[] sequence1,
			T[] sequence2,
			Int32 maxEditDistance
		)
		{
			var n = sequence1.Length;
			var m = sequence2.Length;
			// Full (n+1)×(m+1) table. Elements are compared with the static Equals, so for word
			// arrays one edit is a whole word.
			var d = new int[n + 1, m + 1];
			for (var i = 0; i <= n; i++)
				d[i, 0] = i;
			for (var j = 0; j <= m; j++)
				d[0, j] = j;
			for (var i = 1; i <= n; i++)
			{
				for (var j = 1; j <= m; j++)
				{
					var cost = Equals(sequence1[i - 1], sequence2[j - 1]) ? 0 : 1;
					var best = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
					if (i > 1 && j > 1
						&& Equals(sequence1[i - 1], sequence2[j - 2])
						&& Equals(sequence1[i - 2], sequence2[j - 1]))
					{
						best = Math.Min(best, d[i - 2, j - 2] + 1);
					}
					d[i, j] = best;
				}
			}
			var distance = d[n, m];
			if (maxEditDistance >= 0 && distance > maxEditDistance)
				return -1;
			return distance;
		}

		/// <summary>
		/// prefixMatch chooses right-aligned matching where the last word may be a partial word;
		/// otherwise the plain word distance is used.
		/// </summary>
		internal static Int32
		WordEditDistance(
			string string1,
			string string2,
			Int32 maxEditDistance,
			Boolean prefixMatch
		)
		{
			if (prefixMatch)
				return LevenshteinWordMatch(string1, string2, maxEditDistance);
			return WordEditDistance(string1, string2, maxEditDistance);
		}

		/// <summary>
		/// Tries each haystack word that starts with the needle's last word as the end of the
		/// match, and keeps the smallest qualifying distance or -1. Example: "new yo" against "new
		/// york city" with max 1 matches at "york" with distance 0.
		/// </summary>
		private static Int32
		LevenshteinWordMatch(
			string string1,
			string string2,
			Int32 maxEditDistance
		)
		{
			var needle = string1.Split(' ');
			var haystack = string2.Split(' ');
			// The candidate end positions are the needle's word count plus or minus max, clamped
			// to 1 and to the haystack size, so haystack[i - 1] stays in range.
			var overWordBoundaryTolerance = Math.Min(haystack.Length, needle.Length + maxEditDistance);
			var underWordBoundaryTolerance = Math.Max(1, needle.Length - maxEditDistance);

			// Right align so we can look for partials.
			var min = -1;
			var lastWord = needle[needle.Length - 1];
			for (var i = underWordBoundaryTolerance; i <= overWordBoundaryTolerance; i++)
			{
				// lastWord was read before the loop, so each candidate is tested against the
				// original partial word even though the needle's last entry is overwritten below.
				if (haystack[i - 1].StartsWith(lastWord, StringComparison.Ordinal))
				{
					// Since we're finding how many characters to match / edit distance, then we should match the whole word.
					needle[needle.Length - 1] = haystack[i - 1];

					// The needle is compared with the haystack words up to and including the
					// matched word.
					var newHaystack = ArrayUtils.SubArray(haystack, 0, i);

					var distance = DamerauLevenshtein<string>(needle, newHaystack, maxEditDistance);

					if (distance != -1)
					{
						// This keeps the smallest of the distances that qualified.
						if (min == -1 || distance < min)
						{
							min = distance;
						}
					}
				}
			}

			return min;
		}
		
		/// <summary>
		/// Splits on single spaces, so repeated spaces produce empty words that count as words.
		/// </summary>
		internal static Int32
		WordEditDistance(
			string string1,
			string string2,
			Int32 maxEditDistance
		)
		{
			var needle = string1.Split(' ');
			var haystack = string2.Split(' ');
			return DamerauLevenshtein<string>(needle, haystack, maxEditDistance);
		}

		/// <summary>
		/// Starts a new incremental computation from a fresh band state with no flags.
		/// </summary>
		internal static IncrementalState
		ComputeIncremental(
			String string1,
			String string2,
			MathUtil.EditDistanceOptions options,
			Int32 maxEditDistance
		)
		{
			return ComputeIncremental(
				string1,
				string2,
				options,
				Zennetia.SyraLor.MathUtil.EditDistanceFlags.None,
				IncrementalState.CreateWithBand(maxEditDistance)
			);
		}

		/// <summary>
		/// Appends string1 and string2 to the text already in state and returns a new state for the
		/// next call. The state must be valid and AllowTranspositions must be set. With
		/// String1MustMatchFull, only empty string1 increments are accepted.
		/// </summary>
		internal static IncrementalState
		ComputeIncremental(
			String string1,
			String string2,
			MathUtil.EditDistanceOptions options,
			MathUtil.EditDistanceFlags flags,
			IncrementalState state
		)
		{
			if (!state.IsValid)
			{
				throw new InvalidOperationException(
						"Must not call IncrementalEditDistance when there's no possibility of " +
						"success. Verify state.IsValid before calling."
					);
			}

            // prefix checking is currently only implemented for string 2.
            if ((flags & MathUtil.EditDistanceFlags.String1MustMatchFull) != 0
                && string1 != null
                && string1.Length > 0)
            {
                throw new InvalidOperationException(
                    "Only string 2 increments are currently supported when " +
                        "requiring an exact match."
                );
            }

			if (string1 == null)
				string1 = string.Empty;
			if (string2 == null)
				string2 = string.Empty;

			if ((options & Zennetia.SyraLor.MathUtil.EditDistanceOptions.IgnorePunctuation) != 0)
			{
				string1 =
					new string(
						Zennetia.SyraLor.ArrayUtils.FindAll(
							string1.ToCharArray(),
							new Predicate<char>(
								delegate(char c)
								{
									return !char.IsPunctuation(c);
								}
							)
						)
					);

				string2 =
					new string(
						Zennetia.SyraLor.ArrayUtils.FindAll(
							string2.ToCharArray(),
							new Predicate<char>(
								delegate(char c)
								{
									return !char.IsPunctuation(c);
								}
							)
						)
					);
			}

			// Preemptive bail out. Prevents memory allocation when we already know a valid match is not possible.
			if ((options & Zennetia.SyraLor.MathUtil.EditDistanceOptions.RequireFirstCharacterMatch) != 0
				&& state.PrefixLength2 == 0)
			{
				// The first-character rule is checked only until some string2 has arrived. After
				// that the first pair has already been judged.
				if (string1.Length > 0 || string2.Length > 0)
				{
					// Throws when string2 arrives before any string1 characters.
					if (string1.Length == 0 && state.PrefixLength1 == 0)
						throw new InvalidOperationException(
							"Must provide non empty initial string 1 increment " +
								"when using MathUtil.EditDistanceOptions.RequireFirstCharacterMatch."
						);
					if (string2.Length > 0)
					{
						// Compares string2[0] with the first string1 character saved in state, or
						// with this call's string1 when none was saved. Example: no earlier text,
						// string1 "ab", string2 "x" returns Impossible.
						if(
							state.PrefixLength1 > 0
							&& state.FirstChar != string2[0]
							|| state.PrefixLength1 == 0
							&& string1[0] != string2[0]
						)
						{
							return IncrementalState.Impossible;
						}
					}
				}
			}

			if ((options & Zennetia.SyraLor.MathUtil.EditDistanceOptions.AllowTranspositions) == 0)
				throw new InvalidOperationException(
						"Can only perform Damerau-Levenshtein distance calculations " +
						"when calculating incremental edit distances. Set MathUtil.EditDistanceOptions.AllowTranspositions" +
						" to true or calculate a non-incremental edit distance."
					);

			// The IgnoreCase bit becomes strictDigits and NoPrefixSearch becomes exact-only
			// matching.
			var results = LevenshteinIncremental(
				string1,
				string2,
				state,
				((Int32) options & (Int32) Zennetia.SyraLor.MathUtil.EditDistanceOptions.IgnoreCase) > 0,
				((Int32) flags & (Int32) Zennetia.SyraLor.MathUtil.EditDistanceFlags.NoPrefixSearch) > 0
			);
			
			// If haven't exhausted need string1 match and options require first match then restore the first character
			// otherwise we'll never end up with a valid match and end up bailing out early.
			if (results.IsValid
				&& (options & Zennetia.SyraLor.MathUtil.EditDistanceOptions.RequireFirstCharacterMatch) != 0
				&& state.PrefixLength1 == 0
				&& string1.Length > 0
			)
			{
				// Saves the first string1 character once, when it first arrives, so the check
				// above can use it later.
				results.FirstChar = string1[0];
			}

			return results;
		}

		/// <summary>
		/// Here rows follow string2 positions and columns follow string1 positions, the reverse of
		/// Compute's banded methods. In the row for string2 position r, band index newIndex is
		/// string1 column r - max + newIndex. Stored rows are recomputed for new string1
		/// characters, then one row is added per new string2 character.
		/// </summary>
		private static IncrementalState
		LevenshteinIncremental(
			string string1,
			string string2,
			IncrementalState state,
			Boolean strictDigits,
			Boolean exactOnly
		)
		{
			// We're only interested in the difference between two strings across a max edit distance.
			// Therefore we need to calculate an upper band of 2*max+1 to check if the difference in any diagonal
			// is ever greater than max.
			var originalMaxError = state.MaxDistance;
			var bandMax = (originalMaxError * 2) + 1;

			// PrefixLength fields hold full lengths, while Text1 and Text2 hold only trailing
			// windows that are trimmed below.
			var result = new IncrementalState
			{
				PrefixLength1 = state.PrefixLength1 + string1.Length,
				PrefixLength2 = state.PrefixLength2 + string2.Length,
				MaxDistance = state.MaxDistance,
				Text1 = state.Text1 + string1,
				Text2 = state.Text2 + string2,
				FirstChar = state.FirstChar
			};

			var bandLow = state.BandLow;
			var bandHigh = state.BandHigh;

			// Calculate the new state of the buffer for the added string1 characters.
			var previousBand = ExtendString1(state, string1, strictDigits, ref bandLow, ref bandHigh);

			var bandStart = result.BandStart;
			// The buffer holds BandStart rows plus two, or plus three once string2 is longer than
			// BandStart. This leaves room for the parent row and the row two back that
			// transpositions read.
			var rowCount = bandStart + (result.PrefixLength2 > bandStart ? 3 : 2);
			var band = new int[bandMax * rowCount];
			// When previousBand is longer than the buffer, only its newest rows are copied.
			var copied = Math.Min(previousBand.Length, band.Length);
			Array.Copy(previousBand, previousBand.Length - copied, band, 0, copied);

			// parentRow is the last copied row. row is the next slot, which wraps to 0 when the
			// copy filled the buffer.
			var parentRow = copied - bandMax;
			var row = copied % band.Length;

			for (var i = 1; i <= string2.Length; i++)
			{
				// An empty live window means no cell can stay within the limit, so the whole match
				// is impossible.
				if (bandLow > bandHigh)
				{
					return IncrementalState.Impossible;
				}

				var diagonal = state.PrefixLength2 + i;

				// Column 0 lies inside the band only while the string2 position is at most max, at
				// index max - diagonal.
				if (diagonal <= originalMaxError)
				{
					// explicitly seeding a new column, since edits can occur outside the band.
					band[row + originalMaxError - diagonal] =
						!exactOnly && (!strictDigits || !IsDigit(string2[i - 1]))
							? band[parentRow + originalMaxError - diagonal + 1] + 1
							: Infinity
							;
				}

				var startIndex = diagonal - originalMaxError;
				var endIndex = diagonal + originalMaxError;

				for (int loopEnd = Math.Min(endIndex, state.PrefixLength1 + string1.Length), j = Math.Max(startIndex, 1); j <= loopEnd; j++)
				{
					// offset + state.Text1.Length turns column j into a 1-based index in the new
					// Text1 window. Example: PrefixLength1 10, window "xyz", j 11 gives index 4,
					// the first new character.
					var offset = j - state.PrefixLength1;

					LevenshteinDoMatch(
						result.Text1,
						result.Text2,
						offset + state.Text1.Length,
						i + state.Text2.Length,
						j,
						diagonal,
						band,
						row,
						originalMaxError,
						strictDigits,
						exactOnly,
						ref bandLow,
						ref bandHigh
					);
				}

				parentRow = row;
				row = (row + bandMax) % band.Length;
			}

			result.BandLow = bandLow;
			result.BandHigh = bandHigh;

			// Keeps BandEnd + 1 and BandStart + 1 trailing characters; the extra one serves the
			// transposition read at index - 2.
			result.Text1 = result.Text1.Substring(Math.Max(0, result.Text1.Length - result.BandEnd - 1));
			result.Text2 = result.Text2.Substring(Math.Max(0, result.Text2.Length - bandStart - 1));

			// Turns the circular buffer into a linear array, oldest row first and newest row last,
			// dropping the oldest row.
			result.CostBand = new int[band.Length - bandMax];
			row = (row + bandMax) % band.Length;
			Array.Copy(band, row, result.CostBand, 0, band.Length - Math.Max(row, bandMax));
			if (row > 0)
				Array.Copy(band, 0, result.CostBand, band.Length - row, row - bandMax);

			// Band index of the cell for all of string1 against all of string2. Example:
			// PrefixLength1 4, PrefixLength2 3, max 2 gives 3.
			var forCommitIndex = result.PrefixLength1 - result.PrefixLength2 + originalMaxError;

            // parentRow is the last row written, or the last copied row when string2 was empty.
            result.ResultDistance = (
                forCommitIndex < result.BandLow
                || forCommitIndex > result.BandHigh
                    ? -1
                    : band[parentRow + forCommitIndex]
            );

            if (result.ResultDistance > result.MaxDistance)
            {
                result.ResultDistance = -1;
            }

			// shift is the first string2 row still stored. Spans ending at or before it are
			// dropped, and an exact-only call records its own span (old length, new length].
			var shift = result.PrefixLength2 - result.BandStart;
            var foundResults = Zennetia.SyraLor.ArrayUtils.FindAll(
				state.Matches,
				new Predicate<Pair<int, int>>(p => p.second > shift)
            );
            
			if (exactOnly && result.PrefixLength2 > shift)
			{
                foundResults = Zennetia.SyraLor.ArrayUtils.Concat(
					foundResults,
					new[]
					{
						new Pair<int, int>(
							state.PrefixLength2,
							result.PrefixLength2
						),
					}
				);
			}

			result.Matches = foundResults;

			FindMinimumCosts(result, forCommitIndex);
			return result;
		}

		/// <summary>
		/// For k &lt;= commitIndex it reads the newest row, which covers string1 columns up to
		/// PrefixLength1. For k &gt; commitIndex it steps back k - commitIndex rows, which lands on
		/// column PrefixLength1 in an earlier string2 row. Example: PrefixLength1 3, PrefixLength2
		/// 5, max 2, k 2 reads row 3, column 3.
		/// </summary>
		private static void
		FindMinimumCosts(
			IncrementalState state,
			Int32 commitIndex
		)
		{
			var bandMax = state.MaxDistance * 2 + 1;
			var lastRow = state.CostBand.Length - bandMax;
			var minCost = -1;
			var firstMinIndex = -1;
			var lastMinIndex = -1;
			var endCost = -1;
			var firstEndRow = 0;
			var lastEndRow = 0;
			// Indices below max - PrefixLength2 would stand for negative columns.
			var start = Math.Max(state.BandLow, state.MaxDistance - state.PrefixLength2);
			var rowCount = state.CostBand.Length / bandMax;

			for (var k = start; k <= state.BandHigh; k++)
			{
				var index = lastRow + k;
				var rowsBack = 0;
				if (k > commitIndex)
				{
					rowsBack = k - commitIndex;
					// Rows that far back are not stored, and larger k would go further back.
					if (rowsBack >= rowCount)
						break;
					index -= rowsBack * bandMax;
					if (index < 0)
						index += state.CostBand.Length;
				}

				var cost = state.CostBand[index];
				if (cost <= state.MaxDistance)
				{
					// k rises, so all newest-row cells come first. firstMinIndex moves only on a
					// strictly lower cost, while lastMinIndex follows every tie.
					if (cost <= minCost || minCost == -1)
					{
						if (k <= commitIndex)
						{
							if (cost != minCost)
								firstMinIndex = index;
							lastMinIndex = index;
						}
						minCost = cost;
					}
				}

				// EndCost is the lowest cost of all of string1 against some string2 prefix. The
				// first and last rows-back reaching it go to MinCostRow and MinCostColumn.
				if (k >= commitIndex && cost <= state.MaxDistance)
				{
					if (cost <= endCost || endCost == -1)
					{
						if (cost != endCost)
						{
							endCost = cost;
							firstEndRow = rowsBack;
						}
						lastEndRow = rowsBack;
					}
				}
			}

			state.MinimumCost = minCost;
			state.CursorCost = lastMinIndex >= 0 ? state.CostBand[lastMinIndex] : -1;
			state.EndCost = endCost;
			// The number of string1 characters after the last minimum cell. Example: commitIndex 3
			// and last minimum at index 1 gives 2.
			state.TailLength1 = lastMinIndex >= 0 ? commitIndex - (lastMinIndex - lastRow) : 0;
			state.TailLimit = firstMinIndex >= 0 ? commitIndex - (firstMinIndex - lastRow) : 0;
			state.MinCostRow = firstEndRow;
			state.MinCostColumn = lastEndRow;
		}

		private static int[]
		ExtendString1(
			IncrementalState state,
			string string1,
			Boolean strictDigits,
			ref Int32 bandLow,
			ref Int32 bandHigh
		)
		{
			var bandMax = state.MaxDistance * 2 + 1;
			var bandStart = state.BandStart;
			// band aliases state.CostBand here, so the first-row extension writes into the
			// caller's array.
			var band = state.CostBand;
			var text1 = state.Text1 + string1;
			// Band index in row 0 of column PrefixLength1 + 1. Row 0 holds only columns up to max,
			// which stops the loop at bandMax.
			var first = state.MaxDistance + 1 + state.PrefixLength1;

			// Extend the first row with the added string1 characters.
			for (var k = first; k < Math.Min(bandMax, first + string1.Length); k++)
			{
				band[k] = !strictDigits || !IsDigit(string1[k - state.MaxDistance - 1 - state.PrefixLength1])
					? band[k - 1] + 1
					: Infinity
					;
			}

			// Stored string2 rows whose band reaches past the old string1 end are recomputed for
			// the new columns on a copy of the band.
			if (bandStart > 0)
			{
				band = new int[state.CostBand.Length];
				Array.Copy(state.CostBand, band, state.CostBand.Length);

				var deltaHorizontal = state.PrefixLength2 - state.PrefixLength1 + state.MaxDistance;
				var firstRow = state.Text2.Length - bandStart;

				for (var i = firstRow + 1; i <= state.Text2.Length; i++)
				{
					var rowStart = bandMax * i;
					var position = state.PrefixLength2 - state.Text2.Length + i;
					// Rows inside a recorded exact-only span are recomputed as exact-only.
					var outOfBand = Zennetia.SyraLor.ArrayUtils.Any(
						state.Matches,
						new Predicate<Pair<int, int>>(p => position > p.first && position <= p.second)
					);

					// j counts new string1 characters, and column = PrefixLength1 + j is the
					// absolute column.
					for (int loopEnd = Math.Min(string1.Length, i - firstRow + (deltaHorizontal - bandStart)), j = Math.Max(1, position - state.MaxDistance - state.PrefixLength1); j <= loopEnd; j++)
					{
						var column = state.PrefixLength1 + j;

						LevenshteinDoMatch(
							text1,
							state.Text2,
							j + state.Text1.Length,
							i,
							column,
							position,
							band,
							rowStart,
							state.MaxDistance,
							strictDigits,
							outOfBand,
							ref bandLow,
							ref bandHigh
						);
					}
				}
			}

			return band;
		}

		/// <summary>
		/// Computes one band cell in place. diagonal is the string2 position (the row), column is
		/// the string1 position, and index1 and index2 are 1-based positions in the text windows.
		/// It may narrow the live window.
		/// </summary>
		private static void
		LevenshteinDoMatch(
			string text1,
			string text2,
			Int32 index1,
			Int32 index2,
			Int32 column,
			Int32 diagonal,
			Int32[] band,
			Int32 rowStart,
			Int32 maxEditDistance,
			Boolean strictDigits,
			Boolean exactOnly,
			ref Int32 bandLow,
			ref Int32 bandHigh
		)
		{
			// Computing the array index involves working out how far out of band we are,
			// shifting back towards the valid band.
			var trueIndex = diagonal - maxEditDistance;
			// Cells outside [bandLow, bandHigh] are skipped and keep their old values.
			var newIndex = column - trueIndex;
            if(newIndex < bandLow || newIndex > bandHigh)
			{
				return;
			}

			var bandMax = maxEditDistance * 2 + 1;

			// The array is circular, so the parent band may wrap around.
			var parentBandStart = rowStart - bandMax;
			// band is circular, so the parent of the first slot is the last row.
			if (parentBandStart < 0)
				parentBandStart += band.Length;

			int cost;

			var shouldDoAltCalc = strictDigits
									&& (IsDigit(text1[index1 - 1])
										|| IsDigit(text2[index2 - 1]));
			if (text1[index1 - 1]
				== text2[index2 - 1])
			{
				// In exact-only mode, or when a digit is involved, equal characters take the
				// parent diagonal alone.
				if (exactOnly | shouldDoAltCalc)
				{
					band[rowStart + newIndex] = band[parentBandStart + newIndex];
					return;
				}
				cost = 0;
			}
			else
			{
				// An exact-only mismatch is unreachable.
				if (exactOnly)
				{
					band[rowStart + newIndex] = Infinity;
					return;
				}
				// Parent index + 1 is the same column one string2 row earlier, which skips a
				// string2 character; the left cell skips a string1 character. Each is barred for a
				// digit, and the edges of the live window count as Infinity.
				if (shouldDoAltCalc)
				{
					band[rowStart + newIndex] = Min(
						newIndex == bandHigh || IsDigit(text2[index2 - 1]) ? Infinity : band[parentBandStart + newIndex + 1] + 1,
						newIndex == bandLow || IsDigit(text1[index1 - 1]) ? Infinity : band[rowStart + newIndex - 1] + 1,
						Infinity
					);
					return;
				}
				cost = 1;
			}

			// At the window edges only the neighbours inside the window are used; when both edges
			// coincide, only the diagonal is left.
			if (newIndex == bandLow)
			{
				if (newIndex == bandHigh)
				{
					band[rowStart + newIndex] = band[parentBandStart + newIndex] + cost;
				}
				else
				{
					band[rowStart + newIndex] = Math.Min(band[parentBandStart + newIndex + 1] + 1,
						band[parentBandStart + newIndex] + cost
					);
				}
			}
			else
			{
				if (newIndex == bandHigh)
				{
					band[rowStart + newIndex] = Math.Min(
						band[rowStart + newIndex - 1] + 1,
						band[parentBandStart + newIndex] + cost
					);
				}
				else
				{
					band[rowStart + newIndex] = Min(
						band[parentBandStart + newIndex + 1] + 1,
						band[rowStart + newIndex - 1] + 1,
						band[parentBandStart + newIndex] + cost
					);
				}

				// If the cost was zero then we found a direct match, force a check for an invalid value
				// to ensure that the diagonal index jumps out of band in the next pass.
				if (cost == 0 && band[parentBandStart + newIndex] >= Infinity)
				{
					// When characters match but the parent diagonal is unreachable, the cell may
					// also take the parent row's cell one index lower plus one, unless exact-only
					// or digits apply.
					var outOfBand = !exactOnly
									&& (!strictDigits || (!IsDigit(text1[index1 - 1])
														&& !IsDigit(text2[index2 - 1])));
					if (outOfBand)
						band[rowStart + newIndex] = Math.Min(band[rowStart + newIndex], band[parentBandStart + newIndex - 1] + 1);
				}
			}

			// Two rows back at the same index is cell (row - 2, column - 2). cost is 1 here.
			if (diagonal > 1 && column > 1
					&& text2[index2 - 1] == text1[index1 - 2]
					&& text2[index2 - 2] == text1[index1 - 1]
					&& cost != 0
			)
			{
				if (!strictDigits
                    || (!IsDigit(text1[index1 - 1])
                        && !IsDigit(text1[index1 - 2])
                        && !IsDigit(text2[index2 - 1])
                        && !IsDigit(text2[index2 - 2])
                        )
                    )
				{
					var prevBandStart = parentBandStart - bandMax;
					if (prevBandStart < 0)
						prevBandStart = prevBandStart + band.Length;
							
					band[rowStart + newIndex] = Math.Min(
						band[rowStart + newIndex],
						band[prevBandStart + newIndex] + cost
					);
				}
			}

			// If the result is out of band, and we're in an edge index, narrow it down.
			if(band[rowStart + newIndex] > maxEditDistance
				&& band[rowStart + newIndex] < Infinity
			)
			{
                // Only finite over-limit edge cells shrink the window. Example: max 1, window [0,
                // 2], cost 2 at index 0 moves bandLow to 1.
                if (newIndex == bandLow)
                {
                    bandLow += 1;
                    return;
                }
                if (newIndex == bandHigh)
                {
                    bandHigh -= 1;
                }
            }
		}

		/// <summary>
		/// Accepts ASCII '0' to '9' only, unlike char.IsDigit, which also accepts other Unicode
		/// decimal digits.
		/// </summary>
		internal static Boolean
		IsDigit(char c)
		{
			return c >= '0' && c <= '9';
		}

		/// <summary>
		/// Snapshot carried from one ComputeIncremental call to the next.
		/// </summary>
		internal class IncrementalState
		{
			/// <summary>
			/// Rows of 2*MaxDistance+1 band cells, oldest first and newest last.
			/// </summary>
			public Int32[] CostBand;
			public Int32 ResultDistance;
			public Int32 MinimumCost;
			public Int32 CursorCost;
			public Int32 EndCost;
			public Int32 PrefixLength1;
			public Int32 PrefixLength2;
			public Int32 MaxDistance;
			public String Text1;
			public String Text2;
			public Int32 TailLength1;
			public Int32 TailLimit;
			public Int32 MinCostRow;
			public Int32 MinCostColumn;
			public Char FirstChar;
			/// <summary>
			/// Spans (first, second] of string2 positions that were consumed in exact-only mode.
			/// </summary>
			public Pair<Int32, Int32>[] Matches;
			/// <summary>
			/// Live window of band indices. An empty window makes the next string2 row return
			/// Impossible.
			/// </summary>
			public Int32 BandLow;
			public Int32 BandHigh;

			public Boolean HasPrefixMatch { get { return EndCost != -1; } }

			/// <summary>
			/// The errors the window has already taken (its lowest cost), how many string2
			/// characters it has consumed, and how many errors it may take.
			/// </summary>
			public Int32 PendingErrors { get { return Math.Max(0, MinimumCost); } }
			public Int32 Depth { get { return PrefixLength2; } }
			public Int32 MaxErrors { get { return MaxDistance; } }

			/// <summary>
			/// Number of trailing string2 rows whose band still reaches past string1's end, which
			/// ExtendString1 must revisit. Example: PrefixLength1 3, PrefixLength2 5, max 2 gives
			/// 4.
			/// </summary>
			public Int32 BandStart
			{
				get
				{
					return Math.Max(
						0,
						Math.Min(
							PrefixLength2,
							PrefixLength2 - PrefixLength1
								+ MaxDistance
						)
					);
				}
			}

			/// <summary>
			/// The mirror of BandStart: the number of trailing string1 columns that later string2
			/// rows can still reach.
			/// </summary>
			public Int32 BandEnd
			{
				get
				{
					return Math.Max(
						0,
						Math.Min(
							PrefixLength1,
							PrefixLength1 - PrefixLength2
								+ MaxDistance
						)
					);
				}
			}

			/// <summary>
			/// A new object each time. Its arrays and strings are null, so only IsValid and the -1
			/// fields are meaningful.
			/// </summary>
			public static IncrementalState
			Impossible
			{
				get
				{
					return new IncrementalState
					{
						MinimumCost = -1,
						ResultDistance = -1,
						CursorCost = -1,
						EndCost = -1,
					};
				}
			}
			
			public Boolean
			IsValid
			{
				get { return MinimumCost != -1; }
			}
			
			/// <summary>
			/// The string1 character just after the last minimum-cost alignment point, or '\0' when
			/// nothing trails it.
			/// </summary>
			public Char
			LastChar
			{
				get
				{
					if (TailLength1 == 0)
						return '\0';
					return Text1[Text1.Length - TailLength1];
				}
			}

			/// <summary>
			/// Scans the trail from the farthest minimum point (TailLimit) toward the nearest
			/// (TailLength1) for a space.
			/// </summary>
			public Int32
			LastSpaceIndex
			{
				get
				{
					for (var i = TailLimit; i >= Math.Max(TailLength1, 1); i--)
					{
						if (Text1[Text1.Length - i] == ' ')
						{
							return i - 1;
						}
					}
					return -1;
				}
			}

			public Int32
			MaxPrefixLength
			{
				get
				{
					return Math.Min(
						PrefixLength1 - TailLength1,
						PrefixLength2
					);
				}
			}
			
			/// <summary>
			/// Builds a state whose string1 is the last clearLength characters of Text1 and whose
			/// string2 is empty; clearLength must not exceed Text1.Length. ResultDistance is
			/// clearLength, or -1 when that exceeds MaxDistance.
			/// </summary>
			public IncrementalState
			CreateFromSuffix(Int32 clearLength)
			{
				var newForCommit = Text1.Substring(Text1.Length - clearLength);
				var newState = new IncrementalState();

				newState.CostBand = NewBand(MaxDistance);
				newState.ResultDistance = clearLength > MaxDistance ? -1 : clearLength;
				newState.MinimumCost = 0;
				newState.CursorCost = 0;
				newState.EndCost = 0;
				newState.PrefixLength1 = newForCommit.Length;
				newState.PrefixLength2 = 0;
				newState.MaxDistance = MaxDistance;
				newState.Text1 = newForCommit;
				newState.Text2 = string.Empty;
				newState.TailLength1 = newForCommit.Length;
				newState.TailLimit = newForCommit.Length;
				newState.MinCostRow = 0;
				newState.MinCostColumn = 0;
				newState.FirstChar = clearLength > 0 ? newForCommit[0] : '\0';
				newState.Matches = new Pair<Int32, Int32>[0];
				newState.BandLow = 0;
				newState.BandHigh = MaxDistance * 2;

				return newState;
			}

			/// <summary>
			/// The live window starts as the whole band, indices 0 to 2*max.
			/// </summary>
			public static IncrementalState
			CreateWithBand(Int32 maxEditDistance)
			{
				return new IncrementalState
				{
					CostBand = NewBand(maxEditDistance),
					ResultDistance = 0,
					MinimumCost = 0,
					CursorCost = 0,
					EndCost = 0,
					PrefixLength1 = 0,
					PrefixLength2 = 0,
					MaxDistance = maxEditDistance,
					Text1 = string.Empty,
					Text2 = string.Empty,
					TailLength1 = 0,
					TailLimit = 0,
					MinCostRow = 0,
					MinCostColumn = 0,
					FirstChar = '\0',
					Matches = new Pair<Int32, Int32>[0],
					BandLow = 0,
					BandHigh = maxEditDistance * 2,
				};
			}

			/// <summary>
			/// One all-zero row; ExtendString1 fills its cells as string1 arrives.
			/// </summary>
			private static int[]
			NewBand(int maxEditDistance)
			{
				var totalLength = maxEditDistance * 2 + 1;
				var band = new int[totalLength];
				return band;
			}
		}

        private static int Min(int a, int b, int c)
		{
			var min = a;
			if (b < min)
				min = b;
			if (c < min)
				min = c;
			return min;
		}
	}
}
