using System;
using System.Data.SQLite;
using System.IO;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Zalnetec.Gip.Tests
{
    /// <summary>
    /// Writes a small GIP data set: a GeoPackage with the version, LINK and NODE tables, the way name
    /// files and the lookup tables. Links: L1 N1→N2 (class 1, PKW both ways), L2 N2→N3 (class 2, PKW
    /// towards only), L3 N3→N4 (class 1, foot and bike, region 90002, subnet 2, state 3).
    /// </summary>
    internal static class GipTestDataSet
    {
        public static string Create(bool withNodeLayer = true)
        {
            var directory = Path.Combine(Path.GetTempPath(), "gip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            using (var connection = new SQLiteConnection($"Data Source={Path.Combine(directory, "gip_network_behoerde.gpkg")}"))
            {
                connection.Open();
                Execute(connection, @"
CREATE TABLE gpkg_contents (table_name TEXT PRIMARY KEY, data_type TEXT, identifier TEXT, srs_id INTEGER);
CREATE TABLE gpkg_geometry_columns (table_name TEXT, column_name TEXT, geometry_type_name TEXT, srs_id INTEGER, z INTEGER, m INTEGER);
CREATE TABLE version (fid INTEGER PRIMARY KEY, Version TEXT, Timestamp TEXT);
CREATE TABLE LINK (fid INTEGER PRIMARY KEY, geom BLOB, object_id TEXT, short_id INTEGER, node_from_id TEXT, node_to_id TEXT, name_text_hr TEXT,
  access_tow INTEGER, access_bkw INTEGER, construction_state TEXT, functional_class TEXT, subnet TEXT, regional_code TEXT);
CREATE TABLE NODE (fid INTEGER PRIMARY KEY, geom BLOB, object_id TEXT, short_id INTEGER);
INSERT INTO gpkg_contents VALUES ('version', 'attributes', 'version', 0), ('LINK', 'features', 'LINK', 4326);
INSERT INTO gpkg_geometry_columns VALUES ('LINK', 'geom', 'LINESTRING', 4326, 0, 0), ('NODE', 'geom', 'POINT', 4326, 0, 0);
INSERT INTO version VALUES (1, 'V_1_10', '01.02.2024');");
                if (withNodeLayer)
                {
                    Execute(connection, "INSERT INTO gpkg_contents VALUES ('NODE', 'features', 'NODE', 4326)");
                }

                AddLink(connection, "L1", 1, "N1", "N2", 4, 4, "6", "1", "1", "90001", 16.0, 48.0, 16.1, 48.0);
                AddLink(connection, "L2", 2, "N2", "N3", 4, 0, "6", "2", "1", "90001", 16.1, 48.0, 16.1, 48.1);
                AddLink(connection, "L3", 3, "N3", "N4", 3, 3, "3", "1", "2", "90002", 16.1, 48.1, 16.2, 48.1);
                AddNode(connection, "N1", 1, 16.0, 48.0);
                AddNode(connection, "N2", 2, 16.1, 48.0);
                AddNode(connection, "N3", 3, 16.1, 48.1);
                AddNode(connection, "N4", 4, 16.2, 48.1);
            }

            File.WriteAllLines(Path.Combine(directory, "idf_LINK_2_WAY_NAMES.txt"), new[]
            {
                "tbl;LINK_2_WAY_NAMES", "atr;LINK_OBJECT_ID;WAY_OBJECT_ID", "frm;string;string", "cnt;2",
                "rec;L1;W1", "rec;L2;W2", "rec;L2;W9"
            });
            File.WriteAllLines(Path.Combine(directory, "idf_WAY_NAMES.txt"), new[]
            {
                "tbl;WAY_NAMES", "atr;OBJECT_ID;NAME_TEXT", "frm;string;string", "cnt;2",
                "rec;\"W1\";\"Hauptstraße\"", "rec;\"W2\";\"Ring\""
            });
            File.WriteAllLines(Path.Combine(directory, "lookup_tabellen.csv"), new[]
            {
                "lut_type;code;long_name", "REGIONAL_CODE;90001;Wien 1", "SUBNET;1;Straßennetz", "REGIONAL_CODE;90002;Wien 2"
            });
            return directory;
        }

        private static void AddLink(SQLiteConnection connection, string id, int shortId, string from, string to, int tow, int bkw,
            string constructionState, string functionalClass, string subnet, string regionalCode, double x1, double y1, double x2, double y2)
        {
            var line = new LineString(new[] { new Coordinate(x1, y1), new Coordinate(x2, y2) });
            Insert(connection, "INSERT INTO LINK (geom, object_id, short_id, node_from_id, node_to_id, name_text_hr, access_tow, access_bkw, construction_state, functional_class, subnet, regional_code) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                ToGeoPackageBinary(line), id, shortId, from, to, id + " hr", tow, bkw, constructionState, functionalClass, subnet, regionalCode);
        }

        private static void AddNode(SQLiteConnection connection, string id, int shortId, double x, double y)
        {
            Insert(connection, "INSERT INTO NODE (geom, object_id, short_id) VALUES (@p0, @p1, @p2)", ToGeoPackageBinary(new Point(x, y)), id, shortId);
        }

        /// <summary>
        /// GeoPackage header (little endian, with an XY envelope for lines as OGR writes it), then WKB.
        /// </summary>
        private static byte[] ToGeoPackageBinary(Geometry geometry)
        {
            var withEnvelope = !(geometry is Point);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(new byte[] { (byte)'G', (byte)'P', 0, (byte)(withEnvelope ? 0x03 : 0x01) });
                writer.Write(4326);
                if (withEnvelope)
                {
                    var envelope = geometry.EnvelopeInternal;
                    writer.Write(envelope.MinX);
                    writer.Write(envelope.MaxX);
                    writer.Write(envelope.MinY);
                    writer.Write(envelope.MaxY);
                }

                writer.Write(new WKBWriter().Write(geometry));
                return stream.ToArray();
            }
        }

        private static void Execute(SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        private static void Insert(SQLiteConnection connection, string sql, params object[] values)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                for (var i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }

                command.ExecuteNonQuery();
            }
        }
    }
}
