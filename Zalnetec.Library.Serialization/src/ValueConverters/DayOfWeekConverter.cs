/*
 * Maps text to a DayOfWeek and back through DayOfWeekHelper, with Monday as the default value.
 */
using System;

namespace Zalnetec.Library.Serialization.ValueConverters
{
	public class DayOfWeekConverter : SerializationValueConverter
	{
		protected override object ConversionImplementation(string text)
		{
			return Data.DayOfWeekHelper.Parse(text);
		}

		public override object DefaultValue
		{
			get { return DayOfWeek.Monday; }
		}

		protected override string ToStringImplementation(object obj)
		{
			return Data.DayOfWeekHelper.ToString((DayOfWeek)obj);
		}
	}
}
