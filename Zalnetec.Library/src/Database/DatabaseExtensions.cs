using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data.SQLite;
using MySql.Data.Types;

namespace Zalnetec.Library.Database
{
    /// <summary>
    /// Generische Erweiterungen für unterscheidliche DB-Typen
    /// </summary>
    public static class DatabaseExtensions
    {
        #region Parameter
            /// <summary>
            /// Erzeugt einen DB-Parameter
            /// </summary>
            public static string Param(this string column)
            {
                // Plain strings always get the MySQL prefix, whatever database the statement is
                // sent to.
                return "?" + column;
            }

            /// <summary>
            /// Erzeugt einen DB-Parameter
            /// </summary>
            public static string Param(this MySqlParameter parameter, string column)
            {
                // MySQL placeholders use a question-mark prefix, e.g. column "name" gives "?name".
                return "?" + column;
            }

            /// <summary>
            /// Erzeugt einen DB-Parameter
            /// </summary>
            public static string Param(this SQLiteParameter parameter, string column)
            {
                // SQLite placeholders use a colon prefix, e.g. column "name" gives ":name".
                return ":" + column;
            }

            /// <summary>
            /// Erzeugt einen DB-Parameter
            /// </summary>
            public static string Param(this IDbDataParameter parameter, string column)
            {
                // Each provider uses its own placeholder prefix, so the concrete parameter type
                // picks the matching overload; any other provider is rejected.
                if (parameter is MySqlParameter)
                {
                    return Param((MySqlParameter)parameter, column);
                }
                else if (parameter is SQLiteParameter)
                {
                    return Param((SQLiteParameter)parameter, column);
                }
                else
                {
                    throw new NotSupportedException("Command type not supported");
                }
            }

            /// <summary>
            /// Erzeugt einen DB-Parameter
            /// </summary>
            public static string Param(this IDbCommand command, string column)
            {
                // A throwaway parameter from the command only serves to pick the prefix for that
                // provider; it is never added to the command.
                return command.CreateParameter().Param(column);
            }
        #endregion

        #region Reader
            /// <summary>
            /// Liuefert einen String oder bei NULL einen String.Empty 
            /// </summary>
            public static string GetString(this IDataReader reader, string columnName)
            {
                // Only DBNull maps to an empty string; any non-string value makes the cast throw.
                if (!reader[columnName].Equals(DBNull.Value))
                {
                    return (string)reader[columnName];
                }
                return string.Empty;
            }

            /// <summary>
            /// Liuefert einen String oder bei NULL einen String.Empty 
            /// </summary>
            public static string GetString(this DataRow row, string columnName)
            {
                if (!row[columnName].Equals(DBNull.Value))
                {
                    return (string)row[columnName];
                }
                return string.Empty;
            }

            /// <summary>
            /// Liefert einen Bool bzw FALSE
            /// </summary>
            public static bool GetBool(this DataRow row, string columnName)
            {
                if (!row[columnName].Equals(DBNull.Value))
                {
                    return Convert.ToBoolean(row[columnName]);
                }
                return false;
            }

            /// <summary>
            /// Liuefert einen Int oder bei NULL 0 
            /// </summary>
            public static int GetInt(this IDataReader reader, string columnName)
            {
                if (!reader[columnName].Equals(DBNull.Value))
                {
                    // Converted like the DataRow overload, so other numeric types are accepted.
                    return Convert.ToInt32(reader[columnName]);
                }
                return 0;
            }

            /// <summary>
            /// Liuefert einen Long oder bei NULL 0 
            /// </summary>
            public static long GetInt64(this IDataReader reader, string columnName)
            {
                if (!reader[columnName].Equals(DBNull.Value))
                {
                    // A direct unbox, so the column must hold exactly an Int64.
                    return (long)reader[columnName];
                }
                return 0;
            }

