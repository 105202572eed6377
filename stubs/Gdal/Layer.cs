// Stand-in of GDAL/OGR (OSGeo.OGR.Layer): a GeoPackage table (or a result set of ExecuteSQL) read
// row by row through SQLite; the attribute filter is an SQL WHERE clause.
using System;
using System.Data.SQLite;

namespace OSGeo.OGR
{
    public class Layer
    {
        private readonly SQLiteConnection _connection;
        private readonly string _tableName;
        private readonly string _geometryColumn;
        private readonly string _statement;
        private string _attributeFilter;
        private SQLiteCommand _command;
        private SQLiteDataReader _reader;

        internal Layer(SQLiteConnection connection, string tableName, string geometryColumn)
        {
            _connection = connection;
            _tableName = tableName;
            _geometryColumn = geometryColumn;
        }

        internal Layer(SQLiteConnection connection, string statement)
        {
            _connection = connection;
            _tableName = "SELECT";
            _statement = statement;
        }

        public string GetName()
        {
            return _tableName;
        }

        /// <summary>
        /// Restricts the following reads and counts to the rows matching <paramref name="filter"/>;
        /// null or empty removes the filter. Reading starts over.
        /// </summary>
        public int SetAttributeFilter(string filter)
        {
            _attributeFilter = string.IsNullOrWhiteSpace(filter) ? null : filter;
            ResetReading();
            return 0;
        }

        /// <summary>
        /// Counts the rows that match the attribute filter; force is accepted as OGR takes it.
        /// </summary>
        public long GetFeatureCount(int force)
        {
            using (var command = new SQLiteCommand($"SELECT COUNT(*) FROM ({GetSelect()})", _connection))
            {
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Returns the next row, or null after the last one.
        /// </summary>
        public Feature GetNextFeature()
        {
            if (_reader == null)
            {
                _command = new SQLiteCommand(GetSelect(), _connection);
                _reader = _command.ExecuteReader();
            }

            if (!_reader.Read())
            {
                ResetReading();
                return null;
            }

            return new Feature(_reader, _geometryColumn);
        }

        public void ResetReading()
        {
            _reader?.Dispose();
            _command?.Dispose();
            _reader = null;
            _command = null;
        }

        private string GetSelect()
        {
            var select = _statement ?? $"SELECT * FROM \"{_tableName.Replace("\"", "\"\"")}\"";
            return _attributeFilter == null ? select : $"SELECT * FROM ({select}) WHERE {_attributeFilter}";
        }
    }
}
