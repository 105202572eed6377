using System.Data;
using MySql.Data.MySqlClient;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
   /// <summary>
   /// Datenbankanpassung: Fügt die fehlende Spalte 'icon' in der Tabelle 'dump_location_types' hinzu.
   /// </summary>
   public class DatabaseUpdate133 : DatabaseUpdate
   {
      /// <summary>
      /// Konstruktor.
      /// </summary>
      public DatabaseUpdate133()
         : base( 133 )
      {
      }

      /// <summary>
      /// Führt die Datenbankanpassung aus.
      /// </summary>
      /// <param name="connection">Datenbankverbindung</param>
      protected override void Execute( IDbConnection connection )
      {
         OnMessageAnnounced( "Füge Spalte ICON zur Tabelle DUMP_LOCATION_TYPES hinzu" );
         // icon is a LongBlob with a NULL default, so existing types start without an icon.
         MySqlSchema.AddColumn( connection, connection.Database, "dump_location_types", "icon", MySqlDbType.LongBlob, false, false, false, false, null );
      }
   }
}
