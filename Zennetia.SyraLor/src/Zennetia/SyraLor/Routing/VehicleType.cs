using System;

namespace Zennetia.SyraLor.Routing
{
   /// <summary>
   /// Enumerated values representing the different classes of vehicles that can be used
   /// as the requested route type
   /// </summary>
	[Flags]
	public enum VehicleType
		: int
	{
		/// <summary>
		/// Default
		/// </summary>
		Default = 0x0000,

		Auto = 0x0001,
		Bus = 0x0002,
		Taxi = 0x0004,
		CarPool = 0x0008,
		Pedestrian = 0x0010,
		Emergency = 0x0100,

		StraightTruck = 0x0200,
		TractorSemiTrailer = 0x0400,
		StandardDouble = 0x0800,
		IntermediateDouble = 0x1000,
		LongDouble = 0x2000,
		Triple = 0x4000,
		OtherLCV = 0x8000,
		Unknown = 0x10000,

		/// <summary>
		/// This combines the truck bits 0x0200 through 0x8000 into 0xFE00.
		/// </summary>
		Truck = StraightTruck |
				  TractorSemiTrailer |
				  StandardDouble |
				  IntermediateDouble |
				  LongDouble |
				  Triple |
				  OtherLCV,

		/// <summary>
		/// All is 0xFF0F. It excludes Pedestrian (0x10) and Unknown (0x10000), so an All mask does
		/// not match those two.
		/// </summary>
		All = Default |
				Auto |
				Bus |
				Taxi |
				CarPool |
				Emergency |
				Truck,

		/// <summary>
		/// With Emergency (0x100) removed, this is 0xFE0F.
		/// </summary>
		AllButEmergency = All & ~Emergency,

		// no particular vehicle (the same as Default)
		None = Default,

		// any vehicle (the same as All)
		Any = All
	}
}
