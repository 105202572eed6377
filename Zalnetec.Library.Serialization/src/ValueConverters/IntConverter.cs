/*
 * Parses integer text with the library's IsInteger and ToInt extensions, uses 0 as the default,
 * and writes ints back through ToStringIfNotNull.
 */
using Zalnetec.Library.Extensions;
using System;

namespace Zalnetec.Library.Serialization.ValueConverters
{
	public class IntConverter : SerializationValueConverter
	{
		protected override object ConversionImplementation(string text)
		{
			// When ThrowOnFail is false, text that is not an integer still reaches ToInt, with
			// DefaultValue 0 passed along.
			if (!text.IsInteger())
			{
				if (ThrowOnFail) throw new FormatException(String.Format("Der Wert {0} ist keine gültige Ganzzahl.", text));
			}
			return StringExtensions.ToInt(text, (int)DefaultValue);
		}

		public override object DefaultValue
		{
			get { return 0; }
		}

		protected override string ToStringImplementation(object obj)
		{
			return StringExtensions.ToStringIfNotNull((int)obj);
		}
	}
}
