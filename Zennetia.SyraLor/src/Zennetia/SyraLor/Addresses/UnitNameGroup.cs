/*
 * Maps each unit type to a display name under a group name, which AddressUnit.ToLocalizedString
 * looks up. The dictionary passed in is kept rather than copied, so later changes to it show
 * through the indexer.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Addresses
{
	/// <summary>
	/// Used to encapsulate the reference to unit names.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	internal class UnitNameGroup : FormattingGroup
	{
		Dictionary<UnitType, string> _unitTypes;

		public UnitNameGroup(string name, Dictionary<UnitType, string> unitTypes)
			: base(name)
		{
			_unitTypes = unitTypes;
		}

		public string this[UnitType type]
		{
			get
			{
				return _unitTypes[type];
			}
			set
			{
				_unitTypes[type] = value;
			}
		}

		[Serialize]
		internal Dictionary<string, string> UnitNames
		{
			get
			{
				var dict = new Dictionary<string, string>();
				foreach (var key in _unitTypes.Keys)
				{
					// Builds a fresh dictionary keyed by enum member names, so edits to the
					// returned value do not reach _unitTypes.
					dict[Enum.GetName(typeof(UnitType), key)] = _unitTypes[key];
				}
				return dict;
			}
		}
	}
}
