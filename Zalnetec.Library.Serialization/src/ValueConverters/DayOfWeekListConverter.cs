/*
 * Converts text to a List<DayOfWeek> and back through DayOfWeekHelper. DefaultValue builds a new
 * empty list on each read, so no default instance is shared.
 */
using System;
using System.Collections.Generic;

namespace Zalnetec.Library.Serialization.ValueConverters
{
	public class DayOfWeekListConverter : SerializationValueConverter
	{
		protected override object ConversionImplementation(string text)
		{
			return Data.DayOfWeekHelper.ParseList(text);
		}

		public override object DefaultValue
		{
			get { return new List<DayOfWeek>(); }
		}

		protected override string ToStringImplementation(object obj)
		{
			return Data.DayOfWeekHelper.ToString((List<DayOfWeek>)obj);
		}
	}
}
