// Stand-in of GDAL/OGR (OSGeo.OGR.Feature): the values of one row; the geometry column is kept as
// GeoPackage binary.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace OSGeo.OGR
{
    public class Feature : IDisposable
    {
        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Geometry _geometry;

        internal Feature(SQLiteDataReader reader, string geometryColumn)
        {
            for (var i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                if (geometryColumn != null && string.Equals(name, geometryColumn, StringComparison.OrdinalIgnoreCase))
                {
                    _geometry = value is byte[] blob ? Geometry.FromGeoPackageBinary(blob) : null;
                }
                else
                {
                    _fields[name] = value;
                }
            }
        }

        /// <summary>
        /// An unset field reads as an empty string, as in OGR.
        /// </summary>
        public string GetFieldAsString(string name)
        {
            var value = GetField(name);
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An unset or non-numeric field reads as 0, as in OGR.
        /// </summary>
        public int GetFieldAsInteger(string name)
        {
            var value = GetField(name);
            if (value is string text)
            {
                int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number);
                return number;
            }

            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null when the row has no geometry.
        /// </summary>
        public Geometry GetGeometryRef()
        {
            return _geometry;
        }

        public void Dispose()
        {
        }

        private object GetField(string name)
        {
            if (!_fields.TryGetValue(name, out var value))
            {
                throw new ArgumentException($"Field '{name}' does not exist.", nameof(name));
            }

            return value;
        }
    }
}
