// Condition blocks of link constraints that hold on days of the month in a year, on days of a
// week of the month or of the year, and on weeks of the month. Each is read from one 32-bit block
// (two for a start and an end), laid out like the other calendar constraints: the exclude flag
// in bit 31, the from-end flag in bit 30, the start and end times in the lowest bytes.
namespace Zennetia.SyraLor.Internal {
	using System;
	using NativeInterop;

	[Unobfuscated]
	internal struct DayOfMonthOfYearConstraint {
		public bool ExcludeDate;
		public bool FromEnd;
		public int StartMonth;
		public int StartDay;
		public int StartTime;
		public int EndMonth;
		public int EndDay;
		public int EndTime;

		private static readonly BitSection __excludeDateSection = new SingleBitSection (31);
		private static readonly BitSection __fromEndSection = new SingleBitSection (30);
		private static readonly BitSection __monthSection = new BitSection (13, 4);
		private static readonly BitSection __daySection = new BitSection (8, 5);
		private static readonly BitSection __timeSection = new BitSection (0, 8);

		public DayOfMonthOfYearConstraint (int startBlockValue, int endBlockValue)
		{
			ExcludeDate = BitFieldHelper.ReadFlag (startBlockValue, __excludeDateSection);
			FromEnd = BitFieldHelper.ReadFlag (startBlockValue, __fromEndSection);
			StartMonth = BitFieldHelper.ReadBits (startBlockValue, __monthSection);
			StartDay = BitFieldHelper.ReadBits (startBlockValue, __daySection);
			StartTime = BitFieldHelper.ReadBits (startBlockValue, __timeSection);
			EndMonth = BitFieldHelper.ReadBits (endBlockValue, __monthSection);
			EndDay = BitFieldHelper.ReadBits (endBlockValue, __daySection);
			EndTime = BitFieldHelper.ReadBits (endBlockValue, __timeSection);
		}
	}

	[Unobfuscated]
	internal struct DayOfWeekOfMonthConstraint {
		public bool ExcludeDate;
		public bool FromEnd;
		public int StartDay;
		public int StartWeek;
		public int StartTime;
		public int EndDay;
		public int EndWeek;
		public int EndTime;

		private static readonly BitSection __excludeDateSection = new SingleBitSection (31);
		private static readonly BitSection __fromEndSection = new SingleBitSection (30);
		private static readonly BitSection __startDaySection = new BitSection (27, 3);
		private static readonly BitSection __startWeekSection = new BitSection (24, 3);
		private static readonly BitSection __endDaySection = new BitSection (20, 3);
		private static readonly BitSection __endWeekSection = new BitSection (16, 3);
		private static readonly BitSection __startTimeSection = new BitSection (8, 8);
		private static readonly BitSection __endTimeSection = new BitSection (0, 8);

		public DayOfWeekOfMonthConstraint (int blockValue)
		{
			ExcludeDate = BitFieldHelper.ReadFlag (blockValue, __excludeDateSection);
			FromEnd = BitFieldHelper.ReadFlag (blockValue, __fromEndSection);
			StartDay = BitFieldHelper.ReadBits (blockValue, __startDaySection);
			StartWeek = BitFieldHelper.ReadBits (blockValue, __startWeekSection);
			EndDay = BitFieldHelper.ReadBits (blockValue, __endDaySection);
			EndWeek = BitFieldHelper.ReadBits (blockValue, __endWeekSection);
			StartTime = BitFieldHelper.ReadBits (blockValue, __startTimeSection);
			EndTime = BitFieldHelper.ReadBits (blockValue, __endTimeSection);
		}
	}

	[Unobfuscated]
	internal struct DayOfWeekOfYearConstraint {
		public bool ExcludeDate;
		public int StartDay;
		public int StartWeek;
		public int StartTime;
		public int EndDay;
		public int EndWeek;
		public int EndTime;

		private static readonly BitSection __excludeDateSection = new SingleBitSection (31);
		private static readonly BitSection __daySection = new BitSection (14, 3);
		private static readonly BitSection __weekSection = new BitSection (8, 6);
		private static readonly BitSection __timeSection = new BitSection (0, 8);

		public DayOfWeekOfYearConstraint (int startBlockValue, int endBlockValue)
		{
			ExcludeDate = BitFieldHelper.ReadFlag (startBlockValue, __excludeDateSection);
			StartDay = BitFieldHelper.ReadBits (startBlockValue, __daySection);
			StartWeek = BitFieldHelper.ReadBits (startBlockValue, __weekSection);
			StartTime = BitFieldHelper.ReadBits (startBlockValue, __timeSection);
			EndDay = BitFieldHelper.ReadBits (endBlockValue, __daySection);
			EndWeek = BitFieldHelper.ReadBits (endBlockValue, __weekSection);
			EndTime = BitFieldHelper.ReadBits (endBlockValue, __timeSection);
		}
	}

	[Unobfuscated]
	internal struct WeekOfMonthConstraint {
		public bool ExcludeDate;
		public bool FromEnd;
		public int StartWeek;
		public int EndWeek;
		public int StartTime;
		public int EndTime;

		private static readonly BitSection __excludeDateSection = new SingleBitSection (31);
		private static readonly BitSection __fromEndSection = new SingleBitSection (30);
		private static readonly BitSection __startWeekSection = new BitSection (20, 3);
		private static readonly BitSection __endWeekSection = new BitSection (16, 3);
		private static readonly BitSection __startTimeSection = new BitSection (8, 8);
		private static readonly BitSection __endTimeSection = new BitSection (0, 8);

		public WeekOfMonthConstraint (int blockValue)
		{
			ExcludeDate = BitFieldHelper.ReadFlag (blockValue, __excludeDateSection);
			FromEnd = BitFieldHelper.ReadFlag (blockValue, __fromEndSection);
			StartWeek = BitFieldHelper.ReadBits (blockValue, __startWeekSection);
			EndWeek = BitFieldHelper.ReadBits (blockValue, __endWeekSection);
			StartTime = BitFieldHelper.ReadBits (blockValue, __startTimeSection);
			EndTime = BitFieldHelper.ReadBits (blockValue, __endTimeSection);
		}
	}
}
