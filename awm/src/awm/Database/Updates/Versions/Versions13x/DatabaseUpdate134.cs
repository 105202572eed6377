using System.Data;
using MySql.Data.MySqlClient;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
   /// <summary>
   /// Datenbankanpassung: Fügt ein synchronize Feld bei clusterset.
   /// </summary>
   public class DatabaseUpdate134 : DatabaseUpdate
   {
      /// <summary>
      /// Konstruktor.
      /// </summary>
      public DatabaseUpdate134()
         : base( 134 )
      {
      }

      /// <summary>
      /// Führt die Datenbankanpassung aus.
      /// </summary>
      /// <param name="connection">Datenbankverbindung</param>
      protected override void Execute( IDbConnection connection )
      {
         OnMessageAnnounced( "Füge Spalte IS_SYNCHRONIZED zur Tabelle CLUSTERSET hinzu" );
         // is_synchronized defaults to 0, so every existing clusterset starts out as not
         // synchronized.
         MySqlSchema.AddColumn( connection, connection.Database, "clusterset", "is_synchronized", MySqlDbType.Int32, false, false, false, false, "0" );
      }
   }
}
