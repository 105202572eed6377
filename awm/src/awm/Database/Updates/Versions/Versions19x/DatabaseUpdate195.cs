/*
 * Changes three columns of cluster_route_generator to default NULL and adds fraction_id and
 * collections_per_year there. It then creates the cleaning_event table with four foreign keys and
 * changes collectionpoint.external_id to MediumText with default NULL. The cleaning_event steps
 * must run in this order: build the column list, create the table from it, and only then add the
 * constraints. Each AddForeignKey needs the table and its column to exist already.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions19x
{
    public class DatabaseUpdate195 : DatabaseUpdate
    {
        public DatabaseUpdate195() : base(195)
        {
        }

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Tabelle cluster__route__generator anpassen");
            // Each Modify call restates the column type together with the new default. Anyone
            // changing one of these calls must pass the type the column should end up with.
            MySqlSchema.Modify(connection, "cluster_route_generator", "generator_weekday", MySqlDbType.Int32, false, "NULL");
            MySqlSchema.Modify(connection, "cluster_route_generator", "min_fill_level", MySqlDbType.Double, false, "NULL");
            MySqlSchema.Modify(connection, "cluster_route_generator", "cluster_id", MySqlDbType.Int32, false, "NULL");


            OnMessageAnnounced("Neue Spalte zu Tabelle cluster__route__generator hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster_route_generator", "fraction_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddColumn(connection, connection.Database, "cluster_route_generator", "collections_per_year", MySqlDbType.VarChar, false, false, false, false, "NULL");

            OnMessageAnnounced("Neue Tabelle cleaning__event hinzufügen");
            List<ColumnSchema> columns = new List<ColumnSchema>();
            // id is the only primary key column and is not null. time is the other not-null column
            // and has no default, so any insert into cleaning_event must supply it.
            columns.Add(new ColumnSchema(@"id", MySqlDbType.Int32, /*not null*/ true, /*primary kay*/ true, /*unsigned*/ false));
            // The four id columns bin_id, collectionpoint_id, vehicle_id and tour_id are nullable
            // with default NULL, so an event can exist without any of the referenced rows.
            columns.Add(new ColumnSchema(@"bin_id", MySqlDbType.Int32, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns.Add(new ColumnSchema(@"collectionpoint_id", MySqlDbType.Int32, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns.Add(new ColumnSchema(@"time", MySqlDbType.DateTime, /*not null*/ true, /*primary kay*/ false, /*unsigned*/ false));
            columns.Add(new ColumnSchema(@"vehicle_id", MySqlDbType.Int32, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns.Add(new ColumnSchema(@"tour_id", MySqlDbType.Int32, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns.Add(new ColumnSchema(@"latitude", MySqlDbType.Double, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns.Add(new ColumnSchema(@"longitude", MySqlDbType.Double, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns.Add(new ColumnSchema(@"comment", MySqlDbType.VarChar, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));
            columns.Add(new ColumnSchema(@"rating", MySqlDbType.Int32, /*not null*/ false, /*primary kay*/ false, /*unsigned*/ false, /*default*/ @"NULL"));

            MySqlSchema.CreateTable(connection as MySqlConnection, "cleaning_event", columns);
            // bin_id references collectionvat.id. The referenced tables collectionvat,
            // collectionpoint, vehicle and tour must already exist when this runs. Constraint
            // names must be unique within a MySQL schema, so each one carries the table and target
            // in its name.
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "cleaning_event", "bin_id", "collectionvat", "id", "FK_cleaning_event_collectionvat_id");
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "cleaning_event", "collectionpoint_id", "collectionpoint", "id", "FK_cleaning_event_collectionpoint_id");
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "cleaning_event", "vehicle_id", "vehicle", "id", "FK_cleaning_event_vehicle_id");
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "cleaning_event", "tour_id", "tour", "id", "FK_cleaning_event_tour_id");


            OnMessageAnnounced("Tabelle collectionpoint anpassen");
            // da external_id darf auch NULL sein
            MySqlSchema.Modify(connection, "collectionpoint", "external_id", MySqlDbType.MediumText, false, "NULL");

        }
    }
}