            /// <summary>
            /// Liuefert einen Int oder bei NULL 0 
            /// </summary>
            public static int GetInt(this DataRow row, string columnName)
            {
                if (!row[columnName].Equals(DBNull.Value))
                {
                    return Convert.ToInt32(row[columnName]);
                }
                return 0;
            }

            /// <summary>
            /// Liuefert einen Long oder bei NULL 0 
            /// </summary>
            public static long GetLong(this DataRow row, string columnName)
            {
                if (!row[columnName].Equals(DBNull.Value))
                {
                    return Convert.ToInt64(row[columnName]);
                }
                return 0;
            }

            /// <summary>
            /// Liuefert einen unsigned Long oder bei NULL 0 
            /// </summary>
            public static ulong GetULong(this DataRow row, string columnName)
            {
                if (!row[columnName].Equals(DBNull.Value))
                {
                    return Convert.ToUInt64(row[columnName]);
                }
                return 0;
            }

            /// <summary>
            /// Liuefert einen unsigned Long oder bei NULL 0 
            /// </summary>
            public static ulong GetULong(this IDataReader reader, string columnName)
            {
                if (!reader[columnName].Equals(DBNull.Value))
                {
                    return Convert.ToUInt64(reader[columnName]);
                }
                return 0;
            }

            /// <summary>
            /// Liuefert einen Double oder bei NULL 0 
            /// </summary>
            public static double GetDouble(this IDataReader reader, string columnName)
            {
                if (!reader[columnName].Equals(DBNull.Value))
                {
                    // Converted, so a float or decimal column is accepted here.
                    return Convert.ToDouble(reader[columnName]);
                }
                return 0;
            }

            /// <summary>
            /// Liuefert einen Double oder bei NULL 0 
            /// </summary>
            public static double GetDouble(this DataRow row, string columnName)
            {
                if (!row[columnName].Equals(DBNull.Value))
                {
                    // Converted, as in the reader overload; a float or decimal column is accepted.
                    return Convert.ToDouble(row[columnName]);
                }
                return 0;
            }

            /// <summary>
            /// Liefert ein gültiges DateTime aus einem Wert. 
            /// Ist der Wert NULL oder weder DateTime noch MySqlDateTime, wird der Standardwert zurückgeliefert
            /// </summary>
            private static DateTime ConvertToDateTime(object value, DateTime defaultValueOnFailure)
            {
                // A plain DateTime, such as one from SQLite, is returned as it is; MySqlDateTime
                // values are turned into a DateTime.
                if (value is DateTime dateTime)
                {
                    return dateTime;
                }
                if (value != null && !value.Equals(DBNull.Value) && value is MySqlDateTime mySqlDateTime)
                {
                    return mySqlDateTime.Value;
                }
                return defaultValueOnFailure;
            }

            /// <summary>
            /// Liefert ein gültiges DateTime aus einem Reader. Ist der Wert NULL wird DateTime.Now zurückgeliefert
            /// </summary>
            public static DateTime GetValidDateOrNow(this IDataReader reader, string column)
            {
                // The default is the current local time, so a missing date reads differently on
                // each call.
                return ConvertToDateTime(reader[column], DateTime.Now);
            }

            /// <summary>
            /// Liefert ein gültiges DateTime aus einer Zeile. Ist der Wert NULL wird DateTime.Now zurückgeliefert
            /// </summary>
            public static DateTime GetValidDateOrNow(this DataRow row, string column)
            {
                return ConvertToDateTime(row[column], DateTime.Now);
            }

            /// <summary>
            /// Liefert ein gültiges DateTime aus einem Reader. Ist der Wert NULL wird DateTime.MinValue zurückgeliefert
            /// </summary>
            public static DateTime GetValidDateOrMinValue(this IDataReader reader, string column)
            {
                return ConvertToDateTime(reader[column], DateTime.MinValue);
            }
            
