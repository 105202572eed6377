/*
 * Holds one routing constraint that starts at a link: the chain of links, a speed, a time penalty,
 * the end locations and a set of condition blocks. The internal constructor turns a penalty in
 * centiseconds into a TimeSpan and copies the condition list into an array. IsPreferred scans the
 * blocks for a preferred-route marker. ToString builds a readable summary, decoding each block
 * through its constraint type into month, day, week and 15-minute time ranges. Some block types
 * span two consecutive blocks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    public class ConstraintLinks
    {
        [Serialize]public ulong fromLinkId;
        [Serialize]public uint milesPerHour;
        [Serialize,OptionalMember]public TimeSpan TimePenalty;
        [Serialize] public ulong[] links;
        [Serialize]public LatLon startLocation, endLocation;
        [Serialize]public ConditionBlock[] conditions;
        [Serialize(StartAtVersion = "4.11.0.0"),OptionalMember]public bool IsDynamic;
        /// <summary>
        /// Not marked for serialization; only the internal constructor sets it and only ToString
        /// reads it.
        /// </summary>
        bool IsRoadEdit;

        /// <summary>
        /// Leaves links and conditions null, so IsPreferred and ToString fail until they are set.
        /// </summary>
        protected internal ConstraintLinks() { }

        internal ConstraintLinks(ulong fromLinkId, uint milesPerHour, uint penaltyCentiseconds, ulong[] links,
            bool isDynamic, bool isRoadEdit,LatLon startLocation, LatLon endLocation 
          , List<ConditionBlock> conditions)
        {
            this.fromLinkId = fromLinkId;
            this.milesPerHour = milesPerHour;
            this.links = links;
            this.startLocation = startLocation;
            this.endLocation = endLocation;
            // conditions must not be null; ToArray copies it, so later changes to the caller's
            // list do not reach this object.
            this.conditions = conditions.ToArray();
            // Dividing by 100.0 keeps fractions: 250 centiseconds becomes 2.5 seconds.
            TimePenalty = TimeSpan.FromSeconds(penaltyCentiseconds / 100.0d);
            this.IsDynamic = isDynamic;
            this.IsRoadEdit = isRoadEdit;
        }

        public bool IsPreferred()
        {
            // Returns on the first PreferredRoute block; an empty array gives false.
            foreach (ConditionBlock condition in conditions)
            {
                if (condition.blockType == ConstraintBlockType.PreferredRoute)
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            // For fromLinkId 5 and links 7, 9 this begins "Start Link Id: 5, ->7->9, Speed: ".
            StringBuilder builder = new StringBuilder("Start Link Id: " + this.fromLinkId + ", ");
            foreach (ulong link in links)
            {
                builder.Append("->" + link);
            }
            if (links.Length > 0)
                builder.Append(", ");
            builder.Append("Speed: " + milesPerHour + "mph, ");
            // The end location is shown only when the chain has more than one link.
            if (links.Length > 1)
                builder.Append("End Location: (" + endLocation + "), ");
            if (IsRoadEdit)
                builder.Append("RoadEdit: true, ");
            builder.Append("Conditions: {");
            // Two-block types read conditions[i+1] and skip it with i++. The separator check uses
            // the advanced index, so no comma follows the final pair.
            for (int i = 0; i < conditions.Length; i++)
            {
                builder.Append(conditions[i].blockType.ToString() + ": ");
                switch (conditions[i].blockType)
                {
                    case ConstraintBlockType.VehicleType:
                        builder.Append((VehicleType)conditions[i].blockValue);
                        break;
                    case ConstraintBlockType.DayMask:
                        builder.Append(GetDayMaskString(conditions[i].blockValue));
                        break;
                    case ConstraintBlockType.DateRange:
                        // The date range's second half is the next block, so a DateRange block
                        // must not be last.
                        builder.Append(GetDateRangeString(conditions[i].blockValue, conditions[i+1].blockValue));
                        i++;
                        break;
                    case ConstraintBlockType.DayOfMonth:
                        builder.Append(GetDayOfMonthString(conditions[i].blockValue));
                        break;
                    case ConstraintBlockType.WeekOfMonth:
                        builder.Append(GetWeekOfMonthString(conditions[i].blockValue));
                        break;
                    case ConstraintBlockType.DayOfWeekOfYear:
                        builder.Append(GetDayOfWeekOfYearString(conditions[i].blockValue, conditions[i + 1].blockValue));
                        i++;
                        break;
                    case ConstraintBlockType.DayOfWeekOfMonth:
                        builder.Append(GetDayOfWeekOfMonthString(conditions[i].blockValue));
                        break;
                    case ConstraintBlockType.MonthOfYear:
                        builder.Append(GetMonthOfYearString(conditions[i].blockValue));
                        break;
                    case ConstraintBlockType.DayOfMonthOfYear:
                        builder.Append(GetDayOfMonthOfYearString(conditions[i].blockValue, conditions[i + 1].blockValue));
                        i++;
                        break;
                    case ConstraintBlockType.CustomRoutingAccessKey:
                        // Formats the single key through Route's converter and takes its first
                        // string.
                        builder.Append(Route.ConvertCustomRoutingAccessKeysToStrings(new[] {(uint)conditions[i].blockValue})[0]);
                        break;
                    default:
                        // Any other type prints its raw block value.
                        builder.Append(conditions[i].blockValue);
                        break;
                }
                if (i < conditions.Length - 1)
                    builder.Append(", ");
            }
            builder.Append('}');
            return builder.ToString();
        }

        private string GetDayOfMonthOfYearString(int startBlockValue, int endBlockValue)
        {
            // Months run 1 to 12 and index monthNames after subtracting 1.
            DayOfMonthOfYearConstraint constraint = new DayOfMonthOfYearConstraint(startBlockValue, endBlockValue);
            string NOT = string.Empty;
            if (constraint.ExcludeDate) NOT = "Excluding ";
            List<string> monthNames = new List<string>() { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
            int startMonth = constraint.StartMonth;
            int endMonth = constraint.EndMonth;
            //Reverse month if it is from end
            if (constraint.FromEnd)
            {
                // Counting from the end mirrors the month: 13 - 1 = 12, so the first month from
                // the end prints as Dec.
                startMonth = 13 - constraint.StartMonth;
                endMonth = 13 - constraint.EndMonth;
            }
            string time = this.TimeBytesToString(constraint.StartTime, constraint.EndTime);
            return NOT + monthNames[startMonth - 1] + " " + constraint.StartDay + "-" + monthNames[endMonth - 1] + " " + constraint.EndDay + " " + time;
        }

        private string GetMonthOfYearString(int blockValue)
        {
            MonthOfYearConstraint constraint = new MonthOfYearConstraint(blockValue);
            string NOT = string.Empty;
            if (constraint.ExcludeDate) NOT = "Excluding ";
            List<string> monthNames = new List<string>() { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
            int startMonth = constraint.StartMonth;
            int endMonth = constraint.EndMonth;
            //Reverse month if it is from end
            if (constraint.FromEnd)
            {
                // Same mirroring as above, e.g. month 2 from the end gives 11, Nov.
                startMonth = 13 - startMonth;
                endMonth = 13 - endMonth;
            }
            string time = this.TimeBytesToString(constraint.StartTime, constraint.EndTime);
            return NOT + monthNames[startMonth - 1] + "-" + monthNames[endMonth - 1] + " " + time;
        }

        private string GetDayOfWeekOfMonthString(int blockValue)
        {
            DayOfWeekOfMonthConstraint constraint = new DayOfWeekOfMonthConstraint(blockValue);
            string NOT = string.Empty;
            if (constraint.ExcludeDate) NOT = "Excluding ";
            string fromEnd = string.Empty;
            if (constraint.FromEnd) fromEnd = "From End ";
            // Days 1 to 7 map to Sun through Sat after subtracting 1, so StartDay 2 prints Mon.
            List<string> dayNames = new List<string>() { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
            string time = this.TimeBytesToString(constraint.StartTime, constraint.EndTime);
            return NOT + fromEnd + dayNames[constraint.StartDay - 1] + " week " + constraint.StartWeek + "-" + 
                dayNames[constraint.EndDay - 1] + " week " + constraint.EndWeek + " " + time;
        }

        private string GetDayOfWeekOfYearString(int startBlockValue, int endBlockValue)
        {
            DayOfWeekOfYearConstraint constraint = new DayOfWeekOfYearConstraint(startBlockValue, endBlockValue);
            string NOT = string.Empty;
            if (constraint.ExcludeDate) NOT = "Excluding ";
            List<string> dayNames = new List<string>() { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
            string time = this.TimeBytesToString(constraint.StartTime, constraint.EndTime);
            return NOT + dayNames[constraint.StartDay - 1] + " week " + constraint.StartWeek + "-" +
                dayNames[constraint.EndDay - 1] + " week " + constraint.EndWeek + " " + time;
        }

        private string GetWeekOfMonthString(int blockValue)
        {
            WeekOfMonthConstraint constraint = new WeekOfMonthConstraint(blockValue);
            string NOT = string.Empty;
            if (constraint.ExcludeDate) NOT = "Excluding ";
            string fromEnd = string.Empty;
            if (constraint.FromEnd) fromEnd = "From End ";
            string time = this.TimeBytesToString(constraint.StartTime, constraint.EndTime);
            // Gives text such as "From End Weeks 1-2 08:00-09:00".
            return NOT + fromEnd + "Weeks " + constraint.StartWeek + "-" + constraint.EndWeek + " " + time;
        }

        private string GetDayOfMonthString(int blockValue)
        {
            DayOfMonthConstraint constraint = new DayOfMonthConstraint(blockValue);
            string NOT = string.Empty;
            if (constraint.ExcludeDate) NOT = "Excluding ";
            string time = this.TimeBytesToString(constraint.StartTime, constraint.EndTime);
            return NOT + constraint.StartDay + " to " + constraint.EndDay + " " + time;
        }

        private string GetDateRangeString(int startBlockValue, int endBlockValue)
        {
            DateRangeConstraint constraint = new DateRangeConstraint(startBlockValue, endBlockValue);
            string NOT = string.Empty;
            if (constraint.ExcludeDate) NOT = "Excluding ";
            // The DateTime constructor throws for an impossible year, month or day.
            // ToShortDateString follows the current culture.
            DateTime startDate = new DateTime(constraint.StartYear, constraint.StartMonth, constraint.StartDay);
            DateTime endDate = new DateTime(constraint.EndYear, constraint.EndMonth, constraint.EndDay);
            string time = this.TimeBytesToString(constraint.StartTime, constraint.EndTime);
            return NOT+ startDate.ToShortDateString() +  " - " + endDate.ToShortDateString() + " " + time;
        }

        private string GetDayMaskString(int blockValue)
        {
            DayMaskConstraint constraint = new DayMaskConstraint(blockValue);
            string day = string.Empty;
            if (constraint.ExcludeDate) day += "Excluding ";
            string[] days = new string[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
            for (int i = 0; i < 7; i++)
			{
                // Set days are joined without separators, so Monday and Wednesday give "MonWed".
                if (constraint.Days[i]) day += days[i];
			}
            day += " " + this.TimeBytesToString(constraint.StartTime, constraint.EndTime);
            return day;
            
        }

        /// <summary>
        /// Both values count 15-minute slots from midnight: 34 gives 510 minutes, printed as 08:30,
        /// and 96 prints as 24:00.
        /// </summary>
        private string TimeBytesToString(int start, int end)
        {
            int startHour = start * 15 / 60;
            int startMinute = start * 15 % 60;
            int endHour = end * 15 / 60;
            int endMinute = end * 15 % 60;
            string startTime = String.Format("{0:D2}:{1:D2}", startHour, startMinute);
            string endTime = String.Format("{0:D2}:{1:D2}", endHour, endMinute);
            return startTime + "-" + endTime;
        }
    }
}
