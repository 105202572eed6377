/*
 * Pairs a unit type with its unit text, normalized by the public constructor, and reads and writes
 * that pair as JSON under the short keys "ut" and "u".
 */
using System;
using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Addresses
{
	[JSONSerializable]
	public class AddressUnit
	{
		internal AddressUnit()
		{
		}

		public AddressUnit(UnitType unitType, string unit)
		{
			UnitType = unitType;
			Unit = FormatUnit(unit);
		}

		[Serialize(StartAtVersion = "4.30")]
		public UnitType UnitType
		{
			get; set;
		}

		[Serialize(StartAtVersion = "4.30")]
		public string Unit
		{
			get; set;
		}

		private string FormatUnit(string unit)
		{
			// Only a leading letter is capitalized: "FLAT" becomes "Flat", "12B" becomes "12b",
			// and null stays null.
			if (string.IsNullOrEmpty(unit) || !Char.IsLetter(unit[0]))
			{
				return unit == null ? null : unit.ToLower();
			}

			return unit[0].ToString().ToUpper() + (unit.Length > 1 ? unit.Substring(1).ToLower() : string.Empty);
		}

		public override bool Equals(object other)
		{
			var otherAddressUnit = other as AddressUnit;
			if (otherAddressUnit == null)
			{
				return false;
			}

			return UnitType == otherAddressUnit.UnitType && Unit == otherAddressUnit.Unit;
		}

		public override int GetHashCode()
		{
			return UnitType.GetHashCode() ^ Unit.GetHashCode();
		}

		public override string ToString()
		{
			return UnitType.ToString() + " " + Unit;
		}

		internal string ToLocalizedString(UnitNameGroup localizedUnitTypes)
		{
			return localizedUnitTypes[UnitType] + " " + Unit;
		}

		internal JSONObject ToJSON()
		{
			var unit = new JSONObject()
			{
				{"ut", UnitType.ToString()},
				{"u", Unit}
			};

			return unit;
		}

		internal void FromJSON(JSONObject source)
		{
			// A missing or unrecognized "ut" falls back to UnitType.Unit, and a missing "u" falls
			// back to an empty string. Unit is stored as read, without FormatUnit.
			var unitType = source.Get<string>("ut", UnitType.Unit.ToString());

			UnitType result;
			if (Enum.TryParse(unitType, out result))
			{
				UnitType = result;
			}
			else
			{
				UnitType = UnitType.Unit;
			}

			Unit = source.Get<string>("u", string.Empty);
		}
	}
}
