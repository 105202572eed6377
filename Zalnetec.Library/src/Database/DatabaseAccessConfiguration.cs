/*
 * Holds host, port, database, user and password plus SSL options for one database, and renders
 * them as MySQL, PostgreSQL or NHibernate connection strings. Each of the five connection setters
 * rebuilds the display Name from ToString as user@host:database, so Name follows the fields until
 * it is set directly, and any later setter overwrites that value. Because Name is XmlIgnore, an
 * XML round trip restores it only through these setters. Equality covers the five connection
 * fields, while hash codes use the ToString text, which equal objects share.
 */
using Zalnetec.Library.Controllers;
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Zalnetec.Library.Database
{
    /// <summary>
    /// Datenklasse für die Speicherung von Zugriffdaten auf die Datenbank in der Verwaltungsanwendung
    /// </summary>
    [Serializable]
    public class DatabaseAccessConfiguration
    {
        private int databasePort;
        private string databaseUsername = "";
        private string databasePassword = "";
        private string databaseName = "";
        private string databaseHostname = "";
        private string name = "";

        #region Konstruktoren

        /// <summary>
        /// Erstellt ein neues Zugangsobjekt
        /// </summary>
        public DatabaseAccessConfiguration()
        {
            // The port defaults to 3306. Setting it already runs ToString, so Name starts as "@:"
            // built from the empty strings.
            this.DatabasePort = 3306;
            this.UseSsl = false;
        }


        #endregion

        public virtual string DatabaseUsername
        {
            get { return this.databaseUsername; }
            set
            {
                this.databaseUsername = value;
                // Example: user app, host db1 and database shop give the Name "app@db1:shop".
                this.name = ToString();
            }
        }

        public virtual string DatabasePassword
        {
            get
            {
                return this.databasePassword;
            }
            set
            {
                this.databasePassword = value;
                // Password and port are not part of ToString, yet their setters still reset Name
                // to the computed text, discarding a Name that was set directly.
                this.name = ToString();
            }
        }

        public virtual string DatabaseName
        {
            get { return this.databaseName; }
            set
            {
                this.databaseName = value;
                this.name = ToString();
            }
        }

        public virtual string DatabaseHostname
        {
            get { return this.databaseHostname; }
            set
            {
                this.databaseHostname = value;
                this.name = ToString();
            }
        }

        public virtual int DatabasePort
        {
            get { return this.databasePort; }
            set
            {
                this.databasePort = value;
                this.name = ToString();
            }
        }

        public bool UseSsl { get; set; }
        public string SslClientCertPath { get; set; }
        public string SslClientCertPassword { get; set; }

        #region Methoden

        /// <summary>
        /// Prüft, ob die vorhandenen Werte Vollständig und gültig sind
        /// </summary>
        public void Validate()
        {
            // The checks run in this order and stop at the first failure. Password, port and SSL
            // fields are not checked, so an empty password passes.
            if (String.IsNullOrEmpty(this.DatabaseUsername))
                throw new ArgumentException("Der Datenbankzugriff benötigt einen Benutzernamen");
            if (String.IsNullOrEmpty(this.DatabaseName))
                throw new ArgumentException("Der Datenbankzugriff benötigt einen Datenbanknamen");
            if (String.IsNullOrEmpty(this.DatabaseHostname))
                throw new ArgumentException("Der Datenbankzugriff benötigt einen Datenbankserver");
            // Only plain spaces are rejected.
            if (this.DatabaseName.Contains(" "))
                throw new System.ArgumentException("Der Datenbankname darf keine Leerzeichen enthalten", "DatabaseName");
        }

        /// <summary>
        /// Gibt den Zugang als Zeichenfolge aus
        /// </summary>
        /// <returns>Zeichenfolge mit dem Datenbankzugang</returns>
        public override string ToString()
        {
            return String.Format("{0}@{1}:{2}", this.DatabaseUsername, this.DatabaseHostname, this.DatabaseName);
        }

        /// <summary>
        /// Name, der im UI (Connection-Auswahloptionen) angezeigt wird.
        /// Wird redundant gespeichert, damit der Name im Konfigurationsdokument bearbeitet werden kann.
        /// </summary>
        [XmlIgnore]
        public virtual string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Gibt den Zugang als MySql-Connection-Zeichenfolge für die MySql-Bibliothek aus
        /// </summary>
        /// <returns></returns>
        public virtual string ToMySqlConnectionString(uint connectionTimeout = 50, uint commandTimeout = 300)
        {
            // Timeouts are in seconds: 50 to connect and 300 as the default for each command,
            // unless the caller passes other values.
            MySqlConnectionStringBuilder mysqlConnection = new MySqlConnectionStringBuilder();
            mysqlConnection.Server = this.DatabaseHostname;
            mysqlConnection.Port = (uint)this.DatabasePort;
            mysqlConnection.Database = this.DatabaseName;
            mysqlConnection.UserID = this.DatabaseUsername;
            mysqlConnection.Password = this.DatabasePassword;
            mysqlConnection.PersistSecurityInfo = false;
            mysqlConnection.ConnectionTimeout = connectionTimeout;
            mysqlConnection.DefaultCommandTimeout = commandTimeout;
            // Compression, zero dates, user variables and local file loading are enabled on every
            // connection built from this string.
            mysqlConnection.UseCompression = true;
            mysqlConnection.AllowZeroDateTime = true;
            mysqlConnection.AllowUserVariables = true;
            mysqlConnection.AllowLoadLocalInfile = true;
            // Without UseSsl, the SSL mode keeps the builder's default.
            if(this.UseSsl)
            {
                mysqlConnection.SslMode = MySqlSslMode.Required;
                mysqlConnection.CertificateFile = SslClientCertPath;
                mysqlConnection.CertificatePassword = SslClientCertPassword;
            }

            // The true argument keeps the password in the returned text. PersistSecurityInfo false
            // only affects what an opened connection later reports as its ConnectionString.
            return mysqlConnection.GetConnectionString(true);
        }

        /// <summary>
        /// Gibt den Zugang als .Net PostgreSQL-Connection-Zeichenfolge aus
        /// </summary>
        /// <returns></returns>
        public virtual string ToPostgreSqlConnectionString()
        {
            // The result has the shape Host=db1;Port=5432;Database=shop;User
            // ID=app;Password=...;TIMEOUT=10; with a fixed 10-second timeout and no SSL settings.
            StringBuilder pgConnection = new StringBuilder();
            pgConnection.Append("Host=");
            pgConnection.Append(this.DatabaseHostname);
            pgConnection.Append(";Port=");
            pgConnection.Append(this.DatabasePort);
            pgConnection.Append(";Database=");
            pgConnection.Append(this.DatabaseName);
            pgConnection.Append(";User ID=");
            pgConnection.Append(this.DatabaseUsername );
            pgConnection.Append(";Password=");
            pgConnection.Append(this.DatabasePassword);
            pgConnection.Append(";TIMEOUT=10;");

            return pgConnection.ToString();
        }

        /// <summary>
        /// Gibt den Zugang als NHibernate-Connection-Zeichenfolge für die NHibernate Bibliothek aus
        /// </summary>
        /// <returns></returns>
        public string ToNHibernateConnectionString()
        {
            // Uses the same five fields as the MySQL string, without timeouts or SSL.
            StringBuilder sb = new StringBuilder("Server=");
            sb.Append(this.DatabaseHostname);
            sb.Append(";Port=");
            sb.Append(this.DatabasePort);
            sb.Append(";User Id=");
            sb.Append(this.DatabaseUsername);
            sb.Append(";Password=");
            sb.Append(this.DatabasePassword);
            sb.Append(";Database=");
            sb.Append(this.DatabaseName);
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            // Name, UseSsl and the certificate settings take no part, so two configurations that
            // differ only in those are equal.
            if (obj is DatabaseAccessConfiguration)
            {
                DatabaseAccessConfiguration config = obj as DatabaseAccessConfiguration;
                return config.DatabaseHostname == this.DatabaseHostname && config.DatabaseName == this.DatabaseName && config.DatabasePassword == this.DatabasePassword && config.DatabasePort == this.DatabasePort && config.DatabaseUsername == this.DatabaseUsername;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equal objects share user, host and database, and therefore this text, which keeps
            // hashing consistent with Equals.
            return this.ToString().GetHashCode();
        }
        #endregion
    }
}
