/*
 * Creates a link table collectionpoint_tour, with foreign keys to collectionpoint and tour, and
 * copies each collection point's current id_tour value into it as one row per point. The table has
 * to exist before the copy, because the insert writes to it. This method leaves
 * collectionpoint.id_tour in place; DatabaseUpdate122 drops it. Progress is reported as 5 and 10
 * before the copy, then as the percentage of copied rows.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    public class DatabaseUpdate121 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate121() : base(121)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            // ------------------------------------------------------------------- //
            //  Add new table and update structures
            // ------------------------------------------------------------------- //

            OnMessageAnnounced("Erstelle Tabelle COLLECTIONPOINT_TOUR");
            base.OnProgressChanged(5);

            List<ColumnSchema> columnSchemata = new List<ColumnSchema>();
            columnSchemata.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""));
            columnSchemata.Add(new ColumnSchema("id_collectionpoint", MySqlDbType.Int32, true, false, false, ""));
            columnSchemata.Add(new ColumnSchema("id_tour", MySqlDbType.Int32, true, false, false, ""));
            MySqlSchema.CreateTable((MySqlConnection)connection, "collectionpoint_tour", columnSchemata, "id", Engine.MyISAM);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionpoint_tour", "id_collectionpoint", "collectionpoint", "id", "FK_collectionpoint_tour_id_collectionpoint");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionpoint_tour", "id_tour", "tour", "id", "FK_collectionpoint_tour_id_tour");

            // ------------------------------------------------------------------- //
            //  Transfer existing data
            // ------------------------------------------------------------------- //

            // load existing data
            OnMessageAnnounced("Lade Tourenzuordnungen aus den Sammelstellen");
            base.OnProgressChanged(10);
            // Maps collectionpoint.id to its id_tour. Add throws if the same id is read twice. The
            // query excludes NULL id_tour values, so the (int) casts never meet DBNull.
            Dictionary<int, int> oldData = new Dictionary<int, int>();
            using (IDbCommand selectCommand = connection.CreateCommand())
            {
                selectCommand.CommandText = "SELECT id, id_tour FROM collectionpoint WHERE id_tour IS NOT NULL";
                using (IDataReader r = selectCommand.ExecuteReader())
                    while (r.Read())
                        oldData.Add((int)r["id"], (int)r["id_tour"]);
            }

            // copy data
            using (IDbCommand insertCommand = connection.CreateCommand())
            {
                // A single command is reused for every row. Only the two parameter values change
                // on each pass.
                insertCommand.CommandText = "INSERT INTO collectionpoint_tour (id_collectionpoint, id_tour) VALUES (?idCp, ?idTour);";

                // create parameters
                var idCp = insertCommand.CreateParameter();
                idCp.ParameterName = "?idCp";
                idCp.DbType = System.Data.DbType.Int32;
                insertCommand.Parameters.Add(idCp);

                var idTour = insertCommand.CreateParameter();
                idTour.ParameterName = "?idTour";
                idTour.DbType = System.Data.DbType.Int32;
                insertCommand.Parameters.Add(idTour);

                int counter = 0;
                // With no rows the loop body never runs, so the division by oldData.Count is never
                // reached with a count of zero.
                foreach (var pair in oldData)
                {
                    // set params and execute insert command
                    idCp.Value = pair.Key;
                    idTour.Value = pair.Value;
                    insertCommand.ExecuteNonQuery();

                    base.OnProgressChanged(counter, oldData.Count, true);
                    // counter is read before it is incremented, so the percentage runs from 0 up
                    // to (Count-1)/Count. For example, with 4 rows the reported values are 0, 25,
                    // 50 and 75, and 100 is never reported.
                    double progress = ((double)counter) / ((double)oldData.Count) * 100;
                    OnMessageAnnounced("Übertrage Tourenzuordnungen in neue Tabelle {0}%", Math.Round(progress, 0));
                    base.OnProgressChanged((int)progress);
                    counter++;
                }
            }
        }
    }
}
