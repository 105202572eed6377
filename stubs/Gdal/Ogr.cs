// Stand-in of GDAL/OGR (OSGeo.OGR): opens a GeoPackage file through SQLite.
using System.Data.SQLite;

namespace OSGeo.OGR
{
    public static class Ogr
    {
        /// <summary>
        /// Opens the GeoPackage at <paramref name="path"/>; update 0 opens it read-only. Like OGR,
        /// returns null when the file is no readable GeoPackage.
        /// </summary>
        public static DataSource Open(string path, int update)
        {
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder
            {
                DataSource = path,
                ReadOnly = update == 0,
                FailIfMissing = true
            }.ToString());
            try
            {
                connection.Open();
                return new DataSource(connection);
            }
            catch (SQLiteException)
            {
                connection.Dispose();
                return null;
            }
        }
    }
}
