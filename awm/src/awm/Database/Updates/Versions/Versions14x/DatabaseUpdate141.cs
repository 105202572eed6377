/*
 * Adds a compensate_overtime Int32 column to employee_history and passes "NULL" as its default
 * value.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions14x
{
  public class DatabaseUpdate141 : Zalnetec.Library.Database.Updates.DatabaseUpdate
  {
    /// <summary>
    /// Registers with the base class as update number 141.
    /// </summary>
    public DatabaseUpdate141() : base(141) { }

    protected override void Execute(IDbConnection connection)
    {
      OnMessageAnnounced("Füge Spalte COMPENSATE_OVERTIME zur Tabelle EMPLOYEE_HISTORY hinzu");
      MySqlSchema.AddColumn(connection, connection.Database, "employee_history", "compensate_overtime", MySqlDbType.Int32, false, false, false, false, "NULL");
    }
  }
}
