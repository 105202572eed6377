using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Zalnetec.Library.Database.MSSql;
using Zalnetec.Library.Database.Sqlite;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using log4net;
using MySql.Data.MySqlClient;

namespace Zalnetec.Library.Database.MySql
{
    /// <summary>
    /// Stellt eine Sammlung von Methoden aus um die Datenbank über einen vorhandenen <see cref="MySqlConnection"/> zu manipulieren
    /// </summary>
    public class MySqlSchema
    {
        /// <summary>
        /// Logger used only by DropTable; the other methods log through a logger fetched by name.
        /// </summary>
        private static readonly ILog logger = Log4NetExtensions.GetLogger(typeof(MySqlSchema));

        /// <summary>
        /// Löscht eine Tabelle
        /// </summary>
        /// <param name="connection">Eine offene Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <exception cref="System.Exception">Falls die Verbindung ungültig oder die Tabelle nicht existiert</exception>
        public static void DropTable(MySqlConnection connection, string table)
        {
            // Any failure is logged at Info level and rethrown unchanged, so callers still get the
            // original exception and stack trace.
            try
            {
                // The table name is joined in as given, without backticks, so it may carry a
                // schema prefix such as "db.table".
                MySqlCommand command = new MySqlCommand("DROP TABLE " + table, connection);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                logger.Info("Fehler beim Löschen der Datenbanktabelle " + table + ": " + ex);
                throw;
            }
        }

        /// <summary>
        /// Erstellt eine Tabelle mit einem vorhandenen <see cref="MySqlConnection"/>
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung über die der SQL-Befehl ausgeführt wird</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <param name="columns">Einen Liste mit den Spalteninformationen</param>
        /// <param name="primaryKeys">Die Liste mit den Spalten des Primary Keys</param>
        /// <param name="engine">Die Engine mit der die Tabelle erstellt werden soll</param>
        /// <exception cref="Exception">Falls eine Parameter ungültig ist</exception>
        public static void CreateTable(MySqlConnection connection, string table, IList<ColumnSchema> columns, IList<string> primaryKeys, Engine engine = Engine.InnoDB)
        {
            // The whole statement is built first and then run. Any exception from building or
            // running it is wrapped in a DatabaseException that names the table.
            StringBuilder buffer = null;
            try
            {
                buffer = new StringBuilder();
                // IF NOT EXISTS makes a repeated call do nothing when the table exists, even if
                // its columns differ from the given list.
                buffer.AppendFormat("CREATE TABLE IF NOT EXISTS `{0}` (\n", table);
                foreach (ColumnSchema column in columns)
                {
                    // The code after this loop assumes every column line ends in a comma. With
                    // primary keys the PRIMARY KEY clause follows that comma; without them the
                    // last comma is removed below.
                    buffer.AppendLine(column.ToString());
                }

                if (primaryKeys.Count > 0)
                {
                    buffer.Append("PRIMARY KEY (");
                    foreach (string key in primaryKeys)
                    {
                        buffer.AppendFormat("`{0}`,", key);
                    }
                    // Removes the comma after the last key, e.g. "`a`,`b`," becomes "`a`,`b`".
                    buffer.Remove(buffer.Length - 1, 1);
                    buffer.Append(")\n");
                }
                else
                {
                    // Without a primary key, the final comma of the last column line is removed.
                    // With an empty column list LastIndexOf returns -1, Remove throws, and this
                    // surfaces as a DatabaseException.
                    buffer.Remove(buffer.ToString().LastIndexOf(','), 1);
                }

                buffer.AppendLine(") ");
                // The enum member name is written verbatim, so Engine names must match MySQL
                // engine names.
                buffer.AppendLine(engine == Engine.Default ? ";" : "ENGINE = " + engine.ToString() + ";");

                MySqlCommand command = new MySqlCommand(buffer.ToString(), connection);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Fehler beim Erstellen der Datenbanktabelle " + table, ex);
            }
        }

