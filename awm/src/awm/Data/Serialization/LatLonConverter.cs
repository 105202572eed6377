/*
 * Reads and writes a LatLon as two numbers separated by a semicolon.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization.ValueConverters;
using Zennetia.SyraLor;

namespace zalnetec.awm.Data.Serialization
{
    public class LatLonConverter : SerializationValueConverter
    {
        protected override object ConversionImplementation(string text)
        {
            // Spaces and semicolons both split the text, and empty pieces are dropped. Exactly two
            // parts are needed; text with one or three parts yields LatLon.Empty instead of an
            // error.
            string[] coords = StringExtensions.Split(text, new[] { ' ', ';' }, StringSplitExtendedOptions.RemoveEmptyEntries);
            if (coords.Length == 2)
            {
                return new LatLon(coords[0].ToDouble(), coords[1].ToDouble());
            }

            return LatLon.Empty;
        }

        public override object DefaultValue => LatLon.Empty;

        protected override string ToStringImplementation(object obj)
        {
            var ll = (LatLon)obj;
            // The semicolon separator makes the written text split back into two parts when it is
            // read.
            return $"{ll.Lat.ToGermanString()};{ll.Lon.ToGermanString()}";
        }
    }
}
