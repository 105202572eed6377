using Zalnetec.Library.Extensions;
using System;

namespace Zalnetec.Library.Serialization.ValueConverters
{
	public class DoubleConverter : SerializationValueConverter
	{
		protected override object ConversionImplementation(string text)
		{
			// If ThrowOnFail is false, invalid text does not throw and falls back to the default
			// of 0.
			if (!text.IsDouble())
			{
				if (ThrowOnFail) throw new FormatException(String.Format("Der Wert {0} ist keine gültige Dezimalzahl.", text));
			}
			return StringExtensions.ToDouble(text, (double)DefaultValue);
		}

		public override object DefaultValue
		{
			get { return 0d; }
		}

		protected override string ToStringImplementation(object obj)
		{
			return StringExtensions.ToStringIfNotNull((double)obj);
		}
	}
}
