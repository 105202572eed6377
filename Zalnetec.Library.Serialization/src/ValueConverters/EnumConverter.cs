/*
 * Parses text to enum T, first with Enum.TryParse, which accepts member names and numeric strings,
 * then by matching a member description from EnumExtensions. Text matching neither throws
 * SerializationException or yields DefaultValue, depending on ThrowOnFail. Writing uses the enum's
 * ToString, so names, not descriptions, come out.
 */
using Zalnetec.Library.Extensions;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Zalnetec.Library.Serialization.ValueConverters
{
	public class EnumConverter<T> : SerializationValueConverter where T : struct
	{
		protected override object ConversionImplementation(string text)
		{
			T item = new T();
			if (Enum.TryParse<T>(text, out item))
				return item;

			//Suche nach der Beschreibung
			if (EnumExtensions.GetDescriptions(typeof(T)).Contains(text))
			{
				item = (T)(object)EnumExtensions.GetEnumValueForDescription(typeof(T), text);
				return item;
			}

			if (ThrowOnFail) throw new SerializationException(String.Format("Der Wert {0} ist für den Typ {1} nicht gültig.", text, typeof(T).Name));
			else return DefaultValue;
		}

		public override object DefaultValue
		{
			// The first entry of Enum.GetValues, which orders members by their underlying value.
			get { return Enum.GetValues(typeof(T)).GetValue(0); }
		}

		protected override string ToStringImplementation(object obj)
		{
			return ((T)obj).ToString();
		}
	}
}
