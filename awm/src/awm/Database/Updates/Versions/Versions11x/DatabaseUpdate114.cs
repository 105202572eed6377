/*
 * Update 114 moves collection point types from a plain integer into a lookup table,
 * collectionpoint_type, holding five fixed rows. Each collection point gets an id_type column
 * derived from its old type column. Each cluster's collectionpoint_type integer is expanded into
 * rows of a new link table, cluster_collectionpoint_type. Both old columns are dropped once their
 * data has been carried over. One command object is reused for every statement, the cluster values
 * are read into memory before any link rows are written, and the nested CollectionPointType enum
 * fixes the order that ties old values to the new ids.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions11x
{
    public class DatabaseUpdate114 : DatabaseUpdate
    {
        public DatabaseUpdate114() : base(114)
        { }

        protected override void Execute(IDbConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                OnMessageAnnounced("Erzeuge Tabelle für COLLECTIONPOINT_TYPE");
                List<ColumnSchema> cptCols = new List<ColumnSchema>();
                cptCols.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
                cptCols.Add(new ColumnSchema("name", MySqlDbType.VarChar, true, false, ""));
                cptCols.Add(new ColumnSchema("category", MySqlDbType.Int32, true, false, 0));
                cptCols.Add(new ColumnSchema("icon", MySqlDbType.Int32, true, false, 0));
                cptCols.Add(new ColumnSchema("size", MySqlDbType.Int32, true, false, 0));
                MySqlSchema.CreateTable(connection as MySqlConnection, "collectionpoint_type", cptCols, "id");

                OnMessageAnnounced("Füge Standard-Einträge in CollectionPoint-Type Tabelle ein");
                // Row order matters: it follows the enum order, so 'Unbekannt' through
                // 'Sammelinsel' are expected to get ids 1 to 5, and both +1 mappings below depend
                // on that.
                cmd.CommandText = $@"INSERT INTO collectionpoint_type (category, name, icon, size) VALUES 
                        (0, 'Unbekannt', 0, 10), 
                        (0, 'Haushalt', 0, 10), 
                        (2, 'Gewerbe', 1, 10), 
                        (0, 'Wohnanlage', 2, 10), 
                        (1, 'Sammelinsel', 3, 20);";                    
                cmd.ExecuteNonQuery();

                OnMessageAnnounced("Alte CollectionPointType-Werte werden angepasst");
                MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "id_type", MySqlDbType.Int32);
                // Old type values start at 0 and the new ids at 1, so for example type 2 becomes
                // id_type 3, the 'Gewerbe' row.
                cmd.CommandText = "UPDATE collectionpoint SET id_type = type + 1";
                cmd.ExecuteNonQuery();

                OnMessageAnnounced("Erstelle foreign-key auf neue Tabelle");
                // The key is added after the UPDATE so that every id_type already points at an
                // existing row, and the type column is dropped only after that.
                MySqlSchema.AddForeignKey(connection as MySqlConnection, "collectionpoint", "id_type", "collectionpoint_type", "id", 
                                        "FK_collectionpoint_type",
                                        ForeignKeyAction.Cascade, ForeignKeyAction.SetNull);
                MySqlSchema.DropColumn(connection, "collectionpoint", "type");

                OnMessageAnnounced("Passe CollectionPointType für Cluster an");

                cmd.CommandText = "SELECT id, collectionpoint_type FROM cluster";
                var newClusterIdTypes = new Dictionary<int, List<int>>();
                // The whole result is collected in newClusterIdTypes before the reader is
                // disposed, because the same connection and command run CREATE and INSERT
                // statements afterwards, and a MySQL connection allows only one open reader.
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The casts unbox directly, so both columns must come back as 32-bit
                        // integers or an InvalidCastException is thrown; Add also throws if a
                        // cluster id appears twice.
                        int id = (int)reader["id"];
                        int cpt = (int)reader["collectionpoint_type"];

                        newClusterIdTypes.Add(id, new List<int>());
                        // Each enum value that EnumExtensions.ConvertToList yields for the stored
                        // integer is shifted by one to reach the matching collectionpoint_type id,
                        // the same offset used for collection points above.
                        foreach (var type in EnumExtensions.ConvertToList<CollectionPointType>(cpt))
                        {
                            newClusterIdTypes[id].Add((int)type+1);
                        }
                    }
                }

                OnMessageAnnounced("Erstelle Referenztabelle für Cluster und CollectionPointType");
                cptCols = new List<ColumnSchema>();
                cptCols.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
                cptCols.Add(new ColumnSchema("id_cluster", MySqlDbType.Int32, true, false));
                cptCols.Add(new ColumnSchema("id_collectionpoint_type", MySqlDbType.Int32, true, false));

                MySqlSchema.CreateTable(connection as MySqlConnection, "cluster_collectionpoint_type", cptCols, "id");
                MySqlSchema.AddForeignKey(connection as MySqlConnection, "cluster_collectionpoint_type", "id_cluster", "cluster", "id",
                                        "FK_cluster_collectionpoint_type_id_cluster",
                                        ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
                MySqlSchema.AddForeignKey(connection as MySqlConnection, "cluster_collectionpoint_type", "id_collectionpoint_type", "collectionpoint_type", "id",
                                        "FK_cluster_collectionpoint_type_id_type",
                                        ForeignKeyAction.Cascade, ForeignKeyAction.Cascade);
                                        
                // One INSERT runs per cluster and type pair; a cluster for which ConvertToList
                // returned no values gets no link rows.
                foreach (var clusterId in newClusterIdTypes.Keys)
                {
                    foreach(var type in newClusterIdTypes[clusterId])
                    {
                        cmd.CommandText = $@"INSERT INTO cluster_collectionpoint_type 
                                                    (id_cluster, id_collectionpoint_type) VALUES 
                                                    ({clusterId.ToString()}, {type.ToString()})";
                        cmd.ExecuteNonQuery();
                    }
                }
                
                // Dropped last, after every link row is written, because the values were read from
                // this column.
                MySqlSchema.DropColumn(connection, "cluster", "collectionpoint_type");
            }
        }

        /// <summary>
        /// Member order fixes the values 0 to 4 and must stay aligned with the order of the rows
        /// inserted into collectionpoint_type.
        /// </summary>
        public enum CollectionPointType
        {
            Unbekannt,
            Haushalt,
            Gewerbe,
            Wohnanlage,
            Sammelinsel
        }
    }
}