            /// <summary>
            /// Liefert ein gültiges DateTime aus einer Zeile. Ist der Wert NULL wird DateTime.MinValue zurückgeliefert
            /// </summary>
            public static DateTime GetValidDateOrMinValue(this DataRow row, string column)
            {
                return ConvertToDateTime(row[column], DateTime.MinValue);
            }
        #endregion

        #region Adapter
            /// <summary>
            /// Erzeugt einen passenden DataAdapter
            /// </summary>
            public static MySqlDataAdapter CreateDataAdapter(this MySqlCommand command)
            {
                return new MySqlDataAdapter(command);
            }

            /// <summary>
            /// Erzeugt einen passenden DataAdapter
            /// </summary>
            public static SQLiteDataAdapter CreateDataAdapter(this SQLiteCommand command)
            {
                return new SQLiteDataAdapter(command);
            }

            /// <summary>
            /// Erzeugt einen passenden DataAdapter
            /// </summary>
            public static IDataAdapter CreateDataAdapter(this IDbCommand command)
            {
                // Picks the adapter type from the concrete command type; any other provider is
                // rejected.
                if (command is MySqlCommand)
                {
                    return ((MySqlCommand)command).CreateDataAdapter();
                }
                else if (command is SQLiteCommand)
                {
                    return ((SQLiteCommand)command).CreateDataAdapter();
                }
                else
                {
                    throw new NotSupportedException("Command type not supported");
                }
            }
        #endregion

        #region Checker

            /// <summary>
            /// Prüft ob ein Eintrag in der Datenbank vorhanden ist
            /// </summary>
            public static bool Exists(this IDbConnection connection, string table, string column, DbType type, object value)
            {
                try
                {
                    // The parameter is built fully by CreateParameter; the next three assignments
                    // set the same name, type and value again.
                    IDbCommand command = connection.CreateCommand();

                    IDbDataParameter param = command.CreateParameter(column, type, value);
                    param.ParameterName = column;
                    param.DbType = type;
                    param.Value = value;

                    command.Parameters.Add(param);
                    command.CommandText = string.Format("SELECT COUNT({1}) FROM {0} WHERE {1} = {2};",
                        command.Table(table),
                        command.Column(column),
                        param.Param(column));
                    // COUNT comes back as a 64-bit integer here, so the result is unboxed as
                    // Int64; a provider that returns another boxed type makes this cast throw, and
                    // the catch wraps it.
                    return ((Int64)command.ExecuteScalar() > 0);
                }
                catch (Exception e)
                {
                    // Any failure, including a failed cast or a database error, is rethrown with
                    // the original exception kept as the inner exception.
                    throw new Exception("Fehler bei einer Identitätsprüfung über eine Spalte", e);
                }
            }

            /// <summary>
            /// Prüft ob ein Eintrag in der Datenbank vorhanden ist
            /// </summary>
            public static bool Exists(this IDbConnection connection, string table, string column, string value)
            {
                return connection.Exists(table, column, DbType.String, value);
            }

            /// <summary>
            /// Prüft ob ein Eintrag in der Datenbank vorhanden ist
            /// </summary>
            public static bool Exists(this IDbConnection connection, string table, string column, int value)
            {
                return connection.Exists(table, column, DbType.Int32, value);
            }
                
            /// <summary>
            /// Prüft ob ein Eintrag in der Datenbank vorhanden ist unter Entfernung einer vorhandenen ID
            /// </summary>
            public static bool Exists(this IDbConnection connection, string table, string identColumn,
                object identValue, string notIdentColumn, object notIdentValue)
            {
                IDbCommand command = connection.CreateCommand();

                IDbDataParameter identParam = command.CreateParameter();
                identParam.ParameterName = "identValue";
                // A null value is sent as an empty string, so a null identValue matches rows whose
                // column holds an empty string.
                identParam.Value = identValue ?? string.Empty;
                command.Parameters.Add(identParam);

