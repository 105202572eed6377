/*
 * Converts a date range between two packed 32-bit blocks and separate fields. In the start block,
 * bit 31 is the exclude flag, bits 17–30 the year (0–16383), 13–16 the month, 8–12 the day and 0–7
 * the time. The end block uses the same layout without the flag. The constructor unpacks both
 * blocks. GetStartBytes and GetEndBytes each repack one block into four big-endian bytes.
 */
namespace Zennetia.SyraLor.Internal {
	using System;
	using NativeInterop;

	[Unobfuscated]
	internal struct DateRangeConstraint {
		private const int __dayBitLength = 5;
		private const int __monthBitLength = 4;
		private const int __yearBitLength = 14;
		private const int __timeBitLength = 8;

		public bool ExcludeDate;
		public int StartDay;
		public int StartMonth;
		public int StartYear;
		public int StartTime;
		public int EndDay;
		public int EndMonth;
		public int EndYear;
		public int EndTime;

		private static readonly BitSection __excludeDateSection = new SingleBitSection (31);
		private static readonly BitSection __yearSection = new BitSection (17, __yearBitLength);
		private static readonly BitSection __monthSection = new BitSection (13, __monthBitLength);
		private static readonly BitSection __daySection = new BitSection (8, __dayBitLength);
		private static readonly BitSection __timeSection = new BitSection (0, __timeBitLength);

		/// <summary>
		/// All four bytes are kept because the start block's flag and year reach the top byte.
		/// </summary>
		private static readonly int __blockByteLength = sizeof(Int32);

		/// <summary>
		/// Bit 31 of endBlockValue is never read, so an exclude flag there is lost on a round trip.
		/// </summary>
		public DateRangeConstraint(int startBlockValue, int endBlockValue)
		{
			ExcludeDate = BitFieldHelper.ReadFlag (startBlockValue, __excludeDateSection);
			StartYear = BitFieldHelper.ReadBits (startBlockValue, __yearSection);
			StartMonth = BitFieldHelper.ReadBits (startBlockValue, __monthSection);
			StartDay = BitFieldHelper.ReadBits (startBlockValue, __daySection);
			StartTime = BitFieldHelper.ReadBits (startBlockValue, __timeSection);
			EndYear = BitFieldHelper.ReadBits (endBlockValue, __yearSection);
			EndMonth = BitFieldHelper.ReadBits (endBlockValue, __monthSection);
			EndDay = BitFieldHelper.ReadBits (endBlockValue, __daySection);
			EndTime = BitFieldHelper.ReadBits (endBlockValue, __timeSection);
		}

		public byte[] GetStartBytes ()
		{
			int blockValue = 0;
			blockValue = BitFieldHelper.WriteFlag (blockValue, ExcludeDate, __excludeDateSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, StartYear, __yearSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, StartMonth, __monthSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, StartDay, __daySection);
			blockValue = BitFieldHelper.WriteBits (blockValue, StartTime, __timeSection);
			// Example: ExcludeDate false, year 2024, month 3, day 15, time 0 gives 0x0FD00000 |
			// 0x6000 | 0xF00 = 0x0FD06F00, bytes 0F D0 6F 00. With ExcludeDate set the first byte
			// becomes 8F.
			return BitFieldHelper.ToBigEndianBytes(blockValue, __blockByteLength);
		}

		public byte[] GetEndBytes ()
		{
			int blockValue = 0;
			// No flag is written here, so bit 31 of the end block is always 0.
			blockValue = BitFieldHelper.WriteBits (blockValue, EndYear, __yearSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, EndMonth, __monthSection);
			blockValue = BitFieldHelper.WriteBits (blockValue, EndDay, __daySection);
			blockValue = BitFieldHelper.WriteBits (blockValue, EndTime, __timeSection);
			return BitFieldHelper.ToBigEndianBytes(blockValue, __blockByteLength);
		}
	}
}
