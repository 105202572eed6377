using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Esri.ArcGISRuntime.UI
{
  /// <summary>
  /// Provides a type converter to convert string arrays to and from other representations.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public sealed class StringToStringArrayConverter : TypeConverter
  {
    /// <summary>
    /// Initializes a new instance of the StringToStringArrayConverter class.
    /// </summary>
    public StringToStringArrayConverter()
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
      return destinationType == typeof(string[]) || destinationType == typeof(string);
    }

    /// <summary>
    /// Determines whether a value can be converted between types.
    /// </summary>
    /// <param name="context">The ITypeDescriptorContext that is in effect.</param>
    /// <param name="sourceType">The source Type.</param>
    /// <returns>CanConvert returns true if the converter can convert between the specified types on the specified context; otherwise, false.</returns>
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || sourceType == typeof(string[]);
    }

    /// <summary>
    /// Converts the specified value to the destination type.
    /// </summary>
    /// <param name="context">The ITypeDescriptorContext that is in effect. </param>
    /// <param name="culture">The specified CultureInfo under which the value is to be converted.</param>
    /// <param name="value">The value to be converted.</param>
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
        var textList = new List<string>();

        // A literal comma inside an item must be written as &#44; in the text. Splitting happens
        // first and the entity is decoded afterwards, so the decoded comma stays inside its item.
        var pieces = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var t in pieces)
        {
          // Items are trimmed, so " a , b " gives ["a","b"]. A piece made only of spaces survives
          // the split and becomes an empty item.
          textList.Add(t.Trim().Replace("&#44;", ","));
        }

        // Text made only of commas, or empty text, gives null instead of an empty array.
        if (textList.Count == 0)
        {
          return null;
        }

        return textList.ToArray();
      }

      if (value is string[])
      {
        return this.ConvertTo(context, culture, value, typeof(string));
      }

      throw new NotSupportedException();
    }

    /// <summary>
    /// Converts the specified value to the destination type.
    /// </summary>
    /// <param name="context">The ITypeDescriptorContext that is in effect.</param>
    /// <param name="culture">The specified CultureInfo under which the value is to be converted.</param>
    /// <param name="value">The value to be converted.</param>
    /// <param name="destinationType">The destination Type.</param>
    /// <returns>The converted value.</returns>
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (value == null)
      {
        return null;
      }

      string[] collection = value as string[];
      if (collection != null && destinationType == typeof(string))
      {
        var stringBuilder = new StringBuilder();
        foreach (string item in collection)
        {
          if (stringBuilder.Length > 0)
          {
            stringBuilder.Append(',');
          }

          // Items are joined as they are, without escaping commas back to &#44;. An item that
          // contains a comma therefore splits into separate items when the text is read back.
          stringBuilder.Append(item);
        }

        return stringBuilder.ToString();
      }

      if (value is string && destinationType == typeof(string[]))
      {
        return this.ConvertFrom(context, culture, value);
      }

      throw new NotSupportedException();
    }
  }
}
