using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;

namespace Zalnetec.Library.Database.MySql
{
    /// <summary>
    /// Builds MySQL statements as strings; table and column names are inserted verbatim, and only
    /// the values go in as parameters.
    /// </summary>
    public static class MySqlQueryHelper
    {

        public static MySqlParameter CreateParam(string name, MySqlDbType type, object value)
        {
            return new MySqlParameter(name, type) { Value = value };
        }

        public static MySqlParameter CreateParam(string name, MySqlDbType type)
        {
            return new MySqlParameter(name, type);
        }

        /// <summary>
        /// Gibt die Spalte inklusive eines Fragezeichens im sql Code zurück.
        /// </summary>      
        public static string Param(this MySqlParameter parameter, string column)
        {
            // MySQL parameters are written with '?', which is the form used by every statement
            // built here.
            return "?" + column;
        }

        /// <summary>
        /// Führt eine Abfrage auf die Datenbank aus, wobei die Query mittels string.Format() vorformatiert wird
        /// </summary>
        public static void Execute(IDbConnection connection, string format, params object[] values)
        {
            // Values are formatted straight into the SQL text and not sent as parameters.
            new MySqlCommand(string.Format(format, values), connection as MySqlConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// Führt die übergebene Abfrage auf der Datenbank aus
        /// </summary>        
        public static void Execute(this string query, IDbConnection connection)
        {            
            new MySqlCommand(query, connection as MySqlConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// Gibt die ID des zuletzt eingefügten Eintrag zurück
        /// </summary>
        public static int GetLastInsertId(IDbConnection connection)
        {
            // last_insert_id() is per connection, so it must run on the same connection as the
            // INSERT.
            object result = new MySqlCommand("SELECT last_insert_id()", connection as MySqlConnection).ExecuteScalar();
            // The driver may return signed or unsigned 64-bit values; values above int.MaxValue
            // are truncated by the cast.
            if (result.GetType().Equals(typeof(UInt64)))
                return (int)(UInt64)result;
            else
                return (int)(Int64)result;
        }

        /// <summary>
        /// Gibt die nächste freie ID zurück (MAX(id) + 1)
        /// </summary>
        public static int GetNextId(IDbConnection connection, string table)
        {
            // An empty table gives NULL, so the next id is 1; the unboxing cast requires the id
            // column to come back as a 32-bit int.
            object result = new MySqlCommand("SELECT MAX(id) FROM " + table, connection as MySqlConnection).ExecuteScalar();
            if (result == null || result.Equals(DBNull.Value))
                return 1;
            else
                return ((int)result) + 1;
        }

        /// <summary>
        /// Gibt die letzte Änderung (Feld 'last_change') des Datensatzes mit der übergebenen ID als Datum zurück. Ist das Datum ungültig, wird stattdessen DateTime.Now zurückgegeben
        /// </summary>
        public static DateTime GetLastChange(IDbConnection connection, string table, int id)
        {
            // The id is embedded as a quoted literal in the SQL text.
            using (IDataReader reader = new MySqlCommand(string.Format("SELECT last_change FROM {0} WHERE id = '{1}';", table, id), connection as MySqlConnection).ExecuteReader())
            {
                if (reader.Read())
                {
                    if (reader["last_change"] != DBNull.Value)
                    {
                        global::MySql.Data.Types.MySqlDateTime dateTime = (global::MySql.Data.Types.MySqlDateTime)reader["last_change"];
                        // MySQL zero dates are not valid DateTime values, so such a date is
                        // replaced with the current time.
                        if (dateTime.IsValidDateTime)
                            return dateTime.GetDateTime();
                        else
                            return DateTime.Now;
                    }
                    else
                    {
                        throw new System.Exception("Für die ID " + id + " in der Tabelle " + table + " wurde kein gültiger Wert für last_change gefunden");
                    }
                }
                else
                {
                    throw new System.Exception("Für die ID " + id + " konnte kein Eintrag in der Tabelle " + table + " gefunden werden");
                }
            }
        }

        /// <summary>
        /// Gestattet MySqlCommands SELECT Statements, die ein sehr großes resultat liefern (normalerweise nicht erlaubt)
        /// </summary>        
        public static void EnableBigSelects(IDbConnection connection)
        {
            // Applies only to the current session of this connection.
            new MySqlCommand("SET SESSION SQL_BIG_SELECTS=1;", connection as MySqlConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// DELETE removes rows one by one; resetting AUTO_INCREMENT to 0 makes MySQL continue after
        /// the current highest id, not necessarily at 1.
        /// </summary>
        public static void ClearTable(IDbConnection connection, string table, bool resetAutoIncrement)
        {
            new MySqlCommand("DELETE FROM " + table + ";", connection as MySqlConnection).ExecuteNonQuery();
            if (resetAutoIncrement)
                new MySqlCommand("ALTER TABLE " + table + " AUTO_INCREMENT = 0;", connection as MySqlConnection).ExecuteNonQuery();
        }


        /// <summary>
        /// Abfrage gibt die id der Tabelle anhand des Feldes 'name' zurück. Ist kein Eintrag mit dem Namen gefunden worden ist das Ergebnis -1
        /// </summary>        
        public static int GetIdFromName(IDbConnection connection, string table, string name)
        {
            // Closed in finally, so the connection can run further commands even when reading
            // fails.
            IDataReader reader = null;
            try
            {                              
                MySqlCommand command = new MySqlCommand(string.Format("SELECT id FROM {0} WHERE name = ?name;", table), connection as MySqlConnection);
                command.Parameters.Add(CreateParam("name", MySqlDbType.VarString, name));
                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    // Returns the first match only; with duplicate names the result depends on the
                    // row order.
                    return (int)reader["id"];
                }
                else
                {
                    return IdObject.NoId;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Gibt eine Liste aller Namen der Tabelle zurück
        /// </summary>        
        public static IList<string> GetAllNames(IDbConnection connection, string table, string whereColumn, object whereValue, MySqlOrdering ordering)
        {
            IDataReader reader = null;
            IList<string> names = new List<string>();
            try
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // The filter value is always sent as a string; MySQL converts it when comparing
                // with numeric columns.
                builder.AppendFormat("SELECT DISTINCT name FROM {0} WHERE {1} = ?whereValue ORDER BY name {2}", table, whereColumn, ordering.ToString());

                MySqlCommand command = new MySqlCommand(builder.ToString(), connection as MySqlConnection);
                command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, Convert.ToString(whereValue)));
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // A NULL name makes the cast throw.
                    names.Add((string)reader["name"]);
                }
                return names;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Same as the filtered overload, without a WHERE clause.
        /// </summary>
        public static IList<string> GetAllNames(IDbConnection connection, string table, MySqlOrdering ordering)
        {
            IDataReader reader = null;
            IList<string> names = new List<string>();
            try
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.AppendFormat("SELECT DISTINCT name FROM {0} ORDER BY name {1};", table, ordering.ToString());

                reader = new MySqlCommand(builder.ToString(), connection as MySqlConnection).ExecuteReader();
                while (reader.Read())
                {
                    names.Add((string)reader["name"]);
                }
                return names;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Gibt alle IDs der Tabelle zurück
        /// </summary>
        public static IList<int> GetAllIds(IDbConnection connection, string table)
        {
            IDataReader reader = null;
            IList<int> ids = new List<int>();
            try
            {
                reader = new MySqlCommand("SELECT id FROM " + table, connection as MySqlConnection).ExecuteReader();
                while (reader.Read())
                {
                    // The unboxing cast requires id to be read as a 32-bit int.
                    ids.Add((int)reader["id"]);
                }
                return ids;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Gibt einen Datenbankreader mit allen Einträgen der Tabelle zurück
        /// </summary>
        public static IDbCommand SelectAll(IDbConnection connection, string table)
        {
            // Returns the command unexecuted; the caller runs it and disposes the reader.
            return new MySqlCommand(string.Format("SELECT * FROM {0}", table), connection as MySqlConnection);
        }

        /// <summary>
        /// Gibt alle Einträge der Tabelle zu einem Where-Kriterium als Datenbankreader zurück
        /// </summary>        
        public static IDbCommand SelectAll(IDbConnection connection, string table, string whereColumn, object whereValue)
        {
            MySqlCommand command = new MySqlCommand(string.Format("SELECT * FROM {0} WHERE {1} = ?whereValue", table, whereColumn), connection as MySqlConnection);
            // A null whereValue throws NullReferenceException here, and in every overload that
            // calls ToString on it.
            command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, whereValue.ToString()));
            return command;
        }

        public static IDbCommand SelectAll(IDbConnection connection, string table, string whereColumn, object whereValue, string orderColumn, MySqlOrdering ordering)
        {
            MySqlCommand command = new MySqlCommand(string.Format("SELECT * FROM {0} WHERE {1} = ?whereValue ORDER BY {2} {3}", table, whereColumn, orderColumn, ordering.ToString()), connection as MySqlConnection);
            command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, whereValue.ToString()));
            return command;
        }



        /// <summary>
        /// Gibt alle Einträge der Tabelle ohne Einschränkung als Datenbankreader zurück, wobei nur die übergebenen Felder selected werden
        /// </summary>        
        public static IDbCommand SelectMany(IDbConnection connection, string table, string[] selectedColumns)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("SELECT ");
            builder.Append(string.Join(",", selectedColumns));
            builder.AppendFormat(" FROM {0}", table);
            return new MySqlCommand(builder.ToString(), connection as MySqlConnection);
        }

        /// <summary>
        /// Gibt alle Einträge der Tabelle zu einem Where-Kriterium als Datenbankreader zurück, wobei nur die übergebenen Felder selected werden
        /// </summary>     
        public static IDbCommand SelectMany(IDbConnection connection, string table, string whereColumn, object whereValue, string[] selectedColumns, params string[] orderByColumns)
        {
            // Extends the text of the basic select, so WHERE must be appended before ORDER BY.
            IDbCommand command = SelectMany(connection, table, selectedColumns);
            command.CommandText += string.Format(" WHERE {0} = ?whereValue", whereColumn);
            command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, whereValue.ToString()));
            if (orderByColumns.Length > 0)
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append(" ORDER BY ");
                builder.Append(string.Join(",", orderByColumns));
                command.CommandText += builder.ToString();
            }
            return command;
        }

        /// <summary>
        /// Private and not called by the shown methods; it falls back to * when no columns are
        /// given.
        /// </summary>
        private static IDbCommand SelectMany(IDbConnection connection, string table, string whereColumn, object whereValue, bool distinct, string[] selectedColumns)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("SELECT ");
            if (distinct)
                builder.Append("DISTINCT ");
            if (selectedColumns != null && selectedColumns.Length > 0)
            {
                builder.Append(string.Join(",", selectedColumns));
            }
            else
            {
                builder.Append(" * ");
            }

            builder.AppendFormat(" FROM {0} WHERE {1} = ?whereValue;", table, whereColumn);
            MySqlCommand command = new MySqlCommand(builder.ToString(), connection as MySqlConnection);
            command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, whereValue.ToString()));
            return command;
        }

        /// <summary>
        /// Gibt alle Einträge der Tabelle ohne Einschränkung als Datenbankreader zurück, wobei nur ein übergebenes Feld selected wird
        /// </summary>        
        public static IDbCommand Select(IDbConnection connection, string table, string selectedColumn)
        {
            // Shorthand for SelectMany with a single column.
            return SelectMany(connection, table, new string[] { selectedColumn });
        }
        /// <summary>
        /// Gibt alle Einträge der Tabelle zu einem Where-Kriterium als Datenbankreader zurück, wobei nur ein übergebenes Feld selected wird
        /// </summary>            
        public static IDbCommand Select(IDbConnection connection, string table, string whereColumn, object whereValue, string selectedColumn)
        {
            return SelectMany(connection, table, whereColumn, whereValue, new string[] { selectedColumn });
        }

        /// <summary>
        /// Gibt alle verschiedenen Werte eines Feldes zurück
        /// </summary>
        public static IDbCommand SelectDistinct(IDbConnection connection, string table, string column)
        {
            return new MySqlCommand(string.Format("SELECT DISTINCT {0} FROM {1}", column, table), connection as MySqlConnection);
        }

        /// <summary>
        /// Gibt alle verschiedenen Werte eines Feldes zu einem angegebenen Suchkriterium zurück zurück
        /// </summary>
        public static IDbCommand SelectDistinct(IDbConnection connection, string table, string column, string whereColumn, object whereValue)
        {
            // Appends the WHERE clause to the DISTINCT query.
            IDbCommand command = SelectDistinct(connection, table, column);
            command.CommandText += string.Format(" WHERE {0} = ?whereValue", whereColumn);
            command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, whereValue.ToString()));
            return command;
        }

        /// <summary>
        /// Aktualisiert alle Datensätze der Tabelle mit den übergebenen Werten
        /// </summary>        
        public static void Update(IDbConnection connection, string table, string column, object value)
        {
            // Without a WHERE clause every row of the table is changed.
            MySqlCommand command = new MySqlCommand(string.Format("UPDATE {0} SET {1} = ?setValue;", table, column), connection as MySqlConnection);
            command.Parameters.Add(CreateParam("setValue", MySqlDbType.VarString, value.ToString()));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Aktualisiert alle passenden Datensätze der Tabelle mit den übergebenen Werten
        /// </summary>
        public static void Update(IDbConnection connection, string table, string whereColumn, object whereValue, string column, object value)
        {
            MySqlCommand command = new MySqlCommand(string.Format("UPDATE {0} SET {1} = ?setValue WHERE {2} = ?whereValue;", table, column, whereColumn), connection as MySqlConnection);
            command.Parameters.Add(CreateParam("setValue", MySqlDbType.VarString, value.ToString()));
            command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, whereValue.ToString()));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Gibt eine Update Anweisung für eine Reihe an Spalten zurück. Parameter sind nicht gesetzt und müssen bei Bedarf noch gesetzt werden.
        /// </summary>        
        public static MySqlCommand Update(string table, string whereColumn, string[] columns)
        {
            // Has no connection; the caller must set Connection and one parameter per column plus
            // the where column.
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("UPDATE ");
            builder.Append(table);
            builder.Append(" SET ");
            foreach (string column in columns)
            {
                builder.Append(column);
                builder.Append(" = ?");
                builder.Append(column);
                builder.Append(",");
            }
            // Removes the trailing comma; with no columns it removes the space after SET and the
            // statement is invalid.
            builder.Remove(builder.Length - 1, 1); //letztes Komma entfernen
            builder.Append(" WHERE ");
            builder.Append(whereColumn);
            builder.Append("=?"); 
            builder.Append(whereColumn);
            builder.Append(";");
            return new MySqlCommand(builder.ToString());
        }

        /// <summary>
        /// Gibt eine UPDATE Anweisung für die angegebenen Spalten zurück. Werte sind noch nicht gesetzt und müssen auf dem Command noch gesetzt werden
        /// </summary>        
        public static IDbCommand Update(IDbConnection connection, string table, string whereColumn, object whereValue, string[] columns)
        {            
            // An empty column list is rejected before building an invalid SET clause.
            if (columns.Count() == 0)
                throw new ArgumentOutOfRangeException("Keine Spalten im Update statement");
            System.Text.StringBuilder builder = new System.Text.StringBuilder("UPDATE " + table + " SET ");
            foreach (string column in columns)
            {
                builder.Append(column + " = ?" + column + ",");
            }
            builder.Remove(builder.Length - 1, 1);
            // An empty whereColumn produces an UPDATE without a WHERE clause, and whereValue is
            // then ignored.
            if (!string.IsNullOrEmpty(whereColumn))
            {
                builder.AppendFormat(" WHERE {0} = ?whereValue", whereColumn);
            }
            builder.Append(";");

            MySqlCommand command = new MySqlCommand(builder.ToString(), connection as MySqlConnection);
            if (!string.IsNullOrEmpty(whereColumn))
                command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, whereValue.ToString()));
            return command;
        }

        /// <summary>
        /// Gibt eine INSERT Anweisung aus den übergebenen Spalten zurück. Die Werte müssen auf dem Command noch gesetzt werden.
        /// </summary>
        public static IDbCommand Insert(string table, string[] columns)
        {
            // Builds the command without a connection; it must be assigned before execution.
            return Insert(null, table, columns);
        }

        /// <summary>
        /// Gibt eine INSERT Anweisung aus den übergebenen Spalten zurück. Die Werte müssen auf dem Command noch gesetzt werden.
        /// </summary>
        public static IDbCommand Insert(IDbConnection connection, string table, params string[] columns)
        {
            if (columns.Length == 0)
                throw new ArgumentOutOfRangeException("Keine Spalten in InsertQuery");

            System.Text.StringBuilder builder = new System.Text.StringBuilder("INSERT INTO ");
            builder.Append(table);
            builder.Append(" (");
            builder.Append(string.Join(",", columns));
            builder.Append(") VALUES (");

            List<string> columnParams = new List<string>();
            // Each column gets a parameter of the same name, for example (a,b) VALUES (?a,?b).
            columns.ToList().ForEach(c => columnParams.Add("?" + c));
            builder.Append(string.Join(",", columnParams));
            builder.Append(");");

            return new MySqlCommand(builder.ToString(), connection as MySqlConnection);
        }

        /// <summary>
        /// Gibt eine Anweisung zur Löschung von Datensätzen in der Datenbank zurück.
        /// </summary>
        public static IDbCommand Delete(IDbConnection connection, string table, string whereColumn, object whereValue)
        {
            MySqlCommand command = new MySqlCommand(string.Format("DELETE FROM {0} WHERE {1} = ?whereValue;", table, whereColumn), connection as MySqlConnection);
            command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, whereValue.ToString()));
            return command;
        }

        /// <summary>
        /// Gibt ein Datenbankcommando zurück, das alle Einträge zählt
        /// </summary>
        public static IDbCommand CountAll(IDbConnection connection, string table)
        {
            return new MySqlCommand(string.Format("SELECT COUNT(*) FROM {0};", table), connection as MySqlConnection);
        }

        /// <summary>
        /// Gibt ein Datenbankcommando zurück, das alle Einträge innerhalb eines Where-Kriteiums zählt
        /// </summary>
        public static IDbCommand Count(IDbConnection connection, string table, string whereColumn, object whereValue)
        {
            MySqlCommand command = new MySqlCommand(string.Format("SELECT COUNT(*) FROM {0} WHERE {1} = ?whereValue", table, whereColumn), connection as MySqlConnection);
            command.Parameters.Add(CreateParam("whereValue", MySqlDbType.VarString, whereValue.ToString()));
            return command;
        }

        /// <summary>
        /// Führt eine Datenbankabfrage mit den übergebenen Parametern aus, und gibt einen MySqlReader zurück.
        /// </summary>
        public static MySqlDataReader ExecuteReader(this string sql, IDbConnection connection, MySqlParameter[] parameters = null)
        {
            MySqlCommand command = new MySqlCommand(sql, connection as MySqlConnection);
            // The reader keeps the connection busy until it is closed.
            if (parameters != null && parameters.Any()) command.Parameters.AddRange(parameters);
            return command.ExecuteReader();
        }

        /// <summary>
        /// Führt eine Anfrage über die Verbindung aus.
        /// </summary>        
        public static int ExecuteScalar(string query, IDbConnection connection)
        {
            // A NULL or DBNull result becomes 0 in Convert.ToInt32.
            return Convert.ToInt32(new MySqlCommand(query, connection as MySqlConnection).ExecuteScalar());
        }


        /// <summary>
        /// Gibt die letzte Änderung (Feld 'last_change') des passenden Datensatzes als Datum zurück. Ist der Datensatz nicht vorhanden bzw. ist das Datum nicht gesetzt, wird stattdessen DateTime.Now zurückgegeben
        /// </summary>
        public static DateTime GetLastChange(IDbConnection connection, string table, string whereColumn, int whereValue)
        {
            // Unlike the id overload, this one falls back to the current time instead of throwing
            // when no row matches.
            using (IDataReader reader = Select(connection, table, whereColumn, whereValue, "last_change").ExecuteReader())
            {
                if (reader.Read())
                {
                    return reader.GetValidDateOrNow("last_change");
                }
                else
                {
                    return DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Deaktiviert die Prüfung der Fremdschlüssel. Das muss zum Beispiel gemacht werden wenn Einträge in denen Fremdschlüssel sind überschrieben werden da sonst ein delete und insert gemacht werden muss und das etwas dauern würde.
        /// </summary>
        public static void DisableForeignKeyChecks(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SET foreign_key_checks = 0;";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Aktiviert die Prüfung der Fremdschlüssel
        /// </summary>
        public static void EnableForeignKeyChecks(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SET foreign_key_checks = 1;";
                command.ExecuteNonQuery();
            }
        }
    }
}
