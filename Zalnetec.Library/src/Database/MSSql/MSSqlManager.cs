using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace Zalnetec.Library.Database.MSSql
{
    /// <summary>
    /// Static helpers that work on an open SqlConnection.
    /// </summary>
    public class MSSqlManager
    {
        /// <summary>
        /// Erstellt eine Datenbank auf dem SQL-Server
        /// </summary>
        /// <param name="connection">Die aktuellen Zugangsdaten zum SQL-Server</param>
        /// <param name="dbName">Der namen der Datenbank</param>
        public static void CreateDatabase(SqlConnection connection, string dbName)
        {
            SqlCommand command = new SqlCommand(string.Format("CREATE DATABASE {0};", dbName), connection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Löscht eine Datenbank vom SQL-Server
        /// </summary>
        /// <param name="connection">Die aktuellen Zugangsdaten zum SQL-Server</param>
        /// <param name="dbName">Der namen der Datenbank</param>
        public static void DropDatabase(SqlConnection connection, string dbName)
        {
            SqlCommand command = new SqlCommand(string.Format("DROP DATABASE {0};", dbName), connection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Führt ein SQL-Script aus
        /// </summary>
        /// <param name="connection">Die aktuellen Zugangsdaten zum SQL-Server</param>
        /// <param name="scriptPath">Der Dateipfad zum SQL-Script</param>
        public static void ExecuteScript(SqlConnection connection, string scriptPath)
        {
            string fileText = File.ReadAllText(scriptPath);
            // Splits on lines holding only GO, in any case and with surrounding whitespace. GO is
            // a batch separator for client tools, not T-SQL the server accepts. Multiline lets ^
            // and $ match at every line.
            string[] commands = Regex.Split(fileText, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            foreach (string command in commands)
            {
                // Batches run in file order on the same connection. A failing batch throws, and
                // later batches do not run.
                if (!string.IsNullOrEmpty(command))
                {
                    using (SqlCommand cmd = new SqlCommand(command, connection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
