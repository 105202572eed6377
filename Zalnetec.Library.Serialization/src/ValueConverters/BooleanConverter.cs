/*
 * Parses German and English yes/no tokens case-insensitively into bool and writes booleans back as
 * "ja" or "nein". Unrecognised text throws FormatException when ThrowOnFail is set and otherwise
 * yields false.
 */
using System;

namespace Zalnetec.Library.Serialization.ValueConverters
{
	public class BooleanConverter : SerializationValueConverter
	{
		protected override object ConversionImplementation(string text)
		{
			switch (text.ToLower())
			{
				case "ja":
				case "j":
				case "true":
				case "wahr":
				case "1":
					{
						return true;
					}
				case "n":
				case "nein":
				case "0":
				case "falsch":
				case "false":
					{
						return false;
					}
				default:
					{
						if (ThrowOnFail) throw new FormatException(String.Format("Der Wert {0} ist kein gültiger Wahrheitswert.", text));
						else return DefaultValue;
					}
			}
		}
		public override object DefaultValue
		{
			get { return false; }
		}

		protected override string ToStringImplementation(object obj)
		{
			// Both output strings are among the accepted tokens, so written values parse back to
			// the same bool.
			if ((bool)obj) return "ja"; else return "nein";
		}
	}
}
