/*
 * Adds a Bit column, is_locked, to the order table with the bit literal b'0' as its default. The
 * table name is back-quoted because ORDER is a reserved word in MySQL and would otherwise break
 * the generated statement.
 */
using System;
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Updates.Versions.Versions31x
{
    /// <summary>
    /// Eine Update-Klasse die Änderungen im Datenbank-Schema von Version 3.1.8 hervorbringt
    /// </summary>
    public class DatabaseUpdate318 : DatabaseUpdate
    {
        #region Konstruktoren

        public DatabaseUpdate318() : base(318)
        {
        }

        #endregion

        #region Methoden

        protected override void Execute(IDbConnection connection)
        {
            OnMessageAnnounced("Neue Spalte order.is_locked hinzufügen");
            MySqlSchema.AddColumn(connection, connection.Database, "`order`", "is_locked", MySqlDbType.Bit, false, false,
                true, false, "b'0'");
        }
        #endregion
    }
}
