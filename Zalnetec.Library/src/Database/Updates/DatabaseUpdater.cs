using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading;
using MySql.Data.MySqlClient;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Database;
using Zalnetec.Library.Logging;

namespace Zalnetec.Library.Database.Updates
{
    /// <summary>
    /// Runs versioned schema updates from an update assembly against the database until the
    /// installed version reaches SupportedVersion.
    /// </summary>
    public abstract class DatabaseUpdater : Verbose
    {

        public abstract string UpdateAssemblyName { get; }

        /// <summary>
        /// Gibt die Version der vom Programm unterstützten Datenbankstruktur zurück
        /// </summary>
        public abstract int SupportedVersion { get; }

        public abstract IDbConnection GetConnection();

        public DatabaseUpdater(DatabaseAccessConfiguration access)
            : base(false)
        {
            DatabaseAccess = access;
        }

        public DatabaseAccessConfiguration DatabaseAccess { get;  private set; }

        /// <summary>
        /// Wird ausgelöst, wenn die Aktualisierung beginnt
        /// </summary>
        public event EventHandler UpdatingStarted;
        /// <summary>
        /// Raised once, after the installed version was read and found to differ from
        /// SupportedVersion, before any update runs.
        /// </summary>
        protected void OnUpdatingStarted()
        {
            if (UpdatingStarted != null)
                UpdatingStarted.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Wird ausgelöst, wenn die Aktualisierung abgeschlossen ist
        /// </summary>
        public event EventHandler<DatabaseUpdateEventArgs> UpdatingFinished;
        /// <summary>
        /// Logs the message at Info level before notifying subscribers, so the log entry exists
        /// even without listeners.
        /// </summary>
        protected void OnUpdatingFinished(string message, bool successful, bool updatesInstalled)
        {
            this.GetLogger().Info(message);
            if (UpdatingFinished != null)
            {
                UpdatingFinished.Invoke(this, new DatabaseUpdateEventArgs(message, successful, updatesInstalled));
            }
        }

        /// <summary>
        /// Wird ausgelöst, wenn bei der Aktualisierung ein Fehler aufgetreten ist
        /// </summary>
        public event EventHandler<DatabaseUpdateEventArgs> UpdatingFailed;
        /// <summary>
        /// Logged at Info level like a success; callers that need to tell failures apart must
        /// subscribe to UpdatingFailed.
        /// </summary>
        protected void OnUpdatingFailed(string message, bool updatesInstalled)
        {
            this.GetLogger().Info(message);
            if (UpdatingFailed != null)
                UpdatingFailed.Invoke(this, new DatabaseUpdateEventArgs(message, false, updatesInstalled));
        }

        public void InstallUpdates()
        {
            // Stays 0 until the first update starts, so a failure while reading the version or
            // loading the assembly reports update 0.
            int currentVersion = 0;
            try
            {
                using (IDbConnection connection = GetConnection())
                {
                    int installedVersion = GetInstalledDatabaseVersion(connection);
                    // Only equality ends early; an installed version above SupportedVersion still
                    // goes on to load the assembly, where no update qualifies and an empty run is
                    // reported as installed.
                    if (installedVersion == SupportedVersion)
                    {
                        OnUpdatingFinished("Keine Updates benötigt", true, false);
                        return;
                    }

                    System.Collections.Generic.IEnumerable<DatabaseUpdate> updates = GetUpdates(installedVersion, UpdateAssemblyName);
                    
                    OnUpdatingStarted();
                    OnMessageAnnounced("Installiere Updates");
                    foreach (DatabaseUpdate update in updates)
                    {
                        // Pauses one second before every update, so a run of n updates takes at
                        // least n seconds.
                        System.Threading.Thread.Sleep(1000);
                        // Set before ExecuteUpdate so the failure message names the update that
                        // threw.
                        currentVersion = update.Version;
                        update.MessageAnnounced += (_, args) => OnMessageAnnounced(args);
                        update.Finished += (_, args) => OnMessageAnnounced(args);
                        // All updates share one connection and run in ascending version order; a
                        // failure stops the loop, and earlier updates stay applied.
                        update.ExecuteUpdate(connection);
                    }
                    OnUpdatingFinished("Die erforderlichen Updates wurden erfolgreich installiert", true, true);
                }
            }
            catch (Exception ex)
            {
                // Always reports updatesInstalled as true, even when the failure came before any
                // update ran.
                OnUpdatingFailed(string.Format("Fehler beim Installieren des Updates {0}:\r\n{1}", currentVersion, ex.ToString()), true);
            }
        }

        /// <summary>
        /// Hides the base method so every progress message is logged before it is forwarded.
        /// </summary>
        protected void OnMessageAnnounced(string message)
        {
            this.GetLogger().Info(message);
            base.OnMessageAnnounced(message);
        }

        /// <summary>
        /// Gibt die Version der in der Datenbank installierten Datenbankstruktur zurück
        /// </summary>        
        public int GetInstalledDatabaseVersion(IDbConnection connection)
        {
            // Returns 0 when the table, the row or the value is missing; a database with no system
            // table is treated as version 0 and receives every update. Any other failure of the
            // query (lost connection, lock timeout) is thrown, so no update runs on a guessed 0.
            int version = 0;
            IDbCommand command = connection.CreateCommand();
            // Reads the row whose attribute is 'version' from the system table in the connection's
            // current database.
            command.CommandText = string.Format("SELECT {0} FROM {1} WHERE {2} = 'version'", command.Column("value"), command.Table(connection.Database + ".system"), command.Column("attribute"));
            try
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        version = reader.GetString("value").ToInt();
                    }
                }
            }
            catch (MySqlException ex) when (ex.Number != (int)MySqlErrorCode.NoSuchTable)
            {
                throw;
            }
            catch
            {
                //Hier ist ein Fehler aufgetreten, Datenbank ist nicht gültig
            }
            return version;
        }
        
        /// <summary>
        /// Erstellt ein Datenbankupdate aus dem übergebenen Typ. Wurde kein passendes Update gefunden, wird null zurückgegeben
        /// </summary>
        public DatabaseUpdate CreateUpdateInstance(int currentVersion, Type updateClass)
        {
            // Only types named "DatabaseUpdate" followed by an integer count; 14 is the length of
            // "DatabaseUpdate", so DatabaseUpdate7 yields version 7.
            if (updateClass.Name.StartsWith("DatabaseUpdate") && updateClass.Name.Substring(14).IsInteger())
            {
                int updateversion = int.Parse(updateClass.Name.Substring(14));
                // Picks only updates newer than the installed version and not beyond the supported
                // one: installed 3, supported 5 gives updates 4 and 5.
                if (updateversion > currentVersion && updateversion <= SupportedVersion)
                {
                    // Requires a public parameterless constructor; otherwise Activator throws.
                    return Activator.CreateInstance(updateClass) as DatabaseUpdate;
                }
            }
            return null;
        }

        /// <summary>
        /// Gibt alle Updates zurück, die noch nicht installiert wurden
        /// </summary>
        public virtual IEnumerable<DatabaseUpdate> GetUpdates(int currentVersion, string assemblyName)
        {
            List<DatabaseUpdate> updates = new List<DatabaseUpdate>();
            List<Type> updateClasses = new List<Type>();

            
            // The name is passed to Assembly.LoadFrom as a file path, resolved against the current
            // directory when relative.
            Assembly dllInstance = Assembly.LoadFrom(assemblyName);

            if (dllInstance != null)
                updateClasses.AddRange(dllInstance.GetTypes());

            foreach (Type updateClass in updateClasses)
            {
                if (updateClass.IsSubclassOf(typeof(DatabaseUpdate)))
                {
                    DatabaseUpdate update = CreateUpdateInstance(currentVersion, updateClass);
                    if (update != null)
                        updates.Add(update);
                }
            }
            // Ordering relies on DatabaseUpdate's comparison; without it the reflection order of
            // the types would decide execution order.
            updates.Sort();
            return updates;
        }        
    }
}