        /// <summary>
        /// Erstellt eine Tabelle mit einem vorhandenen <see cref="MySqlConnection"/>
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung über die der SQL-Befehl ausgeführt wird</param>
        /// <param name="tableName">Der Name der Tabelle</param>
        /// <param name="columns">Einen Liste mit den Spalteninformationen</param>
        /// <param name="primaryKey">Der Primary Key der Tabelle (standardmäßig "id")</param>
        /// <param name="engine">Die Engine mit der die Tabelle erstellt werden soll</param>
        /// <exception cref="Exception">Falls eine Parameter ungültig ist</exception>
        public static void CreateTable(MySqlConnection connection, string tableName, IList<ColumnSchema> columns, string primaryKey = "id", Engine engine = Engine.InnoDB)
        {
            string table = tableName;
            // A null or empty key gives an empty list, so the table is created without a PRIMARY
            // KEY clause.
            IList<string> primaryKeys = new List<string>();
            if (!string.IsNullOrEmpty(primaryKey))
                primaryKeys.Add(primaryKey);

            CreateTable(connection, table, columns, primaryKeys, engine);
        }

        /// <summary>
        /// Fügt einer bestehenden Tablle eine Spalte hinzu
        /// </summary>
        /// <param name="connection">Eine offene Verbindung zu einer MySql-Datenbank</param>
        /// <param name="schema">Das Schema (der Datenbankname)</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <param name="column">Den Namen der Spalte die hinzugefügt werden soll</param>
        /// <param name="datatype">Der Datentyp der Spalte</param>
        /// <param name="unsigned">[Optional] Falls der Datentyp ein numerischer Datentyp ist kann angegeben werden ob er nichts negatives umfasst, standardmäßig ist das aus</param>
        /// <param name="auto_increment">[Optional] Falls der Datentyp ein numerischer ist kann angegeben werden ob bestehende Werte inkrementell alloziiert werden. Standardmäßig ist das aus.</param>
        /// <param name="not_null">[Optional] Falls die Spalte keine NULL-Werte beinhalten darf setzen Sie den Regler auf <c>true</c> andernfalls einfach <c>false</c>, standardmäßig ist das aus.</param>
        public static void AddColumn(IDbConnection connection, string schema, string tableName, string columnName, MySqlDbType dbType, bool unsigned = false, bool auto_increment = false, bool not_null = false, bool primary_key = false, string defaultValue = null, string after = null)
        {
            string table = tableName, column = columnName, additionalQuery = after;
            MySqlDbType datatype = dbType;
            // The column is added only if it is missing, so repeated calls do nothing once it
            // exists.
            MySqlDataReader reader = null;
            bool columnFound = false;

            StringBuilder builder = new StringBuilder();
            try
            {
                // The connection is cast with "as" and must be a MySqlConnection. Schema and table
                // are passed as parameters.
                MySqlCommand schemaCommand = new MySqlCommand("SELECT * FROM information_schema.columns WHERE TABLE_SCHEMA=@schema AND TABLE_NAME=@table", connection as MySqlConnection);
                AddParameter(schemaCommand, "@schema", schema);
                AddParameter(schemaCommand, "@table", table);
                reader = schemaCommand.ExecuteReader();
                while (reader.Read())
                {
                    // The name comparison is ordinal and case-sensitive, so a column that differs
                    // only in case counts as missing.
                    if (((string)reader["COLUMN_NAME"]).Equals(column))
                    {
                        columnFound = true;
                        break;
                    }
                }
                // The reader must be closed before the ALTER runs, because a MySqlConnection
                // allows only one open reader at a time.
                reader?.Close();

                if (!columnFound)
                {
                    // Schema and table are joined as schema.table without quoting. The flags
                    // follow in MySQL column-definition order: UNSIGNED, NOT NULL, AUTO_INCREMENT,
                    // DEFAULT.
                    builder.AppendFormat("ALTER TABLE {0}.{1} ADD COLUMN {2} {3} ", schema, table, column, ConvertToSqlType(datatype));
                    if (unsigned)
                    {
                        builder.Append(" UNSIGNED");
                    }

                    if (not_null)
                    {
                        builder.Append(" NOT NULL");
                    }

                    if (auto_increment)
                    {
                        builder.Append(" AUTO_INCREMENT");
                    }

                    if (!string.IsNullOrEmpty(defaultValue))
                    {
                        // defaultValue is inserted as raw SQL. String literals must bring their
                        // own quotes, e.g. "'abc'", while numbers or CURRENT_TIMESTAMP go in
                        // unquoted.
                        builder.AppendFormat(" DEFAULT {0}", defaultValue);
                    }

                    if (!string.IsNullOrEmpty(additionalQuery))
                    {
                        builder.AppendFormat(" {0}", additionalQuery);
                    }

                    if (primary_key)
                    {
                        // The key is added as a second clause of the same ALTER. MySQL requires an
                        // AUTO_INCREMENT column to be a key, so that flag needs primary_key as
                        // well.
                        builder.AppendFormat(" , ADD PRIMARY KEY ({0})", column);
                    }
                    builder.Append(";");
                    MySqlCommand command = new MySqlCommand(builder.ToString(), connection as MySqlConnection);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows. The finally block still closes the reader if the failure
                // happened while reading.
                Log4NetExtensions.GetLogger("PrisatraLibrary").Error(string.Format("Fehler beim Hinzufügen der Spalte {0} in die Tabelle {1}", column, table), ex);
                throw;
            }
            finally
            {
                // This second Close covers exceptions thrown before the first Close was reached.
                reader?.Close();
            }
        }

        /// <summary>
        /// Fügt einer bestehenden Tabelle eine Spalte ohne weitere Angaben hinzu
        /// </summary>
        public static void AddColumn(IDbConnection connection, string schema, string table, string columnName, MySqlDbType columnType)
        {
            AddColumn(connection, schema, table, columnName, columnType, false);
        }

        /// <summary>
        /// Fügt einer bestehenden Tabelle eine Spalte hinzu, mit der Angabe ob sie NULL-Werte enthalten darf
        /// </summary>
        public static void AddColumn(IDbConnection connection, string schema, string tableName, string columnName, MySqlDbType dbType, bool allowsNull, bool isUnsigned, bool isAutoInc, string defaultValue, string after = null)
        {
            AddColumn(connection, schema, tableName, columnName, dbType, isUnsigned, isAutoInc, !allowsNull, false, defaultValue, after);
        }

        /// <summary>
        /// Fügt einer bestehenden Spalte ein UNIQUE-INDEX hinzu
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbank-verbindung</param>
        /// <param name="tableName">Der Name der Tabelle</param>
        /// <param name="columnName">Der Name der Spalte</param>
        public static void AddUnique(MySqlConnection connection, string tableName, string columnName, string indexName)
        {
            string table = tableName, column = columnName, key = indexName;
            IList<string> columns = new List<string>();
            columns.Add(column);
            AddUnique(connection, table, columns, key);
        }

        /// <summary>
        /// Fügt einer bestehenden Spalte ein UNIQUE-INDEX hinzu
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbank-verbindung</param>
        /// <param name="tableName">Der Name der Tabelle</param>
        /// <param name="columns">Die Namen der Spalten</param>
        /// <param name="indexName">Der Schlüssel unter dem das INDEX gespeichert werden soll.</param>
        public static void AddUnique(MySqlConnection connection, string tableName, IList<string> columns, string indexName)
        {
            string table = tableName, key = indexName;
            IList<string> uniqueColumns = columns;
            // Only the index name is checked. An existing unique index with this name is kept as
            // is, even if it covers other columns.
            if (!ExistsUniqueIndex(connection, table, key))
            {
                try
                {
                    StringBuilder builder = new StringBuilder();
                    builder.AppendFormat("ALTER TABLE `{0}` ADD UNIQUE INDEX `{1}` (", table, key);
                    foreach (string column in uniqueColumns)
                    {
                        builder.AppendFormat("`{0}`,", column);
                    }
                    // Removes the trailing comma, e.g. "`a`,`b`," becomes "`a`,`b`".
                    builder.Remove(builder.Length - 1, 1);
                    builder.AppendFormat(")");

                    MySqlCommand command = new MySqlCommand(builder.ToString(), connection);
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log4NetExtensions.GetLogger("PrisatraLibrary").Error("Fehler beim Erstellen eines UNIQUE INDEX Constraints", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Fügt einer bestehenden Tabelle einen Index hinzu
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="tableName">Der Name der Tabelle in die der Index eingetragen werden soll</param>
        /// <param name="indexName">Der Name des Index</param>
        /// <param name="indexType">Der Typ des Index</param>
        /// <param name="isPrimaryKey">Wenn der Index ein Primärmodul werden soll muss dieser Parmeter auf <see langword="true"/> gesetzt werden</param>
        /// <param name="columns">Die Liste der Spalten die in den Index aufgenommen werden sollen</param>
        public static void AddIndex(MySqlConnection connection, string tableName, string indexName, IndexType indexType = IndexType.DEFAULT, bool isPrimaryKey = false, params string[] columns)
        {
            string table = tableName, name = indexName;
            // An index needs at least one column, so an empty list is rejected before any SQL is
            // built.
            if (columns.Length == 0)
                throw new ArgumentException("Die Liste der Spalten um einen Index hinzuzufügen darf nicht leer sein");

            StringBuilder buffer = new StringBuilder();

            buffer.Append("ALTER TABLE ");
            buffer.Append(table);

            if (isPrimaryKey)
            {
                buffer.Append(" ADD PRIMARY KEY ");
            }
            else
            {
                buffer.Append(" ADD INDEX ");
            }
            // name is null when called from AddPrimaryKey. StringBuilder.Append(null) appends
            // nothing, so no key name is written.
            buffer.Append(name);
            buffer.Append(" ");

            // The index type clause goes between the name and the column list. DEFAULT adds only a
            // space and leaves the choice to the storage engine.
            switch (indexType)
            {
                case IndexType.DEFAULT:
                    buffer.Append(" ");
                    break;
                case IndexType.HASH:
                    buffer.Append("USING HASH");
                    break;
                case IndexType.BTREE:
                    buffer.Append("USING BTREE");
                    break;
                case IndexType.RTREE:
                    buffer.Append("USING RTREE");
                    break;
            }

            buffer.Append("(");

            // Columns are not quoted, so each entry is written into the column list as raw SQL.
            foreach (string column in columns)
            {
                buffer.Append(column);
                buffer.Append(",");
            }

            buffer.RemoveLast();

            buffer.Append(");");

            try
            {
                MySqlCommand command = new MySqlCommand(buffer.ToString(), connection);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log4NetExtensions.GetLogger("PrisatraLibrary").Error("Fehler beim Erstellen eines INDEX Constraints", ex);
                throw;
            }
        }

        /// <summary>
        /// Fügt einem bestehenden INDEX eine Spalte hinzu
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="tableName">Der Name der Tabelle der der INDEX hinzugefügt werden soll</param>
        /// <param name="indexName">Der Name des INDEX's</param>
        /// <param name="columnName">Der Name der Spalte die geindexed werden soll</param>
        public static void AddIndex(MySqlConnection connection, string tableName, string columnName, string indexName)
        {
            string table = tableName, column = columnName, name = indexName;
            // The parameter order differs from the overload above: here the column comes before
            // the index name.
            AddIndex(connection, table, name, IndexType.DEFAULT, false, column);
        }

        /// <summary>
        /// Fügt einer Tabelle einen Primary Key hinzu
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle der der Primary Key hinzugefügt werden soll</param>
        /// <param name="indexType">Der Typ des Index mit welchem die Spaltem indexiert werden sollen</param>
        /// <param name="columns">Der Name der Spalte die in den Primary Key aufgenommen werden soll</param>
        public static void AddPrimaryKey(MySqlConnection connection, string table, IndexType indexType, string[] columns)
        {
            // Passes a null name; MySQL always names a primary key PRIMARY.
            AddIndex(connection, table, null, indexType, true, columns);
        }

        /// <summary>
        /// Fügt einer bestehenden Spalte einen FOREIGN KEY hinzu
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="tableName">Der Name der Tabelle</param>
        /// <param name="columnName">Der Name der Spalte</param>
        /// <param name="referencedTable">Die Name der Referenz-Tabelle</param>
        /// <param name="referencedColumn">Der Name der Referenz-Spalte</param>
        /// <param name="foreignKeyName">Der Name des Schlüssels</param>
        public static void AddForeignKey(IDbConnection connection, string tableName, string columnName, string referencedTable, string referencedColumn, string foreignKeyName, ForeignKeyAction onUpdate = ForeignKeyAction.Default, ForeignKeyAction onDelete = ForeignKeyAction.Default)
        {
            string table = tableName, column = columnName, reference_table = referencedTable, reference_column = referencedColumn, key = foreignKeyName;
            // Skipped when a foreign key with this name exists. The key is used both as the
            // constraint name and as the index name. ON DELETE gets onDelete and ON UPDATE gets
            // onUpdate, although the parameters come in the opposite order.
            if (!ExistsForeignKey(connection, table, key))
            {
                MySqlCommand command = new MySqlCommand(string.Format("ALTER TABLE {0} ADD CONSTRAINT {1} FOREIGN KEY {2} ({3}) REFERENCES {4} ({5}) ON DELETE {6} ON UPDATE {7}", table, key, key, column, reference_table, reference_column, ConvertToSqlForeignKeyAction(onDelete), ConvertToSqlForeignKeyAction(onUpdate)), connection as MySqlConnection);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Löscht eine Spalte einer bestehenden Tabelle
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbank-verbindung</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <param name="column">Der Name der Spalte</param>
        public static void DropColumn(IDbConnection connection, string table, string column)
        {
            MySqlCommand command;
            try
            {
                // ExistsColumn looks only in connection.Database, so the table must be in the
                // current database. A missing column makes this a no-op.
                if (ExistsColumn(connection, table, column))
                {
                    command = new MySqlCommand(string.Format("ALTER TABLE {0} DROP COLUMN {1};", table, column), connection as MySqlConnection);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log4NetExtensions.GetLogger("PrisatraLibrary").Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Umbenennen einer Spalte einer bestehenden Tabelle
        /// </summary>
        /// <param name="connection">Ein gültige Verbindung</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <param name="column">Der Name der Spalte</param>
        /// <param name="newName">Der neue Name der Spalte</param>
        /// <param name="type">Der Datentyp</param>
        /// <param name="notNull">Darf sie NULL-Werte enthalten</param>
        /// <param name="unsigend">Ist es ein Unsigned Bit</param>
        /// <param name="defaultValue">Der default Wert</param>
        public static void Rename(IDbConnection connection, string table, string column, string newName, MySqlDbType type, bool notNull = false, bool unsigend = false, string defaultValue = null)
        {
            StringBuilder restSql = new StringBuilder();

            // CHANGE COLUMN restates the full definition. Attributes not passed here, such as
            // AUTO_INCREMENT, are dropped from the column. The unsigned text brings its own
            // leading space.
            restSql.AppendFormat("ALTER TABLE {0} CHANGE COLUMN {1} {2} {3} {4}", table, column, newName, ConvertToSqlType(type), unsigend ? " UNSIGNED" : "");

            if (notNull)
            {
                restSql.Append(" NOT NULL ");
            }

            if (!string.IsNullOrEmpty(defaultValue))
            {
                restSql.Append(" DEFAULT " + defaultValue);
            }

            MySqlCommand command = new MySqlCommand(restSql.ToString(), connection as MySqlConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Umbenennen einer Spalte, mit der Angabe ob sie NULL-Werte enthalten darf
        /// </summary>
        public static void Rename(IDbConnection connection, string tableName, string oldName, string newName, MySqlDbType newDbType, bool newAllowsNull, bool newIsUnsigned, object newDefaultValue)
        {
            Rename(connection, tableName, oldName, newName, newDbType, !newAllowsNull, newIsUnsigned, newDefaultValue?.ToString());
        }

        /// <summary>
        /// Konvertiert eine Wert von <see cref="ForeignKeyAction"/> in den korrekten SQL-Code Wert
        /// </summary>
        /// <param name="action">Die zu konvertierende Instanz</param>
        /// <returns>Einen Sql-Wert</returns>
        public static string ConvertToSqlForeignKeyAction(ForeignKeyAction action)
        {
            // Values not listed map to an empty string.
            switch (action)
            {
                case ForeignKeyAction.CASCADE:
                    return "CASCADE";
                case ForeignKeyAction.NO_ACTION:
                    return "NO ACTION";
                case ForeignKeyAction.SET_NULL:
                    return "SET NULL";
                case ForeignKeyAction.RESTRICT:
                case ForeignKeyAction.Default:
                    return "RESTRICT";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Konvertiert einen <see cref="MySqlDbType"/>-Wert in den passenden SQL Datentypen
        /// </summary>
        /// <param name="type">Die zu korrigierende Instanz</param>
        /// <returns>Ein SQL-Datentyp</returns>
        public static string ConvertToSqlType(MySqlDbType type)
        {
            // Types not listed throw, so every type passed to AddColumn, Rename or Modify must
            // appear here. VarChar always gets a length of 255.
            switch (type)
            {
                case MySqlDbType.Byte:
                    return "TINYINT";
                case MySqlDbType.Int16:
                    return "SMALLINT";
                case MySqlDbType.Int24:
                    return "MEDIUMINT";
                case MySqlDbType.Int32:
                    return "INTEGER";
                case MySqlDbType.Int64:
                    return "BIGINT";
                case MySqlDbType.Double:
                    return "DOUBLE";
                case MySqlDbType.VarChar:
                    return "VARCHAR(255)";
                case MySqlDbType.Text:
                    return "TEXT";
                case MySqlDbType.LongText:
                    return "LONGTEXT";
                case MySqlDbType.LongBlob:
                    return "LONGBLOB";
                case MySqlDbType.Timestamp:
                    return "TIMESTAMP";
                case MySqlDbType.DateTime:
                    return "DATETIME";
                case MySqlDbType.Bit:
                    return "BIT";
                case (MySqlDbType)754:
                    return "BINARY(16)";
                case MySqlDbType.Float:
                    return "FLOAT";
                case MySqlDbType.Blob:
                    return "BLOB";
                case (MySqlDbType)854:
                    return "CHAR(36)";
                case MySqlDbType.MediumText:
                    return "MEDIUMTEXT";
                case MySqlDbType.JSON:
                    return "JSON";
                default:
                    throw new NotSupportedException("Das Umwandeln des MySql-Datenbanktyps " + type.ToString() + " in einen SQL konformen Typ ist nicht möglich");
            }
        }

        /// <summary>
        /// Löscht einen FOREIGN KEY von einer Tabelle
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle von der der Schlüssel gelöscht werden soll</param>
        /// <param name="keyname">Der Name des Schlüssels der gelöscht werden soll</param>
        public static void DropForeignKey(IDbConnection connection, string table, string keyname)
        {
            // The existence check is limited to connection.Database.
            if (ExistsForeignKey(connection, table, keyname))
            {
                MySqlCommand command = new MySqlCommand(string.Format("ALTER TABLE {0} DROP FOREIGN KEY {1};", table, keyname), connection as MySqlConnection);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Löscht einen PRIMARY KEY von einer Tabelle
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle von der der Schlüssel gelöscht werden soll</param>
        public static void DropPrimaryKey(IDbConnection connection, string table)
        {
            // There is no existence check, so MySQL reports an error if the table has no primary
            // key.
            MySqlCommand command = new MySqlCommand(string.Format("ALTER TABLE {0} DROP PRIMARY KEY", table), connection as MySqlConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Löscht einen UNIQUE KEY von einer Tabelle
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle von der der Schlüssel gelöscht werden soll</param>
        /// <param name="keyname">Der Name des Schlüssels der gelöscht werden soll</param>
        public static void DropUniqueKey(MySqlConnection connection, string table, string keyname)
        {
            // The existence check matches only unique indexes, PRIMARY included.
            if (ExistsUniqueIndex(connection, table, keyname))
            {
                MySqlCommand command = new MySqlCommand(string.Format("ALTER TABLE {0} DROP INDEX {1};", table, keyname), connection);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Löscht einen INDEX der Tabelle
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle von der der INDEX gelöscht werden soll</param>
        /// <param name="indexName">Der Name des INDEX's der gelöscht werden soll</param>
        public static void DropIndex(IDbConnection connection, string table, string indexName)
        {
            if (ExistsIndex(connection, table, indexName))
            {
                MySqlCommand command = new MySqlCommand(string.Format("ALTER TABLE {0} DROP INDEX {1};", table, indexName), connection as MySqlConnection);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Überprüft ob eine Tabelle eine Spalte enthält
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <param name="column">Der Name der Spalte</param>
        /// <returns><see langword="true"/> falls die Spalte gefunden wird ansonsten <see langword="false"/></returns>
        public static bool ExistsColumn(IDbConnection connection, string table, string column)
        {
            // Scoped to connection.Database. MySQL returns COUNT(*) as BIGINT, which is why the
            // result is cast to long.
            string restSql = "SELECT COUNT(*) FROM information_schema.COLUMNS WHERE COLUMN_NAME = @column AND TABLE_NAME = @table AND TABLE_SCHEMA = @schema;";
            IDbCommand command = connection.CreateCommand();
            command.CommandText = restSql;
            AddParameter(command, "@column", column);
            AddParameter(command, "@table", table);
            AddParameter(command, "@schema", connection.Database);

            return (long)command.ExecuteScalar() > 0;
        }

        /// <summary>
        /// Überprüft ob ein constraint mit dem übergebenen Namen und Typ in der übergenen Tabelle in der übergebenen Datenbankverbindung existiert
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <param name="constraint">Der Name des Constraints</param>
        /// <param name="type">Der Typ Constraints</param>
        /// <returns><see langword="true"/> falls das constraint existiert ansonsten <see langword="false"/></returns>
        private static bool ExistsConstraint(IDbConnection connection, string table, string constraint, string type)
        {
            string restSql = "SELECT COUNT(*) FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = @schema AND CONSTRAINT_NAME = @constraint AND TABLE_NAME = @table AND CONSTRAINT_TYPE = @type;";
            IDbCommand command = connection.CreateCommand();
            command.CommandText = restSql;
            AddParameter(command, "@schema", connection.Database);
            AddParameter(command, "@constraint", constraint);
            AddParameter(command, "@table", table);
            AddParameter(command, "@type", type);

            return (long)command.ExecuteScalar() > 0;
        }

        /// <summary>
        /// Überprüft ob eine Tabelle ein UNIQUE-INDEX mit dem übergebenen Namen besitzt
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <param name="indexName">Der Name des INDEX'es</param>
        /// <returns><see langword="true"/> falls der INDEX existiert ansonsten <see langword="false"/></returns>
        public static bool ExistsUniqueIndex(IDbConnection connection, string table, string indexName)
        {
            // SHOW INDEX takes no parameters in FROM, so database and table are formatted in; only
            // the key name is a parameter. ExecuteScalar returns null when no row matches.
            // Non_unique = 0 limits the match to unique indexes, including PRIMARY.
            string restSql = string.Format("SHOW INDEX FROM {0}.{1} WHERE Key_name = @indexName AND Non_unique = 0;", connection.Database, table);
            IDbCommand command = connection.CreateCommand();
            command.CommandText = restSql;
            AddParameter(command, "@indexName", indexName);

            return command.ExecuteScalar() != null;
        }

        /// <summary>
        /// Überprüft ob eine Tabelle ein INDEX mit dem übergebenen Namen besitzt
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <param name="indexName">Der Name des INDEX'es</param>
        /// <returns><see langword="true"/> falls der INDEX existiert ansonsten <see langword="false"/></returns>
        public static bool ExistsIndex(IDbConnection connection, string table, string indexName)
        {
            // Matches any index with this name, unique or not.
            string restSql = string.Format("SHOW INDEX FROM {0}.{1} WHERE Key_name = @indexName;", connection.Database, table);
            IDbCommand command = connection.CreateCommand();
            command.CommandText = restSql;
            AddParameter(command, "@indexName", indexName);

            return command.ExecuteScalar() != null;
        }

        /// <summary>
        /// Überprüft ob eine Tabelle einen FOREING-KEY mit dem übergebenen Namen besitzt
        /// </summary>
        /// <param name="connection">Eine geöffnete Datenbankverbindung</param>
        /// <param name="table">Der Name der Tabelle</param>
        /// <param name="indexName">Der Name des FOREING-KEY'es</param>
        /// <returns><see langword="true"/> falls der FOREING-KEY existiert ansonsten <see langword="false"/></returns>
        public static bool ExistsForeignKey(IDbConnection connection, string table, string indexName)
        {
            // The type string must match the CONSTRAINT_TYPE value in information_schema exactly.
            return ExistsConstraint(connection, table, indexName, "FOREIGN KEY");
        }

        /// <summary>
        /// Löscht eine MySql Datenbank
        /// </summary>
        /// <param name="connection">Eine geöffnete <see cref="MySqlConnection"/>-Verbindung</param>
        /// <param name="database">Der Name der zu löschenden Datenbank</param>
        /// <exception cref="Exception">Fall die Datenbank nicht existiert oder ks ein Fehler bei der Ausführung der Abfrage kommt</exception>
        public static void DropDatabase(MySqlConnection connection, string database)
        {
            // IF EXISTS makes a missing database a no-op, while CreateDatabase fails if the
            // database already exists.
            MySqlCommand command = new MySqlCommand("DROP DATABASE IF EXISTS " + database + ";", connection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Erstellt eine MySql Datenbank
        /// </summary>
        /// <param name="connection">Eine geöffnete <see cref="MySqlConnection"/>-Verbindung</param>
        /// <param name="database">Der Name der zu erstellenden Datenbank</param>
        /// <exception cref="Exception">Fall die Datenbank nicht existiert oder ks ein Fehler bei der Ausführung der Abfrage kommt</exception>
        public static void CreateDatabase(MySqlConnection connection, string database)
        {
            MySqlCommand command = new MySqlCommand("CREATE DATABASE " + database + ";", connection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Renames a table. Either name may carry a schema prefix.
        /// </summary>
        public static void Rename(IDbConnection connection, string oldName, string newName)
        {
            MySqlCommand command = new MySqlCommand(string.Format("RENAME TABLE {0} TO {1};", oldName, newName), connection as MySqlConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// MODIFY restates the full definition. Passing notNull false or no default removes an
        /// existing NOT NULL or DEFAULT.
        /// </summary>
        public static void Modify(IDbConnection connection, string table, string column, MySqlDbType dataType, bool notNull = false, string defaultValue = null)
        {
            string notNullString = "";
            if (notNull) notNullString = "NOT NULL";

            string defaultString = "";
            if (!string.IsNullOrEmpty(defaultValue)) defaultString = string.Format("DEFAULT {0} ", defaultValue);

            MySqlCommand command = new MySqlCommand(string.Format("ALTER TABLE {0} MODIFY COLUMN {1} {2} {3} {4}", table, column, ConvertToSqlType(dataType), notNullString, defaultString), connection as MySqlConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// MODIFY with the statement whether the column may hold NULL values
        /// </summary>
        public static void Modify(IDbConnection connection, string table, string column, MySqlDbType dataType, bool allowNull, object defaultValue)
        {
            Modify(connection, table, column, dataType, !allowNull, defaultValue?.ToString());
        }

        private static void AddParameter(IDbCommand command, string name, string value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // Null values become empty strings, so every parameter always has a value.
            parameter.Value = value ?? string.Empty;
            command.Parameters.Add(parameter);
        }
    }
}
