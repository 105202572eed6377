/*
 * Base for operations that use an external MySQL or PostgreSQL executable. Subclasses supply
 * GetParameterString and Execute and can report progress through OnAddProgress. The constructor
 * gives each instance its own access object, copied from an optional default. Validate checks that
 * access data exists and that SqlExecutable names an existing file.
 */
using Zalnetec.Library.Controllers;
using System;

namespace Zalnetec.Library.Database
{
    public abstract class DatabaseConfiguration : Verbose
    {
        public DatabaseConfiguration(DatabaseAccessConfiguration defaultDatabaseAccess)
            :base(false)
        {
            // Fields are copied into a new object, so edits to AccessInformation leave the default
            // untouched; SSL settings are not copied.
            this.AccessInformation = new DatabaseAccessConfiguration();

            if (defaultDatabaseAccess != null)
            {
                this.AccessInformation.DatabaseHostname = defaultDatabaseAccess.DatabaseHostname;
                this.AccessInformation.DatabaseUsername = defaultDatabaseAccess.DatabaseUsername;
                this.AccessInformation.DatabasePassword = defaultDatabaseAccess.DatabasePassword;
                this.AccessInformation.DatabaseName = defaultDatabaseAccess.DatabaseName;
                this.AccessInformation.DatabasePort = defaultDatabaseAccess.DatabasePort;
            }
        }

        public event EventHandler AddProgress;
        protected void OnAddProgress()
        {
            if (this.AddProgress != null)
                this.AddProgress(this,EventArgs.Empty); 
        }

        public DatabaseAccessConfiguration AccessInformation { get; set; }

        public string SqlExecutable { get; set; }

        public string Filename { get; set; }

        public virtual void Validate()
        {
            // AccessInformation has a public setter, so it can be null by the time Validate runs.
            if (this.AccessInformation == null)
                throw new ValidationException("Es wurden keine Datenbankzugangsdaten angegeben", "AccessInformation");
            if (String.IsNullOrEmpty(this.SqlExecutable))
                throw new ValidationException("Es wurde kein Pfad zum MySql-/PostgreSql Executable angegeben", "SqlExecutable");
            if (!System.IO.File.Exists(this.SqlExecutable))
                throw new ValidationException("Der Pfad zum MySql-/PostgreSql Executable existiert nicht", "SqlExecutable");
        }

        public abstract string GetParameterString();

        public abstract void Execute();
    }
}
