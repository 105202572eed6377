/*
 * Parses text to DateTime using an optional ordered list of formats given to the constructor. With
 * none, DateTime.TryParse uses the current culture. Otherwise each format is tried in turn with
 * the invariant culture and the first success wins; the token "OADate" reads the text as an OLE
 * Automation date number. Writing uses the first format, falling back to "dd.MM.yyyy".
 */
using System;
using System.Globalization;
using System.Linq;

namespace Zalnetec.Library.Serialization.ValueConverters
{
	public class DateTimeConverter : SerializationValueConverter
	{
		string[] formats = new string[] { };

		public DateTimeConverter(params string[] formats)
		{
			this.formats = formats;
		}

		public override object DefaultValue
		{
			// Evaluated anew on each read, so an empty or unparseable cell takes the current time
			// at the moment of conversion.
			get { return DateTime.Now; }
		}

		protected override object ConversionImplementation(string text)
		{
			if (formats.Length == 0)
			{
				var dateTime = DateTime.Now;
				if (DateTime.TryParse(text.ToString(),
									   out dateTime))
				{
					return dateTime;
				}
			}
			else
			{
				//Loop through input formats
				foreach (string format in formats)
				{
					// A failed numeric conversion moves on to the next format instead of also
					// trying "OADate" as a pattern.
					if (format == "OADate")
					{
						try
						{
							return DateTime.FromOADate(Extensions.StringExtensions.ToDouble(text));
						}
						catch (Exception)
						{
							continue;
						}
					}
					var dateTime = DateTime.Now;
					if (DateTime.TryParseExact(text, format,
										   CultureInfo.InvariantCulture,
										   DateTimeStyles.None, out dateTime))
					{
						return dateTime;
					}
				}
			}
			if (ThrowOnFail) throw new Exception((String.Format("Der Text '{0}' konnte nicht in ein gültiges Datum umgewandelt werden", text)));
			return DefaultValue;
		}

		protected override string ToStringImplementation(object obj)
		{
			var format = formats.FirstOrDefault();
			if (String.IsNullOrEmpty(format)) format = "dd.MM.yyyy";
			if (format == "OADate") return ((DateTime)obj).ToOADate().ToString();
			return ((DateTime)obj).ToString(format);
		}
	}
}