                IDbDataParameter notIdentParam = command.CreateParameter();
                notIdentParam.ParameterName = "notIdentValue";
                // A null notIdentValue likewise becomes an empty string, so every row whose column
                // differs from an empty string stays in the count.
                notIdentParam.Value = notIdentValue ?? string.Empty;
                command.Parameters.Add(notIdentParam);

                // Counts rows matching identValue while leaving out the row whose notIdentColumn
                // equals notIdentValue, so a record does not count as a duplicate of itself.
                command.CommandText = string.Format("SELECT COUNT({1}) FROM {0} WHERE {1} = {2} AND {3} != {4};",
                    command.Table(table), command.Column(identColumn), identParam.Param("identValue"),
                    command.Column(notIdentColumn), notIdentParam.Param("notIdentValue"));
                return ((Int64) command.ExecuteScalar() > 0);
            }
        #endregion

        #region Column / Table

            /// <summary>
            /// Formatiert einen Spaltennamen in für die Abfrage richtigen Namen
            /// </summary>
            public static string Column(this MySqlCommand command, string column)
            {
                // Names are passed through unquoted, so they must already be valid identifiers for
                // the query.
                return column;
            }

            /// <summary>
            /// Formatiert einen Spaltennamen in für die Abfrage richtigen Namen
            /// </summary>
            public static string Column(this SQLiteCommand command, string column)
            {
                return column;
            }

            /// <summary>
            /// Formatiert einen Spaltennamen in für die Abfrage richtigen Namen
            /// </summary>
            public static string Column(this IDbCommand command, string column)
            {
                if (command is MySqlCommand)
                {
                    return ((MySqlCommand)command).Column(column);
                }
                else if (command is SQLiteCommand)
                {
                    return ((SQLiteCommand)command).Column(column);
                }
                else
                {
                    throw new NotSupportedException("Command type not supported");
                }
            }

            /// <summary>
            /// Formatiert einen Tabellennamen in für die Abfrage richtigen Namen
            /// </summary>
            public static string Table(this IDbCommand command, string table)
            {
                // Table names get the same formatting as column names, which is currently the name
                // unchanged.
                return command.Column(table);
            }
        #endregion

        #region Erzeugen von Update/Insert Commands
            /// <summary>
            /// Erzeugt einen Command für einen Updatebefehl
            /// </summary>
            public static IDbCommand CreateUpdateCommand(this IDbConnection connection, string table, string whereColumn, params string[] columns)
            {
                IDbCommand command = connection.CreateCommand();

                StringBuilder sb = new StringBuilder();
                sb.Append("UPDATE ");
                sb.Append(command.Table(table));
                sb.Append(" SET ");
                foreach (var column in columns)
                {
                    sb.Append(command.Column(column));
                    sb.Append(" = ");
                    sb.Append(command.Param(column));
                    sb.Append(",");
                }
                // Drops the trailing comma after the last assignment. With an empty columns array
                // the last character is the space after SET, so "UPDATE t SET" becomes "UPDATE t
                // SET" without its space and the statement has no assignments.
                sb = sb.Remove(sb.Length - 1, 1); // Entfernt das letzte Komma
                sb.Append(" WHERE ");
                sb.Append(command.Column(whereColumn));
                sb.Append(" = ");
                // The WHERE value uses the same placeholder scheme as the SET values, so
                // whereColumn must not also appear in columns unless both uses take one value.
                sb.Append(command.Param(whereColumn));
                sb.Append(";");

                command.CommandText = sb.ToString();

                return command;
            }

