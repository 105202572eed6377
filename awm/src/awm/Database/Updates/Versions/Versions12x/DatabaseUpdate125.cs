/*
 * Turns the free-text tariff column of collectionpoint into a reference to a new collection_tariff
 * table. First the non-empty tariff texts are read and collection point ids are grouped under each
 * text. Then one tariff row is inserted per distinct text and its generated id is recorded. Next,
 * a new id_tariff column is filled by matching each point back to its tariff's id. The text column
 * is dropped last, because until then it is the only source of the assignments.
 */
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    public class DatabaseUpdate125 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate125() : base(125)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle COLLECTION_TARIFF");

            var tariff = new List<ColumnSchema>();
            tariff.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null));
            tariff.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""));
            tariff.Add(new ColumnSchema("description", MySqlDbType.Text, false, false, false, ""));
            MySqlSchema.CreateTable((MySqlConnection)connection, "collection_tariff", tariff, "id", Engine.MyISAM);

            // --------------------------------------------------------------- //
            //  Load existing data
            // --------------------------------------------------------------- //
            OnMessageAnnounced("Lade bestehende Tarifbeschreibungen");
            // Keys are the exact tariff strings compared with the default ordinal comparer. So
            // "Tarif A" and "tarif A", or texts that differ only in trailing spaces, become
            // separate tariffs.
            Dictionary<string, List<int>> collectionPointsPerTariff = new Dictionary<string, List<int>>();
            // Pairs each inserted name with its generated id. It is filled in the insert loop and
            // read in the update loop.
            HashSet<CollectionTariff> tariffs = new HashSet<CollectionTariff>();

            using (var selectCommand = connection.CreateCommand())
            {
                // Both NULL and empty tariffs are filtered out, so GetString never meets DBNull
                // and every key is a non-empty text.
                selectCommand.CommandText = "SELECT id, tariff FROM collectionpoint WHERE tariff != '' AND tariff IS NOT NULL";
                using (var r = selectCommand.ExecuteReader())
                    while (r.Read())
                    {
                        var id = r.GetInt32(0);
                        var tariffName = r.GetString(1);

                        // Example: points 3 and 7 with tariff "A" and point 5 with "B" give {"A":
                        // [3, 7], "B": [5]}.
                        if (!collectionPointsPerTariff.ContainsKey(tariffName)) collectionPointsPerTariff.Add(tariffName, new List<int>());
                        collectionPointsPerTariff[tariffName].Add(id);
                    }
            }

            // --------------------------------------------------------------- //
            //  Insert data into new table collection_tariff
            // --------------------------------------------------------------- //
            OnMessageAnnounced("Erstelle neue Sammeltarife");
            foreach (var _tariff in collectionPointsPerTariff.Keys)
                using (var command = connection.CreateCommand())
                {
                    // Create tariff
                    command.CommandText = "INSERT INTO collection_tariff (name) VALUES (?name);";
                    var nameParam = command.CreateParameter();
                    nameParam.ParameterName = "?name";
                    nameParam.Value = _tariff;
                    command.Parameters.Add(nameParam);
                    command.ExecuteNonQuery();

                    // Note down new id
                    command.CommandText = "SELECT last_insert_id();";
                    // The scalar comes back boxed as ulong and must be unboxed as exactly that
                    // type before narrowing. A direct (int) cast of the box would throw.
                    int id = (int)(ulong)command.ExecuteScalar();
                    tariffs.Add(new CollectionTariff() { Id = id, Name = _tariff });
                }

            // --------------------------------------------------------------- //
            //  Update collection points
            // --------------------------------------------------------------- //
            // collectionpoint bekommt spalte ID_TARIFF
            OnMessageAnnounced("Füge Spalte ID_TARIFF zur Tabelle COLLECTIONPOINT hinzu");
            // The column is added only after all tariff rows exist, and it is filled by the update
            // loop that follows.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "id_tariff", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionpoint", "id_tariff", "collection_tariff", "id", "FK_collectionpoint_collection_tariff", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            // Füge IDs der neuen Tarife in collectionpoints ein
            OnMessageAnnounced("Speichere Zuordnung von Tarifen und Sammelstellen");
            using (IDbCommand updateCommand = connection.CreateCommand())
            {
                updateCommand.CommandText = "UPDATE collectionpoint SET id_tariff = ?id_tariff WHERE id = ?id";
                // Both parameters are created once. Only their values change inside the loops,
                // which issue one UPDATE per collection point.
                var tariffIdParam = MySqlQueryHelper.CreateParam("id_tariff", MySqlDbType.Int32);
                var pointIdParam = MySqlQueryHelper.CreateParam("id", MySqlDbType.Int32);
                updateCommand.Parameters.Add(tariffIdParam);
                updateCommand.Parameters.Add(pointIdParam);
                foreach (var _tariff in tariffs)
                {
                    tariffIdParam.Value = _tariff.Id;
                    // Each tariff's Name was a key of collectionPointsPerTariff, so this lookup
                    // finds the list built during the read.
                    foreach (var col_point_id in collectionPointsPerTariff[_tariff.Name])
                    {
                        pointIdParam.Value = col_point_id;
                        updateCommand.ExecuteNonQuery();
                    }
                }
            }

            // Tariff-Spalte kann entfernt werden
            OnMessageAnnounced("Entferne Spalte TARIFF aus der Tabelle COLLECTIONPOINT");
            // Runs only after every grouped point has received its id_tariff.
            MySqlSchema.DropColumn(connection, "collectionpoint", "tariff");
        }
    }
}
