/*
 * Schema step 154 for a MySQL database. It adds a loaders column to cluster, then creates the
 * complaint_type, complaint and complaint_picture tables and ties them to each other and to
 * vehicle, tour and collectionpoint by foreign keys. Execute makes the changes in a fixed order on
 * the one connection it receives, and announces each group through OnMessageAnnounced before
 * running it. Each new table is created before any key that points at it. The vehicle, tour and
 * collectionpoint tables must already exist, or AddForeignKey fails.
 */
using Zalnetec.Library.Database.Updates;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions15x
{
    public class DatabaseUpdate154 : DatabaseUpdate
    {

        /// <summary>
        /// Passes 154 to the base class; each step class here passes the number in its own name.
        /// </summary>
        public DatabaseUpdate154()
            : base(154)
        {

        }

        /// <summary>
        /// MySQL commits each DDL statement implicitly, so if a call throws partway, the changes
        /// made before it stay. The cluster column is added through the plain IDbConnection, but
        /// every later call casts to MySqlConnection. A connection of another type therefore fails
        /// with InvalidCastException only after that column already exists.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Füge Spalte LOADERS zur Tabelle CLUSTER hinzu");
            // The schema name is taken from connection.Database, so the column goes into whichever
            // database the connection currently uses.
            Zalnetec.Library.Database.MySql.MySqlSchema.AddColumn(connection, connection.Database, "cluster", "loaders", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, true, false, "1");

            OnMessageAnnounced("Erstelle Tabelle COMPLAINT_TYPE");
            // complaint_type holds only id and name. It is built first because complaint gets a
            // key to it right after complaint itself is created.
            List < Zalnetec.Library.Database.MySql.ColumnSchema > columnsType = new List<Zalnetec.Library.Database.MySql.ColumnSchema>();
            columnsType.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true));
            columnsType.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("name", MySql.Data.MySqlClient.MySqlDbType.VarChar, true, false));
            Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "complaint_type", columnsType, "id", Zalnetec.Library.Database.MySql.Engine.INNODB);

            OnMessageAnnounced("Erstelle Tabelle COMPLAINT");
            // Four complaint columns point at other tables: collectionpoint_id, vehicle_id,
            // tour_id and complaint_type_id. Their keys are added only after CreateTable, since a
            // key needs both tables to exist.
            List<Zalnetec.Library.Database.MySql.ColumnSchema> columns = new List<Zalnetec.Library.Database.MySql.ColumnSchema>();
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true));
            // Unlike the other columns, this one uses the overload that takes only the type and
            // "NULL".
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("collectionpoint_id", MySql.Data.MySqlClient.MySqlDbType.Int32, "NULL"));
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("comment", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false));
            // CURRENT_TIMESTAMP is passed as a MySQL default expression, so a row inserted without
            // created_date gets the insert time.
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("created_date", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, false, "CURRENT_TIMESTAMP"));
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("time", MySql.Data.MySqlClient.MySqlDbType.DateTime, false, false, false, "NULL"));
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("edit_state", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false, "0"));
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("vehicle_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, "NULL"));
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("tour_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, "NULL"));
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("processed_date", MySql.Data.MySqlClient.MySqlDbType.DateTime, false, false, false, "NULL"));
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("complaint_type_id", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false));
            columns.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("contact", MySql.Data.MySqlClient.MySqlDbType.Text, false, false, false, "NULL"));
            Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "complaint", columns, "id", Zalnetec.Library.Database.MySql.Engine.INNODB);

            // Each key gets an explicit constraint name, which DropForeignKey needs in order to
            // remove it. All four keys pass NO_ACTION and then CASCADE.
            Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection) connection, "complaint", "vehicle_id", "vehicle", "id", "FK_complaint_vehicle", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.CASCADE);
            Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection) connection, "complaint", "tour_id", "tour", "id", "FK_complaint_tour", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.CASCADE);
            Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection) connection, "complaint", "collectionpoint_id", "collectionpoint", "id", "FK_complaint_collectionpoint", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.CASCADE);
            Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection) connection, "complaint", "complaint_type_id", "complaint_type", "id", "FK_complaint_complaint_type", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.CASCADE);
            
            OnMessageAnnounced("Erstelle Tabelle COMPLAINT_PICTURE");
            List<Zalnetec.Library.Database.MySql.ColumnSchema> columnsPicture = new List<Zalnetec.Library.Database.MySql.ColumnSchema>();
            columnsPicture.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false));
            // LongBlob allows an image of up to 4 GB per row.
            columnsPicture.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("image", MySql.Data.MySqlClient.MySqlDbType.LongBlob, true, false));
            columnsPicture.Add(new Zalnetec.Library.Database.MySql.ColumnSchema("complaint_id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false));
            Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable((MySql.Data.MySqlClient.MySqlConnection)connection, "complaint_picture", columnsPicture, "id", Zalnetec.Library.Database.MySql.Engine.INNODB);
            // Both actions are NO_ACTION, so InnoDB refuses to delete or change the id of a
            // complaint that still has pictures. This differs from the CASCADE used on complaint's
            // own keys.
            Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey((MySql.Data.MySqlClient.MySqlConnection)connection, "complaint_picture", "complaint_id", "complaint", "id", "FK_complaint_picture_complaint", Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION, Zalnetec.Library.Database.ForeignKeyAction.NO_ACTION);


        }

    }
}
