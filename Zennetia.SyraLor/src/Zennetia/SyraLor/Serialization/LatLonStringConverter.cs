using System;
using System.ComponentModel;
using System.Globalization;

namespace Zennetia.SyraLor.Serialization
{
    /// <summary>
    /// Allows you to bind TextBoxes to member variables of this type
    /// and have them convert correctly from string.
    /// TextBoxes that are bound to values of this type can be set
    /// to any string and will be converted on lost focus.
    /// </summary>
	public class LatLonStringConverter : TypeConverter
	{
        /// <summary>
        /// All constructors are the same as the default constructor.
        /// </summary>
		public LatLonStringConverter() { }

        /// <summary>
        /// Returns true if the source type is LatLon or a string.
        /// </summary>
        /// <param name="context">A <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type"></see> that represents the type you want to convert from.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // A null source type is accepted alongside string.
            if(sourceType == typeof(string) || sourceType == null)
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts from LatLon to a string, using LatLon.ToString.
        /// </summary>
        /// <param name="context">A <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo"></see> object. If a null reference (Nothing in Visual Basic) is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <param name="destinationType">The <see cref="T:System.Type"></see> to convert the value parameter to.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that represents the converted value.
        /// </returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Any value that is not a LatLon throws InvalidCastException here.
            if(destinationType == typeof(string))
                return ((LatLon)value).ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Returns true if the destination type is the string type.
        /// </summary>
        /// <param name="context">A <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="destinationType">A <see cref="T:System.Type"></see> that represents the type you want to convert to.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if(destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts from a string to a LatLon.
        /// </summary>
        /// <param name="context">A <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"></see> to use as the current culture.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
                                        object value)
        {
            string s = value as string;
            // Null, empty and non-string values all convert to null instead of throwing, so a
            // cleared text box binds to null.
            if (!string.IsNullOrEmpty(s))
                return new LatLon(s);
            return null;
        }
	}
}