            /// <summary>
            /// Erzeugt einen Command für einen Insertbefehl
            /// </summary>
            public static IDbCommand CreateInsertCommand(this IDbConnection connection, string table, string[] columns)
            {
                // An empty column list would produce "INSERT INTO t () VALUES ();", so it is
                // rejected before a command is created.
                if (columns.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("Keine Spalten in InsertQuery");
                }

                IDbCommand command = connection.CreateCommand();

                StringBuilder sb = new StringBuilder("INSERT INTO ");
                sb.Append(command.Table(table));
                sb.Append(" (");
                // Column names are joined as given, without passing through Column; the
                // placeholders below use the same names, so the parameter names added later must
                // match them.
                sb.Append(String.Join(",", columns));
                sb.Append(") VALUES (");
                var commandParams = new System.Collections.Generic.List<string>();
                // Placeholders come from command.Param, so the prefix follows the command type:
                // for columns {"a","b"} on MySQL this gives "?a,?b", on SQLite ":a,:b".
                columns.ToList().ForEach(c => commandParams.Add(command.Param(c)));
                sb.Append(String.Join(",", commandParams));
                sb.Append(");");

                command.CommandText = sb.ToString();

                return command;
            }
        #endregion

        /// <summary>
        /// Erzeugt einen DB-Parameter
        /// </summary>
        public static IDbDataParameter CreateParameter(this IDbCommand command, string column, DbType dbType, object value)
        {
            IDbDataParameter param = command.CreateParameter();
            param.ParameterName = column;
            param.DbType = dbType;
            param.Value = value;
            return param;
        }

        /// <summary>
        /// Ermittelt die nächste ID (MAX + 1) einer Tabelle
        /// </summary>
        public static int GetNextId(this IDbConnection connection, string table)
        {
            IDbCommand command = connection.CreateCommand();
            // Assumes every table has a column named id. For ids 1, 2 and 7 this returns 8; gaps
            // are not filled.
            command.CommandText = String.Format("SELECT MAX({0}) FROM {1}", command.Column("id"), command.Table(table));
            object result = command.ExecuteScalar();
            // MAX over an empty table gives NULL, so the first id is 1.
            if (result == null || result.Equals(DBNull.Value))
            {
                return 1;
            }
            // Reading MAX and inserting are separate steps, so two callers that read at the same
            // time get the same id.
            return Convert.ToInt32(result) + 1;
        }

        /// <summary>
        /// Ermittelt die ID des letzten Insert
        /// </summary>
        public static int GetLastInsertId(this MySqlConnection connection)
        {
            var command = new MySqlCommand("SELECT last_insert_id()", connection);
            var result = command.ExecuteScalar();
            // The boxed type of last_insert_id() depends on the provider, so the unsigned and
            // signed cases are unboxed separately before narrowing to int.
            if (result.GetType().Equals(typeof(UInt64)))
            {
                // The cast to int is unchecked, so an id above int.MaxValue wraps around to a
                // negative or smaller number.
                return (int)((UInt64)result);  // MySqlConnection
            }
            else
            {
                return (int)((Int64)result);  // MySqlConnector
            }
        }

        /// <summary>
        /// Ermittelt die ID des letzten Insert
        /// </summary>
        public static int GetLastInsertId(this IDbConnection connection)
        {
            // Only MySQL connections are handled; every other connection, SQLite included, throws.
            if (connection is MySqlConnection)
            {
                return ((MySqlConnection)connection).GetLastInsertId();
            }
            else
            {
                throw new NotSupportedException("Connection type not supported");
            }
        }

        /// <summary>
        /// Gibt true zurück wenn die angegebene Spalte vorhunden ist
        /// </summary>
        /// <param name="reader">DataReader</param>
        /// <param name="columnName">Name der Spalte</param>
        public static bool HasColumn(this IDataReader reader, string columnName)
        {
            using (var dt = reader.GetSchemaTable())
            {
                if (dt != null)
                {
                    // The name is placed inside a quoted filter expression, so a name containing a
                    // single quote breaks the filter.
                    dt.DefaultView.RowFilter = $"ColumnName= '{columnName}'";
                }
                // A reader without a schema table reports that no column exists.
                return (dt != null && dt.DefaultView.Count > 0);
            }
        }
    }
}
