/*
 * Stores a raw street number with its parsed leading integer, a separate display string and a list
 * of address units. When no street number is set, the last unit of type Unit stands in as the
 * effective number. That choice is cached in _unitIndex, and the StreetNumber setter and AddUnit
 * reset it to int.MinValue so that EffectiveStreetNumber, EffectiveStreetNumberAsInt, OtherUnits
 * and GetDisplayNumber recompute it lazily.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Addresses;

namespace NativeInterop
{
	/// <summary>
	/// Contains a street number, stripped of units for easy comparison.
	/// </summary>
	class StreetAddress
	{
		/// <summary>
		/// Null means there is no street number, which is the only case where a Unit-type entry may
		/// act as the number.
		/// </summary>
		string _number;
		string _displayStreetNumber;
		List<AddressUnit> _units;

		const int noUnitContactIndex = -1;
		/// <summary>
		/// int.MinValue means not yet computed, -1 (noUnitContactIndex) means no unit stands in,
		/// and any other value is an index into Units.
		/// </summary>
		int _unitIndex = int.MinValue;
		int _streetNumberAsInt = int.MinValue;
		int _effectiveNumberAsInt = int.MinValue;
		const int MaxStreetNumber = 9999;
		const int MaxFloorNumber = 999;

		public StreetAddress()
		{
			_number = null;
			DisplayStreetNumber = null;
			Units = new List<AddressUnit>();
			StreetNumberAsInt = -1;
		}

		public StreetAddress(StreetAddress clone)
		{
			// The field is assigned directly, so StreetNumberAsInt is copied rather than reparsed;
			// the new list still holds the same AddressUnit objects.
			_number = clone._number;
			DisplayStreetNumber = clone.DisplayStreetNumber;
			Units = new List<AddressUnit>(clone.Units);
			StreetNumberAsInt = clone.StreetNumberAsInt;
		}

		public override bool Equals(object obj)
		{
			var asStreetAddress = obj as StreetAddress;

			if (asStreetAddress == null)
			{
				return false;
			}
			
			// StreetNumberAsInt is left out because it is derived from _number; GetHashCode mixes
			// the same three parts.
			return _number == asStreetAddress._number &&
				   DisplayStreetNumber == asStreetAddress.DisplayStreetNumber &&
				   ArrayUtils.AreEqual(Units, asStreetAddress.Units);
		}

		public override int GetHashCode()
		{
			var hashCode = _number == null ? 0 : _number.GetHashCode();

			foreach (var unit in Units)
			{
				hashCode ^= unit.GetHashCode();
			}

			if (DisplayStreetNumber != null)
			{
				hashCode ^= DisplayStreetNumber.GetHashCode();
			}

			return hashCode;
		}

		public string StreetNumber
		{
			get
			{
				return _number;
			}
			set
			{
				_unitIndex = int.MinValue; // reset index counter and force an update next time it's retrieved.
				_number = value;
				UpdateOtherValues();
			}
		}

		public string DisplayStreetNumber
		{
			get
			{
				return _displayStreetNumber;
			}
			set
			{
				_displayStreetNumber = value;
			}
		}

		public List<AddressUnit> Units
		{
			get
			{
				return _units;
			}
			set
			{
				_units = value;
			}
		}

		public int StreetNumberAsInt
		{
			get
			{
				return _streetNumberAsInt;
			}
			private set
			{
				_streetNumberAsInt = value;
			}
		}

		static string StreetNumberRegexString = @"(?<number>[0-9]+)[a-z]{0,2}";
		static readonly Regex HouseNumberRegex = new Regex(string.Format("^{0}$",
								StreetNumberRegexString), RegexOptions.IgnoreCase | RegexOptions.Compiled);
		static readonly List<string> NumberAppendix = new List<string>{ "st", "nd", "rd", "th" };

		static readonly Regex AddressRegex = new Regex(string.Format(@"^{0}([-\s][0-9]+[a-z]*)*$", StreetNumberRegexString),
						RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public bool AddUnit(AddressUnit unit)
		{
			// A second unit of an existing type is rejected. Text with no leading number parses to
			// -1 and passes the range check. For example, floor "1200" fails because it is over
			// 999, while unit "1200" is accepted.
			if (!Units.Exists(u => u.UnitType == unit.UnitType))
			{
				var unitNumber = ParseStreetNumber(unit.Unit);

				if (unitNumber > MaxStreetNumber || (unit.UnitType == UnitType.Floor && unitNumber > MaxFloorNumber))
				{
					return false;
				}

				_unitIndex = int.MinValue;
				Units.Add(unit);
				return true;
			}
			return false;
		}

		public string EffectiveStreetNumber
		{
			get
			{
				UpdateUnitIndex();

				if (_unitIndex < 0)
				{
					return StreetNumber;
				}
				else
				{
					return Units[_unitIndex].Unit;
				}
			}
		}

		public int EffectiveStreetNumberAsInt
		{
			get
			{
				// Reading EffectiveStreetNumber runs UpdateUnitIndex, so after one recompute the
				// cached value is reused until StreetNumber or AddUnit resets the index.
				if (_effectiveNumberAsInt == int.MinValue || _unitIndex == int.MinValue)
				{
					var unitNumber = EffectiveStreetNumber;
					_effectiveNumberAsInt = unitNumber == null ? -1 : ParseStreetNumber(unitNumber);
				}
				return _effectiveNumberAsInt;
			}
		}

		public List<AddressUnit> OtherUnits
		{
			get
			{
				UpdateUnitIndex();

				if (_unitIndex < 0)
				{
					return Units;
				}

				// Returns a copy without the unit acting as the street number; with no such unit,
				// the live Units list itself is returned.
				var others = new List<AddressUnit>(Units);
				others.RemoveAt(_unitIndex);
				return others;
			}
		}

		void UpdateUnitIndex()
		{
			if (_unitIndex == int.MinValue)
			{
				_unitIndex = noUnitContactIndex;

				if (_number == null)
				{
					// The loop does not break, so the last Unit-type entry wins.
					for (var i = 0; i < Units.Count; i++)
					{
						if (Units[i].UnitType == UnitType.Unit)
						{
							_unitIndex = i;
						}
					}
				}
			}
		}

		void UpdateOtherValues()
		{
			StreetNumberAsInt = ParseStreetNumber(_number);
		}

		internal static int ParseStreetNumber(string unit)
		{
			if (unit != null)
			{
				// The match needs leading digits with up to two letters, optionally followed by
				// hyphen- or space-separated numbers, so "12b-14" gives 12. "Flat 3" does not
				// match and leaves the group empty, so it yields -1, as do null and digit runs too
				// large for int.
				var match = AddressRegex.Match(unit);

				int number;

				if (int.TryParse(match.Groups["number"].Value, out number))
				{
					return number;
				}
			}

			return -1;
		}

		internal static bool IsValidStreetNumber(string number)
		{
			// For example, "12a" passes both checks, while "21st" matches HouseNumberRegex but is
			// rejected by its suffix.
			return HouseNumberRegex.IsMatch(number) && !ContainsJunkSuffix(number);
		}

		static bool ContainsJunkSuffix(string number)
		{
			return ArrayUtils.Any(NumberAppendix, suffix => number.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
		}

		internal string GetDisplayNumber()
		{
			UpdateUnitIndex();

			if (_unitIndex >= 0)
			{
				return EffectiveStreetNumber;
			}
			else
			{
				return DisplayStreetNumber;
			}
		}
	}
}
