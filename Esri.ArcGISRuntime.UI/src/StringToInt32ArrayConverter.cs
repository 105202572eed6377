using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Esri.ArcGISRuntime.Properties;

namespace Esri.ArcGISRuntime.UI
{
  /// <summary>
  /// Provides a type converter to convert integer arrays to and from other representations.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public sealed class StringToInt32ArrayConverter : TypeConverter
  {
    /// <summary>
    /// Initializes a new instance of the StringToInt32ArrayConverter class.
    /// </summary>
    public StringToInt32ArrayConverter()
      : base()
    {
    }

    /// <summary>
    /// Determines whether a value can be converted between types.
    /// </summary>
    /// <param name="context">The ITypeDescriptorContext that is in effect.</param>
    /// <param name="destinationType">The destination Type.</param>
    /// <returns>CanConvert returns true if the converter can convert between the specified types on the specified context; otherwise, false.</returns>
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      return destinationType == typeof(int[]) || destinationType == typeof(string);
    }

    /// <summary>
    /// Determines whether a value can be converted between types.
    /// </summary>
    /// <param name="context">The ITypeDescriptorContext that is in effect.</param>
    /// <param name="sourceType">The source Type.</param>
    /// <returns>CanConvert returns true if the converter can convert between the specified types on the specified context; otherwise, false.</returns>
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || sourceType == typeof(int[]);
    }

    /// <summary>
    /// Converts the specified value to the destination type.
    /// </summary>
    /// <param name="context">The ITypeDescriptorContext that is in effect. </param>
    /// <param name="culture">The specified CultureInfo under which the value is to be converted.</param>
    /// <param name="value">The value to be converted.</param>
    /// <param name="destinationType">The destination Type.</param>
    /// <returns>The converted value.</returns>
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      // A null value returns null for any destination type, before the destination type is
      // checked.
      if (value == null)
      {
        return null;
      }

      var collection = value as int[];
      if (collection != null && destinationType == typeof(string))
      {
        var stringBuilder = new StringBuilder();
        foreach (var number in collection)
        {
          // A comma goes before each item except the first: {4,5} gives "4,5". An empty array
          // gives "".
          if (stringBuilder.Length > 0)
          {
            stringBuilder.Append(',');
          }

          stringBuilder.Append(number);
        }

        return stringBuilder.ToString();
      }

      if (value is string && destinationType == typeof(int[]))
      {
        // Converting a string to int[] is passed on to ConvertFrom, so both directions share the
        // same parsing rules.
        return this.ConvertFrom(context, culture, value);
      }

      throw new NotSupportedException(Resources.GetString("Converter_TypeToStringNotSupported"));
    }

    /// <summary>
    /// Converts the specified value to the destination type.
    /// </summary>
    /// <param name="context">The ITypeDescriptorContext that is in effect.</param>
    /// <param name="culture">The specified CultureInfo under which the value is to be converted.</param>
    /// <param name="value">The value to be converted.</param>
    /// <exception cref="NotSupportedException">Type of value not supported in conversion</exception>
    /// <returns>The converted value.</returns>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value == null)
      {
        return null;
      }

      var text = value as string;
      if (text != null)
      {
        var numberList = new List<int>();

        // Empty pieces are skipped, so "1,,2" gives [1,2]. An invalid or overflowing piece makes
        // int.Parse throw, and the current culture applies.
        var pieces = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var t in pieces)
        {
          numberList.Add(int.Parse(t));
        }

        // Text with no numbers, such as "" or ",,", gives null instead of an empty array.
        if (numberList.Count == 0)
        {
          return null;
        }

        return numberList.ToArray();
      }

      if (value is int[])
      {
        // An int[] given to ConvertFrom is turned into its comma-joined string.
        return this.ConvertTo(context, culture, value, typeof(string));
      }

      throw new NotSupportedException(string.Format(Resources.GetString("StringToArrayConverter_TypeNotSupported"), typeof(int[])));
    }
  }
}
