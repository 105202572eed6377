/*
 * Creates three tables as schema update 135. weighing_event stores gross, net, tare and corrected
 * weights with a type, slip and position. community holds names and codes.
 * community_fraction_density links a community to a fraction with two density values. Each table
 * is a ColumnSchema list built with object initializers and passed to CreateTable with id as
 * primary key and InnoDB as engine. All foreign keys are added at the end, once every table
 * exists, and they also need fraction, vehicle and tour to be present already.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
    /// <summary>
    /// Zusätzliche Tabelle WEIGHING_EVENT angelegt
    /// </summary>
    public class DatabaseUpdate135 : Zalnetec.Library.Database.Updates.DatabaseUpdate
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="DatabaseUpdate135"/>-Klasse.
        /// </summary>
        public DatabaseUpdate135() : base(135) { }

        /// <summary>
        /// Führt die eigentlichen Datenbankänderungen aus.
        /// </summary>
        /// <param name="connection">MySQL-Datenbankverbindung.</param>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Erstelle Tabelle WEIGHING_EVENT");

            // Every column sets all six ColumnSchema properties explicitly, so nothing relies on
            // the class's own defaults.
            List<ColumnSchema> columns = new List<ColumnSchema>();

            columns.Add(new ColumnSchema() { Name = "id", AutoIncrement = true, DataType = MySql.Data.MySqlClient.MySqlDbType.Int32, NotNull = true, Unsigned = false, DefaultValue = null });
            // time is the only column whose default is a MySQL expression: CURRENT_TIMESTAMP fills
            // in the insert time when an insert leaves the column out.
            columns.Add(new ColumnSchema() { Name = "time", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.DateTime, NotNull = true, Unsigned = false, DefaultValue = "CURRENT_TIMESTAMP" });
            // vehicle_id, tour_id and community_id are the only nullable id columns in this table,
            // which the SetNull action on their foreign keys below requires.
            columns.Add(new ColumnSchema() { Name = "vehicle_id", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Int32, NotNull = false, Unsigned = false, DefaultValue = null });
            columns.Add(new ColumnSchema() { Name = "tour_id", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Int32, NotNull = false, Unsigned = false, DefaultValue = null });
            columns.Add(new ColumnSchema() { Name = "community_id", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Int32, NotNull = false, Unsigned = false, DefaultValue = null });
            // weight_gross is NOT NULL with default 0, while net, tare and corrected may be NULL;
            // an insert that sets only the gross weight leaves the other three at 0.
            columns.Add(new ColumnSchema() { Name = "weight_gross", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Double, NotNull = true, Unsigned = false, DefaultValue = 0 });
            columns.Add(new ColumnSchema() { Name = "weight_net", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Double, NotNull = false, Unsigned = false, DefaultValue = 0 });
            columns.Add(new ColumnSchema() { Name = "weight_tare", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Double, NotNull = false, Unsigned = false, DefaultValue = 0 });
            // Update 136 renames this column to weight_net_corrected unconditionally, so it relies
            // on the column being created here under exactly this name.
            columns.Add(new ColumnSchema() { Name = "weight_corrected", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Double, NotNull = false, Unsigned = false, DefaultValue = 0 });
            // weighing_event_type is a plain Int32 with default 0; no foreign key is created for
            // it.
            columns.Add(new ColumnSchema() { Name = "weighing_event_type", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Int32, NotNull = true, Unsigned = false, DefaultValue = 0 });
            columns.Add(new ColumnSchema() { Name = "weighing_slip", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.VarChar, NotNull = false, Unsigned = false, DefaultValue = "" });
            // latitude and longitude are NOT NULL with default 0, so a weighing stored without a
            // position reads as 0/0 rather than NULL.
            columns.Add(new ColumnSchema() { Name = "latitude", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Double, NotNull = true, Unsigned = false, DefaultValue = 0 });
            columns.Add(new ColumnSchema() { Name = "longitude", AutoIncrement = false, DataType = MySql.Data.MySqlClient.MySqlDbType.Double, NotNull = true, Unsigned = false, DefaultValue = 0 });

            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "weighing_event", columns, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            OnMessageAnnounced("Erstelle Tabelle COMMUNITY");
            List<ColumnSchema> columnsCommunity = new List<ColumnSchema>();

            // community.id is the target of both community_fraction_density.community_id and
            // weighing_event.community_id below.
            columnsCommunity.Add(new ColumnSchema() { Name = "id", DataType = MySql.Data.MySqlClient.MySqlDbType.Int32, AutoIncrement = true, DefaultValue = null, Unsigned = false, NotNull = true });
            // name and code are Text columns and zipcode is VarChar; only name is NOT NULL.
            columnsCommunity.Add(new ColumnSchema() { Name = "name", DataType = MySql.Data.MySqlClient.MySqlDbType.Text, AutoIncrement = false, DefaultValue = "", Unsigned = false, NotNull = true });
            columnsCommunity.Add(new ColumnSchema() { Name = "zipcode", DataType = MySql.Data.MySqlClient.MySqlDbType.VarChar, AutoIncrement = false, DefaultValue = "", Unsigned = false, NotNull = false });
            columnsCommunity.Add(new ColumnSchema() { Name = "code", DataType = MySql.Data.MySqlClient.MySqlDbType.Text, AutoIncrement = false, DefaultValue = "", Unsigned = false, NotNull = false });

            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "community", columnsCommunity, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            OnMessageAnnounced("Erstelle Tabelle COMMUNITY_FRACTION_DENSITY");
            List<ColumnSchema> columnsCommunityDensity = new List<ColumnSchema>();

            columnsCommunityDensity.Add(new ColumnSchema() { Name = "id", DataType = MySql.Data.MySqlClient.MySqlDbType.Int32, AutoIncrement = true, DefaultValue = null, Unsigned = false, NotNull = true });
            // fraction_id and community_id are both NOT NULL, matching their foreign keys below,
            // which cascade on both actions and never set NULL.
            columnsCommunityDensity.Add(new ColumnSchema() { Name = "fraction_id", DataType = MySql.Data.MySqlClient.MySqlDbType.Int32, AutoIncrement = false, DefaultValue = null, Unsigned = false, NotNull = true });
            columnsCommunityDensity.Add(new ColumnSchema() { Name = "community_id", DataType = MySql.Data.MySqlClient.MySqlDbType.Int32, AutoIncrement = false, DefaultValue = null, Unsigned = false, NotNull = true });
            // Both densities default to 0 and may be NULL, so a row can name a fraction and
            // community before any density is known.
            columnsCommunityDensity.Add(new ColumnSchema() { Name = "density_compressed", DataType = MySql.Data.MySqlClient.MySqlDbType.Double, AutoIncrement = false, DefaultValue = 0, Unsigned = false, NotNull = false });
            columnsCommunityDensity.Add(new ColumnSchema() { Name = "density_uncompressed", DataType = MySql.Data.MySqlClient.MySqlDbType.Double, AutoIncrement = false, DefaultValue = 0, Unsigned = false, NotNull = false });

            MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "community_fraction_density", columnsCommunityDensity, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB);

            // The foreign keys come after all three CreateTable calls; the community ones would
            // fail before that, because community is created after weighing_event.
            OnMessageAnnounced("Erstelle Fremdschlüssel für die neuen Tabellen");

            // With Cascade for both actions, a change to or removal of the referenced fraction or
            // community row carries through to the density rows instead of being blocked.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "community_fraction_density", "fraction_id", "fraction", "id", "FK_community_fraction_density_fraction_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "community_fraction_density", "community_id", "community", "id", "FK_community_fraction_density_community_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade);
            // These weighing_event keys pair Cascade with SetNull; in the SetNull case the
            // weighing row stays and only its vehicle, tour or community reference becomes NULL.
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "weighing_event", "vehicle_id", "vehicle", "id", "FK_weighing_event_vehicle_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "weighing_event", "tour_id", "tour", "id", "FK_weighing_event_tour_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);
            MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "weighing_event", "community_id", "community", "id", "FK_weighing_event_community_id", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull);
        }
    }
}
