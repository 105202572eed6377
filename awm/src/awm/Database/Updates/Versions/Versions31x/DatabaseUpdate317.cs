/*
 * Creates the community_collection_tariff table, which holds a community id, a collection tariff
 * id and a valid_from/valid_until pair. It then adds the table's two foreign keys and finally
 * retypes both validity columns to DATE. The columns are declared through ColumnSchema objects and
 * passed to MySqlSchema.CreateTable, after which a raw ALTER statement overrides the type and
 * default of valid_from and valid_until. The foreign keys must follow table creation because they
 * reference its columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.1.7 hervorbringt
    /// </summary>
    public sealed class DatabaseUpdate317 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate317() : base(317)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Tabelle 'community_collection_tariff' hinzufügen");
            // The capacity of 6 matches the six column definitions. id is the only auto-increment
            // column, and it is passed again to CreateTable as the key column argument.
            var columns = new List<ColumnSchema>(6)
            {
                new ColumnSchema()
                {
                    Name = "id",
                    DataType = MySqlDbType.Int32,
                    NotNull = true,
                    Unsigned = false,
                    AutoIncrement = true,
                },
                new ColumnSchema()
                {
                    Name = "community_id",
                    DataType = MySqlDbType.Int32,
                    NotNull = true,
                    Unsigned = false,
                    AutoIncrement = false,
                },
                new ColumnSchema()
                {
                    Name = "collection_tariff_id",
                    DataType = MySqlDbType.Int32,
                    NotNull = true,
                    Unsigned = false,
                    AutoIncrement = false,
                },
                new ColumnSchema()
                {
                    Name = "valid_from",
                    DataType = MySqlDbType.DateTime,
                    NotNull = true,
                    Unsigned = false,
                    AutoIncrement = false,
                    DefaultValue = "CURRENT_TIMESTAMP"
                },
                new ColumnSchema()
                {
                    Name = "valid_until",
                    DataType = MySqlDbType.DateTime,
                    NotNull = false,
                    Unsigned = false,
                    AutoIncrement = false,
                    DefaultValue = null
                },
                new ColumnSchema()
                {
                    Name = "last_change",
                    DataType = MySqlDbType.DateTime,
                    NotNull = true,
                    Unsigned = false,
                    AutoIncrement = false,
                    DefaultValue = "CURRENT_TIMESTAMP"
                }
            };
            // InnoDB is chosen explicitly because MySQL enforces foreign keys only on InnoDB
            // tables, so the two AddForeignKey calls that follow depend on it.
            MySqlSchema.CreateTable((MySqlConnection)connection, "community_collection_tariff", columns, "id", Engine.InnoDB);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "community_collection_tariff", "community_id", "community", "id", "FK_community_collection_tariff_community_id", ForeignKeyAction.NoAction, ForeignKeyAction.Cascade);
            // This key passes NoAction for both actions, whereas the community key passes NoAction
            // and Cascade.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "community_collection_tariff", "collection_tariff_id", "collection_tariff", "id", "FK_community_collection_tariff_collection_tariff_id",
                ForeignKeyAction.NoAction, ForeignKeyAction.NoAction);

            using (var command = connection.CreateCommand())
            {
                // After this ALTER, valid_from stores only a date and, if omitted on insert,
                // defaults to the current date through the parenthesized CURDATE() expression.
                // valid_until becomes a nullable DATE defaulting to NULL, while last_change keeps
                // its DateTime type and CURRENT_TIMESTAMP default.
                command.CommandText = "ALTER TABLE community_collection_tariff \r\n" +
                                      "CHANGE COLUMN `valid_from` `valid_from` DATE NOT NULL DEFAULT (CURDATE()), \r\n" +
                                      "CHANGE COLUMN `valid_until` `valid_until` DATE NULL DEFAULT NULL;";
                command.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
