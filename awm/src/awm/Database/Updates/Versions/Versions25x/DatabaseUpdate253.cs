/*
 * Step 253 moves the per-bin collection frequency into bin_service_info and then reshapes the
 * schema. It first empties bin_service_info, builds one Collection entry per bin from
 * bin.collections_per_year and bin.created, and saves them through BinServiceInfoBroker on the
 * same connection. Only after that is collections_per_year dropped, because the rebuild reads it.
 * It then drops collectionpoint_tour_change, which step 252 reads, adds columns to
 * collectionpoint_tour, cluster and collection_service, and creates the cluster_bin_type and
 * cluster_bin_tariff tables.
 */
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;
using System.Data;
using MySql.Data.MySqlClient;
using System;
using zalnetec.awm.Waste.CollectionVats;
using System.Collections.Generic;
using zalnetec.awm.Database.Brokers;
using Zalnetec.Library.Database;

namespace zalnetec.awm.Database.Updates.Versions.Versions25x
{
    public class DatabaseUpdate253 : DatabaseUpdate
    {
        public DatabaseUpdate253() : base(253) { }

        protected override void Execute(IDbConnection connection)
        {

            OnMessageAnnounced("Behälterserviceinfos werden bereinigt");
            using (var cmd = connection.CreateCommand())
            {
                // Removes every existing entry, so after this step the table holds only the
                // entries built below.
                cmd.CommandText = "DELETE FROM bin_service_info";
                cmd.ExecuteNonQuery();
            }

            OnMessageAnnounced("Behälterserviceinfos werden erstellt");
            List<BinServiceInfo> binServiceInfos = new List<BinServiceInfo>();
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT id, collections_per_year, created FROM bin";
                using (IDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {

                        var newInfo = new BinServiceInfo()
                        {
                            ServiceType = BinServiceType.Collection,
                            BinId = rdr.GetInt32(0),
                            CollectionsPerYear = rdr.GetInt32(1),
                            DivergentStart = null,
                            ExternalId = null,
                            SeasonStart = null,
                            SeasonEnd = null,
                            Sequence = null,
                            Weekday = null,
                            ValidFrom = rdr.GetDateTime(2)
                        };
                        
                        binServiceInfos.Add(newInfo);
                    }
                }
                // Save runs after the reader is disposed, because a MySQL connection allows only
                // one open reader at a time.
                var binServiceInfoBroker = new BinServiceInfoBroker(new PrisatraDatabaseFacade(new DatabaseAccessConfiguration()));

                binServiceInfoBroker.Save(connection, binServiceInfos);

            }





            OnMessageAnnounced("Füge Spalte IS_INACTIVE zur Tabelle COLLECTIONPOINT_TOUR hinzu");
            // The default "0" gives every existing collectionpoint_tour row is_inactive = 0.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "is_inactive", MySqlDbType.Int32, false, false, false, false, "0");

            OnMessageAnnounced("Lösche Spalte COLLECTIONS_PER_YEAR aus der BIN-Tabelle");
            MySqlSchema.DropColumn(connection, "bin", "collections_per_year");

            OnMessageAnnounced("Lösche Tabelle COLLECTIONPOINT_TOUR_CHANGE");
            MySqlSchema.DropTable((MySqlConnection)connection, "collectionpoint_tour_change");

            OnMessageAnnounced("Erstelle Tabelle CLUSTER_BIN_TYPE");
            var columnsBinType = new List<ColumnSchema>();
            columnsBinType.Add(new ColumnSchema() { AutoIncrement = false, DataType = MySqlDbType.Int32, DefaultValue = null, Name = "id", NotNull = true, Unsigned = false });
            columnsBinType.Add(new ColumnSchema() { AutoIncrement = false, DataType = MySqlDbType.Int32, DefaultValue = null, Name = "cluster_id", NotNull = true, Unsigned = false });
            columnsBinType.Add(new ColumnSchema() { AutoIncrement = false, DataType = MySqlDbType.Int32, DefaultValue = null, Name = "type_id", NotNull = true, Unsigned = false });

            // All three columns are NOT NULL Int32 without auto-increment, so inserts into this
            // table must supply id explicitly. The same holds for cluster_bin_tariff below.
            MySqlSchema.CreateTable((MySqlConnection)connection, "cluster_bin_type", columnsBinType, "id");

            OnMessageAnnounced("Erstelle Tabelle CLUSTER_BIN_TARIFF");
            var columns = new List<ColumnSchema>();
            columns.Add(new ColumnSchema() { AutoIncrement = false, DataType = MySqlDbType.Int32, DefaultValue = null, Name = "id", NotNull = true, Unsigned = false });
            columns.Add(new ColumnSchema() { AutoIncrement = false, DataType = MySqlDbType.Int32, DefaultValue = null, Name = "cluster_id", NotNull = true, Unsigned = false });
            columns.Add(new ColumnSchema() { AutoIncrement = false, DataType = MySqlDbType.Int32, DefaultValue = null, Name = "tariff_id", NotNull = true, Unsigned = false });

            MySqlSchema.CreateTable((MySqlConnection)connection, "cluster_bin_tariff", columns, "id");


            OnMessageAnnounced("Füge Spalte BIN_GROUPS zur Tabelle CLUSTER hinzu");
            // bin_groups is the same column name that step 251 added as VarChar. Here it is
            // requested as Text with the default "NULL".
            MySqlSchema.AddColumn(connection, connection.Database, "cluster", "bin_groups", MySqlDbType.Text, false, false, false, false, "NULL");

            

            OnMessageAnnounced("Füge Spalte EXTERNAL_ID zur Tabelle COLLECTION_SERVICE hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collection_service", "external_id", MySqlDbType.Text);
        }
    }
}
