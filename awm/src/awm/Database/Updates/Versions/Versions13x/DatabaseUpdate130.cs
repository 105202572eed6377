/*
 * Migrates the rows of the single "location" table into two new tables, dump_location and
 * vehicle_location, and moves every reference to them in tour and mission_list onto the new rows.
 * First it creates the two tables and the link table for dump locations and fractions, along with
 * that link table's foreign keys. Next GetOldLocations loads all old rows into DummyLocation
 * objects. Each object is converted by its Type and saved through a broker. The old and saved ids
 * are recorded in two maps, which then drive UPDATE statements on the referencing columns. After
 * that the foreign keys are swapped with checks disabled, and the old simulation tables, a unique
 * key and finally "location" itself are dropped. "location" must outlive every step that reads it
 * or rewrites references to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using zalnetec.awm.Geographic.Locations;
using Zennetia.SyraLor;

namespace zalnetec.awm.Database.Updates.Versions.Versions13x
{
   /// <summary>
   /// Aktualisierung der alten Location-Klasse in DumpLocation und VehicleLocation.
   /// </summary>
   public class DatabaseUpdate130 : Zalnetec.Library.Database.Updates.DatabaseUpdate
   {
      /// <summary>
      /// Kapselt eine alte Location ab. (Interne Verwendung!)
      /// </summary>
      public class DummyLocation : Location
      {
         /// <summary>
         /// Einmaliger Standorttyp.
         /// </summary>
         public int Type { get; set; }

         /// <summary>
         /// Einmalige Wartezeit.
         /// </summary>
         public TimeSpan Duration { get; set; }
      }

      /// <summary>
      /// Konstruktor.
      /// </summary>
      public DatabaseUpdate130()
         : base( 130 )
      {
      }

      /// <summary>
      /// Aktualisierung der alten Location-Klasse in DumpLocation und VehicleLocation.
      /// </summary>
      /// <param name="connection">Datenbankverbindung</param>
      protected override void Execute( IDbConnection connection )
      {
         // Tabelle 'DUMP_LOCATION' erstellen.
         OnMessageAnnounced( "Erstelle Tabelle DUMP_LOCATION" );
         // One list of column definitions is reused for three tables; it is cleared before each
         // new table so columns do not carry over.
         List<Zalnetec.Library.Database.MySql.ColumnSchema> columns = new List<Zalnetec.Library.Database.MySql.ColumnSchema>();
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "name", MySql.Data.MySqlClient.MySqlDbType.VarChar, true, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "street", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "housenumber", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "zipcode", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "city", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "country", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "position", MySql.Data.MySqlClient.MySqlDbType.Int64, false, false, true, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, false, "" ) );
         // Stored as Int64 because the old duration is read as a long tick count (see
         // GetOldLocations), so the same number can be written back unchanged.
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "duration", MySql.Data.MySqlClient.MySqlDbType.Int64, false, false, true, "" ) );
         // LongBlob matches the old "region" column, which is read back as a byte array holding
         // UTF-8 XML.
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "region", MySql.Data.MySqlClient.MySqlDbType.LongBlob, false, false, false, "" ) );
         // These two columns have defaults "1" and "0"; none of the old location rows read here
         // supplies a value for them.
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "has_parking_lot", MySql.Data.MySqlClient.MySqlDbType.Int16, true, false, true, "1" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "is_self_service", MySql.Data.MySqlClient.MySqlDbType.Int16, true, false, true, "0" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "contact", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "opening_hours", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable( (MySql.Data.MySqlClient.MySqlConnection)connection, "dump_location", columns, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB );

         // Tabelle 'VEHICLE_LOCATION' erstellen.
         OnMessageAnnounced( "Erstelle Tabelle VEHICLE_LOCATION" );
         // The vehicle table repeats the first nine dump_location columns but has no duration,
         // region, parking, self-service, contact or opening-hours columns.
         columns.Clear();
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "name", MySql.Data.MySqlClient.MySqlDbType.VarChar, true, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "street", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "housenumber", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "zipcode", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "city", MySql.Data.MySqlClient.MySqlDbType.VarChar, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "country", MySql.Data.MySqlClient.MySqlDbType.Int32, false, false, false, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "position", MySql.Data.MySqlClient.MySqlDbType.Int64, false, false, true, "" ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "last_change", MySql.Data.MySqlClient.MySqlDbType.DateTime, true, false, false, "" ) );
         Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable( (MySql.Data.MySqlClient.MySqlConnection)connection, "vehicle_location", columns, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB );

         // Tabelle 'DUMPLOCATION_FRACTIONS' erstellen.
         OnMessageAnnounced( "Erstelle Tabelle DUMPLOCATION_FRACTIONS" );
         columns.Clear();
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "id", MySql.Data.MySqlClient.MySqlDbType.Int32, true, true, false ) );
         // The link table pairs a fraction with a dump location; both id columns get foreign keys
         // right after the table is created.
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "id_fraction", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "id_dumplocation", MySql.Data.MySqlClient.MySqlDbType.Int32, true, false, false ) );
         columns.Add( new Zalnetec.Library.Database.MySql.ColumnSchema( "dump_amount", MySql.Data.MySqlClient.MySqlDbType.Int16, true, false, false, "0" ) );
         Zalnetec.Library.Database.MySql.MySqlSchema.CreateTable( (MySql.Data.MySqlClient.MySqlConnection)connection, "dump_location_fractions", columns, "id", Zalnetec.Library.Database.MySql.Engine.InnoDB );

         // Add Foreignkeys for 'DUMPLOCATION_FRACTIONS'.
         OnMessageAnnounced( "Füge Fremdschlüssel für Tabelle DUMPLOCATION_FRACTIONS hinzu" );
         // Both referential actions are Cascade, so changes to a referenced dump_location row
         // carry through to its link rows.
         Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey( (MySql.Data.MySqlClient.MySqlConnection)connection, "dump_location_fractions", "id_dumplocation", "dump_location", "id", "FK_dump_location_fractions_id_dumplocation", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade );
         // Requires the "fraction" table to exist already; the key cannot be added against a
         // missing table.
         Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey( (MySql.Data.MySqlClient.MySqlConnection)connection, "dump_location_fractions", "id_fraction", "fraction", "id", "FK_dump_location_fractions_id_fraction", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.Cascade );

         // Konvertiere Standortdaten aus der Tabelle 'location'.
         Dictionary<int, int> dumpMap = new Dictionary<int, int>();
         // Each map goes from an old location.id to the Id the converted object carries after
         // Save; dump and vehicle ids are kept apart because they go into different columns.
         Dictionary<int, int> vehicleMap = new Dictionary<int, int>();

         OnMessageAnnounced( "Übertrage alte Fahrzeugstandorte" );
         // GetOldLocations has already read and closed its reader, so the broker saves below can
         // use the same connection while the loop runs.
         foreach( DummyLocation location in GetOldLocations( connection ) )
         {
            // Type 1 becomes a dump location and type 0 a vehicle location; any other value, such
            // as 2, throws and stops the migration partway through.
            if( location.Type == 1 )
            {
               // Speichere DumpLocations.
               zalnetec.awm.Waste.DumpLocations.DumpLocation dumpLocation = ConvertToDumpLocation( location );
               // A new broker and facade are built for every row, but Save is given the
               // migration's own connection.
               new zalnetec.awm.Database.Brokers.DumpLocationBroker( new PrisatraDatabaseFacade( new Zalnetec.Library.Database.DatabaseAccessConfiguration() ) ).Save( connection, dumpLocation );
               // Dictionary.Add throws on a repeated key, so an old id seen twice would abort the
               // run.
               dumpMap.Add( location.Id, dumpLocation.Id );
            }
            else if( location.Type == 0 )
            {
               // Speichere VehicleLocations.
               zalnetec.awm.Vehicles.VehicleLocation vehicleLocation = ConvertToVehicleLocation( location );
               new zalnetec.awm.Database.Brokers.VehicleLocationBroker( new PrisatraDatabaseFacade( new Zalnetec.Library.Database.DatabaseAccessConfiguration() ) ).Save( connection, vehicleLocation );
               // Recorded after Save so that the map holds whatever Id the saved vehicle location
               // ends up with.
               vehicleMap.Add( location.Id, vehicleLocation.Id );
            }
            else
               throw new NotSupportedException( "Dieser Standorttyp kann nicht konvertiert werden!" );
         }

         // Referenzen auf 'location.id' ersetzen.
         OnMessageAnnounced( "Referenzen von Standortdaten werden angepasst" );
         // For each old dump id, dump references in tour and mission_list are redirected; for
         // example, a map entry 17 → 3 turns every id_dump = 17 into 3.
         foreach( int id in dumpMap.Keys )
         {
            // One command serves both statements: the parameters stay attached and only
            // CommandText changes between executions.
            using( IDbCommand command = connection.CreateCommand() )
            {
               AddParameter( command, "@newId", dumpMap[ id ] );
               AddParameter( command, "@oldId", id );

               command.CommandText = "UPDATE tour SET id_dump = @newId WHERE id_dump = @oldId;";
               command.ExecuteNonQuery();

               command.CommandText = "UPDATE mission_list SET id_dump = @newId WHERE id_dump = @oldId;";
               command.ExecuteNonQuery();
            }
         }

         // Vehicle locations can be referenced as begin or end, so four columns across the two
         // tables are rewritten per map entry.
         foreach( int id in vehicleMap.Keys )
         {
            using( IDbCommand command = connection.CreateCommand() )
            {
               AddParameter( command, "@newId", vehicleMap[ id ] );
               AddParameter( command, "@oldId", id );

               command.CommandText = "UPDATE tour SET id_begin = @newId WHERE id_begin = @oldId;";
               command.ExecuteNonQuery();

               command.CommandText = "UPDATE tour SET id_end = @newId WHERE id_end = @oldId;";
               command.ExecuteNonQuery();

               command.CommandText = "UPDATE mission_list SET id_begin = @newId WHERE id_begin = @oldId;";
               command.ExecuteNonQuery();

               command.CommandText = "UPDATE mission_list SET id_end = @newId WHERE id_end = @oldId;";
               command.ExecuteNonQuery();
            }
         }

         // Fremdschlüssel erneuern.
         OnMessageAnnounced( "Fremdschlüssel werden angepasst" );
         // With MySQL foreign key checks off, the constraints below are added without validating
         // the existing rows.
         Zalnetec.Library.Database.MySql.MySqlQueryHelper.DisableForeignKeyChecks( connection );

         // Cascade and SetNull are passed as the two referential actions; MySQL accepts a SET NULL
         // action only on a column that can hold NULL.
         Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey( connection as MySql.Data.MySqlClient.MySqlConnection, "tour", "id_begin", "vehicle_location", "id", "FK_tour_id_begin", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull );
         Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey( connection as MySql.Data.MySqlClient.MySqlConnection, "tour", "id_end", "vehicle_location", "id", "FK_tour_id_end", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull );
         Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey( connection as MySql.Data.MySqlClient.MySqlConnection, "tour", "id_dump", "dump_location", "id", "FK_tour_id_dump", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull );

         Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey( connection as MySql.Data.MySqlClient.MySqlConnection, "mission_list", "id_begin", "vehicle_location", "id", "FK_mission_list_id_begin", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull );
         Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey( connection as MySql.Data.MySqlClient.MySqlConnection, "mission_list", "id_end", "vehicle_location", "id", "FK_mission_list_id_end", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull );
         Zalnetec.Library.Database.MySql.MySqlSchema.AddForeignKey( connection as MySql.Data.MySqlClient.MySqlConnection, "mission_list", "id_dump", "dump_location", "id", "FK_mission_list_id_dump", Zalnetec.Library.Database.ForeignKeyAction.Cascade, Zalnetec.Library.Database.ForeignKeyAction.SetNull );

         // The old mission_list constraints are dropped by their old names after the new ones
         // exist.
         Zalnetec.Library.Database.MySql.MySqlSchema.DropForeignKey( connection as MySql.Data.MySqlClient.MySqlConnection, "mission_list", "FK_missionlist_dump" );
         Zalnetec.Library.Database.MySql.MySqlSchema.DropForeignKey( connection as MySql.Data.MySqlClient.MySqlConnection, "mission_list", "FK_mission_list_end" );
         Zalnetec.Library.Database.MySql.MySqlSchema.DropForeignKey( connection as MySql.Data.MySqlClient.MySqlConnection, "mission_list", "FK_mission_list_begin" );

         // Checks are turned back on before any tables are dropped, so the drops that follow run
         // with foreign key checks in force.
         Zalnetec.Library.Database.MySql.MySqlQueryHelper.EnableForeignKeyChecks( connection );

         // Lösche Simulationstabellen
         OnMessageAnnounced( "Entferne die Tabellen für die alte Simulation" );
         Zalnetec.Library.Database.MySql.MySqlSchema.DropTable( connection as MySql.Data.MySqlClient.MySqlConnection, "simulation_item_break" );
         Zalnetec.Library.Database.MySql.MySqlSchema.DropTable( connection as MySql.Data.MySqlClient.MySqlConnection, "simulation_item_dump" );
         Zalnetec.Library.Database.MySql.MySqlSchema.DropTable( connection as MySql.Data.MySqlClient.MySqlConnection, "simulation_item" );
         Zalnetec.Library.Database.MySql.MySqlSchema.DropTable( connection as MySql.Data.MySqlClient.MySqlConnection, "simulation" );
         Zalnetec.Library.Database.MySql.MySqlSchema.DropTable( connection as MySql.Data.MySqlClient.MySqlConnection, "simulation_fraction" );

         // Unique Key löschen
         OnMessageAnnounced( "Entferne UNIQUE Key auf UNIQUE_driver_notification_name_type" );
         Zalnetec.Library.Database.MySql.MySqlSchema.DropUniqueKey( connection as MySql.Data.MySqlClient.MySqlConnection, "driver_notification", "UNIQUE_driver_notification_name_type" );

         // Location entfernen
         OnMessageAnnounced( "Entferne die Tabelle LOCATION" );
         // Dropped last: the location rows have been copied and every known reference has been
         // rewritten by this point.
         Zalnetec.Library.Database.MySql.MySqlSchema.DropTable( connection as MySql.Data.MySqlClient.MySqlConnection, "location" );
      }

      /// <summary>
      /// Fügt einem Befehl einen Parameter hinzu.
      /// </summary>
      /// <param name="command">Befehl</param>
      /// <param name="name">Parametername</param>
      /// <param name="value">Wert</param>
      private static void AddParameter( IDbCommand command, string name, object value )
      {
         // IDbCommand has no AddWithValue, so the parameter is created, named, filled and attached
         // by hand.
         IDbDataParameter parameter = command.CreateParameter();
         parameter.ParameterName = name;
         parameter.Value = value;
         command.Parameters.Add( parameter );
      }

      /// <summary>
      /// Erstellt aus einer gegebenen DummyLocation eine neue DumpLocation.
      /// </summary>
      /// <param name="oldLocation">Alte Standortdaten</param>
      /// <returns>Ergebnis</returns>
      private zalnetec.awm.Waste.DumpLocations.DumpLocation ConvertToDumpLocation( DummyLocation oldLocation )
      {
         // The nested "Address = { ... }" initializer sets properties on the Address object the
         // new DumpLocation already holds; it does not assign a new Address.
         zalnetec.awm.Waste.DumpLocations.DumpLocation retVal = new zalnetec.awm.Waste.DumpLocations.DumpLocation()
         {
            Id = oldLocation.Id,

            Address = {
               City      = oldLocation.Address.City,
               Country   = oldLocation.Address.Country,
               District  = oldLocation.Address.District,
               Housenumber = oldLocation.Address.Housenumber,
               Street    = oldLocation.Address.Street,
               Topnumber = oldLocation.Address.Topnumber,
               Zipcode   = oldLocation.Address.Zipcode
            },

            Duration = new TimeSpan( oldLocation.Duration.Ticks )
         };
         // Region is either the GeographicRegion built in GetOldLocations or null when the old row
         // had no region.
         retVal.Name = oldLocation.Name;
         retVal.Position = oldLocation.Position;
         retVal.Region = oldLocation.Region;

         return retVal;
      }

      /// <summary>
      /// Erstellt aus einer gegebenen Location eine neue VehicleLocation.
      /// </summary>
      /// <param name="oldLocation">Alte Standortdaten</param>
      /// <returns>Ergebnis</returns>
      private zalnetec.awm.Vehicles.VehicleLocation ConvertToVehicleLocation( Location oldLocation )
      {
         // Takes the base Location type, so the old Duration and Type are not carried into the
         // vehicle location.
         zalnetec.awm.Vehicles.VehicleLocation retVal = new zalnetec.awm.Vehicles.VehicleLocation()
         {
            Id = oldLocation.Id,

            Address = {
                City      = oldLocation.Address.City,
                Country   = oldLocation.Address.Country,
                District  = oldLocation.Address.District,
                Housenumber = oldLocation.Address.Housenumber,
                Street    = oldLocation.Address.Street,
                Topnumber = oldLocation.Address.Topnumber,
                Zipcode   = oldLocation.Address.Zipcode
            }
         };
         retVal.Name = oldLocation.Name;
         retVal.Position = oldLocation.Position;
         retVal.Region = oldLocation.Region;

         return retVal;
      }

      /// <summary>
      /// Liest alle alten Standortdaten.
      /// </summary>
      /// <param name="connection">Datenbankverbindung</param>
      /// <returns>Alle alten Standortdaten</returns>
      private List<DummyLocation> GetOldLocations( IDbConnection connection )
      {
         // The whole table is loaded into memory before any conversion starts, which frees the
         // connection's reader before the saves begin.
         List<DummyLocation> retVal = new List<DummyLocation>();

         using( IDbCommand command = connection.CreateCommand() )
         {
            // SELECT * is used, but every field is then read by column name, so column order does
            // not matter.
            command.CommandText = "SELECT * FROM location";
            using( IDataReader reader = command.ExecuteReader() )
            {
               while( reader.Read() )
               {
                  DummyLocation location = new DummyLocation
                  {
                     Id = (int)reader[ "id" ]
                  };
                  location.Name = reader.GetString( "name" );
                  // The Int64 position value is passed unchanged to the LatLon constructor.
                  location.Position = new LatLon( reader.GetULong( "position" ) );

                  // Address columns that are NULL are skipped, so those Address properties keep
                  // the values they had on the new object.
                  if( !reader[ "street" ].Equals( DBNull.Value ) )
                     location.Address.Street = (string)reader[ "street" ];

                  if( !reader[ "housenumber" ].Equals( DBNull.Value ) )
                     location.Address.Housenumber = (string)reader[ "housenumber" ];

                  if( !reader[ "zipcode" ].Equals( DBNull.Value ) )
                     location.Address.Zipcode = (string)reader[ "zipcode" ];

                  if( !reader[ "city" ].Equals( DBNull.Value ) )
                     location.Address.City = (string)reader[ "city" ];

                  // The country column is read without a DBNull check and cast to the Country
                  // enum.
                  location.Address.Country = (Country)reader.GetInt( "country" );
                  // The column holds a tick count of 100 ns; for example, 3 000 000 000 ticks
                  // gives 5 minutes. The unboxing throws if the value is NULL or not an Int64.
                  location.Duration = new TimeSpan( (long)reader[ "duration" ] );
                  // This value decides in Execute whether the row becomes a dump location (1) or a
                  // vehicle location (0).
                  location.Type = reader.GetInt( "type" );

                  // Rows without a region leave location.Region unset, which leads to a null
                  // Region on the converted object.
                  if( !reader[ "region" ].Equals( DBNull.Value ) )
                  {
                     var geographicRegion = new zalnetec.awm.Geographic.Regions.GeographicRegion();
                     geographicRegion.Name = location.Name;
                     // The blob is decoded as UTF-8 text, deserialized as an XML List<LatLon>, and
                     // its points are added to a new region that takes the location's name.
                     geographicRegion.Add( (List<LatLon>)Zalnetec.Library.Xml.XmlService.Read( typeof( List<LatLon> ), System.Text.Encoding.UTF8.GetString( ( (byte[])reader[ "region" ] ) ) ) );
                     location.Region = geographicRegion;
                  }

                  retVal.Add( location );
               }
            }
         }

         // The list holds one DummyLocation per row of "location", in reader order.
         return retVal;
      }
   }
}
