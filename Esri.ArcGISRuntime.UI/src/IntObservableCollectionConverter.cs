using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using Esri.ArcGISRuntime.Properties;

namespace Esri.ArcGISRuntime.UI
{
  /// <summary>
  /// Type converter for converting between strings and observable collections of ints.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class IntObservableCollectionConverter : TypeConverter
  {
    /// <summary>
    /// Initializes a new instance of the IntObservableCollectionConverter.
    /// </summary>
    public IntObservableCollectionConverter()
    {
    }

    /// <summary>
    /// Determines whether the IntObservableCollectionConverter can convert a particular type.
    /// </summary>
    /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
    /// <param name="sourceType">A Type that represents the type you want to convert from.</param>
    /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      // An ObservableCollection<string> source is reported as accepted, but ConvertFrom turns
      // anything that is not a string into null.
      return sourceType == typeof(string) || sourceType == typeof(ObservableCollection<string>);
    }

    /// <summary>
    /// Determines whether the IntObservableCollectionConverter can convert a particular destination type.
    /// </summary>
    /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
    /// <param name="destinationType">A Type that represents the type you want to convert to.</param>
    /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      return destinationType == typeof(string) || destinationType == typeof(ObservableCollection<int>) || base.CanConvertTo(context, destinationType);
    }

    /// <summary>
    /// Converts the given object to the type of this IntObservableCollectionConverter, using the specified context and culture information.
    /// </summary>
    /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
    /// <param name="culture">A CultureInfo. If null, the current culture is assumed.</param>
    /// <param name="value">An Object to convert to.</param>
    /// <returns>An Object that represents the converted value.</returns>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      // Culture is ignored; non-string input, including ObservableCollection<string>, yields null.
      return ConvertFromStringInternal(value as string);
    }

    /// <summary>
    /// Converts the given value object to the specified type, using the specifed context and culture information.
    /// </summary>
    /// <param name="context">An ITypeDescriptorContext that provides a format context. You can use this object to get information about the environment where this converter is being invoked. This parameter or properties of this parameter can be null.</param>
    /// <param name="culture">A CultureInfo. If null, the current culture is assumed. This controls how the time and date values in the properties are formatted.</param>
    /// <param name="value">The Object to convert.</param>
    /// <param name="destinationType">A Type that represents the type you want to convert to. If you specify illegalType as destinationType, the type converter throws an ArgumentNullException.</param>
    /// <returns>The converted value.</returns>
    /// <exception cref="ArgumentNullException">destinationType is null.</exception>
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == null)
      {
        // The throw comes before any type test, so a null destination type never reaches the base
        // converter.
        throw new ArgumentNullException("destinationType", Resources.GetString("Generic_RequiredParameterIsNullOrEmpty"));
      }

      // Only an int collection to string is handled here; every other pair goes to the base
      // TypeConverter.
      if (destinationType == typeof(string) && value is ObservableCollection<int>)
      {
        return ConvertToStringInternal(value);
      }

      return base.ConvertTo(context, culture, value, destinationType);
    }

    private object ConvertFromStringInternal(string text)
    {
      if (text == null)
      {
        return null;
      }

      // Pieces that do not parse as int are silently dropped rather than raising an error. For
      // example "1, x,,3" gives [1,3], because TryParse allows surrounding white space. Empty text
      // gives an empty collection, not null.
      var arr = text.Split(',');
      var collection = new ObservableCollection<int>();
      foreach (string s in arr)
      {
        int result;
        if (int.TryParse(s, out result))
        {
          collection.Add(result);
        }
      }

      return collection;
    }

    private string ConvertToStringInternal(object value)
    {
      var collection = value as ObservableCollection<int>;
      if (collection != null)
      {
        // No spaces are added: [1,2,3] becomes "1,2,3", which ConvertFromStringInternal reads back
        // unchanged.
        return string.Join(",", collection);
      }

      throw new NotSupportedException();
    }
  }
}
