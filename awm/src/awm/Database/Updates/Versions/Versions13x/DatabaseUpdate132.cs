/*
 * Extends the dump location and fraction tables with new columns and introduces a
 * dump_location_types table, which dump_location references through a new id_type column. The
 * steps run in order: new text columns first, then the types table, then the column and foreign
 * key that depend on it, and finally a table rename.
 */
using System.Data;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using Zalnetec.Library.Database;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
   /// <summary>
   /// Datenbankanpassung: Erstellt die Tabelle dump_location_types.
   /// Die Tabelle dumplocation_fractions wird umbenannt in dump_location_fractions.
   /// Die Tabellen dump_location und fraction bekommen 'code'-Spalten.
   /// Tabelle fraction erhält außerdem Spalte 'description'.
   /// </summary>
   public class DatabaseUpdate132 : DatabaseUpdate
   {
      /// <summary>
      /// Konstruktor.
      /// </summary>
      public DatabaseUpdate132()
         : base( 132 )
      {
      }

      /// <summary>
      /// Führt die Datenbankanpassung aus.
      /// </summary>
      /// <param name="connection">Datenbankverbindung</param>
      protected override void Execute( IDbConnection connection )
      {
         OnMessageAnnounced( "Füge Spalte CODE zur Tabelle DUMP_LOCATION hinzu" );
         // The text columns get an empty-string default, so existing rows receive "" rather than a
         // value from elsewhere.
         MySqlSchema.AddColumn( connection, connection.Database, "dump_location", "code", MySqlDbType.VarChar, false, false, false, false, "" );

         OnMessageAnnounced( "Füge Spalte CODE zur Tabelle FRACTION hinzu" );
         MySqlSchema.AddColumn( connection, connection.Database, "fraction", "code", MySqlDbType.VarChar, false, false, false, false, "" );

         OnMessageAnnounced( "Füge Spalte DESCRIPTION zur Tabelle FRACTION hinzu" );
         MySqlSchema.AddColumn( connection, connection.Database, "fraction", "description", MySqlDbType.Text, false, false, false, false, "" );

         OnMessageAnnounced( "Erstelle Tabelle DUMP_LOCATION_TYPES" );
         List<ColumnSchema> columns = new List<ColumnSchema>();
         columns.Add( new ColumnSchema( "id", MySqlDbType.Int32, true, true ) );
         columns.Add( new ColumnSchema( "name", MySqlDbType.VarChar, true, false, "" ) );
         MySqlSchema.CreateTable( (MySqlConnection)connection, "dump_location_types", columns, "id", Engine.InnoDB );

         OnMessageAnnounced( "Füge Spalte ID_TYPE zur Tabelle DUMP_LOCATION hinzu" );
         // Passes null as the default, unlike the "" used for text columns, so existing dump
         // locations start without a type.
         MySqlSchema.AddColumn( connection, connection.Database, "dump_location", "id_type", MySqlDbType.Int32, false, false, false, false, null );

         // Must follow both the CreateTable call and the id_type column above, because the key
         // joins the two.
         MySqlSchema.AddForeignKey( (MySqlConnection)connection, "dump_location", "id_type", "dump_location_types", "id", "FK_dump_location_id_type", ForeignKeyAction.Cascade, ForeignKeyAction.SetNull );

         // Benenne Tabelle 'dumplocation_fractions' um
         OnMessageAnnounced( "Benenne Tabelle DUMPLOCATION_FRACTIONS um" );
         // Run last, after the column changes, so no step in this update refers to the link table
         // by its new name.
         MySqlSchema.Rename( connection, "dumplocation_fractions", "dump_location_fractions" );
      }
   }
}
