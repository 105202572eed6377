/*
 * Converts a month range with times to and from one packed 32-bit block. Bit 31 is the exclude
 * flag and bit 30 the FromEnd flag. Bits 20–23 hold the start month and 16–19 the end month, each
 * 0–15. Bits 8–15 hold the start time and 0–7 the end time. Bits 24–29 are neither read nor
 * written.
 */
namespace Zennetia.SyraLor.Internal {
	using System;
	using NativeInterop;

	[Unobfuscated]
	internal struct MonthOfYearConstraint {
		private const int __monthBitLength = 4;
		private const int __timeBitLength = 8;

		public bool ExcludeDate;
		public bool FromEnd;
		public int StartMonth;
		public int StartTime;
		public int EndMonth;
		public int EndTime;

		private static readonly BitSection __excludeDateSection = new SingleBitSection (31);
		private static readonly BitSection __fromEndSection = new SingleBitSection (30);
		private static readonly BitSection __startMonthSection = new BitSection (20, __monthBitLength);
		private static readonly BitSection __endMonthSection = new BitSection (16, __monthBitLength);
		private static readonly BitSection __startTimeSection = new BitSection (8, __timeBitLength);
		private static readonly BitSection __endTimeSection = new BitSection (0, __timeBitLength);

		private static readonly int __blockByteLength = sizeof (Int32);

		public MonthOfYearConstraint (int blockValue)
		{
			ExcludeDate = BitFieldHelper.ReadFlag (blockValue, __excludeDateSection);
			// The two flags are independent bits, so FromEnd is read the same way whether or not
			// ExcludeDate is set.
			FromEnd = BitFieldHelper.ReadFlag (blockValue, __fromEndSection);
			StartMonth = BitFieldHelper.ReadBits(blockValue, __startMonthSection);
			StartTime = BitFieldHelper.ReadBits(blockValue, __startTimeSection);
			EndMonth = BitFieldHelper.ReadBits(blockValue, __endMonthSection);
			EndTime = BitFieldHelper.ReadBits(blockValue, __endTimeSection);
		}

		public byte[] GetBytes ()
		{
			int blockValue = 0;
			// Setting bit 31 makes blockValue negative, but the big-endian conversion still yields
			// 0x80 or more as the first byte.
			blockValue = BitFieldHelper.WriteFlag (blockValue, ExcludeDate, __excludeDateSection);
			blockValue = BitFieldHelper.WriteFlag (blockValue, FromEnd, __fromEndSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, StartMonth, __startMonthSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, StartTime, __startTimeSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, EndMonth, __endMonthSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, EndTime, __endTimeSection);
			// Example: FromEnd true, months 1 to 12, both times 0 gives 0x40000000 | 0x100000 |
			// 0xC0000 = 0x401C0000, bytes 40 1C 00 00.
			return BitFieldHelper.ToBigEndianBytes (blockValue, __blockByteLength);
		}
	}
}
