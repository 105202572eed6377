using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.ZipCodes
{
	/// <summary>
	///    A geocodable zip code type
	/// </summary>
	public enum ZipCodeType
      : int
   {
		/// <summary>Zip code covers an area with non unique boundaries</summary>
		NON_UNIQUE = 0x00,

		/// <summary>Zip code covers a certain organization with unique geography</summary>
		UNIQUE_ORGANIZATION = 0x01,

		/// <summary>Zip code covers an area with a postal service box</summary>
		PO_BOX = 0x02
	};
}
