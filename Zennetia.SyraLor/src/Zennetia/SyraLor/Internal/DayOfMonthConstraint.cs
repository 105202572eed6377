/*
 * Converts a day-of-month range with times to and from one packed 32-bit block. Bit 31 is the
 * exclude flag. Bits 24–30 hold the start day and 16–22 the end day, each 0–127. Bits 8–15 hold
 * the start time and 0–7 the end time. Bit 23 is neither read nor written.
 */
namespace Zennetia.SyraLor.Internal {
	using System;
	using NativeInterop;

	[Unobfuscated]
	internal struct DayOfMonthConstraint {
		private const int __dayBitLength = 7;
		private const int __timeBitLength = 8;

		public bool ExcludeDate;
		public int StartDay;
		public int StartTime;
		public int EndDay;
		public int EndTime;

		private static readonly BitSection __excludeDateSection = new SingleBitSection (31);
		private static readonly BitSection __startDaySection = new BitSection (24, __dayBitLength);
		private static readonly BitSection __endDaySection = new BitSection (16, __dayBitLength);
		private static readonly BitSection __startTimeSection = new BitSection (8, __timeBitLength);
		private static readonly BitSection __endTimeSection = new BitSection (0, __timeBitLength);

		private static readonly int __blockByteLength = sizeof (Int32);

		public DayOfMonthConstraint (int blockValue)
		{
			ExcludeDate = BitFieldHelper.ReadFlag (blockValue, __excludeDateSection);
			StartDay = BitFieldHelper.ReadBits (blockValue, __startDaySection);
			EndDay = BitFieldHelper.ReadBits (blockValue, __endDaySection);
			StartTime = BitFieldHelper.ReadBits (blockValue, __startTimeSection);
			EndTime = BitFieldHelper.ReadBits (blockValue, __endTimeSection);
		}

		/// <summary>
		/// Fields are written in a different order from their bit positions, which is harmless
		/// because the sections never overlap.
		/// </summary>
		public byte[] GetBytes ()
		{
			int blockValue = 0;
			blockValue = BitFieldHelper.WriteFlag (blockValue, ExcludeDate, __excludeDateSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, StartDay, __startDaySection);
			blockValue = BitFieldHelper.WriteBits (blockValue, StartTime, __startTimeSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, EndDay, __endDaySection);
			blockValue = BitFieldHelper.WriteBits (blockValue, EndTime, __endTimeSection);
			// Example: start day 1, end day 31, start time 0, end time 255 gives 0x011F00FF, bytes
			// 01 1F 00 FF; setting ExcludeDate turns the first byte into 81.
			return BitFieldHelper.ToBigEndianBytes (blockValue, __blockByteLength);
		}
	}
}
