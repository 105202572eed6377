/*
 * Checks that a database is reachable by opening a connection and closing it right away. The
 * database system is chosen from the port alone: only 3306 is handled, as MySQL, and any other
 * port throws an Exception that lists the known ports.
 */
using System;
using MySql.Data.MySqlClient;

namespace Zalnetec.Library.Database
{
    public class DatabaseConnectionTester
    {
        public DatabaseConnectionTester()
        { }

        public void Execute(DatabaseAccessConfiguration databaseAccess)
        {
            // A MySQL server on a non-standard port is therefore rejected before any connection
            // attempt.
            switch(databaseAccess.DatabasePort)
            {
                case 3306:
                    this.TestMySqlConnection(databaseAccess);
                    break;
                default:
                    throw new Exception("Für den Port " + databaseAccess.DatabasePort.ToString() + " konnte kein Datenbanksystem gefunden werden.\r\nBekannte Ports sind:\r\n3306 (MySQL)\r\n5432 (PostGreSQL)");
            }
     
        }

        /// <summary>
        /// Success means Open returned without throwing. SSL options and timeouts from the
        /// configuration are not applied here.
        /// </summary>
        private void TestMySqlConnection(DatabaseAccessConfiguration databaseAccess)
        {
            //Test MySQL connection
            MySqlConnectionStringBuilder connectionString = new MySqlConnectionStringBuilder();
            connectionString.Server = databaseAccess.DatabaseHostname;
            connectionString.Port = (uint)databaseAccess.DatabasePort;
            connectionString.Database = databaseAccess.DatabaseName;
            connectionString.UserID = databaseAccess.DatabaseUsername;
            connectionString.Password = databaseAccess.DatabasePassword;
            using (MySqlConnection newConnection = new MySqlConnection(connectionString.ConnectionString))
            {
                newConnection.Open();
            }
        }
    }
}
