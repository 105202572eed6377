/*
 * Update 97 repairs the point lists stored in pointroute.points, where certain type attributes
 * lost their name. Each value is read as UTF-8 text, decompressed with Zip, patched by string
 * replacement, recompressed and written back to the same row. Afterwards every route is loaded
 * once through PointRouteBroker to exercise deserialization of the rewritten data, with failures
 * ignored.
 */
using Zalnetec.Library.Compression;
using Zalnetec.Library.Database.MySql;
using zalnetec.awm.Database.Brokers;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{
    public class DatabaseUpdate97 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate97() : base(97)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // All ids are collected and the reader closed before any per-row query runs, because a
            // connection can hold only one open data reader at a time.
            List<int> ids = new List<int>();
            using (var cmd = connection.CreateCommand())
            {
                //Fetch all ids
                cmd.CommandText = "SELECT id FROM pointroute";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add((int)reader["id"]);
                    }
                }

                //Iterate appropriate id und repair xml
                foreach (int id in ids)
                {
                    // The id query's command is reused with new text for each id; id is an int, so
                    // concatenation yields a plain numeric literal.
                    cmd.CommandText = "SELECT points FROM pointroute WHERE id = " + id;
                    string uncompressedXML = string.Empty;
                    try
                    {
                        // When decompression fails, the row is left untouched and is not
                        // rewritten.
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                if (reader["points"] != System.DBNull.Value)
                                {
                                    uncompressedXML = Zip.Decompress(Encoding.UTF8.GetString((byte[])reader["points"]));
                                }
                                else
                                {
                                    // A NULL points value leaves the row as it is; continue still
                                    // leaves the using block, so the reader is closed before the
                                    // next id.
                                    continue;
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        continue;
                    }

                    //Repair xml
                    uncompressedXML = uncompressedXML.Replace(" \"34\"", " type=\"34\"");
                    uncompressedXML = uncompressedXML.Replace(" \"33\"", " type=\"33\"");
                    uncompressedXML = uncompressedXML.Replace(" \"0\"", " type=\"0\"");
                    uncompressedXML = uncompressedXML.Replace(" \"35\"", " type=\"35\"");
                    uncompressedXML = uncompressedXML.Replace(" \"37\"", " type=\"37\"");

                    //Update table row
                    using (var updateCommand = connection.CreateCommand())
                    {
                        // The value is stored in the same form it was read in: compressed text as
                        // UTF-8 bytes, sent as a Blob parameter.
                        string compressed = Zip.Compress(uncompressedXML);
                        var points = System.Text.Encoding.UTF8.GetBytes(compressed);
                        updateCommand.CommandText = "UPDATE pointroute SET points = ?points WHERE id = ?id";
                        updateCommand.Parameters.Add(MySqlQueryHelper.CreateParam("?points", MySql.Data.MySqlClient.MySqlDbType.Blob, points));
                        updateCommand.Parameters.Add(MySqlQueryHelper.CreateParam("?id", MySql.Data.MySqlClient.MySqlDbType.Int32, id));

                        updateCommand.ExecuteNonQuery();
                    }
                }
            }

            // The broker is built with a fresh DatabaseAccessConfiguration, but each Get call
            // receives the update's own connection.
            PointRouteBroker broker = new PointRouteBroker(new PrisatraDatabaseFacade(new Zalnetec.Library.Database.DatabaseAccessConfiguration()));
            foreach (var id in ids)
            {
                // Be sure that deserialization works with new data
                try
                {
                    // Exceptions are swallowed, so a route that still fails to load neither stops
                    // the loop nor fails the update.
                    broker.Get(connection, id);
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
