using System.Data;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
   /// <summary>
   /// Datenbankanpassung: Löscht die Spalte BRANCHES von der Tabelle POINTROUTE.
   /// </summary>
   public class DatabaseUpdate131 : DatabaseUpdate
   {
      /// <summary>
      /// Konstruktor.
      /// </summary>
      public DatabaseUpdate131()
         : base( 131 )
      {
      }

      /// <summary>
      /// Führt die Datenbankanpassung aus.
      /// </summary>
      /// <param name="connection">Datenbankverbindung</param>
      protected override void Execute( IDbConnection connection )
      {
         // Entferne Spalte branches.
         OnMessageAnnounced( "Lösche Spalte BRANCHES von der Tabelle POINTROUTE" );
         // Everything stored in branches is lost once this update runs.
         MySqlSchema.DropColumn( connection, "pointroute", "branches" );
      }
   }
}
