using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Addresses
{
	/// <summary>
	/// Root of the address format data read from JSON; the setters are internal, so only this
	/// assembly fills the arrays, and any of them stays null until set.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	internal class AddressFormatData
	{
		public AddressFormatData()
		{
		}

		/// <summary>
		/// Get/Set the list of unit name groups.
		/// </summary>
		[Serialize]
		public UnitNameGroup[] UnitNameGroups
		{
			get; internal set;
		}

		/// <summary>
		/// Get/Set the list of address format groups.
		/// </summary>
		[Serialize]
		public AddressFormatGroup[] AddressFormatGroups
		{
			get; internal set;
		}

		/// <summary>
		/// Get/Set the list of additional field names.
		/// </summary>
		[Serialize]
		public string[] FieldNames
		{
			get; internal set;
		}
	}
}
