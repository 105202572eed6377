/*
 * Converts a weekly day mask with a time window to and from one packed block. Bit 23 is the
 * exclude flag. Bits 22 down to 16 hold Sunday through Saturday as Days[0] to Days[6]. Bits 8–15
 * hold the start time and bits 0–7 the end time. Bits 24–31 are neither read nor written, so
 * GetBytes emits only three bytes.
 */
namespace Zennetia.SyraLor.Internal {
	using System;
	using NativeInterop;

	[Unobfuscated]
	internal struct DayMaskConstraint {
		private const int __timeBitLength = 8;

		public bool ExcludeDate;
		public int StartTime;
		public int EndTime;
		/// <summary>
		/// Must hold at least seven entries before GetBytes is called; a default struct leaves it
		/// null, and GetBytes then throws NullReferenceException.
		/// </summary>
		public bool[] Days;

		private static readonly BitSection __excludeDateSection = new SingleBitSection (23);
		private static readonly BitSection __sunSection = new SingleBitSection (22);
		private static readonly BitSection __monSection = new SingleBitSection (21);
		private static readonly BitSection __tueSection = new SingleBitSection (20);
		private static readonly BitSection __wedSection = new SingleBitSection (19);
		private static readonly BitSection __thuSection = new SingleBitSection (18);
		private static readonly BitSection __friSection = new SingleBitSection (17);
		private static readonly BitSection __satSection = new SingleBitSection (16);
		private static readonly BitSection __startTimeSection = new BitSection (8, __timeBitLength);
		private static readonly BitSection __endTimeSection = new BitSection (0, __timeBitLength);

		/// <summary>
		/// Three bytes, because no field uses bits 24–31, so the dropped top byte is always zero.
		/// </summary>
		private static readonly int __blockByteLength = sizeof (Int32) - 1;

		public DayMaskConstraint (int blockValue)
		{
			// Any bits set in the top byte of blockValue are ignored.
			ExcludeDate = BitFieldHelper.ReadFlag (blockValue, __excludeDateSection);
			Days = new bool [7];
			// Index 0 is Sunday at bit 22, and each later day sits one bit lower, down to Saturday
			// at bit 16.
			Days [0] = BitFieldHelper.ReadFlag (blockValue, __sunSection);
			Days [1] = BitFieldHelper.ReadFlag (blockValue, __monSection);
			Days [2] = BitFieldHelper.ReadFlag (blockValue, __tueSection);
			Days [3] = BitFieldHelper.ReadFlag (blockValue, __wedSection);
			Days [4] = BitFieldHelper.ReadFlag (blockValue, __thuSection);
			Days [5] = BitFieldHelper.ReadFlag (blockValue, __friSection);
			Days [6] = BitFieldHelper.ReadFlag (blockValue, __satSection);
			StartTime = BitFieldHelper.ReadBits (blockValue, __startTimeSection);
			EndTime = BitFieldHelper.ReadBits (blockValue, __endTimeSection);
		}

		public byte[] GetBytes ()
		{
			int blockValue = 0;
			blockValue = BitFieldHelper.WriteFlag (blockValue, ExcludeDate, __excludeDateSection);
			blockValue = BitFieldHelper.WriteFlag (blockValue, Days [0], __sunSection);
			blockValue = BitFieldHelper.WriteFlag (blockValue, Days [1], __monSection);
			blockValue = BitFieldHelper.WriteFlag (blockValue, Days [2], __tueSection);
			blockValue = BitFieldHelper.WriteFlag (blockValue, Days [3], __wedSection);
			blockValue = BitFieldHelper.WriteFlag (blockValue, Days [4], __thuSection);
			blockValue = BitFieldHelper.WriteFlag (blockValue, Days [5], __friSection);
			blockValue = BitFieldHelper.WriteFlag (blockValue, Days [6], __satSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, StartTime, __startTimeSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, EndTime, __endTimeSection);
			// Example: Monday to Friday set, ExcludeDate false, start 8, end 17 gives 0x3E0000 |
			// 0x800 | 0x11 = 0x003E0811, written as 3E 08 11.
			return BitFieldHelper.ToBigEndianBytes (blockValue, __blockByteLength);
		}
	}
}
