/*
 * Creates the waste_flow_distance_business table, then ties eight of its columns to the community,
 * waste_contractor, dump_location and fraction tables by foreign keys. Table creation has to come
 * first, since every AddForeignKey call refers to a column of the new table. All eight keys are
 * named FK_ plus table plus column, and each passes NoAction followed by Restrict, so none uses
 * SetNull as waste_flow_partition does. Each schema call casts the connection to MySqlConnection,
 * so a non-MySQL connection fails at CreateTable before any table exists.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions24x
{
    class DatabaseUpdate243 : DatabaseUpdate
    {
        public DatabaseUpdate243() : base(243)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle waste_flow_distance_business für EDM Streckengeschaefte");
            // Twelve columns: the id, nine integer reference or type columns (booking_type is
            // Int64 and gets no key), and a validity window where only valid_from receives a
            // value, "CURRENT_TIMESTAMP".
            var columns = new List<ColumnSchema>
            {
                new ColumnSchema("id", MySqlDbType.Int32, true, true),
                new ColumnSchema("source_community_id", MySqlDbType.Int32, false, false),
                new ColumnSchema("source_waste_contractor_id", MySqlDbType.Int32, false, false),
                new ColumnSchema("source_location_id", MySqlDbType.Int32, false, false),
                new ColumnSchema("destination_community_id", MySqlDbType.Int32, false, false),
                new ColumnSchema("destination_waste_contractor_id", MySqlDbType.Int32, false, false),
                new ColumnSchema("destination_location_id", MySqlDbType.Int32, false, false),
                new ColumnSchema("fraction_id", MySqlDbType.Int32, false, false),
                new ColumnSchema("distance_business_actor_id", MySqlDbType.Int32, false, false),
                new ColumnSchema("booking_type", MySqlDbType.Int64, false, false),
                new ColumnSchema("valid_from", MySqlDbType.DateTime, true, false, "CURRENT_TIMESTAMP"),
                new ColumnSchema("valid_until", MySqlDbType.DateTime, false, false)
            };
            // InnoDB is required because MySQL enforces the foreign keys added below only on
            // InnoDB tables.
            MySqlSchema.CreateTable((MySqlConnection)connection, "waste_flow_distance_business", columns, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            OnMessageAnnounced("Füge Foreign Keys zur Tabelle waste_flow_distance_business hinzu");
            // Source and destination each get three keys, to community, waste_contractor and
            // dump_location. Restrict makes MySQL reject a change to a referenced row while rows
            // here still point at it.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_distance_business", "source_community_id", "community", "id", "FK_waste_flow_distance_business_source_community_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_distance_business", "source_waste_contractor_id", "waste_contractor", "id", "FK_waste_flow_distance_business_source_waste_contractor_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_distance_business", "source_location_id", "dump_location", "id", "FK_waste_flow_distance_business_source_location_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_distance_business", "destination_community_id", "community", "id", "FK_waste_flow_distance_business_destination_community_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_distance_business", "destination_waste_contractor_id", "waste_contractor", "id", "FK_waste_flow_distance_business_destination_waste_contractor_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_distance_business", "destination_location_id", "dump_location", "id", "FK_waste_flow_distance_business_destination_location_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_distance_business", "fraction_id", "fraction", "id", "FK_waste_flow_distance_business_fraction_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);
            // distance_business_actor_id also points at waste_contractor, so one contractor row
            // can be referenced by up to three columns of the same row.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "waste_flow_distance_business", "distance_business_actor_id", "waste_contractor", "id", "FK_waste_flow_distance_business_distance_business_actor_id", ForeignKeyAction.NoAction, ForeignKeyAction.Restrict);
        }
    }
}
