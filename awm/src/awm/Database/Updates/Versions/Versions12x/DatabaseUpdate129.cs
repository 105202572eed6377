/*
 * Moves the collection points flagged by is_depot into a new collectionvatdepot table and rewires
 * every reference to them. After the table and the new foreign-key columns on collectionvat and
 * vat_movement are created, each depot point is read into a CollectionPoint, a matching depot row
 * is inserted, and the old point id is mapped to the new depot id. That map drives the rewrites of
 * containers and container movements. The depot points and the is_depot column are removed last,
 * because every rewrite finds its rows by the old point ids.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions12x
{
    public class DatabaseUpdate129 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        public DatabaseUpdate129() : base(129)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle COLLECTIONVATDEPOT");

            // Mirrors the address fields read from collectionpoint below, except topnumber and
            // district, which are read into the CollectionPoint but not copied to the depot.
            var vatDepot = new List<ColumnSchema>()
                {
                    new ColumnSchema("id", MySqlDbType.Int32, true, true, false, null),
                    new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""),
                    new ColumnSchema("street", MySqlDbType.VarChar, false, false, false, ""),
                    new ColumnSchema("housenumber", MySqlDbType.VarChar, false, false, false, ""),
                    new ColumnSchema("zipcode", MySqlDbType.VarChar, false, false, false, ""),
                    new ColumnSchema("city", MySqlDbType.VarChar, false, false, false, ""),
                    new ColumnSchema("country", MySqlDbType.Int32, false, false, false, ""),
                    new ColumnSchema("position", MySqlDbType.Int64, false, false, true, "")
                };

            MySqlSchema.CreateTable((MySqlConnection)connection, "collectionvatdepot", vatDepot, "id", Engine.MyISAM);

            OnMessageAnnounced("Füge Spalte ID_COLLECTIONVATDEPOT zur Tabelle COLLECTIONVAT hinzu");
            // Starts with "NULL" as its last argument. Containers are assigned to depots only by
            // the update further down.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "id_collectionvatdepot", MySqlDbType.Int32, false, false, false, false, "NULL");

            OnMessageAnnounced("Füge Fremdschlüssel von Tabelle COLLECTIONVAT auf Tabelle COLLECTIONVATDEPOT hinzu");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "collectionvat", "id_collectionvatdepot", "collectionvatdepot", "id", "FK_collectionvat_id_collectionvatdepot", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            OnMessageAnnounced("Füge Spalte ID_OLD_COLLECTIONVATDEPOT zur Tabelle VAT_MOVEMENT hinzu");
            // vat_movement gets an old and a new depot column, parallel to the
            // id_old_collectionpoint and id_new_collectionpoint columns that the rewrite below
            // reads.
            MySqlSchema.AddColumn(connection, connection.Database, "vat_movement", "id_old_collectionvatdepot", MySqlDbType.Int32, false, false, false, false, "NULL");

            OnMessageAnnounced("Füge Spalte ID_NEW_COLLECTIONVATDEPOT zur Tabelle VAT_MOVEMENT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "vat_movement", "id_new_collectionvatdepot", MySqlDbType.Int32, false, false, false, false, "NULL");

            OnMessageAnnounced("Füge Fremdschlüssel von Tabelle VAT_MOVEMENT auf Tabelle COLLECTIONVATDEPOT hinzu");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vat_movement", "id_old_collectionvatdepot", "collectionvatdepot", "id", "FK_vat_movement_id_old_collectionvatdepot", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "vat_movement", "id_new_collectionvatdepot", "collectionvatdepot", "id", "FK_vat_movement_id_new_collectionvatdepot", ForeignKeyAction.NoAction, ForeignKeyAction.SetNull);

            // --------------------------------------------------------------- //
            //  Die bestehenden Sammelstellen, die als Behälterlager geführt
            //  werden, werden alle ins neue Behälterlager geschoben.
            //  IDs in Behälterbewegungen müssen angepasst werden.
            // --------------------------------------------------------------- //

            OnMessageAnnounced("Lade bestehende Sammelpunkte die als Behälterlager markiert sind");

            var oldVatDepots = new List<zalnetec.awm.Waste.CollectionPoints.CollectionPoint>();

            using (var selectCommand = connection.CreateCommand())
            {
                // Selects all columns so that name, address fields, country and position can be
                // read by column name.
                selectCommand.CommandText = "SELECT * FROM collectionpoint WHERE is_depot != 0 AND is_depot IS NOT NULL";
                var dt = new System.Data.DataSet();
                // DbDataAdapter.Fill reads the whole result into the DataSet before the loop, so
                // no reader stays open while the inserts below run on the same connection.
                selectCommand.CreateDataAdapter().Fill(dt);

                foreach(System.Data.DataRow row in dt.Tables[0].Rows)
                {
                    var cp = new zalnetec.awm.Waste.CollectionPoints.CollectionPoint();
                    cp.Id = (int)row["id"];
                    cp.Name = row.GetString("name");
                    // position is unboxed as ulong. It is written back through AsInt64 when the
                    // depot row is inserted.
                    cp.Position = new Zennetia.SyraLor.LatLon((ulong)row["position"]);
                    cp.Address.City = row.GetString("city");
                    cp.Address.Street = row.GetString("street");
                    cp.Address.Housenumber = row.GetString("housenumber");
                    cp.Address.Topnumber = row.GetString("topnumber");
                    cp.Address.Zipcode = row.GetString("zipcode");
                    // The stored integer is cast straight to the Country enum and converted back
                    // to int for the insert.
                    cp.Address.Country = (Zennetia.SyraLor.Country)row.GetInt("country");
                    cp.Address.District = row.GetString("district");
                    oldVatDepots.Add(cp);
                }
            }

            // Maps each old collection point id to the depot id created for it. For example, point
            // 12 turned into depot 1 is stored as 12 to 1. Add throws if a point id appears twice.
            System.Collections.Generic.Dictionary<int, int> vatOldToNewIds = new Dictionary<int, int>();

            OnMessageAnnounced("Erstelle neue Behälterlager");
            foreach (var oldDepot in oldVatDepots)
                using (var insertCommand = connection.CreateCommand())
                {
                    // Alle Behälter in alten Behälterlagern können auf neue übertragen werden, neue Behälterlager anlegen.
                    insertCommand.CommandText = "INSERT INTO collectionvatdepot(name, street, housenumber, zipcode, city, country, position) VALUES (?name, ?street, ?housenumber, ?zipcode, ?city, ?country, ?position);";
                    AddParameter(insertCommand, "?name", oldDepot.Name);
                    AddParameter(insertCommand, "?street", oldDepot.Address.Street);
                    AddParameter(insertCommand, "?housenumber", oldDepot.Address.Housenumber);
                    AddParameter(insertCommand, "?zipcode", oldDepot.Address.Zipcode);
                    AddParameter(insertCommand, "?city", oldDepot.Address.City);
                    AddParameter(insertCommand, "?country", (int)oldDepot.Address.Country);
                    AddParameter(insertCommand, "?position", oldDepot.Position.AsInt64);
                    insertCommand.ExecuteNonQuery();

                    // Note down new id
                    insertCommand.CommandText = "SELECT last_insert_id();";
                    // The boxed ulong must be unboxed as ulong before narrowing to int; a direct
                    // (int) cast would throw.
                    int newVatDepotId = (int)(ulong)insertCommand.ExecuteScalar();
                    vatOldToNewIds.Add(oldDepot.Id, newVatDepotId);
                }

            OnMessageAnnounced("Speichere Zuordnung von Behälter auf neue Behälterlager");
            // Behälter aus alten Behälterlagern in neue übertragen
            using (var updateCommand = connection.CreateCommand())
            {
                // One statement clears the container's collection point and sets the new depot, so
                // no matched container keeps both links.
                updateCommand.CommandText = "UPDATE collectionvat SET id_collectionpoint = null, id_collectionvatdepot = ?id_collectionvatdepot WHERE id_collectionpoint = ?id_collectionpoint;";

                var pCollectionpoint = MySqlQueryHelper.CreateParam("id_collectionpoint", MySqlDbType.Int32);
                var pCollectionvatdepot = MySqlQueryHelper.CreateParam("id_collectionvatdepot", MySqlDbType.Int32);

                updateCommand.Parameters.Add(pCollectionpoint);
                updateCommand.Parameters.Add(pCollectionvatdepot);

                // Issues one UPDATE per old depot point, reusing the two parameters.
                foreach (var kvp in vatOldToNewIds)
                {
                    // Values setzen, Statement ausführen
                    pCollectionpoint.Value = kvp.Key;
                    pCollectionvatdepot.Value = kvp.Value;
                    updateCommand.ExecuteNonQuery();
                }
            }

            OnMessageAnnounced("Korrigiere IDs von alten Behälterlagern in Behälterbewegungen");
            using (var updateCommand = connection.CreateCommand())
            {
                // IDs für Depot austauschen und NULL setzen für Depots, die nicht mehr existieren
                var paramDepot = MySqlQueryHelper.CreateParam("?depot", MySqlDbType.Int32);
                var paramPoint = MySqlQueryHelper.CreateParam("?point", MySqlDbType.Int32);
                updateCommand.Parameters.Add(paramDepot);
                updateCommand.Parameters.Add(paramPoint);

                // The keys are old collection point ids and the mapped values are depot ids. With
                // no depot points the map is empty and none of these updates run.
                foreach (var newVatId in vatOldToNewIds.Keys)
                {
                    // Parameter zuweisen
                    paramDepot.Value = vatOldToNewIds[newVatId];
                    paramPoint.Value = newVatId;

                    // Values updaten
                    updateCommand.CommandText = "UPDATE vat_movement SET id_new_collectionvatdepot = ?depot WHERE id_new_collectionpoint = ?point";
                    updateCommand.ExecuteNonQuery();

                    updateCommand.CommandText = "UPDATE vat_movement SET id_old_collectionvatdepot = ?depot WHERE id_old_collectionpoint = ?point";
                    updateCommand.ExecuteNonQuery();

                    // Referenz auf alte Sammelstelle wieder entfernen
                    updateCommand.CommandText = "UPDATE vat_movement SET id_new_collectionpoint = NULL where id_new_collectionvatdepot IS NOT NULL";
                    updateCommand.ExecuteNonQuery();

                    updateCommand.CommandText = "UPDATE vat_movement SET id_old_collectionpoint = NULL where id_old_collectionvatdepot IS NOT NULL";
                    updateCommand.ExecuteNonQuery();
                }
            }

            OnMessageAnnounced("Lösche alte Sammelstellen, die als Depots geführt wurden");
            using (var deleteCommand = connection.CreateCommand())
            {
                // Runs after all rewrites, which locate rows by these point ids. Containers were
                // already detached from these points by the earlier update.
                deleteCommand.CommandText = "DELETE FROM collectionpoint WHERE is_depot = 1";
                deleteCommand.ExecuteNonQuery();
            }

            OnMessageAnnounced("Entferne Spalte IS_DEPOT aus der Tabelle COLLECTIONPOINT");
            // Dropped last, after the delete that filters on this column.
            MySqlSchema.DropColumn(connection, "collectionpoint", "is_depot");
        }

        /// <summary>
        /// Appends a new parameter without a DbType, so the provider infers the type from the
        /// value. Each call adds another parameter, so a command should receive each name only
        /// once.
        /// </summary>
        private static void AddParameter(IDbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
