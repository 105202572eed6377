/*
 * Creates the customer table and then extends the collectionpoint and collectionvat tables with
 * new columns, announcing each step with OnMessageAnnounced before performing it. Execute runs
 * every statement in sequence against the single connection it receives, and the base class is
 * given 100 as its number. Order matters at one spot: customer and its id column must exist before
 * collectionpoint gets id_customer and the foreign key that points at customer.id.
 */
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions10x
{
    public class DatabaseUpdate100 : DatabaseUpdate
    {

        public DatabaseUpdate100()
            : base(100)
        {
        }



        /// <summary>
        /// If any MySqlSchema call throws, the exception leaves Execute and the calls after it are
        /// not reached. Whatever ran before the failing call is not undone by this method.
        /// </summary>
        protected override void Execute(IDbConnection connection)
        {
            // Local aliases for the column types used by the AddColumn calls below.
            // uniqueidentifier is Int32, so weekdays, week_parity and id_customer become Int32
            // columns. boolean is Bit and is used only for is_deleted.
            var uniqueidentifier = MySqlDbType.Int32;
            var boolean = MySqlDbType.Bit;
            var text = MySqlDbType.Text;
            var varchar = MySqlDbType.VarChar;
            var date = MySqlDbType.DateTime;

            OnMessageAnnounced("Erstelle neue Tabelle CUSTOMER");
            // The connection is cast with as MySqlConnection for the MySqlSchema calls that take
            // that type. AddColumn instead takes the IDbConnection plus connection.Database as the
            // schema name. InnoDB is chosen, the MySQL engine that enforces foreign keys, which
            // the constraint added at the end relies on. The last ColumnSchema argument is a
            // string given per column: empty for most, "0" for country and "NULL" for last_change.
            MySqlSchema.CreateTable(
                connection as MySqlConnection,
                "customer",
                new System.Collections.Generic.List<ColumnSchema>
                {
                        new ColumnSchema("id", MySqlDbType.Int32, true, true, false, ""),
                        new ColumnSchema("name", MySqlDbType.VarChar, true, false, false, ""),
                        new ColumnSchema("contact", MySqlDbType.Text, true, false, false, ""),
                        new ColumnSchema("street", MySqlDbType.Text, false, false, false, ""),
                        new ColumnSchema("housenumber", MySqlDbType.VarChar, false, false, false, ""),
                        new ColumnSchema("topnumber", MySqlDbType.VarChar, false, false, false, ""),
                        new ColumnSchema("zipcode", MySqlDbType.VarChar, false, false, false, ""),
                        new ColumnSchema("city", MySqlDbType.Text, false, false, false, ""),
                        new ColumnSchema("district", MySqlDbType.Text, false, false, false, ""),
                        new ColumnSchema("country", MySqlDbType.Int32, false, false, false, "0"),
                        new ColumnSchema("description", MySqlDbType.Text, false, false, false, ""),
                        new ColumnSchema("email", MySqlDbType.Text, false, false, false, ""),
                        new ColumnSchema("phone_number", MySqlDbType.Text, false, false, false, ""),
                        new ColumnSchema("reference_number", MySqlDbType.VarChar, true, false, false, ""),
                        new ColumnSchema("last_change", MySqlDbType.DateTime, false, false, false, "NULL"),
                        new ColumnSchema("fax", MySqlDbType.VarChar , true, false, false, ""),
                        new ColumnSchema("company", MySqlDbType.VarChar, true, false, false, "")
                },
                "id",
                Zalnetec.Library.Database.MySql.Engine.INNODB
                );

            // Both unique constraints are added after the table exists because they need its
            // columns. Once they are in place, inserting a second customer with the same name or
            // the same reference_number fails.
            MySqlSchema.AddUnique(connection as MySqlConnection, "customer", "name", "Unique_Customer_Name");
            MySqlSchema.AddUnique(connection as MySqlConnection, "customer", "reference_number", "Unique_Customer_ReferenceNumber");

            OnMessageAnnounced("Füge Spalte TOPNUMBER zur Tabelle COLLECTIONPOINT hinzu");
            // Each AddColumn call passes the table, column name and type, then four boolean
            // arguments and a final string. The booleans and the string vary per column, for
            // example "0" for weekdays and "" for topnumber.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "topnumber", varchar, false, false, true, false, "");

            OnMessageAnnounced("Füge Spalte WEEKDAYS zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "weekdays", uniqueidentifier, false, false, true, false, "0");

            OnMessageAnnounced("Füge Spalte DISTRICT zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "district", varchar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte OWNERNAME zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "ownername", varchar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte GROUPNAME zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "groupname", varchar, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte CREATED zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "created", date, false, false, false, false, "NULL");

            OnMessageAnnounced("Füge Spalte WEEK_PARITY zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "week_parity", uniqueidentifier, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte PICKUP_POINT zur Tabelle COLLECTIONPOINT hinzu");
            // pickup_point is the only column in this update added as Int64, and the only
            // AddColumn call whose first boolean argument is true.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point", MySqlDbType.Int64, true, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte PICKUP_POINT_DESCRIPTION zur Tabelle COLLECTIONPOINT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "pickup_point_description", text, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte ID_CUSTOMER zur Tabelle COLLECTIONPOINT hinzu");
            // id_customer must be added to collectionpoint before AddForeignKey, because the
            // constraint needs the column on both sides. It is Int32, matching customer.id, which
            // was also created as Int32, as MySQL requires compatible types for a foreign key. Two
            // actions are passed, CASCADE then RESTRICT.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint", "id_customer", uniqueidentifier, false, false, false, false, "NULL");
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "collectionpoint", "id_customer", "customer", "id", "FK_COLLECTIONPOINT_CUSTOMER", Zalnetec.Library.Database.ForeignKeyAction.CASCADE, Zalnetec.Library.Database.ForeignKeyAction.RESTRICT);

            OnMessageAnnounced("Füge Spalte GROUPNAME zur Tabelle COLLECTIONVAT hinzu");
            // The collectionvat block adds its columns the same way: created and deleted use the
            // DateTime alias, and is_deleted uses the Bit alias.
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "groupname", text, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte WEEKDAYS zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "weekdays", uniqueidentifier, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte WEEK_PARITY zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "week_parity", uniqueidentifier, false, false, false, false, "0");

            OnMessageAnnounced("Füge Spalte CREATED zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "created", date, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte DELETED zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "deleted", date, false, false, false, false, "");

            OnMessageAnnounced("Füge Spalte IS_DELETED zur Tabelle COLLECTIONVAT hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "is_deleted", boolean, false, false, false, false, "");

        }
    }
}
