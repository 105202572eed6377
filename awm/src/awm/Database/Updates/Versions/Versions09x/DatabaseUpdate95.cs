/*
 * Rewrites the stored route data in the tracking and pointroute tables as schema step 95, mapping
 * old point categories to replacement ones. For each table it reads every id first, then fetches
 * one blob per id, decodes the bytes as UTF-8 and passes the text to Zip.Decompress. It then
 * applies a fixed chain of string replacements to the XML, compresses the result again and writes
 * it back with a parameterized UPDATE. Rows whose blob is NULL, or whose read or decompression
 * throws, are skipped and left unchanged. UpdatePointRoutes repeats the compression format of the
 * waypoint helpers inline instead of calling them.
 */
using Zalnetec.Library.Compression;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{
    public class DatabaseUpdate95 : DatabaseUpdate
    {
        public DatabaseUpdate95() : base(95)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // An exception outside the per-row try, for example from an UPDATE, ends the step
            // before UpdatePointRoutes runs.
            UpdateTrackings(connection);
            UpdatePointRoutes(connection);
        }

        private void UpdateTrackings(IDbConnection connection)
        {
            // Ids are collected first so that the reader is closed before the per-row SELECT and
            // UPDATE commands use the same connection.
            var idList = new List<int>();

            using (IDbCommand idCommand = connection.CreateCommand())
            {
                idCommand.CommandText = "SELECT id FROM tracking";

                using (IDataReader dataReader = idCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // The cast unboxes directly, so the provider must return id as a 32-bit
                        // int; any other type throws InvalidCastException here, outside the try.
                        idList.Add((int)dataReader["id"]);
                    }
                }

                foreach (var id in idList)
                {
                    idCommand.CommandText = "SELECT waypoints FROM tracking WHERE id = " + id.ToString();

                    string waypointsXmlString = string.Empty;

                    // Only the read and the decompression are guarded; any exception from them
                    // skips the row, which keeps its old bytes.
                    try
                    {
                        using (IDataReader dataReader = idCommand.ExecuteReader())
                        {
                            // If no row comes back, the string stays empty, and the code below
                            // compresses and stores that empty string.
                            if (dataReader.Read())
                            {
                                if (dataReader["waypoints"] != DBNull.Value)
                                {
                                    waypointsXmlString = DecompressWaypoints((byte[])dataReader["waypoints"]);
                                }
                                else
                                {
                                    // Here continue leaves the using block, which disposes the
                                    // reader, and moves to the next id, so NULL waypoints are
                                    // never written back.
                                    continue;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // Each pattern includes the surrounding > and <, so it matches only whole
                    // element text: ">SYSTEMABFUHR<" does not touch ">SYSTEMABFUHR_EINSEITIG<". No
                    // replacement result is itself a search string, so the order of these lines
                    // does not change the outcome; for example, "<a>KREUZUNG</a>" becomes
                    // "<a>WEGPUNKT</a>".
                    waypointsXmlString = waypointsXmlString.Replace(">SYSTEMABFUHR<", ">BEIDSEITIG<");
                    waypointsXmlString = waypointsXmlString.Replace(">SYSTEMABFUHR_EINSEITIG<", ">RECHTSSEITIG<");
                    waypointsXmlString = waypointsXmlString.Replace(">SYSTEMABFUHR_BEIDSEITIG<", ">BEIDSEITIG<");
                    waypointsXmlString = waypointsXmlString.Replace(">GEWERBEABFUHR<", ">RECHTSSEITIG<");
                    waypointsXmlString = waypointsXmlString.Replace(">KREUZUNG<", ">WEGPUNKT<");
                    waypointsXmlString = waypointsXmlString.Replace(">SAMMELINSEL<", ">RECHTSSEITIG<");
                    waypointsXmlString = waypointsXmlString.Replace(">SAMMLUNG_BEGINN<", ">BEIDSEITIG_BEGINN<");
                    waypointsXmlString = waypointsXmlString.Replace(">AUSHOLEN<", ">WEGPUNKT<");
                    waypointsXmlString = waypointsXmlString.Replace(">UNBEKANNT<", ">WEGPUNKT<");
                    waypointsXmlString = waypointsXmlString.Replace(">BEVORZUGT<", ">KOMMENTAR<");
                    waypointsXmlString = waypointsXmlString.Replace(">FEEDBACK<", ">KOMMENTAR<");
                    waypointsXmlString = waypointsXmlString.Replace(">EINSEITIG_BEGINN<", ">RECHTSSEITIG_BEGINN<");

                    // A new command is created for each row, so the two parameters are added to an
                    // empty collection every time; the data goes in as a Blob parameter, not as
                    // text inside the SQL.
                    using (IDbCommand updateCommand = connection.CreateCommand())
                    {
                        updateCommand.CommandText = "UPDATE tracking SET waypoints = ?waypoints WHERE id = ?id";
                        updateCommand.Parameters.Add(MySqlQueryHelper.CreateParam("?waypoints", MySqlDbType.Blob, CompressWaypoints(waypointsXmlString)));
                        updateCommand.Parameters.Add(MySqlQueryHelper.CreateParam("?id", MySqlDbType.Int32, id));
                        updateCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        private void UpdatePointRoutes(IDbConnection connection)
        {
            var idList = new List<int>();

            using (IDbCommand idCommand = connection.CreateCommand())
            {
                idCommand.CommandText = "SELECT id FROM pointroute";

                using (IDataReader dataReader = idCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        idList.Add((int)dataReader["id"]);
                    }
                }

                foreach (var id in idList)
                {
                    idCommand.CommandText = "SELECT points FROM pointroute WHERE id = " + id.ToString();

                    string pointsXmlString = string.Empty;

                    try
                    {
                        using (IDataReader dataReader = idCommand.ExecuteReader())
                        {
                            if (dataReader.Read())
                            {
                                if (dataReader["points"] != DBNull.Value)
                                {
                                    // This follows the same decode path as DecompressWaypoints,
                                    // written inline: the bytes are read as UTF-8 text, which is
                                    // then passed to Zip.Decompress.
                                    pointsXmlString = Zip.Decompress(Encoding.UTF8.GetString((byte[])dataReader["points"]));
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // The closing quote in each pattern prevents partial matches, so type="2" does
                    // not match type="26" or type="29", which are mapped separately. None of the
                    // results 0, 33, 34, 35 or 37 is replaced later, so each attribute changes at
                    // most once; for example, type="13" becomes type="33" and keeps that value.
                    pointsXmlString = pointsXmlString.Replace("type=\"2\"", "type=\"34\"");
                    pointsXmlString = pointsXmlString.Replace("type=\"14\"", "type=\"34\"");
                    pointsXmlString = pointsXmlString.Replace("type=\"13\"", "type=\"33\"");
                    pointsXmlString = pointsXmlString.Replace("type=\"5\"", "type=\"33\"");
                    pointsXmlString = pointsXmlString.Replace("type=\"6\"", "type=\"0\"");
                    pointsXmlString = pointsXmlString.Replace("type=\"3\"", "type=\"33\"");
                    pointsXmlString = pointsXmlString.Replace("type=\"16\"", "type=\"35\"");
                    pointsXmlString = pointsXmlString.Replace("type=\"26\"", "type=\"0\"");
                    pointsXmlString = pointsXmlString.Replace("type=\"28\"", "type=\"0\"");
                    pointsXmlString = pointsXmlString.Replace("type=\"29\"", "type=\"37\"");
                    
                    using (IDbCommand updateCommand = connection.CreateCommand())
                    {
                        // Zip.Compress returns text, which is stored as its UTF-8 bytes, the same
                        // format CompressWaypoints produces.
                        string compressedPointsXmlString = Zip.Compress(pointsXmlString);
                        byte[] data = Encoding.UTF8.GetBytes(compressedPointsXmlString);

                        updateCommand.CommandText = "UPDATE pointroute SET points = ?points WHERE id = ?id";
                        updateCommand.Parameters.Add(MySqlQueryHelper.CreateParam("?points", MySqlDbType.Blob, data));
                        updateCommand.Parameters.Add(MySqlQueryHelper.CreateParam("?id", MySqlDbType.Int32, id));
                        updateCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// This is the inverse of DecompressWaypoints: the compressed form is a string, kept in the
        /// blob as UTF-8 bytes.
        /// </summary>
        private byte[] CompressWaypoints(string xmlString)
        {
            string compressedWaypointsXmlString = Zip.Compress(xmlString);
            return System.Text.Encoding.UTF8.GetBytes(compressedWaypointsXmlString);
        }

        /// <summary>
        /// Any exception raised here propagates to the try in UpdateTrackings, which skips that
        /// row.
        /// </summary>
        private string DecompressWaypoints(byte[] data)
        {
            return Zip.Decompress(System.Text.Encoding.UTF8.GetString(data));
        }
    }
}
