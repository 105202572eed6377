/*
 * Base for numbered schema updates: a subclass does its changes in Execute, and ExecuteUpdate
 * follows them by writing the update's version into the system table. CompareTo orders updates by
 * version, so a sorted list applies them in ascending order. DatabaseUpdateEventArgs carries a
 * message and success flags for reporting an update run.
 */
using System;
using System.Data;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;

namespace Zalnetec.Library.Database.Updates
{
    public abstract class DatabaseUpdate : Verbose, IComparable<DatabaseUpdate>
    {
        protected int version = -1;

        protected abstract void Execute(IDbConnection connection);

        protected DatabaseUpdate(int version)
            : base(false)
        {
            // Versions must be 1 or higher, so a constructed instance never keeps the field's -1
            // start value.
            if (version <= 0)
            {
                throw new ArgumentOutOfRangeException("The DatabaseUpdate version value must be larger than 0");
            }

            this.version = version;
            // This message is announced when the object is constructed, not when the update runs.
            OnMessageAnnounced("Update auf Version {0}", version);
        }

        public int Version
        {
            get
            {
                return version;
            }
        }

        public virtual void ExecuteUpdate(IDbConnection connection)
        {
            // The version row is written only if Execute returns without throwing.
            Execute(connection);
            UpdateVersion(connection);
        }

        /// <summary>
        /// Updated die Datenbank-Version in der Datenbank
        /// </summary>
        protected void UpdateVersion(IDbConnection connection)
        {
            IDbCommand cmd = connection.CreateCommand();
            // For version 7 this sets value to '7' in the row whose attribute is 'version', in the
            // system table of the connection's current database.
            cmd.CommandText =
                $"UPDATE {connection.Database}.{cmd.Table("system")} SET {cmd.Column("value")} = '{version}' WHERE {cmd.Column("attribute")} = 'version'";

            cmd.ExecuteNonQuery();
            OnMessageAnnounced("Update (" + version + ") wurde abgeschlossen...");
        }

        public int CompareTo(DatabaseUpdate other)
        {
            return version.CompareTo(other.version);
        }
    }

    public class DatabaseUpdateEventArgs : EventArgs
    {
        public DatabaseUpdateEventArgs(string message, bool successful, bool updatesInstalled)
        {
            Message = message;
            Successful = successful;
            UpdatesInstalled = updatesInstalled;
        }

        public string Message { get; set; }

        public bool Successful { get; set; }

        public bool UpdatesInstalled { get; set; }
    }
}
