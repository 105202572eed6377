using System;

namespace Zennetia.SyraLor.Routing
{
   /// <summary>
   /// Enumerated types na and classifications of vehicle loads which may have restrictions
   /// </summary>
	[Flags]
   public enum LoadType
      : int
   {
      /// <summary>
      /// No load or unknown.
      /// </summary>
      None = 0x00,

      Hazardous = 0x0100,
      Agricultural = 0x0200,
      /// <summary>
      /// 0x0300 equals Hazardous | Agricultural (0x0100 | 0x0200), so a bitwise flag test for
      /// either of those also matches BuildingMaterials. Compare whole values when the exact
      /// category matters.
      /// </summary>
      BuildingMaterials = 0x0300,
      NaturalResource = 0x0400,

      //Hazardous - For more refined values see the HazMat being the 0x100 bit to indicate this
      AllHazmat = Hazardous,

      //Hazardous
      //Codes shown are UN codes
      Hazmat_1 = Hazardous + 1, // - Explosives â€“ Class 1 explosives
      /// <summary>
      /// Each hazmat class is the Hazardous bit plus a small number, for example Hazmat_2 is
      /// 0x0102. Mask with 0xFF00 to get the category and 0x00FF to get the class.
      /// </summary>
      Hazmat_2 = Hazardous + 2, // - Class 2 Gases
      Hazmat_3 = Hazardous + 3, // - Flammable liquids (do not use mode flag)
      Hazmat_4 = Hazardous + 4, // - Class 4.1 - Flammable solids, 4.2 - Spontaneous combustion, 4.3 - Water reactivity
      Hazmat_5 = Hazardous + 5, // - Class 5.1 - Oxidizing substances, 5.2 -Organic peroxides
      Hazmat_6 = Hazardous + 6, // - Class 6.1 - Poisonous, 6.2 Infectious
      Hazmat_7 = Hazardous + 7, // - Class 7 Radioactive material
      Hazmat_8 = Hazardous + 8, // - Corrosive substances
      Hazmat_9 = Hazardous + 9, // - MISC

      Hazmat_I = Hazardous + 10, // Class I
      SanitaryWaste = Hazardous + 11,  // Class II
      GoodsHarmfulToWater = Hazardous + 12, // Class III


      //Natural Resource
      Coal = NaturalResource + 1, // - Resource table – coal
      /// <summary>
      /// Natural resource entries are NaturalResource plus an index, for example Forestry is
      /// 0x0402.
      /// </summary>
      Forestry = NaturalResource + 2,	// - Resource table – forestry
      Sand = NaturalResource + 3,    // - Resource table – sand
      Gravel = NaturalResource + 4,	// - Resource table – gravel (stone)

   }
}
