/*
 * Finds apartment-style unit designators in an address string and returns them as AddressUnit
 * values: a unit name followed by a number, a '#' followed by a number, a number with a lexicon
 * leading word before a unit name, or a number followed by the lexicon trailing marker and a
 * digit. The unit long names from the profile are sorted once and indexed by first character, so
 * name matching only walks forward through adjacent names that share a prefix. One
 * GetPoBoxDescriptors overload reports each match with its position and length; the other returns
 * the units and rebuilds the text they did not consume. Both drive one AddressStringIterator
 * through a chain of TryToLocate methods. These consume characters on success and rewind exactly
 * what they took on failure, using the iterator's token length.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Normalization;

namespace NativeInterop
{
	internal class AddressUnitDetector
	{
        private readonly LexiconTables lexicon;
		private readonly Dictionary<UnitType, List<NormalizationProfile.ProfileEntry>> unitTypeExpressions;
        private readonly Dictionary<string, UnitType> unitNameToType = new Dictionary<string, UnitType>();
		private readonly List<string> unitNames = new List<string>();
		/// <summary>
		/// For each first character, the index of the first sorted name that starts with it. Name
		/// matching starts there and only moves forward.
		/// </summary>
		private readonly Dictionary<char, int> unitNameStartsWith = new Dictionary<char, int>();

		/// <summary>
		/// Word separators. AtWordEnd, and the skipping that has no explicit list, treat ',' the
		/// same as ' '.
		/// </summary>
		private static readonly char[] space = { ' ', ',' };
		private static readonly char[] whitespacesAndSymbols = { ' ', '#', '.', '-' };
		private static readonly char[] dashes = { '-' };
		private static readonly char[] spaceAndSign = { ' ', '#' };

		/// <summary>
		/// Most letters TryToLocateLetters keeps after digits. A third letter rewinds all of them.
		/// </summary>
		private static readonly int minPartMatch = 2;
		/// <summary>
		/// Most letters TryToLocateAlphaPart allows before a unit number, so "B12" is kept but
		/// "BC12" is rewound.
		/// </summary>
		private static readonly int maxDigitAboveMinMatch = 1;

		internal AddressUnitDetector(Dictionary<UnitType, List<NormalizationProfile.ProfileEntry>> unitTypeExpressions, LexiconTables lexicon)
		{
			this.lexicon = lexicon;
			this.unitTypeExpressions = unitTypeExpressions;
			InitializeLists();
		}

		private void InitializeLists()
		{
			foreach (UnitType unitType in unitTypeExpressions.Keys)
			{
				foreach (NormalizationProfile.ProfileEntry objName in unitTypeExpressions[unitType])
				{
					string longName = objName.longName;
					unitNames.Add(longName);

                    // Dictionary.Add throws if the same long name occurs twice, even under
                    // different unit types.
                    unitNameToType.Add(longName, unitType);
				}
			}

			// not sorted before this
			unitNames.Sort();
			// Sorting places names with a shared prefix next to each other, which the forward-only
			// matcher relies on. Only the first index seen for each character is stored.
			for (int i = 0; i < unitNames.Count; i++)
			{
                char firstChar = unitNames[i][0];

				if (!unitNameStartsWith.ContainsKey(firstChar))
				{
                    unitNameStartsWith.Add(firstChar, i);
				}
			}
		}

		/// <summary>
		/// Walks the words of the address and records where each unit starts and how many
		/// characters the attempt consumed. The token is cleared after every word, because the name
		/// matcher reads the consumed text from it.
		/// </summary>
		internal List<UnitMatch> GetPoBoxDescriptors(string address)
		{
			List<UnitMatch> poboxUnitMarkers = new List<UnitMatch>();

			AddressStringIterator addressStringIter = new AddressStringIterator(address);

			while (!addressStringIter.Complete)
			{
				if(!addressStringIter.IsCharInList(space))
				{
					AddressUnit au;
					int startPos = addressStringIter.CurrentPosition;
					
					if(TryToLocateUnitType(addressStringIter, out au))
					{
						// Length covers the name, the separators after it and the number. For "apt
						// 5", Start 0 gives Length 5.
						poboxUnitMarkers.Add(new UnitMatch
						{
							Start = startPos,
							Unit = au,
							Length = addressStringIter.CurrentPosition - startPos
						});

						addressStringIter.ResetCurrentToken();
						// Skips the spaces and commas that follow the match so the next loop pass
						// starts on a word.
						CrawlUpToWhiteSpace(addressStringIter);
					}
				}
				else
				{
					CrawlUpToWhiteSpace(addressStringIter, space);
				}
				addressStringIter.ResetCurrentToken();
			}

			return poboxUnitMarkers;
		}

		/// <summary>
		/// Same scan, but it also rebuilds in remaining the text that did not form a unit. Leading
		/// separators are dropped, because separators are appended only once remaining has content.
		/// </summary>
		internal List<AddressUnit> GetPoBoxDescriptors(string address, out string remaining)
		{
			List<AddressUnit> units = new List<AddressUnit>();
			remaining = string.Empty;

			AddressStringIterator addressStringIter = new AddressStringIterator(address);

			while (!addressStringIter.Complete)
			{
				if (!addressStringIter.IsCharInList(space))
				{
					AddressUnit au;

					if (TryToLocateUnitType(addressStringIter, out au))
					{
						units.Add(au);
						addressStringIter.ResetCurrentToken();
						// Trims separators from the end of remaining and replaces them with one
						// joiner, so a removed unit leaves no doubled gap.
						XferToWhiteSpace(addressStringIter, ref remaining);
					}
					else
					{
						// A failed attempt has consumed up to the word end, so the whole word is
						// kept in the remaining text.
						remaining += addressStringIter.CurrentToken;
					}
				}
				else
				{
					// After the skip, CurrentToken holds exactly the separators just passed.
					CrawlUpToWhiteSpace(addressStringIter, space);
					
					//no work to do other than deal with the remaining whitespace
					if (remaining != string.Empty)
					{
						remaining += addressStringIter.CurrentToken;
					}
				}
				addressStringIter.ResetCurrentToken();
			}

			return units;
		}

        /// <summary>
        /// Callers invoke this only on non-separator characters, so the sign branch is reached here
        /// through '#'. A character that starts no name and is not '#' or a digit makes the whole
        /// word skipped.
        /// </summary>
        private bool TryToLocateUnitType(AddressStringIterator asi, out AddressUnit addressUnit)
        {
			if (unitNameStartsWith.ContainsKey(char.ToLower(asi.CurrentChar)))
			{
				return TryToLocateUnitTypesAlpha(asi, out addressUnit);
			}
			if (asi.IsCharInList(spaceAndSign))
			{
				return TryToLocateUnitTypeSign(asi, out addressUnit);
			}
			if (char.IsDigit(asi.CurrentChar))
			{
                return TryToLocateUnitTypeDigit(asi, out addressUnit);
			}

			addressUnit = null;
			XferToWhiteSpace(asi);
			return false;
        }

		/// <summary>
		/// A matched name must be followed by ' ', '#', '.' or '-' and then a number. A
		/// number-marker-digit pattern turns the result into a plain Unit, ignoring the name's
		/// type.
		/// </summary>
		private bool TryToLocateUnitTypesAlpha(AddressStringIterator asi, out AddressUnit addressUnit)
		{
			string ptr;

			if (TryToLocateUnitType(asi, out ptr))
			{
				if (!asi.Complete)
				{
					if (asi.IsCharInList(whitespacesAndSymbols))
					{
						CrawlUpToWhiteSpace(asi, whitespacesAndSymbols);

						string frontString;

						if (TryToLocateUnitNumber(asi, out frontString))
						{
							if (TryToLocateTrailingMarker(asi, frontString, out addressUnit))
							{
								return true;
							}
							addressUnit = new AddressUnit(ObjTypeForUnitTypeString(ptr), frontString);
							return true;
						}
					}
				}
			}

            addressUnit = null;
            XferToWhiteSpace(asi);

			return false;
		}

        private bool TryToLocateUnitType(AddressStringIterator asi, out string numberPart)
		{
            return TryToLocateUnitType(asi, out numberPart, whitespacesAndSymbols);
		}

        /// <summary>
        /// Matches on lowercase, where i counts the characters already matched. On a mismatch it
        /// moves to the next sorted name, and the consumed part must still be its prefix. With
        /// "apartment" and "apt", input "apt 5" fails at 't' against "apartment", moves on to "apt"
        /// because "ap" is a prefix, and matches at the space. A name that runs to the end of the
        /// input never matches, because a terminator character is required.
        /// </summary>
        private bool TryToLocateUnitType(AddressStringIterator asi, out string numberPart, char[] charsToExpectAtEnd)
		{
			numberPart = string.Empty;

			if (unitNameStartsWith.ContainsKey(char.ToLower(asi.CurrentChar)))
			{
				int index = unitNameStartsWith[char.ToLower(asi.CurrentChar)];
				string longName = unitNames[index];
                char firstChar = longName[0];
				int cnt = unitNames.Count;

				int i = 0;
				while (!asi.Complete)
				{
					if (i == longName.Length && asi.IsCharInList(charsToExpectAtEnd))
					{
						numberPart = longName;
						return true;
					}
					if (i >= longName.Length || longName[i] != char.ToLower(asi.CurrentChar))
					{
						index++;
						if (index == cnt) return false;

						longName = unitNames[index];

                        string currentToken = asi.CurrentToken.ToLower();
                        // The last i consumed characters are the part matched so far. This
                        // requires the token to have been cleared at the start of the word.
                        string matchToken = currentToken.Substring(currentToken.Length - i);

						if (longName[0] != firstChar || !longName.StartsWith(matchToken)) return false;
					}
					else
					{
						asi.IgnoreCurrentChar();
						i++;
					}
				}
			}
			return false;
        }

		/// <summary>
		/// Tries a letter-led number first, then digits with a suffix. A number not followed by a
		/// word end or the trailing marker is rewound and rejected.
		/// </summary>
		private bool TryToLocateUnitNumber(AddressStringIterator asi, out string unitNumber)
		{
			unitNumber = string.Empty;

			if (!TryToLocateNumberPartOfUnitType(asi, out unitNumber))
			{
				TryToLocateCompoundNumber(asi, out unitNumber);
			}

			if (!asi.AtWordEnd && !ArrayUtils.Contains(space, asi.CurrentChar) && asi.CurrentChar != lexicon.TrailingMarker)
			{
				unitNumber = XferToWhiteSpace(asi, unitNumber);
			}

			return unitNumber != string.Empty;
		}

		/// <summary>
		/// Joins two numbers around the lexicon leading marker, as in 12A, marker, 3. If no number
		/// follows the marker, only the marker is rewound and the first number stands alone.
		/// </summary>
		private bool TryToLocateCompoundNumber(AddressStringIterator asi, out string remainingPart)
		{
			if (TryToLocateNumberWithSuffix(asi, out remainingPart) && !asi.AtWordEnd && asi.CurrentChar == lexicon.LeadingMarker)
			{
				string markedPart = lexicon.LeadingMarker.ToString();
                asi.IgnoreCurrentChar();

				string tempStr;
				if(TryToLocateNumberWithSuffix(asi, out tempStr))
				{
					markedPart += tempStr;
					remainingPart += markedPart;
				}
				else
				{
					XferToWhiteSpace(asi, markedPart);
				}
			}

			return remainingPart != string.Empty;
		}

		/// <summary>
		/// Digits are required, and an optional letter suffix is appended to them.
		/// </summary>
		private bool TryToLocateNumberWithSuffix(AddressStringIterator asi, out string numberPart)
		{
			numberPart = string.Empty;

			string digits;
			if (TryToLocateNumericPart(asi, out digits))
			{
				numberPart += digits;

				string suffix;
				if (TryToLocateSuffix(asi, out suffix))
				{
					numberPart += suffix;
				}
			}

			return numberPart != string.Empty;
		}

		private bool TryToLocateNumericPart(AddressStringIterator asi, out string numberPart)
		{
			numberPart = string.Empty;

			while (!asi.Complete && char.IsDigit(asi.CurrentChar))
			{
				numberPart += asi.CurrentChar;
				asi.IgnoreCurrentChar();
			}

			return numberPart != string.Empty;
		}

		/// <summary>
		/// Accepts one letter, optionally followed by digits or by a dash and digits, as in "B12"
		/// or "B-4". A lone letter also counts.
		/// </summary>
		private bool TryToLocateNumberPartOfUnitType(AddressStringIterator asi, out string numberPart)
		{
			numberPart = string.Empty;

			if (TryToLocateAlphaPart(asi, out numberPart))
			{
				string tail;
				if (TryToLocateNumericPart(asi, out tail) || TryToLocateDashedNumericPart(asi, out tail))
				{
					numberPart += tail;
				}
			}

            return numberPart != string.Empty;
		}

		private bool TryToLocateAlphaPart(AddressStringIterator asi, out string alphaPart)
		{
			alphaPart = string.Empty;

			while (!asi.Complete && char.IsLetter(asi.CurrentChar))
			{
				alphaPart += asi.CurrentChar;
				asi.IgnoreCurrentChar();

				if (alphaPart.Length > maxDigitAboveMinMatch)
				{
                    alphaPart = XferToWhiteSpace(asi, alphaPart);
                    return false;
				}
			}

			return alphaPart != string.Empty;
		}

		/// <summary>
		/// A dash with no digits after it is rewound, so "-" on its own yields nothing.
		/// </summary>
		private bool TryToLocateDashedNumericPart(AddressStringIterator asi, out string dashedPart)
		{
			dashedPart = string.Empty;

			if (!asi.Complete && ArrayUtils.Contains(dashes, asi.CurrentChar))
			{
				dashedPart += asi.CurrentChar;
				asi.IgnoreCurrentChar();

				string digits;
				if (TryToLocateNumericPart(asi, out digits))
				{
					dashedPart += digits;
				}
				else
				{
					dashedPart = XferToWhiteSpace(asi, dashedPart);
				}
			}

			return dashedPart != string.Empty;
		}

		/// <summary>
		/// A suffix that equals one of the lexicon trailing words is rewound, leaving it unconsumed
		/// for later steps.
		/// </summary>
		private bool TryToLocateSuffix(AddressStringIterator asi, out string suffix)
		{
			TryToLocateLetters(asi, out suffix);
			string candidate = suffix;

			if (ArrayUtils.FindIndex(lexicon.TrailingWords, word => word == candidate) >= 0)
			{
				suffix = XferToWhiteSpace(asi, suffix);
			}

			return suffix != string.Empty;
		}

		private bool TryToLocateLetters(AddressStringIterator asi, out string letters)
		{
			letters = string.Empty;

			while (!asi.Complete && char.IsLetter(asi.CurrentChar))
			{
				letters += asi.CurrentChar;
				asi.IgnoreCurrentChar();
				
				if(letters.Length > minPartMatch )
				{
					letters = XferToWhiteSpace(asi, letters);
					return false;
				}
			}

			return letters != string.Empty;
		}

		/// <summary>
		/// An empty name stands for a sign-led unit and maps to Unit. Any other name must be a
		/// dictionary key, or the indexer throws.
		/// </summary>
		private UnitType ObjTypeForUnitTypeString(string ules)
		{
			return ules == string.Empty
				? UnitType.Unit
				: unitNameToType[ules.ToLower()];
		}

        /// <summary>
        /// Skips any run of spaces and '#', so "# 12" and "#12" both yield Unit "12".
        /// </summary>
        private bool TryToLocateUnitTypeSign(AddressStringIterator asi, out AddressUnit addressUnit)
        {
			CrawlUpToWhiteSpace(asi, spaceAndSign);
			string frontString;

			if (TryToLocateUnitNumber(asi, out frontString))
			{
				addressUnit = new AddressUnit(UnitType.Unit, frontString);
				return true;
			}

            addressUnit = null;
            XferToWhiteSpace(asi);
            return false;
        }

		/// <summary>
		/// First tries number, leading word, unit name, as in a number with an ordinal-style word
		/// before a name. Only the digits become the unit number, and the name must end at ' ' or
		/// ','. Otherwise a bare number is accepted only through the trailing-marker pattern.
		/// </summary>
		private bool TryToLocateUnitTypeDigit(AddressStringIterator asi, out AddressUnit addressUnit)
        {
            string alphaNumeric;

            if (TryToLocateLeadingNumber(asi, out alphaNumeric))
            {
                CrawlUpToWhiteSpace(asi, whitespacesAndSymbols);

				string numberPart;

				if(!asi.Complete && TryToLocateUnitType(asi, out numberPart, space))
				{
                    addressUnit = new AddressUnit(ObjTypeForUnitTypeString(numberPart), alphaNumeric);
					return true;
				}
            }

			if (TryToLocateUnitNumber(asi, out alphaNumeric))
			{
				return TryToLocateTrailingMarker(asi, alphaNumeric, out addressUnit);
			}

            addressUnit = null;
            XferToWhiteSpace(asi);
            return false;
        }

		/// <summary>
		/// Succeeds only when the letters after the digits match a lexicon leading word. On failure
		/// the letters and the digits are both rewound, so the caller can reparse from the start.
		/// </summary>
		private bool TryToLocateLeadingNumber(AddressStringIterator asi, out string numberPart)
		{
			if (TryToLocateNumericPart(asi, out numberPart))
			{
				string letters;
				TryToLocateLetters(asi, out letters);

				if (ArrayUtils.Contains(lexicon.LeadingWords, letters))
				{
					return true;
				}
				XferToWhiteSpace(asi, letters);
			}

			numberPart = XferToWhiteSpace(asi, numberPart);
			return false;
		}

		/// <summary>
		/// Confirms the number only by peeking; the marker and the digit after it are not consumed
		/// on success.
		/// </summary>
		private bool TryToLocateTrailingMarker(AddressStringIterator asi, string unitNumber, out AddressUnit addressUnit)
		{
			if (unitNumber != string.Empty)
			{
				int start = asi.CurrentPosition;
				CrawlUpToWhiteSpace(asi, new[] { ' ' });
				int skippedBefore = asi.CurrentPosition - start;

				// This is the number, marker, number pattern with optional spaces around the
				// marker. It is accepted only when a digit follows the marker; otherwise the
				// marker and the spaces after it are rewound.
				if (!asi.Complete && asi.CurrentChar == lexicon.TrailingMarker)
				{
					asi.IgnoreCurrentChar();
					start = asi.CurrentPosition;
					CrawlUpToWhiteSpace(asi, new[] { ' ' });
					int skippedAfter = asi.CurrentPosition - start;

					if (!asi.Complete && char.IsDigit(asi.CurrentChar))
					{
						addressUnit = new AddressUnit(UnitType.Unit, unitNumber);
						return true;
					}
					// Rewinds the spaces after the marker plus the marker itself.
					asi.ResetCurrentToken(skippedAfter + 1);
				}

				// The spaces before the marker are given back unless the leading marker follows
				// them.
				if (!asi.Complete && asi.CurrentChar != lexicon.LeadingMarker)
				{
					asi.ResetCurrentToken(skippedBefore);
				}
			}

			addressUnit = null;
			XferToWhiteSpace(asi);
			return false;
		}

		/// <summary>
		/// Consumes up to the next space, comma or end of input. The failed paths use this so that
		/// the outer loop resumes at a separator.
		/// </summary>
		private void XferToWhiteSpace(AddressStringIterator asi)
		{
			while (!asi.AtWordEnd)
			{
				asi.IgnoreCurrentChar();
			}
		}

		private void CrawlUpToWhiteSpace(AddressStringIterator asi, char[] separators)
		{
			while (!asi.Complete && asi.IsCharInList(separators))
			{
				asi.IgnoreCurrentChar();
			}
		}

		/// <summary>
		/// Undoes a partial parse by giving back accumulator.Length characters. It always returns
		/// empty so callers can clear their value in one assignment.
		/// </summary>
		private string XferToWhiteSpace(AddressStringIterator asi, string accumulator)
		{
            asi.ResetCurrentToken(accumulator.Length);
            return string.Empty;
		}

		/// <summary>
		/// The skip's flag reports whether a comma was passed. A comma after the unit keeps the
		/// skipped separators, otherwise a comma trimmed from remaining keeps that, and otherwise
		/// one space joins. Nothing is added at the end of input.
		/// </summary>
		private void XferToWhiteSpace(AddressStringIterator asi, ref string accumulator)
        {
            if (accumulator != string.Empty)
            {
                bool separatorFound;
                CrawlUpToWhiteSpace(asi, out separatorFound);

				string separator;
				bool commaFound;
                accumulator = RemoveEndsWhiteSpace(accumulator, out separator, out commaFound);

				if (!asi.Complete)
				{
                    accumulator += (separatorFound ? asi.CurrentToken : (commaFound ? separator : " "));
				}
            }
        }

		private void CrawlUpToWhiteSpace(AddressStringIterator asi)
        {
            bool commaFound;
            CrawlUpToWhiteSpace(asi, out commaFound);
        }

		private void CrawlUpToWhiteSpace(AddressStringIterator asi, out bool commaFound)
		{
            commaFound = false;
			while (!asi.Complete && asi.IsCharInList(space))
			{
                if (asi.CurrentChar == ',') commaFound = true;
				asi.IgnoreCurrentChar();
			}
		}

		/// <summary>
		/// Splits off trailing spaces and commas: "Main St, " gives "Main St", with endString ", "
		/// and commaFound true.
		/// </summary>
		private string RemoveEndsWhiteSpace(string acc, out string endString, out bool commaFound)
		{
            endString = string.Empty;
		    commaFound = false;

			int i;
			for (i = acc.Length - 1; i >= 0; i--)
			{
				if (!ArrayUtils.Contains(space, acc[i]))
				{
					break;
				}

                if (acc[i] == ',') commaFound = true;

			    endString = acc[i] + endString;
			}
            
            return acc.Remove(i + 1);
		}

		/// <summary>
		/// Start is an index into the scanned string, and Length is the number of characters
		/// consumed from it.
		/// </summary>
		internal class UnitMatch
		{
			public int Start;
			public int Length;
			public AddressUnit Unit;
		}

		/// <summary>
		/// Cursor over the address. CurrentToken accumulates every consumed character, so rewinding
		/// by a count restores both the position and the token.
		/// </summary>
		private class AddressStringIterator
		{
			private readonly string address;
			private readonly int length;
			private int position;

			public AddressStringIterator(string address)
			{
				this.address = address;
				length = address.Length;
				position = 0;
				CurrentToken = string.Empty;
			}

			public string CurrentToken { get; private set; }

			public char CurrentChar
			{
				// Throws past the end, which is why every caller checks Complete first.
				get { return address[position]; }
			}

			public bool Complete
			{
				get { return position >= length; }
			}

			public bool AtWordEnd
			{
				get { return Complete || IsCharInList(space); }
			}

			public bool IsCharInList(char[] chars)
			{
				return ArrayUtils.Contains(chars, CurrentChar);
			}

			public int CurrentPosition
			{
				get { return position; }
			}

			public void IgnoreCurrentChar()
			{
				CurrentToken += CurrentChar;
				position++;
			}

			/// <summary>
			/// count must not exceed the token length, or Substring throws.
			/// </summary>
			public void ResetCurrentToken(int count)
			{
				CurrentToken = CurrentToken.Substring(0, CurrentToken.Length - count);
				position -= count;
			}

			/// <summary>
			/// Clears the token without moving, so a new word starts a fresh token.
			/// </summary>
			public void ResetCurrentToken()
			{
				CurrentToken = string.Empty;
			}
		}
	}
}
