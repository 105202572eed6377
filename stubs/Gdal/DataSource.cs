// Stand-in of GDAL/OGR (OSGeo.OGR.DataSource): the layers of a GeoPackage are the tables listed in
// gpkg_contents; ExecuteSQL runs the statement on SQLite as OGR's GeoPackage driver does.
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace OSGeo.OGR
{
    public class DataSource : IDisposable
    {
        private readonly SQLiteConnection _connection;
        private readonly List<Layer> _layers = new List<Layer>();

        internal DataSource(SQLiteConnection connection)
        {
            _connection = connection;

            var geometryColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var command = new SQLiteCommand("SELECT table_name, column_name FROM gpkg_geometry_columns", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    geometryColumns[reader.GetString(0)] = reader.GetString(1);
                }
            }

            using (var command = new SQLiteCommand("SELECT table_name FROM gpkg_contents ORDER BY rowid", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var tableName = reader.GetString(0);
                    geometryColumns.TryGetValue(tableName, out var geometryColumn);
                    _layers.Add(new Layer(connection, tableName, geometryColumn));
                }
            }
        }

        public int GetLayerCount()
        {
            return _layers.Count;
        }

        public Layer GetLayerByIndex(int index)
        {
            return index >= 0 && index < _layers.Count ? _layers[index] : null;
        }

        public Layer GetLayerByName(string name)
        {
            return _layers.Find(layer => string.Equals(layer.GetName(), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs <paramref name="statement"/> in SQLite's own dialect and returns its rows as a layer.
        /// </summary>
        public Layer ExecuteSQL(string statement, Geometry spatialFilter, string dialect)
        {
            return new Layer(_connection, statement);
        }

        public void Dispose()
        {
            foreach (var layer in _layers)
            {
                layer.ResetReading();
            }

            _connection.Dispose();
        }
    }
}
